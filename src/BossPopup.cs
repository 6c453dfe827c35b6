/*
 * Drives the boss leaderboard popup for one area. Show clears old brackets, may show a one-time
 * tutorial, blocks hiding and starts a coroutine. That coroutine sets up either the last-result
 * view or the leaderboard view, plays or resets the reward tweens, and waits for the leaderboard
 * request. It then builds the bracket rows, picks Play or OK, starts the countdown and allows
 * hiding again. The other handlers open the chest unlock popup for the boss reward, start a boss
 * run through unit selection, return from the result view or close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class BossPopup : PopupTemplate 
{
    public Transform loading;
    public GameObject header;
    public GameObject results;
    public Text rank;
    public Image reward;
    public GameObject rewardContent;
    public TweenTransform containerTween;
    public TweenTransform rewardTween;
    public TweenScale rewardScaleTween;
    public GameObject playButton;
    public GameObject okButton;
    public GameObject tutorial;

    public Transform leaderboardScrollViewContent;
    public Transform bossLeaderboardBracketPrefab;
    public ScrollRect scrollView;
    public Text timer;

    /// <summary>
    /// The result view appears once per popup instance, and the reward tweens replay only after a
    /// show that had no reward.
    /// </summary>
    private bool resultsShowed;
    private bool rewardTweensPlayed;
    private ChestRarity bossChestType;
    private int bossKeysPrice;
    private int bossGemsPrice;

    private List<UIBossLeaderboardBracket> bossLeaderboardBrackets = new List<UIBossLeaderboardBracket>();

    /// <summary>
    /// Read from the world map area on each Show; decides between the Play and OK buttons.
    /// </summary>
    private bool playButtonEnabled = true;

    public override void Show()
    {
        base.Show();

        playButton.SetActive(false);

        int itemCount = leaderboardScrollViewContent.childCount;
        for (int i = itemCount - 1; i >= 0; i--)
            Destroy(leaderboardScrollViewContent.GetChild(i).gameObject);

        playButtonEnabled = (UIScreenController.Instance.currentScreen as UIWorldMap).areas[popupData.areaIndex].IsBossPlayable;

        // The tutorial condition reads the play count of area index 1, not the popup's area. The
        // flags are saved straight away, so the tutorial shows only once.
        if (GameSettings.Instance.areas[1].bossPlays == 0 && !GameSettings.Instance.saveData.showedBossTutorial)
        {
            tutorial.SetActive(true);
            GameSettings.Instance.saveData.showedBossTutorial = true;
            GameSettings.Instance.shouldUpdateSavedStates = true;
            GameSettings.Instance.saveData.bossTutorialHandShowed = true;
            GameSettings.Instance.SaveAll();
        }
        else
            tutorial.SetActive(false);

        // Hiding stays blocked until RequestLeaderboardData finishes.
        PopupManager.Instance.CanHide = false;

        StartCoroutine(RequestLeaderboardData());
    }

    private IEnumerator RequestLeaderboardData()
    {
        bool playEnabled = true;

        // A bossReward above -1 means a reward result is pending. The first time, this shows the
        // rank and the OK button with Play hidden; otherwise the leaderboard view with the loading
        // indicator is used.
        if (!resultsShowed &&
            GameSettings.Instance.areas[popupData.areaIndex].bossReward > -1)
        {
            resultsShowed = true;
            playEnabled = false;
            results.SetActive(true);
            header.SetActive(false);
            loading.gameObject.SetActive(false);
            playButton.SetActive(false);
            okButton.SetActive(true);


            leaderboardScrollViewContent.gameObject.SetActive(false);
            rank.text = GameSettings.Instance.areas[popupData.areaIndex].bossLastRank + ". PLACE";
        }
        else
        {
            rewardContent.SetActive(false);
            results.SetActive(false);
            header.SetActive(true);
            okButton.SetActive(false);
            leaderboardScrollViewContent.gameObject.SetActive(true);
            loading.gameObject.SetActive(true);
        }

        if (GameSettings.Instance.areas[popupData.areaIndex].bossReward > -1)
        {
            reward.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(GameSettings.Instance.areas[popupData.areaIndex].bossReward), typeof(Sprite)) as Sprite;
            rewardContent.SetActive(true);


            // The reward tweens play only once per reward; when there is no reward they are
            // reset so the next reward starts from the beginning.
            if (!rewardTweensPlayed)
            {
                rewardTweensPlayed = true;
                rewardTween.PlayForward(true);
                containerTween.PlayForward(true);
                rewardScaleTween.PlayForward(true);
            }
        }
        else
        {
            rewardTweensPlayed = false;
            containerTween.ResetToStart();
            rewardTween.ResetToStart();
            rewardScaleTween.ResetToStart();
        }
        

        // Waits for the request to fill the area's bossLeaderboard before the rows are built.
        yield return StartCoroutine(DatabaseHandler.Instance.IE_RequestBossLeaderboard(popupData.areaIndex));

        loading.gameObject.SetActive(false);

        List<BossLeaderboardBracket> brackets = GameSettings.Instance.areas[popupData.areaIndex].bossLeaderboard;
        for (int i = 0; i < brackets.Count; i++)
        {
            Transform item = Instantiate(bossLeaderboardBracketPrefab);
            item.SetParent(leaderboardScrollViewContent);
            item.localScale = Vector3.one;

            UIBossLeaderboardBracket script = item.GetComponent<UIBossLeaderboardBracket>();
            script.Init(brackets[i].bracketPercentage, brackets[i].scores, brackets[i].reward, popupData.areaIndex);
        }

        // Play or OK is chosen only when there is no reward or the result view was not shown this
        // time; right after showing results, the OK button set above stays.
        if (GameSettings.Instance.areas[popupData.areaIndex].bossReward < 0 || playEnabled)
        {
            if (playButtonEnabled)
            {
                playButton.SetActive(true);
                okButton.SetActive(false);
            }
            else
            {
                playButton.SetActive(false);
                okButton.SetActive(true);
            }
        }

        InitTimer();

        PopupManager.Instance.CanHide = true;
    }

    /// <summary>
    /// Hides this popup first, then opens the chest unlock popup with the area's reward rarity and
    /// its key and gem prices.
    /// </summary>
    public void OnRewardClicked()
    {
        PopupManager.Instance.HideActualPopupByTappingElsewhere();

        bossChestType = (ChestRarity)GameSettings.Instance.areas[popupData.areaIndex].bossReward;
        bossKeysPrice = GameSettings.Instance.areas[popupData.areaIndex].bossKeysPrice;
        bossGemsPrice = GameSettings.Instance.areas[popupData.areaIndex].bossGemsPrice;

        PopupManager.Instance.ShowChestUnlockPopup(popupData.areaIndex, ChestType.boss, bossChestType, bossKeysPrice, bossGemsPrice);
    }

    public void ExecutePlay()
    {
        GameSettings.Instance.SelectArea(popupData.areaIndex);
        GameSettings.Instance.SelectTournament(-1);
        UnitSelectionScreen screen = UIScreenController.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
        if (screen != null)
        {
            screen.lastArea = -2;
        }

        // A best score of zero resets the area's boss level and play count before the run.
        if (GameSettings.Instance.areas[popupData.areaIndex].playerBossRecord.score == 0)
        {
            GameSettings.Instance.areas[popupData.areaIndex].bossLevel = 0;
            GameSettings.Instance.areas[popupData.areaIndex].bossPlays = 0;
        }
        
        UIScreenController.Instance.SwitchToScreen(UIScreenType.UnitSelection);
        
        Hide();
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonPlay);
    }

    public void ExecuteClaim()
    {
    }

    public void ExecuteClose()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        Hide();
    }

    /// <summary>
    /// When play is allowed, returns from the result view to the leaderboard with Play; otherwise
    /// closes.
    /// </summary>
    public void ExecuteOK()
    {
        if (playButtonEnabled)
        {
            results.SetActive(false);
            header.SetActive(true);
            playButton.SetActive(true);
            okButton.SetActive(false);
            leaderboardScrollViewContent.gameObject.SetActive(true);
            AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        }
        else
            ExecuteClose();
    }

    /// <summary>
    /// Only re-enables hiding; success is not read.
    /// </summary>
    public void UpdateExecuteClaim(bool success)
    {
        PopupManager.Instance.CanHide = true;
    }
 
    /// <summary>
    /// The end time is bossLastStart plus bossDuration minutes converted to seconds, so a start of
    /// 1000 with a duration of 30 ends at 2800. A negative remainder is clamped to 0, and an
    /// existing Timer component is reused.
    /// </summary>
    void InitTimer()
    {
        int boosPurchaseTime = GameSettings.Instance.areas[popupData.areaIndex].bossLastStart + 
            GameSettings.Instance.areas[popupData.areaIndex].bossDuration * 60;
        
        int remainingTime = boosPurchaseTime - TimeManager.Instance.ServerTime;
        remainingTime = Mathf.Clamp(remainingTime, 0, remainingTime);

        Timer t = GetComponent<Timer>() ? GetComponent<Timer>() : gameObject.AddComponent<Timer>();
        t.Init(remainingTime, timer, true, null, true);
    }

    public void ScrollToItem(RectTransform item)
    {
        // Forces a canvas update so layout positions are current before scrolling.
        Canvas.ForceUpdateCanvases();
        
        Functions.ScrollTo(scrollView, item);
    }
}
