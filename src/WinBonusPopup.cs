/*
 * Popup shown after a win that offers a rewarded video for extra coins. Show sets
 * PopupManager.CanHide to false, and both close paths go through ExcuseClose, which sets it back
 * to true before hiding. A video request first increments a click count in PlayerPrefs. A
 * successful view then sends the bonus coins and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;
public class WinBonusPopup : PopupTemplate {
    public Text coinText;
    public override void Show()
    {
        base.Show();
        Debug.LogError("coinsCollected:"+GameSettings.Instance.dropCollectedData.coinsCollected);
        PopupManager.Instance.CanHide = false;
        if (coinText)
        {
            coinText.text = "X" + GameSettings.Instance.winCoins;
        }
        IDSEventLog.AdEvent("Ad_Settlement_10", AdStatus.start, 0, 0);
    }


    public void BtnCloseClick()
    {
        ExcuseClose();

    }
    public void BtnVideoView()
    {
        AddNewClickRecord();
        // The callback is registered before the ad starts so that a finished video runs the
        // reward.
        AdsController.Instance.SetAfterVideoAction(OnVideoShowSucessCallback);
        AdsController.Instance.ShowRewardedAd(AdsController.VideoReward.endGame);
    }
    public void ExcuseClose()
    {

        PopupManager.Instance.CanHide = true;
        Hide();
    }

    private void AddNewClickRecord()
    {
        // The count persists across sessions under a key that FreeItemSpawner defines.
        int viewedCount = PlayerPrefs.GetInt(FreeItemSpawner.Key_WinBonusCount, 0);
        viewedCount++;
        PlayerPrefs.SetInt(FreeItemSpawner.Key_WinBonusCount, viewedCount);
        PlayerPrefs.Save();
    }
    private void OnVideoShowSucessCallback()
    {
        // Example: winCoins 5 gives 50, while winCoins of 0 or less gives 1.
        int bonusCoin = 1;
        if (GameSettings.Instance.winCoins > 0)
        {
            bonusCoin = GameSettings.Instance.winCoins * 10;
        }
        DatabaseHandler.Instance.SendAddDropData2(bonusCoin, 0);
        ExcuseClose();
        IDSEventLog.AdEvent("Ad_Settlement_10", AdStatus.finish, bonusCoin, 0);
    }
}
