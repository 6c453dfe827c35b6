/*
 * Game-over popup that blocks hiding until closed. The video button counts each tap in
 * PlayerPrefs, then plays a rewarded ad. When the ad succeeds, it sends a chest reward request,
 * closes the popup and logs the finish event.
 */
using UnityEngine;
using UnityEngine.UI;

public class FailBonusPopup : PopupTemplate
{
    //RESET EVERY DAY
    public const string Key_SavedServerDate = "SaveedServerDate";
    /// <summary>
    /// Raised by one on every video button tap, before the ad result is known.
    /// </summary>
    public const string Key_SavedClickCount = "SaveedClickCount";
    //--

    public override void Show()
    {
        base.Show();
        // Stays blocked until ExcuseClose sets CanHide back to true before hiding.
        Singleton<PopupManager>.Instance.CanHide = false;
        IDSEventLog.AdEvent("Ad_GameOver", AdStatus.start, 0, 0);
    }

    public void BtnCloseClick()
    {
        ExcuseClose();
    }

    public void BtnVideoView()
    {
        AddNewClickRecord();
        Singleton<AdsController>.Instance.SetAfterVideoAction(OnVideoShowSucessCallback);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.endGame);
    }

    public void ExcuseClose()
    {

        Singleton<PopupManager>.Instance.CanHide = true;
        Hide();
    }

    private void AddNewClickRecord()
    {
        int currentClickedCount = PlayerPrefs.GetInt(Key_SavedClickCount, 0);
        currentClickedCount++;
        PlayerPrefs.SetInt(Key_SavedClickCount, currentClickedCount);
        PlayerPrefs.Save();
    }

    private void OnVideoShowSucessCallback()
    {
        Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(-1, 1, 2, 5);
        ExcuseClose();
        IDSEventLog.AdEvent("Ad_GameOver", AdStatus.finish, 0, 0);
    }

}
