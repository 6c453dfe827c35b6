/*
 * Shows two tabbed lists of free rewards, one for gems and one for coins, each with one row per
 * entry in GemsConfig or CoinsConfig. Each row gets today's claim count from GameSettings.
 * Clicking a row plays a rewarded ad. On success the reward for the current count is granted, the
 * server is asked to update the count, and both lists are rebuilt from the value it returns.
 * currentIndex (the tab on screen) and the two local counts are the state that OnVideoPlaySuccess
 * reads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class DailyRewardsPopup : PopupTemplate
{
    /// <summary>
    /// Positions for the currency fly effect, cleared on every Show; OnVideoPlaySuccess skips the
    /// effect while the matching one is null.
    /// </summary>
    public static Transform pClickGOTrans_Gems;
    public static Transform pClickGOTrans_Coins;

    public ScrollRect gemsScroll;
    public Transform gemsContent;
    public Transform leaderboardItemPrefab;

    public ScrollRect coinsScroll;
    public Transform coinsContent;

    public Transform loading;

    public Image navGem;
    public Image navCoin;


    //RESET EVERY DAY
    private static string Key_SavedServerDate = "FREE_SERVER_DATE";
    /// <summary>
    /// PlayerPrefs keys for per-day counters; GetCurrentDateClickCount sets all three to 0 when the
    /// stored server date is not today's.
    /// </summary>
    public static string Key_FreeDiamondCount = "FREE_DIAMOND_COUNT";
    public static string Key_FreeCoinCount = "FREE_CION_COUNT";

    public static string Key_FreeChestCount = "FREE_CHEST_COUNT";
    //--
    public int[] GemsConfig = new int[] { 10, 20, 30, 50, 80 };
    /// <summary>
    /// Reward for each claim of the day, indexed by the claims already used: with 0 claims a gem
    /// claim grants 10, after two it grants 30.
    /// </summary>
    public int[] CoinsConfig = new int[] { 100, 200, 300, 400, 600 };
    int maxFreeDiamondCount = 5;
    int maxFreeCoinCount = 5;
    int maxFreeChestCount = 5;

    System.DateTime lastRequestStamp;
    public GameObject[] NavBarItems;

    /// <summary>
    /// 0 means the gems tab and 1 the coins tab; OnVideoPlaySuccess uses it to choose which
    /// currency to grant.
    /// </summary>
    private int currentIndex;
    public override void Show()
    {
        base.Show();
        pClickGOTrans_Coins = null;
        pClickGOTrans_Gems = null;
        gemsScroll.StopMovement();
        // A vertical normalized position near 1 puts the list near its top.
        gemsScroll.verticalNormalizedPosition = 0.999f;
        gemsScroll.verticalScrollbar.value = 0.999f;
        // The popup always opens on the gems tab.
        StartCoroutine(RequestData( 0));
        IDSEventLog.OutGame("DailyRewardsPopup_Page");
    }
    /// <summary>
    /// Copies of today's claim counts from GameSettings; each is the index into the config arrays
    /// for the next reward.
    /// </summary>
    private int currentDiamondCount;
    private int currentCoinCount;


    /// <summary>
    /// Rebuilds both lists in one frame, so the loading indicator is switched on and off before
    /// anything is drawn. It then waits 0.1 s before showing the tab given by index, which resets
    /// that tab's scroll position.
    /// </summary>
    private IEnumerator RequestData(int index)
    {
        currentDiamondCount = GameSettings.Instance.FreeGemsCount;
        currentCoinCount = GameSettings.Instance.FreeCoinsCount;

        Debug.LogError("currentCoinCount"+ currentCoinCount + " currentDiamondCount:"+ currentDiamondCount);
        // Clearing first keeps a rebuild from adding rows after the old ones.
        Functions.RemoveAllChildren(gemsContent);
        Functions.RemoveAllChildren(coinsContent);
        loading.gameObject.SetActive(true);

        lastRequestStamp = System.DateTime.Now;

        loading.gameObject.SetActive(false);

        for (int i = 0; i < GemsConfig.Length; i++)
        {
            var go = Instantiate(leaderboardItemPrefab);
            go.SetParent(gemsContent);
            go.localScale = Vector3.one;

            var li = go.GetComponent<DailyRewardItem>();
            // Passes kind 0 for gems, the row index, its amount and today's gem count, with
            // onClickGem as the row's click handler.
            li.Init(0, i, GemsConfig[i], currentDiamondCount, onClickGem);
        }

        for (int i = 0; i < CoinsConfig.Length; i++)
        {
            var go = Instantiate(leaderboardItemPrefab);
            go.SetParent(coinsContent);
            go.localScale = Vector3.one;

            var li = go.GetComponent<DailyRewardItem>();
            li.Init(1, i, CoinsConfig[i], currentCoinCount, onClickCoin);
        }

        yield return new UnityEngine.WaitForSeconds(0.1f);
        currentIndex = index;
        if (currentIndex == 0)
        {
            showGemsRewards();
        }
        else
        {
            showCoinsRewards();
        }
    }
    /// <summary>
    /// Rebuilds only the gem list and switches to the gem tab at once, with no delay as in
    /// RequestData.
    /// </summary>
    private void updateGemsScroll()
    {
        currentDiamondCount = GameSettings.Instance.FreeGemsCount;
        currentCoinCount = GameSettings.Instance.FreeCoinsCount;

        Functions.RemoveAllChildren(gemsContent);
        for (int i = 0; i < GemsConfig.Length; i++)
        {
            var go = Instantiate(leaderboardItemPrefab);
            go.SetParent(gemsContent);
            go.localScale = Vector3.one;

            var li = go.GetComponent<DailyRewardItem>();
            li.Init(0, i, GemsConfig[i], currentDiamondCount, onClickGem);
        }
        showGemsRewards();

    }

    private void updateCoinsScroll()
    {
        currentDiamondCount = GameSettings.Instance.FreeGemsCount;
        currentCoinCount = GameSettings.Instance.FreeCoinsCount;

        Functions.RemoveAllChildren(coinsContent);
        for (int i = 0; i < CoinsConfig.Length; i++)
        {
            var go = Instantiate(leaderboardItemPrefab);
            go.SetParent(coinsContent);
            go.localScale = Vector3.one;

            var li = go.GetComponent<DailyRewardItem>();
            li.Init(1, i, CoinsConfig[i], currentCoinCount, onClickCoin);
        }
        showCoinsRewards();
    }

    private void showGemsRewards()
    {
        for (int i = 0; i < NavBarItems.Length; i++)
        {
            NavBarItems[i].transform.localScale = new Vector3(1, 1, 1);
        }
        // Enlarges the selected tab by 13%; NavBarItems needs at least two entries, gems at 0 and
        // coins at 1.
        NavBarItems[0].transform.localScale = new Vector3(1.13f, 1.13f, 1f);
        currentIndex = 0;
        gemsScroll.gameObject.SetActive(true); coinsScroll.gameObject.SetActive(false);
        navGem.color = new Color(1, 1, 1f); navCoin.color = new Color(0f, 93 / 255f, 65 / 255f);

        // Forcing a canvas update before and after setting the position makes the position apply
        // to the current content layout.
        Canvas.ForceUpdateCanvases();
        gemsScroll.verticalNormalizedPosition = 0.999f;
        gemsScroll.verticalScrollbar.value = 0.999f;
        gemsScroll.vertical = true;
        Canvas.ForceUpdateCanvases();

        // Runs on every switch to this tab, including the rebuild after each claim, so a start
        // event is logged each time.
        IDSEventLog.AdEvent("Ad_daily_gem", AdStatus.start, 0, 0);
    }

    private void showCoinsRewards()
    {
        for (int i = 0; i < NavBarItems.Length; i++)
        {
            NavBarItems[i].transform.localScale = new Vector3(1, 1, 1);
        }
        NavBarItems[1].transform.localScale = new Vector3(1.13f, 1.13f, 1f);

        currentIndex = 1;
        gemsScroll.gameObject.SetActive(false); coinsScroll.gameObject.SetActive(true);
        navGem.color = new Color(143 / 255f, 71 / 255f, 0); navCoin.color = new Color(1, 1, 1);
        Canvas.ForceUpdateCanvases();
        coinsScroll.verticalNormalizedPosition = 0.999f;
        coinsScroll.verticalScrollbar.value = 0.999f;
        coinsScroll.vertical = true;
        Canvas.ForceUpdateCanvases();

        IDSEventLog.AdEvent("Ad_daily_gold", AdStatus.start, 0, 0);
    }

    /// <summary>
    /// Any index other than 0 or 1 plays the tap sound but changes nothing.
    /// </summary>
    public void OnNavBarClicked(int index)
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        if (index == 0)
        {
            showGemsRewards();
        }
        else if (index == 1)
        {
            showCoinsRewards();
        }
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        Hide();
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
    }

    /// <summary>
    /// Both handlers register the same success callback, so the currency granted depends on
    /// currentIndex when the ad finishes, not on which button started it.
    /// </summary>
    public void onClickGem()
    {
        Singleton<AdsController>.Instance.SetAfterVideoAction(OnVideoPlaySuccess);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.freeGems);
    }

    public void onClickCoin()
    {
        Singleton<AdsController>.Instance.SetAfterVideoAction(OnVideoPlaySuccess);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.freeCoins);
    }

    /// <summary>
    /// Trace on the gems tab with count 2: grants GemsConfig[2] = 30 in one bonus transaction. It
    /// then sends flag update (1, 1), and when the reply has "val" it stores that as FreeGemsCount
    /// and calls RequestData(0). A reply without "val" leaves the lists as they are.
    /// </summary>
    public void OnVideoPlaySuccess()
    {
        if (currentIndex == 0)
        {
            if (pClickGOTrans_Gems != null)
            {
                Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.gems, pClickGOTrans_Gems.position, Singleton<PopupManager>.Instance.transform, Singleton<PopupManager>.Instance.gameObject.layer);
            }

            IDSBonusManager.Instance.BeginGetbonusTrans(IDSBonusID.DailyRwards);
            IDSBonusManager.Instance.PrepareBonus_Gems(GemsConfig[currentDiamondCount]);
            IDSBonusManager.Instance.CommitGetBonusTrans(null);

            StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateFlag(1, 1, (Dictionary<string, string> data) =>
            {
                if (data.ContainsKey("val"))
                {
                    GameSettings.Instance.FreeGemsCount = int.Parse(data["val"]);
                    StartCoroutine(RequestData(0));
                    Debug.LogError("GameSettings.Instance.FreeGemsCount " + GameSettings.Instance.FreeGemsCount);
                }
            }));


            // Logged before the increment, so the logged amount matches the one granted.
            IDSEventLog.AdEvent("Ad_daily_gem", AdStatus.finish, 0, GemsConfig[currentDiamondCount]);
            // The local count advances at once; the next RequestData replaces it with the value
            // from GameSettings.
            currentDiamondCount++;

        }
        else
        {
            if (pClickGOTrans_Coins != null)
            {
                Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.coins, pClickGOTrans_Coins.position, Singleton<PopupManager>.Instance.transform, Singleton<PopupManager>.Instance.gameObject.layer);
            }

            IDSBonusManager.Instance.BeginGetbonusTrans(IDSBonusID.DailyRwards);
            IDSBonusManager.Instance.PrepareBonus_Coin(CoinsConfig[currentCoinCount]);
            IDSBonusManager.Instance.CommitGetBonusTrans(null);
            // Same steps as the gem branch, with flag 2 and the coin settings.
            StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpdateFlag(2, 1, (Dictionary<string, string> data) =>
            {
                if (data.ContainsKey("val"))
                {
                    GameSettings.Instance.FreeCoinsCount = int.Parse(data["val"]);
                    Debug.LogError("GameSettings.Instance.FreeCoinsCount " + GameSettings.Instance.FreeCoinsCount);
                    StartCoroutine(RequestData(1));
                }
            }));
            IDSEventLog.AdEvent("Ad_daily_gold", AdStatus.finish, CoinsConfig[currentCoinCount], 0);

            currentCoinCount++;
        }
    }


    /// <summary>
    /// Returns the stored count under keycount only if the saved date parses and equals the
    /// server's date. Otherwise it returns 0 and saves today's date. On a new day it also zeroes
    /// all three counters; with no saved date it leaves them as they are.
    /// </summary>
    private int GetCurrentDateClickCount(string keycount)
    {
        int currentClickedCount = 0;
        string savedServerDate = PlayerPrefs.GetString(Key_SavedServerDate, string.Empty);
        DateTime temp_savedServerDate = DateTime.MinValue;
        if (DateTime.TryParse(savedServerDate, out temp_savedServerDate))
        {
            DateTime serverDate = Singleton<TimeManager>.Instance.ServerDateTime.Date;
            Debug.LogError("serverDate:"+ serverDate+ " savedServerDate:" + temp_savedServerDate);
            if (temp_savedServerDate.CompareTo(serverDate) == 0)
            {
                currentClickedCount = PlayerPrefs.GetInt(keycount, 0);
                Debug.LogError("currentClickedCount:"+ currentClickedCount);
            }
            else
            {
                // ToShortDateString holds no time, so the parsed value is midnight and equals
                // ServerDateTime.Date for the rest of that day.
                PlayerPrefs.SetString(Key_SavedServerDate, Singleton<TimeManager>.Instance.ServerDateTime.ToShortDateString());
                PlayerPrefs.SetInt(Key_FreeDiamondCount, 0);
                PlayerPrefs.SetInt(Key_FreeCoinCount, 0);
                PlayerPrefs.SetInt(Key_FreeChestCount, 0);
                PlayerPrefs.Save();
            }
        }
        else
        {
            PlayerPrefs.SetString(Key_SavedServerDate, Singleton<TimeManager>.Instance.ServerDateTime.ToShortDateString());
            PlayerPrefs.Save();
        }
        return currentClickedCount;
    }
}
