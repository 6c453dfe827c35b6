/*
 * Shows the results of attacks stored in GameSettings, one row per attack with alternating
 * styling, and counts two experience points per win. On show, the rank bar is rolled back by that
 * gain so ExecuteClaim can animate it forward, once per app session through a static flag.
 * Claiming also shakes, on the world map, the tournaments lost in each area, then restores the
 * currency bar and the menu bar.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;


public class BattleResultsPopup : PopupTemplate 
{
    public Transform loading;
    
    public Text coinsGenerated;
    public Text xpGained;
    public Button okButton;
    public GameObject claimContainer;
    public Transform scrollViewContent;
    public Transform resultItemPrefab;

    public List<UIBattleResultItem> resultsList = new List<UIBattleResultItem>();

    public bool isRevengeShowed;
    
    /// <summary>
    /// Static, so the XP animation plays at most once per run of the app, across all instances.
    /// </summary>
    private static bool xpGainShowed = false;

    int xpGain = 0;
    RankBar rankBar;

    /// <summary>
    /// Rebuilds the result list from GameSettings battleResults on every show; xpGain is a field
    /// and is reset here, so a second Show on the same instance recounts from zero.
    /// </summary>
    public override void Show()
    {
        base.Show();

        isRevengeShowed = true;
        Debug.LogError("isInRevenge = true");
        claimContainer.SetActive(false);
        
        // Old rows are cleared before the list is rebuilt from battleResults.
        int itemsCount = scrollViewContent.childCount;
        for (int i = itemsCount - 1; i >= 0 ; i--)
            Destroy(scrollViewContent.GetChild(i).gameObject);

        bool secondary = false;
        xpGain = 0;
        List<AttackResult> results = GameSettings.Instance.battleResults;
        for (int i = 0; i < results.Count; i++)
        {
            Transform item = Instantiate(resultItemPrefab);
            item.SetParent(scrollViewContent);
            item.localScale = Vector3.one;

            UIBattleResultItem script = item.GetComponent<UIBattleResultItem>();
            script.Init(results[i], secondary);

            secondary = !secondary;

            // Each win counts 2, so three wins and one loss give an xpGain of 6; ties add nothing.
            if (results[i].myScore > results[i].opponentScore)
                xpGain += 2;
        }

        if (xpGain > 0 && !xpGainShowed)
        {
            rankBar = CurrencyBar.Instance.rankContainer.GetComponent<RankBar>();
            rankBar.canUpdate = false;
            // The bar starts from exp minus the gain. If that lower value falls in a lower rank,
            // gem updates are paused and the shown gems are reduced by the current rank's gems
            // value.
            rankBar.actualExp = GameSettings.Instance.playerData.exp - xpGain;
            rankBar.ActualizeBadge();
            rankBar.UpdatePercent();

            RankData actualRank = GameSettings.Instance.GetRankDataFromExp(GameSettings.Instance.playerData.exp);
            RankData calcRank = GameSettings.Instance.GetRankDataFromExp(rankBar.actualExp);
            rankBar.actualRank = calcRank.rank;

            if (actualRank.rank != calcRank.rank)
            {
                CurrencyBar.Instance.PauseGemsUpdate(1);
                CurrencyBar.Instance.OverrideActualGems(GameSettings.Instance.playerData.gems - actualRank.gems);
            }
        }
        
    }

    public void ExecuteClaim()
    {
        if (xpGain > 0 && !xpGainShowed)
        {
            xpGainShowed = true;
            rankBar.AddXPEffect(xpGain);
            PopupManager.Instance.DontShowNextPopup(PopupType.StartpackOffer);
        }

        // Maps each area id to the distinct tournament ids with a loss. Every area in the results
        // gets a key, so an area with only wins is shaken with an empty list.
        Dictionary<int, List<int>> dicTournaments = new Dictionary<int, List<int>>();
        for (int i = 0; i < GameSettings.Instance.battleResults.Count; i++)
        {
            if (!dicTournaments.ContainsKey(GameSettings.Instance.battleResults[i].areaID))
                dicTournaments.Add(GameSettings.Instance.battleResults[i].areaID, new List<int>());

            if (GameSettings.Instance.battleResults[i].myScore < GameSettings.Instance.battleResults[i].opponentScore)
            {
                bool alreadyAdded = false;
                for (int j = 0; j < dicTournaments[GameSettings.Instance.battleResults[i].areaID].Count; j++)
                {
                    if(GameSettings.Instance.battleResults[i].tournamentID == dicTournaments[GameSettings.Instance.battleResults[i].areaID][j])
                    {
                        alreadyAdded = true;
                        break;
                    }
                }

                if(!alreadyAdded)
                    dicTournaments[GameSettings.Instance.battleResults[i].areaID].Add(GameSettings.Instance.battleResults[i].tournamentID);
            }
        }

        // The cast to UIWorldMap relies on this screen check.
        if(UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            foreach (int areaID in dicTournaments.Keys)
                (UIScreenController.Instance.currentScreen as UIWorldMap).PlayTourneysShakeEffect(areaID, dicTournaments[areaID]);  
        }

        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        
        Hide();
        CurrencyBar.Instance.SetVisibility(true, false);
        UIMenuBar.Instance.SetButtonsInteractable(true);
        UIMenuBar.Instance.Show();
    }

	public void ExecuteClose()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        Hide();
    }
}
