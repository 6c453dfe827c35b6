/*
 * Queues popup requests and shows them one at a time over the current UI. Each public Show method
 * only appends a PopupData entry to popupPool. Every frame, Update takes the head of that queue,
 * but only when no popup is displayed, the queue is not paused and the active scene's build index
 * is above 0. ShowPopup then dims and blurs the screen, hides the currency bar, activates the
 * matching popup component, hands it the data and records it in actualPopup. It also registers the
 * Escape-key action for that popup. The displayed popup calls back through HidePopupCallback and
 * TryClearActualPopup; clearing actualPopup is what lets the next queued entry appear.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Awake writes the singleton instance itself, so Instance lookups from other components resolve to
/// this object once it has woken.
/// </summary>
public class PopupManager : Singleton<PopupManager>
{
	/// <summary>
	/// Alpha tween on the dimming overlay; ShowPopup plays it forward and HideEffects plays it in
	/// reverse, and for ChestOpen its transform is scaled 1000 times.
	/// </summary>
	public TweenAlpha faderAlpha;

	/// <summary>
	/// ShowEffects stops this tween and HideEffects restarts it from the beginning, so a hide
	/// sequence still running does not overlap the next show.
	/// </summary>
	public TweenState faderState;

	public Image fader;

	/// <summary>
	/// Scene references assigned in the inspector; ShowPopup activates exactly one of these per
	/// queued entry, chosen by its PopupType.
	/// </summary>
	public SimplePopup simplePopup;

	public FailBonusPopup failBonusPopup;

	public ChestUnlockPopup chestUnlockPopup;

	public TourneyListPopup tourneyListPopup;

	public BattleResultsPopup battleResultsPopup;

	public BossPopup bossPopup;

	public NameChangePopup nameChangePopup;

	public ChestOpenPopup chestOpenPopup;

	public OptionsPopup optionsPopup;

	public DebugPopup debugPopup;

	public KeysPopup keysPopup;

	public FreeGemsPopup freeGemsPopup;

	public HelpPopup helpPopup;

	public HelpUpgradePopup helpUpgradePopup;

	public ConsumablePopup consumablesPopup;

	public ConfirmationPopup confirmationPopup;

	public QuitPopup quitPopup;

	public RatePopup ratePopup;

	public NotificationsPopup notificationsPopup;

	public StarterPackPopup starterpackPopup;

	public DoubleCoinPopup doubleCoinPopup;

	public ChallengePopup challengePopup;

	public InviteChallengePopup inviteChallengePopup;

	public MaintenanceWarningPopup maintenanceWarningPopup;

	public NewsPopup newsPopup;

	public LeaderboardScorePopup leaderboardScorePopup;

	public DailyBonusPopup dailyBonusPopup;

	public OneTimeOfferPopup oneTimeOfferPopup;

	public SkinPopup skinPopup;

	public StarterADPopup starterADPopup;

	public WinBonusPopup winBonusPopup;

	public LuckyturntablePopup luckyturntablePopup;

	public BuyCharacterPopup buyCharacterPopup;

	public PVPLeaderboardPopup pvpLeaderboardPopup;

	/// <summary>
	/// ShowPopup routes PopupType.PVPLeaderboardPopup to this component, not to pvpLeaderboardPopup
	/// above.
	/// </summary>
	public PVPLeaderboardPopupNew pvpLeaderboardPopupNew;

	public PVPSeasonRewardPopup pvpSeasonRewardPopup;

	public PVPSeasonStartPopup pvpSeasonStartPopup;

	public TryCharacterPopup tryCharacterPopup;

	public PVPRewardsInfoPopup pvpRewardsInfoPopup;

	public DailyRewardsPopup dailyRewardsPopup;

	public FriendBattle friendBattlePopup;

	/// <summary>
	/// FIFO queue of pending requests; Show methods append at the end and CheckPopupPool consumes
	/// index 0, at most one entry per frame.
	/// </summary>
	private List<PopupData> popupPool;

	/// <summary>
	/// Each entry cancels one future queued popup of that type, and duplicates stack: calling
	/// DontShowNextPopup(Boss) twice discards the next two Boss entries. An entry stays here until
	/// a matching popup reaches the head of the queue.
	/// </summary>
	private List<PopupType> blockedTypes = new List<PopupType>();

	/// <summary>
	/// The popup now on screen; while it is non-null the queue is held and the background image
	/// stays active.
	/// </summary>
	private PopupTemplate actualPopup;

	[HideInInspector]
	public PopupTemplate lastPopup;

	/// <summary>
	/// Copied from PopupData.canHideOnShow in ShowPopup; HideActualPopupByTappingElsewhere checks
	/// it before dismissing.
	/// </summary>
	private bool _canHide;

	private Coroutine periodicUpdateHandle;

	/// <summary>
	/// Escape-key handler for the displayed popup; ShowPopup resets it for every popup, and it is
	/// cleared after one use, so a second press does nothing.
	/// </summary>
	private Action popupBackAction;

	[Space(20f)]
	public Image popupBackground;

	private bool _pause;

	public PopupTemplate GetActualPopup => actualPopup;

	/// <summary>
	/// Set true in ShowPopup and set false in this class only by Reset; UpdateBackButton requires
	/// it before running popupBackAction.
	/// </summary>
	public bool IsShowingPopUp { get; set; }

	public bool CanHide
	{
		get
		{
			return _canHide;
		}
		set
		{
			_canHide = value;
		}
	}

	/// <summary>
	/// popupPool is created here, so Show methods that append to it depend on Awake having run
	/// first.
	/// </summary>
	private void Awake()
	{
		Singleton<PopupManager>.instance = this;
		popupPool = new List<PopupData>();
		IsShowingPopUp = false;
		CanHide = true;
	}

	/// <summary>
	/// The queue is checked before the background so that a popup dequeued this frame gets its
	/// background in the same frame; background and back-button handling continue even while
	/// PausePopup is set.
	/// </summary>
	private void Update()
	{
		if (!PausePopup)
		{
			CheckPopupPool();
		}
		CheckPopupBG();
		UpdateBackButton();
	}

	/// <summary>
	/// Both keys are ignored while the tutorial manager reports IsInGuiding.
	/// </summary>
	private void UpdateBackButton()
	{
		if (!Singleton<NewTutorialManager>.Instance.IsInGuiding)
		{
			if (Input.GetKeyDown(KeyCode.Escape) && IsShowingPopUp && popupBackAction != null)
			{
				// The action usually belongs to the popup itself (its Hide, close or continue
				// method), so invoking it starts that popup's own dismissal.
				popupBackAction();
				popupBackAction = null;
			}
			// Insert queues a daily bonus popup, which still waits its turn in popupPool.
			if (Input.GetKeyDown(KeyCode.Insert))
			{
				ShowDailyBonusPopup();
			}
		}
	}

	/// <summary>
	/// Shows or discards the head of the queue. Nothing happens while a popup is displayed or while
	/// the scene at build index 0 is active, so requests made there wait until another scene is
	/// loaded.
	/// </summary>
	private void CheckPopupPool()
	{
		// actualPopup is compared with Unity's overloaded equality, so a destroyed popup counts as
		// null and releases the queue.
		if (popupPool != null && popupPool.Count > 0 && !(actualPopup != null) && SceneManager.GetActiveScene().buildIndex > 0)
		{
			if (!blockedTypes.Contains(popupPool[0].popupType))
			{
				ShowPopup(popupPool[0]);
			}
			else
			{
				// The blocked entry is used up together with the popup it cancels; RemoveAt below
				// runs in both branches, so the head entry is always consumed.
				blockedTypes.Remove(popupPool[0].popupType);
			}
			popupPool.RemoveAt(0);
		}
	}

	/// <summary>
	/// Drops only pending requests; the displayed popup and the blockedTypes entries are untouched.
	/// </summary>
	public void ClearPools()
	{
		if (popupPool != null && popupPool.Count > 0)
		{
			popupPool.Clear();
		}
	}

	/// <summary>
	/// While true, CheckPopupPool is skipped and requests accumulate; they are shown in order once
	/// it is set back to false.
	/// </summary>
	public bool PausePopup
	{
		get
		{
			return _pause;
		}
		set
		{
			_pause = value;
		}
	}

	/// <summary>
	/// Order matters: effects and sound start first, then shared state is reset, then the matching
	/// component is activated and given its data, and Show runs last. A type with no case below
	/// leaves actualPopup null, so Show is not called and the next queued entry can be taken on the
	/// following frame.
	/// </summary>
	private void ShowPopup(PopupData data)
	{
		// An entry equal to default(PopupData) is skipped without touching effects or state;
		// CheckPopupPool still removes it from the queue.
		if (data.Equals(default(PopupData)))
		{
			return;
		}
		// Only ChestOpen gets the enlarged fader; HideEffects and Reset scale it back to one.
		ShowEffects(data.popupType == PopupType.ChestOpen);
		IsShowingPopUp = true;
		CanHide = data.canHideOnShow;
		// Cleared so that the previous popup's handler cannot fire for this one; cases below that
		// do not assign an action leave Escape inert, for example NameChange, Debug, FailBonus,
		// FriendBattle and the PVP and daily-reward popups.
		popupBackAction = null;
		if (Singleton<AudioMenu>.Instance != null && Singleton<AudioManager>.Instance != null)
		{
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.popUp);
		}
		if (Singleton<CurrencyBar>.Instance != null)
		{
			// Hidden while any popup is shown; HidePopupCallback turns the bar back on.
			Singleton<CurrencyBar>.Instance.SetActive(state: false);
		}
		switch (data.popupType)
		{
		case PopupType.DailyRewardPopup:
		{
			dailyRewardsPopup.MyGameObject.SetActive(value: true);
			dailyRewardsPopup.SetData(data);
			actualPopup = dailyRewardsPopup;
			break;
		}
		case PopupType.PVPRewardsInfoPopup:
		{
			pvpRewardsInfoPopup.MyGameObject.SetActive(value: true);
			pvpRewardsInfoPopup.SetData(data);
			actualPopup = pvpRewardsInfoPopup;
			break;
		}
		case PopupType.TryCharacterPopup:
		{
			tryCharacterPopup.MyGameObject.SetActive(value: true);
			tryCharacterPopup.SetData(data);
			actualPopup = tryCharacterPopup;
			break;
		}
		case PopupType.PVPSeasonStartPopup:
		{
			pvpSeasonStartPopup.MyGameObject.SetActive(value: true);
			pvpSeasonStartPopup.SetData(data);
			actualPopup = pvpSeasonStartPopup;
			break;
		}
		case PopupType.PVPSeasonRewardPopup:
		{
			pvpSeasonRewardPopup.MyGameObject.SetActive(value: true);
			pvpSeasonRewardPopup.SetData(data);
			actualPopup = pvpSeasonRewardPopup;
			break;
		}
		case PopupType.PVPLeaderboardPopup:
		{
			pvpLeaderboardPopupNew.MyGameObject.SetActive(value: true);
			pvpLeaderboardPopupNew.SetData(data);
			actualPopup = pvpLeaderboardPopupNew;
			break;
		}
		case PopupType.BuyCharacterPopup:
		{
			buyCharacterPopup.MyGameObject.SetActive(value: true);
			buyCharacterPopup.SetData(data);
			actualPopup = buyCharacterPopup;
			break;
		}
		case PopupType.WinBonus:
		{
			winBonusPopup.MyGameObject.SetActive(value: true);
			winBonusPopup.SetData(data);
			actualPopup = winBonusPopup;
			popupBackAction = winBonusPopup.ExcuseClose;
			break;
		}
		case PopupType.StarterADPopup:
		{
			starterADPopup.MyGameObject.SetActive(value: true);
			starterADPopup.SetData(data);
			actualPopup = starterADPopup;
			popupBackAction = starterADPopup.ExcuseClose;
			break;
		}
		case PopupType.LuckyturntablePopup:
		{
			luckyturntablePopup.MyGameObject.SetActive(value: true);
			luckyturntablePopup.SetData(data);
			actualPopup = luckyturntablePopup;
			popupBackAction = luckyturntablePopup.ExcuseClose;
			break;
		}
		case PopupType.FailBonus:
		{
			failBonusPopup.MyGameObject.SetActive(value: true);
			failBonusPopup.SetData(data);
			actualPopup = failBonusPopup;
			// Explicitly no Escape handling for this popup.
			popupBackAction = null;
			break;
		}
		case PopupType.Simple:
		{
			simplePopup.MyGameObject.SetActive(value: true);
			simplePopup.SetData(data);
			actualPopup = simplePopup;
			popupBackAction = simplePopup.ExecuteContinue;
			break;
		}
		case PopupType.BattleResults:
		{
			battleResultsPopup.MyGameObject.SetActive(value: true);
			actualPopup = battleResultsPopup;
			// From here on most cases assign actualPopup before SetData and call SetData through
			// the base PopupTemplate reference; the effect is the same as calling it on the
			// concrete field.
			actualPopup.SetData(data);
			popupBackAction = battleResultsPopup.ExecuteClose;
			break;
		}
		case PopupType.ChestUnlock:
		{
			chestUnlockPopup.MyGameObject.SetActive(value: true);
			actualPopup = chestUnlockPopup;
			actualPopup.SetData(data);
			popupBackAction = chestUnlockPopup.ExecuteNo;
			break;
		}
		case PopupType.TournamentList:
		{
			tourneyListPopup.MyGameObject.SetActive(value: true);
			actualPopup = tourneyListPopup;
			actualPopup.SetData(data);
			popupBackAction = tourneyListPopup.ExecuteClose;
			break;
		}
		case PopupType.Boss:
		{
			bossPopup.MyGameObject.SetActive(value: true);
			actualPopup = bossPopup;
			actualPopup.SetData(data);
			popupBackAction = bossPopup.ExecuteClose;
			break;
		}
		case PopupType.NameChange:
		{
			nameChangePopup.MyGameObject.SetActive(value: true);
			actualPopup = nameChangePopup;
			actualPopup.SetData(data);
			break;
		}
		case PopupType.ChestOpen:
		{
			chestOpenPopup.MyGameObject.SetActive(value: true);
			actualPopup = chestOpenPopup;
			actualPopup.SetData(data);
			popupBackAction = chestOpenPopup.ExecuteTap;
			break;
		}
		case PopupType.Options:
		{
			optionsPopup.MyGameObject.SetActive(value: true);
			actualPopup = optionsPopup;
			actualPopup.SetData(data);
			popupBackAction = optionsPopup.ExecuteContinue;
			break;
		}
		case PopupType.Debug:
		{
			debugPopup.MyGameObject.SetActive(value: true);
			actualPopup = debugPopup;
			actualPopup.SetData(data);
			break;
		}
		case PopupType.Keys:
		{
			keysPopup.MyGameObject.SetActive(value: true);
			actualPopup = keysPopup;
			actualPopup.SetData(data);
			popupBackAction = keysPopup.Hide;
			break;
		}
		case PopupType.FreeGems:
		{
			freeGemsPopup.MyGameObject.SetActive(value: true);
			actualPopup = freeGemsPopup;
			actualPopup.SetData(data);
			popupBackAction = freeGemsPopup.Hide;
			break;
		}
		case PopupType.HelpArea:
		{
			helpPopup.MyGameObject.SetActive(value: true);
			actualPopup = helpPopup;
			actualPopup.SetData(data);
			popupBackAction = helpPopup.ExecuteContinue;
			break;
		}
		case PopupType.Consumables:
		{
			consumablesPopup.MyGameObject.SetActive(value: true);
			actualPopup = consumablesPopup;
			actualPopup.SetData(data);
			popupBackAction = consumablesPopup.ExecuteClose;
			break;
		}
		case PopupType.HelpUpgrade:
		{
			helpUpgradePopup.MyGameObject.SetActive(value: true);
			actualPopup = helpUpgradePopup;
			actualPopup.SetData(data);
			popupBackAction = helpUpgradePopup.ExecuteContinue;
			break;
		}
		case PopupType.Confirmation:
		{
			confirmationPopup.MyGameObject.SetActive(value: true);
			actualPopup = (confirmationPopup);
			actualPopup.SetData(data);
			popupBackAction = confirmationPopup.ExecuteContinue;
			break;
		}
		case PopupType.Quit:
		{
			quitPopup.MyGameObject.SetActive(value: true);
			actualPopup = quitPopup;
			actualPopup.SetData(data);
			popupBackAction = quitPopup.Hide;
			break;
		}
		case PopupType.Rate:
		{
			ratePopup.MyGameObject.SetActive(value: true);
			actualPopup = (ratePopup);
			actualPopup.SetData(data);
			popupBackAction = ratePopup.Hide;
			break;
		}
		case PopupType.Notifications:
		{
			notificationsPopup.MyGameObject.SetActive(value: true);
			actualPopup = (notificationsPopup);
			actualPopup.SetData(data);
			popupBackAction = notificationsPopup.Hide;
			break;
		}
		case PopupType.StartpackOffer:
		{
			starterpackPopup.MyGameObject.SetActive(value: true);
			actualPopup = (starterpackPopup);
			actualPopup.SetData(data);
			popupBackAction = starterpackPopup.Hide;
			break;
		}
		case PopupType.DoubleCoin:
		{
			doubleCoinPopup.MyGameObject.SetActive(value: true);
			actualPopup = (doubleCoinPopup);
			actualPopup.SetData(data);
			popupBackAction = doubleCoinPopup.Hide;
			break;
		}
		case PopupType.ChallengePopup:
		{
			challengePopup.MyGameObject.SetActive(value: true);
			actualPopup = challengePopup;
			actualPopup.SetData(data);
			popupBackAction = challengePopup.Hide;
			break;
		}
		case PopupType.InviteChallenge:
		{
			inviteChallengePopup.MyGameObject.SetActive(value: true);
			actualPopup = (inviteChallengePopup);
			actualPopup.SetData(data);
			popupBackAction = inviteChallengePopup.Hide;
			break;
		}
		case PopupType.MaintenanceWarning:
		{
			// This case and the next three do not call SetData, so the queued data never reaches
			// these popups.
			maintenanceWarningPopup.MyGameObject.SetActive(value: true);
			actualPopup = (maintenanceWarningPopup);
			popupBackAction = maintenanceWarningPopup.Hide;
			break;
		}
		case PopupType.News:
		{
			newsPopup.MyGameObject.SetActive(value: true);
			actualPopup = (newsPopup);
			popupBackAction = newsPopup.Hide;
			break;
		}
		case PopupType.ScoreLeaderboard:
		{
			leaderboardScorePopup.MyGameObject.SetActive(value: true);
			actualPopup = (leaderboardScorePopup);
			popupBackAction = leaderboardScorePopup.Hide;
			break;
		}
		case PopupType.DailyBonus:
		{
			dailyBonusPopup.MyGameObject.SetActive(value: true);
			actualPopup = (dailyBonusPopup);
			popupBackAction = dailyBonusPopup.Hide;
			break;
		}
		case PopupType.OneTimeOffer:
		{
			oneTimeOfferPopup.MyGameObject.SetActive(value: true);
			actualPopup = (oneTimeOfferPopup);
			popupBackAction = oneTimeOfferPopup.Hide;
			break;
		}
		case PopupType.Skin:
		{
			skinPopup.MyGameObject.SetActive(value: true);
			actualPopup = skinPopup;
			// SetData is called on the field directly; the data carries the skin id, character id,
			// model and optional callback from ShowSkinPopup.
			skinPopup.SetData(data);
			popupBackAction = skinPopup.Hide;
			break;
		}
		case PopupType.FriendBattle:
		{
			friendBattlePopup.MyGameObject.SetActive(value: true);
			actualPopup = friendBattlePopup;
			actualPopup.SetData(data);
			popupBackAction = null;
			break;
		}
		}
		// Show runs only after SetData, so the popup has its data before it appears.
		if (actualPopup != null)
		{
			actualPopup.Show();
		}
	}

	/// <summary>
	/// Keeps the shared background active exactly while actualPopup is set; the activeInHierarchy
	/// checks avoid calling SetActive every frame.
	/// </summary>
	private void CheckPopupBG()
	{
		if (actualPopup != null && !popupBackground.gameObject.activeInHierarchy)
		{
			popupBackground.gameObject.SetActive(value: true);
		}
		else if (actualPopup == null && popupBackground.gameObject.activeInHierarchy)
		{
			popupBackground.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Removes every pending entry of the type, not only the first. The i-- makes the loop revisit
	/// the slot the list just shifted into: with [Boss, Boss, Keys] and Boss, index 0 is removed
	/// twice and Keys survives. The displayed popup and blockedTypes are unaffected.
	/// </summary>
	public void RemoveQueuedPopup(PopupType type)
	{
		for (int i = 0; i < popupPool.Count; i++)
		{
			if (popupPool[i].popupType == type)
			{
				popupPool.RemoveAt(i--);
			}
		}
	}

	/// <summary>
	/// Takes effect on the next queued popup of this type, even if it is enqueued later.
	/// </summary>
	public void DontShowNextPopup(PopupType ofType)
	{
		blockedTypes.Add(ofType);
	}

	public void ShowSimplePopup(string _title, string _text, Action afterOk = null)
	{
		PopupData item = new PopupData(PopupType.Simple, _title, _text, afterOk);
		popupPool.Add(item);
	}

	/// <summary>
	/// Same as the two-argument overload above, but with string.Empty as the title.
	/// </summary>
	public void ShowSimplePopup(string _text, Action afterOk = null)
	{
		PopupData item = new PopupData(PopupType.Simple, string.Empty, _text, afterOk);
		popupPool.Add(item);
	}

	public void ShowChestUnlockPopup(int area, ChestType type, ChestRarity rarity, int keys, int diamonds)
	{
		popupPool.Add(new PopupData(PopupType.ChestUnlock, type, rarity, area, 0, keys, diamonds));
	}

	public void ShowChestOpenPopup(ChestType type, ChestRarity rarity, object customData)
	{
		popupPool.Add(new PopupData(PopupType.ChestOpen, type, rarity, customData));
	}

	public void ShowTournamentListPopup(int areaID, int tournamentID)
	{
		PopupData item = new PopupData(PopupType.TournamentList, areaID, tournamentID);
		popupPool.Add(item);
	}

	public void ShowFailBonusPop(int areaID, int tournamentID)
	{
		PopupData item = new PopupData(PopupType.FailBonus, areaID, tournamentID);
		popupPool.Add(item);
	}

	public void ShowWinBonusPop(int areaID, int tournamentID)
	{
		PopupData item = new PopupData(PopupType.WinBonus, areaID, tournamentID);
		popupPool.Add(item);
	}

	public void ShowStartAdPopup(int areaID, int tournamentID)
	{
		PopupData item = new PopupData(PopupType.StarterADPopup, areaID, tournamentID);
		popupPool.Add(item);
	}

	public void ShowLuckyturntablePopup(int areaID, int tournamentID)
	{
		// If the static ltData is null the request is dropped silently and nothing is queued.
		if (LuckyturntablePopup.ltData != null)
		{
			PopupData item = new PopupData(PopupType.LuckyturntablePopup, areaID, tournamentID);
			popupPool.Add(item);
		}
	}

	public void ShowBuyCharacterPopup(string productTitle, string rewardText, int productID, int price, Transform modle, int imageType, Action callback)
	{
		PopupData item = new PopupData(PopupType.BuyCharacterPopup, productTitle, rewardText, productID, price, modle, imageType, callback);
		popupPool.Add(item);
	}

	public void ShowTryCharacterPopup(string productTitle, string rewardText, int productID, int price, Transform modle, int imageType, Action callback)
	{
		PopupData item = new PopupData(PopupType.TryCharacterPopup, productTitle, rewardText, productID, price, modle, imageType, callback);
		popupPool.Add(item);
	}

	public void ShowBossPopup(int areaID)
	{
		// Passes -1 in the tournament slot of PopupData; ShowFreeGemsPopup and
		// ShowConsumablesPopup do the same.
		PopupData item = new PopupData(PopupType.Boss, areaID, -1);
		popupPool.Add(item);
	}

	public void ShowBattleResultsPopup()
	{
		PopupData item = new PopupData(PopupType.BattleResults, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowNameChangePopup()
	{
		// canHideOnShow false here, and also in ShowQuitPopup and ShowRateUsPopup, so tapping
		// outside cannot dismiss these popups.
		PopupData item = new PopupData(PopupType.NameChange, canHideOnShow: false, null, null, null);
		popupPool.Add(item);
	}

	public void ShowOptionsPopup()
	{
		PopupData item = new PopupData(PopupType.Options, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowDebugPopup()
	{
		PopupData item = new PopupData(PopupType.Debug, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowKeysPopup()
	{
		PopupData item = new PopupData(PopupType.Keys, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowDailyBonusPopup()
	{
		PopupData item = new PopupData(PopupType.DailyBonus, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowOneTimeOfferPopup()
	{
		PopupData item = new PopupData(PopupType.OneTimeOffer, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowFreeGemsPopup(int type, Action afterOk = null)
	{
		PopupData item = new PopupData(PopupType.FreeGems, type, -1, afterOk);
		popupPool.Add(item);
	}

	/// <summary>
	/// The caller picks the PopupType; only types with a case in ShowPopup (HelpArea, HelpUpgrade
	/// and the others) produce a visible popup.
	/// </summary>
	public void ShowHelpPopup(PopupType type)
	{
		PopupData item = new PopupData(type, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowConsumablesPopup(int areaID, Action afterOk = null)
	{
		PopupData item = new PopupData(PopupType.Consumables, areaID, -1, afterOk);
		popupPool.Add(item);
	}

	public void ShowConfirmationPopup(string productTitle, string rewardText, int productID, int price, Currency productType, int imageType, Action callback)
	{
		PopupData item = new PopupData(PopupType.Confirmation, productTitle, rewardText, productID, price, productType, imageType, callback);
		popupPool.Add(item);
	}

	public void ShowQuitPopup()
	{
		PopupData item = new PopupData(PopupType.Quit, canHideOnShow: false, null, null, null);
		popupPool.Add(item);
	}

	public void ShowRateUsPopup()
	{
		PopupData item = new PopupData(PopupType.Rate, canHideOnShow: false, null, null, null);
		popupPool.Add(item);
	}

	public void ShowNotificationsPopup()
	{
		PopupData item = new PopupData(PopupType.Notifications, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowStarterpackOffer()
	{
		PopupData item = new PopupData(PopupType.StartpackOffer, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowDoubleCoinPopup(int normalCoins, int doubleCoins, Action afterOk = null, Action afterCancel = null)
	{
		// The second amount is stored in the diamonds field of PopupData, not in a coins field.
		PopupData item = new PopupData(PopupType.DoubleCoin, canHideOnShow: true, afterOk, afterCancel, null)
		{
			coins = normalCoins,
			diamonds = doubleCoins
		};
		popupPool.Add(item);
	}

	public void ShowChallengePopup(ChallengeType type = ChallengeType.Main)
	{
		Debug.Log("Showing challenge popup");
		// The challenge type travels as the last, untyped constructor argument.
		PopupData item = new PopupData(PopupType.ChallengePopup, canHideOnShow: true, null, null, type);
		popupPool.Add(item);
	}

	public void ShowInviteChallengePopup(FacebookRequest request)
	{
		PopupData item = new PopupData(PopupType.InviteChallenge, canHideOnShow: true, null, null, request);
		popupPool.Add(item);
	}

	public void ShowMaintenanceWarningPopup()
	{
		PopupData item = new PopupData(PopupType.MaintenanceWarning, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowNewsPopup()
	{
		PopupData item = new PopupData(PopupType.News, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowScoreLeaderboardPopup()
	{
		PopupData item = new PopupData(PopupType.ScoreLeaderboard, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowPVPRewardsInfoPopup()
	{
		PopupData item = new PopupData(PopupType.PVPRewardsInfoPopup, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowPVPLeaderboardPopup()
	{
		PopupData item = new PopupData(PopupType.PVPLeaderboardPopup, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowPVPSeasonRewardPopup()
	{
		PopupData item = new PopupData(PopupType.PVPSeasonRewardPopup, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowPVPSeasonStartPopup(string seasonCurrentLevel)
	{
		// The season level string is carried in the title slot, with an empty text.
		PopupData item = new PopupData(PopupType.PVPSeasonStartPopup, _title: seasonCurrentLevel, _text: string.Empty);
		popupPool.Add(item);
	}

	public void ShowSkinPopup(int id, int charID, Transform model)
	{
		PopupData item = new PopupData(PopupType.Skin, string.Empty, string.Empty, 0, 0, 0, ChestType.none, ChestRarity.none, canHide: true, id, charID, null, null, model);
		popupPool.Add(item);
	}

	public void ShowSkinPopup(int id, int charID, Transform model, Action callback)
	{
		// Identical to the overload above except that afterOk is set through the object
		// initializer.
		PopupData item = new PopupData(PopupType.Skin, string.Empty, string.Empty, 0, 0, 0, ChestType.none, ChestRarity.none, canHide: true, id, charID, null, null, model)
		{
			afterOk = callback
		};
		popupPool.Add(item);
	}

	/// <summary>
	/// Only clears when p is the popup currently recorded, so a call from an earlier popup cannot
	/// release a newer one. Clearing lets CheckPopupPool dequeue the next entry and CheckPopupBG
	/// deactivate the background.
	/// </summary>
	public void TryClearActualPopup(PopupTemplate p)
	{
		if (p == actualPopup)
		{
			actualPopup = null;
		}
	}

	public void ShowFriendBattlePopup()
	{
		Debug.Log("Showing challenge popup");
		PopupData item = new PopupData(PopupType.FriendBattle, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	public void ShowDailyRewardsPopup()
	{
		PopupData item = new PopupData(PopupType.DailyRewardPopup, canHideOnShow: true, null, null, null);
		popupPool.Add(item);
	}

	/// <summary>
	/// Battle results are never dismissed this way, and popups queued with canHideOnShow false are
	/// protected by CanHide.
	/// </summary>
	public void HideActualPopupByTappingElsewhere()
	{
		if (CanHide && actualPopup != battleResultsPopup && actualPopup != null)
		{
			actualPopup.Hide();
		}
	}

	/// <summary>
	/// Activates the overlay and fades it in; blur is applied unless the upgrade screen is current,
	/// and HideEffects undoes it under the same condition.
	/// </summary>
	private void ShowEffects(bool massiveAlphaImage = false)
	{
		if (massiveAlphaImage)
		{
			faderAlpha.transform.localScale = Vector3.one * 1000f;
		}
		faderAlpha.gameObject.SetActive(value: true);
		faderState.Stop();
		faderAlpha.PlayForward();
		if (Singleton<UIScreenController>.Instance != null && !UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
		{
			Singleton<UIScreenController>.Instance.SetBlur(state: true);
		}
	}

	/// <summary>
	/// Reverses the fade and resets the overlay scale, undoing the enlargement used for ChestOpen.
	/// </summary>
	private void HideEffects()
	{
		faderAlpha.Stop();
		faderAlpha.PlayReverse();
		faderState.PlayForwardFromStart();
		if (Singleton<UIScreenController>.Instance != null && !UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
		{
			Singleton<UIScreenController>.Instance.SetBlur(state: false);
		}
		faderAlpha.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Restores the currency bar and screen effects and records lastPopup. It does not clear
	/// actualPopup; the queue stays held until TryClearActualPopup is called with the same popup.
	/// </summary>
	public void HidePopupCallback()
	{
		if ((bool)Singleton<CurrencyBar>.Instance)
		{
			Singleton<CurrencyBar>.Instance.SetActive(state: true);
		}
		HideEffects();
		lastPopup = actualPopup;
	}

	/// <summary>
	/// Hard reset: the overlay is switched off at once instead of being faded out, and the current
	/// popup's game object is deactivated. actualPopup and popupPool are left as they are, so a
	/// deactivated but not destroyed popup still holds the queue until TryClearActualPopup runs.
	/// </summary>
	public void Reset()
	{
		faderAlpha.gameObject.SetActive(value: false);
		IsShowingPopUp = false;
		CanHide = true;
		if (Singleton<UIScreenController>.Instance != null)
		{
			Singleton<UIScreenController>.Instance.SetBlur(state: false);
		}
		faderAlpha.transform.localScale = Vector3.one;
		if ((bool)actualPopup)
		{
			actualPopup.DeactivateGameObject();
		}
	}
}
