/*
 * Drives rewarded video ads through SDKUnityCore and turns a finished video into its reward.
 * Callers may register afterVideo and errorAction, then call ShowRewardedAd. That call maps the
 * VideoReward to an ad unit, pauses audio, sets isAdShowing and stores the reward kind. The SDK
 * then calls OnAdFinished, which grants the reward or runs the error path, clears both callbacks,
 * preloads a video and restores audio. These are single shared fields, so a second show before the
 * callback overwrites them. checkEndGameVideo adds an automatic ad limited by time and daily
 * count, and the free chest is limited to once per local day through PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Text;
using I2.Loc;

public class AdsController : Singleton<AdsController>
{
    /// <summary>
    /// Selects both the ad unit in ShowRewardedAd and the reward branch in OnAdFinished. `none`
    /// matches no reward branch, so a finished video grants nothing.
    /// </summary>
    public enum VideoReward
    {
        key,
        diamondSingle,
        diamondMulti,
        save,
        doubleCoin,
        tryCharacter,
        freeChest,
        NoGem,
        endGame,
        freeCoinInShop,
        startAd,
        endGameWin,
        extraBonus,
        luckyturntable,
        luckyturntableDouble,
        daily,
        NoCoins,
        battleResult10Coin,
        tryCharacterMain,
        endGameVideo,
        freeGems,
        freeCoins,
        none
    }

    /// <summary>
    /// Set just before the SDK call in ShowRewardedAd and read back in OnAdFinished to pick the
    /// reward branch.
    /// </summary>
    private VideoReward currentVideoReward;

    /// <summary>
    /// Ad unit identifiers handed to the SDK. Several reward kinds share one unit, for example all
    /// four gem and coin shortage rewards use keyVid_diamond.
    /// </summary>
    public const string keyVid_key = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_diamond = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_coins = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_try = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_chest = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_endGame = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_freeCoinInShop = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_startAd = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_extraBonus = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_luckyturntable = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_luckyturntableDouble = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_daily = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_battleResult10Coin = "YOUR_VIDEO_AD_UNIT_ID";
    public const string keyVid_endGameVideo = "YOUR_VIDEO_AD_UNIT_ID";

    /// <summary>
    /// Scratch value written by both ShowRewardedAd and IsRewardedAdsReady. A readiness check
    /// therefore overwrites the unit chosen by the last show.
    /// </summary>
    private string currentVid = string.Empty;
    /// <summary>
    /// PlayerPrefs key that holds the yyyy-MM-dd local day on which the free chest video was last
    /// rewarded.
    /// </summary>
    public static string freeChestKey = "FREECHESTKEY";

    /// <summary>
    /// Seconds of session time that must pass between automatic end-game videos. checkEndGameVideo
    /// replaces this default from the remote setting on every call.
    /// </summary>
    public float adWaitTime = 3600f;

    /// <summary>
    /// One-shot reward callback. Most success branches invoke it and then null it, and it is
    /// cleared again after every finished ad, so it must be set again before each ShowRewardedAd.
    /// </summary>
    private System.Action afterVideo;

    /// <summary>
    /// One-shot callback run only when the SDK reports a non-OK status. It is cleared after every
    /// ad whether or not it ran.
    /// </summary>
    private System.Action errorAction;

    /// <summary>
    /// Session time at which the last automatic end-game video was shown. Starting at 0 means the
    /// first one waits a full adWaitTime.
    /// </summary>
    public float lastShowEndGameVideoTime = 0;
    /// <summary>
    /// Set by every ShowRewardedAd call, including manual ones, and nothing in this class sets it
    /// back. Once any video has been shown, checkEndGameVideo stops offering the automatic one.
    /// </summary>
    private bool hasWatchVideo = false;
    void Start()
    {
        String AdmobLike_Key = "YOUR_APP_ID";
        string ThirdParty_Key = "YOUR_APP_KEY";
    }   

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    void OnVideoCached(bool cached)
    {
        Debug.Log("OnVideoCached" + cached);
    }

     public void OnNativeExceptionReceivedFromSDK(string message)
     {
         UnityEngine.Debug.Log(message);
     }

    /// <summary>
    /// SDK completion callback registered through BFCallback in ShowRewardedAd. Only the string
    /// value OK in the status field counts as success. Any other status takes the error branch, so
    /// no reward is granted.
    /// </summary>
    void OnAdFinished(JsonData result)
    {
        Debug.Log("rewarded video closed with result: " + result[HSDKFlag.MSG_STATUS_KEY] + "and message: " + currentVideoReward.ToString());

        GameStateManager.GamePaused.Value = false;

        if (result[HSDKFlag.MSG_STATUS_KEY].ToString() == HSDKFlag.MSG_STATUS_OK)
        {
            if (currentVideoReward == VideoReward.key)
            {
                // Key rewards are granted through the database request here, not through
                // afterVideo.
                Singleton<DatabaseHandler>.Instance.RequestFreeKey();
                Singleton<CurrencyBar>.Instance.SetKeysPauseState(false);
                IDSEventLog.AdEvent("Ad_key", AdStatus.finish, 0, 0);
            }
            else if (currentVideoReward == VideoReward.diamondSingle ||
                currentVideoReward == VideoReward.diamondMulti ||
                currentVideoReward == VideoReward.NoGem ||
                currentVideoReward == VideoReward.NoCoins)
            {
                // Pauses the gem counter animation for 1.2 s, presumably so it does not jump
                // before the granted amount arrives.
                Singleton<CurrencyBar>.Instance.PauseGemsUpdate(1.2f);

                // NoCoins shares the single grant with diamondSingle, while diamondMulti and NoGem
                // request the multi grant.
                if (currentVideoReward == VideoReward.diamondSingle ||
                    currentVideoReward == VideoReward.NoCoins)
                {
                    Singleton<DatabaseHandler>.Instance.RequestFreeGems(FreeGemType.single);
                }
                else
                {
                    Singleton<DatabaseHandler>.Instance.RequestFreeGems(FreeGemType.multi);
                }

                if (currentVideoReward == VideoReward.diamondSingle)
                {
                    IDSEventLog.AdEvent("Ad_homepage_Gold", AdStatus.finish, 300, 0);
                }
                else if (currentVideoReward == VideoReward.diamondMulti)
                {
                    IDSEventLog.AdEvent("Ad_homepage_Diamonds", AdStatus.finish, 0, 10);
                }
                else if (currentVideoReward == VideoReward.NoGem)
                {
                    IDSEventLog.AdEvent("Ad_Notenough_diamonds", AdStatus.finish, 0, 10);
                }
                else if (currentVideoReward == VideoReward.NoCoins)
                {
                    IDSEventLog.AdEvent("Ad_Notenough_gold", AdStatus.finish, 300, 0);
                }
            }
            else if (currentVideoReward == VideoReward.save)
            {
                // Sends the save request for the currently selected area and tournament, which
                // continues that tournament.
                Singleton<DatabaseHandler>.Instance.SendRequestSaveTournament(
                    Singleton<GameSettings>.Instance.selectedArea,
                    Singleton<GameSettings>.Instance.selectedTournament,
                    false);

                // tournament_number is reported one-based while island_number is raw. For example,
                // selectedTournament 0 is sent as 1. matches_won is the current opponent index in
                // that tournament.
                var properties = new Dictionary<string, object>
                {
                    { "source", "save" },
                    { "island_number", Singleton<GameSettings>.Instance.selectedArea },
                    { "tournament_number", Singleton<GameSettings>.Instance.selectedTournament + 1 },
                    { "matches_won", Singleton<GameSettings>.Instance.areas[Singleton<GameSettings>.Instance.selectedArea].tournaments[Singleton<GameSettings>.Instance.selectedTournament].currentOpponentIndex },
                    { "match_count", Singleton<GameSettings>.Instance.areas[Singleton<GameSettings>.Instance.selectedArea].tournaments[Singleton<GameSettings>.Instance.selectedTournament].opponents.Count },
                    { "coins_earned", "" },
                    { "gems_earned", "" }
                };

                Analytics.Instance.VideoEnd(properties);
            }
            else if (currentVideoReward == VideoReward.doubleCoin)
            {
                // Each callback-based branch runs afterVideo at most once and then drops it, so
                // the reward cannot be granted twice from the same registration.
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }

                var properties = new Dictionary<string, object>
                {
                    { "source", "double coins" },
                    { "island_number", string.Empty },
                    { "tournament_number", string.Empty },
                    { "matches_won", string.Empty },
                    { "match_count", string.Empty },
                    { "coins_earned", string.Empty },
                    { "gems_earned", string.Empty }
                };

                Analytics.Instance.VideoEnd(properties);
            }
            else if (currentVideoReward == VideoReward.tryCharacter)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
                IDSEventLog.AdEvent("Ad_trial", AdStatus.finish, 0, 0);
            }
            else if (currentVideoReward == VideoReward.tryCharacterMain)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
                IDSEventLog.AdEvent("Ad_trial_popup", AdStatus.finish, 0, 0);
            }
            else if (currentVideoReward == VideoReward.freeChest)
            {
                // Records today's local day first, so isRewardAdAvailabe already returns false for
                // the chest when afterVideo runs.
                setFreeChestStatus();
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.endGame)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.freeCoinInShop)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.startAd)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.extraBonus)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.luckyturntable)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.luckyturntableDouble)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.daily)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.battleResult10Coin)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
            else if (currentVideoReward == VideoReward.freeGems || currentVideoReward == VideoReward.freeCoins)
            {
                if (afterVideo != null)
                {
                    afterVideo();
                    afterVideo = null;
                }
            }
        }
        else
        {
            // The error callback runs before the localized ADError message is shown.
            if (errorAction != null)
            {
                errorAction();
                errorAction = null;
            }

            Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("ADError"));
        }

        // Clears both callbacks after any outcome. Callbacks left by branches that do not consume
        // them, such as key or save, are therefore discarded and cannot leak into the next ad.
        afterVideo = null;
        errorAction = null;

        // Preloads a video right after one is consumed, so the next request finds one cached.
        RequestVideo();

        // Cleared before audio resumes, so code that checks isAdShowing sees the ad as over.
        Singleton<GameSettings>.Instance.isAdShowing = false;

        Singleton<AudioManager>.Instance.Resume();

        // Music restarts only if the player's option allows it and an AudioMenu exists in the
        // scene.
        if (Singleton<GameSettings>.Instance.saveData.options.music &&
            Singleton<AudioMenu>.Instance != null)
        {
            Singleton<AudioManager>.Instance.PlayMusic(Singleton<AudioMenu>.Instance.music);
        }
        GameStateManager.GamePaused.Value = false;
    }

    /// <summary>
    /// Asks the SDK to load a video for the given ad unit.
    /// </summary>
    public void RequestVideo(string key)
    {
        SDKUnityCore.instance.LoadAd(key);
    }

    /// <summary>
    /// Loads the key unit only when no video is cached for it. This avoids a redundant load after
    /// an ad that was not consumed.
    /// </summary>
    public void RequestVideo()
    {
        if (!IsRewardedAdsReady(VideoReward.key))
        {
            SDKUnityCore.instance.LoadAd(keyVid_key);
        }
    }

    /// <summary>
    /// Only the free chest is handled, and every other type returns false. The chest is available
    /// when the stored day differs from the current local day derived from server time.
    /// </summary>
    public bool isRewardAdAvailabe(VideoReward type)
    {
        if (type == VideoReward.freeChest)
        {
            //#168 Free chest 影片冷卻時間要修正為跟玩家本地時間一致
            string lastTimeFreeChestTime = PlayerPrefs.GetString(freeChestKey, new System.DateTime(1970, 1, 1, 0, 0, 0, 0).ToString());
            // With no stored value, the default is the epoch's ToString form, which parses to a
            // day that never equals today. The first check therefore returns true.
            DateTime lastTimeSave = System.DateTime.Parse(lastTimeFreeChestTime);
            // Treats ServerTime as seconds since the Unix epoch and shifts the epoch to local
            // time, so the day boundary follows the player's local clock rather than UTC.
            DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime().AddSeconds(Singleton<TimeManager>.Instance.ServerTime);

            // Compares only the yyyy-MM-dd form, so a save late on one day and a check just after
            // midnight count as different days.
            return lastTimeSave.ToString("yyyy-MM-dd") != dt.ToString("yyyy-MM-dd");
        }
        return false;
    }

    /// <summary>
    /// Stores the current local day derived from server time in the same yyyy-MM-dd form that
    /// isRewardAdAvailabe compares. PlayerPrefs.Save writes it to disk immediately.
    /// </summary>
    public void setFreeChestStatus()
    {
        System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime().AddSeconds(Singleton<TimeManager>.Instance.ServerTime);
        string lastTimeFreeChestTime = dt.ToString("yyyy-MM-dd");
        PlayerPrefs.SetString(freeChestKey, lastTimeFreeChestTime);
        PlayerPrefs.Save();
    }

    public void RequestSkippableVideo() { }

    // change to commercial break ad
    public void ShowCommercialBreakAd()
    {
        // With `none`, ShowRewardedAd falls to the default key unit, and OnAdFinished finds no
        // reward branch, so only the shared cleanup runs.
        ShowRewardedAd(VideoReward.none);
    }

    /// <summary>
    /// Any VideoReward not listed below, including `none`, falls to keyVid_key.
    /// </summary>
    public void ShowRewardedAd(VideoReward forReward)
    {
        Debug.LogWarning("ShowRewardedAd");

        // Marks that a video was shown, which blocks the automatic end-game video for the rest of
        // the session.
        hasWatchVideo = true;

        if (forReward == VideoReward.key)
        {
            currentVid = keyVid_key;
        }
        else if (forReward == VideoReward.diamondSingle ||
            forReward == VideoReward.diamondMulti ||
            forReward == VideoReward.NoGem ||
            forReward == VideoReward.NoCoins)
        {
            currentVid = keyVid_diamond;
        }
        else if (forReward == VideoReward.doubleCoin)
        {
            currentVid = keyVid_coins;
        }
        else if (forReward == VideoReward.tryCharacter)
        {
            currentVid = keyVid_try;
        }
        else if (forReward == VideoReward.tryCharacterMain)
        {
            currentVid = keyVid_try;
        }
        else if (forReward == VideoReward.freeChest)
        {
            currentVid = keyVid_chest;
        }
        else if (forReward == VideoReward.endGame)
        {
            currentVid = keyVid_endGame;
        }
        else if (forReward == VideoReward.freeCoinInShop)
        {
            currentVid = keyVid_freeCoinInShop;
        }
        else if (forReward == VideoReward.startAd)
        {
            currentVid = keyVid_startAd;
        }
        else if (forReward == VideoReward.extraBonus)
        {
            currentVid = keyVid_extraBonus;
        }
        else if (forReward == VideoReward.luckyturntable)
        {
            currentVid = keyVid_luckyturntable;
        }
        else if (forReward == VideoReward.luckyturntableDouble)
        {
            currentVid = keyVid_luckyturntableDouble;
        }
        else if (forReward == VideoReward.daily)
        {
            currentVid = keyVid_daily;
        }
        else if (forReward == VideoReward.battleResult10Coin)
        {
            currentVid = keyVid_battleResult10Coin;
        }
        else if (forReward == VideoReward.endGameVideo)
        {
            currentVid = keyVid_endGameVideo;
        }        
        else
        {
            currentVid = keyVid_key;
        }

        // Audio is paused before the ad starts. OnAdFinished resumes it and restarts music when
        // the option is on.
        Singleton<AudioManager>.Instance.Pause();

        if (Singleton<GameSettings>.Instance.saveData.options.music == true)
        {
            Singleton<AudioManager>.Instance.StopMusic(false);
        }

        Singleton<GameSettings>.Instance.isAdShowing = true;

        // Must be set before ShowVideoAd, because OnAdFinished reads it to decide the reward.
        currentVideoReward = forReward;

        SDKUnityCore.instance.ShowVideoAd(
            currentVid,
            new BFCallback(OnAdFinished));
    }

    /// <summary>
    /// Replaces any callback already registered. Call this before ShowRewardedAd for the ad whose
    /// reward it should grant.
    /// </summary>
    public void SetAfterVideoAction(System.Action action)
    {
        afterVideo = action;
    }

    /// <summary>
    /// Replaces any previous error callback. It runs only on a failed ad.
    /// </summary>
    public void SetErrorAction(System.Action action)
    {
        errorAction = action;
    }

    /// <summary>
    /// Maps the reward to an ad unit with a shorter table than ShowRewardedAd, writing currentVid
    /// as a side effect. It reports whether the SDK has a video cached for that unit.
    /// </summary>
    public bool IsRewardedAdsReady(VideoReward forReward)
    {
        if (forReward == VideoReward.key)
        {
            currentVid = keyVid_key;
        }
        else if (forReward == VideoReward.diamondSingle ||
            forReward == VideoReward.diamondMulti)
        {
            currentVid = keyVid_diamond;
        }
        else if (forReward == VideoReward.doubleCoin)
        {
            currentVid = keyVid_coins;
        }
        else if (forReward == VideoReward.tryCharacter)
        {
            currentVid = keyVid_try;
        }
        else if (forReward == VideoReward.tryCharacterMain)
        {
            currentVid = keyVid_try;
        }
        else if (forReward == VideoReward.freeChest)
        {
            currentVid = keyVid_chest;
        }
        else if (forReward == VideoReward.endGame)
        {
            currentVid = keyVid_endGame;
        }
        else
        {
            currentVid = keyVid_key;
        }

        return SDKUnityCore.instance.HasCachedVideo(currentVid);
    }
    
    public bool IsSkippableAdsReady()
    {
        return false;
    }



    /// <summary>
    /// Reads the wait time and the daily cap from remote settings on every call. It offers the
    /// automatic ad only after the main tutorial is finished and no video has been shown this
    /// session.
    /// </summary>
    public void checkEndGameVideo()
    {
        adWaitTime = IDSSettingManager.Instance.GetIDSSetting_Int("video_ad_time");
        FreeItemSpawner.maxEndGameVideoCount = IDSSettingManager.Instance.GetIDSSetting_Int("video_ad_cnt");
        Debug.LogError("adWaitTime: " + adWaitTime + " maxEndGameVideoCount:" + FreeItemSpawner.maxEndGameVideoCount);
        //check guide finish

        if (!Singleton<NewTutorialManager>.Instance.IsMainGuideFinished)
            return;

        if (hasWatchVideo)
            return;
        Debug.LogError("checkEndGameVideo: gs.sessionTime:" + Singleton<GameSettings>.Instance.sessionTime + " gs.lastFreeDiamondMultiTime:" + lastShowEndGameVideoTime + " iWaitTime:" + adWaitTime);
        //time
        if (Singleton<GameSettings>.Instance.sessionTime > lastShowEndGameVideoTime + adWaitTime
            && Singleton<AdsController>.Instance.IsRewardedAdsReady(VideoReward.endGameVideo)
            && FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_EndGameVideoCount) < FreeItemSpawner.maxEndGameVideoCount)
        {
            // Reached only when session time exceeds the last show plus adWaitTime, a video is
            // cached, and today's count is under the cap. For example, with adWaitTime 3600 and
            // last show 0, sessionTime 3601 qualifies.
            lastShowEndGameVideoTime = Singleton<GameSettings>.Instance.sessionTime;

            // The daily count is incremented and saved before the ad plays, so a failed or closed
            // video still counts toward the cap.
            PlayerPrefs.SetInt(FreeItemSpawner.Key_EndGameVideoCount, FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_EndGameVideoCount) + 1);
            PlayerPrefs.Save();

            ShowRewardedAd(VideoReward.endGameVideo);

            // video
            IDSEventLog.AdEvent("Ad_endgame_video", AdStatus.start, 0, 0);
        }
    }
}
