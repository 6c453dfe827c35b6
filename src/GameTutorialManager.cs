/*
 * Runs the first-game tutorial in four steps (walk, jump, attack, fight) and shows one-time hints
 * for the cage, tesla and freeze mini-games. Start begins the sequence only when the main tutorial
 * state is FirstGame and the game is not local-only. SetTutorialGameState sets up each step after
 * a short delay: prompts, allowed buttons and listeners. Once waitTimer passes waitTarget, Update
 * polls per-step checks that hide the prompt when the player acts and, after a minimum time, start
 * the next step. The steps share waitingForInput, textScaleAnimPlayed and waitTimer.
 * ActivateMiniGameTutorial pauses play and limits buttons, then restores them and records in save
 * data that the hint was shown.
 */
using UnityEngine;
using System.Collections;

public class GameTutorialManager : MonoBehaviour {
	
	/// <summary>
	/// The order the steps run in; none means no step is active, so every Update check does
	/// nothing.
	/// </summary>
	private enum GameTutorialState { walkStep, jumpStep, attackStep, fightStep, none}

	[Header("GAME TUTORIAL")]
	public GameObject tutorialGUI;
	public GameObject playerInfoPanelGUI;
	public GameObject pauseGUI;
	public GameObject walkStepTextGO;
	public GameObject jumpStepTextGO;
	public GameObject attackStepTextGO;
	public GameObject successStepTextGO;
	public GameObject fightStepTextGO;
	public GameObject comboStepTextGO;
	public GameObject walkStepGO;
	public GameObject jumpStepGO;
	public GameObject attackStepGO;
	public GameObject comboStepGO;
	public GameObject cageStepGO;
	public GameObject teslaStepGO;
	public GameObject freezeStepGO;

	public Animation walkAnimation;
	public Animation jumpAnimation;
	public Animation attackAnimation;
	public Animation comboAnimation;

	public TweenScale walkScale;
	public TweenScale jumpScale;
	public TweenScale attackScale;
	public TweenScale successScale;
	public TweenScale fightScale;
	public TweenScale comboScale;

	public TweenScale teslaScale;
	public TweenScale freezeScale;
	public TweenScale cageScale;

	/// <summary>
	/// Set when a step's completion fires, so the next step is started only once; jump, attack and
	/// fight setup clear it again.
	/// </summary>
	private bool textScaleAnimPlayed = false;
	/// <summary>
	/// Seconds since the current step was set up, used to require a minimum time on a step and to
	/// gate Update against waitTarget.
	/// </summary>
	private float waitTimer = 0f;	
	/// <summary>
	/// Total horizontal stick travel during the walk step.
	/// </summary>
	private float moveDistance = 0f;	

	private SaveData sd;

	[Header("Current Guide State")]
	public TutorialState CurrentTutorialState;

	private GameTutorialState currentGameState = GameTutorialState.none;
	/// <summary>
	/// True while a step's prompt is waiting for the player's action.
	/// </summary>
	private bool waitingForInput = true;
	/// <summary>
	/// Update evaluates no step until waitTimer exceeds this, so each reset gives at least one
	/// second before checks run.
	/// </summary>
	private float waitTarget = 1f;


    /// <summary>
    /// Whether the combo button was visible when a mini-game hint opened, restored when the hint
    /// closes.
    /// </summary>
    private bool comboButtonState;

    private void Awake() {
	
	}
	
	// Use this for initialization
	void Start () {
		// Cached before the early returns, so the mini-game handlers can still write their flags
		// in any game.
		this.sd = GameSettings.Instance.saveData;
		if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstGame) {
			if (GameSettings.Instance.isLocalGameOnly) {
				return;
			}

            // Spawns the player, unblocks touches and hides the HUD panels before the first step
            // starts.
            GameController.Instance.TutorialSpawnPlayer();
            CameraControl.Instance.Player.SetBlockTouches(false, -1f);
            
			this.playerInfoPanelGUI.SetActive(false);
			this.pauseGUI.SetActive(false);
			
			GameController.Instance.TutorialCamera();
			StartCoroutine(SetTutorialGameState(GameTutorialState.walkStep));
		}
	}

	private void UpdateGameStateWalkStep() {
		if (currentGameState == GameTutorialState.walkStep) {
            if (GameController.Instance == null || GameController.Instance.redTapController == null) {
                return;
            }
            // Adds the absolute stick value times frame time; holding moveX at 1 for 1.1 seconds
            // gives 1.1, which passes 1 and hides the hand prompt.
            moveDistance += Mathf.Abs(GameController.Instance.redTapController.moveX * Time.deltaTime);
            if (waitingForInput && moveDistance > 1f) {
                waitingForInput = false;
                walkStepGO.SetActive(false);
            }

            if (!textScaleAnimPlayed) {
                // Completes after more than 2.2 units of travel, or more than 1 unit once 3
                // seconds have passed; 1.5 units at 3.2 seconds completes.
                if (moveDistance > 2.2f || (moveDistance > 1f && waitTimer > 3f)) {
                    textScaleAnimPlayed = true;
                    walkScale.PlayReverse();
                    StartCoroutine(SetTutorialGameState(GameTutorialState.jumpStep));
                    IDSEventLogManager.instance.Tutorial("STATSMove_back_and_forth", string.Empty, string.Empty);
                }
            }
		}
    }

    private void UpdateGameStateJumpStep() {
        // Needs JumpStepClicked to have cleared waitingForInput and at least 3 seconds since
        // setup. During the 1.5 second setup delay the walk step's flags still block this.
        if (currentGameState == GameTutorialState.jumpStep && !textScaleAnimPlayed && !waitingForInput && waitTimer > 3f) {
           textScaleAnimPlayed = true;
			jumpScale.PlayReverse();
			StartCoroutine(SetTutorialGameState(GameTutorialState.attackStep));
			IDSEventLogManager.instance.Tutorial("ClickJump", string.Empty, string.Empty);
        }
    }

    private void UpdateGameStateAttackStep() {
        if (currentGameState == GameTutorialState.attackStep) {
            if (CameraControl.Instance == null) {
                return;
            }
            // Any damage to the enemy counts as a successful attack and hides the prompt.
            if (waitingForInput && CameraControl.Instance.Enemy.IsDamaged) {
                waitingForInput = false;
                attackStepGO.SetActive(false);
            }
            
            if (!textScaleAnimPlayed && !waitingForInput && waitTimer > 3f) {
                textScaleAnimPlayed = true;
                attackScale.PlayReverse();
                StartCoroutine(SetTutorialGameState(GameTutorialState.fightStep));
                IDSEventLogManager.instance.Tutorial("Attacktarget", string.Empty, string.Empty);
            }
		}
    }

    private void UpdateGameStateFightStep() {
        if (currentGameState == GameTutorialState.fightStep) {
            if (CameraControl.Instance == null || GameController.Instance == null) {
                return;
            }
			 
            // Shows the combo prompt once, while the enemy is alive with under 25 health and the
            // player has not used a combo. Jump and attack are disabled so only the combo button
            // remains.
            if (waitingForInput && !CameraControl.Instance.Enemy.IsDead && CameraControl.Instance.Enemy.Health < 25f && !CameraControl.Instance.Player.UsedCombo) {
                waitingForInput = false;
                GameController.Instance.redTapController.SetJumpButtonState(false);
				GameController.Instance.redTapController.SetAttackButtonState(false);
				comboStepTextGO.SetActive(true);
				comboStepGO.SetActive(true);
				comboStepGO.transform.position = GameController.Instance.redTapController.comboButton.buttonTransform.position;
				comboAnimation.Play();
            }

            // Runs only if the combo prompt is still visible when the enemy dies, meaning the
            // combo button listener has not already hidden it.
            if (!waitingForInput && !textScaleAnimPlayed && CameraControl.Instance.Enemy.IsDead && comboStepGO.activeInHierarchy) {
                textScaleAnimPlayed = true;
                ComboClicked();
                IDSEventLogManager.instance.Tutorial("CastingSkills", string.Empty, string.Empty);
            }
		}
    }
	
	// Update is called once per frame
	void Update () {
		if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstGame) {
			// Counts on every FirstGame frame, including before a step is set up.
			waitTimer += Time.deltaTime;

            if (waitTimer > waitTarget) {
                UpdateGameStateWalkStep();

                UpdateGameStateJumpStep();

                UpdateGameStateAttackStep();

                UpdateGameStateFightStep();
            }
		}
	}

	/// <summary>
	/// Sets currentGameState at once, then waits before setting up, so the new step's checks run
	/// during the delay against the previous step's flags.
	/// </summary>
	private IEnumerator SetTutorialGameState(GameTutorialState state) {
		currentGameState = state;

		if (state == GameTutorialState.walkStep) {
            yield return new WaitForSeconds(2f, true);
			
			waitingForInput = true;
			waitTimer = 0f;
			walkStepGO.SetActive(true);
			walkStepTextGO.SetActive(true);
			walkAnimation.Play();

			// Turns on the controls but leaves only the joystick usable, and moves the hand prompt
			// to the joystick base.
			GameController.Instance.redTapController.SetButtonsActiveState(true);
			GameController.Instance.redTapController.SetAttackButtonState(false);
			GameController.Instance.redTapController.SetJumpButtonState(false);
			GameController.Instance.redTapController.SetComboButtonState(false);
			walkStepGO.transform.position = GameController.Instance.redTapController.GetJoystickBase().position;
			
			Analytics.Instance.logTutorialStart();
			// Each step logs its own index, 1 through 4.
			Analytics.Instance.logTutorialEvent(state.ToString(), 1);
		} else if (state == GameTutorialState.jumpStep) {
            yield return new WaitForSeconds(1.5f, true);

            textScaleAnimPlayed = false;

			waitingForInput = true;
			waitTimer = 0f;
			jumpStepGO.SetActive(true);
			jumpStepTextGO.SetActive(true);
			jumpAnimation.Play();

			GameController.Instance.redTapController.SetJumpButtonState(true);
			jumpStepGO.transform.position = GameController.Instance.redTapController.jumpButton.position;
			// JumpStepClicked removes this listener, so only the first press counts.
			GameController.Instance.redTapController.jump.onClick.AddListener(JumpStepClicked);
			

			Analytics.Instance.logTutorialEvent(state.ToString(), 2);
		} else if (state == GameTutorialState.attackStep) {
            yield return new WaitForSeconds(1.5f, true);

            textScaleAnimPlayed = false;

			waitingForInput = true;
			waitTimer = 0f;
			attackStepGO.SetActive(true);
			attackStepTextGO.SetActive(true);
			attackAnimation.Play();

			GameController.Instance.redTapController.SetAttackButtonState(true);
			attackStepGO.transform.position = GameController.Instance.redTapController.attackButton.buttonTransform.position;

			// Puts the player back, spawns a target enemy and resets the camera. It stops drops
			// and turns on the guide flags used during the attack step.
			GameController.Instance.TutorialResetPlayerPosition();
            GameController.Instance.TutorialSpawnEnemy();
            CameraControl.Instance.ResetCamera(0f);
			
			DropManager.Instance.canGenerate = false;
			GameSettings.showGuide = true;
			GameController.Instance.Player.myWeapon.TutorialGuide = true;

			Analytics.Instance.logTutorialEvent(state.ToString(), 3);
		} else if (state == GameTutorialState.fightStep) {
            yield return new WaitForSeconds(0.1f, true);
			// Shows the success text, shrinks it, then shows the fight text and removes every unit
			// before preparing the fight.
			successStepTextGO.SetActive(true);

            yield return new WaitForSeconds(1.5f, true);
			successScale.PlayReverse();

            yield return new WaitForSeconds(0.5f, true);
			fightStepTextGO.SetActive(true);
            for (int i = 0; i < GameController.Instance.units.Length; i++) {
                Destroy(GameController.Instance.units[i].gameObject);
            }
			GameController.Instance.TutorialPrepareFight();

			this.playerInfoPanelGUI.SetActive(true);
			// Shows the player info panel again and enables the combo button for the fight.
			GameController.Instance.redTapController.SetComboButtonState(true);

            yield return new WaitForSeconds(1.5f, true);
			fightScale.PlayReverse();

			// Pressing the combo button hides the combo prompt through ComboClicked.
			GameController.Instance.redTapController.comboButton.button.onClick.AddListener(ComboClicked);
			
			// Arms the combo-prompt check in UpdateGameStateFightStep.
			waitingForInput = true;
			textScaleAnimPlayed = false;

			Analytics.Instance.logTutorialEvent(state.ToString(), 4);
		}
	}

	private void JumpStepClicked() {
		// Removes itself first, so later jumps do not run this again.
		GameController.Instance.redTapController.jump.onClick.RemoveListener(JumpStepClicked);
		
		waitingForInput = false;
		jumpStepGO.SetActive(false);
	}

	/// <summary>
	/// Hides the combo prompt and gives back jump and attack, which the prompt had disabled. It
	/// runs from the combo button or the fight-step check.
	/// </summary>
	public void ComboClicked() {
		comboStepGO.SetActive(false);
		comboScale.PlayReverse();

		GameController.Instance.redTapController.SetJumpButtonState(true);
		GameController.Instance.redTapController.SetAttackButtonState(true);
	}

	/// <summary>
	/// Sets each image's material to null; a null array throws on Length.
	/// </summary>
	private void ClearMaterial(UnityEngine.UI.Image[] images) {
		for (int i = 0; i < images.Length; i++) {
			images[i].material = null;
		}
	}

	private void OnDestroy() {
		
	}

	#region MiniGameControls

	/// <summary>
	/// Turns off the pause menu and stores whether the combo button is visible, since each hint
	/// hides it and later restores that state.
	/// </summary>
	public void ActivateMiniGameTutorial(MiniGame type) {
		GameController.Instance.pauseManager.SetInteractable(false);
		this.comboButtonState = GameController.Instance.redTapController.comboButton.buttonTransform.gameObject.activeInHierarchy;
		// The cage hint pauses the game, leaves only jump usable and waits for a jump press.
		if (type == MiniGame.cage) {
			cageStepGO.SetActive(true);
			cageScale.PlayForward();
			GameController.Instance.PauseGame(true);

            GameController.Instance.redTapController.SetAttackButtonState(false);
            GameController.Instance.redTapController.SetComboButtonState(false);

			GameController.Instance.redTapController.jump.onClick.AddListener(CageMiniGameClicked);
			MiniGamesManager.Instance.SetWaitingForInput(true, 0.5f);
		} else if (type == MiniGame.tesla) {
			teslaStepGO.SetActive(true);
			teslaScale.PlayForward();
            GameController.Instance.redTapController.SetJumpButtonState(false);
            GameController.Instance.redTapController.SetComboButtonState(false);
			StartCoroutine(IE_TeslaMiniGame());
			MiniGamesManager.Instance.SetWaitingForInput(true, 0.5f);
			MiniGamesManager.Instance.SetForceUpdate(true);
		} else if (type == MiniGame.freeze) {
			freezeStepGO.SetActive(true);
			freezeScale.PlayForward();
			GameController.Instance.PauseGame(true);

            GameController.Instance.redTapController.SetJumpButtonState(false);
			GameController.Instance.redTapController.SetComboButtonState(false);
			GameController.Instance.redTapController.SetAttackButtonState(false);
			
			MiniGamesManager.Instance.SetWaitingForInput(true, 0.5f);
			MiniGamesManager.Instance.SetForceUpdate(true);
			StartCoroutine(IE_FreezeMiniGame());
		}
	}
	
	/// <summary>
	/// Removes its own listener, restores the buttons and resumes play. The hint shrinks after a
	/// 1.5 second delay, and the shown flag is saved.
	/// </summary>
	private void CageMiniGameClicked() {
		GameController.Instance.redTapController.jump.onClick.RemoveListener(CageMiniGameClicked);
		GameController.Instance.redTapController.SetAttackButtonState(true);
		GameController.Instance.redTapController.SetComboButtonState(comboButtonState);

        MiniGamesManager.Instance.HideFader();
		GameController.Instance.pauseManager.SetInteractable(true);
		cageScale.delay = 1.5f;
		cageScale.PlayReverse();
		GameController.Instance.PauseGame(false);
		sd.cageTutorialShowed = true;
		GameSettings.Instance.shouldUpdateSavedStates = true;
		GameSettings.Instance.SaveAll();
	}

	/// <summary>
	/// Waits one end of frame before pausing, then polls each frame until the mini-game is no
	/// longer active before restoring controls and saving.
	/// </summary>
	private IEnumerator IE_TeslaMiniGame() {
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		yield return wait;
		GameController.Instance.PauseGame(true);
		while (MiniGamesManager.Instance.IsActive) {
			yield return wait;
		}
		GameController.Instance.PauseGame(false);
        MiniGamesManager.Instance.SetForceUpdate(false);
		MiniGamesManager.Instance.HideFader();
		GameController.Instance.redTapController.SetJumpButtonState(true);
		GameController.Instance.redTapController.SetComboButtonState(comboButtonState);
		GameController.Instance.pauseManager.SetInteractable(true);
		teslaScale.delay = 1.5f;
		teslaScale.PlayReverse();
		sd.teslaTutorialShowed = true;
		GameSettings.Instance.shouldUpdateSavedStates = true;
		GameSettings.Instance.SaveAll();
	}

	/// <summary>
	/// Polls until the mini-game stops waiting for input. After resuming, the hint stays up for 1.5
	/// seconds before shrinking.
	/// </summary>
	private IEnumerator IE_FreezeMiniGame() {
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		while (MiniGamesManager.Instance.WaitingForInput) {
			yield return wait;
		}
        MiniGamesManager.Instance.HideFader();
		GameController.Instance.redTapController.SetJumpButtonState(true);
		GameController.Instance.redTapController.SetComboButtonState(comboButtonState);
		GameController.Instance.redTapController.SetAttackButtonState(true);
		GameController.Instance.pauseManager.SetInteractable(true);

		GameController.Instance.PauseGame(false);
		sd.freezeTutorialShowed = true;
		GameSettings.Instance.shouldUpdateSavedStates = true;
		GameSettings.Instance.SaveAll();
		yield return new WaitForSeconds(1.5f, true);
		freezeScale.PlayReverse();
	}

	#endregion


}
