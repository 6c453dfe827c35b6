/*
 * Shows the popup for unlocking a reward chest. Show calls Initialize, which loads the chest
 * sprite and picks one of two panels: pay with keys when the player holds enough, otherwise pay
 * with diamonds. Initialize also toggles the free-keys ad panel and the ad-unlock button by
 * rewarded-ad readiness. ExecuteYes sends the chest request with currencyType, which stays 0
 * unless ExecuteAD set it to -1 before the video. The tutorial methods lock popup hiding and the
 * later button while the tutorial runs. ShowUnlockTutorialText also saves chestUnlockPopupShowed,
 * which Initialize later requires before it shows the free-keys panel.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ChestUnlockPopup : PopupTemplate {

	public Image chestImage;
	public Text description;
	public GameObject unlockWithKeys;
	public GameObject unlockWithDiamonds;
	public Text keysPrice;
	public Text diamondsPrice;
	public Button later;
	public Button unLock;
	public Image unLockImage;
	[Header("Tutorial")]
	public GameObject unlockTutorialGO;
	public GameObject unlockHandTutorial;
	public TweenScale unlockScale;
	public Animation unlockClickAnimation;

	[Header("Second popup")]
	public GameObject bgFreeKeys;
	public Button okButton;
	public Button freeButton;

	private int currencyType;
	private bool bossChest;
	private bool isTutorialActive;

	public override void Show() {

		base.Show();
		Initialize();

	}

	public void Initialize() {
		chestImage.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex((int)popupData.chestType), typeof(Sprite)) as Sprite;
		currencyType = 0;
		unlockTutorialGO.SetActive(false);
		unlockHandTutorial.SetActive(false);
		// The key panel needs a positive key price and enough keys in stock. For example, a price
		// of 3 keys with 1 key held falls to the diamond branch.
		if(popupData.keys > 0 && Singleton<GameSettings>.Instance.playerData.keys >= popupData.keys) {
			description.text = ScriptLocalization.Get("chestUnlockTitle");
			keysPrice.text = popupData.keys.ToString();
			unlockWithKeys.SetActive(true);
			unlockWithDiamonds.SetActive(false);
		}
		else {
			int price = popupData.keys;
			string missingKeysText = ScriptLocalization.Get("missingKeys");
			// The extra pay-the-rest line is appended only when the player holds at least one key.
			description.text = string.Format(missingKeysText, price.ToString()) + ((Singleton<GameSettings>.Instance.playerData.keys > 0) ? "\n" + ScriptLocalization.Get("missingKeysPayRest") : string.Empty);
			// The diamond price converts the full key price, not the shortfall. For example, 3
			// keys at a keyToDiamonds rate of 10 shows 30.
			diamondsPrice.text = (price * Singleton<GameSettings>.Instance.globals.keyToDiamonds).ToString();
			unlockWithKeys.SetActive(false);
			unlockWithDiamonds.SetActive(true);
		}

		bgFreeKeys.transform.localScale = Vector3.one;
		bgFreeKeys.GetComponent<KeysPopup>().Initialize(false);
		// The free-keys panel needs all four conditions: free key ads left, a key video ready, the
		// tutorial flag saved, and the player short of keys.
		if (Singleton<GameSettings>.Instance.freeKeyAds > 0 && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.key) && Singleton<GameSettings>.Instance.saveData.chestUnlockPopupShowed && Singleton<GameSettings>.Instance.playerData.keys < popupData.keys) {
			bgFreeKeys.SetActive(true);
			IDSEventLog.AdEvent("Ad_Key", AdStatus.start, 0, 0);
		}
		else {
			bgFreeKeys.SetActive(false);
		}
		// The ad-unlock button is usable and tinted only while a free-chest video is ready;
		// otherwise it is greyed and disabled.
		if(Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.freeChest)) {
			unLock.interactable = true;
			unLockImage.color = new Color32(91, 202, 244, 255);
			IDSEventLog.AdEvent("Ad_Additionalrewards", AdStatus.start, 0, 0);
		} else {
			unLock.interactable = false;
			unLockImage.color = Color.gray;
		}
	}

	public void ExecuteAD() {
		if(Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.freeChest)) {
			// The callback is registered before the ad starts, so ExecuteYes runs only after the
			// video completes; currency -1 asks for the chest as the ad's reward.
			currencyType = -1;
			Singleton<AdsController>.Instance.SetAfterVideoAction(ExecuteYes);
			Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.freeChest);
		}
	}

	public void ExecuteYes() {
		// currencyType is 0 (keys, or gems when keys are short) unless ExecuteAD set it to -1.
		Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(popupData.areaIndex, currencyType, (int)popupData.chestCategory, (int)popupData.chestType);
		Analytics.Instance.logPurchaseEvent("chest unlock", Currency.keys, popupData.keys, "chest_unlock");
		// Closing the tutorial first restores PopupManager.CanHide, so the Hide call below can
		// close the popup.
		if(isTutorialActive) {
			HideUnlockTutorial();
			IDSEventLogManager.instance.TutorialIsland1("Island1_box_open", string.Empty, string.Empty);
		}
		Hide();
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
	}

	public void ExecuteNo() {
		Hide();
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
	}

	public void ShowUnlockTutorialText() {
		// While CanHide is false and later is disabled, the popup stays open until the player
		// unlocks the chest; HideUnlockTutorial reverses both.
		Singleton<PopupManager>.Instance.CanHide = false;
		unlockHandTutorial.SetActive(true);
		unlockClickAnimation.Play();
		unlockTutorialGO.SetActive(true);
		unlockScale.PlayForward(true);
		later.interactable = false;
		isTutorialActive = true;
		// The flag is saved at once, so the next Initialize can offer the free-keys panel.
		Singleton<GameSettings>.Instance.saveData.chestUnlockPopupShowed = true;
		Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
		Singleton<GameSettings>.Instance.SaveAll();
	}

	public void HideUnlockTutorial() {
		unlockHandTutorial.SetActive(false);
		unlockScale.PlayReverse(true);
		Singleton<PopupManager>.Instance.CanHide = true;
		isTutorialActive = false;
		later.interactable = true;
	}

	public override void Hide() {
		base.Hide();
		Debug.Log("Hiding");
	}
}
