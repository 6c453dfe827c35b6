/*
 * Runs the world map screen. On Show it resets mode flags in GameSettings, refreshes each UIArea
 * view from the matching GameSettings area entry and asks the server for fresh area data. It then
 * picks at most one follow-up flow, chosen from flags left by the previous battle or mode. It also
 * schedules boss-reward timers, starts the first-battle tutorial step one frame later and binds
 * the currency bar's back button. Button handlers open popups or switch screens, and most set a
 * back action that returns to this map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Random = UnityEngine.Random;
using UnityEngine.EventSystems;
using System.Xml.Serialization;
using System.Text;

public class UIWorldMap : UIScreen {
	
	/// <summary>
	/// Views for each area, matched by index to GameSettings.areas; entries past either array's
	/// length are skipped when refreshing.
	/// </summary>
	public UIArea[] areas;
	public ScrollRect mapScroll;
	
	[Header("Band")]
	public TweenScale bandScale;
	public TweenTransform bandPosition;
	public TweenAlpha bandAlpha;
	public GameObject bandGO;
	public GameObject bandModel;
	public Animator bandAnimator;

	[Header("Button Battle Result")]
	public GameObject goBtnBattleResult;

	[Header("Guide")]
	public GameObject goGuideFirstBattleTip;
	public GameObject goFirstCell;
	
	/// <summary>
	/// True while the band is shown enlarged; OnBandClicked flips it, and map scrolling is turned
	/// off while it is set.
	/// </summary>
	private bool isBandScaled;
	public bool IsBandScaled { get { return isBandScaled; } }
	
	private Coroutine challengesUpdate;

	public override void Show() {
		base.Show();

		Singleton<PopupManager>.Instance.PausePopup = false;
		
		Singleton<CurrencyBar>.Instance.SetVisibility(true);
		Singleton<GameSettings>.Instance.isFriendBattle = false;

		if (!Singleton<NewTutorialManager>.Instance.IsZhanDaoGuided)
		{
			Singleton<NewTutorialManager>.Instance.StartZhanDaoGuide();
		}
		

		// The first time results are pending, the popup opens and isRevengeShowed is set. Later
		// visits with results still pending only show the button, and no results hides it.
		if (Singleton<GameSettings>.Instance.battleResults.Count > 0 && !Singleton<PopupManager>.Instance.battleResultsPopup.isRevengeShowed) {
			
			Singleton<PopupManager>.Instance.battleResultsPopup.isRevengeShowed = true;
			goBtnBattleResult.SetActive(true);
			Singleton<PopupManager>.Instance.ShowBattleResultsPopup();
		} else if (Singleton<GameSettings>.Instance.battleResults.Count > 0) {
			goBtnBattleResult.SetActive(true);
		} else {
			goBtnBattleResult.SetActive(false);
		}
		
		UpdateAreas();
		
		// 数据请求
		Singleton<DatabaseHandler>.Instance.SendAreasDataRequest();
		
		// Set only when the chain below has already opened a challenge popup, so the Main
		// challenge prompt further down is not stacked on top of it.
		bool isChallengeShowed = false;
		Singleton<GameSettings>.Instance.isInZhanDao = true;
		UIPKPlayerSelect.OtherPlayerPVPStateInfo = null;
		// An else-if chain, so at most one of these flows runs per Show. Returning from a battle
		// takes priority, then a pending area unlock, the boss leaderboard, a challenge game and
		// an online match.
		if (Singleton<GameSettings>.Instance.showLastBattleResults) {
			Singleton<GameSettings>.Instance.showLastBattleResults = false;
			// After a battle, the fail-bonus popup is offered only when the end-game rewarded ad
			// is ready and today's stored count is below the daily limit. In every other case the
			// tournament list for the same area and tournament opens instead.
			if (Singleton<GameSettings>.Instance.checkFailBonus && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.endGame))
            {
				int currentDateClickCount = GetCurrentDateClickCount();
				int maxClickCount = IDSSettingManager.Instance.FailBonusMaxCount;
                Debug.LogError("click count: " + currentDateClickCount + "  maxClickCount:" + maxClickCount);
				if (currentDateClickCount < maxClickCount)
				{
					Singleton<PopupManager>.Instance.ShowFailBonusPop(
					Singleton<GameSettings>.Instance.selectedArea,
					Singleton<GameSettings>.Instance.selectedTournament);
				}
                else
                {
					Singleton<PopupManager>.Instance.ShowTournamentListPopup(
					Singleton<GameSettings>.Instance.selectedArea,
					Singleton<GameSettings>.Instance.selectedTournament);
				}
			}
			else
            {
				Singleton<PopupManager>.Instance.ShowTournamentListPopup(
				Singleton<GameSettings>.Instance.selectedArea,
				Singleton<GameSettings>.Instance.selectedTournament);
			}
			CenterOnArea(Singleton<GameSettings>.Instance.selectedArea);
		} else if (Singleton<DatabaseHandler>.Instance.waitingToUnlockNextArea) {
			StartCoroutine(WaitToUnlockArea());
		} else if (Singleton<GameSettings>.Instance.showBossLeaderboard) {
			Singleton<GameSettings>.Instance.showBossLeaderboard = false;
			if (Singleton<GameSettings>.Instance.saveData.playedBossFight && !Singleton<GameSettings>.Instance.saveData.rateUsAfterBossShowed) {
				Singleton<GameSettings>.Instance.saveData.rateUsAfterBossShowed = true;
				Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
				Singleton<GameSettings>.Instance.SaveAll();
			}
			Singleton<PopupManager>.Instance.ShowBossPopup(Singleton<GameSettings>.Instance.selectedArea);
		} else if (Singleton<GameSettings>.Instance.isChallengeGame) {
			isChallengeShowed = true;
			Singleton<GameSettings>.Instance.isChallengeGame = false;
			Singleton<PopupManager>.Instance.ShowChallengePopup(Singleton<GameSettings>.Instance.challengeGameData.challengeType);
		} else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame) {
			// Returns early, so the Main challenge prompt, boss timers, rate-us check, back button
			// setup and tutorial check below are all skipped for this Show.
			StartCoroutine(IE_GoToMultiplayer());
			return;
		}
		

		// Shown at most once after joining, because challengeShowedAfterJoin is saved as true only
		// when the player is in progress and can play.
		if (!isChallengeShowed && !Singleton<GameSettings>.Instance.saveData.challengeShowedAfterJoin && Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Main)) {
			if (Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Main).GetCurrentState() == ChallengeStateEnum.InProgress) {
				
				if (Singleton<GameSettings>.Instance.GetChallengeData(ChallengeType.Main).GetMyPlayerData().CanPlay()) {
					Singleton<GameSettings>.Instance.saveData.challengeShowedAfterJoin = true;
					Singleton<PopupManager>.Instance.ShowChallengePopup(ChallengeType.Main);
				}
			}
		}

		Singleton<GameSettings>.Instance.isLocalMultiplayerGame = false;

		// 清除boss倒计时
		Singleton<TimeManager>.Instance.RemoveEvent(TimeManager.EventID.mapBoss);

		// 绑定boss奖励
		bool hasUnlockedBoss4 = false;
		var areas = Singleton<GameSettings>.Instance.areas;
		// Starts at index 1, so area 0 never gets a boss timer and never counts toward the rate-us
		// check.
		for (int i = 1; i< areas.Length; i++)
		{
			if (areas[i].bossUnlocked)
			{
				// Example: bossLastStart 1000 and bossDuration 5 give 1000 + 5*60 + 4 = 1304.
				var endingTimeTramp = areas[i].bossLastStart + areas[i].bossDuration * 60 + 4;//预留4s的岛屿刷新时间；
				// A clamp between 0 and the value itself turns a negative end time into 0, and the
				// check below then schedules nothing for it.
				endingTimeTramp = Mathf.Clamp(endingTimeTramp, 0, endingTimeTramp);
				if (endingTimeTramp > 0)
				{
					// Every timer shares the mapBoss ID, which the RemoveEvent call above clears
					// on each Show, so timers do not pile up across visits.
					Singleton<TimeManager>.Instance.AddEvent(endingTimeTramp, () => {
						Singleton<DatabaseHandler>.Instance.RequestBossRewards();
						Singleton<DatabaseHandler>.Instance.SendAreasDataRequest();
					}, TimeManager.EventID.mapBoss);
				}
			}
			// Only the area at index 3 being won triggers the one-time rate-us popup. The popup is
			// also held back while another popup is showing.
			if (i == 3 && areas[i].won)
				hasUnlockedBoss4 = true;
		}

		if((!(Singleton<GameSettings>.Instance.saveData.rateUsArea4Showed)) && hasUnlockedBoss4 && !Singleton<PopupManager>.Instance.IsShowingPopUp) {
			Singleton<GameSettings>.Instance.saveData.rateUsArea4Showed = true;
			Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
			Singleton<GameSettings>.Instance.SaveAll();
			Singleton<PopupManager>.Instance.ShowRateUsPopup();
		}

		Singleton<UIMenuBar>.Instance.Hide(false);
		
		// Installs the back action that goes to the main screen. Handlers that leave this map
		// replace it through setBackAction.
		Singleton<CurrencyBar>.Instance.SetBackButtonAction(OnbackbuttonClick);
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
		
		Singleton<GameSettings>.Instance.isInRole = false;
		Singleton<GameSettings>.Instance.isInPVP_RoleSelect = false;


		StartCoroutine(checkGuide());
		//game start
		IDSEventLog.OutGame("Game_homepage");
	}

	//重新启动游戏后，该函数可能会在Show()之前调用
	public void CheckGuide()
	{
		StartCoroutine(checkGuide());
	}

	IEnumerator checkGuide()
	{
		// Waits for the end of the frame, so the guide targets goFirstCell after the layout is
		// built.
		yield return new WaitForEndOfFrame();
		if (Singleton<NewTutorialManager>.Instance.ZhaoDaoState == NewZhanDaoState.TapCell)
		{
			goGuideFirstBattleTip.SetActive(true);
			Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
			Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(goFirstCell, GuideOverType.Button, false);
			Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(goGuideFirstBattleTip);
			// The handler removes itself when it fires, so the TapCell step completes once even if
			// the guide is set up again.
			Singleton<NewGuideManagerCanvas>.Instance.event_BtnClickAction += NewGuideManagerCanvas_Instance_event_BtnClickAction;
			Singleton<NewGuideManagerCanvas>.Instance.StartGuide();
		}
		else
		{
			goGuideFirstBattleTip.SetActive(false);
			// Any tutorial state after BattleStart but not yet Finised ends the tutorial with a
			// one-time notice, so it is not shown again.
			if (Singleton<NewTutorialManager>.Instance.ZhaoDaoState > NewZhanDaoState.BattleStart
				&& Singleton<NewTutorialManager>.Instance.ZhaoDaoState != NewZhanDaoState.Finised)
			{
				Singleton<PopupManager>.Instance.ShowSimplePopup("你可以继续战斗，\r\n直到占领整个岛屿！", null);
				Singleton<NewTutorialManager>.Instance.ZhaoDaoGuideStateFinish(NewZhanDaoState.Finised);
			}
		}
	}
	private void NewGuideManagerCanvas_Instance_event_BtnClickAction()
	{
		Singleton<NewTutorialManager>.Instance.ZhaoDaoGuideStateFinish(NewZhanDaoState.TapCell);
		Singleton<NewGuideManagerCanvas>.Instance.event_BtnClickAction -= NewGuideManagerCanvas_Instance_event_BtnClickAction;
		goGuideFirstBattleTip.SetActive(false);
	}

    private void OnbackbuttonClick()
    {
		Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Main);
	}

	/// <summary>
	/// Returns how many fail-bonus clicks are stored for the current server day, and resets the day
	/// when needed. If the stored date matches today's server date, the stored count is returned.
	/// If the date differs, today's date is saved, the count is reset to 0 and 0 is returned. If no
	/// date can be parsed, only the date is written and 0 is returned. This method never increases
	/// the count.
	/// </summary>
	private int GetCurrentDateClickCount()
    {
		int clickCount = 0;
		string savedDate = PlayerPrefs.GetString("SaveedServerDate", string.Empty);
		DateTime oldDate = DateTime.MinValue;
		bool timeCanParse = DateTime.TryParse(savedDate, out oldDate);
		if (timeCanParse)
		{
			DateTime serverDate = Singleton<TimeManager>.Instance.ServerDateTime.Date;
			// The stored date comes from ToShortDateString, so it parses to midnight and compares
			// equal to ServerDateTime.Date on the same day.
			int comEd = oldDate.CompareTo(serverDate);
			if (comEd == 0)
            {
				clickCount = PlayerPrefs.GetInt("SaveedClickCount", 0);   
			}
			else
			{
				PlayerPrefs.SetString("SaveedServerDate", Singleton<TimeManager>.Instance.ServerDateTime.ToShortDateString());
				PlayerPrefs.SetInt("SaveedClickCount", 0);
				PlayerPrefs.Save();
			}
		}
		else //第一次保存
		{
			PlayerPrefs.SetString("SaveedServerDate", Singleton<TimeManager>.Instance.ServerDateTime.ToShortDateString());
			PlayerPrefs.Save();
		}

        return clickCount;
    }

	IEnumerator IE_GoToMultiplayer() {
		yield return new WaitForEndOfFrame();
		// The flag is cleared before switching, so the next Show does not send the player to
		// multiplayer again.
		Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
		Singleton<UIMenuBar>.Instance.OnMultiplayerClicked();
	}

	IEnumerator WaitToUnlockArea() {
		// Input on the map is blocked until the DatabaseHandler flag clears, so the player cannot
		// tap areas while an unlock is still pending.
		raycaster.enabled = false;
		while (Singleton<DatabaseHandler>.Instance.waitingToUnlockNextArea) {
			yield return null;
		}
		var ass = Singleton<GameSettings>.Instance.areas;
		for (int a=0; a<ass.Length; a++) {
			// Unlock plays only for views still locked whose data is now unlocked; areas that are
			// already unlocked are left as they are.
			if (a < areas.Length && ass[a].state == AreaState.unlocked && areas[a].state == AreaState.locked) {
				areas[a].Unlock();
			}
		}
		raycaster.enabled = true;
	}

	/// <summary>
	/// Scrolls the map so the given area is in view. Indices 0 and 1 are ignored unless force is
	/// set.
	/// </summary>
	public void CenterOnArea(int area, bool force = false) {
		if (area > 1 || force) {
			RectTransform areaRect = areas[area].GetComponent<RectTransform>();
			
			// Forces the layout to update first, so the rect sizes and positions read below are
			// current.
			Canvas.ForceUpdateCanvases();
			
			Vector2 viewport_size = mapScroll.viewport.rect.size*0.5f;
			Vector2 content_size = mapScroll.content.rect.size;
			
			Vector3 area_pos = mapScroll.content.InverseTransformPoint(areaRect.position);
			// Offsets the target by a quarter of the area's size, moving it from the pivot toward
			// the area's middle.
			area_pos += new Vector3(areaRect.rect.size.x, areaRect.rect.size.y, 0f)*0.25f;
			
			Vector2 normalizedPos = new Vector2  (
					Mathf.Clamp01(area_pos.x / (content_size.x - viewport_size.x)),
					1 - Mathf.Clamp01((area_pos.y / -(content_size.y - viewport_size.y)))
				);
			
			// Example: a content width of 2000 and a half-viewport of 500 give 0.25. An area at x
			// 750 gives 750/1500 = 0.5, and the line below shifts that to 0.5 - 0.5*0.25 = 0.375.
			Vector2 viewNormSize = new Vector2(viewport_size.x/content_size.x, viewport_size.y/content_size.y);
			
			normalizedPos.x -= (1 - normalizedPos.x)*viewNormSize.x;
			normalizedPos.y += (normalizedPos.y)*viewNormSize.y;
			
			// The clamps keep the position within the scroll range after the offsets, since
			// normalizedPosition values run from 0 to 1.
			normalizedPos.x = Mathf.Clamp01(normalizedPos.x);
			normalizedPos.y = Mathf.Clamp01(normalizedPos.y);
			
			mapScroll.normalizedPosition = normalizedPos;
		}
	}

	
	// update only area
	public void UpdateArea(int id) {
		// Has no bounds or null checks, so id must be valid in both this view array and
		// GameSettings.areas.
		var settings = Singleton<GameSettings>.Instance.areas;
		areas[id].Init(settings[id]);
	}
	
	public void UpdateAreas() {
		var states = Singleton<GameSettings>.Instance.areas;
		for (int a = 0; a < states.Length; a++) {
			if (a < areas.Length && areas[a] != null) {
				areas[a].Init(states[a]);
			}
		}
	}
	
	public void PlayTourneysShakeEffect(int areaID, List<int> tourneys) {
		areas[areaID].PlayTourneysShakeEffect(tourneys);
	}
	
	public void OnChestButtonTest(int index) {
		// The index is cast straight to ChestRarity and passed with fixed values for the other
		// arguments.
		Singleton<PopupManager>.Instance.ShowChestUnlockPopup(1, ChestType.shop, (ChestRarity)index, 0, 0);
	}
	
	public void OnHelpAreaClicked() {
		Singleton<PopupManager>.Instance.ShowHelpPopup(PopupType.HelpArea);
	}
	
	public void OnBandClicked() {
		// The band stays inactive until the tutorial reaches MenuTourney1.
		if (Singleton<GameSettings>.Instance.saveData.tutorialState < TutorialState.MenuTourney1) {
			return;
		}
		
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);
		
		if (!isBandScaled) {
			isBandScaled = true;
			
			Singleton<CurrencyBar>.Instance.SetVisibility(false);
			Singleton<UIMenuBar>.Instance.Hide(false);
			if (Singleton<UIScreenController>.Instance != null) {
				Singleton<UIScreenController>.Instance.SetBlur(true);
			}
			
			// Showing and hiding use different fade durations: 0.075 when opening and 0.3 when
			// closing. The model also moves to a different render layer while it is enlarged, and
			// back to layer 5 when closed.
			bandPosition.PlayForward(true);
			bandAlpha.duration = 0.075f;
			bandAlpha.PlayForward(true);
			Functions.SetLayerRecursive(bandModel, 24);
		} else {
			isBandScaled = false;
			
			Singleton<CurrencyBar>.Instance.SetVisibility(true);
			Singleton<UIMenuBar>.Instance.Show();
			if (Singleton<UIScreenController>.Instance != null) {
				Singleton<UIScreenController>.Instance.SetBlur(false);
			}
			
			bandPosition.PlayReverse(true);
			bandAlpha.duration = 0.3f;
			bandAlpha.PlayReverse(true);
			Functions.SetLayerRecursive(bandModel, 5);
		}
		mapScroll.horizontal = !isBandScaled;
	}
	
	public override void Hide() {
		base.Hide();
	}
	
	public void OnLockedAreaClicked() {
		Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintLockedArea"));
	}
	
	public void OnChallengesClicked() {
		// The feature is gated by the unlock flag in the main summary info; otherwise a
		// locked-feature message is shown.
		if(Singleton<GameSettings>.Instance.UIMainSummaryInfo.Challage5PIsOpen) {
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
			
			Singleton<PopupManager>.Instance.ShowChallengePopup(ChallengeType.Main);
		}
		else {
			Singleton<TextMessage>.Instance.ShowMessage("段位不够，功能未解锁！");
		}
		
	}

	public void OnLocalMultiplayerClicked() {
		if(Singleton<GameSettings>.Instance.UIMainSummaryInfo.LocalBattleIsOpen) {
			Singleton<PopupManager>.Instance.ShowFriendBattlePopup();
		}
		else {
			Singleton<TextMessage>.Instance.ShowMessage("段位不够，功能未解锁！");
		}
	}

	public void OnMultiplayerClicked() {
		
		Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
		setBackAction();
	}

	public void OnRoleClicked()
	{
		UnitSelectionScreen unitScreen = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
		if (unitScreen != null)
		{
			// Resets the unit screen's lastArea to -2 before switching to it.
			unitScreen.lastArea = -2;
		}
		
		// Area 1 and tournament 0 are selected and isInRole is set before the screen switch, so
		// the characters screen opens with this context.
		Singleton<GameSettings>.Instance.SelectArea(1);
		Singleton<GameSettings>.Instance.SelectTournament(0);
		
		Singleton<GameSettings>.Instance.isInRole = true;
		Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Charaters);
		
		Singleton<PopupManager>.Instance.CanHide = true;

		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		setBackAction();
	}

	public void OnBattleResultClick()
    {
		Singleton<PopupManager>.Instance.ShowBattleResultsPopup();
	}

	/// <summary>
	/// Clears any existing action first, so the back button holds only the return to the world map.
	/// </summary>
	void setBackAction() {
		Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
		Singleton<CurrencyBar>.Instance.SetBackButtonAction(delegate()
		{
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.WorldMap);
		});
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
	}
}
