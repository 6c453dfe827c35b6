/*
 * Drives the main menu screen: showing it clears leftover battle-mode flags, fills in the player's
 * unit, name, ad buttons, free-chest timer, shop shake and upgrade tip, then builds the rank panel
 * from summary info that is either cached in GameSettings or fetched once. Each time that info is
 * applied, CheckGuide runs and advances the tutorial by its current state. When the tutorial is
 * finished, it plays at most one mode-unlock animation per call. UIMainModeCmp draws each extra
 * mode button as locked (gray material) or open and plays the unlock animation; a click on the
 * guide background calls CheckGuide again, so unlocks and the later popups follow one after
 * another. UIMainZhanDao only hides its red tip whenever it is enabled.
 */
using System.Diagnostics;
using UnityEngine;
using System.Collections;
using System.Text;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Debug = UnityEngine.Debug;
using Infinario;


public class UIMain : UIScreen
{
	#region FIELD
	/// <summary>
	/// Set in Awake so that other code can reach the live main screen.
	/// </summary>
	public static UIMain Instance;
	public GameObject rightButton;
	[Header("UI Shop")]
	public SmoothShake shopGoShake;
	public ScalePulseUIObject shopGoPulse;
	[Header("Free Chest")]
	public GameObject freeChestGO;
	public GameObject freeChestTimerGO;
	public SmoothShake freeChestShake;
	public ScalePulseUIObject freeChestPulse;
	public Text freeChestTime;
	public TweenPosition freeChestHeaderTween;
	public GameObject freeChestTutorialArrow;
	public CanvasGroup arrowGroup;
	public GameObject openImage;
	public GameObject openParticles;
	[Header("User Info")]
	public UnitMenuSettings UnitItemSelf;
	public Text txtPlayerName;
	[Header("ads")]
	public GameObject goFirstAd;
	public GameObject goDailyRewardsAd;
	[Header("Ranks")]
	public Text txtRank;
	public GameObject[] duanWeiIconGOs;
	public Sprite duanWeiStarGray;
	public Sprite duanWeiStarNormal;
	public Image[] duanWeiStarImages;
	public Text txtDuanWeiInfo;
	[Header("Other Modes")]
	public UIMainModeCmp challage5PCmp;
	public UIMainModeCmp localBattleCmp;
	public UIMainModeCmp zhanDaoCmp;
	[Header("Guide")]
	public Transform Guide_PaiWeiInfos;
	public Transform Guide_Shop;
	public Transform Guide_NameChange;
	public Transform Guide_Text;
	public Text     Guide_Text_Content;
	public Transform Guide_Text_Chest;
	[Header("Other")]
	public GameObject luckyturnRedTip;
	public GameObject upgradeTips;
	/// <summary>
	/// Anchored position of rightButton recorded in Awake; FixedUpdate offsets from it instead of
	/// from the current position, so the shift never builds up.
	/// </summary>
	private Vector3 rightTransform;
	/// <summary>
	/// Cooldown, in GameSettings.sessionTime units, before the upgrade tip may show again after it
	/// has shown.
	/// </summary>
	public const float WaitTime = 1800.0f; 
	/// <summary>
	/// Static, so the cooldown lasts across repeated Show calls for as long as the app keeps these
	/// values; both start at 0, so the first check passes.
	/// </summary>
	public static float lastShowUpgradeTipTime;
	public static float lastShowUpgradeTipWaitTime;
	/// <summary>
	/// PlayerPrefs key that holds the short date string of the day the shop button last shook.
	/// </summary>
	private string Key_shake_date="KEY_SHAKE_SHOP";

	#endregion
	#region UNITY_CALLBACKS
	
	void Awake()
	{
		Instance = this;
		rightTransform = ((RectTransform)rightButton.transform).anchoredPosition3D;
	}

	/// <summary>
	/// Runs every physics step so the button follows device rotation: on notch devices held
	/// LandscapeRight it moves 70 units left of the recorded position, otherwise it returns to it.
	/// On iPad it is left alone, so the shift and 0.9 scale from Show stay.
	/// </summary>
	void FixedUpdate(){

		if (Utils.isIpad()) {
		} else if(Utils.IsNotchDevice() && Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
			((RectTransform)rightButton.transform).anchoredPosition3D = rightTransform + new Vector3(-70,0,0);
		} else {
			((RectTransform)rightButton.transform).anchoredPosition3D = rightTransform;
		}
	}

	#endregion

	#region Screen DO
	
	public override void Show()
	{
		base.Show();

		goDailyRewardsAd.SetActive (false);
		PopupManager.Instance.PausePopup = false;
		Guide_NameChange.gameObject.SetActive (false);
		// Clears every battle-mode flag so that a return from any battle starts the menu in a
		// neutral state.
		GameSettings.Instance.isInZhanDao = false;
		GameSettings.Instance.isLocalMultiplayerGame = false;
		GameSettings.Instance.isOnlineMultiplayerGame = false;
		GameSettings.Instance.isOnlineMultiplayerGameSimulate = false;
		GameSettings.Instance.isFriendBattle = false;
		UIPKPlayerSelect.OtherPlayerPVPStateInfo = null;

		UpdateChestTime();
		int selectedUnitUniqueID = GameSettings.Instance.SelectedPKUniqueID;
		Debug.LogError("selectedUnitUniqueID:" + selectedUnitUniqueID);

		if (Utils.isIpad ()) {
			Debug.LogWarning ("ipad");
			((RectTransform)rightButton.transform).anchoredPosition = rightTransform + new Vector3(80f,0f,0f);
			rightButton.transform.localScale = new Vector3(0.9f,0.9f,1f);
		}
		UnitData unit = GameSettings.Instance.GetUnitData(selectedUnitUniqueID);
		UnitItemSelf.Init(unit, UnitMenuSettings.InitType.pvp, false, false);
		string playerName = GameSettings.Instance.playerData.nickname;
		txtPlayerName.text = playerName;

		// Once the starter ad pack has been shown, the first-ad button stays hidden and the
		// daily-rewards ad appears only if a freeGems video is ready. Before that, the first-ad
		// button depends on the startAd video being ready.
		if (GameSettings.Instance.saveData.starterADPackShowed) { 
			goFirstAd.SetActive(false);
			if(AdsController.Instance.IsRewardedAdsReady(AdsController.VideoReward.freeGems)){
				goDailyRewardsAd.SetActive(true);
			}
		} else {
			if (AdsController.Instance.IsRewardedAdsReady (AdsController.VideoReward.startAd)) {
				goFirstAd.SetActive (true);
			} else {
				goFirstAd.SetActive (false);
			}
		}

		CurrencyBar.Instance.SetVisibility(true);
		UIMenuBar.Instance.Hide();

		// The ZhanDao mode stays locked and gray until the tutorial reaches OpenZhanDao.
		if (NewTutorialManager.Instance.MainTutorialState < NewTutorialState.OpenZhanDao) {
			zhanDaoCmp.Init (false, false);
		} else {
			zhanDaoCmp.Init (true, true);
		}

		// Summary info is fetched only while nothing is cached. Either branch ends in Init plus
		// CheckGuide, immediately or after the request returns.
		if (GameSettings.Instance.UIMainSummaryInfo == null) {
			StartCoroutine(RequestMainSummaryInfo());
		} else {
			ResetSummaryInfoData ();
		}

		UpdateLuckyturnTip ();

		AdsController.Instance.RequestVideo ();

		checkFailGuideActions();

		shakeShop();

		showCanUpgradeTip();
	}

	/// <summary>
	/// Points the player to one unit that has enough cards for its next level, limited by the main
	/// guide being finished, a persisted click counter capped at maxUpgradeCount and the session
	/// cooldown.
	/// </summary>
	private  void showCanUpgradeTip(){
		if (upgradeTips != null) {
			upgradeTips.SetActive (false);
		}

		if (!NewTutorialManager.Instance.IsMainGuideFinished) {
			return;
		}

		if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_MainUpgradeTipCount) >= FreeItemSpawner.maxUpgradeCount) {
			return;
		}

		if (GameSettings.Instance.sessionTime < lastShowUpgradeTipTime + lastShowUpgradeTipWaitTime) {
			Debug.LogWarning ("wait 10s ");
			return;
		}

		UnitData[] allUnitsData = GameSettings.Instance.unitsData;
		List<UnitData> canReachUnitIDLevels = new List<UnitData>();
		UnitData unit,tempMax;

		tempMax = new UnitData();
		tempMax.uniqueID = -1;

		// Collects each unit whose cards meet the requirement of its next level.
		for(int i=0;i<allUnitsData.Length;i++){
			UnitData it = allUnitsData[i];
			UnitLevelData levelData = it.GetNextLevelData ();
			if (it.cards >= levelData.requiredCards) {
				canReachUnitIDLevels.Add (it);
			} else {
				continue;
			}
		}

		int numCanReachUnitIdLevels = canReachUnitIDLevels.Count;

		// Picks the target: the currently selected PK unit wins at once; otherwise the highest
		// rarity wins, ties go to the higher level, and an exact tie keeps the earlier unit.
		// Example: A(rarity 1, level 3), B(rarity 2, level 1), C(rarity 2, level 4) gives C,
		// unless B is the selected unit.
		for (int i = 0; i < numCanReachUnitIdLevels; i++) {
			unit = canReachUnitIDLevels [i];
			if (unit.uniqueID == GameSettings.Instance.SelectedPKUniqueID) {
				tempMax = canReachUnitIDLevels [i];
				break;
			} else {
				if (i == 0) { 
					tempMax = canReachUnitIDLevels [i];
				} else {
					if (tempMax.unitRarity < canReachUnitIDLevels [i].unitRarity) { //取出稀有度最大的一个
						tempMax = canReachUnitIDLevels [i];
					} else if (tempMax.unitRarity == canReachUnitIDLevels [i].unitRarity) { //相同稀有度
						if (tempMax.Level < canReachUnitIDLevels [i].Level) //取等级更高的
							tempMax = canReachUnitIDLevels [i];
					}
				}
			}
		}
			

		// A uniqueID of -1 is the sentinel for "no unit qualifies", so nothing is shown, recorded
		// or counted.
		if (tempMax.uniqueID != -1) {
			if (upgradeTips != null) {
				upgradeTips.SetActive (true);
			}
			//记录 显示时间
			lastShowUpgradeTipTime = GameSettings.Instance.sessionTime;
			lastShowUpgradeTipWaitTime = WaitTime;
			//记录确定显示一条 再加1
			CharactersScreen.setScrollIndex = tempMax.uniqueID;
			PlayerPrefs.SetInt (FreeItemSpawner.Key_MainUpgradeTipCount, FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_MainUpgradeTipCount) + 1);
			PlayerPrefs.Save ();
		}
	}

	/// <summary>
	/// Shakes and pulses the shop button on the first Show of a day while gems are at least 100,
	/// and records that date. A later Show on the same day turns the effects off. Below 100 gems no
	/// date is saved, so the shake can still happen later that day.
	/// </summary>
	private  void shakeShop(){
		string lastRequestDate = PlayerPrefs.GetString(Key_shake_date, String.Empty);
		//晃
		if (GameSettings.Instance.playerData.gems >= 100) {
			if (lastRequestDate != DateTime.Now.ToShortDateString ()) {
				this.shopGoShake.enabled = true;
				this.shopGoShake.Activate ();
				this.shopGoPulse.enabled = true;
				GameSettings.Instance.ShakeShopFlag = true;
				PlayerPrefs.SetString (Key_shake_date, System.DateTime.Now.ToShortDateString ());
				PlayerPrefs.Save ();
			} else {
				this.shopGoShake.enabled = false;
				this.shopGoPulse.enabled = false;
			}
		} else {
			this.shopGoShake.enabled = false;
			this.shopGoPulse.enabled = false;
		}
	}

	/// <summary>
	/// Acts on the advice recorded after a lost battle, then resets it to None so it runs only
	/// once. BuyNewRole opens the shop on characters. ChangeRole and UpgradeRole open the
	/// characters screen before selecting the last character used, so the screen is active when
	/// SelectCharacter runs.
	/// </summary>
	private void checkFailGuideActions(){
		if (GameSettings.Instance.failGuideState != enumFailGuideState.None) {
			switch(GameSettings.Instance.failGuideState){
			case enumFailGuideState.BuyNewRole:

				((UIShop)UIScreenController.Instance.GetScreen (UIScreenType.Shop)).SetCategory(ShopItemType.character);
				UIScreenController.Instance.SwitchToScreen (UIScreenType.Shop);

				break;
			case enumFailGuideState.ChangeRole:
			case enumFailGuideState.UpgradeRole:

				this.OnCharactorClick();

                int charID = GameSettings.Instance.LastFailCharactorId;

				CharactersScreen characterScreen = UIScreenController.Instance.GetScreen (UIScreenType.Charaters) as CharactersScreen;
				if (characterScreen != null) {
					characterScreen.SelectCharacter (charID);
				}

				break;
			}
			GameSettings.Instance.failGuideState = enumFailGuideState.None;
		}
	}

	/// <summary>
	/// Hides the red tip first. Cached data with code 0 decides right away from cnt. Otherwise the
	/// data is requested and the callback shows the tip if cnt is positive, without checking code.
	/// </summary>
	public void UpdateLuckyturnTip(){
		this.luckyturnRedTip.SetActive (false);
		if (LuckyturntablePopup.ltData != null && LuckyturntablePopup.ltData.code == 0) {
			if (LuckyturntablePopup.ltData.cnt > 0) {
				this.luckyturnRedTip.SetActive (true);
			}
		} else {
			StartCoroutine (LuckyturntablePopup.RequestData (() => {
				if (LuckyturntablePopup.ltData != null && LuckyturntablePopup.ltData.cnt > 0) {
					this.luckyturnRedTip.SetActive (true);
				}
			}));
		}
	}
	#endregion
		
	#region NEW-TUTORIAL

	/// <summary>
	/// Callback given to TryCharacterManager: it sets the trial unit and flags auto-start before it
	/// opens PK player select.
	/// </summary>
	void afterTrySelect(int charid) {

        GameSettings.Instance.setTryPKUniqueID(charid);
			
		UIPKPlayerSelect.sAutoStarGame = true;

		OnMultiplayerClicked();
	}

	/// <summary>
	/// Each tutorial state sets up its own guide highlight. OpenZhanDao marks that step finished
	/// and animates the unlock.
	/// </summary>
	public void CheckGuide() {
		if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstRankPK) {
			NewGuideManagerCanvas.Instance.BeginGuide ();
			NewGuideManagerCanvas.Instance.PrepareGuide (this.Guide_PaiWeiInfos, GuideOverType.MultiButton, false);
			NewGuideManagerCanvas.Instance.StartGuide ();
		} else if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.PlayerNameChange) {
			CurrencyBar.Instance.SetVisibility (false);

			Guide_NameChange.gameObject.SetActive (true);
		} else if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FreeChest) {
			NewGuideManagerCanvas.Instance.BeginGuide ();
			NewGuideManagerCanvas.Instance.SetGuideOffset (new Vector3 (1.5f, 0.3f, 0f));
			Guide_Text_Chest.gameObject.SetActive (true);
			NewGuideManagerCanvas.Instance.PrepareGuide (this.freeChestGO.transform, GuideOverType.Button, false);
			NewGuideManagerCanvas.Instance.PrepareGuide (this.Guide_Text_Chest.transform);
			NewGuideManagerCanvas.Instance.StartGuide ();
		} else if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.SecondRankPK) {
			NewTutorialManager.Instance.SecondRankPKState = SecondRankPKState.ClickRankPKbtn;

			NewGuideManagerCanvas.Instance.BeginGuide ();
			NewGuideManagerCanvas.Instance.SetGuideOffset (new Vector3 (1.5f, 0.3f, 0f));
			this.Guide_Text.gameObject.SetActive (true);
			this.Guide_Text_Content.text = "现在就来体验一下新角色的战斗力吧";
			NewGuideManagerCanvas.Instance.PrepareGuide (this.Guide_PaiWeiInfos, GuideOverType.MultiButton, false);
			NewGuideManagerCanvas.Instance.PrepareGuide (this.Guide_Text.transform);
			NewGuideManagerCanvas.Instance.StartGuide ();
		} else if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstAD) {
			GameSettings.Instance.CheckStartAdBonus ();
		} else if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.BuyChest) {
			NewGuideManagerCanvas.Instance.BeginGuide ();
			NewGuideManagerCanvas.Instance.SetGuideOffset (new Vector3 (2f, 0, 0));
			NewGuideManagerCanvas.Instance.PrepareGuide (this.Guide_Shop, GuideOverType.MultiButton, false);
			NewGuideManagerCanvas.Instance.StartGuide ();
		} else if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.OpenZhanDao) {
			NewTutorialManager.Instance.MainGuideStateFinish (NewTutorialState.OpenZhanDao);
			StartCoroutine (zhanDaoCmp.DoUnlock ());
		} else if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.Finished) {
			// Challenge5P takes priority over LocalBattle. The played flag is set locally and
			// saved to the server before the animation starts, so the next CheckGuide, called by
			// guidebackgroundClick, moves on to the next unlock or to CheckOthersAfterGuide.
			UIMainSummaryInfo info = GameSettings.Instance.UIMainSummaryInfo;
			if (info != null) {
				if (info.Challage5PIsOpen && !info.Challage5POpenAnimPlayed) {
					info.Challage5POpenAnimPlayed = true;
					StartCoroutine (DatabaseHandler.Instance.IE_RequestSaveFlags (enumSaveFlags.Challage5Person));
					StartCoroutine (challage5PCmp.DoUnlock ());
				} else if (info.LocalBattleIsOpen && !info.LocalBattleOpenAnimPlayed) {
					info.LocalBattleOpenAnimPlayed = true;
					StartCoroutine (DatabaseHandler.Instance.IE_RequestSaveFlags (enumSaveFlags.LocalBattle));
					StartCoroutine (localBattleCmp.DoUnlock ());
				} else {
					CheckOthersAfterGuide ();
				}
			} else {
				CheckOthersAfterGuide ();
			}
		}
	}


	/// <summary>
	/// After the guide: nothing happens during online multiplayer, a friend-battle replay reopens
	/// the friend battle popup, and a pending season summary shows its reward popup instead of the
	/// daily bonus, trial-character and rate-us checks.
	/// </summary>
	public void CheckOthersAfterGuide() {
		if (GameSettings.Instance.isOnlineMultiplayerGame)
			return;

		if (GameSettings.Instance.isFriendBattlePlayAgain) {
			OnLocalMultiplayerClicked();
			return;
		}

		if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.Finished) {
			if(GameSettings.Instance.seasonStartPVPSummary!=null){
				PopupManager.Instance.ShowPVPSeasonRewardPopup();
			}else {
				GameSettings.Instance.CheckDailyBonus ();
				if (GameSettings.Instance.UIMainSummaryInfo.DuanWeiID >= 2) {
					TryCharacterManager.instance ().checkTryCharacter (afterTrySelect);
				}

				if (GameSettings.Instance.UIMainSummaryInfo.DuanWeiID >= 2 && !GameSettings.Instance.saveData.rateUsAfterMain) { //段位大于银星才请求
					// The flag is saved before the popup shows, so rate-us appears only once.
					GameSettings.Instance.saveData.rateUsAfterMain = true;
					GameSettings.Instance.SaveAll ();
					PopupManager.Instance.ShowRateUsPopup ();
				}
			}
		}
	}

	#endregion

	#region REQUSET-DATA

	IEnumerator RequestMainSummaryInfo() {
		yield return DatabaseHandler.Instance.IE_RequestMainUISummaryInfo(OnUIMainSummaryInfoCallback);
	}


	/// <summary>
	/// Caches the result so that later Show calls skip the request.
	/// </summary>
	void OnUIMainSummaryInfoCallback(UIMainSummaryInfo info) {
		GameSettings.Instance.UIMainSummaryInfo = info;
		ResetSummaryInfoData ();
	}

	void ResetSummaryInfoData() {
		Init(GameSettings.Instance.UIMainSummaryInfo);
		CheckGuide();
	}

	#endregion

	#region INIT

	/// <summary>
	/// Fills the three star images: the first DuanWeiStarCount use the normal sprite and the rest
	/// use gray, so a count of 2 gives normal, normal, gray.
	/// </summary>
	void Init(UIMainSummaryInfo info) {
		int iStarCount = info.DuanWeiStarCount;
		for (int i = 0; i < 3; i++) {
			if (i < iStarCount) {
				duanWeiStarImages [i].sprite = duanWeiStarNormal;
			} else {
				duanWeiStarImages [i].sprite = duanWeiStarGray;
			}
		}

		int duanWeiID = info.DuanWeiID;
		// Tier IDs start at 1, so ID 1 shows icon 0. IDs out of range are clamped to the first or
		// last icon.
		int iconIndex = Mathf.Clamp (duanWeiID - 1, 0, duanWeiIconGOs.Length - 1);
		for (int i = 0; i < duanWeiIconGOs.Length; i++) {
			if (i == iconIndex) {
				duanWeiIconGOs [i].SetActive (true);
			} else {
				duanWeiIconGOs [i].SetActive (false);
			}
		}

		// Tier 7 hides the star images and writes the star count into the text instead. This
		// method does not turn them back on for other tiers.
		if (duanWeiID == 7) {
			duanWeiStarImages [0].gameObject.SetActive (false);
			duanWeiStarImages [1].gameObject.SetActive (false);
			duanWeiStarImages [2].gameObject.SetActive (false);
		}

		if (duanWeiID == 7) {
			txtDuanWeiInfo.text = info.GetDuanWeiName () + iStarCount.ToString () + "星";
		} else {
			txtDuanWeiInfo.text = info.GetDuanWeiName () + info.GetDuanWeiNumSymbol ();
		}

		txtRank.text = "NO." + info.Rank.ToString ();

		challage5PCmp.Init (info.Challage5PIsOpen, info.Challage5POpenAnimPlayed);
		localBattleCmp.Init (info.LocalBattleIsOpen, info.LocalBattleOpenAnimPlayed);
	}

	#endregion

	#region PING-CHEST

	/// <summary>
	/// Remaining seconds come from the first area: updatedAtTime + shieldTime - ServerTime. For
	/// example, 1000 + 3600 - 2000 gives 2600. With no areas, the chest display is left unchanged.
	/// </summary>
	public void UpdateChestTime() {
		if (GameSettings.Instance.areas != null && GameSettings.Instance.areas.Length > 0) {
			AreaSettings a = GameSettings.Instance.areas [0];
			SetFreeChestTimer (a.updatedAtTime + a.shieldTime - TimeManager.Instance.ServerTime);
		}
	}

	/// <summary>
	/// Always turns the attention effects off first. A positive time starts a countdown; zero or a
	/// negative time opens the chest at once.
	/// </summary>
	public void SetFreeChestTimer(int timeLeft) {
		freeChestShake.enabled = false;
		freeChestPulse.enabled = false;
		if (timeLeft > 0) {
			freeChestTimerGO.SetActive (true);
			this.openImage.SetActive (false);
			this.openParticles.SetActive (false);
			Timer timerCmp;
			// Reuses the existing Timer so that repeated calls do not stack components on the
			// chest object.
			if ((bool)this.freeChestGO.GetComponent<Timer> ()) {
				timerCmp = this.freeChestGO.GetComponent<Timer> ();
			} else {
				timerCmp = this.freeChestGO.AddComponent<Timer> ();
			}
			timerCmp.Init (timeLeft, this.freeChestTime, true, FreeChestTimerExpired);
		} else {
			FreeChestTimerExpired ();
		}
	}

	/// <summary>
	/// Called by the Timer when the countdown reaches zero, or directly when no time is left: shows
	/// the open visuals and starts the shake and pulse.
	/// </summary>
	void FreeChestTimerExpired() {
		this.openImage.SetActive (true);
		this.openParticles.SetActive (true);
		freeChestTimerGO.SetActive(false);
		freeChestShake.enabled = true;
		freeChestShake.Activate ();
		freeChestPulse.enabled = true;
	}
	#endregion

	#region ON-CLICK

	/// <summary>
	/// If data is not ready yet, it is requested first and the popup opens from the callback,
	/// without the tap sound.
	/// </summary>
	public void OnLuckyturntableClicked() {
		if (LuckyturntablePopup.ltData != null && LuckyturntablePopup.ltData.code == 0) {
			AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap, false, 1.0f);
			PopupManager.Instance.ShowLuckyturntablePopup (1, 1);
		} else {
			StartCoroutine (LuckyturntablePopup.RequestData (() => {
				PopupManager.Instance.ShowLuckyturntablePopup(1, 1);
			}));
		}
	}

	public void OnShopClicked() {
		AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap, false, 1.0f);
		CurrencyBar.Instance.gemsNotification.SetActive(false);
		((UIShop)UIScreenController.Instance.GetScreen (UIScreenType.Shop)).SetCategory(ShopItemType.chest);
		UIScreenController.Instance.SwitchToScreen (UIScreenType.Shop);
	}

	public void OnZhanDaoClicked() {
		UIScreenController.Instance.SwitchToScreen (UIScreenType.WorldMap);
		setBackAction ();
	}

	/// <summary>
	/// Clicks are ignored until the summary info marks the mode open. Local multiplayer below works
	/// the same way.
	/// </summary>
	public void OnChallengesClicked() {
		if (GameSettings.Instance.UIMainSummaryInfo.Challage5PIsOpen) {
			AudioManager.Instance.PlayEffect (AudioMenu.Instance.buttonTap, false, 1.0f);
			PopupManager.Instance.ShowChallengePopup (ChallengeType.Main);
		}
	}

	public void OnLocalMultiplayerClicked() {
		if (GameSettings.Instance.UIMainSummaryInfo.LocalBattleIsOpen) {
			PopupManager.Instance.ShowFriendBattlePopup ();
		}
	}

	/// <summary>
	/// Tutorial logging depends on the state. In SecondRankPK the sub-state moves on to
	/// ClickCharactor, because the next step happens on the select screen.
	/// </summary>
	public void OnMultiplayerClicked() {
		Guide_Text.gameObject.SetActive(false);
		if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstRankPK) {
			IDSEventLogManager.instance.Tutorial ("MugameS_Icon_1", "", "");
		}
		if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.SecondRankPK) {
			IDSEventLogManager.instance.Tutorial ("MugameS_Icon_2", "", "");
			NewTutorialManager.Instance.SecondRankPKState = SecondRankPKState.ClickCharactor;
		}

		UIScreenController.Instance.SwitchToScreen (UIScreenType.PKPlayerSelect);
		this.setBackAction ();
	}
	public void btnRankClick(){
		AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap, false, 1.0f);
		PopupManager.Instance.ShowPVPLeaderboardPopup();
	}
	public void btnDailyRewardClick(){
		PopupManager.Instance.ShowDailyRewardsPopup ();
	}
	public void btnADSClick(){
		PopupManager.Instance.ShowStartAdPopup (0, 0);
	}


	public void OnFreeChestClick() {
		Guide_Text_Chest.gameObject.SetActive(false);
		DatabaseHandler.Instance.SendChestRewardRequest(0, 0, 0, -1);
	}

	/// <summary>
	/// Sets isFromMainUI and category 0 before the switch so that the characters screen opens on
	/// its first category.
	/// </summary>
	public void OnCharactorClick() {
		GameSettings.Instance.isFromMainUI = true;
		CharactersScreen.selectedCategory = 0;
		UIScreenController.Instance.SwitchToScreen (UIScreenType.Charaters);
		AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap, false, 1.0f);
		
		this.setBackAction();
	}

	/// <summary>
	/// Clears the old handler before adding one, so Back runs a single action that returns to Main.
	/// </summary>
	void setBackAction() {
		CurrencyBar.Instance.ClearBackButtonAction();
		CurrencyBar.Instance.SetBackButtonAction(
			delegate {
				UIScreenController.Instance.SwitchToScreen (UIScreenType.Main);
			}
		);
		CurrencyBar.Instance.SetBackButtonVisibility(true);
	}

	#endregion

}

public class UIMainModeCmp : MonoBehaviour {
	public Image mainImage;
	public Image titleImage;
	public GameObject goLock;
	public Material grayMaterial;
	public ParticleSystem unlockPS;
	public GameObject goTip;
	public MultiImageButton btnTrigger;
	public GameObject goActive;

	private bool _isOpen;
	public bool IsOpen {
		get {
			return _isOpen;
		}
	}

	/// <summary>
	/// The button is shown normally only when the mode is open and its unlock animation has played.
	/// An open mode whose animation has not played stays gray and locked, so DoUnlock can reveal
	/// it. Resets the material's _Colorfulness to 0 (fully gray).
	/// </summary>
	public void Init(bool isOpen, bool isAnimPlayed) {
		this._isOpen = isOpen;
		this.grayMaterial.SetFloat ("_Colorfulness", 0f);
		this.goTip.SetActive (false);
		if (isOpen && isAnimPlayed) {
			this.mainImage.material = null;
			this.titleImage.material = null;
			this.goLock.SetActive (false);
		} else {
			this.mainImage.material = this.grayMaterial;
			this.titleImage.material = this.grayMaterial;
			this.goLock.SetActive (true);

			if (this.goActive != null) {
				this.goActive.SetActive (false);
			}
		}
		// guideClick removes itself when it first runs, so the tip is dismissed only once per
		// registration.
		this.btnTrigger.onClick.AddListener (this.guideClick);
	}

	/// <summary>
	/// Never reset to false, so a component runs its unlock sequence at most once. Later calls only
	/// yield a frame.
	/// </summary>
	private bool isDoUnlocking = false;
	public IEnumerator DoUnlock() {
		if (this.isDoUnlocking) {
			yield return null;
		} else {
			this.isDoUnlocking = true;
			// The short wait before the guide starts lets the screen settle.
			yield return new WaitForSeconds (0.3f);
			NewGuideManagerCanvas.Instance.BeginGuide ();
			NewGuideManagerCanvas.Instance.SetGuideOffset (new Vector3 (0.5f, -2f, 0f));
			NewGuideManagerCanvas.Instance.PrepareGuide (this.gameObject, GuideOverType.MultiButton, false);
			NewGuideManagerCanvas.Instance.StartGuide ();
			NewGuideManagerCanvas.Instance.HideHand ();

			yield return null;
			// The button stays disabled during the fade so the animation cannot be interrupted by
			// a click.
			this.btnTrigger.enabled = false;
			goLock.SetActive (false);
			Material grayMater = grayMaterial;
			float colorfulnetValue = 0;
			// Raises _Colorfulness from 0 to 1 by frame deltaTime, clamped at 1, so the fade from
			// gray to color takes about one second whatever the frame rate; at 60 fps that is
			// about 60 frames.
			while (colorfulnetValue < 1) {
				colorfulnetValue += Time.deltaTime;
				if (colorfulnetValue > 1)
					colorfulnetValue = 1;
				grayMater.SetFloat ("_Colorfulness", colorfulnetValue);
				yield return null;
			}
			this.mainImage.material = null;
			this.titleImage.material = null;
			this.unlockPS.gameObject.SetActive (false);
			this.btnTrigger.enabled = true;
			// Registers the background click so that closing this guide continues the tutorial
			// through CheckGuide.
			NewGuideManagerCanvas.Instance.EnableBackgroundTriggerClick (guidebackgroundClick);

			yield return null;
			this.goTip.SetActive (true);
		}
	}

	private void guideClick() {
		this.goTip.SetActive (false);
		this.btnTrigger.onClick.RemoveListener (this.guideClick);
	}

	//这里只处理新手引导关闭outlinewhite响应的事件
	//背景处理没有新手引导时的关闭
	private void guidebackgroundClick() {
		// Calls CheckGuide again only while Main is the current screen, so the next unlock or
		// popup does not start behind another screen.
		this.guideClick ();
		if (UIScreenController.Instance.currentScreen != null && UIScreenController.Instance.currentScreen.screenType == UIScreenType.Main) {
			UIMain mainUI = UIScreenController.Instance.GetScreen (UIScreenType.Main) as UIMain;
			mainUI.CheckGuide ();
		}
	}
}

public class UIMainZhanDao : MonoBehaviour {
	[Header("Red Tip")]
	public GameObject goRedTip;

	private void OnEnable()
	{
		// Hides the red tip every time the object becomes enabled.
		this.goRedTip.SetActive (false);
	}
}
