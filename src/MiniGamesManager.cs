/*
 * Runs three timed trap mini games (cage, tesla and freeze) on a UI overlay, one at a time. A
 * shared progress value drives their bars and decides success. ActivateMiniGame resets state for
 * the chosen type, moves tap effects onto the matching input control and may start a tutorial with
 * a fader. Interact feeds player input in, and Update advances timers, redraws the UI and closes
 * the game on timeout or success; the trap's BreakFree is called only on success.
 * SetWaitingForInput and SetForceUpdate let outside code hold a game open until the player acts
 * and keep it running while the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniGamesManager : Singleton<MiniGamesManager>
{
    public enum InputType
    {
        jump,
        attack,
        joystick
    }

    [Header("Cage Trap")]
    public GameObject cage;
    public Image cageBarProgress;
    /// <summary>
    /// The bar colour at full progress; the cage bar lerps from red to this colour as progress goes
    /// from 0 to 1.
    /// </summary>
    private Color green = new Color(0.41960785f, 0.9019608f, 0.2509804f, 1f);
    public RectTransform cageTapParticles;

    [Header("Tesla Trap")]
    public GameObject tesla;
    public RectTransform teslaProgress;
    public RectTransform arrow;
    public ParticleSystem teslaTapParticles;
    public RectTransform teslaTapParticlesRect;

    [Header("Freeze Trap")]
    public GameObject freeze;
    public RectTransform progressLeft;
    public RectTransform progressRight;
    public RectTransform arrowsRect;
    public GameObject arrowLeft;
    public GameObject arrowRight;
    public TweenPosition arrowLeftTP;
    public TweenPosition arrowRightTP;
    public TweenAlpha arrowLeftTA;
    public TweenAlpha arrowRightTA;

    [Header("Misc")]
    public TweenAlpha faderAlpha;
    public TweenState faderState;

    /// <summary>
    /// True only from ActivateMiniGame until the game closes in Update or DeactivateMiniGames is
    /// called; Interact and the game branch of Update do nothing while it is false.
    /// </summary>
    private bool isActive;
    public bool IsActive { get { return isActive; } }
    private bool isCompleted;
    private MiniGame currentGame;

    private Vector3 position;
    private float timer;
    private float duration;

    /// <summary>
    /// The meaning depends on the game. For cage it is the bar fill (0 to 1), raised by taps. For
    /// tesla it is the half-width of the hit zone as a fraction of 100 units. For freeze it is the
    /// fill of the side currently being pushed, moving toward target.
    /// </summary>
    private float progress;
    private float target;
    /// <summary>
    /// Either -1 or 1. In tesla it is the direction the arrow moves; in freeze it is the side to
    /// push, where -1 shows the left arrow and 1 the right arrow.
    /// </summary>
    private int direction;
    private int lastDirection;
    /// <summary>
    /// In tesla it records whether the arrow is inside the hit zone; in freeze it marks that the
    /// current side has reached 95% of target.
    /// </summary>
    private bool canSwitch;

    /// <summary>
    /// Set by any Interact call on an active game and cleared at the end of each active Update, so
    /// the freeze drain applies only on frames with no input.
    /// </summary>
    private bool isInteracting;
    private bool isFaderActive;

    private BaseObstacle activeTrap;

    public GameTutorialManager tutorialManager;
    private bool forceUpdateGame;
    private bool waitingForInput;
    public bool WaitingForInput { get { return waitingForInput; } }
    /// <summary>
    /// Seconds left before Interact accepts input; set by SetWaitingForInput and counted down in
    /// Update.
    /// </summary>
    private float waitingDelay;

    private void Update()
    {
        // SetForceUpdate lets the mini game and the input delay keep running while the game is
        // paused; a successful freeze push clears the flag again.
        if (GameStateManager.GamePaused.Value && !forceUpdateGame) return;

        // The delay counts down only on frames that get past the pause check, so while paused
        // without force it stays where it is.
        if (waitingDelay > 0f)
        {
            waitingDelay -= Time.deltaTime;
        }

        if (isActive)
        {
            switch (currentGame)
            {
                case MiniGame.cage:
                    timer += Time.deltaTime;

                    cageBarProgress.color = Color.Lerp(Color.red, green, progress);
                    Vector2 val = cageBarProgress.rectTransform.sizeDelta;
                    // The full bar is 225 units wide; for example, progress 0.4 gives a width of
                    // 90.
                    val.x = 225 * progress;
                    cageBarProgress.rectTransform.sizeDelta = val;

                    // On timeout the panel closes without freeing the trap; only a full bar frees
                    // it.
                    if (timer >= duration || progress >= 1)
                    {
                        isActive = false;
                        // The game is already inactive here, and cage is just a resting value for
                        // currentGame.
                        currentGame = MiniGame.cage;

                        // The tap particles were moved under the jump button on activation; moving
                        // them back under cage means they hide with the panel.
                        cageTapParticles.parent = cage.transform;
                        cage.GetComponent<TweenScale>().PlayForward(true);
                        cage.GetComponent<TweenAlpha>().PlayForward(true);
                        cage.GetComponent<TweenState>().PlayForward(true);
                        cage.GetComponentInChildren<UIFollow>(true).objectToFollow = null;

                        if (progress >= 1f && activeTrap)
                        {
                            (activeTrap as CageTrap).BreakFree(false);
                        }
                    }

                    // The drain empties a full bar in 2 × duration seconds. It runs after the end
                    // check, so the frame on which a tap fills the bar still sees progress of at
                    // least 1.
                    progress -= Time.deltaTime / (duration * 2);
                    progress = Mathf.Clamp(progress, 0f, 1f);

                    break;
                case MiniGame.tesla:
                    timer += Time.deltaTime;

                    if (!isCompleted)
                    {
                        // The hit zone widens linearly with time. With duration 2, at timer 1
                        // progress is about 0.05 + 1 / 1.95 ≈ 0.56, a zone of ±56 units. Progress
                        // reaches 1 at timer 0.95 × (duration − 0.05).
                        progress = 0.05f + timer / (duration - 0.05f);
                        Vector2 val2 = teslaProgress.sizeDelta;
                        val2.x = 225 * progress;
                        teslaProgress.sizeDelta = val2;

                        // The arrow sweeps at 375 units per second and bounces between −100 and
                        // 100, snapping to the edge it overshot before reversing.
                        position.x += Time.deltaTime * 375 * direction;
                        if (position.x < -100f || position.x > 100f)
                        {
                            position.x = direction * 100;
                            direction = direction * -1;
                        }
                        arrow.anchoredPosition = new Vector2(position.x, arrow.anchoredPosition.y);
                    }

                    // Tracking entry and exit means one particle is emitted each time the arrow
                    // enters the zone, rather than on every frame it stays inside.
                    if (!canSwitch)
                    {
                        if (arrow.anchoredPosition.x > progress * -100f && arrow.anchoredPosition.x < progress * 100f)
                        {
                            canSwitch = true;
                            teslaTapParticles.Emit(1);
                        }
                    }
                    if (canSwitch)
                    {
                        if (arrow.anchoredPosition.x < progress * -100f || arrow.anchoredPosition.x > progress * 100f)
                        {
                            canSwitch = false;
                        }
                    }

                    // While waitingForInput is set the game cannot close, even after timeout, so a
                    // held game stays open until a hit clears the flag.
                    if (timer >= duration || isCompleted)
                    {
                        if (!waitingForInput)
                        {
                            isActive = false;
                            currentGame = MiniGame.cage;
                            teslaTapParticlesRect.parent = tesla.transform;
                            tesla.GetComponent<TweenScale>().PlayForward(true);
                            tesla.GetComponent<TweenAlpha>().PlayForward(true);
                            tesla.GetComponent<TweenState>().PlayForward(true);
                            tesla.GetComponent<UIFollow>().objectToFollow = null;

                            // Only a hit unpauses the game through GameController and frees the
                            // trap; a timeout just closes the panel.
                            if (isCompleted)
                            {
                                Singleton<GameController>.Instance.PauseGame(false);

                                if (activeTrap)
                                {
                                    (activeTrap as TeslaTrap).BreakFree(false);
                                }
                            }
                        }
                    }

                    break;
                case MiniGame.freeze:
                    // Unlike cage and tesla, the freeze timer stops while waiting for input.
                    if (!waitingForInput)
                    {
                        timer += Time.deltaTime;
                    }
                    if (!isInteracting)
                    {
                        // Without input this frame, the active side drains at 0.1 per second.
                        progress -= Time.deltaTime / 10f;
                    }

                    if (direction == -1)
                    {
                        // The inactive side eases toward the empty width of −20 by 20% per frame.
                        // A lerp factor of 1 sets the active side straight to −20 + progress ×
                        // 160; for example, progress 0.5 gives 60.
                        progressRight.sizeDelta = new Vector2(Mathf.Lerp(progressRight.sizeDelta.x, -20, 0.2f), progressRight.sizeDelta.y);
                        progressLeft.sizeDelta = new Vector2(Mathf.Lerp(progressLeft.sizeDelta.x, -20 + (progress * 160), 1), progressLeft.sizeDelta.y);
                        // Arrows are toggled only when their state changes, so their tweens
                        // restart once per side switch rather than every frame.
                        if (!arrowLeft.activeSelf)
                        {
                            arrowLeft.SetActive(true);
                            arrowLeftTA.PlayForward(true);
                            arrowLeftTP.PlayForward(true);
                        }
                        if (arrowRight.activeSelf)
                        {
                            arrowRight.SetActive(false);
                        }
                    }
                    else if (direction == 1)
                    {
                        progressRight.sizeDelta = new Vector2(Mathf.Lerp(progressRight.sizeDelta.x, -20 + (progress * 160), 1), progressRight.sizeDelta.y);
                        progressLeft.sizeDelta = new Vector2(Mathf.Lerp(progressLeft.sizeDelta.x, -20, 0.2f), progressLeft.sizeDelta.y);
                        if (arrowLeft.activeSelf)
                        {
                            arrowLeft.SetActive(false);
                        }
                        if (!arrowRight.activeSelf)
                        {
                            arrowRight.SetActive(true);
                            arrowRightTA.PlayForward(true);
                            arrowRightTP.PlayForward(true);
                        }
                    }

                    // As in tesla, waitingForInput holds the game open; on success the trap is
                    // freed, but the game is not unpaused here.
                    if (timer >= duration || isCompleted)
                    {
                        if (!waitingForInput)
                        {
                            isActive = false;
                            currentGame = MiniGame.cage;
                            // The arrows go back from the joystick base to the freeze panel so
                            // they hide with it.
                            arrowsRect.parent = freeze.transform;
                            arrowLeft.SetActive(false);
                            arrowRight.SetActive(false);
                            freeze.GetComponent<TweenScale>().PlayForward(true);
                            freeze.GetComponent<TweenAlpha>().PlayForward(true);
                            freeze.GetComponent<TweenState>().PlayForward(true);
                            freeze.GetComponentInChildren<UIFollow>(true).objectToFollow = null;

                            if (isCompleted)
                            {
                                if (activeTrap)
                                {
                                    (activeTrap as FreezeTrap).BreakFree(false);
                                }
                            }
                        }
                    }

                    break;
            }

            isInteracting = false;
        }
    }

    public void Interact(InputType type, int dir = 0)
    {
        // Input is dropped while the game is inactive or the delay from SetWaitingForInput is
        // still running.
        if (!isActive || waitingDelay > 0) return;

        // This is set before the type checks, so even input the current game ignores stops the
        // freeze drain for this frame.
        isInteracting = true;

        switch (currentGame)
        {
            case MiniGame.cage:
                if (type == InputType.jump)
                {
                    // Each jump adds duration / 24. For example, duration 3 gives 0.125 per tap
                    // against a drain of 1/6 per second, so about 8 quick taps fill the bar.
                    progress += duration / 2 / 12;

                    if (waitingForInput)
                    {
                        waitingForInput = false;
                    }
                }
                break;
            case MiniGame.tesla:
                if (type == InputType.attack)
                {
                    // This is the same zone test Update uses: a hit inside ±progress × 100
                    // completes the game, and a miss adds a shock to the trap while the game goes
                    // on.
                    if (arrow.anchoredPosition.x > progress * -100f && arrow.anchoredPosition.x < progress * 100f)
                    {
                        isCompleted = true;
                        if (waitingForInput)
                        {
                            waitingForInput = false;
                        }
                    }
                    else
                    {
                        if (activeTrap)
                        {
                            (activeTrap as TeslaTrap).AddShock();
                        }
                    }
                }
                break;
            case MiniGame.freeze:
                if (type != InputType.joystick) return;

                if (dir == direction)
                {
                    // A push counts only when dir matches direction, and each push moves progress
                    // a quarter of the way to target, so it approaches target without passing it.
                    // For example, from 0.15 toward 0.25, eight pushes give about 0.24, just above
                    // the 0.2375 threshold (ignoring the drain).
                    progress = Mathf.Lerp(progress, target, 0.25f);
                }

                if (progress > target * 0.95f)
                {
                    canSwitch = true;
                    if (waitingForInput)
                    {
                        waitingForInput = false;
                        forceUpdateGame = false;
                    }
                }
                // Because progress stays below target, completion needs target above 1, which
                // takes at least four switches of 0.15 to 0.25 each, starting from 0.25.
                if (progress >= 1)
                {
                    isCompleted = true;
                }

                if (canSwitch && !isCompleted)
                {
                    canSwitch = false;
                    // After a switch the new side starts again at 0.15, the goal rises and the
                    // required side flips.
                    progress = 0.15f;
                    target += Random.Range(0.15f, 0.25f);
                    direction *= -1;
                }
                break;
        }
    }

    public void SetForceUpdate(bool state)
    {
        forceUpdateGame = state;
    }

    /// <summary>
    /// The delay also blocks Interact until it has counted down in Update.
    /// </summary>
    public void SetWaitingForInput(bool state, float inputDelay = 0f)
    {
        waitingForInput = state;
        waitingDelay = inputDelay;
    }

    /// <summary>
    /// Tap particles and arrows were moved onto the input controls when a game started; moving them
    /// back under their panels before hiding keeps them from staying visible on those controls.
    /// </summary>
    public void DeactivateMiniGames()
    {
        isActive = false;
        if (cage != null && cageTapParticles != null)
        {
            cageTapParticles.parent = cage.transform;
            cage.SetActive(false);
        }
        if (tesla != null && teslaTapParticlesRect != null)
        {
            teslaTapParticlesRect.parent = tesla.transform;
            tesla.SetActive(false);
        }
        if (freeze != null && arrowsRect != null)
        {
            arrowsRect.parent = freeze.transform;
            freeze.SetActive(false);
        }
        if (arrowLeft != null)
        {
            arrowLeft.SetActive(false);
        }
        if (arrowRight != null)
        {
            arrowRight.SetActive(false);
        }

        HideFader();
    }

    public void HideFader()
    {
        // The isFaderActive guard makes the fade-out play only once for each time ActivateMiniGame
        // showed the fader.
        if (isFaderActive && faderAlpha != null && faderState != null)
        {
            isFaderActive = false;
            faderAlpha.PlayReverse(true);
            faderState.PlayForwardFromStart();
        }
    }

    public void ActivateMiniGame(MiniGame type, float duration, BaseObstacle bo = null)
    {
        isActive = true;
        currentGame = type;
        activeTrap = bo;
        this.duration = duration;

        // && binds tighter than ||, so the tutorial starts only when the flag for this particular
        // type is still unset; this method does not set those flags.
        if (!Singleton<GameSettings>.Instance.saveData.freezeTutorialShowed && type == MiniGame.freeze ||
            !Singleton<GameSettings>.Instance.saveData.teslaTutorialShowed && type == MiniGame.tesla ||
            !Singleton<GameSettings>.Instance.saveData.cageTutorialShowed && type == MiniGame.cage)
        {
            tutorialManager.ActivateMiniGameTutorial(type);

            isFaderActive = true;
            faderAlpha.gameObject.SetActive(true);
            faderState.Stop();
            faderAlpha.PlayForward(true);
        }

        switch (type)
        {
            case MiniGame.cage:
                timer = 0f;
                progress = 0f;
                Vector2 val = cageBarProgress.rectTransform.sizeDelta;
                val.x = 0f;
                cageBarProgress.rectTransform.sizeDelta = val;
                cage.SetActive(true);
                // The tap particles move under the jump button and are centred on it, so the
                // effect appears on the control the cage responds to.
                cageTapParticles.parent = Singleton<GameController>.Instance.redTapController.jumpButton;
                cageTapParticles.anchoredPosition = Vector2.zero;
                // The panel follows the trap's transform, or follows nothing when no trap is
                // given.
                cage.GetComponentInChildren<UIFollow>(true).objectToFollow = bo != null ? bo.MyTransform : null;
                // Resetting the tweens lets the PlayForward calls at the end of the game play the
                // exit from its start.
                cage.GetComponent<TweenScale>().ResetToStart();
                cage.GetComponent<TweenAlpha>().ResetToStart();
                cage.GetComponent<TweenState>().ResetToStart();
                break;
            case MiniGame.tesla:
                timer = 0f;
                // The arrow starts moving in a random direction, from a random integer x between
                // −100 and 99 that is set below.
                direction = Random.value < 0.5f ? -1 : 1;
                progress = 0.05f;
                isCompleted = false;
                Vector2 val2 = teslaProgress.sizeDelta;
                // 11.25 is 225 × 0.05, which matches the starting progress.
                val2.x = 11.25f;
                teslaProgress.sizeDelta = val2;
                tesla.SetActive(true);
                teslaTapParticlesRect.parent = Singleton<GameController>.Instance.redTapController.attackButton.buttonTransform;
                teslaTapParticlesRect.anchoredPosition = Vector2.zero;
                tesla.GetComponent<UIFollow>().objectToFollow = bo != null ? bo.MyTransform : null;
                tesla.GetComponent<TweenScale>().ResetToStart();
                tesla.GetComponent<TweenAlpha>().ResetToStart();
                tesla.GetComponent<TweenState>().ResetToStart();

                position = new Vector2(Random.Range(-100, 100), 0);
                arrow.anchoredPosition = new Vector2(position.x, arrow.anchoredPosition.y);
                break;
            case MiniGame.freeze:
                timer = 0f;
                // The first required push is opposite the stick's current x: holding left (moveX <
                // 0) asks for right (1), and anything else, including 0, asks for left.
                direction = Singleton<GameController>.Instance.redTapController.moveX < 0f ? 1 : -1;
                progress = 0.15f;
                target = 0.25f;
                isCompleted = false;
                freeze.SetActive(true);
                arrowsRect.parent = Singleton<GameController>.Instance.redTapController.GetJoystickBase();
                arrowsRect.anchoredPosition = Vector2.zero;
                freeze.GetComponentInChildren<UIFollow>(true).objectToFollow = bo != null ? bo.MyTransform : null;
                freeze.GetComponent<TweenScale>().ResetToStart();
                freeze.GetComponent<TweenAlpha>().ResetToStart();
                freeze.GetComponent<TweenState>().ResetToStart();

                if (direction == -1)
                {
                    // The starting width is −20 + 140 × 0.15 = 1.
                    progressLeft.sizeDelta = new Vector2(-20 + (140 * progress), progressLeft.sizeDelta.y);
                    progressRight.sizeDelta = new Vector2(-20, progressRight.sizeDelta.y);

                    arrowLeft.SetActive(true);
                    arrowLeftTA.PlayForward(true);
                    arrowLeftTP.PlayForward(true);
                    arrowRightTA.Reset();
                    arrowRightTP.Reset();
                    arrowRight.SetActive(false);
                }
                else
                {
                    progressRight.sizeDelta = new Vector2(-20 + (140 * progress), progressRight.sizeDelta.y);
                    progressLeft.sizeDelta = new Vector2(-20, progressLeft.sizeDelta.y);

                    arrowLeftTA.Reset();
                    arrowLeftTP.Reset();
                    arrowLeft.SetActive(false);
                    arrowRight.SetActive(true);
                    arrowRightTA.PlayForward(true);
                    arrowRightTP.PlayForward(true);
                }
                break;
        }
    }
}
