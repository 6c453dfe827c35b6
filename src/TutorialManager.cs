/*
 * Runs a guided tutorial made of two step sequences plus standalone hints. In battle it teaches
 * moving, jumping, attacking and a combo finish. In the menus it covers a free chest, the first
 * tournaments, consumables, the next area and a reward chest. The coroutines SetTutorialGameState
 * and SetTutorialMenuState enter a step and show its marker, text and animation. The Update...
 * checkers test game and UI conditions, end the step and start the next one. They share
 * waitingForInput, textScaleAnimPlayed, waitTimer, waitingForPopupShow and isActive. Highlighting
 * shows a fader and raises chosen materials' render queue from 3000 to 4000, and one-off hints
 * mark themselves in save data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// RestoreParent moves this component's own transform between canvasScreens and canvasMenu.
/// Anything parented under it therefore draws on whichever canvas the current step needs.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Battle steps in the order the checkers chain them: walk, then jump, then attack, then fight.
    /// currentGameState starts at none, which matches no checker, so nothing happens until
    /// SetTutorialGameState enters a step.
    /// </summary>
    private enum GameTutorialState
    {
        walkStep = 0,
        jumpStep = 1,
        attackStep = 2,
        fightStep = 3,
        none = 4
    }

    /// <summary>
    /// Menu steps entered through SetTutorialMenuState. In code the chain is chest to tourney1
    /// (from the chest checker) and tourney2 to tourneyWin (from the tourney2 checker). It
    /// continues to consumables (from AreaWonClicked), nextArea (from ConsumablesClosed) and
    /// rewardAreaChest (from NextAreaClicked). currentMenuState starts at none, which no checker
    /// matches.
    /// </summary>
    private enum MenuTutorialState
    {
        nicknameStep = 0,
        chestStep = 1,
        tourney1Step = 2,
        tourney2Step = 3,
        tourneyWinStep = 4,
        consumablesStep = 5,
        nextAreaStep = 6,
        rewardAreaChest = 7,
        none = 8

    }

    #region GAME TUTORIAL
    /// <summary>
    /// Battle tutorial references. The *StepGO objects are markers moved onto the control the
    /// player must use, and the *StepTextGO objects are the instruction texts. The TweenScale
    /// fields are played in reverse to shrink a text or panel away when its step ends; the cage,
    /// tesla and freeze ones are also played forward to show their hint.
    /// </summary>
    [Header("GAME TUTORIAL")]
    public GameObject tutorialGUI;

    public GameObject playerInfoPanelGUI;
    public GameObject pauseGUI;

    //STEPS TEXT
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

    //ANIMATIONS
    public Animation walkAnimation;
    public Animation jumpAnimation;
    public Animation attackAnimation;
    public Animation comboAnimation;

    //TWEENSCALE
    public TweenScale walkScale;
    public TweenScale jumpScale;
    public TweenScale attackScale;
    public TweenScale successScale;
    public TweenScale fightScale;
    public TweenScale comboScale;
    public TweenScale teslaScale;
    public TweenScale freezeScale;
    public TweenScale cageScale;
    #endregion

    #region MENU TUTORIAL

    /// <summary>
    /// Menu tutorial references. myRect is this object's RectTransform, which RestoreParent zeroes
    /// after each reparent. mapScroll is turned off while a map step must keep the view still. The
    /// fader, faderImage and faderAlpha dim the screen, and faderImage.raycastTarget decides
    /// whether the dimmed layer also swallows taps.
    /// </summary>
    [Header("MENU TUTORIAL")]
    public RectTransform myRect;
    public Transform canvasScreens;
    public Transform canvasMenu;
    public ScrollRect mapScroll;

    public GameObject fader;
    public Image faderImage;
    public TweenAlpha faderAlpha;

    /// <summary>
    /// freeChestClaimButton receives the OpenChest listener during the chest step. freeChestClaimGO
    /// is switched on when the tourney1 step begins.
    /// </summary>
    public Button freeChestClaimButton;
    public GameObject freeChestClaimGO;

    public GameObject freeChestStepGO;
    public GameObject tourney1StepGO;
    public GameObject tourney2StepGO;
    public GameObject tourney3StepGO;
    public GameObject tourney3StepGOTip;
    public GameObject consumablesStepGO;
    public GameObject upgradeStepGO;
    public GameObject upgradeScreenStepGO;
    public GameObject comboUpgradeStepGO;
    public GameObject rewardAreaStepGO;
    public GameObject rewardAreaStepTextGO;
    public GameObject bossStepGO;
    public GameObject leaderboardStepGO;
    public GameObject challengeStepGO;
    public GameObject challengeStepTextGO;
    public GameObject multiplayerStepGO;
    public GameObject multiplayerStepTextGO;
    public GameObject saveStepGO;

    //STEP TEXTS
    public GameObject freeChestStepTextGO;
    public GameObject tourney1StepTextGO;
    public GameObject tourney2StepTextGO;
    public GameObject areaWinStepTextGO;
    public GameObject consumablesStepTextGO;
    public GameObject nextAreaStepTextGO;
    public GameObject upgradeStepTextGO;
    public GameObject upgradeScreenStepTextGO;
    public GameObject comboUpgradeStepTextGO;
    public GameObject areaDefeatedStepGO;
    public GameObject nextAreaHintGO;
    //ANIMATIONS
    public Animation chestClickAnimation;
    public Animation tourney1ClickAnimation;
    public Animation tourney2ClickAnimation;
    public Animation tourney3ClickAnimation;
    public Animation consumablesClickAnimation;
    public Animation upgradeClickAnimation;
    public Animation upgradeScreenClickAnimation;
    public Animation comboUpgradeClickAnimation;
    public Animation rewardAreaClickAnimation;
    public Animation saveClickAnimation;
    public Animation bossClickAnimation;
    public Animation leaderboardClickAnimation;
    public Animation challengeClickAnimation;
    public Animation multiplayerClickAnimation;

    //TWEEN SCALE
    public TweenScale freeChestScale;
    public TweenScale tourney1Scale;
    public TweenScale tourney2Scale;
    public TweenScale tourneyWinScale;
    public TweenScale consumablesScale;
    public TweenScale nextAreaScale;
    public TweenScale rewardAreaScale;
    public TweenScale upgradeScale;
    public TweenScale upgradeScreenScale;
    public TweenScale comboUpgradeScale;
    public TweenScale areaDefeatedScale;
    public TweenScale challengeScale;
    public TweenScale multiplayerScale;

    //MATERIAL AND RENDER QUEUE SETTINGS
    public Image chestBlockTouches;
    /// <summary>
    /// The first two tournament cells of area 1. a1Cell1 gets the Area1CellClicked listener and
    /// anchors the tourney1 marker; a1Cell2 anchors the tourney2 marker.
    /// </summary>
    public Button a1Cell1;
    public Button a1Cell2;
    public Image[] tourney1Images;
    public Text[] tourney1Texts;
    public UIParticleSystem tourney1Particles;
    public Image[] tourney2Images;
    public Text[] tourney2Texts;
    public UIParticleSystem tourney2Particles;
    public Image[] tourneyWinImages;
    public Text[] tourneyWinTexts;
    public Image[] consumablesImages;
    public Text[] consumablesTexts;
    public UIParticleSystem consumablesParticles;
    public Image[] rewardAreaImages;
    public Text[] rewardAreaTexts;
    public UIParticleSystem rewardAreaParticles;
    public Material bossMaterial;
    public Material bossMaterial2;
    public Material leaderboardMaterial;
    public Material challengeMaterial;
    public Material multiplayerMaterial;
    public Material freeChestMaterial;
    public Material upgradeMaterial;
    public Material upgradeScreenMaterial;
    public UIParticleSystem comboUpgradeParticles;
    /// <summary>
    /// UIFollow whose target UpdateBossTutorial sets to the chosen boss cell's button.
    /// </summary>
    public UIFollow bossStepFollow;

    //BOOL SETTINGS
    public bool isActive;
    public bool isInMenu;

    /// <summary>
    /// Set by OpenChest when the free chest is claimed; the chest checker waits for it before
    /// tearing down the chest step.
    /// </summary>
    private bool isChestOpened;
    /// <summary>
    /// Popup gate used by the tourneyWin and consumables steps. Both set it to true on entry. The
    /// tourneyWin checker clears it once no popup is showing; the consumables checker clears it
    /// once a popup appears.
    /// </summary>
    private bool waitingForPopupShow;
    /// <summary>
    /// Latch that stops a checker from firing twice: it is set when a step's finishing or set-up
    /// branch runs, so later calls skip that branch. The jump, attack and fight coroutines clear it
    /// after their delay so the new step can fire once.
    /// </summary>
    private bool textScaleAnimPlayed;
    /// <summary>
    /// The jump, attack and walk checks require it above 3 seconds. This class only writes it as a
    /// reset value: 0, or 2 and 0.1 in some menu steps.
    /// </summary>
    private float waitTimer;
    /// <summary>
    /// Total horizontal movement during the walk step. Each call adds the absolute value of moveX
    /// times deltaTime, so moving left and moving right both count.
    /// </summary>
    private float moveDistance;

    /// <summary>
    /// Both start at none. Only the matching checker acts, and the two coroutines assign them
    /// before their first wait, so a checker stops matching as soon as it starts the next step.
    /// </summary>
    private TutorialManager.GameTutorialState currentGameState = TutorialManager.GameTutorialState.none;
    private TutorialManager.MenuTutorialState currentMenuState = TutorialManager.MenuTutorialState.none;

    //VALUE SETTINGS
    private SaveData sd;

    #endregion

    /// <summary>
    /// CurrentTutorialState is public and is read by AAFirstStartGameTutorial and
    /// AASecondStartGameTutorial; this class does not assign it.
    /// </summary>
    [Header("Current Guide State")]
    public TutorialState CurrentTutorialState;

    /// <summary>
    /// Combo index given to ActivateComboTutorial. ComboTutorialClicked uses it to lower the same
    /// combo material and select the same ultimate. A value of 0 means the first combo and any
    /// other value the second.
    /// </summary>
    private int comboUpgradeIndex;
    /// <summary>
    /// Whether the combo button was visible when a mini-game hint began. The hint's end restores
    /// exactly that state instead of forcing the button on.
    /// </summary>
    private bool comboButtonState;

    #region POPUP, TUTORIAL
    /// <summary>
    /// Objects for the play-in-character hint and the tourney list hand, driven by
    /// AAFistPlayInCharactorTutorial and AAPlayClick.
    /// </summary>
    public GameObject AAPlayStepInCharatorGO;
    public GameObject AAPlayStepInCharatorGOTip;
    public Animation AAPlayStepAnimation;
    public GameObject AATourneyListPopupHandTip;
    #endregion

    //BOOL SETTINGS
    private bool waitingForInput = true;
    private float waitTarget = 1f;

    private void Awake()
    {

    }

    void Start()
    {
        // sd is assigned only here, so every method that reads save flags needs Start to have run
        // first. The flags written through sd are persisted by GameSettings.SaveAll.
        this.sd = Singleton<GameSettings>.Instance.saveData;
    }

    #region GAME TUTORIAL
    /// <summary>
    /// Walk step checker. Example at 60 fps with full stick (moveX 1): each call adds 1/60. After
    /// about 61 calls the total passes 1 and the marker hides. After about 133 calls it passes 2.2
    /// and the step ends. Between 1 and 2.2 it can also end once waitTimer is above 3.
    /// </summary>
    private void UpdateGameStateWalkStep()
    {
        if (this.currentGameState == TutorialManager.GameTutorialState.walkStep)
        {
            // Returns early while the battle controller or its input controller is missing, since
            // moveX is read from it.
            if (Singleton<GameController>.Instance == null || Singleton<GameController>.Instance.redTapController == null)
                return;

            moveDistance += Mathf.Abs(Singleton<GameController>.Instance.redTapController.moveX*Time.deltaTime);

            // The first unit of travel proves the player found the stick, so the marker is removed
            // while the text stays until the step ends.
            if (waitingForInput && moveDistance > 1f) {
                waitingForInput = false;
                walkStepGO.SetActive(false);
            }

            if (textScaleAnimPlayed == false) {
                // The latch makes this branch run once. It reverses the text tween, starts the
                // jump step coroutine and logs the tutorial event. The coroutine then waits 1.5
                // seconds before showing the jump marker.
                if ( moveDistance > 2.2f || (moveDistance > 1f && waitTimer > 3f)) {
                    textScaleAnimPlayed = true;
                    walkScale.PlayReverse(reset: true);

                    StartCoroutine(SetTutorialGameState(TutorialManager.GameTutorialState.jumpStep));
                    
                    IDSEventLogManager.instance.Tutorial("STATSMove_back_and_forth", string.Empty, string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Ends the jump step once JumpStepClicked has cleared waitingForInput and waitTimer is above
    /// 3. It does not check that a jump happened, only that the button was pressed.
    /// </summary>
    private void UpdateGameStateJumpStep()
    {
        if (this.currentGameState == TutorialManager.GameTutorialState.jumpStep && textScaleAnimPlayed == false && waitingForInput == false && waitTimer > 3f)
        {
            textScaleAnimPlayed = true;
            jumpScale.PlayReverse(reset: true);
            StartCoroutine(SetTutorialGameState(TutorialManager.GameTutorialState.attackStep));

            IDSEventLogManager.instance.Tutorial("ClickJump", string.Empty, string.Empty);

        }
    }

    /// <summary>
    /// Attack step checker. The step counts as done once the tutorial enemy reports IsDamaged. The
    /// text then closes and the fight step starts when waitTimer is above 3.
    /// </summary>
    private void UpdateGameStateAttackStep()
    {
        if (this.currentGameState == TutorialManager.GameTutorialState.attackStep)
        {
            if (Singleton<CameraControl>.Instance == null)
                return;

            // Enemy is read from CameraControl; the first hit clears waitingForInput and hides the
            // marker on the attack button.
            if (waitingForInput && Singleton<CameraControl>.Instance.Enemy.IsDamaged)
            {
                waitingForInput = false;
                attackStepGO.SetActive(false);
            }

            if (textScaleAnimPlayed == false && waitingForInput == false && waitTimer > 3f)
            {
                textScaleAnimPlayed = true;
                attackScale.PlayReverse(reset: true);
                StartCoroutine(SetTutorialGameState(TutorialManager.GameTutorialState.fightStep));
                
                IDSEventLogManager.instance.Tutorial("Attacktarget", string.Empty, string.Empty);
            }
        }
    }

    /// <summary>
    /// Fight step checker with two phases. The first shows the combo prompt when the enemy is
    /// nearly dead. The second closes the prompt if the enemy dies while it is still up.
    /// </summary>
    private void UpdateGameStateFightStep()
    {
        if (this.currentGameState == TutorialManager.GameTutorialState.fightStep)
        {
            if (Singleton<CameraControl>.Instance == null || Singleton<GameController>.Instance == null)
                return;

            // Example: with the enemy alive at 24 health and the player not having used a combo,
            // the prompt appears. At 25 health or more, or after a combo, it does not.
            // waitingForInput limits this to once per fight step.
            if (waitingForInput && !Singleton<CameraControl>.Instance.Enemy.IsDead && Singleton<CameraControl>.Instance.Enemy.Health < 25f && !Singleton<CameraControl>.Instance.Player.UsedCombo)
            {
                waitingForInput = false;
                // Jump and attack are switched off so that the combo button is the only action
                // left while the prompt is up; ComboClicked switches them back on.
                Singleton<GameController>.Instance.redTapController.SetJumpButtonState(false);
                Singleton<GameController>.Instance.redTapController.SetAttackButtonState(false);
                comboStepTextGO.SetActive(true);
                comboStepGO.SetActive(true);
                comboStepGO.transform.position = Singleton<GameController>.Instance.redTapController.comboButton.buttonTransform.position;
                comboAnimation.Play();
            }

            // If the enemy dies while the combo marker is still active, ComboClicked is called
            // directly to hide it and restore the buttons. If the player pressed combo, the
            // button's listener has already hidden the marker, so this branch stays idle.
            if (waitingForInput == false && textScaleAnimPlayed == false && (Singleton<CameraControl>.Instance.Enemy.IsDead && comboStepGO.activeInHierarchy))
            {
                textScaleAnimPlayed = true;
                ComboClicked();

                IDSEventLogManager.instance.Tutorial("CastingSkills", string.Empty, string.Empty);
            }
        }
    }
    #endregion

    #region MENU TUTORIAL

    /// <summary>
    /// Nickname step checker: moves on to the chest step as soon as no popup is showing, clearing
    /// waitingForInput so it fires once.
    /// </summary>
    private void UpdateMenuStateNicknameStep()
    {
        if (this.currentMenuState == TutorialManager.MenuTutorialState.nicknameStep)
        {
            if (Singleton<PopupManager>.Instance == null)
                return;

            if (waitingForInput && !Singleton<PopupManager>.Instance.IsShowingPopUp)
            {
                waitingForInput = false;
                StartCoroutine(this.SetTutorialMenuState(TutorialManager.MenuTutorialState.chestStep));
            }
        }
    }

    /// <summary>
    /// Chest step checker. Phase one tears down the chest highlight once OpenChest has set
    /// isChestOpened. Phase two waits until no popup is up and DatabaseHandler is no longer waiting
    /// for the chest reward, then enters tourney1.
    /// </summary>
    private void UpdateMenuStateChestStep()
    {
        if (this.currentMenuState == TutorialManager.MenuTutorialState.chestStep)
        {
            if (Singleton<PopupManager>.Instance == null || Singleton<DatabaseHandler>.Instance == null)
                return;
            if (waitingForInput && isChestOpened)
            {
                waitingForInput = false;
                waitTimer = 0f;
                freeChestStepGO.SetActive(false);
                freeChestScale.PlayReverse(reset: true);
                ResetRenderQueues();
                isActive = false;
            }

            // Runs only after phase one cleared waitingForInput. SetTutorialMenuState assigns
            // tourney1Step before it yields, so this does not start a second coroutine on the next
            // call.
            if (waitingForInput == false && !Singleton<PopupManager>.Instance.IsShowingPopUp && !Singleton<DatabaseHandler>.Instance.waitingForChestReward)
            {
                StartCoroutine(SetTutorialMenuState(MenuTutorialState.tourney1Step));
            }
        }
    }

    /// <summary>
    /// Tourney1 step checker. The step is done once a popup is open over the world map, which
    /// follows the player tapping the highlighted first cell.
    /// </summary>
    private void UpdateMenuStateTourney1Step()
    {
        if (this.currentMenuState == TutorialManager.MenuTutorialState.tourney1Step)
        {
            if (Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;

            // On completion it undoes the tourney1 setup: it re-enables scrolling, the currency
            // bar and the menu bar, moves back under canvasMenu, lowers the lifted materials and
            // fades the fader out.
            if (waitingForInput && Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
            {
                waitingForInput = false;
                waitTimer = 0f;
                mapScroll.enabled = true;
                tourney1StepGO.SetActive(false);
                tourney1Scale.PlayReverse(reset: true);
                Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
                Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
                Singleton<UIMenuBar>.Instance.Show();
                RestoreParent(canvasMenu);
                ResetRenderQueues();
                faderAlpha.PlayReverse(reset: true);
                isActive = false;
            }
        }
    }

    /// <summary>
    /// Starts the tourney list popup's guide while sd.startGameTutorialShowed is false and the
    /// popup is active. InitPopupGuide runs when CurrentTutorialState is MenuTourney1;
    /// DoPopupGuideIntro runs in any other state.
    /// </summary>
    private void AAFirstStartGameTutorial()
    {
        if (!sd.startGameTutorialShowed && this.CurrentTutorialState == TutorialState.MenuTourney1 && TourneyListPopup.Instance != null && TourneyListPopup.Instance.isActiveAndEnabled)
            TourneyListPopup.Instance.InitPopupGuide();
        else if (!sd.startGameTutorialShowed && TourneyListPopup.Instance != null && TourneyListPopup.Instance.isActiveAndEnabled)
            TourneyListPopup.Instance.DoPopupGuideIntro();
    }

    /// <summary>
    /// Handler for the play-in-character marker. It hides the back button, re-enables the unit list
    /// scroll that AAFistPlayInCharactorTutorial froze, and presses the first unit's play button by
    /// invoking its onClick.
    /// </summary>
    public void AAPlayClick()
    {
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
        Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).scrollRect.enabled = true;
        Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).AAFirstUnit.playButton.onClick.Invoke();
    }

    /// <summary>
    /// Shows the guide hand in the tourney list popup once. It requires save state MenuTourneyWon,
    /// area 1 and tournament 1 selected, the popup active with 2 opponents and 1 of them defeated.
    /// The flag is saved at once so the hand never repeats.
    /// </summary>
    private void AATourneyListPopupHandTipTutorial()
    {
        if (sd.tutorialState == TutorialState.MenuTourneyWon && !sd.tutorialTourneyListPopupHandTip && Singleton<GameSettings>.Instance.selectedArea == 1 && Singleton<GameSettings>.Instance.selectedTournament == 1 && Singleton<PopupManager>.Instance.tourneyListPopup.isActiveAndEnabled && Singleton<PopupManager>.Instance.tourneyListPopup.OpponentsCount == 2 && Singleton<PopupManager>.Instance.tourneyListPopup.DefeatedOpponentCount == 1)
        {
            Singleton<PopupManager>.Instance.tourneyListPopup.AAGuideHand.SetActive(true);
            sd.tutorialTourneyListPopupHandTip = true;
            Singleton<GameSettings>.Instance.SaveAll();
        }
    }

    /// <summary>
    /// Runs the popup's more-opponents guide while its flag is unset. Otherwise, in state
    /// MenuTourneyWon with the popup active, it sets PopupManager.CanHide to false.
    /// </summary>
    private void AASecondStartGameTutorial()
    {
        if (!sd.startGameTutorialShowed_MoreOpponents && TourneyListPopup.Instance != null && TourneyListPopup.Instance.isActiveAndEnabled)
            TourneyListPopup.Instance.DoPopupGuide_MoreOpponents();
        else if (CurrentTutorialState == TutorialState.MenuTourneyWon && TourneyListPopup.Instance.isActiveAndEnabled)
            Singleton<PopupManager>.Instance.CanHide = false;
    }

    /// <summary>
    /// Tourney2 step checker. Its main branch needs at least 2 unlocked tournaments in area 1. The
    /// two else-if branches show a second-visit marker in state MenuTourneyWon, or hide that marker
    /// during tourneyWinStep when the player leaves the world map.
    /// </summary>
    private void UpdateMenuStateTourney2Step()
    {
        if (this.currentMenuState == TutorialManager.MenuTutorialState.tourney2Step && Singleton<GameSettings>.Instance.areas[1].unlockedTournaments >= 2)
        {
            if (Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null || Singleton<UIScreenController>.Instance == null || Singleton<DatabaseHandler>.Instance == null)
                return;

            // Set-up phase, run once through textScaleAnimPlayed when the world map shows with no
            // popup. It dims and blocks the screen and points at the second cell. It hides the
            // currency and menu bars, lifts the tourney2 materials and locks the map scroll.
            if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && textScaleAnimPlayed == false && !Singleton<PopupManager>.Instance.IsShowingPopUp)
            {
                textScaleAnimPlayed = true;
                fader.SetActive(true);
                faderImage.raycastTarget = true;
                faderAlpha.PlayForward(reset: true);

                // Positioning trick: the marker is parented to the target cell and given
                // anchoredPosition zero, then returned to its old parent with worldPositionStays
                // true. It ends up on the cell's anchor point while staying in its own hierarchy.
                RectTransform rectangle1 = a1Cell2.GetComponent<RectTransform>();
                RectTransform rectangle2 = tourney2StepGO.GetComponent<RectTransform>();
                Transform oldParentRect = rectangle2.parent;
                rectangle2.SetParent(rectangle1);
                rectangle2.anchoredPosition = Vector2.zero;
                rectangle2.SetParent(oldParentRect, true); 

                isActive = true;
                tourney2StepGO.SetActive(true);
                tourney2StepTextGO.SetActive(true);
                tourney2ClickAnimation.Play();
                Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
                Singleton<UIMenuBar>.Instance.Hide(false);

                RestoreParent(canvasScreens);
                this.SetRenderQueueState(tourney2Images, pop: true);
                this.SetRenderQueueState(tourney2Texts, pop: true);
                this.SetRenderQueueState(tourney2Particles, pop: true);
                mapScroll.enabled = false;
                // Shakes the tournament at index 1 of area 1 (the second cell). The first
                // argument, 1, is passed through unchanged.
                List<int> indexes = new List<int>();
                indexes.Add(1);
                if(UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                    (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).PlayTourneysShakeEffect(1, indexes);
                // The rank bar is frozen while the spotlight is up and unfrozen in the completion
                // phase below.
                RankBar rankBar = Singleton<CurrencyBar>.Instance.rankContainer.GetComponentInChildren<RankBar>();
                if (rankBar != null)
                {
                    rankBar.canUpdate = false;
                }
            }

            // Completion phase: once a popup opens after set-up, it reverses everything the set-up
            // did. It reports MenuTourney2 to DatabaseHandler, enters tourneyWinStep and logs the
            // event.
            if (textScaleAnimPlayed && waitingForInput && Singleton<PopupManager>.Instance.IsShowingPopUp)
            {
                waitingForInput = false;
                waitTimer = 0f;
                mapScroll.enabled = true;
                tourney2StepGO.SetActive(false);
                tourney2Scale.PlayReverse(reset: true);
                ResetRenderQueues();
                faderAlpha.PlayReverse(reset: true);
                faderImage.raycastTarget = false;
                Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
                Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
                Singleton<UIMenuBar>.Instance.Show();
                RestoreParent(canvasMenu);
                StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuTourney2));
                StartCoroutine(this.SetTutorialMenuState(TutorialManager.MenuTutorialState.tourneyWinStep));
                RankBar rankBar = Singleton<CurrencyBar>.Instance.rankContainer.GetComponentInChildren<RankBar>();
                if (rankBar != null)
                {
                    rankBar.canUpdate = true;
                }

                IDSEventLogManager.instance.Tutorial("Island_1_Second_Pass", string.Empty, string.Empty);
            }
        }
        else if(!sd.tutorialWorldmapHandSecondTimeInSecondArea && sd.tutorialState == TutorialState.MenuTourneyWon && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && !tourney2StepGO.activeSelf && !textScaleAnimPlayed && !Singleton<PopupManager>.Instance.IsShowingPopUp)
        {
            // Second-visit marker: shown once while the world map is free of popups, then saved as
            // shown. Its button gets onTourney2StepGoSecondClick, which hides it again.
            tourney2StepGO.SetActive(true);
            Button tourney2StepGOButton = tourney2StepGO.GetComponentInChildren<Button>();
            tourney2StepGOButton.onClick.AddListener(onTourney2StepGoSecondClick);
            tourney2ClickAnimation.Play();
            sd.tutorialWorldmapHandSecondTimeInSecondArea = true;
            Singleton<GameSettings>.Instance.SaveAll();
        }
        else if (this.currentMenuState == MenuTutorialState.tourneyWinStep && tourney2StepGO.activeSelf && !UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            // Leaving the world map during the tourneyWin step hides the marker so it does not
            // stay on another screen.
            tourney2StepGO.SetActive(false);
        }
    }

    /// <summary>
    /// One-shot handler: unsubscribes itself from the marker's button before hiding it, so a later
    /// showing does not stack listeners.
    /// </summary>
    private void onTourney2StepGoSecondClick()
    {
        Button tourney2StepGOButton = tourney2StepGO.GetComponentInChildren<Button>();
        tourney2StepGOButton.onClick.RemoveListener(onTourney2StepGoSecondClick);
        tourney2StepGO.SetActive(false);
    }

    /// <summary>
    /// TourneyWin step checker, active only on the world map. It shows a third-tournament marker
    /// until area 2 unlocks, then finishes the step. Leaving the map hides the marker and clears
    /// its shown flag so it can come back.
    /// </summary>
    private void UpdateMenuStateTourneyWinStep()
    {
        if (this.currentMenuState == TutorialManager.MenuTutorialState.tourneyWinStep)
        {
            if (Singleton<PopupManager>.Instance == null || Singleton<GameSettings>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null)
            {
                if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                {
                    // Clears the popup gate only once no popup is open, so the finish below cannot
                    // fire while the win popup is still on screen.
                    if (waitingForPopupShow && !Singleton<PopupManager>.Instance.IsShowingPopUp)
                        waitingForPopupShow = false;

                    // Shows the third-tournament marker when area 1 has more than 2 unlocked
                    // tournaments, area 2 is not yet unlocked and tourney3HandShowed is unset. The
                    // flag is set in memory here, not saved.
                    if (!Singleton<PopupManager>.Instance.IsShowingPopUp && !tourney3StepGO.activeInHierarchy && Singleton<GameSettings>.Instance.areas[1].unlockedTournaments > 2 && Singleton<GameSettings>.Instance.areas[2].state != AreaState.unlocked && !Singleton<GameSettings>.Instance.saveData.tourney3HandShowed)
                    {
                        tourney3StepGO.SetActive(true);
                        tourney3StepGOTip.SetActive(true);
                        tourney3ClickAnimation.Play();
                        Singleton<GameSettings>.Instance.saveData.tourney3HandShowed = true;
                    }

                    // Opening the tourney list popup hides the marker while keeping the flag, so
                    // it does not reappear during this map visit.
                    if (Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<PopupManager>.Instance.GetActualPopup is TourneyListPopup && tourney3StepGO.activeInHierarchy)
                    {
                        tourney3StepGO.SetActive(false);
                        tourney3StepGOTip.SetActive(false);
                    }

                    // Finishes when area 2 is unlocked and no popup is showing. If the map could
                    // still scroll, it also locks the map, hides the bars and shows the area-win
                    // text over a blocking fader.
                    if (!waitingForPopupShow && waitingForInput && !Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<GameSettings>.Instance.areas[2].state == AreaState.unlocked)
                    {
                        waitingForInput = false;
                        waitTimer = 0f;
                        tourney3StepGO.SetActive(false);
                        tourney3StepGOTip.SetActive(false);
                        Singleton<GameSettings>.Instance.saveData.tourney3HandShowed = true;

                        if (mapScroll.enabled)
                        {
                            mapScroll.enabled = false;
                            this.SetRenderQueueState(rewardAreaImages, pop: true);
                            this.SetRenderQueueState(rewardAreaTexts, pop: true);
                            this.SetRenderQueueState(tourneyWinImages, pop: true);
                            this.SetRenderQueueState(tourneyWinTexts, pop: true);
                            this.isActive = true;
                            Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
                            Singleton<UIMenuBar>.Instance.Hide(false);
                            this.RestoreParent(canvasScreens);
                            ResetRenderQueues();
                            areaWinStepTextGO.SetActive(true);
                            fader.SetActive(true);
                            faderImage.raycastTarget = true;
                        }

                    }
                }
                else
                {
                    // Off the world map the marker is hidden and the flag reset, so the marker is
                    // offered again on the next visit while the conditions still hold.
                    tourney3StepGO.SetActive(false);
                    tourney3StepGOTip.SetActive(false);
                    Singleton<GameSettings>.Instance.saveData.tourney3HandShowed = false;
                }
            }
        }
    }

    /// <summary>
    /// Consumables step checker. When the expected popup appears it re-lifts the consumables
    /// materials. In the same call the second branch then sees the gate cleared and reports
    /// MenuConsumables completion once.
    /// </summary>
    private void UpdateMenuStateConsumablesStep()
    {
        if (this.currentMenuState == TutorialManager.MenuTutorialState.consumablesStep)
        {
            if (Singleton<PopupManager>.Instance == null || Singleton<DatabaseHandler>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
            {
                // ResetRenderQueues lowers every tutorial material first, so only the consumables
                // images, particles and texts end up above the fader.
                if (waitingForPopupShow && Singleton<PopupManager>.Instance.IsShowingPopUp)
                {
                    this.ResetRenderQueues();
                    waitingForPopupShow = false;
                    this.SetRenderQueueState(this.consumablesImages, pop: true);
                    this.SetRenderQueueState(this.consumablesParticles, pop: true);
                    this.SetRenderQueueState(this.consumablesTexts, pop: true);
                }

                if (!waitingForPopupShow && waitingForInput)
                {
                    waitingForInput = false;
                    waitTimer = 0f;
                    this.isActive = false;
                    StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuConsumables));

                    IDSEventLogManager.instance.TutorialIsland1("Defense_button", string.Empty, string.Empty);
                }
            }
        }
    }

    private void UpdateMenuStateRewardAreaChestStep()
    {
        if (this.currentMenuState == TutorialManager.MenuTutorialState.rewardAreaChest)
        {
            if (Singleton<PopupManager>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && waitingForPopupShow && !Singleton<PopupManager>.Instance.IsShowingPopUp)
            {

            }
        }
    }

    #region POPUP, TUTORIAL
    /// <summary>
    /// Highlights the first unit's play button on the unit selection screen. It runs once at save
    /// state MenuTourney2 (types) and once more at MenuTourneyWon (types2), each guarded by its own
    /// saved flag. It is skipped in local multiplayer.
    /// </summary>
    private void AAFistPlayInCharactorTutorial()
    {
        bool types = false;
        bool types2 = false;
        if (!sd.playInCharactorTutorialShowed && sd.tutorialState == TutorialState.MenuTourney2)
            types = true;
        else if (!sd.playInCharactorTutorialShowed_SecondTime && sd.tutorialState == TutorialState.MenuTourneyWon)
            types2 = true;
        if (types || types2)
        {
            if (Singleton<GameSettings>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection) && !Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
            {
                UnitSelectionScreen screen = (Singleton<UIScreenController>.Instance.currentScreen as UnitSelectionScreen);
                // A scroll list that is still enabled means the hint has not been set up on this
                // screen yet; disabling it below stops a second set-up and keeps the unit still
                // under the marker.
                if (screen.AAFirstUnit != null && screen.scrollRect.enabled)
                {
                    Debug.LogError("FistPlayInCharactorTutorial <color=#ff00ff> sd.tutorialState: " + sd.tutorialState + "</color>");
                    screen.scrollRect.enabled = false;
                    Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                    AAPlayStepInCharatorGO.SetActive(true);
                    if (types)
                    {
                        sd.playInCharactorTutorialShowed = true;
                        AAPlayStepInCharatorGOTip.SetActive(true);
                    }
                    else
                    {
                        sd.playInCharactorTutorialShowed_SecondTime = true;
                        AAPlayStepInCharatorGOTip.SetActive(false);
                    }
                    Singleton<GameSettings>.Instance.SaveAll();
                    // Forces a layout pass before scrolling, so the unit's RectTransform position
                    // is current when ScrollTo reads it.
                    Canvas.ForceUpdateCanvases();
                    Functions.ScrollTo(screen.scrollRect, screen.AAFirstUnit.GetComponent<RectTransform>(), null, -1, -1);
                    // The marker takes the play button's x and y but keeps its own z, and UIFollow
                    // then keeps it on that button.
                    float z = AAPlayStepInCharatorGO.transform.position.z;
                    AAPlayStepInCharatorGO.transform.position = screen.AAFirstUnit.playButton.transform.position;
                    AAPlayStepInCharatorGO.transform.position = new Vector3(AAPlayStepInCharatorGO.transform.position.x, AAPlayStepInCharatorGO.transform.position.y, z);
                    AAPlayStepInCharatorGO.GetComponent<UIFollow>().objectToFollow = screen.AAFirstUnit.playButton.transform;
                    AAPlayStepAnimation.Play();
                    RestoreParent(canvasScreens);
                    // The fader is pushed to local z -290 for this highlight;
                    // UpgradeScreenBuyClicked is where z is set back to 0.
                    Vector3 temp = fader.transform.localPosition;
                    temp.z = -290;
                    fader.transform.localPosition = temp;
                    fader.SetActive(true);
                    faderAlpha.PlayForward(reset: true);
                    faderImage.raycastTarget = true;
                    // Lifts the unit card's material above the fader so the highlighted card stays
                    // visible through the dimming.
                    SetRenderQueueState(screen.AAFirstUnit.queueMaterial, true);
                    screen.AAFirstUnit.SetQueueMaterial_CharPlay();
                    this.isActive = true;
                    Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                    Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
                    if (types)
                        IDSEventLogManager.instance.Tutorial("Island_1_First_Pass_Choosingroles", "", "");
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// One-off upgrade hint on the unit selection screen (not in local multiplayer). It points at
    /// the upgrade button of a level 1 upgradeable unit, dims the rest and saves the flag before
    /// showing anything.
    /// </summary>
    private void UpdateUpgradeTutorial()
    {
        if (!sd.upgradeTutorialShowed)
        {
            if (Singleton<GameSettings>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.UnitSelection) && !Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
            {
                UnitSelectionScreen unitScreen = (Singleton<UIScreenController>.Instance.currentScreen as UnitSelectionScreen);

                // Level 1 and an enabled scroll list are both required; the scroll is then
                // disabled, which also keeps the hint from being set up twice.
                if (unitScreen.upgradeableUnit != null && unitScreen.upgradeableUnit.unitData.Level == 1 && unitScreen.scrollRect.enabled)
                {
                    unitScreen.scrollRect.enabled = false;
                    sd.upgradeTutorialShowed = true;
                    Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                    Singleton<GameSettings>.Instance.SaveAll();
                    upgradeStepGO.SetActive(true);
                    unitScreen.upgradeableUnit.upgradeButton.gameObject.SetActive(true);
                    UnityEngine.Canvas.ForceUpdateCanvases();
                    Functions.ScrollTo(unitScreen.scrollRect, unitScreen.upgradeableUnit.GetComponent<RectTransform>(), null, -1, -1);

                    // Same placement as the play hint: the marker copies the upgrade button's x
                    // and y, keeps its own z, and follows the button through UIFollow.
                    float z = upgradeStepGO.transform.position.z;
                    upgradeStepGO.transform.position = unitScreen.upgradeableUnit.upgradeButton.transform.position;
                    upgradeStepGO.transform.position = new Vector3(upgradeStepGO.transform.position.x, upgradeStepGO.transform.position.y, z);
                    upgradeStepGO.GetComponent<UIFollow>().objectToFollow = unitScreen.upgradeableUnit.upgradeButton.transform;

                    upgradeClickAnimation.Play();
                    RestoreParent(canvasScreens);
                    Vector3 temp = fader.transform.localPosition;
                    temp.z = -290;
                    fader.transform.localPosition = temp;
                    fader.SetActive(true);
                    faderAlpha.PlayForward(reset: true);
                    faderImage.raycastTarget = true;
                    SetRenderQueueState(unitScreen.upgradeableUnit.queueMaterial, true);
                    unitScreen.upgradeableUnit.SetQueueMaterial();
                    this.isActive = true;
                    upgradeStepTextGO.SetActive(true);
                    Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                    Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
                    IDSEventLogManager.instance.Tutorial("Click_Upgrade_button", string.Empty, string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Tells the open tourney list popup to show its save text once per save. The world map must
    /// show a TourneyListPopup, and the selected area and tournament indexes must be valid. The
    /// flag is set here but not saved here.
    /// </summary>
    private void UpdateSaveTutorial()
    {
        if (!sd.saveTutorialShowed)
        {
            if (Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<PopupManager>.Instance.GetActualPopup is TourneyListPopup && Functions.IsIndexValid(Singleton<GameSettings>.Instance.areas, Singleton<GameSettings>.Instance.selectedArea))
            {
                if (Functions.IsIndexValid(Singleton<GameSettings>.Instance.Area.tournaments, Singleton<GameSettings>.Instance.selectedTournament))
                {
                    TournamentSettings tourneySettings = Singleton<GameSettings>.Instance.Tournament;

                    // Example: with currentOpponentIndex 2 of 3 opponents in an unfinished
                    // tournament, the text shows. At index 1, at index 3 of 3, or once the
                    // tournament is won, it does not.
                    if (tourneySettings.currentOpponentIndex >= 2 && tourneySettings.opponents.Count > tourneySettings.currentOpponentIndex && tourneySettings.tournamentStatus != TournamentStatus.Won)
                    {
                        sd.saveTutorialShowed = true;
                        Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                        TourneyListPopup popup = Singleton<PopupManager>.Instance.GetActualPopup as TourneyListPopup;
                        popup.ShowSaveTutorialText();
                    }
                }
            }
        }
    }

    /// <summary>
    /// One-off hint when any of areas 1 to 4 is in the taken state. It runs on the world map with
    /// no popup open, no revenge shown and no other overlay active. It centers the map on that area
    /// and blocks the screen until AreaDefeatedClicked.
    /// </summary>
    private void UpdateAreaDefeatedTutorial()
    {
        if (!sd.areaDefeatedTutorialShowed && !isActive)
        {
            if (Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && !Singleton<PopupManager>.Instance.battleResultsPopup.isRevengeShowed && !Singleton<PopupManager>.Instance.IsShowingPopUp)
            {
                if (Singleton<GameSettings>.Instance.areas[1].state == AreaState.taken || Singleton<GameSettings>.Instance.areas[2].state == AreaState.taken || Singleton<GameSettings>.Instance.areas[3].state == AreaState.taken || Singleton<GameSettings>.Instance.areas[4].state == AreaState.taken)
                {
                    sd.areaDefeatedTutorialShowed = true;
                    Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                    Singleton<GameSettings>.Instance.SaveAll();
                    fader.SetActive(true);
                    faderImage.raycastTarget = true;
                    isActive = true;

                    // Picks the first taken area in order 1, 2, 3, 4. Example: area 1 occupied and
                    // area 2 taken gives 2. The final 0 cannot result here because the enclosing
                    // check needs one of them taken.
                    int areaInd = Singleton<GameSettings>.Instance.areas[1].state == AreaState.taken ? 1 : Singleton<GameSettings>.Instance.areas[2].state == AreaState.taken ? 2 : Singleton<GameSettings>.Instance.areas[3].state == AreaState.taken ? 3 : Singleton<GameSettings>.Instance.areas[4].state == AreaState.taken ? 4 : 0;
                    (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).CenterOnArea(areaInd, false);
                    Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                    Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
                    Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
                    Singleton<UIMenuBar>.Instance.Hide(false);
                    RestoreParent(canvasScreens);
                    areaDefeatedStepGO.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// One-off boss hint. A boss must be playable in area 1 or 2, area 2 must have at least 4
    /// unlocked tournaments and be occupied. It centers on the boss, points the marker at its cell
    /// and lifts that boss's material.
    /// </summary>
    private void UpdateBossTutorial()
    {
        if (!sd.bossTutorialHandShowed && !isActive)
        {
            if (Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;
            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && !Singleton<PopupManager>.Instance.IsShowingPopUp)
            {
                UIWorldMap screen = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap);
                if (screen.areas[1].IsBossPlayable || screen.areas[2].IsBossPlayable)
                {
                    if (Singleton<GameSettings>.Instance.areas[2].unlockedTournaments >= 4 && Singleton<GameSettings>.Instance.areas[2].state == AreaState.occupied)
                    {
                        sd.bossTutorialHandShowed = true;
                        Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                        Singleton<GameSettings>.Instance.SaveAll();
                        ResetRenderQueues();
                        fader.SetActive(true);
                        faderImage.raycastTarget = true;
                        waitingForPopupShow = false;
                        isActive = true;
                        // Resets the map scroll to its corner before CenterOnArea moves it, so
                        // centering starts from a known position.
                        screen.mapScroll.normalizedPosition = Vector2.zero;

                        // Area 1's boss wins when both are playable; the same index later picks
                        // bossMaterial or bossMaterial2, and BossClicked repeats the test.
                        int index = screen.areas[1].IsBossPlayable ? 1 : 2;
                        screen.CenterOnArea(index, false);
                        bossStepGO.SetActive(true);
                        bossStepFollow.objectToFollow = screen.areas[index].bossCell.GetComponentInChildren<Button>().transform;
                        RectTransform rectangle1 = screen.areas[index].bossCell.GetComponentInChildren<Button>().GetComponent<RectTransform>();
                        RectTransform rectangle2 = bossStepGO.GetComponent<RectTransform>();
                        Transform oldParentRect = rectangle2.parent;
                        rectangle2.SetParent(rectangle1);
                        rectangle2.anchoredPosition = Vector2.zero;
                        rectangle2.SetParent(oldParentRect, true);
                        
                        bossClickAnimation.Play();
                        Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
                        Singleton<UIMenuBar>.Instance.Hide(false);
                        RestoreParent(canvasScreens);
                        if (index == 1)
                            SetRenderQueueState(bossMaterial, true);
                        else
                            SetRenderQueueState(bossMaterial2, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One-off leaderboard hint, shown on the world map with no popup once area 3 has more than 2
    /// unlocked tournaments. The marker is anchored on the leaderboard button, and that button is
    /// the only interactive one in the menu bar.
    /// </summary>
    private void UpdateLeaderboardTutorial()
    {
        if (!sd.leaderboardTutorialHandShowed && !isActive)
        {
            if (Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && !Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<GameSettings>.Instance.areas[3].unlockedTournaments > 2)
            {
                sd.leaderboardTutorialHandShowed = true;
                Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                Singleton<GameSettings>.Instance.SaveAll();
                ResetRenderQueues();
                fader.SetActive(true);
                faderAlpha.PlayForward(reset: true);
                faderImage.raycastTarget = true;
                waitingForPopupShow = false;
                isActive = true;
                leaderboardStepGO.SetActive(true);
                RectTransform rectangle1 = Singleton<UIMenuBar>.Instance.leaderboardButton.GetComponent<RectTransform>();
                RectTransform rectangle2 = leaderboardStepGO.GetComponent<RectTransform>();
                Transform oldParentRect = rectangle2.parent;
                rectangle2.SetParent(rectangle1);
                rectangle2.anchoredPosition = Vector2.zero;
                rectangle2.SetParent(oldParentRect, true);
                
                leaderboardClickAnimation.Play();
                Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
                // All menu bar buttons are disabled first and then the leaderboard button alone is
                // re-enabled, so this order matters.
                Singleton<UIMenuBar>.Instance.SetButtonInteractable(Singleton<UIMenuBar>.Instance.leaderboardButton, true);
                RestoreParent(canvasMenu);
                SetRenderQueueState(leaderboardMaterial, true);
            }
        }
    }

    private void UpdateChallengeTutorial()
    {
    }

    /// <summary>
    /// One-off multiplayer hint, shown on the world map with no popup once area 2 has more than 3
    /// unlocked tournaments. It unlocks the multiplayer button, points at it and leaves it as the
    /// only interactive menu bar button.
    /// </summary>
    private void UpdateMultiplayerTutorial()
    {
        if (!sd.multiplayerTutorialShowed && !isActive)
        {
            if (Singleton<GameSettings>.Instance == null || Singleton<PopupManager>.Instance == null || Singleton<CurrencyBar>.Instance == null)
                return;

            if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.WorldMap) && !Singleton<PopupManager>.Instance.IsShowingPopUp && Singleton<GameSettings>.Instance.areas[2].unlockedTournaments > 3)
            {
                sd.multiplayerTutorialShowed = true;
                Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                Singleton<GameSettings>.Instance.SaveAll();
                ResetRenderQueues();
                fader.SetActive(true);
                faderAlpha.PlayForward(reset: true);
                faderImage.raycastTarget = true;
                waitingForPopupShow = false;
                isActive = true;
                multiplayerStepGO.SetActive(true);
                multiplayerStepTextGO.SetActive(true);
                RectTransform rectangle1 = Singleton<UIMenuBar>.Instance.multiplayerButton.GetComponent<RectTransform>();
                RectTransform rectangle2 = multiplayerStepGO.GetComponent<RectTransform>();
                Transform oldParentRect = rectangle2.parent;
                rectangle2.SetParent(rectangle1);
                rectangle2.anchoredPosition = Vector2.zero;
                rectangle2.SetParent(oldParentRect, true);
                
                multiplayerClickAnimation.Play();
                Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                // UnlockMultiplayer runs before the interactable changes, so the freshly unlocked
                // button is then turned on alone by the following two calls.
                Singleton<UIMenuBar>.Instance.UnlockMultiplayer();
                Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
                Singleton<UIMenuBar>.Instance.SetButtonInteractable(Singleton<UIMenuBar>.Instance.multiplayerButton, true);
                RestoreParent(canvasMenu);
                SetRenderQueueState(multiplayerMaterial, true);
            }
        }
    }
    #endregion

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Enters a battle step. After a fixed delay it shows the step's marker and text, enables the
    /// needed buttons and resets waitingForInput and waitTimer. Delays: walk 2 s, jump 1.5 s,
    /// attack 1.5 s, fight about 3.6 s over several stages.
    /// </summary>
    private IEnumerator SetTutorialGameState(TutorialManager.GameTutorialState state)
    {
        // The state is set before the delay, so the old step's checker stops matching immediately,
        // while the new one waits for waitingForInput, which is reset after the delay.
        this.currentGameState = state;

        if (state == TutorialManager.GameTutorialState.walkStep)
        {
            yield return new WaitForSeconds(2f, true);

            waitingForInput = true;
            waitTimer = 0f;
            walkStepGO.SetActive(true);
            walkStepTextGO.SetActive(true);
            walkAnimation.Play();
            Singleton<GameController>.Instance.redTapController.SetButtonsActiveState(true);
            Singleton<GameController>.Instance.redTapController.SetAttackButtonState(false);
            Singleton<GameController>.Instance.redTapController.SetJumpButtonState(false);
            Singleton<GameController>.Instance.redTapController.SetComboButtonState(false);
            // Starts the tutorial with only the stick usable: attack, jump and combo are off, and
            // the marker sits on the joystick base.
            walkStepGO.transform.position = Singleton<GameController>.Instance.redTapController.GetJoystickBase().position;
            Analytics.Instance.logTutorialStart();
            Analytics.Instance.logTutorialEvent(state.ToString(), 1);
        }
        else if (state == TutorialManager.GameTutorialState.jumpStep)
        {
            yield return new WaitForSeconds(1.5f, true);

            textScaleAnimPlayed = false;
            waitingForInput = true;
            waitTimer = 0f;
            jumpStepGO.SetActive(true);
            jumpStepTextGO.SetActive(true);
            jumpAnimation.Play();
            Singleton<GameController>.Instance.redTapController.SetJumpButtonState(true);
            jumpStepGO.transform.position = Singleton<GameController>.Instance.redTapController.jumpButton.position;
            // JumpStepClicked removes this listener on the first press, so it fires once per jump
            // step.
            Singleton<GameController>.Instance.redTapController.jump.onClick.AddListener(new UnityEngine.Events.UnityAction(JumpStepClicked));
            Analytics.Instance.logTutorialEvent(state.ToString(), 2);
        }
        else if (state == TutorialManager.GameTutorialState.attackStep)
        {
            yield return new WaitForSeconds(1.5f, true);

            textScaleAnimPlayed = false;
            waitingForInput = true;
            waitTimer = 0f;
            attackStepGO.SetActive(true);
            attackStepTextGO.SetActive(true);
            attackAnimation.Play();
            Singleton<GameController>.Instance.redTapController.SetAttackButtonState(true);
            attackStepGO.transform.position = Singleton<GameController>.Instance.redTapController.attackButton.buttonTransform.position;
            // The attack step resets the player and spawns the tutorial enemy, resets the camera
            // and stops drops. The attack checker then watches that enemy for damage.
            Singleton<GameController>.Instance.TutorialResetPlayerPosition();
            Singleton<GameController>.Instance.TutorialSpawnEnemy();
            Singleton<CameraControl>.Instance.ResetCamera(0f);
            Singleton<DropManager>.Instance.canGenerate = false;
            GameSettings.showGuide = true;
            Singleton<GameController>.Instance.Player.myWeapon.TutorialGuide = true;
            Analytics.Instance.logTutorialEvent(state.ToString(), 3);
        }
        else if (state == TutorialManager.GameTutorialState.fightStep)
        {
            // Fight sequence: 0.1 s, success text, 1.5 s, shrink it, 0.5 s, fight text and a new
            // fight with the player info panel and combo button, 1.5 s, shrink the fight text and
            // hook ComboClicked to the combo button.
            yield return new WaitForSeconds(0.1f, true);

            successStepTextGO.SetActive(true);

            yield return new WaitForSeconds(1.5f, true);

            successScale.PlayReverse(reset: true);

            yield return new WaitForSeconds(0.5f, true);

            fightStepTextGO.SetActive(true);
            // Destroys every unit in GameController.units before TutorialPrepareFight sets up the
            // fight.
            for (int i = 0; i < Singleton<GameController>.Instance.units.Length; i++)
                UnityEngine.Object.Destroy(Singleton<GameController>.Instance.units[i].gameObject);
            Singleton<GameController>.Instance.TutorialPrepareFight();
            playerInfoPanelGUI.SetActive(true);
            Singleton<GameController>.Instance.redTapController.SetComboButtonState(true);

            yield return new WaitForSeconds(1.5f, true);

            fightScale.PlayReverse(reset: true);
            Singleton<GameController>.Instance.redTapController.comboButton.button.onClick.AddListener(new UnityEngine.Events.UnityAction(ComboClicked));
            // waitingForInput and the latch are reset only now, after about 3.6 s, so the combo
            // prompt cannot appear during the fight's opening texts.
            waitingForInput = true;
            textScaleAnimPlayed = false;
            Analytics.Instance.logTutorialEvent(state.ToString(), 4);
        }
    }

    /// <summary>
    /// Enters a menu step. It sets currentMenuState and clears isActive before any wait, then runs
    /// that step's set-up, which may itself wait. The checkers of the steps above then decide when
    /// it ends.
    /// </summary>
    private IEnumerator SetTutorialMenuState(TutorialManager.MenuTutorialState state)
    {
        currentMenuState = state;
        isActive = false;
        if (state == TutorialManager.MenuTutorialState.nicknameStep)
        {
            // Reports MenuNickname completion to DatabaseHandler and switches the battle guide
            // flag off.
            StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuNickname));
            SetTutorialMenuState(TutorialManager.MenuTutorialState.chestStep);
            GameSettings.showGuide = false;
        }
        else if (state == TutorialManager.MenuTutorialState.chestStep)
        {
            // Chest step set-up: listens for the claim, blocks touches and scrolling, and shows
            // the fader with raycastTarget off so taps reach the highlighted free chest button.
            // The marker is anchored on that button.
            waitingForInput = true;
            waitTimer = 0f;
            freeChestClaimButton.onClick.AddListener(new UnityEngine.Events.UnityAction(OpenChest));
            freeChestStepTextGO.SetActive(true);
            chestBlockTouches.enabled = true;
            mapScroll.enabled = false;
            fader.SetActive(true);
            faderImage.raycastTarget = false;

            RectTransform rectangle1 = Singleton<UIMenuBar>.Instance.freeChestButton.GetComponent<RectTransform>();
            RectTransform rectangle2 = freeChestStepGO.GetComponent<RectTransform>();
            Transform oldParentRect = rectangle2.parent;
            rectangle2.SetParent(rectangle1);
            rectangle2.anchoredPosition = Vector2.zero;
            rectangle2.SetParent(oldParentRect, true);
            // Scale is reset after the reparenting trick so the marker keeps its normal size on
            // its old parent.
            rectangle2.localScale = Vector3.one;

            freeChestStepGO.SetActive(true);
            chestClickAnimation.Play();
            isActive = true;
            // Disables all menu bar buttons and then re-enables the free chest button alone, so
            // the chest is the only thing to press.
            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
            Singleton<UIMenuBar>.Instance.SetButtonInteractable(Singleton<UIMenuBar>.Instance.freeChestButton, true);
            Singleton<UIMenuBar>.Instance.ShowFreeChestTutorial();
            Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
            SetRenderQueueState(freeChestMaterial, true);
        }
        else if (state == TutorialManager.MenuTutorialState.tourney1Step)
        {
            // Tourney1 set-up: tears down the chest highlight, fades the fader out and waits 1 s.
            // It then fades back in as a spotlight on area 1's first cell, hooks Area1CellClicked
            // and, after another second, shakes that cell.
            waitingForInput = true;
            waitTimer = 0f;
            this.isActive = true;
            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
            Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
            freeChestClaimButton.onClick.RemoveListener(new UnityEngine.Events.UnityAction(OpenChest));
            SetRenderQueueState(freeChestMaterial, false);
            freeChestStepGO.SetActive(false);
            freeChestClaimGO.SetActive(true);
            faderAlpha.PlayReverse(reset: true);
            yield return new WaitForSeconds(1f, true);
            RestoreParent(canvasScreens);
            Singleton<UIMenuBar>.Instance.Hide(false);
            // Stops the popup manager from hiding popups while this step runs.
            Singleton<PopupManager>.Instance.CanHide = false;
            a1Cell1.onClick.AddListener(new UnityEngine.Events.UnityAction(Area1CellClicked));
            
            RectTransform rectangle1 = a1Cell1.GetComponent<RectTransform>();
            RectTransform rectangle2 = tourney1StepGO.GetComponent<RectTransform>();
            Transform oldParentRect = rectangle2.parent;
            rectangle2.SetParent(rectangle1);
            rectangle2.anchoredPosition = Vector2.zero;
            rectangle2.SetParent(oldParentRect, true);


            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
            Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
            fader.SetActive(true);
            faderAlpha.PlayForward(reset: true);
            // Lowers every tutorial material first so that only the three tourney1 groups lifted
            // next draw above the fader.
            ResetRenderQueues();
            tourney1StepGO.SetActive(true);
            tourney1StepTextGO.SetActive(true);
            tourney1ClickAnimation.Play();
            SetRenderQueueState(tourney1Images, pop: true);
            SetRenderQueueState(tourney1Texts, pop: true);
            SetRenderQueueState(tourney1Particles, pop: true);
            mapScroll.enabled = false;
            chestBlockTouches.enabled = false;

            yield return new WaitForSeconds(1f, true);

            List<int> indexes = new List<int>();
            indexes.Add(0);
            // Shakes index 0, the first cell, and only while the world map is still the current
            // screen after the one-second wait.
            if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
                (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).PlayTourneysShakeEffect(1, indexes);
        }
        else if (state == MenuTutorialState.tourney2Step)
        {
            // These steps do their work in their checkers; entry only arms waitingForInput and
            // sets waitTimer to 2.
            waitingForInput = true;
            waitTimer = 2f;
        }
        else if (state == MenuTutorialState.tourneyWinStep)
        {
            waitingForPopupShow = true;
            waitingForInput = true;
            waitTimer = 2f;
        }
        else if (currentMenuState == MenuTutorialState.consumablesStep)
        {
            // Waits up to 5 seconds of summed frame time for area 1's generate object to become
            // active, e.g. about 300 frames at 60 fps. If it is still inactive the step stops
            // here, leaving isActive false as set on entry.
            float delay = 0f;
            while(delay<5)
            {
                delay += Time.deltaTime;
                if(Singleton<UIScreenController>.Instance.currentScreen != null && (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[1] != null && (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[1].generate != null && (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[1].generate.activeInHierarchy)
                {
                    break;
                }
                yield return null;
            }
            if(!(Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[1].generate.activeInHierarchy)
            {
                yield break;
            }
            // Spotlight for the consumables step: blocks touches, hides the bars and lifts the
            // tourney win, consumables and reward area materials. After one frame it shows the
            // marker following area 1's consumables object.
            isActive = true;
            waitingForPopupShow = true;
            waitingForInput = true;
            fader.SetActive(true);
            faderImage.raycastTarget = true;
            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
            Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
            Singleton<UIMenuBar>.Instance.Hide(false);
            RestoreParent(canvasScreens);
            SetRenderQueueState(tourneyWinImages, pop: true);
            SetRenderQueueState(tourneyWinTexts, pop: true);
            SetRenderQueueState(consumablesImages, pop: true);
            SetRenderQueueState(consumablesParticles, pop: true);
            SetRenderQueueState(consumablesTexts, pop: true);
            SetRenderQueueState(rewardAreaImages, pop: true);
            SetRenderQueueState(rewardAreaTexts, pop: true);
            SetRenderQueueState(rewardAreaParticles, pop: true);
            yield return 0;
            consumablesStepGO.SetActive(true);
            consumablesStepGO.GetComponent<UIFollow>().objectToFollow = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[1].consumablesGO.transform;
            consumablesClickAnimation.Play();

        }
        else if (currentMenuState == MenuTutorialState.nextAreaStep)
        {
            // Next-area step: blocks the screen, lowers all lifted materials and shows the
            // next-area text; NextAreaClicked ends it.
            fader.SetActive(true);
            faderImage.raycastTarget = true;
            waitingForInput = true;
            waitTimer = 0f;
            isActive = true;
            ResetRenderQueues();
            nextAreaStepTextGO.SetActive(true);
            Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
            Singleton<UIMenuBar>.Instance.Hide(false);
            RestoreParent(canvasScreens);
            
        }
        else if (currentMenuState == MenuTutorialState.rewardAreaChest)
        {
            // Reward chest step: blocks the screen and locks the map. After one frame it moves the
            // map scroll to its corner, then shows the reward area marker and text and lifts the
            // reward area materials.
            waitingForPopupShow = true;
            waitingForInput = true;
            waitTimer = 0.1f;
            this.ResetRenderQueues();
            fader.SetActive(true);
            faderAlpha.PlayForward(reset: true);
            faderImage.raycastTarget = true;
            waitingForPopupShow = false;
            mapScroll.enabled = false;
            isActive = true;

            yield return 0;
            (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).mapScroll.normalizedPosition = UnityEngine.Vector2.zero;
            this.rewardAreaStepGO.SetActive(true);
            this.rewardAreaStepTextGO.SetActive(true);
            this.rewardAreaClickAnimation.Play();
            Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
            Singleton<UIMenuBar>.Instance.SetButtonsInteractable(false);
            Singleton<UIMenuBar>.Instance.Hide(false);
            RestoreParent(canvasScreens);
            SetRenderQueueState(rewardAreaImages, pop: true);
            SetRenderQueueState(rewardAreaTexts, pop: true);
            SetRenderQueueState(rewardAreaParticles, pop: true);


        }

        
    }

    /// <summary>
    /// One-off combo hint on the upgrade screen, shown when the unit selection screen has an
    /// upgradeable unit. It saves the flag, dims the screen and lifts the chosen combo's material.
    /// The marker follows that combo's image.
    /// </summary>
    public void ActivateComboTutorial(int comboIndex)
    {
        if (!sd.comboTutorialShowed && Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
        {
            UnitSelectionScreen units = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
            if (units.upgradeableUnit != null)
            {
                fader.SetActive(true);
                faderImage.raycastTarget = true;
                isActive = true;
                sd.comboTutorialShowed = true;
                Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                Singleton<GameSettings>.Instance.SaveAll();
                Singleton<CurrencyBar>.Instance.SetVisibility(false, false);
                Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);

                // comboIndex 0 lifts the first combo's material; any other value lifts the second,
                // matching the image chosen for the marker below.
                if (comboIndex == 0)
                {
                    SetRenderQueueState(Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).InstantiatedUnitCard.combo1QueueMaterial, true);
                }
                else
                {
                    SetRenderQueueState(Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).InstantiatedUnitCard.combo2QueueMaterial, true);
                }
                SetRenderQueueState(comboUpgradeParticles, pop: true);
                this.comboUpgradeIndex = comboIndex;
                comboUpgradeStepGO.SetActive(true);
                comboUpgradeStepGO.GetComponent<UIFollow>().objectToFollow = comboIndex == 0 ? (Singleton<UIScreenController>.Instance.currentScreen as UpgradeScreen).InstantiatedUnitCard.usCombo1Image.transform : (Singleton<UIScreenController>.Instance.currentScreen as UpgradeScreen).InstantiatedUnitCard.usCombo2Image.transform;
                comboUpgradeStepTextGO.SetActive(true);
                comboUpgradeClickAnimation.Play();
            }
        }
    }

    /// <summary>
    /// Ends the combo hint. It undoes the fader and bars, lowers the combo material chosen by
    /// comboUpgradeIndex, hides the marker and then selects that ultimate if the upgrade screen is
    /// still current.
    /// </summary>
    public void ComboTutorialClicked()
    {
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
        isActive = false;

        if (comboUpgradeIndex == 0)
        {   
            SetRenderQueueState(Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).InstantiatedUnitCard.combo1QueueMaterial, false);
        }
        else
        {   
            SetRenderQueueState(Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).InstantiatedUnitCard.combo2QueueMaterial, false);
        }
        SetRenderQueueState(comboUpgradeParticles, false);
        comboUpgradeStepGO.SetActive(false);
        comboUpgradeScale.PlayReverse(reset: true);
        if (Singleton<UIScreenController>.Instance != null && UIScreenController.IsCurrentScreen(UIScreenType.UpgradeScreen))
        {
            (Singleton<UIScreenController>.Instance.currentScreen as UpgradeScreen).ButtonSelectUltimate(comboUpgradeIndex);
        }
    }

    /// <summary>
    /// One-shot jump listener: removes itself, clears waitingForInput so the jump checker can
    /// finish, and hides the marker.
    /// </summary>
    private void JumpStepClicked()
    {
        Singleton<GameController>.Instance.redTapController.jump.onClick.RemoveListener(new UnityEngine.Events.UnityAction(JumpStepClicked));
        waitingForInput = false;
        jumpStepGO.SetActive(false);
    }

    /// <summary>
    /// Shows a mini-game hint and locks the pause menu until the hint ends. Each of the three types
    /// restores the buttons and saves its own flag when it ends.
    /// </summary>
    public void ActivateMiniGameTutorial(MiniGame type)
    {
        Singleton<GameController>.Instance.pauseManager.SetInteractable(false);
        // Remembers the combo button's visibility so CageMiniGameClicked or the coroutines restore
        // it rather than forcing it on.
        comboButtonState = Singleton<GameController>.Instance.redTapController.comboButton.buttonTransform.gameObject.activeInHierarchy;
        // The cage hint pauses the game and waits for a jump press. The tesla hint leaves jump
        // off and waits for the mini-game to end. The freeze hint pauses and waits for the
        // mini-game input flag.
        if (type == MiniGame.cage)
        {
            cageStepGO.SetActive(true);
            cageScale.PlayForward(reset: true);
            Singleton<GameController>.Instance.PauseGame(true);
            Singleton<GameController>.Instance.redTapController.SetAttackButtonState(false);
            Singleton<GameController>.Instance.redTapController.SetComboButtonState(false);
            Singleton<GameController>.Instance.redTapController.jump.onClick.AddListener(new UnityEngine.Events.UnityAction(CageMiniGameClicked));
            Singleton<MiniGamesManager>.Instance.SetWaitingForInput(true, 0.5f);
        }
        else if (type == MiniGame.tesla)
        {
            teslaStepGO.SetActive(true);
            teslaScale.PlayForward(reset: true);
            Singleton<GameController>.Instance.redTapController.SetJumpButtonState(false);
            Singleton<GameController>.Instance.redTapController.SetComboButtonState(false);
            StartCoroutine(IE_TeslaMiniGame());
            Singleton<MiniGamesManager>.Instance.SetWaitingForInput(true, 0.5f);
            Singleton<MiniGamesManager>.Instance.SetForceUpdate(true);
        }
        else if (type == MiniGame.freeze)
        {
            freezeStepGO.SetActive(true);
            freezeScale.PlayForward(reset: true);
            Singleton<GameController>.Instance.PauseGame(true);
            Singleton<GameController>.Instance.redTapController.SetJumpButtonState(false);
            Singleton<GameController>.Instance.redTapController.SetComboButtonState(false);
            Singleton<GameController>.Instance.redTapController.SetAttackButtonState(false);
            Singleton<MiniGamesManager>.Instance.SetWaitingForInput(true, 0.5f);
            Singleton<MiniGamesManager>.Instance.SetForceUpdate(true);
            StartCoroutine(IE_FreezeMiniGame());
        }
    }

    /// <summary>
    /// Polls at the end of each frame until MiniGamesManager stops waiting for input, then resumes
    /// the game, restores the buttons and saves the freeze flag. The panel shrinks away 1.5 s
    /// later.
    /// </summary>
    IEnumerator IE_FreezeMiniGame()
    {
        // One WaitForEndOfFrame is created and reused for every poll instead of allocating a new
        // one per frame.
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        while (Singleton<MiniGamesManager>.Instance.WaitingForInput)
        {
            yield return wait;
        }
        Singleton<MiniGamesManager>.Instance.HideFader();
        Singleton<GameController>.Instance.redTapController.SetJumpButtonState(true);
        Singleton<GameController>.Instance.redTapController.SetComboButtonState(comboButtonState);
        Singleton<GameController>.Instance.redTapController.SetAttackButtonState(true);
        Singleton<GameController>.Instance.pauseManager.SetInteractable(true);
        Singleton<GameController>.Instance.PauseGame(false);
        sd.freezeTutorialShowed = true;
        Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
        Singleton<GameSettings>.Instance.SaveAll();

        yield return new WaitForSeconds(1.5f, true);

        freezeScale.PlayReverse(reset: true);
    }

    /// <summary>
    /// Jump listener for the cage hint: unsubscribes itself, restores attack and the saved combo
    /// state, unpauses and saves the cage flag. The panel shrinks after the 1.5 s tween delay.
    /// </summary>
    private void CageMiniGameClicked()
    {
        Singleton<GameController>.Instance.redTapController.jump.onClick.RemoveListener(new UnityEngine.Events.UnityAction(CageMiniGameClicked));
        Singleton<GameController>.Instance.redTapController.SetAttackButtonState(true);
        Singleton<GameController>.Instance.redTapController.SetComboButtonState(comboButtonState);
        Singleton<MiniGamesManager>.Instance.HideFader();
        Singleton<GameController>.Instance.pauseManager.SetInteractable(true);
        cageScale.delay = 1.5f;
        cageScale.PlayReverse(reset: true);
        Singleton<GameController>.Instance.PauseGame(false);
        sd.cageTutorialShowed = true;
        Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
        Singleton<GameSettings>.Instance.SaveAll();
    }

    /// <summary>
    /// Tesla hint: waits one frame before pausing, then polls each frame while the mini-game is
    /// active. After that it unpauses, stops forced updates, restores jump and combo, shrinks the
    /// panel after 1.5 s and saves the tesla flag.
    /// </summary>
    private IEnumerator IE_TeslaMiniGame()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        yield return wait;
        Singleton<GameController>.Instance.PauseGame(true);
        while (Singleton<MiniGamesManager>.Instance.IsActive)
        {
            yield return wait;
        }
        Singleton<GameController>.Instance.PauseGame(false);
        Singleton<MiniGamesManager>.Instance.SetForceUpdate(false);
        Singleton<MiniGamesManager>.Instance.HideFader();
        Singleton<GameController>.Instance.redTapController.SetJumpButtonState(true);
        Singleton<GameController>.Instance.redTapController.SetComboButtonState(comboButtonState);
        Singleton<GameController>.Instance.pauseManager.SetInteractable(true);
        teslaScale.delay = 1.5f;
        teslaScale.PlayReverse(reset: true);
        sd.teslaTutorialShowed = true;
        Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
        Singleton<GameSettings>.Instance.SaveAll();
    }

    /// <summary>
    /// Claim listener for the chest step: reports MenuChest completion and sets the flag that the
    /// chest checker waits on.
    /// </summary>
    private void OpenChest()
    {
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuChest));
        isChestOpened = true;

        IDSEventLogManager.instance.Tutorial("Open_box", "", "");
    }

    /// <summary>
    /// One-shot listener on area 1's first cell: unsubscribes itself and reports MenuTourney1
    /// completion.
    /// </summary>
    private void Area1CellClicked()
    {
        a1Cell1.onClick.RemoveListener(new UnityEngine.Events.UnityAction(Area1CellClicked));
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuTourney1));

        IDSEventLogManager.instance.Tutorial("Island_1_First_Pass", "", "");
    }

    /// <summary>
    /// Ends the area-win view by restoring the menu bar, currency bar and canvasMenu parent. It
    /// reports MenuTourneyWon and enters the consumables step.
    /// </summary>
    public void AreaWonClicked()
    {
        
        tourneyWinScale.PlayReverse(reset: true);
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<UIMenuBar>.Instance.Show();
        RestoreParent(canvasMenu);


        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuTourneyWon));
        StartCoroutine(this.SetTutorialMenuState(TutorialManager.MenuTutorialState.consumablesStep));


    }

    /// <summary>
    /// Ends the next-area step by re-enabling scrolling and the bars and clearing the fader. It
    /// reports MenuNextArea and enters the reward chest step.
    /// </summary>
    public void NextAreaClicked()
    {
        
        mapScroll.enabled = true;
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        nextAreaScale.PlayReverse(reset: true);
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<UIMenuBar>.Instance.Show();
        RestoreParent(canvasMenu);
        isActive = false;
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuNextArea));
        StartCoroutine(this.SetTutorialMenuState(TutorialManager.MenuTutorialState.rewardAreaChest));

    }

    /// <summary>
    /// Moves the upgrade hint onto the upgrade screen. It swaps the lifted material from the unit
    /// card to the upgrade screen, re-enables the list scroll, presses the unit's upgrade button
    /// and shows the next marker.
    /// </summary>
    public void UpgradeClicked()
    {
        upgradeStepGO.SetActive(false);
        upgradeScale.PlayReverse(reset: true);
        SetRenderQueueState(upgradeScreenMaterial, true);
        SetRenderQueueState(Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).upgradeableUnit.queueMaterial, false);
        Singleton<GameSettings>.Instance.activeUpgradeScreenTutorial = true;
        Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).scrollRect.enabled = true;
        Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).upgradeableUnit.upgradeButton.onClick.Invoke();
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
        upgradeScreenStepGO.SetActive(true);
        upgradeScreenStepTextGO.SetActive(true);
        upgradeScreenClickAnimation.Play();
        IDSEventLogManager.instance.Tutorial("Gold_upgrade", "", "");
    }

    /// <summary>
    /// Ends the upgrade tutorial: returns the fader to z 0 after the -290 used for the unit hints,
    /// clears the overlay and bars, lowers the upgrade screen material and performs the coin
    /// upgrade.
    /// </summary>
    public void UpgradeScreenBuyClicked()
    {
        Vector3 temp = fader.transform.localPosition;
        temp.z = 0;
        fader.transform.localPosition = temp;
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
        upgradeScreenStepGO.SetActive(false);
        upgradeScreenScale.PlayReverse(reset: true);
        RestoreParent(canvasMenu);
        SetRenderQueueState(upgradeScreenMaterial, false);
        Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).UpgradeWithCoins();
        isActive = false;
    }

    /// <summary>
    /// Hides the combo marker and turns back on the jump and attack buttons that the fight checker
    /// turned off for the prompt.
    /// </summary>
    public void ComboClicked()
    {
        comboStepGO.SetActive(false);
        comboScale.PlayReverse(reset: true);
        Singleton<GameController>.Instance.redTapController.SetJumpButtonState(true);
        //Attack
        Singleton<GameController>.Instance.redTapController.SetAttackButtonState(true);
    }

    /// <summary>
    /// Clears the overlay and hands control to the menu bar's challenges action.
    /// </summary>
    public void ChallengeClicked()
    {
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        isActive = false;
        challengeStepGO.SetActive(false);
        challengeScale.PlayReverse(reset: true);
        Singleton<UIMenuBar>.Instance.OnChallengesClicked();
    }

    /// <summary>
    /// Clears the overlay and hands control to the menu bar's multiplayer action.
    /// </summary>
    public void MultiplayerClicked()
    {
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        isActive = false;
        multiplayerStepGO.SetActive(false);
        multiplayerScale.PlayReverse(reset: true);
        Singleton<UIMenuBar>.Instance.OnMultiplayerClicked();
    }

    /// <summary>
    /// Opens area 1's consumables popup with ConsumablesClosed as its close callback, which starts
    /// the next-area step. It also restores the bars and parent.
    /// </summary>
    public void ConsumablesClicked()
    {
        Singleton<GameSettings>.Instance.SelectArea(1);
        Singleton<PopupManager>.Instance.ShowConsumablesPopup(1, new System.Action(ConsumablesClosed));
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        consumablesStepGO.SetActive(false);
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<UIMenuBar>.Instance.Show();
        RestoreParent(canvasMenu);
    }

    public void ConsumablesClosed()
    {
        StartCoroutine(this.SetTutorialMenuState(TutorialManager.MenuTutorialState.nextAreaStep));
    }

    /// <summary>
    /// Clears the area-defeated overlay and restores the bars, back button and canvasMenu parent.
    /// </summary>
    public void AreaDefeatedClicked()
    {
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        areaDefeatedScale.PlayReverse(reset: true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<UIMenuBar>.Instance.Show();
        RestoreParent(canvasMenu);
        isActive = false;
    }

    /// <summary>
    /// Ends the reward chest step, then triggers area 1's reward chest and reports MenuRewardArea.
    /// </summary>
    public void RewardAreaClicked()
    {
        rewardAreaStepGO.SetActive(false);
        rewardAreaStepTextGO.SetActive(false);
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        mapScroll.enabled = true;
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<UIMenuBar>.Instance.Show();
        RestoreParent(canvasMenu);
        isActive = false;
        ResetRenderQueues();
        // When area 2's first cell is outside the main camera's view, the next-area hint is
        // parented under area 1, shown, and handed to GameSettings.
        if(!Functions.IsVisibleFrom((Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[2].cells[0].GetComponent<RectTransform>(), Camera.main))
        {
            nextAreaHintGO.transform.SetParent((Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[1].transform);
            nextAreaHintGO.SetActive(true);
            Singleton<GameSettings>.Instance.activeNextAreaHintGO = nextAreaHintGO;
        }
        (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap).areas[1].OnAreaGenerateRewardChestClicked();
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuRewardArea));

        IDSEventLogManager.instance.TutorialIsland1("Island1_box", "", "");
    }

    /// <summary>
    /// Clears the boss overlay, then opens the boss cell of area 1 if its boss is playable, else
    /// area 2's, the same choice UpdateBossTutorial made.
    /// </summary>
    public void BossClicked()
    {
        bossStepGO.SetActive(false);
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        Singleton<UIMenuBar>.Instance.Show();
        RestoreParent(canvasMenu);
        isActive = false;
        ResetRenderQueues();
        var areasss = (Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap);
        if(areasss.areas[1].IsBossPlayable)
            areasss.areas[1].OnAreaBossCellClicked();
        else
            areasss.areas[2].OnAreaBossCellClicked();
    }

    /// <summary>
    /// Clears the leaderboard overlay and opens the score leaderboard through the menu bar.
    /// </summary>
    public void LeaderboardClicked()
    {
        leaderboardStepGO.SetActive(false);
        faderAlpha.PlayReverse(reset: true);
        faderImage.raycastTarget = false;
        Singleton<UIMenuBar>.Instance.SetButtonsInteractable(true);
        Singleton<CurrencyBar>.Instance.SetVisibility(true, false);
        isActive = false;
        ResetRenderQueues();
        Singleton<UIMenuBar>.Instance.OnScoreLeaderboardClicked();
    }

    

    /// <summary>
    /// Puts every highlightable material this class knows back to queue 3000. Steps call it before
    /// lifting their own set, and OnDestroy calls it too.
    /// </summary>
    private void ResetRenderQueues()
    {
        SetRenderQueueState(freeChestMaterial, false);
        SetRenderQueueState(tourney1Images, pop: false);
        SetRenderQueueState(tourney1Texts, pop: false);
        SetRenderQueueState(tourney1Particles, pop: false);
        SetRenderQueueState(tourney2Images, pop: false);
        SetRenderQueueState(tourney2Texts, pop: false);
        SetRenderQueueState(tourney2Particles, pop: false);
        SetRenderQueueState(tourneyWinImages, pop: false);
        SetRenderQueueState(tourneyWinTexts, pop: false);
        SetRenderQueueState(consumablesImages, pop: false);
        SetRenderQueueState(consumablesTexts, pop: false);
        SetRenderQueueState(consumablesParticles, false);
        SetRenderQueueState(rewardAreaImages, pop: false);
        SetRenderQueueState(rewardAreaTexts, pop: false);
        SetRenderQueueState(rewardAreaParticles, pop: false);
        SetRenderQueueState(bossMaterial, false);
        SetRenderQueueState(bossMaterial2, false);
        SetRenderQueueState(leaderboardMaterial, false);
        SetRenderQueueState(challengeMaterial, false);
        SetRenderQueueState(multiplayerMaterial, false);
    }

    /// <summary>
    /// Sets each image's material to null, which makes a UI Image fall back to its default
    /// material.
    /// </summary>
    private void ClearMaterial(Image[] images)
    {
        for (int i = 0; i < images.Length; i++)
        {
            images[i].material = null;
        }
    }

    /// <summary>
    /// Render queue changes are made on the materials themselves, so they are reset here rather
    /// than left at 4000 after this object is gone.
    /// </summary>
    private void OnDestroy()
    {
        this.ResetRenderQueues();
    }

    /// <summary>
    /// pop true gives queue 4000 (Overlay) and false gives 3000 (Transparent), so lifted materials
    /// draw after, and over, the fader. A null material is ignored.
    /// </summary>
    private void SetRenderQueueState(Material mat, bool pop = false)
    {
        int queue = pop ? 4000 : 3000;
        if (mat != null)
            mat.renderQueue = queue;
    }

    /// <summary>
    /// Skips a null array and any image that has no material or uses its defaultMaterial. The
    /// default UI material is shared by all images that use it, so re-queuing it would affect far
    /// more than the highlighted images.
    /// </summary>
    private void SetRenderQueueState(Image[] images, bool pop = false)
    {
        int queue = pop ? 4000 : 3000;
        if (images != null)
        {
            for (int i = 0; i < images.Length; i++)
            {
                if(images[i].material != null && images[i].material != images[i].defaultMaterial)
                    images[i].material.renderQueue = queue;
            }
        }
    }

    /// <summary>
    /// Sets the queue on each text's material; only a null array is skipped.
    /// </summary>
    private void SetRenderQueueState(Text[] texts, bool pop = false)
    {
        int queue = pop ? 4000 : 3000;
        if (texts != null)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].material.renderQueue = queue;
            }
        }
    }

    /// <summary>
    /// Sets the queue on the particle system's material; a null system is ignored.
    /// </summary>
    private void SetRenderQueueState(UIParticleSystem particles, bool pop = false)
    {
        int queue = pop ? 4000 : 3000;
        if (particles != null)
            particles.material.renderQueue = queue;
    }

    /// <summary>
    /// Moves this object under the given canvas, resets its scale to 1 and passes 0 for all four
    /// values to Functions.SetRect on myRect.
    /// </summary>
    private void RestoreParent(Transform canvas)
    {
        this.transform.SetParent(canvas);
        this.transform.localScale = Vector3.one;
        Functions.SetRect(myRect, 0f, 0f, 0f, 0f);
    }
}
