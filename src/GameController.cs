/*
 * Runs a two-fighter match scene. Start reads scene anchors and game-mode flags from GameSettings,
 * then either fades in at once or, in online PVP, waits for both peers to be ready and for a
 * shared start time sent through Photon. Each round goes from IE_FadeIntro or IE_EndRound into
 * StartRound, whose coroutine calls Restart and SpawnPlayers before it plays the intros and sets
 * isActive. While isActive is set, Update ends the round when a unit dies and compares myWins and
 * enemyWins with starsCount to end the match. IE_EndGame runs once, guarded by gameEnded, and
 * records results, sends server requests and opens an after-screen or the menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : Singleton<GameController>
{
	[Header("Spawn settings")]
	public int obstaclesToSpawn = 2;
	/// <summary>
	/// Gates the per-frame round logic in Update. Start clears it, IE_StartRound sets it once the
	/// fight intro finishes, and IE_EndRound and IE_EndGame clear it again.
	/// </summary>
	private bool isActive = true;

	/// <summary>
	/// Fixed in Start: true when no tournament is selected (index below zero) and the game is not a
	/// challenge.
	/// </summary>
	public bool IsBossFight { get { return isBossFight; } }
	public bool IsActive { get { return isActive; } }

	public PauseManager pauseManager;
	public Canvas guiCanvas;
	public RectTransform guiCanvasRect;
	public RectTransform consumableTauntContainer;
	public Image fader;
	public GameObject skipButton;

	[Header("Prefabs Settings")]
	public BaseUnit[] units;

	public Transform playerSpawnPoint;
	public Transform enemySpawnPoint;
	[Header("Tap Controllers References")]
	public TapController redTapController;
	public TapController blueTapController;


	/// <summary>
	/// Start overwrites these three with children of the "ScreenBoundaries" object, so inspector
	/// values do not survive into play. The objects are then deactivated, but their positions still
	/// back LeftBoundary, RightBoundary and UpBoundary.
	/// </summary>
	[Header("Boundaries Colliders")]
	[SerializeField] private Transform left;
	[SerializeField] private Transform right;
	[SerializeField] private Transform up;

	[Header("End Game References")]
	[SerializeField] private Text endGameText;
	[SerializeField] private GameObject endFaderGO;
	[SerializeField] private CanvasGroup endFaderGroup;

	[Header("Star sprites references")]
	[SerializeField] private Image[] myStars;
	[SerializeField] private Image[] enemyStars;
	[SerializeField]
	private GameObject myStarsGO;
	 [SerializeField]
	private GameObject enemyStarsGO;
	[SerializeField] private GameObject infoPanel;

	[Header("FIntro/Outro")]
	[SerializeField] private FightIntro fightIntro;
	[SerializeField] private EndOutro endOutro;

	[Header("Boss intro")]
	[SerializeField] private BossFightIntro bossIntro;

	[Header("MP")]
	[SerializeField] private GameObject mpInfo;
	[SerializeField] private UIFollow p1Follow;
	[SerializeField] private UIFollow p2Follow;

	[Header("Other")]
	public Text dmgOnOffText;

	public UnitCanvas unitCanvasPrefab;
	/// <summary>
	/// Optional camera anchors found by name in Start. Each stays null when its object is missing,
	/// and IE_FadeIntro skips the camera snap when the chosen spot is null.
	/// </summary>
	Transform cameraSpot;
	Transform cameraSpot2;
	Transform cameraBossSpot;
	public Afterscreen afterscreenRef;
	public AfterscreenPVP afterscreenPVPRef;
	public AfterScreenFriendBattle afterscreenFBRef;

	/// <summary>
	/// Round wins for each side in the current match. AddPoint increments them;
	/// ResetForNextChallenger can zero them.
	/// </summary>
	int myWins = 0;
	int enemyWins = 0;
	/// <summary>
	/// Number of round wins that ends the match, set by InitStars. It stays 0 until the first
	/// InitStars call.
	/// </summary>
	int starsCount = 0;
	bool debugAlone = false;
	bool isBossFight = false;
	/// <summary>
	/// Set once IE_EndGame starts or the PVP matching wait times out. IE_EndGame checks it so that
	/// the many calls CheckEndGame can make run the end sequence only once.
	/// </summary>
	bool gameEnded = false;
	/// <summary>
	/// Once true, the camera intro and the first-round waits in IE_FadeIntro and IE_StartRound are
	/// skipped for later rounds.
	/// </summary>
	bool cameraIntroPlayed = false;
	
	/// <summary>
	/// Winner of the most recent round as recorded by AddPoint. It starts as Player, so it reads
	/// Player until a point has been scored.
	/// </summary>
	Team lastRoundWins = Team.Player;
	/// <summary>
	/// Bot added to the enemy in SpawnPlayers or TutorialSpawnEnemy. It stays null for boss, online
	/// and local multiplayer fights, and IE_StartRound checks that before it activates a bot.
	/// </summary>
	Bot enemyBot;
	[HideInInspector]
	public TutorialManager tutorial;
	/// <summary>
	/// Seconds left in the PVP matching wait. Any value above zero means a wait is running, which
	/// keeps Update from treating an empty room as the opponent leaving.
	/// </summary>
	float waitExpireTimeWhenPVP = 0;
	/// <summary>
	/// Last win counts pushed to the HUD, so UpdateStars only calls HealthBarController when a
	/// count has changed.
	/// </summary>
	int lastMyWins = 0;
	int lastEnemyWins = 0;

	List<BaseObstacle> spawnedObstacles = new List<BaseObstacle>();
	/// <summary>
	/// Projectiles registered through AddSpawnedProjectile. Restart destroys them between rounds,
	/// and destroyed entries compare equal to null under Unity's object equality until they are
	/// pruned.
	/// </summary>
	List<Projectile> spawnedProjectiles = new List<Projectile>();

	/// <summary>
	/// Both properties read whatever SpawnPlayers or the tutorial spawn methods last assigned to
	/// CameraControl, so they follow the unit respawned each round.
	/// </summary>
	public BaseUnit Player { get { return CameraControl.Instance.Player; } }

	public BaseUnit Enemy { get { return CameraControl.Instance.Enemy; } }

	public float LeftBoundary { get { return left.position.x; } }

	public float RightBoundary { get { return right.position.x; } }

	public float UpBoundary { get { return up.position.y; } }

	public Team LastRoundWins
	{
		get
		{
			return lastRoundWins;
		}
	}

	/// <summary>
	/// Removing the handler before adding it means a second Start on this object cannot register
	/// OnEventCall twice.
	/// </summary>
	private void Start()
	{
		PhotonNetwork.OnEventCall -= OnEventCall;
		PhotonNetwork.OnEventCall += OnEventCall;

		// Fresh analytics and drop state for this match; Update and IE_EndRound add to this object
		// all match long.
		GameSettings.Instance.gameAnalyticsData = new GameAnalyticsData();
		GameSettings.Instance.failGuideState = enumFailGuideState.None;

		endFaderGO.SetActive(false);

		GameSettings.Instance.ResetDropData();
		GameSettings.Instance.ResetPVPGameDuanInfo();
		// Challenge games turn off drop generation for the whole match.
		if (GameSettings.Instance.isChallengeGame)
		{
			DropManager.Instance.canGenerate = false;
		}
		Debug.Log("<color=green>Starting Scene: " + SceneManager.GetActiveScene().name + "</color>");
		debugAlone = GameSettings.debugAlone;

		// These lookups are by exact object name and dereference the result, so a scene without
		// PlayerSpawnPoint, EnemySpawnPoint or ScreenBoundaries throws here.
		playerSpawnPoint = GameObject.Find("PlayerSpawnPoint").transform;
		enemySpawnPoint = GameObject.Find("EnemySpawnPoint").transform;
		GameObject camSpot = GameObject.Find("CameraSpot");
		if (camSpot)
		{
			cameraSpot = camSpot.transform;
		}

		GameObject cp2 = GameObject.Find("CameraSpot2");
		if (cp2)
		{
			cameraSpot2 = cp2.transform;
		}

		GameObject cb = GameObject.Find("CameraBossSpot");
		if (cb)
		{
			cameraBossSpot = cb.transform;
		}
			

		Transform boundaries = GameObject.Find("ScreenBoundaries").transform;
		left = boundaries.Find("Left");
		right = boundaries.Find("Right");
		up = boundaries.Find("Up");

		left.gameObject.SetActive(false);
		right.gameObject.SetActive(false);
		up.gameObject.SetActive(false);

		// isActive stays false until IE_StartRound finishes its intro, so Update does no round
		// checks during setup.
		isBossFight = (GameSettings.Instance.selectedTournament < 0 && !GameSettings.Instance.isChallengeGame);
		isActive = false;

		// Offline play past the first tutorial game, or local-only play, fades in straight away.
		// Online games wait for the PVP handshake below. In the first tutorial game outside local
		// play, no intro is started here.
		if (NewTutorialManager.Instance.MainTutorialState > NewTutorialState.FirstGame || GameSettings.Instance.isLocalGameOnly)
		{
			if (!GameSettings.Instance.isOnlineMultiplayerGame)
			{
				if (MenuLoadingController.Instance != null)
				{
					Debug.LogError("MenuLoadingController.Instance.Hide isOnlineMultiplayerGame == false");
					if (MenuLoadingController.Instance != null)
					{
						MenuLoadingController.Instance.Unload();
					}
				}
				StartCoroutine(IE_FadeIntro());
			}
		}
		// The master client counts down a matching window and then announces a start time. The
		// other client only watches for the same window to expire.
		if (GameSettings.Instance.isOnlineMultiplayerGame)
		{
			if (PhotonNetwork.isMasterClient)
			{
				StartCoroutine(checkOpponentState());
			} else
			{
				StartCoroutine(checkExpiredState());
			}
			PhotonController.Instance.ScenecePrepared();
		}
	}

	/// <summary>
	/// Handles Photon custom events. Only PVPTimeMatch is acted on; any other code is just logged.
	/// </summary>
	void OnEventCall(byte eventCode, object content, int senderId)
	{
		PhotonEvent pEvent = (PhotonEvent)eventCode;
		if (pEvent == PhotonEvent.PVPTimeMatch)
		{
			// The payload is a ServerTime value, treated as milliseconds. For example, a stamp 400
			// above the current server time gives remainTime 400, and the coroutine waits 0.4 s. A
			// zero or negative remainder starts at once.
			int matchTimeStamp = (int)content;
			int remainTime = matchTimeStamp - TimeManager.Instance.ServerTime;
			Debug.LogError("RealStartGameInPVP Time: " + matchTimeStamp + "  remainTime:" + remainTime + "  TimeManager.Instance.ServerTime:" + TimeManager.Instance.ServerTime);
			if (remainTime <= 0)
			{
				GameController.Instance.RealStartGameInPVP();
			} else
			{
				// Started by method name as a string, so renaming
				// StartGameOnlineMultipleTimeCheckCoroutine stops this call from finding it.
				StartCoroutine("StartGameOnlineMultipleTimeCheckCoroutine", remainTime);
			}
		} else
		{
			Debug.LogError("OnEventCall:" + eventCode + " content:" + content);
		}
	}

	/// <summary>
	/// Detaches the static Photon event so a destroyed controller is no longer called.
	/// </summary>
	void OnDestroy()
	{
		PhotonNetwork.OnEventCall -= OnEventCall;
	}

	IEnumerator StartGameOnlineMultipleTimeCheckCoroutine(int deltaTime)
	{
		// Converts milliseconds to seconds: 1000 becomes 1.0 s.
		float sleepTime = deltaTime * 1f / 1000f;
		yield return new WaitForSeconds(sleepTime, true);
		GameController.Instance.RealStartGameInPVP();
	}

	bool isInCheckingPVPExpireTime
	{
		get
		{
			return waitExpireTimeWhenPVP > 0;
		}
	}

	/// <summary>
	/// Non-master side of the matching window. It gives both peers about five seconds of frame time
	/// to report prepared. On a timeout it ends the game and shows the expiry screen; on success it
	/// does nothing and waits for the master's PVPTimeMatch event.
	/// </summary>
	IEnumerator checkExpiredState()
	{
		waitExpireTimeWhenPVP = 5;
		bool isMatched = false;
		while (waitExpireTimeWhenPVP > 0)
		{
			// Counts down by scaled frame time, so the window lengthens if the time scale drops.
			waitExpireTimeWhenPVP -= Time.deltaTime;

			if (PhotonController.Instance.IsPrepared && PhotonController.Instance.IsOtherPlayerPrepared)
			{
				isMatched = true;
				break;
			}
			yield return null;
		}
		Debug.LogError("isMatched :" + isMatched);
		// Cleared on both success and timeout, which lets Update start checking for an empty room.
		waitExpireTimeWhenPVP = 0;
		if (!isMatched)
		{
			gameEnded = true;
			GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.PVPWaitingExpireTime);
		}
	}

	/// <summary>
	/// Master side of the matching window. After both peers report prepared, it picks a start time
	/// one second (1000 ServerTime units) ahead and broadcasts it.
	/// </summary>
	IEnumerator checkOpponentState()
	{
		waitExpireTimeWhenPVP = 5;
		bool isMatched = false;
		while (waitExpireTimeWhenPVP > 0)
		{
			waitExpireTimeWhenPVP -= Time.deltaTime;

			if (PhotonController.Instance.IsPrepared && PhotonController.Instance.IsOtherPlayerPrepared)
			{
				isMatched = true;
				break;
			}
			yield return null;
		}
		waitExpireTimeWhenPVP = 0;
		Debug.LogError("isMatched :" + isMatched);
		if (isMatched)
		{
			int matchStartTimeStamp = TimeManager.Instance.ServerTime + 1000;
			Debug.LogError("TimeManager.Instance.ServerTime:" + TimeManager.Instance.ServerTime);
			if (PhotonNetwork.connectedAndReady)
			{
				// ReceiverGroup.All includes the sender, so the master also receives PVPTimeMatch
				// in OnEventCall and both clients start from the same timestamp.
				PhotonNetwork.RaiseEvent((byte)PhotonEvent.PVPTimeMatch, matchStartTimeStamp, true, new RaiseEventOptions()
				{
					Receivers = ReceiverGroup.All,
				});
			}
		} else
		{
			gameEnded = true;
			GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.PVPWaitingExpireTime);
		}
	}

	/// <summary>
	/// Common start of an online match on both clients, reached from OnEventCall directly or after
	/// the delay coroutine.
	/// </summary>
	public void RealStartGameInPVP()
	{
		if (MenuLoadingController.Instance != null)
		{
			Debug.LogError("MenuLoadingController.Instance.Hide");
			MenuLoadingController.Instance.Unload();
		}
		StartCoroutine(IE_FadeIntro());
	}

	/// <summary>
	/// Opening sequence of a match. It shows the fader, clears pooled obstacles, optionally snaps
	/// the camera to an intro spot, fades the overlay out over about half a second, then starts the
	/// first round and sets up the trophy HUD.
	/// </summary>
	IEnumerator IE_FadeIntro()
	{
		fader.enabled = true;
		yield return new WaitForSeconds(0.1f, true);
		ObstacleManager.Instance.CleanupToPool();
		// Boss fights use the boss camera spot. The online branch below ignores this choice and
		// picks a spot by master status.
		Transform spot = isBossFight ? cameraBossSpot : cameraSpot;
		if (!isBossFight)
		{
			AudioManager.Instance.PlayEffect(AudioGame.Instance.normalStart);
		}

		// The snap happens only once per scene and only when the chosen spot exists. Simulated PVP
		// and single-player both snap to that spot; local multiplayer does not move the camera.
		if (!cameraIntroPlayed && spot)
		{
			if (GameSettings.instance.isOnlineMultiplayerGameSimulate)
			{
				CameraControl.Instance.SetActive(false);
				CameraControl.Instance.GoToTarget(spot, 0f);
			}
			else if (!GameSettings.Instance.isLocalMultiplayerGame && !GameSettings.Instance.isOnlineMultiplayerGame)
			{
				CameraControl.Instance.SetActive(false);
				CameraControl.Instance.GoToTarget(spot, 0f);
			}
			else if (GameSettings.Instance.isOnlineMultiplayerGame)
			{
				CameraControl.Instance.SetActive(false);
				if (PhotonNetwork.isMasterClient)
				{
					// Master and joining client look from different spots, matching the swapped
					// spawn positions in SpawnPlayers.
					CameraControl.Instance.GoToTarget(cameraSpot, 0f);
				} else
				{
					CameraControl.Instance.GoToTarget(cameraSpot2, 0f);
				}
			}
		}

		float t = 0;
		// t rises by twice the frame time, so alpha goes from 1 to 0 in about 0.5 s.
		while (t < 1)
		{
			t += Time.deltaTime * 2;
			Functions.SetColorAlpha(fader, 1 - t);
			yield return null;
		}

		fader.enabled = false;
		// StartRound's coroutine runs synchronously up to its first yield, so Restart and
		// SpawnPlayers have already run when InitStars is called.
		StartRound();
		InitStars();
		HealthBarController.Instance.UpdatePlayerTrophies(myWins);
		HealthBarController.Instance.UpdateEnemyTrophies(enemyWins);
	}

	/// <summary>
	/// Sets how many round wins end the match: one for challenges, two for online or simulated PVP,
	/// otherwise the value from GameSettings. Any result below one is raised to one and logged.
	/// </summary>
	void InitStars()
	{
		if (GameSettings.Instance.isChallengeGame)
		{
			starsCount = 1;
		} else if (GameSettings.Instance.isOnlineMultiplayerGame || GameSettings.Instance.isOnlineMultiplayerGameSimulate)
		{
			starsCount = 2;
		} else
		{
			starsCount = GameSettings.Instance.GetStars();
		}

		if (starsCount < 1)
		{
			starsCount = 1;
			Debug.LogError("Blbe nastaveny pocet hvezd! < 1");
		}

		HealthBarController.Instance.SetStarsCount(starsCount);
		UpdateStars();
	}

	/// <summary>
	/// Per-frame match driver. While paused nothing runs, not even analytics timing.
	/// </summary>
	private void Update()
	{
		if (GameStateManager.GamePaused.Value)
		{
			return;
		}

		GameSettings.Instance.gameAnalyticsData.round_data.SampleDeltaTime(Time.deltaTime);
		GameSettings.Instance.gameAnalyticsData.round_data.AddRoundDuration(Time.deltaTime);
		GameSettings.Instance.gameAnalyticsData.match_data.SampleDeltaTime(Time.deltaTime);
		GameSettings.Instance.gameAnalyticsData.match_data.AddRoundDuration(Time.deltaTime);

		// Online only: once the matching wait is over, an empty room counts as the opponent
		// leaving. The local player gets all stars and the end check runs. Because IE_EndGame is
		// guarded by gameEnded, repeating this every frame only ends the game once.
		if (GameSettings.Instance.isOnlineMultiplayerGame && !isInCheckingPVPExpireTime && PhotonNetwork.otherPlayers.Length == 0)
		{
			myWins = starsCount;
			CheckEndGame();
		}


		if (isActive)
		{
			UpdateStars();
			// The end check runs before the death check, and CheckEndGame uses equality with
			// starsCount.
			CheckEndGame();

			// With debugAlone set, rounds never end from Update and CheckEndGame also returns
			// early.
			if (debugAlone)
				return;

			// EndRound's coroutine clears isActive before its first yield, so this branch fires
			// only once per round.
			if (UnitManager.Instance.SomebodyDead() && GameStateManager.GameStarted)
			{
				EndRound();
			}
		}
	}

	/// <summary>
	/// Drops are collected only in non-local games after a round the player won; otherwise they
	/// stay until Restart destroys them.
	/// </summary>
	void TryCollectDrops()
	{
		Debug.Log("<color=orange>Trying to to collectDrops. lastRoundWins = " + lastRoundWins + " and isMP = " + GameSettings.Instance.isLocalMultiplayerGame + "</color>");
		if (!GameSettings.Instance.isLocalMultiplayerGame && lastRoundWins == Team.Player)
		{
			DropManager.Instance.CollectAndClearAllDrops();
		}
	}

	void UpdateStars()
	{
		if (lastMyWins != myWins)
		{
 			HealthBarController.Instance.UpdatePlayerTrophies(myWins);
			lastMyWins = myWins;
		}

		if (lastEnemyWins != enemyWins)
		{
			HealthBarController.Instance.UpdateEnemyTrophies(enemyWins);
			lastEnemyWins = enemyWins;
		}
	}

	/// <summary>
	/// Match end is exact equality: with starsCount 2, it fires on the frame either side reaches 2.
	/// Challenge games never end here; NextChallenger ends them once no opponent is left.
	/// </summary>
	void CheckEndGame()
	{
		if (debugAlone)
			return;

		if (myWins == starsCount || enemyWins == starsCount)
		{
			if (!GameSettings.Instance.isChallengeGame)
			{
				StartCoroutine(IE_EndGame());
			}
		}
	}

	/// <summary>
	/// Points only count while GameStarted is true, which Restart sets and IE_EndGame clears. Each
	/// call also records the winner that IE_EndRound and TryCollectDrops read.
	/// </summary>
	public void AddPoint(Team t)
	{
		if (GameStateManager.GameStarted)
		{
			if (t == Team.Player)
			{
				myWins++;
				lastRoundWins = Team.Player;
			} else
			{
				enemyWins++;
				lastRoundWins = Team.Enemy;
			}
		}
	}

	public int PointsCount()
	{
		return myWins + enemyWins;
	}

	/// <summary>
	/// Builds both fighters for a round. It resets the unit manager, picks data for the player and
	/// for the enemy by game mode, fixes spawn positions and layers, adds a bot or network views,
	/// and hands the units to the camera and the tap controllers. It runs from Restart at the start
	/// of every round.
	/// </summary>
	void SpawnPlayers()
	{
		UnitManager.Instance.ResetUnits();
		UnitData playerSelectedData;
		// Online and simulated PVP use the unit chosen for PVP; every other mode uses local
		// selection slot 0.
		if (GameSettings.Instance.isOnlineMultiplayerGameSimulate || GameSettings.Instance.isOnlineMultiplayerGame)
		{
			playerSelectedData = GameSettings.Instance.GetUnitData(GameSettings.Instance.SelectedPKUniqueID);
		} else
		{
			playerSelectedData = GameSettings.Instance.GetPlayerSelectedUnitData(0);
		}

		Debug.LogError("skin indenx :" + playerSelectedData.skinIndex);

		BaseUnit player = null;
		player = UnitManager.Instance.SpawnUnit(playerSelectedData.prefab, Team.Player);
		// The master and offline games spawn the local unit on the player point. A joining online
		// client places its own unit on the enemy point, so both screens agree on where the
		// master's unit stands.
		player.MyTransform.position = (PhotonNetwork.isMasterClient || !GameSettings.Instance.isOnlineMultiplayerGame ) ? playerSpawnPoint.position : enemySpawnPoint.position;
		player.team = Team.Player;
		var playerLevelData = playerSelectedData.GetCurrentLevelData();
		// Challenge games zero the player's armor before the stats are applied, just as the
		// challenge enemy's armor is zeroed below.
		if (GameSettings.Instance.isChallengeGame)
		{
			playerLevelData.armor = 0;
		}

		player.SetDefaultValues(playerLevelData, playerSelectedData);

		BaseUnit enemy = null;
		UnitLevelData enemyLevelData = new UnitLevelData();

		// Enemy prefab choice, in order: world boss, challenge opponent's top-scoring character,
		// online opponent's character, simulated PVP's AI prefab, tournament opponent, and finally
		// local multiplayer's second slot.
		if (GameSettings.Instance.selectedTournament < 0 && !GameSettings.Instance.isChallengeGame)
		{
			// out of tournaments = boss fight! (World boss)
			enemy = UnitManager.Instance.SpawnUnit(GameSettings.Instance.GetBoss(GameSettings.Instance.selectedArea), Team.Enemy);
		} else if (GameSettings.Instance.isChallengeGame)
		{
			enemy = UnitManager.Instance.SpawnUnit(GameSettings.Instance.challengeGameData.GetOpponentPlayerData().GetCharPrefabForBiggestScore(), Team.Enemy);
		} else if (GameSettings.Instance.isOnlineMultiplayerGame)
		{
			int enemyCharId = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charId;
			enemy = UnitManager.Instance.SpawnUnit(GameSettings.Instance.GetUnitPrefab(enemyCharId), Team.Enemy);

			// Each client adds a network view to both units. The local unit takes the view ID from
			// the local player's "allocatedViewID" property and the enemy takes the opponent's, so
			// the two views line up across clients. At least one other player must be in the room,
			// or the otherPlayers[0] lookup throws.
			PhotonView mphotonView = player.gameObject.AddComponent<PhotonView>();
			PhotonView otherphotonView = enemy.gameObject.AddComponent<PhotonView>();

			mphotonView.viewID = (int)PhotonNetwork.player.CustomProperties["allocatedViewID"];
			mphotonView.ObservedComponents = new List<Component>
			{
				player
			};
			mphotonView.synchronization = ViewSynchronization.UnreliableOnChange;
			otherphotonView.viewID = (int)PhotonNetwork.otherPlayers[0].CustomProperties["allocatedViewID"];
			otherphotonView.ObservedComponents = new List<Component>
			{
				enemy
			};
			otherphotonView.synchronization = ViewSynchronization.UnreliableOnChange;

			player.photonView = mphotonView;
			enemy.photonView = otherphotonView;
		} else if (GameSettings.Instance.isOnlineMultiplayerGameSimulate)
		{
			enemy = UnitManager.Instance.SpawnUnit(GameSettings.Instance.AIOpponentPrefab, Team.Enemy);
			UnitData enemyPlayerSelectData = GameSettings.Instance.AIOpponent;
			int enemyLevel = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charLevel;
			// The received level starts at one while the list index starts at zero. The clamp
			// keeps the index in range: charLevel 0 gives index 0, and charLevel 99 with ten
			// entries gives index 9.
			enemyLevel--;
			List<UnitLevelData> enemyUnitLevelDatas = enemyPlayerSelectData.levelData;
			enemyLevel = Mathf.Clamp(enemyLevel, 0, enemyUnitLevelDatas.Count - 1);
			int enemyDataIndex = enemyLevel;
			UnitLevelData enemylLevelData = enemyUnitLevelDatas[enemyDataIndex];
			enemy.SetDefaultValues(enemylLevelData, enemyPlayerSelectData);
		} else if (!GameSettings.Instance.isLocalMultiplayerGame)
		{
			enemy = UnitManager.Instance.SpawnUnit(GameSettings.Instance.GetOpponent(), Team.Enemy);
		} else
		{
			enemy = UnitManager.Instance.SpawnUnit(GameSettings.Instance.GetSelectedUnit(1), Team.Enemy);

			// Local multiplayer gives both units the level data of whichever slot has the higher
			// damage (a tie picks slot 2), paired with slot 0's unit data, so both start from the
			// same stats. Combo cooldowns are then set to 8 for both.
			UnitLevelData data1 = GameSettings.Instance.GetPlayerSelectedUnitLevelData(0);
			UnitLevelData data2 = GameSettings.Instance.GetPlayerSelectedUnitLevelData(1);

			enemyLevelData = (data1.damage > data2.damage ? data1 : data2);

			player.SetDefaultValues(enemyLevelData, GameSettings.Instance.GetPlayerSelectedUnitData(0));
			enemy.SetDefaultValues(enemyLevelData, GameSettings.Instance.GetPlayerSelectedUnitData(0));
			player.combos.cooldowns[0] = player.combos.cooldowns[1] = enemy.combos.cooldowns[0] = enemy.combos.cooldowns[1] = 8;
		}

		// Uses the same master/joiner swap as the player, so the enemy lands on the opposite spawn
		// point.
		enemy.MyTransform.position = (PhotonNetwork.isMasterClient || !GameSettings.Instance.isOnlineMultiplayerGame) ? enemySpawnPoint.position : playerSpawnPoint.position;

		// Moves the enemy's colliders onto enemy layers. Those on PlayerOnlyCollision go to
		// EnemyOnlyCollision, and all others go to Enemy.
		Collider[] enemyColls = enemy.GetComponentsInChildren<Collider>();

		for (int i = 0; i < enemyColls.Length; i++)
		{
			if (enemyColls[i].gameObject.layer == LayerMask.NameToLayer("PlayerOnlyCollision"))
			{
				enemyColls[i].gameObject.layer = LayerMask.NameToLayer("EnemyOnlyCollision");
			} else
			{
				enemyColls[i].gameObject.layer = LayerMask.NameToLayer("Enemy");
			}
		}

		// Common for PVP and local PVP
		enemy.team = Team.Enemy;

		// Tournament games outside online PVP. Real tournament enemies take the opponent's stats,
		// and every enemy on this path gets a bot that stays off until IE_StartRound turns it on.
		if (!GameSettings.Instance.isLocalMultiplayerGame && !GameSettings.Instance.isOnlineMultiplayerGame && GameSettings.Instance.selectedTournament > -1)
		{
			if (!GameSettings.Instance.isOnlineMultiplayerGameSimulate)
			{

				enemy.SetDefaultValues(GameSettings.Instance.GetOpponentSelectedUnitLevelData(), GameSettings.Instance.GetOpponentSelectedUnitData());
			}

			enemyBot = enemy.gameObject.AddComponent<Bot>();
			enemyBot.GetComponent<BotSelector>().SetBotLevel(GameSettings.Instance.GetBotLevel());
			enemyBot.SetActive(false);

			// Simulated PVP fixes the first combo of both units to cooldown 8 and damage 15.
			if (GameSettings.Instance.isOnlineMultiplayerGameSimulate)
			{
				player.combos.cooldowns[0] = 8f;
				player.combos.damages[0] = 15f;
				enemy.combos.cooldowns[0] = 8f;
				enemy.combos.damages[0] = 15f;
			}
		} else if (!GameSettings.Instance.isLocalMultiplayerGame)
		{
			if (GameSettings.Instance.isChallengeGame)
			{
				ChallengeGameData challengeData = GameSettings.Instance.challengeGameData;
				ChallengePlayerData enemyPlayerData = challengeData.GetOpponentPlayerData();

				int charID = enemyPlayerData.GetCharIDForBiggestScore();
				int charLevel = enemyPlayerData.GetLevelFofBiggestScore();
				UnitData enemyUnitData = GameSettings.Instance.GetUnitData(charID);
				enemyUnitData.skinIndex = enemyPlayerData.skin;
				// Challenge levels start at one, so a stored level of 1 reads levelData[0]. The
				// enemy's armor is zeroed like the player's.
				UnitLevelData challengeLevelData = enemyUnitData.levelData[charLevel - 1];
				challengeLevelData.armor = 0;

				enemy.SetDefaultValues(challengeLevelData, enemyUnitData);

				enemyBot = enemy.gameObject.AddComponent<Bot>();

				// Main challenges scale bot level with the opponent index and the round:
				// opponentIndex 2 in round 1 gives 3 + 4 = 7, and in round 2 gives 3 + 8 = 11,
				// capped to 10. Other challenge types always use 10.
				if (challengeData.challengeType == ChallengeType.Main)
				{
					int opponentLevel = challengeData.opponentIndex + 1;
					int round = challengeData.roundIndex;
					enemyBot.GetComponent<BotSelector>().SetBotLevel(Mathf.Min(10, opponentLevel + (round * 4)));
				} else
				{
					enemyBot.GetComponent<BotSelector>().SetBotLevel(10);
				}

				enemyBot.SetActive(false);

				player.unitCanvasPrefab = enemy.unitCanvasPrefab = unitCanvasPrefab;


			} else if (GameSettings.Instance.isOnlineMultiplayerGame)
			{
				int enemyCharId = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charId;
				int enemyLevel = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charLevel;
				UnitData enemyPlayerSelectData = GameSettings.Instance.GetUnitData(enemyCharId);
				// The stored level is the received charLevel, and the level data is read at
				// index charLevel - 1.
				enemyPlayerSelectData.Level = enemyLevel;
				enemyPlayerSelectData.skinIndex = UIPKPlayerSelect.OtherPlayerPVPStateInfo.skinId;
				enemyPlayerSelectData.SelectedCombo = UIPKPlayerSelect.OtherPlayerPVPStateInfo.comboId;
				UnitLevelData enemylLevelData = enemyPlayerSelectData.GetLevelData(enemyLevel - 1);
				enemy.SetDefaultValues(enemylLevelData, enemyPlayerSelectData);
				// Online PVP overrides both combo cooldowns of both units to 8.
				player.combos.cooldowns[0] = player.combos.cooldowns[1] = enemy.combos.cooldowns[0] = enemy.combos.cooldowns[1] = 8;
			} else
			{
				// Boss level goes up once enough wins have been recorded in bossPlays (IE_EndGame
				// adds one per win). At bossLevel 0 a single recorded win is enough. At bossLevel
				// 1 more than 2 are needed. Each level-up resets the count. This branch casts the
				// enemy to Boss, so the boss prefab must derive from Boss.
				if (GameSettings.Instance.Area.bossPlays > (GameSettings.Instance.Area.bossLevel == 0 ? 0 : (GameSettings.Instance.Area.bossLevel + 1)))
				{
					GameSettings.Instance.areas[GameSettings.Instance.selectedArea].bossPlays = 0;
					GameSettings.Instance.areas[GameSettings.Instance.selectedArea].bossLevel++;
				}
				(enemy as Boss).SetBossValues(GameSettings.Instance.GetBossLevelData(GameSettings.Instance.selectedArea, GameSettings.Instance.Area.bossLevel));
			}
		}

		// Player and Enemy, read across this class, come from these CameraControl assignments.
		CameraControl.Instance.Player = player;
		CameraControl.Instance.Enemy = enemy;

		CameraControl.Instance.UpdateCameraPos(true);


		// Single-player and online: the tap controllers drive only the local unit. In online games
		// the enemy uses the manual animator set chosen by character ID.
		if (!GameSettings.Instance.isLocalMultiplayerGame)
		{
			TapControllerManager.Instance.SetControlledUnit(player);
			if (GameSettings.Instance.isOnlineMultiplayerGame)
			{
				enemy.controllerType = ControllerType.JoyWalkSwing;
				int enemyCharId = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charId;
				if (enemyCharId < 200)
				{
					// skinny
					enemy.MyAnimatorManager.SetAnimatorController(TapControllerManager.Instance.middleSkinnyControllers.manualController);
				}
				else
				{
					// fat
					enemy.MyAnimatorManager.SetAnimatorController(TapControllerManager.Instance.fatControllers.manualController);
				}
			} else
			{
				enemy.controllerType = ControllerType.JoyWalkSwing;
			}
			// The combo button is hidden when the unit has no combos or both combo damages of slot
			// 0's level data are zero.
			if (player.combos == null || (GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo1Dmg == 0 && GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo2Dmg == 0))
			{
				redTapController.comboButton.buttonTransform.gameObject.SetActive(false);
			}
		} else
		{

			// Local multiplayer assigns each unit to its own controller and rebinds the red and
			// blue references to those controllers. Both combo buttons are hidden when the shared
			// level data has no combo damage.
			player.controllerType = GameSettings.Instance.multiplayerControls;
			enemy.controllerType = GameSettings.Instance.multiplayerControls;
			TapControllerManager.Instance.SetPlayer1ControlledUnit(player);
			TapControllerManager.Instance.SetPlayer2ControlledUnit(enemy);

			redTapController = TapControllerManager.Instance.Player1;
			blueTapController = TapControllerManager.Instance.Player2;
			if (enemy.combos == null || player.combos == null || (enemyLevelData.combo1Dmg == 0 && enemyLevelData.combo2Dmg == 0))
			{
				redTapController.comboButton.buttonTransform.gameObject.SetActive(false);
				blueTapController.comboButton.buttonTransform.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Tutorial variant of the player spawn. It uses slot 0 data, keeps the buttons off and makes
	/// the unit immortal, and it does not touch the enemy.
	/// </summary>
	public void TutorialSpawnPlayer()
	{
		UnitManager.Instance.ResetUnits();
		BaseUnit player = UnitManager.Instance.SpawnUnit(GameSettings.Instance.GetSelectedUnit(0), Team.Player);
		player.MyTransform.position = playerSpawnPoint.position;
		player.team = Team.Player;
		player.SetDefaultValues(GameSettings.Instance.GetPlayerSelectedUnitLevelData(0), GameSettings.Instance.GetPlayerSelectedUnitData(0));
		CameraControl.Instance.Player = player;
		CameraControl.Instance.UpdateCameraPos(true);
		TapControllerManager.Instance.SetControlledUnit(player);

		if (player.combos == null || (GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo1Dmg == 0 && GameSettings.Instance.GetPlayerSelectedUnitLevelData(0).combo2Dmg == 0))
		{
			redTapController.comboButton.buttonTransform.gameObject.SetActive(false);
		}

		redTapController.SetButtonsActiveState(false);
		player.SetImmortal(true);
	}

	/// <summary>
	/// Tutorial enemy spawn. It follows the tournament path of SpawnPlayers: opponent prefab and
	/// stats, enemy layers, and a bot set to the configured level but left off.
	/// </summary>
	public void TutorialSpawnEnemy()
	{
		BaseUnit enemy = null;

		enemy = UnitManager.Instance.SpawnUnit(GameSettings.Instance.GetOpponent(), Team.Enemy);

		enemy.MyTransform.position = enemySpawnPoint.position;

		Collider[] enemyColls = enemy.GetComponentsInChildren<Collider>();

		for (int i = 0; i < enemyColls.Length; i++)
		{
			if (enemyColls[i].gameObject.layer == LayerMask.NameToLayer("PlayerOnlyCollision"))
			{
				enemyColls[i].gameObject.layer = LayerMask.NameToLayer("EnemyOnlyCollision");
			} else
			{
				enemyColls[i].gameObject.layer = LayerMask.NameToLayer("Enemy");
			}
		}

		enemy.team = Team.Enemy;

		enemy.SetDefaultValues(GameSettings.Instance.GetOpponentSelectedUnitLevelData(), GameSettings.Instance.GetOpponentSelectedUnitData());

		enemyBot = enemy.gameObject.AddComponent<Bot>();
		enemyBot.GetComponent<BotSelector>().SetBotLevel(GameSettings.Instance.GetBotLevel());
		enemyBot.SetActive(false);

		CameraControl.Instance.Enemy = enemy;
	}

	public void TutorialResetPlayerPosition()
	{
		CameraControl.Instance.Player.MyTransform.position = playerSpawnPoint.position;
	}

	/// <summary>
	/// StartRound respawns both units through Restart before its first yield, so the SetImmortal
	/// call here applies to the freshly spawned player.
	/// </summary>
	public void TutorialPrepareFight()
	{
		StartRound();
		InitStars();
		HealthBarController.Instance.UpdatePlayerTrophies(myWins);
		HealthBarController.Instance.UpdateEnemyTrophies(enemyWins);
		CameraControl.Instance.Player.SetImmortal(true);
	}

	public void TutorialCamera()
	{
		StartCoroutine(IE_TutorialCamera());
	}

	/// <summary>
	/// Tutorial camera sequence: snap to the main camera spot, reset the camera about 1.5 s later,
	/// then activate the player about 0.7 s after that. Setting cameraIntroPlayed here makes
	/// IE_StartRound skip its own first-round camera wait.
	/// </summary>
	IEnumerator IE_TutorialCamera()
	{
		CameraControl.Instance.SetActive(false);
		CameraControl.Instance.GoToTarget(cameraSpot, 0f);

		yield return new WaitForSeconds(1.5f, true);
		if (!cameraIntroPlayed)
		{
			cameraIntroPlayed = true;
			CameraControl.Instance.ResetCamera();
		}

		yield return new WaitForSeconds(0.7f, true);

		CameraControl.Instance.Player.SetActive(true);
	}

	public void EndRound()
	{
		StartCoroutine(IE_EndRound());
	}

	/// <summary>
	/// Closes a round. It collects drops, freezes input and obstacles, plays a result outro and
	/// sends analytics, then starts the next round, or moves to the next opponent in a challenge.
	/// It does not end the match itself.
	/// </summary>
	IEnumerator IE_EndRound()
	{
		if (GameSettings.Instance.isOnlineMultiplayerGame)
		{
			// Clearing the scene-loaded flag makes the next round's readiness wait in
			// IE_StartRound block until both clients mark themselves ready again.
			PhotonController.Instance.SetPlayerSceneLoaded(false);
		}


		TryCollectDrops();

		isActive = false;
		redTapController.SetButtonsActiveState(false);
		redTapController.Reset();
		ObstacleManager.Instance.StopSpawning();

		if (blueTapController)
		{
			blueTapController.SetButtonsActiveState(false);
			blueTapController.Reset();
		}

		if (!GameSettings.Instance.isLocalMultiplayerGame)
		{
			string roundResult = string.Empty;
			if (GameSettings.Instance.isChallengeGame)
			{
				int oppUnitId = GameSettings.Instance.challengeGameData.GetOpponentPlayerData().playerID;
				int usedConsumables = ObstacleManager.Instance.usedConsumables;
				int challengeID = GameSettings.Instance.challengeGameData.challengeID;
				ChallengeType chType = GameSettings.Instance.challengeGameData.challengeType;
				DatabaseHandler.Instance.RequestConsumeChalengeConsumables(oppUnitId, usedConsumables, challengeID, (int)chType);
			}

			// won
			if (lastRoundWins == Team.Player)
			{
				roundResult = "win";
				// A flawless round win adds the exp bonus and waits for its outro. It needs an
				// undamaged player, a non-challenge game and a tutorial state other than the first
				// game. Any other win plays the round-win outro without waiting.
				if (!CameraControl.Instance.Player.IsDamaged && !GameSettings.Instance.isChallengeGame && NewTutorialManager.Instance.MainTutorialState != NewTutorialState.FirstGame)
				{
					GameSettings.Instance.dropCollectedData.expBonus += GameSettings.flawlessExpBonus;
					yield return endOutro.PlayFlawless();
				} else
				{
					endOutro.PlayRoundWin();
				}
			} else
			{
				roundResult = "loss";
				endOutro.PlayDefeat();
			}

			// Round analytics are sent for tournament games only. Health and some damage values
			// are multiplied by 10 before sending.
			if (GameSettings.Instance.selectedTournament > -1)
			{
				Dictionary<string, object> data = new Dictionary<string, object> {
					{"combos_used",GameSettings.Instance.gameAnalyticsData.round_data.combos_used},
					{"combos_against",GameSettings.Instance.gameAnalyticsData.round_data.combos_used_against},
					{"rounds_won",myWins},
					{"rounds_lost",enemyWins},
					{"round_result",roundResult},
					{"round_duration",GameSettings.Instance.gameAnalyticsData.round_data.round_duration},
					{"char_end_health",(int)(Player.Health*10)},
					{"enemy_end_health",(int)(Enemy.Health*10)},
					{"average_fps",GameSettings.Instance.gameAnalyticsData.round_data.average_fps},
					{"char_armor_end",(int)Player.Armor},
					{"char_armor_regenerated",(int)Player.ArmorRegenerated},
					{"enemy_armor_end",(int)Enemy.Armor},
					{"enemy_armor_regenerated",(int)Enemy.ArmorRegenerated},
					{"money_dropped",GameSettings.Instance.gameAnalyticsData.round_data.money_dropped},
					{"money_collected",GameSettings.Instance.gameAnalyticsData.round_data.money_collected},
					{"xp_dropped",GameSettings.Instance.gameAnalyticsData.round_data.xp_dropped},
					{"xp_collected",GameSettings.Instance.gameAnalyticsData.round_data.xp_collected},
					{"gems_dropped",GameSettings.Instance.gameAnalyticsData.round_data.gems_dropped},
					{"gems_collected",GameSettings.Instance.gameAnalyticsData.round_data.gems_collected},
					{"random_drops_spawned",GameSettings.Instance.gameAnalyticsData.round_data.random_drops_spawned},
					{"random_drops_char_damage",GameSettings.Instance.gameAnalyticsData.round_data.random_drops_char_damage*10},
					{"random_drops_enemy_damage",GameSettings.Instance.gameAnalyticsData.round_data.random_drops_enemy_damage*10},
					{"traps_affected_user",GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_user},
					{"traps_affected_enemy",GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_enemy}
				};
				Debug.Log("roundend-540");
				Analytics.Instance.RoundEnd(data);
			}
		} else
		{
			if (lastRoundWins == Team.Player)
			{
				endOutro.PlayP1Win();
			} else
			{
				endOutro.PlayP2Win();
			}
		}
		// One second passes between the outro and the next round's setup.
		yield return new WaitForSeconds(1);


		if (GameSettings.Instance.isChallengeGame)
		{
			NextChallenger();
		} else
		{
			StartRound();
		}
	}

	bool skipped = false;

	/// <summary>
	/// Sets the flag that breaks the boss intro wait in IE_StartRound, and also skips the boss's
	/// own intro.
	/// </summary>
	public void SkipIntro()
	{
		skipped = true;
		skipButton.SetActive(false);

		if (Enemy is Boss)
			(Enemy as Boss).SkipIntro();
	}

	public void StartRound()
	{
		StartCoroutine(IE_StartRound());
	}

	/// <summary>
	/// Sets up and opens a round. It respawns units through Restart, runs the first-round intros (a
	/// boss intro only at 0–0), shows health bars, waits in online games until both peers report
	/// their scene is ready, plays the fight intro, then enables input, bots, units and obstacles.
	/// Round-start analytics go out last.
	/// </summary>
	IEnumerator IE_StartRound()
	{
		Restart();
		// The aiming guide is hidden during the intro and restored at the end of the round setup.
		bool guideState = GameSettings.showGuide;
		GameSettings.showGuide = false;
		fader.enabled = false;
		// First local multiplayer round: labels follow each controlled unit, and FadeMPInfo hides
		// them later.
		if (!cameraIntroPlayed && GameSettings.Instance.isLocalMultiplayerGame)
		{
			mpInfo.SetActive(true);
			p1Follow.objectToFollow = redTapController.controlledUnit.MyTransform;
			p2Follow.objectToFollow = blueTapController.controlledUnit.MyTransform;
		}

		redTapController.SetButtonsActiveState(false);

		if (blueTapController)
		{
			blueTapController.SetButtonsActiveState(false);
		}

		bool bIntro = false;

		if (myWins == 0 && enemyWins == 0 && isBossFight)
		{
			bIntro = true;
			yield return new WaitForSeconds(0.2f, true);
			// The skip button appears only if a boss fight was played before. The first boss fight
			// records the flag and saves it instead.
			if (GameSettings.Instance.saveData.playedBossFight)
			{
				skipButton.SetActive(true);
			} else
			{
				GameSettings.Instance.saveData.playedBossFight = true;
				GameSettings.Instance.shouldUpdateSavedStates = true;
				GameSettings.Instance.SaveAll();
			}
			// Counts down 7.8 s of frame time. Pause frames are spent in the inner loop without
			// counting, and SkipIntro ends the wait early.
			float wait = 7.8f;
			while (wait > 0)
			{
				while (GameStateManager.GamePaused.Value)
				{
					yield return null;
				}
				wait -= Time.deltaTime;
				if (skipped)
				{
					break;
				}
				yield return null;
			}

			cameraIntroPlayed = true;
			CameraControl.Instance.ResetCamera();

			yield return new WaitForSeconds(1);

			bossIntro.Play();
			AudioManager.Instance.PlayEffect(AudioGame.Instance.bossStart);
		}

		// First non-boss round: one extra second before the camera resets (or, in local
		// multiplayer, before the labels start fading).
		if (!cameraIntroPlayed)
		{
			yield return new WaitForSeconds(1f);
		}

		if (!cameraIntroPlayed)
		{
			cameraIntroPlayed = true;
			if (!GameSettings.Instance.isLocalMultiplayerGame)
			{
				CameraControl.Instance.ResetCamera();
			} else
			{
				StartCoroutine(FadeMPInfo());
			}
		}

		// Health bars appear 0.9 s later, or 2.1 s later in boss fights.
		yield return new WaitForSeconds(0.9f + (isBossFight ? 1.2f : 0.0f));
		HealthBarController.Instance.SetVisibility(true);

		if (GameSettings.Instance.isOnlineMultiplayerGame)
		{
			PhotonController.Instance.SetPlayerSceneLoaded(true);
			// An empty room at this point means the opponent has gone, so the client disconnects
			// and loads the menu.
			if(PhotonNetwork.otherPlayers.Length == 0)
			{
				Debug.LogError("PhotonNetwork.otherPlayers.Length == 0");
				PhotonController.Instance.Disconnect();
				SceneManager.LoadScene("Menu");
			}
			// First waits for both players' "sceneReady" property to exist, then for it to be
			// true. The opponent's part is skipped if the room has emptied.
			while (!PhotonNetwork.player.CustomProperties.ContainsKey("sceneReady") || 
				(PhotonNetwork.otherPlayers.Length > 0 && !PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("sceneReady")))
			{
				yield return null;
			}
			while (!(bool)PhotonNetwork.player.CustomProperties["sceneReady"] || 
				(PhotonNetwork.otherPlayers.Length > 0 && !(bool)PhotonNetwork.otherPlayers[0].CustomProperties["sceneReady"]))
			{
				yield return null;
			}
		}
		fightIntro.Play(false, isBossFight);

		// Input unlocks 1.3 s after a boss fight intro and 2.1 s after a normal one.
		yield return new WaitForSeconds((isBossFight ? 1.3f : 2.1f));



		isActive = true;
		redTapController.SetButtonsActiveState(true);

		if (blueTapController)
		{
			blueTapController.SetButtonsActiveState(true);
		}

		// Added bots are switched on here. A boss has no bot added, so the Bot component already
		// on the enemy is used.
		if (enemyBot)
		{
			enemyBot.SetActive(true);
		} else if (isBossFight)
		{
			Enemy.GetComponent<Bot>().SetActive(true); // boss is out of button tap
		}


		CameraControl.Instance.Player.SetActive(true);
		if (CameraControl.Instance.Enemy)
		{
			CameraControl.Instance.Enemy.SetActive(true);
		}

		ObstacleManager.Instance.Reset();

		// The end result always matches the aiming-line option. For example, if the guide was on
		// and the option is off, the guide ends up off.
		if (guideState != GameSettings.Instance.saveData.options.aimingLine)
		{
			guideState = GameSettings.Instance.saveData.options.aimingLine;
		}
		GameSettings.showGuide = guideState;

		// analytics
		if (!GameSettings.Instance.isChallengeGame && !GameSettings.Instance.isOnlineMultiplayerGame)
		{
			if (!isBossFight)
			{
				int combo = GameSettings.Instance.GetPlayerSelectedUnitData(0).SelectedCombo;
				float heroDMG = GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().combo1Dmg;
				if (combo == 1)
				{
					heroDMG = GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().combo2Dmg;
				}
				int enemyCombo = GameSettings.Instance.GetOpponentSelectedUnitData().SelectedCombo;
				float enemyDMG = GameSettings.Instance.GetOpponentSelectedUnitData().GetCurrentLevelData().combo1Dmg;
				if (enemyCombo == 1)
				{
					enemyDMG = GameSettings.Instance.GetOpponentSelectedUnitData().GetCurrentLevelData().combo2Dmg;
				}
				bool savedMatch = (GameSettings.Instance.Tournament.saveIndex > 0 ? true : false);

				// Game mode
				string gameMode = "tournament";
				if (GameSettings.Instance.isChallengeGame)
				{
					if (GameSettings.Instance.challengeGameData.challengeType == ChallengeType.Main)
					{
						gameMode = "main_challenge";
					} else
					{
						gameMode = "fb_challenge";
					}
				} else if (GameSettings.Instance.selectedTournament <= -1)
				{
					gameMode = "boss";
				} else if (GameSettings.Instance.isLocalMultiplayerGame)
				{
					gameMode = "multiplayer";
				}

				Dictionary<string, object> data = new Dictionary<string, object> {
					{"char_name", GameSettings.Instance.GetPlayerSelectedUnitData(0).unitName},
					{"char_level", GameSettings.Instance.GetPlayerSelectedUnitData(0).Level},
					{"char_health",GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().health*10},
					{"char_damage",GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().damage*10},
					{"char_combo_selected", (combo == 0 ? "A" : "B") },
					{"char_combo_damage",heroDMG*10},
					{"char_armor_start",GameSettings.Instance.GetPlayerSelectedUnitData(0).GetCurrentLevelData().armor},
					{"enemy_name",GameSettings.Instance.GetOpponent()},
					{"enemy_level",GameSettings.Instance.GetPlayerSelectedUnitData(0).Level},
					{"enemy_health",Enemy.LevelData.health*10},
					{"enemy_damage",Enemy.LevelData.damage*10},
					{"enemy_combo_damage",enemyDMG*10},
					{"enemy_combo_selected",(enemyCombo == 0 ? "A" : "B")},
					{"enemy_armor_start",Enemy.LevelData.armor},
					{"round_number",(myWins + enemyWins+1)},
					{"match_number",GameSettings.Instance.Tournament.currentOpponentIndex+1},
					{"rounds_to_win",GameSettings.Instance.GetOpponentSelectedUnitData().numOfRounds},
					{"map_name", GameSettings.Instance.levelName },
					{"island_number", GameSettings.Instance.selectedArea },
					{"tournament_number", GameSettings.Instance.selectedTournament+1 },
					{"tournament_count", GameSettings.Instance.Area.tournaments.Length },
					{"match_count", GameSettings.Instance.Tournament.opponents.Count },
					{"saved_match", savedMatch },
					{"game_mode", gameMode },
				};

				Analytics.Instance.RoundStart(data);
			} else
			{
				Dictionary<string, object> data = new Dictionary<string, object> {
					{"boss_number",GameSettings.Instance.selectedArea},
					{"boss_name", GameSettings.Instance.GetBoss(GameSettings.Instance.selectedArea) },
					{"boss_health",(int)Enemy.Health },
					{"boss_kills", GameSettings.Instance.GetCumulativeBossPlays() }
				};
				Analytics.Instance.BossStart(data);
			}
		}
	}

	/// <summary>
	/// Waits 1.5 s, then counts t down over about 0.7 s of frame time, and then hides the labels,
	/// about 2.2 s in all.
	/// </summary>
	IEnumerator FadeMPInfo()
	{
		yield return new WaitForSeconds(1.5f, true);
		float t = 1;
		while (t >= 0)
		{
			t -= Time.deltaTime / 0.7f;
			yield return null;
		}

		mpInfo.SetActive(false);
	}

	/// <summary>
	/// Clears the previous round and builds the next one: combo and registered projectiles, HUD
	/// effects and drops are destroyed or reset, and round analytics start fresh. SpawnPlayers runs
	/// last, so every earlier step acts on the old round's objects.
	/// </summary>
	public void Restart()
	{
		GameStateManager.GameStarted = true;

		if (BasicCombos.instantiatedProjectiles != null)
		{
			BasicCombos.instantiatedProjectiles.ForEach(x =>
			{
				if (x != null)
				{
					Destroy(x.gameObject);
				}
			});
		}

		HealthBarController.Instance.ResetEffects();

		DropManager.Instance.DestroyDrops();
		DropManager.Instance.CheckCanGenerateExp();

		for (int i = 0; i < spawnedProjectiles.Count; i++)
		{
			if (spawnedProjectiles[i] != null)
			{
				Destroy(spawnedProjectiles[i].gameObject);
			}
		}


		GameSettings.Instance.gameAnalyticsData.round_data = new GameAnalyticsData.RoundData();

		SpawnPlayers();
	}

	/// <summary>
	/// Outside challenge games the win counts reset. Inside a challenge they carry over. The HUD's
	/// Start is called directly to reinitialise it before the next round.
	/// </summary>
	void ResetForNextChallenger()
	{
		if (!GameSettings.Instance.isChallengeGame)
		{
			myWins = enemyWins = 0;
		}
		HealthBarController.Instance.Start();
		StartRound();
	}

	/// <summary>
	/// Moves a challenge to its next opponent. The round score is the HP difference times 100,
	/// truncated toward zero: 0.8 against 0.3 gives 50, and 0.2 against 0.9 gives -70. The match
	/// ends once no opponent is left.
	/// </summary>
	void NextChallenger()
	{
		GameSettings.Instance.challengeGameData.opponentIndex++;

		float myHP = Player.GetPercentualHP();
		float opHP = Enemy.GetPercentualHP();
		int roundScore = (int)((myHP - opHP) * 100);
		GameSettings.Instance.challengeGameData.UpdateScore(roundScore);


		if (GameSettings.Instance.challengeGameData.IsNextOpponentAvailable())
		{
			ResetForNextChallenger();
		} else
		{
			StartCoroutine(IE_EndGame());
		}
	}

	/// <summary>
	/// Ends the match once. It freezes play, works out results, stores them in GameSettings, sends
	/// server requests and analytics for the mode, plays a final outro, and then opens the menu or
	/// an after-screen. An instant end records a quit and goes straight to the menu.
	/// </summary>
	public IEnumerator IE_EndGame(bool instant = false)
	{
		if (!gameEnded)
		{
			gameEnded = true;
			TryCollectDrops();

			isActive = false;
			redTapController.SetButtonsActiveState(false);
			redTapController.Reset();
			if (blueTapController)
			{
				blueTapController.SetButtonsActiveState(false);
				blueTapController.Reset();
			}
			GameStateManager.GameStarted = false;
			ObstacleManager.Instance.StopSpawning();

			// The enemy takes ties and every instant end; roundWinner is only used for the local
			// multiplayer outro.
			Team roundWinner = Team.Enemy;

			if (myWins > enemyWins && !instant)
			{
				roundWinner = Team.Player;
			}

			// myEndWins keeps the raw count. myWins becomes 0 unless the player reached
			// starsCount: with starsCount 3 and 2 wins, myWins is 0 and myEndWins is 2.
			BattleResults br = default(BattleResults);
			br.myWins = br.myEndWins = myWins;
			br.opponentWins = enemyWins;
			br.quit = instant ? 1 : 0;
			if (br.myWins < starsCount)
			{
				br.myWins = 0;
			}

			GameSettings.Instance.lastPKResults = br;

			bool skipAfterscreen = false;

			// Online and simulated PVP: a friend battle sends its result; other matches add the
			// flawless bonus on an undamaged win and send the drop data.
			if (GameSettings.Instance.isOnlineMultiplayerGame || GameSettings.Instance.isOnlineMultiplayerGameSimulate)
			{
				if (GameSettings.Instance.isFriendBattle)
				{
					StartCoroutine(DatabaseHandler.Instance.IE_RequestFriendBattleSendResult());
				} else
				{
					if (myWins > enemyWins && !CameraControl.Instance.Player.IsDamaged)
					{
						GameSettings.Instance.dropCollectedData.expBonus += GameSettings.flawlessExpBonus;
					}

					StartCoroutine(DatabaseHandler.Instance.IE_RequestAddDropData());
				}
			}

			// Offline single-player modes: tournament results are kept for the results screen, and
			// a boss win adds to the bossPlays count that SpawnPlayers uses to level the boss.
			if (!GameSettings.Instance.isLocalMultiplayerGame && !GameSettings.Instance.isOnlineMultiplayerGame && !GameSettings.Instance.isOnlineMultiplayerGameSimulate)
			{
				if (GameSettings.Instance.selectedTournament > -1)
				{
					GameSettings.Instance.lastBattleResults = br;
					if (NewTutorialManager.Instance.MainTutorialState != NewTutorialState.FirstGame)
					{
						GameSettings.Instance.showLastBattleResults = true;
					}
				} else if (!GameSettings.Instance.isChallengeGame)
				{
					GameSettings.Instance.showBossLeaderboard = true;
					if (myWins > enemyWins)
					{
						GameSettings.Instance.areas[GameSettings.Instance.selectedArea].bossPlays++;
					}
				}

				// Finishing the first tutorial game marks it done and skips the after-screen.
				if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstGame)
				{
					NewTutorialManager.Instance.MainGuideStateFinish(NewTutorialState.FirstGame);
					skipAfterscreen = true;
					IDSEventLogManager.instance.Tutorial("Novicecheckpoint_victory", string.Empty, string.Empty);
				}

				if (myWins > enemyWins && !CameraControl.Instance.Player.IsDamaged && !GameSettings.Instance.isChallengeGame && NewTutorialManager.Instance.MainTutorialState != NewTutorialState.FirstGame)
				{
					GameSettings.Instance.dropCollectedData.expBonus += GameSettings.flawlessExpBonus;
				}

				int usedConsumables = ObstacleManager.Instance.GetUsedConsumables();

				// Uses the zeroed br.myWins, so a player who won rounds but missed starsCount is
				// reported as a loss.
				string roundResult = "loss";

				if (instant)
				{
					roundResult = "quit";
				} else
				{
					if (br.myWins > br.opponentWins)
					{
						roundResult = "win";
					}
				}

				if (GameSettings.Instance.selectedTournament > -1)
				{
					Dictionary<string, object> data = new Dictionary<string, object> {
					{"combos_used",GameSettings.Instance.gameAnalyticsData.round_data.combos_used},
					{"combos_against",GameSettings.Instance.gameAnalyticsData.round_data.combos_used_against},
					{"rounds_won",br.myWins},
					{"rounds_lost",br.opponentWins},
					{"round_result",roundResult},
					{"round_duration",GameSettings.Instance.gameAnalyticsData.round_data.round_duration},
					{"char_end_health",(int)(Player.Health*10)},
					{"enemy_end_health",(int)(Enemy.Health*10)},
					{"average_fps",GameSettings.Instance.gameAnalyticsData.round_data.average_fps},

					{"char_armor_end", "" },
					{"char_armor_regenerated","" },
					{"enemy_armor_end", "" },
					{"enemy_armor_regenerated","" },
					{"money_dropped",GameSettings.Instance.gameAnalyticsData.round_data.money_dropped},
					{"money_collected",GameSettings.Instance.dropCollectedData.coinsCollected},
					{"xp_dropped",GameSettings.Instance.gameAnalyticsData.round_data.xp_dropped},
					{"xp_collected",GameSettings.Instance.dropCollectedData.expCollected},
					{"gems_dropped",GameSettings.Instance.gameAnalyticsData.round_data.gems_dropped},
					{"gems_collected",GameSettings.Instance.dropCollectedData.diamonsCollected},
					{"random_drops_spawned",GameSettings.Instance.gameAnalyticsData.round_data.random_drops_spawned},
					{"random_drops_char_damage",GameSettings.Instance.gameAnalyticsData.round_data.random_drops_char_damage*10},
					{"random_drops_enemy_damage",GameSettings.Instance.gameAnalyticsData.round_data.random_drops_enemy_damage*10},
					{"traps_affected_user",GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_user},
					{"traps_affected_enemy",GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_enemy}
				};
					Debug.Log("roundend-879");
					Analytics.Instance.RoundEnd(data);
				}

				GameSettings.Instance.gameAnalyticsData.playerHealth = Player.Health * 10;
				GameSettings.Instance.gameAnalyticsData.enemyHealth = Enemy.Health * 10;

				if (!GameSettings.Instance.isChallengeGame)
				{
					// A selected unit with zero cards is cleared back to -1.
					if(GameSettings.Instance.GetUnitData(GameSettings.Instance.selectedUnitUniqueID).cards == 0)
					{
						GameSettings.Instance.selectedUnitUniqueID = -1;
					}

					// With consumables used, three requests are sent together; without, only the
					// battle results and drop data go.
					if (usedConsumables > 0)
					{
						DatabaseHandler.Instance.SendConcurrentRequests(
							() => DatabaseHandler.Instance.IE_RequestConsumeConsumables(GameSettings.Instance.selectedArea, GameSettings.Instance.selectedTournament, GameSettings.Instance.Tournament.currentOpponentIndex, usedConsumables),
							() => DatabaseHandler.Instance.IE_SendBattleResults(GameSettings.Instance.selectedArea, GameSettings.Instance.selectedTournament, br, usedConsumables),
							() => DatabaseHandler.Instance.IE_RequestAddDropData()
						);
					} 
					else
					{
						DatabaseHandler.Instance.SendConcurrentRequests(
							() => DatabaseHandler.Instance.IE_SendBattleResults(GameSettings.Instance.selectedArea, GameSettings.Instance.selectedTournament, br, 0),
							() => DatabaseHandler.Instance.IE_RequestAddDropData()
						);
					}
				} else
				{
					// A challenge sends its round score and logs it under a category that depends
					// on the challenge type.
					ChallengeType chType = GameSettings.Instance.challengeGameData.challengeType;
					int chRoundResult = GameSettings.Instance.challengeGameData.ChallengeRoundResult;
					int roundNum = GameSettings.Instance.challengeGameData.roundIndex;

					// send challenge result for the single round
					int myCharID = GameSettings.Instance.GetPlayerSelectedUnitData(0).uniqueID;
					int myCharLevel = GameSettings.Instance.GetPlayerSelectedUnitData(0).Level;
					DatabaseHandler.Instance.SendConcurrentRequests(
						() => DatabaseHandler.Instance.IE_SendChallengeScore(myCharID, myCharLevel, chType, chRoundResult)
					);

					string eventCategory = (chType == ChallengeType.Main) ? "main_score" : "fb_Score";
					Analytics.Instance.logChallengeEvent (eventCategory, "round" + (roundNum + 1), chRoundResult);
				}
			} else
			{
				// Covers local and online multiplayer. rounds_played adds br.myWins, which is 0
				// when the player fell short of starsCount.
				Analytics.Instance.logBattleEndEvent ("LocalGame", string.Empty);
				string s = string.Empty;
				if (br.quit > 0)
				{
					s = "quit";
				} else
				{
					s = "finish";
				}
				Dictionary<string, object> data = new Dictionary<string, object>
				{
					{ "result", s },
					{ "rounds_to_win", GameSettings.Instance.multiplayerRounds },
					{ "rounds_played", (br.myWins + br.opponentWins) }
				};
				Analytics.Instance.LocalMultiplayerEnd(data);
			}

			// An instant end skips every outro. Local multiplayer shows the winner's victory, and
			// other non-challenge games pick flawless, victory or defeat; challenge games go on
			// with no outro.
			if (instant)
			{
				GoToMenu();
				yield break;
			}
			else if (GameSettings.Instance.isLocalMultiplayerGame)
			{
				yield return endOutro.PlayMPVictory((int) roundWinner+1);
			}
			else if (!GameSettings.Instance.isChallengeGame)
			{
				if (myWins > enemyWins)
				{
					if (!CameraControl.Instance.Player.IsDamaged)
					{
						yield return endOutro.PlayFlawless();
					}
					else
					{
						yield return endOutro.PlayVictory();
					}
				}
				else
				{
					yield return endOutro.PlayDefeat();
				}
			}
			yield return new WaitForSeconds(0.5f);

			// Local multiplayer and the first tutorial game go to the menu. Everything else picks
			// an after-screen by mode, and boss and normal levels share the same screen.
			if (skipAfterscreen || GameSettings.Instance.isLocalMultiplayerGame)
			{
				GoToMenu();
				yield break;
			}
			else
			{
			if(GameScreenController.Instance.AfterScreen != null)
			 {
				// The fail-bonus flag is set when the player won no rounds, and only while an
				// after-screen exists.
				if(myWins > 0)
				 {
					 GameSettings.Instance.checkFailBonus = false;
				}
				 else
				{
					 GameSettings.Instance.checkFailBonus = true;
				}
			}
			
			GameSettings.Instance.winCoins = GameSettings.Instance.dropCollectedData.coinsCollected;
 			if (GameSettings.Instance.isOnlineMultiplayerGame && GameSettings.Instance.isFriendBattle) {	// friend battle
				GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.FriendBattle);
 			} else if (GameSettings.Instance.isOnlineMultiplayerGame || GameSettings.Instance.isOnlineMultiplayerGameSimulate) { // PVP
 				Debug.LogError ("PVP");
 				if (MenuLoadingController.Instance != null) {
 					MenuLoadingController.Instance.Unload();
 				}
 				GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.AfterscreenIknow);
 			} else if (GameSettings.Instance.selectedTournament < 0 && !GameSettings.Instance.isChallengeGame) { // boss fight
 				Debug.LogError ("boss关卡");
 				GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVP);
 			} else if (!GameSettings.Instance.isChallengeGame) { // normal level
 				Debug.LogError ("正常关卡");
 				GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVP);
 			} else {
 				Debug.LogError("其它关卡");
 				GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.Afterscreen);
 			}
}
		}
	}

	/// <summary>
	/// Non-null once a menu transition has started; OnApplicationPause uses it to resume the
	/// transition.
	/// </summary>
	Coroutine goToMenuCoroutine;

	public void GoToMenu()
	{
		if (MenuLoadingController.Instance != null)
		{
			MenuLoadingController.Instance.Unload();
		}
		goToMenuCoroutine = StartCoroutine(IE_GoToMenu());
	}

	/// <summary>
	/// Fades the end overlay in over about a third of a second. It keeps waiting while battle
	/// results or area data are still pending, then clears the selections, disconnects online games
	/// and loads "Menu". When resumed, the overlay starts fully opaque and only the pending-request
	/// wait remains.
	/// </summary>
	IEnumerator IE_GoToMenu(bool resumed = false)
	{
		endFaderGO.SetActive(true);
		if (!resumed)
		{
			endFaderGroup.alpha = 0;
		} else
		{
			endFaderGroup.alpha = 1;
		}


		// Resumed runs start at t = 1. The first pass pushes t above 1, so only the database flags
		// keep the loop going.
		float t = resumed ? 1 : 0;

		while (DatabaseHandler.Instance.waitingForSendBattleResults || 
			DatabaseHandler.Instance.waitingForAreasData || 
			t <= 1)
		{
			t += Time.deltaTime * 3;
			if (t <= 1)
			{
				if(!resumed)
				{
					endFaderGroup.alpha = t;
				}
			}
			yield return null;
		}

		endFaderGroup.alpha = 1;
		yield return null;
		GameSettings.Instance.selectedUnitUniqueID = -1;
		GameSettings.Instance.selectedUnit2UniqueID = -1;
		yield return null;

		if (GameSettings.Instance.isOnlineMultiplayerGame)
		{
			PhotonController.Instance.Disconnect();
		}

		GameSettings.Instance.resetTryPKUniqueID();
		GameSettings.Instance.resetTryCharacterSkin();

		SceneManager.LoadScene("Menu");
	}

	/// <summary>
	/// On return from the background, a menu transition that had started is restarted in resumed
	/// mode.
	/// </summary>
	void OnApplicationPause(bool state)
	{
		if (state)
		{
		} else
		{
			if (goToMenuCoroutine != null)
			{
				goToMenuCoroutine = StartCoroutine(IE_GoToMenu(true));
			}
		}
	}

	/// <summary>
	/// Toggles the aiming guide for the rest of the round. IE_StartRound sets it again from the
	/// saved option each round.
	/// </summary>
	public void SetHelper()
	{
		GameSettings.showGuide = !GameSettings.showGuide;
	}

	/// <summary>
	/// Deals 1000 damage to the current enemy.
	/// </summary>
	public void ButtonWin()
	{
		CameraControl.Instance.Enemy.AddDamage(1000);
	}

	/// <summary>
	/// Pausing has no effect in online games. The pause value is only written when it differs from
	/// the current one.
	/// </summary>
	public void PauseGame(bool state)
	{
		if (GameSettings.Instance.isOnlineMultiplayerGame)
		{
			return;
		}
		if (state != GameStateManager.GamePaused.Value)
		{
			GameStateManager.GamePaused.Value = state;
		}
	}

	/// <summary>
	/// Drops destroyed entries before adding the new one. Stepping i back after each RemoveAt keeps
	/// runs of nulls from being skipped: in [a, null, null, b] both nulls go, leaving [a, b] before
	/// the add.
	/// </summary>
	public void AddSpawnedProjectile(Projectile p)
	{
		for (int i = 0; i < spawnedProjectiles.Count; i++)
		{
			if (spawnedProjectiles[i] == null)
			{
				spawnedProjectiles.RemoveAt(i);
				i--;
			}
		}
		spawnedProjectiles.Add(p);
	}

	/// <summary>
	/// Area damage around a point. Every BaseUnit in range takes damage and feeds the trap
	/// analytics, barrels in range explode after a 0.15 s delay, and mines in range explode at
	/// once. Each call searches the whole scene for units, barrels and mines.
	/// </summary>
	public void ExplodeInArea(Vector3 impactOrigin, float damage, float damageArea, bool ignoreHeight,
		bool hitOnlyPlayer = false, bool hitOnlyEnemy = false)
	{
		BaseUnit[] units = FindObjectsOfType<BaseUnit>();
		for (int i = 0; i < units.Length; i++)
		{
			Vector3 unitPos = units[i].MyTransform.position;

			// Flattening to the impact height makes the range horizontal. With the origin at
			// (0,0,0), a unit at (3,4,0) and a range of 4, the unit is hit at distance 3 when
			// height is ignored and missed at distance 5 when it is not.
			if (ignoreHeight)
			{
				unitPos.y = impactOrigin.y;
			}

			if (Vector3.Distance(impactOrigin, unitPos) <= damageArea)
			{
				// The hitOnlyPlayer flag keeps only Player units and hitOnlyEnemy keeps only Enemy
				// units; setting both hits no unit.
				if (!hitOnlyPlayer || (hitOnlyPlayer && units[i].team == Team.Player))
				{
					if (!hitOnlyEnemy || (hitOnlyEnemy && units[i].team == Team.Enemy))
					{
						units[i].AddDamage(damage);
						// Analytics count any unit not on the Player team as the enemy.
						if (units[i].team == Team.Player)
						{
							GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_user++;
							GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_user++;
							GameSettings.Instance.gameAnalyticsData.round_data.random_drops_char_damage += damage;
							GameSettings.Instance.gameAnalyticsData.match_data.random_drops_char_damage += damage;
						} else
						{
							GameSettings.Instance.gameAnalyticsData.round_data.traps_affected_enemy++;
							GameSettings.Instance.gameAnalyticsData.match_data.traps_affected_enemy++;
							GameSettings.Instance.gameAnalyticsData.round_data.random_drops_enemy_damage += damage;
							GameSettings.Instance.gameAnalyticsData.match_data.random_drops_enemy_damage += damage;
						}
					}
				}
			}
		}

		ExplodingBarrel[] barrels = FindObjectsOfType<ExplodingBarrel>();

		for (int i = 0; i < barrels.Length; i++)
		{
			Vector3 barrelPos = barrels[i].MyTransform.position;
			if (ignoreHeight)
			{
				barrelPos.y = impactOrigin.y;
			}
			if (barrels[i] != this && Vector3.Distance(impactOrigin, barrelPos) <= damageArea)
			{
				barrels[i].ExplodeDelayed(0.15f);
			}
		}

		MineTrap[] mineTraps = FindObjectsOfType<MineTrap>();

		for (int i = 0; i < mineTraps.Length; i++)
		{
			Vector3 mineTrapPosition = mineTraps[i].MyTransform.position;
			if (ignoreHeight)
			{
				mineTrapPosition.y = impactOrigin.y;
			}
			if (mineTraps[i] != this && Vector3.Distance(impactOrigin, mineTrapPosition) <= damageArea)
			{
				mineTraps[i].Explode();
			}
		}
	}
}
