using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using System;

public class GameSettings : Singleton<GameSettings>
{
	private static GameSettings previousInstance;

	public const int gameVersion = 20;
	public PlayerData playerData;
	public int freeKeyAds;
	public AreaSettings[] areas;
	public UnitData[] unitsData;
	public BossData[] bossesData;
	public ConsumableData[] consumablesData;
	public ConsumableData[] challengeConsumablesData;
	public AreaSavesData[] areaSavesData;
	public BotSettingsData[] botSettingsData;
	public SaveData saveData;
	public ChallengeLeaderboardSettings challengeLeaderboardSettings;
	public PVPSummaryInfo seasonStartPVPSummary;
	public List<ChestData> chestData = new List<ChestData>();
	public List<ChallengeData> challengesData = new List<ChallengeData>();
	public List<RankData> ranksData = new List<RankData>();
	public List<NewsData> newsData = new List<NewsData>();
	public List<LeaderboardRecord> leaderboardScoreData = new List<LeaderboardRecord>();
	public List<LeaderboardRecord> leaderboardChallengeData = new List<LeaderboardRecord>();
	public List<LeaderboardRecord> leaderboardChallengeResultsData = new List<LeaderboardRecord>();
	public List<CharacterSkin> characterSkins = new List<CharacterSkin>();
	public List<PVPLeaderboardRecord> pvpLeaderboardData = new List<PVPLeaderboardRecord>();
	public List<PVPRewardInfo> PVPRewardInfoWeek = new List<PVPRewardInfo>();
	public List<PVPRewardInfo> PVPRewardInfoSeason = new List<PVPRewardInfo>();
	public Dictionary<string, string> PVPGameDuanInfo = new Dictionary<string, string>();

	public bool DEBUG_LOGS;
	[Header("Debug References")]
	public string debugDefaultPrefab = "Medium/Thor";
	public StackTraceLogType stackLogType = StackTraceLogType.ScriptOnly;

	public int selectedArea;
	public int selectedTournament;
	public int selectedOpponentUniqueID;
	public bool ShakeShopFlag;
	public int activeUnitSelectionIndex;
	public int selectedUnitUniqueID = -1;
	public int selectedUnit2UniqueID = -1;

	public int FreeGemsCount = -1;
	public int FreeCoinsCount = -1;

	private int _SelectedPKUniqueID = -1;
	public int LastFailCharactorId = -1;
	private Dictionary<string, int> tryCharacterInfo = new Dictionary<string, int>();

	public const int numOfLevels = 12;
	public ControllerType multiplayerControls;
	public bool isLocalMultiplayerGame;
	public bool isOnlineMultiplayerGame;
	public bool isFriendBattle;
	public bool isFriendBattlePlayAgain;
	public int friendPreviousBattleRoomID;
	public bool isInZhanDao;
	public int challengeAvgTime = 200;
	public int multiplayerRounds = 2; // By default.
	public BattleResults lastBattleResults;
	public BattleResults lastPKResults;
	public bool showLastBattleResults;
	public bool showBossLeaderboard;
	public bool checkFailBonus;
	public int winCoins;
	public List<AttackResult> battleResults = new List<AttackResult>();
	public GlobalSettings globals;
	public static bool debugAlone;
	// Game data.
	public float sessionTime;
	public float freeDiamondWaitTime;
	public float freeDiamondMultiWaitTime;
	public float lastFreeDiamondTime;
	public float lastFreeDiamondMultiTime;
	public bool isFreeDiamondActive;
	public bool isFreeDiamondMultiActive;
	public int freeDiamondSpawnIndex;
	public int freeDiamondMultiSpawnIndex;
	public ChallengeGameData challengeGameData = new ChallengeGameData();
	public GameDropCollectedData dropCollectedData = new GameDropCollectedData();
	public GameAnalyticsData gameAnalyticsData = new GameAnalyticsData();
	public DealSaleData starterPackSaleData = new DealSaleData();
	public DealSaleData oneTimeOfferData = new DealSaleData();
	public ChestRarity freeChestActiveType = ChestRarity.none;
	public bool isAdShowing;
	public bool isPurchasingIApp;
	public bool isPausedAchievementUpdate;
	public bool isLoggingFB;
	public float reloadTimeout;
	public bool isLocalGameOnly;
	public bool isChallengeGame;

	public bool showedStarterPackAfterStart;
	public bool showedOneTimeOfferAfterStart;

	public static bool obstacles = true;
	public static bool showGuide = true;
	public MaintenanceData maintenanceData;
	public List<NewsData> mails = new List<NewsData>();

	public const int flawlessExpBonus = 5;
	public bool shouldUpdateSavedStates = false;
	public bool invitedFriendToMultiplayer;
	public int playersOnline;

	public List<int> skinOfferCounts = new List<int>();

	public bool activeUpgradeScreenTutorial = false;
	public GameObject activeNextAreaHintGO;

	public const int MAX_AREA = 5;
	public string levelName;
	public bool isInRole = false;
	public bool isInPVP_RoleSelect = false;
	public bool isFromMainUI = false;
	public enumFailGuideState failGuideState = enumFailGuideState.None;

	public int BattleResultAddedCoinCount;
	public int BattleResultAddedDiamodeCount;
	public int BattleResultAddedExpCount;
	public UIMainSummaryInfo UIMainSummaryInfo;
	public string GuideContent;

	public int SelectedPKUniqueID
	{
		get
		{
			if (_SelectedPKUniqueID < 0)
			{
				_SelectedPKUniqueID = PlayerPrefs.GetInt("SelectedPKUniqueID", 200);
			}

			return _SelectedPKUniqueID;
		}
		set
		{
			_SelectedPKUniqueID = value;
			PlayerPrefs.SetInt("SelectedPKUniqueID", value);
			PlayerPrefs.Save();
		}
	}

	public void setTryPKUniqueID(int id)
	{
		_SelectedPKUniqueID = id;
	}

	public void resetTryPKUniqueID()
	{
		_SelectedPKUniqueID = PlayerPrefs.GetInt("SelectedPKUniqueID", 200);
	}

	public void setTryCharacterSkin(int charId, int skinId)
	{
		tryCharacterInfo.Clear();
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == charId)
			{
				UnitData tmpUintData = unitsData[i];

				tryCharacterInfo.Add("charId", charId);
				tryCharacterInfo.Add("skinId", tmpUintData.skinIndex);

				tmpUintData.skinIndex = skinId;

				unitsData[i] = tmpUintData;
				break;
			}
		}
	}

	public void resetTryCharacterSkin()
	{
		int charId = -1;
		int skinId = -1;

		tryCharacterInfo.TryGetValue("charId", out charId);
		tryCharacterInfo.TryGetValue("skinId", out skinId);

		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == charId)
			{
				UnitData tmpUintData = unitsData[i];

				tmpUintData.skinIndex = skinId;

				unitsData[i] = tmpUintData;
				break;
			}
		}

		tryCharacterInfo.Clear();
	}

	public bool lastPKResultsPlayerWin
	{
		get
		{
			BattleResults rslt = Singleton<GameSettings>.Instance.lastPKResults;
			bool result = true;

			if (rslt.quit > 0)
			{
				result = false;
			}
			else if (rslt.myWins > rslt.opponentWins)
			{
				result = true;
			}
			else
			{
				result = false;
			}

			return result;
		}
	}

	private string iOSHomeAction = String.Empty;

	public string IOSHomeAction
	{
		get
		{
			return iOSHomeAction;
		}
		set
		{
			iOSHomeAction = value;
		}
	}

	public AreaSettings Area {
		get {
			return areas [selectedArea];
		}
	}

	public TournamentSettings Tournament {
		get {
			return areas [selectedArea].tournaments [selectedTournament];
		}
	}

	public int GetExpFromRank(int rank)
	{
		if (ranksData.IsIndexValid<RankData>(rank))
		{
			return ranksData[rank].reqXP;
		}

		return 6;
	}

	public RankData GetRankDataFromExp(float exp)
	{
		if (exp < 0)
		{
			exp = 0;
		}

		for (int i = 0; i < ranksData.Count; i++)
		{
			if (exp < ranksData[i].reqXP)
			{
				return ranksData[i - 1];
			}
		}

		if (ranksData.Count > 0)
		{
			return ranksData[ranksData.Count - 1];
		}

		Debug.Log("<color=red>not found, returning null rankData!!!</color>");
		return new RankData();
	}

	public RankData GetPrevRankDataFromExp(float exp)
	{
		if (exp < 0)
		{
			exp = 0;
		}

		for (int i = 0; i < ranksData.Count; i++)
		{
			if (exp < ranksData[i].reqXP)
			{
                if (i - 1 >= 0)
                {
                    return ranksData[i - 1];
                }
                return new RankData();
            }
		}

		return new RankData();
	}

	public RankData GetNextRankDataFromExp(float exp)
	{
		if (exp < 0)
		{
			exp = 0;
		}

		for (int i = 0; i < ranksData.Count; i++)
		{
			if (ranksData[i].reqXP > exp)
			{
				return ranksData[i];
			}
		}

		return new RankData();
	}

	public string GetOpponent ()
	{
		if (Tournament.currentOpponentIndex < Tournament.opponents.Count) {
			selectedOpponentUniqueID = Tournament.opponents [Tournament.currentOpponentIndex].charID;
		}

		for (int i = 0; i < unitsData.Length; i++) {
			if (unitsData [i].uniqueID == selectedOpponentUniqueID) {
				return unitsData [i].prefab;
			}
		}

		Debug.LogError ("no unit datas");
		return "Medium/Thor";
	}

	public string GetBoss (int area)
	{
		for (int i = 0; i < bossesData.Length; i++) {
			if (bossesData [i].area == area) {
				return bossesData [i].prefab;
			}
		}

		return "Medium/Thor";
	}

	public string GetSelectedUnit(int index = 0)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
			{
				return unitsData[i].prefab;
			}
		}

		return "Medium/Thor";
	}

	public BossData GetBossData(int area)
	{
		for (int i = 0; i < bossesData.Length; i++)
		{
			if (bossesData[i].area == area)
			{
				return bossesData[i];
			}
		}

		return bossesData[0];
	}

	public BossLevelData GetBossLevelData(int area, int level)
	{
		for (int i = 0; i < bossesData.Length; i++)
		{
			if (bossesData[i].area == area)
			{
				return bossesData[i].levelData[level >= bossesData[i].levelData.Count ? bossesData[i].levelData.Count - 1 : level];
			}
		}

		return bossesData[0].GetCurrentLevelData();
	}

	public UnitData GetUnitData(int uniqueID)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == uniqueID)
			{
				return unitsData[i];
			}
		}

		return unitsData[0];
	}

	public void SetUnitData(UnitData newData)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == newData.uniqueID)
			{
				unitsData[i] = newData;

                if (saveData != null && saveData.units != null)
                {
                    if (i < saveData.units.Length)
                        unitsData[i].SelectedCombo = saveData.units[i].selectedCombo;
                }

				break;
			}
		}
	}

	public void SetUnitSkin(int uniqueID, int skinIndex)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == uniqueID)
			{
				UnitData unitData = unitsData[i];

				if (unitData.unlockedSkins == null)
				{
					unitData.unlockedSkins = new List<int>();
				}

				if (!unitData.unlockedSkins.Contains(skinIndex))
				{
					unitData.unlockedSkins.Add(skinIndex);
				}

				unitData.skinIndex = skinIndex;
				unitsData[i] = unitData;
				break;
			}
		}
	}

	public void SetTryUnitSkin(int uniqueID, int skinIndex)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == uniqueID)
			{
				UnitData unitData = unitsData[i];

				unitData.skinIndex = skinIndex;

				unitsData[i] = unitData;
				break;
			}
		}
	}

	public Boolean HadUnitybyID(int uniqueID){ //用来检查是否拥有某个角色
		UnitData[] unitData = GameSettings.Instance.unitsData ;
		SL_Unit[] savedUnits = GameSettings.Instance.saveData.units ;
		for (int i = 0; i < unitData.Length; i++) {
			if(unitData[i].uniqueID ==uniqueID ){
				if( savedUnits.IsIndexValid(i) &&  unitData[i].uniqueID!=100 &&( savedUnits [i].unlocked ||  unitData [i].cards > 0 ||  unitData [i].Level > 1)){
					return true;
				}
				break;
			}
		}

		return false;
	}

	public UnitData GetPlayerSelectedUnitData(int index = 0)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
			{
				return unitsData[i];
			}
		}

		return unitsData[0];
	}

	public int GetPlayerSelectedUnitIndex(int index = 0)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
			{
				return i;
			}
		}

		return -1;
	}

	public UnitLevelData GetPlayerSelectedUnitLevelData(int index = 0, int level = -1)
	{
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == (index == 0 ? selectedUnitUniqueID : selectedUnit2UniqueID))
			{

				return (level > -1) ? unitsData[i].levelData[Mathf.Clamp(level, 0, unitsData[i].levelData.Count - 1)] : unitsData[i].GetCurrentLevelData();
			
			}
		}

		return unitsData[0].GetCurrentLevelData();
	}

	public UnitData GetOpponentSelectedUnitData()
	{
		if (Tournament.currentOpponentIndex < Tournament.opponents.Count)
		{
            selectedOpponentUniqueID = Tournament.opponents[Tournament.currentOpponentIndex].charID;
		}

		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == selectedOpponentUniqueID)
			{
				UnitData opponent = unitsData[i];

				if (!isLocalMultiplayerGame)
				{
					if (isOnlineMultiplayerGameSimulate)
					{
						opponent.skinIndex = 0;
					}
					else if (isOnlineMultiplayerGame)
					{
						string skin = PhotonNetwork.otherPlayers[0].CustomProperties["skinID"].ToString();
						opponent.skinIndex = int.Parse(skin);
					}
					else if (Tournament.currentOpponentIndex > 0)
                    {
                        if (Tournament.currentOpponentIndex < Tournament.opponents.Count)
                        {
						    opponent.skinIndex = Tournament.opponents[Tournament.currentOpponentIndex].skin;
					    }
                    }
				}

				return opponent;
			}
		}

		return unitsData[0];
	}

	public UnitLevelData GetOpponentSelectedUnitLevelData()
	{
		int level = 0;

		if (Tournament.currentOpponentIndex < Tournament.opponents.Count)
		{
			selectedOpponentUniqueID = Tournament.opponents[Tournament.currentOpponentIndex].charID;
			level = Tournament.opponents[Tournament.currentOpponentIndex].charLvl - 1;
		}

		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == selectedOpponentUniqueID)
			{
				return unitsData[i].levelData[level];
			}
		}

		return unitsData[0].GetCurrentLevelData();
	}

	public string GetUnitPrefab(int unitID)
	{
		string prefabString = "Medium/Thor";

		for (int i = 0; i < unitsData.Length; i++)
		{
			if (unitsData[i].uniqueID == unitID)
			{
				prefabString = unitsData[i].prefab;
			}
		}

		for (int i = 0; i < bossesData.Length; i++)
		{
			if (bossesData[i].uniqueID == unitID)
			{
				prefabString = bossesData[i].prefab;
			}
		}

		return prefabString;
	}

	public int GetBotLevel()
	{
		if (isOnlineMultiplayerGameSimulate)
		{
			return AILevel;
		}
		else
		{
			return Tournament.opponents[Tournament.currentOpponentIndex].botLvl - 1;
		}
	}

	public int GetStars()
	{
		if (isLocalMultiplayerGame)
		{
			return multiplayerRounds;
		}
		else
		{
            if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FirstGame)
                return 1;
            if (selectedTournament < 0)
            {
                return 1;
            }
            return GetUnitData(selectedOpponentUniqueID).numOfRounds;
			
		}
	}

	public int[] GetBattleResultsAreas()
	{
		int[] battleAreas = new int[0];

		for (int i = 0; i < battleResults.Count; i++)
		{
			bool found = false;

			for (int j = 0; j < battleAreas.Length; j++)
			{
				if (battleResults[i].areaID == battleAreas[j])
				{
					found = true;
					break;
				}
			}

			if (!found)
			{
				Array.Resize<int>(ref battleAreas, battleAreas.Length + 1);
				battleAreas[battleAreas.Length - 1] = battleResults[i].areaID;
			}
		}

		return battleAreas;
	}

	public int GetUnlockedAreasCount()
	{
		int cnt = 0;

		for (int i = 0; i < areas.Length; i++)
		{
			if (areas[i].state != AreaState.locked)
			{
				cnt++;
			}
		}

		return cnt;
	}

	public bool IsChallengeInProcess()
	{
		for (int i = 0; i < challengesData.Count; i++)
		{
			if (challengesData[i].type == ChallengeType.Main)
			{
				if (challengesData[i].challengeState == ChallengeStateEnum.InProgress || challengesData[i].challengeState == ChallengeStateEnum.Ended)
				{
					return true;
				}
			}
		}

		return false;
	}

	public int GetChallengeDataIndex(ChallengeType type)
	{
		int index = -1;

		for (int i = 0; i < challengesData.Count; i++)
		{
			if (challengesData[i].type == type)
			{
				index = i;
				break;
			}
		}

		return index;
	}

	public bool ContainsChallenge(ChallengeType type)
	{
		return GetChallengeDataIndex(type) != -1;
	}

	public ChallengeData GetChallengeData(ChallengeType type)
	{
		int index = GetChallengeDataIndex(type);

		if (index != -1)
		{
			return challengesData[index];
		}

		return new ChallengeData();
	}

	public CharacterSkin GetCharacterSkinInfo(int id, int charID)
	{
		for (int i = 0; i < characterSkins.Count; i++)
		{
			if (characterSkins[i].charID == charID)
			{
				if (characterSkins[i].id == id)
				{
					return characterSkins[i];
				}
			}
		}

		return new CharacterSkin();
	}

	void Awake()
	{
		LoadAll();
		Notifications.ClearLocalNotifications();
		starterPackSaleData = new DealSaleData();
		oneTimeOfferData = new DealSaleData();
		Analytics.Instance.logStartEvent();
	}

	void Start()
	{
		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		freeDiamondWaitTime = Time.time + UnityEngine.Random.Range(180, 900);
		freeDiamondMultiWaitTime = Time.time + 120;

		SetBatterySaver();

		StartCoroutine (GetNotchDevices());
	}

	public IEnumerator GetNotchDevices() {
		if (String.IsNullOrEmpty(Infinario.Utils.s_notchDevices))
		{
            WWWForm form = new WWWForm();
            string url = "https://config.example/notch/liuhai_device.ini?v=3";
            WWW www = new WWW(url);
            while(!www.isDone)
            {
				yield return null;
			}   
            bool notError = String.IsNullOrEmpty(www.error);
            string wwwText = null;
			if (notError)
			{
	            byte[] bytes = www.bytes;
	            wwwText = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				Debug.Log("wwwText = " + wwwText);
				Infinario.Utils.s_notchDevices = wwwText.ToLower();
			}
		}
	}

	void OnApplicationQuit()
	{
		IDSEventLogManager.instance.ReportLogout(Singleton<GameSettings>.Instance.playerData.id.ToString(), Singleton<GameSettings>.Instance.GetRankDataFromExp(Singleton<GameSettings>.Instance.playerData.exp).rank);
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
			Notifications.ClearLocalNotifications();
			SetNotificationUpgradeTime();
			SetNotificationFreeChest();
			SaveAll();
			Singleton<TimeManager>.Instance.RemoveRecurringEvent(TimeManager.EventID.keepAlive);
			reloadTimeout = Time.realtimeSinceStartup + 30;
			Analytics.Instance.logCloseEvent();
			IDSEventLogManager.instance.ReportLogout(Singleton<GameSettings>.Instance.playerData.id.ToString(), Singleton<GameSettings>.Instance.GetRankDataFromExp(Singleton<GameSettings>.Instance.playerData.exp).rank);
		}
		else
		{
            if (Singleton<GameController>.Instance)
            {
                if (Singleton<GameController>.Instance.tutorial == null && !Singleton<GameController>.Instance.afterscreenRef.gameObject.activeSelf && !Singleton<GameController>.Instance.afterscreenPVPRef.gameObject.activeSelf && !Singleton<GameController>.Instance.afterscreenFBRef.gameObject.activeSelf)
                {
                    Singleton<GameController>.Instance.pauseManager.OnButtonShow();
                }
            }
            else if (!isAdShowing && !isPurchasingIApp && !isLoggingFB)
			{
					if(reloadTimeout < Time.realtimeSinceStartup)
					{
						Singleton<CheckingInternetPopup>.Instance.ReloadWholeGameNonStatic();
					}
					else
					{
						Singleton<CheckingInternetPopup>.Instance.CheckInternetStatus();
					}
			}
			else
			{
				Singleton<Purchaser>.Instance.ReloadInApps();
			}
			isAdShowing = false;

			Singleton<TimeManager>.Instance.AddRecurringEvent(60, () =>
			{
				Singleton<DatabaseHandler>.Instance.KeepAliveRequest();
			}, -1, TimeManager.EventID.keepAlive);
		}
	}

	public void CheckAreaAchievements()
	{
		List<int> unlocked = new List<int>();

		if (saveData.unlockedAreas.Length > 0)
		{
			string[] savedUnlockedAreas = saveData.unlockedAreas.Split(',');

			for (int i = 0; i < savedUnlockedAreas.Length; i++)
			{
				if (!string.IsNullOrEmpty(savedUnlockedAreas[i]))
				{
					unlocked.Add(int.Parse(savedUnlockedAreas[i]));
				}
			}
		}

		for (int i = 1; i < areas.Length; i++)
		{
			if (areas[i].state == AreaState.occupied || areas[i].state == AreaState.taken)
			{
				bool isInList = false;

				for (int j = 0; j < unlocked.Count; j++)
				{
					if (i == unlocked[j])
					{
						isInList = true;
						break;
					}
				}

				if (!isPausedAchievementUpdate && !isInList)
				{
					Singleton<SocialManager>.Instance.ReportAreaAchievementProgress(i - 1, 100);
				}
			}
		}

		SaveAll();
	}

	public void CheckCharacterAchievements(int charID = -1)
	{
		List<int> unlocked = new List<int>();

		if (saveData.unlockedHeroes.Length > 0)
		{
			string[] savedUnlockedCharacters = saveData.unlockedHeroes.Split(',');

			for (int i = 0; i < savedUnlockedCharacters.Length; i++)
			{
				if (!string.IsNullOrEmpty(savedUnlockedCharacters[i]))
				{
					unlocked.Add(int.Parse(savedUnlockedCharacters[i]));
				}
			}
		}

		for (int i = 0; i < unitsData.Length; i++)
		{
			bool isInList = false;

			for (int j = 0; j < unlocked.Count; j++)
			{
				if (unitsData[i].uniqueID == unlocked[j])
				{
					isInList = true;
					break;
				}
			}

			if ((charID == -1) || (charID > -1 && charID == unitsData[i].uniqueID))
			{
				if (!isPausedAchievementUpdate && !isInList)
				{
					if ((unitsData[i].Level > 1) || (unitsData[i].cards > 0) || (unitsData[i].justUnlocked))
					{
						Singleton<SocialManager>.Instance.ReportCharacterUnlockedAchievement(unitsData[i].uniqueID);
					}
				}
			}
		}

		SaveAll();
	}

	public void CheckDoubleClaimStatus()
	{
		int areasAvailableToClaim = 0;
		int areasClaimed = 0;

		for (int i = 1; i < saveData.areas.Length; i++)
		{
			if (saveData.areas[i].claimState > 0)
			{
				areasAvailableToClaim++;
			}

			if (saveData.areas[i].claimState == 1)
			{
				areasClaimed++;
			}
		}

		if (areasClaimed == areasAvailableToClaim)
		{
			saveData.doubleClaimed = false;
		}
	}

	public void SetBatterySaver()
	{
		if (saveData.options.batterySaver)
		{
			#if UNITY_IPHONE || UNITY_ANDROID
			Application.targetFrameRate = 30;
			#endif
		}
		else
		{
			#if UNITY_IPHONE || UNITY_ANDROID
			Application.targetFrameRate = 30;
			#endif
		}
	}

	/// <summary>
	/// Populates the units data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void PopulateUnitsData(List<UnitData> data)
	{
		for (int i = 0; i < data.Count; i++)
		{
			if (i >= unitsData.Length)
			{
				Array.Resize<UnitData>(ref unitsData, unitsData.Length + 1);
			}

			unitsData[i] = data[i];
		}
		if (saveData.units != null) {
			for(int i=0;i<saveData.units.Length;i++){
				for (int j = 0; j < unitsData.Length; j++)
				{
					if (saveData.units [i].uniqueID == unitsData [j].uniqueID) {
						unitsData[j].SelectedCombo = saveData.units[i].selectedCombo;
						break;
					}
				}
			}
		}
	}

	public void PopulateBossesData(List<BossData> data)
	{
		for (int i = 0; i < data.Count; i++)
		{
			if (i >= bossesData.Length)
			{
				Array.Resize<BossData>(ref bossesData, bossesData.Length + 1);
			}
			
			bossesData[i] = data[i];
		}
	}

	public void PopulateConsumablesData(List<ConsumableData> data)
	{
		for (int i = 0; i < data.Count; i++) {
			if (i >= consumablesData.Length) {
				Array.Resize<ConsumableData> (ref consumablesData, consumablesData.Length + 1);
			}

			consumablesData [i] = data [i];
		}
	}

	public void PopulateChallengeConsumablesData(List<ConsumableData> data)
	{
		for (int i = 0; i < data.Count; i++) {
			if (i >= challengeConsumablesData.Length) {
				Array.Resize<ConsumableData> (ref challengeConsumablesData, challengeConsumablesData.Length + 1);
			}

			challengeConsumablesData [i] = data [i];
		}
	}

	public void PopulateAreaSavesData(List<AreaSavesData> data)
	{
		for (int i = 0; i < data.Count; i++) {
			if (i >= areaSavesData.Length) {
				Array.Resize<AreaSavesData> (ref areaSavesData, areaSavesData.Length + 1);
			}

			areaSavesData [i] = data [i];
		}
	}

	public void PopulateBotSettingsData(List<BotSettingsData> data)
	{
		for (int i = 0; i < data.Count; i++)
		{
			if (i >= botSettingsData.Length)
			{
				Array.Resize<BotSettingsData>(ref botSettingsData, botSettingsData.Length + 1);
			}
			
			botSettingsData[i] = data[i];
		}
	}

	public void PopulateRanksData(List<RankData> data)
	{
		ranksData.Clear();

		ranksData = data;
	}

	public void SelectArea (int index)
	{
		selectedArea = index;
	}

	public void SelectTournament (int index)
	{
		selectedTournament = index;
	}

	public void SelectOpponent (int index)
	{
		selectedOpponentUniqueID = index;
	}

	public bool Buy (int price)
	{
		if (price <= playerData.coins) {
			playerData.coins -= price;
			return true;
		}

		return false;
	}

	public void AddCoin ()
	{
		dropCollectedData.coinsCollected++;
	}

	public void AddDiamond ()
	{
		dropCollectedData.diamonsCollected++;
	}

	public void AddExp ()
	{
		dropCollectedData.expCollected++;
	}

	public void ResetDropData ()
	{
		dropCollectedData.coinsCollected = dropCollectedData.diamonsCollected = dropCollectedData.expCollected = 0;
		dropCollectedData = new GameDropCollectedData ();
	}

	public void ResetPVPGameDuanInfo()
	{
		PVPGameDuanInfo = new Dictionary<string, string>();
	}

	void Update ()
	{
		sessionTime += Time.deltaTime;
		saveData.sessionTimeCum += Time.deltaTime;
	}

	public void UnlockArea (int id)
	{
		if (id > MAX_AREA)
		{
			return;
		}

		areas[id].state = AreaState.unlocked;
	}

    public void LoadLevel(string level = "")
	{
		saveData.skinOfferCount ++;

        if (Singleton<NewTutorialManager>.Instance.MainTutorialState > NewTutorialState.FirstGame)
		{
			Singleton<AudioManager>.Instance.StopMusic (false);
		}

		if (Singleton<UIScreenController>.Instance)
		{
			Singleton<UIScreenController>.Instance.ShowLoadingScreen ();
		}


		StartCoroutine (IE_LoadGame (level));
	}

    public string GetRandomLevel()
    {
        int r = UnityEngine.Random.Range(0, numOfLevels);
        string result = string.Empty;

        switch (r)
        {
            case 0:
                result = "Stadion";
                break;
            case 1:
                result = "City_Train";
                break;
            case 2:
                result = "City_Roof";
                break;
            case 3:
                result = "City_Street";
                break;
            case 4:
                result = "Industrial_Scrapyard";
                break;
            case 5:
                result = "Industrial_Spalovna";
                break;
            case 6:
                result = "Olympus_Tennis";
                break;
            case 7:
                result = "Wildlands_Cave";
                break;
            case 8:
                result = "Wildlands_Cliff";
                break;
            case 9:
                result = "Wildlands_Forest";
                break;
            case 10:
                result = "Wildlands_Village";
                break;
            case 11:
                result = "Park";
                break;
            default:
                result = "Stadion";
                break;
        }

        return result;
    }

	public IEnumerator IE_LoadGame(string level = "")
	{
        if (Singleton<UIScreenController>.Instance)
        {
            yield return new WaitForSeconds(.35f, true);
        }
        if (selectedTournament < 0)
        {
            if (selectedArea == 1)
            {
                level = "Wildlands_Forest";
            }
            else if (selectedArea == 2)
            {
                level = "Stadion";
            }
            else if (selectedArea == 3)
            {
                level = "City_Roof";
            }
        }
        if (level == string.Empty)
        {
            level = GetRandomLevel();
        }

        bool bossfight = false;
        if (selectedTournament < 0 && isChallengeGame == false)
        {
            bossfight = true;
        }

        if (bossfight == false && Singleton<GameSettings>.Instance.isChallengeGame == false && isOnlineMultiplayerGame == false && isOnlineMultiplayerGameSimulate == false)
        {
            if (Tournament.currentOpponentIndex == 0)
            {
                Dictionary<string, object> properties = new Dictionary<string, object>()
                {
                    { "island_number", selectedArea },
                    { "tournament_number", (selectedTournament + 1) },
                    { "match_count", Tournament.opponents.Count },
                    { "tournament_count", Singleton<GameSettings>.Instance.Area.tournaments.Length }
                };
                Analytics.Instance.TournamentStart(properties);
            }
            bool tournament_save_available = Tournament.saveIndex > 0 ? true : false;

            Dictionary<string, object> matchProperties = new Dictionary<string, object>()
            {
                { "match_number", (Tournament.currentOpponentIndex + 1) },
                { "rounds_to_win", GetOpponentSelectedUnitData().numOfRounds },
                { "map_name", level },
                { "island_number", selectedArea },
                { "tournament_number", (selectedTournament + 1) },
                { "tournament_count", this.Area.tournaments.Length },
                { "match_count", Tournament.opponents.Count },
                { "saved_match", tournament_save_available }
            };
            Analytics.Instance.MatchStart(matchProperties);
        }

        SceneManager.LoadScene(level);
        AsyncOperation asyncLoadGameGui = SceneManager.LoadSceneAsync("GameGUI", LoadSceneMode.Additive);
        asyncLoadGameGui.allowSceneActivation = true;
        levelName = level;
    }

    private void SetNotificationUpgradeTime()
	{
		foreach (UnitData item in unitsData)
		{
			if (item.upgradeCompleteTime > 0 && item.area < areas.Length && areas[item.area].state != AreaState.occupied)
			{
				Notifications.ScheduleLocalNotificationAndroid(Notifications.NotificationUID(), item.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime, "Fling Fighters", "Upgrading completed!", new Color32(1, 1, 1, 1));
			}
		}
	}

	private void SetNotificationFreeChest()
	{
		if (areas[0].shieldTime > 0) {
			Notifications.ScheduleLocalNotificationAndroid(Notifications.NotificationUID (), areas[0].shieldTime, "Fling Fighters", "Free chest available!", new Color32 (1, 1, 1, 1));
		}
	}

	#region Reduced Data Saving

	public int GetIntValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0")
	{
		int toReturn = 0;
		if (hasDefaultValue) {
			string encrypteddefaultvalue =  PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
			if (encrypteddefaultvalue.Equals(defaultValue)) {
				Int32.TryParse (defaultValue, out toReturn);
			} else {
				Int32.TryParse (new AESKrypto().Decrypt(encrypteddefaultvalue), out toReturn);
			}
		} else {
			Int32.TryParse (new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out toReturn);
		}
		return toReturn;
	}

	public bool GetBoolValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0")
	{
		bool toReturn = false;
		if (hasDefaultValue) {
			string encrypteddefaultvalue =  PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
			if (encrypteddefaultvalue.Equals(defaultValue)) {
				Boolean.TryParse (defaultValue, out toReturn);
			} else {
				Boolean.TryParse (new AESKrypto().Decrypt(encrypteddefaultvalue), out toReturn);
			}
		} else {
			Boolean.TryParse (new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out toReturn);
		}
		return toReturn;
	}

	public float GetFloatValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0")
	{
		float toReturn = 0;
		if (hasDefaultValue) {
			string encrypteddefaultvalue =  PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
			if (encrypteddefaultvalue.Equals(defaultValue)) {
				float.TryParse (defaultValue, out toReturn);
			} else {
				float.TryParse (new AESKrypto().Decrypt(encrypteddefaultvalue), out toReturn);
			}
		} else {
			float.TryParse (new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out toReturn);
		}
		return toReturn;
	}

	public string GetStringValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "-1")
	{
		if (hasDefaultValue) {
			string encrypteddefaultvalue = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
			if (encrypteddefaultvalue.Equals(defaultValue)) {
				return defaultValue;
			} else {
				return new AESKrypto().Decrypt(encrypteddefaultvalue);
			}
		} else {
			return new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey)));
		}
	}

	public void SetIntValue(string stringKey, int value)
	{
		PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
	}

	public void SetBoolValue(string stringKey, bool value)
	{
		PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
	}

	public void SetFloatValue(string stringKey, float value)
	{
		PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
	}

	public void SetStringValue(string stringKey, string value)
	{
		PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value));
	}

	#endregion

	public void SaveAll()
	{
		Debug.Log ("Save All");
		if (saveData.areas == null || (saveData.areas.Length < areas.Length)) {
			Array.Resize<SL_Area>(ref saveData.areas, areas.Length);
		}
		

		for (int i = 0; i < areas.Length; i++)
		{
			saveData.areas[i].bossLevel = areas[i].bossLevel;
			saveData.areas[i].bossPlays = areas[i].bossPlays;
			saveData.areas[i].bossTimestamp = areas[i].bossTimestamp;
			saveData.areas[i].claimState = areas[i].claimState;
		}
		
		if (saveData.units == null || (saveData.units.Length < unitsData.Length))
		{
			Array.Resize<SL_Unit>(ref saveData.units, unitsData.Length);
		}
		
		for (int i = 0; i < unitsData.Length; i++)
		{
			if (saveData.units[i] == null)
			{
				saveData.units[i] = new SL_Unit();
			}
			
			saveData.units[i].uniqueID = unitsData[i].uniqueID;
			saveData.units[i].selectedCombo = unitsData[i].SelectedCombo;

			if (Singleton<ConnectivityCheck>.Instance.InternetAvailable)
			{
				if ((unitsData[i].cards > 0) || (unitsData[i].Level > 1))
				{
					saveData.units[i].unlocked = true;
				}
			}
		}
		
		saveData.fbID = playerData.fbID;
		
		SetStringValue("savedata", Serializer.SerializeObject<SaveData>(saveData));
		
		if (shouldUpdateSavedStates)
		{
			shouldUpdateSavedStates = false;
			Singleton<DatabaseHandler>.Instance.RequestUpdateSavedStates();
		}

		PlayerPrefs.Save();
	}

	public void LoadAll()
	{
		string toReadData = GetStringValue("savedata", true, "-1");
		if (toReadData.Equals("-1"))
		{
			saveData = new SaveData();
			Debug.Log ("Load All First start");
			saveData.options = new SL_Options();
			saveData.areas = new SL_Area[areas.Length];

			for (int i = 0; i < saveData.areas.Length; i++)
			{
				saveData.areas[i] = new SL_Area();
			}
			
			saveData.units = new SL_Unit[0];

			playerData.usdSpent = 0;
			Analytics.Instance.logFirstRun();
			
			SaveAll();
		}
		else
		{
			Debug.Log ("Load All");
			saveData = Serializer.DeserializeObject<SaveData>(toReadData);
			
			if (saveData.options == null)
			{
				saveData.options = new SL_Options();
			}

			if (saveData.analyticsData.challengeStartList == null || saveData.analyticsData.challengeStartList.Count == 0)
				saveData.analyticsData.challengeStartList.Add (new AnalyticsData.challenge_start ());

			if (saveData.analyticsData.challengeEndList == null || saveData.analyticsData.challengeEndList.Count == 0)
				saveData.analyticsData.challengeEndList.Add (new AnalyticsData.challenge_end ());

			for (int i = 0; i < saveData.areas.Length; i++)
			{
				areas[i].bossLevel = saveData.areas[i].bossLevel;
				areas[i].bossPlays = saveData.areas[i].bossPlays;
				areas[i].bossTimestamp = saveData.areas[i].bossTimestamp;
			}

			playerData.fbID = saveData.fbID;
			showGuide = saveData.options.aimingLine;
		}
	}
	
	public void LoadAllWithData(string dataString)
	{
		saveData = Serializer.DeserializeObject<SaveData>(dataString);
	}

	public bool IsLocallyUnlocked(int index)
	{
		if (!Singleton<ConnectivityCheck>.Instance.InternetAvailable)
		{
			if (index < saveData.units.Length)
			{
				return saveData.units[index].unlocked;
			}
		}
		
		return false;
	}

	/// <summary>
	/// A deal the server offers runs for its duration from the first check in the menu; the menu
	/// bar shows it meanwhile. Once the starter pack is claimed or over, the one-time offer follows.
	/// </summary>
	public void CheckStarterPackOffer()
	{
		if (!CheckDeal(Singleton<Purchaser>.Instance.starterPackIAP, saveData.starterPackClaimed, ref saveData.starterPackOfferTime, starterPackSaleData.duration, DealController.DealType.StarterPack))
		{
			CheckOneTimeOffer();
		}
	}

	public void CheckOneTimeOffer()
	{
		CheckDeal(Singleton<Purchaser>.Instance.oneTimeOfferIAP, saveData.oneTimeOfferClaimed, ref saveData.oneTimeOfferTime, oneTimeOfferData.duration, DealController.DealType.OneTimeOffer);
	}

	bool CheckDeal(Purchaser.IAPProduct deal, bool claimed, ref int offerTime, int duration, DealController.DealType type)
	{
		if (claimed || !deal.isValid || Singleton<UIMenuBar>.Instance == null)
		{
			return false;
		}
		if (offerTime == 0)
		{
			offerTime = Singleton<TimeManager>.Instance.ServerTime;
			SaveAll();
		}
		if (offerTime + duration <= Singleton<TimeManager>.Instance.ServerTime)
		{
			return false;
		}
		Singleton<UIMenuBar>.Instance.dealController.Show(type);
		return true;
	}

	public void CheckDailyBonus()
	{
		int currentTime = Singleton<TimeManager>.Instance.ServerTime - (Singleton<TimeManager>.Instance.ServerTime % 86400);
		if (saveData.dailyBonusLastDay < currentTime)
		{
			Singleton<PopupManager>.Instance.ShowDailyBonusPopup();
		}
	}

	public void CheckStartAdBonus()
	{
		if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FirstAD && !Singleton<GameSettings>.Instance.saveData.starterADPackShowed && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.startAd))
		{
			Singleton<PopupManager>.Instance.ShowStartAdPopup(0, 0);
			Singleton<GameSettings>.Instance.saveData.starterADPackShowed = true;
			Singleton<GameSettings>.Instance.SaveAll();
            Singleton<NewTutorialManager>.Instance.MainGuideStateFinish(NewTutorialState.FirstAD);
        }
		else
		{
			Debug.Log("Not showing StartAdBonus");
		}
	}

	[ContextMenu("Check Offer")]
	public void CheckSkinOffer()
	{
		if (skinOfferCounts.Count == 0)
		{
			return;
		}
		
		if (saveData.skinOfferIndex > skinOfferCounts.Count - 1)
		{
			saveData.skinOfferIndex = skinOfferCounts.Count - 1;
		}
		
		if (saveData.skinOfferCount > skinOfferCounts[saveData.skinOfferIndex])
		{
			bool hasDoneSomething = false;

			List<int> charIDs = new List<int>();

			for (int i = 0; i < characterSkins.Count; i++)
			{
				UnitData unitDataByID = GetUnitData(characterSkins[i].charID);

				if ((unitDataByID.cards > 0) || (unitDataByID.Level > 1))
				{
					if (unitDataByID.unlockedSkins != null)
					{
						if (unitDataByID.unlockedSkins.Contains(characterSkins[i].id))
						{
							continue;
						}
					}

					hasDoneSomething = true;
					if (!charIDs.Contains(unitDataByID.uniqueID))
					{
						charIDs.Add(unitDataByID.uniqueID);
					}
				}
			}

			saveData.skinOfferCount = 0;
			saveData.skinOfferIndex++;
			
			if (hasDoneSomething)
			{
				int rng = UnityEngine.Random.Range(0, charIDs.Count);
				int charIDRnd = charIDs[rng];

				int skinIDRnd = -1;

				UnitData unitDataByID = GetUnitData(charIDRnd);

				for (int i = 0; i < characterSkins.Count; i++)
				{
					if (charIDRnd == characterSkins[i].charID)
					{
						if (!unitDataByID.unlockedSkins.Contains(characterSkins[i].id))
						{
							skinIDRnd = characterSkins[i].id;
							break;
						}
					}
				}

				if (skinIDRnd > -1)
				{
					BaseUnit tmpUnitPrefab = Resources.Load("Units/" + unitDataByID.prefab, typeof(BaseUnit)) as BaseUnit;
					Singleton<PopupManager>.Instance.ShowSkinPopup(skinIDRnd, charIDRnd, tmpUnitPrefab.skinParents[skinIDRnd].transform);
				}
			}
		}
	}

	public void PopulateNewsData(List<string> separedNews)
	{
		for (int i = 0; i < separedNews.Count; i++)
		{
            Debug.Log(separedNews[i]);
            NewsData n = JsonUtility.FromJson<NewsData>(separedNews[i]);
            n.timestamp = (long)Functions.ToUnixTimestamp((DateTime.Parse(n.date)));
            newsData.Add(n);
        }

        newsData.Reverse();
	}
	
	public static void ReloadWholeGame()
	{
		if (SceneManager.GetActiveScene().buildIndex > 0)
		{
			SceneManager.LoadScene(0);
		}
	}
	
	public void ReloadWholeGameNonStatic()
	{
		GameStateManager.GamePaused.Value = false;
		SceneManager.LoadScene(0);
	}

	public int GetCumulativeBossPlays()
	{
		int plays = 0;

		for (int i = 0; i < areas.Length; i++)
		{
			plays += areas[i].bossPlays;
		}

		return plays;
	}

	public bool ShouldShowCommercialBreak()
	{
		return (playerData.boughtInapp == false) && (saveData.gamesPlayed % Singleton<GameSettings>.Instance.globals.commercialBreakAfter == 0);
	}

	#region PK

	int _AITimeOut = -1;
	public int AITimeOut
	{
		get
		{
			if (_AITimeOut <= 0)
			{
				int min = IDSSettingManager.Instance.PKTimeOutMin;
				int max = IDSSettingManager.Instance.PKTimeOutMax;

				if (min == 0)
                    min = 5;

				if (max == 0)
					max = 10;

				_AITimeOut = UnityEngine.Random.Range (min, max + 1);
			}
			return _AITimeOut;
		}
	}

	int _AILevel;
	public int AILevel
	{
		get
		{
			return _AILevel;
		}
	}

	bool _isOnlineMultiplayerGameSimulate;
	public bool isOnlineMultiplayerGameSimulate
	{
		get
		{
			return _isOnlineMultiplayerGameSimulate;
		}
		set
		{
			_isOnlineMultiplayerGameSimulate = value;
		}
	}

	public string AIOpponentPrefab
	{
		get
		{
			return AIOpponent.prefab;
		}
	}

	string _AIPlayerName = null;
	public string AIPlayerName
	{
		get
		{
			return _AIPlayerName;
		}
	}

	UnitData _aiOpponent;
	public UnitData AIOpponent
	{
		get
		{
			return _aiOpponent;
		}
	}

	public void InitAI(string playerName = null, int charId = -1, int aiLevel = -1, int skinId = -1)
	{
		UnityEngine.Debug.LogError("playerName:"+playerName+"  charId: "+charId +"   aiLevel:"+ aiLevel+"   skinId:"+skinId);

		_isOnlineMultiplayerGameSimulate = true;
		if (charId < 0) {
			int index = UnityEngine.Random.Range (0, unitsData.Length);
			_aiOpponent = unitsData [index];
		} else {
			_aiOpponent = Singleton<GameSettings>.Instance.GetUnitData(charId);
		}
		if (skinId >= 0) {
			_aiOpponent.skinIndex = skinId;
		} else {
			_aiOpponent.skinIndex = 0;
		}

		if (playerName == null) {
			_AIPlayerName = "FIGHTER" + UnityEngine.Random.Range (1000, 9999);
		} else {
			_AIPlayerName = playerName;
		}

		if (aiLevel < 0)
		{
			int min = IDSSettingManager.Instance.AILevelMin;
			int max = IDSSettingManager.Instance.AILevelMax;

			if (min == 0)
				min = 1;

			if (max == 0)
				max = 7;
			
			_AILevel = UnityEngine.Random.Range (min, max + 1);
		}
		else
		{
			_AILevel = aiLevel;
		}
	}

	public void ResetAIState()
	{
		_isOnlineMultiplayerGameSimulate = false;
		_AIPlayerName = null;
		_AILevel = -1;
		_AITimeOut = -1;
	}
	#endregion

	public int getCurrentUnlockArea()
	{
		AreaSettings[] infos = Singleton<GameSettings>.Instance.areas;
		int maxUnlockArea = 0;
		for (int m=0;m<infos.Length;m++) {
			if(m < areas.Length && infos[m].state != AreaState.locked){
				if (maxUnlockArea < m) {
					maxUnlockArea = m;
				}
			}
		}
		return maxUnlockArea;
	}
}
