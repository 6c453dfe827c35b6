/*
 * Offers a normal or a doubled reward, showing popupData.coins as the normal amount and
 * popupData.diamonds as the doubled one. The normal button runs afterCancel; the double button
 * plays a rewarded ad, and the ad controller runs afterOk after the video. Hide runs afterCancel
 * unless a button has already chosen a path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DoubleCoinPopup : PopupTemplate
{
    public Text valueNormal;
    public Text valueDouble;
    /// <summary>
    /// Set by both buttons before Hide, so Hide does not run afterCancel; the normal button then
    /// runs it once itself.
    /// </summary>
    bool noCancel = false;

    public override void Show()
    {
        base.Show();
        
        valueNormal.text = popupData.coins.ToString();
        valueDouble.text = popupData.diamonds.ToString();
    }

    public void ExecuteContinueNormal()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        noCancel = true;
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        if (popupData.afterCancel != null)
        {
            popupData.afterCancel();
        }
    }

    public void ExecuteContinueDouble()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        noCancel = true;
        Hide();
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);

        // On this path afterCancel is not run; afterOk is passed to the ad controller to run after
        // the video.
        Singleton<AdsController>.Instance.SetAfterVideoAction(popupData.afterOk);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.doubleCoin);


        // coins_earned carries the doubled amount from popupData.diamonds.
        var analyticsData = new Dictionary<string, object>()
        {
            {"source", "double coins"},
            {"island_number", popupData.areaIndex},
            {"tournament_number", popupData.tourneyIndex+1},
            {"matches_won", string.Empty},
            {"match_count", string.Empty},
            {"coins_earned", popupData.diamonds},
            {"gems_earned", string.Empty}
        };
        Analytics.Instance.VideoStart(analyticsData);
    }

    public override void Hide()
    {
        base.Hide();

        if (!noCancel && popupData.afterCancel != null)
        {
            popupData.afterCancel();
        }
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
    }
}
