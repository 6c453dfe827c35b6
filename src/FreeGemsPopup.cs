/*
 * A rewarded-ad offer popup whose art, ad reward and counters all depend on popupData.areaIndex.
 * Indexes 1 and 4 show the single-diamond art, and 2 and 3 show the multi-diamond art. Show picks
 * the art and logs an ad start event. ExecuteContinue requests the rewarded ad, bumps one
 * PlayerPrefs counter and logs analytics. Hide runs afterOk only if ExecuteContinue has run since
 * the last Show.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FreeGemsPopup : PopupTemplate
{

    public GameObject singleDiamond;
    public GameObject multiDiamond;
    public Text descriptionSingle;
    public Text descriptionMulti;
    /// <summary>
    /// Set only by ExecuteContinue and cleared on each Show, so closing the popup any other way
    /// skips popupData.afterOk.
    /// </summary>
    bool isExecuted;

    public override void Show()
    {
        base.Show();
        isExecuted = false;

        // An index other than 1 to 4 matches no branch, so the four objects keep their previous
        // state and no ad event is logged.
        if (popupData.areaIndex == 1)
        {
            singleDiamond.SetActive(true);
            multiDiamond.SetActive(false);
            descriptionSingle.enabled = true;
            descriptionMulti.enabled = false;

            IDSEventLog.AdEvent("Ad_homepage_Gold", AdStatus.start, 0, 0);
        }
        else if(popupData.areaIndex == 2)
        {
            singleDiamond.SetActive(false);
            multiDiamond.SetActive(true);
            descriptionSingle.enabled = false;
            descriptionMulti.enabled = true;

            IDSEventLog.AdEvent("Ad_homepage_Diamonds", AdStatus.start, 0, 0);
        }

        else if (popupData.areaIndex == 3)
        {
            singleDiamond.SetActive(false);
            multiDiamond.SetActive(true);
            descriptionSingle.enabled = false;
            descriptionMulti.enabled = true;

            IDSEventLog.AdEvent("Ad_Notenough_diamonds", AdStatus.start, 0, 0);
        }

        else if (popupData.areaIndex == 4)
        {
            singleDiamond.SetActive(true);
            multiDiamond.SetActive(false);
            descriptionSingle.enabled = true;
            descriptionMulti.enabled = false;

            IDSEventLog.AdEvent("Ad_Notenough_gold", AdStatus.start, 0, 0);
        }
    }

    public void ExecuteContinue()
    {
		Analytics.Instance.logRewardedVideoEvent("FreeGems");

		// This uses the same index-to-reward mapping as Show, checked in a different order. With
		// an index outside 1 to 4, no ad is requested and no counter changes, but analytics and
		// Hide still run.
		if (popupData.areaIndex == 1)
        {
            Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.diamondSingle);
        }
        else if (popupData.areaIndex == 4)
        {
            Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.NoCoins);
        }
        else if (popupData.areaIndex == 2)
        {
            Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.diamondMulti);
        }
        else if (popupData.areaIndex == 3)
        {
            Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.NoGem);
        }

        // Each index increments its own PlayerPrefs counter under a key from FreeItemSpawner. For
        // example, a stored 2 becomes 3, and Save writes it to disk at once.
        if (popupData.areaIndex == 2)
        {
            int freeDiamondCount = PlayerPrefs.GetInt(FreeItemSpawner.Key_FreeDiamondCount, 0);
            freeDiamondCount++;

            PlayerPrefs.SetInt(FreeItemSpawner.Key_FreeDiamondCount, freeDiamondCount);
            PlayerPrefs.Save();
        }

        if (popupData.areaIndex == 3)
        {
            int failDiamondCount = PlayerPrefs.GetInt(FreeItemSpawner.Key_FailDiamondCount, 0);
            failDiamondCount++;

            PlayerPrefs.SetInt(FreeItemSpawner.Key_FailDiamondCount, failDiamondCount);
            PlayerPrefs.Save();
        }

        if (popupData.areaIndex == 1)
        {
            int freeCoinsCount = PlayerPrefs.GetInt(FreeItemSpawner.Key_FreeCoinCount, 0);
            freeCoinsCount++;

            PlayerPrefs.SetInt(FreeItemSpawner.Key_FreeCoinCount, freeCoinsCount);
            PlayerPrefs.Save();
        }

        if (popupData.areaIndex == 4)
        {
            int failCoinsCount = PlayerPrefs.GetInt(FreeItemSpawner.Key_FailCoinsCount, 0);
            failCoinsCount++;

            PlayerPrefs.SetInt(FreeItemSpawner.Key_FailCoinsCount, failCoinsCount);
            PlayerPrefs.Save();
        }

		// Fields that have no meaning here are empty strings. gems_earned is the int 1 for index 1
		// and 3 for every other index.
		Dictionary<string, object> data = new Dictionary<string, object> () {
			{ "source", "free gems" },
			{ "island_number", string.Empty },
			{ "tournament_number", string.Empty },
			{ "matches_won", string.Empty },
			{ "match_count", string.Empty },
			{ "coins_earned", string.Empty },
			{ "gems_earned", popupData.areaIndex == 1 ? 1 : 3}
		};
		Analytics.Instance.VideoStart(data);

        // This must be set before Hide, because Hide reads it to decide whether to call afterOk.
        isExecuted = true;
        Hide();
    }

    public override void Hide()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        // The tap sound plays on every hide path, including the one from ExecuteContinue.
        if (isExecuted && popupData.afterOk != null)
        {
            popupData.afterOk();
        }
        base.Hide();
    }
}
