/*
 * Key popup that offers a rewarded ad for a key when one is ready and shows a one-hour countdown
 * while keys are below CurrencyBar.maxKeys. At the cap it switches to an OK button and a max
 * label. Initialize builds the whole state. It runs on Show and again with reset each time the
 * timer expires, right after player data is requested.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.UI;

public class KeysPopup : PopupTemplate
{

    public Text timeValue;
    public Text nextTitle;
    public Text maxTitle;
    public Timer timer;
    public Text descriptionAvailable;
    public Text descriptionLater;
    public Button watchAdButton;
    public Button okButton;

    GameSettings gs;
    Color disabledButton = Color.gray;

    public override void Show()
    {
        base.Show();

        Initialize();
    }

    public void Initialize(bool reset = false)
    {
        gs = Singleton<GameSettings>.Instance;

        watchAdButton.gameObject.SetActive(true);
        okButton.gameObject.SetActive(false);

        // Ad readiness is checked only inside Initialize, so the view does not change while open
        // until Initialize runs again.
        if (Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.key))
        {
            descriptionAvailable.gameObject.SetActive(true);
            descriptionLater.gameObject.SetActive(false);
            watchAdButton.interactable = true;

            IDSEventLog.AdEvent("Ad_Key", AdStatus.start, 0, 0);
        }
        else
        {
            descriptionAvailable.gameObject.SetActive(false);
            descriptionLater.gameObject.SetActive(true);
            watchAdButton.interactable = false;
            watchAdButton.image.color = disabledButton;
        }

        if (gs.playerData.keys < CurrencyBar.maxKeys)
        {
            nextTitle.enabled = true;
            timeValue.enabled = true;
            maxTitle.text = string.Empty;
            timer.gameObject.SetActive(true);

            // With reset, if one more key would reach the cap, the countdown is not restarted and
            // its labels are hidden, although the timer object stays active.
            if (reset && Singleton<GameSettings>.Instance.playerData.keys + 1f >= CurrencyBar.maxKeys)
            {
                nextTitle.enabled = false;
                timeValue.enabled = false;
            }
            else
            {
                // The code treats Percentage as the part of the hour already passed. For example,
                // 0.25 gives (1 - 0.25) * 3600 = 2700 seconds, and reset counts a full 3600.
                int secondsToPass = (int)((1f - (reset ? 0f : Singleton<CurrencyBar>.Instance.Percentage)) * 60f * 60f);
                timer.Init(secondsToPass, timeValue, true, OnTimerExpire, false);
            }
        }
        else
        {
            nextTitle.enabled = false;
            timeValue.enabled = false;
            timer.gameObject.SetActive(false);
        }

        // This runs after the branches above and overrides them at the cap. The ad button is
        // replaced by OK, and both descriptions and the timer are hidden. With a cap of 5, the
        // label ends in 5/5.
        if (Singleton<GameSettings>.Instance.playerData.keys >= CurrencyBar.maxKeys)
        {
            watchAdButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(true);
            timer.gameObject.SetActive(false);
            descriptionAvailable.gameObject.SetActive(false);
            descriptionLater.gameObject.SetActive(false);

            maxTitle.text = ScriptLocalization.Get("maxKeys") + "\n" + CurrencyBar.maxKeys.ToString() + "/" + CurrencyBar.maxKeys.ToString();
        }
    }

    void OnTimerExpire()
    {
        // Initialize(true) runs straight after this request and reads keys from playerData as they
        // stand at that point.
        Singleton<DatabaseHandler>.Instance.RequestPlayerData();
        Initialize(true);
    }

    /// <summary>
    /// Lets the ad start while the popup stays open. The analytics record for the video leaves
    /// gems_earned empty.
    /// </summary>
    public void ExecuteContinueWithoutHide()
    {
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.key);
		Analytics.Instance.logRewardedVideoEvent("FreeKey");

		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);

		Dictionary<string,object> data = new Dictionary<string, object> () {
			{ "source", "free key" },
			{ "island_number", string.Empty },
			{ "tournament_number", string.Empty },
			{ "matches_won", string.Empty },
			{ "match_count", string.Empty },
			{ "coins_earned", string.Empty },
			{ "gems_earned", string.Empty}
		};

		Analytics.Instance.VideoStart(data);
    }

    public void ExecuteContinue()
    {
        ExecuteContinueWithoutHide();
        Hide();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        base.Hide();
    }
}
