/*
 * Shows a one-time popup that grants coins, gems and a card after a rewarded ad. Show puts the
 * card texture on the mesh and records whether the popup was opened with areaIndex 1, which later
 * makes Hide switch to the shop's chest category. ExecuteContinue registers the success callback
 * before requesting the ad, so the reward is granted only through that callback. The callback
 * sends a bonus transaction, marks the pack claimed and closes the popup. The server's reply then
 * swaps the main screen's ad buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class StarterADPopup : PopupTemplate
{
	public GameObject btnGet;
	public Text limitedTimeOfferText;
	public Image chestImage;
	public Text chestNameText;
	public Text coinsText;
	public Text gemsText;
	public MeshRenderer cardMeshes;

	[Header("Sprites")]
	public Sprite[] chestSprites;

	private Coroutine updateCoroutine;

	bool isBackToShop = false;

	public override void Show ()
	{
		base.Show ();
		// areaIndex 1 is the only value that sets isBackToShop, and Hide reads the flag.
		if(popupData.areaIndex == 1)
		{
			isBackToShop = true;

		}else{
			isBackToShop = false;
		}
		SetCardMesh();
	}

	void SetCardMesh () {
		var tempIcon = Resources.Load("icon_full_duke", typeof(Sprite)) as Sprite;
		// Sprite.texture is the whole source texture, not just the sprite's rect, and reading
		// .material gives this renderer its own material instance.
		cardMeshes.material.mainTexture = tempIcon.texture;
	}

	public void ExecuteContinue()
	{       
        Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.buttonTap);
        // The callback has to be registered before the ad is requested so that a finished video
        // reaches OnVideoShowSucessCallback.
        Singleton<AdsController>.Instance.SetAfterVideoAction (OnVideoShowSucessCallback);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.startAd);
    }

	public override void ShowAnimationComplete()
	{
		base.ShowAnimationComplete();
		Singleton<PopupManager>.Instance.CanHide = true;
	}

	public override void Hide ()
	{
		base.Hide ();
		if (isBackToShop) {
			(Singleton<UIScreenController>.Instance.GetScreen (UIScreenType.Shop) as UIShop).SetCategory (ShopItemType.chest);
			Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.Shop);
		}
		if (!Singleton<NewTutorialManager>.Instance.IsMainGuideFinished) {
			UIMain uiMain = Singleton<UIScreenController>.Instance.GetScreen (UIScreenType.Main) as UIMain;
			if (uiMain != null) {
				uiMain.CheckGuide ();
			}
		}
	}

	public void ExcuseClose ()
	{

		Hide ();
	}

	void AddNewClickRecord(){
		PlayerPrefs.Save ();
	}



	void OnVideoShowSucessCallback()
	{
		Singleton<CurrencyBar>.Instance.MakeCurrencyEffect (Currency.coins, btnGet.transform.position, Singleton<PopupManager>.Instance.transform, Singleton<PopupManager>.Instance.gameObject.layer);
		Singleton<CurrencyBar>.Instance.MakeCurrencyEffect (Currency.gems, btnGet.transform.position, Singleton<PopupManager>.Instance.transform, Singleton<PopupManager>.Instance.gameObject.layer);
		// Begin and Commit bracket the Prepare calls, so 500 coins, 20 gems and card 103 go to the
		// server as one bonus, and the reply goes to OnAdsFreeCoinCallbackFromServer.
		IDSBonusManager.Instance.BeginGetbonusTrans(IDSBonusID.FirstADSGift);
		IDSBonusManager.Instance.PrepareBonus_Coin(500);
		IDSBonusManager.Instance.PrepareBonus_Gems(20);
		IDSBonusManager.Instance.PrepareBonus_Cards(Rarity.Rare, 103, 1);
		IDSBonusManager.Instance.CommitGetBonusTrans(OnAdsFreeCoinCallbackFromServer);
		// The claimed flag is set locally right away, before the server replies.
		Singleton<GameSettings>.Instance.saveData.starterADPackClaimed = true;
		ExcuseClose ();

        IDSEventLog.AdEvent("Ad_fisttime", AdStatus.finish, 300, 10);
    }

	void OnAdsFreeCoinCallbackFromServer(bool result)
	{
		// The shown flag is saved and the ad buttons swapped only while the main screen is
		// current, whatever the result is.
		if (Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Main) {
			UIMain uiMain = Singleton<UIScreenController>.Instance.GetScreen<UIMain> (UIScreenType.Main);

			Singleton<GameSettings>.Instance.saveData.starterADPackShowed = true;
			Singleton<GameSettings>.Instance.SaveAll ();
			uiMain.goFirstAd.SetActive(false);
            uiMain.goDailyRewardsAd.SetActive(true);
        }
		Debug.LogError ("OnAdsFreeCoinCallbackFromServer: " + result);
	}
}
