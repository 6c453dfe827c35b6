/*
 * Provides touch controls for one player. When enabled, it finds its jump, attack and combo
 * buttons by child name, and once the game has started it forwards button presses to the
 * controlled unit. Each physics step turns left/right hold state into a smoothed horizontal input.
 * Each frame it fills the attack and combo buttons from the unit's timeouts, and the combo button
 * lights its effects and plays a sound when it becomes full. If no unit is set, the movement step
 * looks one up.
 */
using CnControls;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TapController : MonoBehaviour
{
    /// <summary>
    /// OnEnable overwrites these fields by child lookup, so inspector values for them do not
    /// survive enabling.
    /// </summary>
    [Serializable]
    public struct CustomButtonRef
    {
        public Button button;
        public Transform buttonTransform;
        public Image transparentImage;
        public Image filledImage;
        public Image glowImage;
        public ParticleSystem sparkParticle;
        public ParticleSystem glowParticle;
        public ParticleSystem bangParticle;
    }

    public GameObject buttonsContainer;
    public ControllerType controllerType;
    
    private Team controlledTeam;
    [HideInInspector]
    public BaseUnit controlledUnit;

    public CustomButtonRef comboButton;
    public CustomButtonRef attackButton;
    public Transform jumpButton;
    public Button jump;

    private SensitiveJoystick joystick;
    public AnimationCurve fillInCurve;

    [Header("Only In Testing")]
    public GameObject comboButtonTest;

    /// <summary>
    /// The largest combo timeout seen so far, starting at 1, serves as the full-scale value for the
    /// fill; it only ever grows.
    /// </summary>
    float maxTimeoutValue = 1;
    /// <summary>
    /// Starts true, so the first frame whose fill is below 1 runs the not-ready branch and dims the
    /// combo button.
    /// </summary>
    bool wasActive = true;

    float maxAttackTimeoutValue = 1;

    [HideInInspector]
    public float moveX;
    [HideInInspector]
    public float moveY;
    bool left;
    bool right;
    /// <summary>
    /// The button handlers set left and right; correct means moveX should drift back to 0 after a
    /// release.
    /// </summary>
    bool correct = true;

    public void Awake()
    {
        // Hides the button container and resets input through SetButtonsActiveState.
        SetButtonsActiveState(false);
    }

    public void SetControlledUnit(BaseUnit u)
    {
        controlledUnit = u;
    }

    void OnEnable()
    {
        // ------------- Common -------------
        jumpButton = Functions.FindDeepChild(transform, "JumpButton");

        if (jumpButton)
        {
            jump = jumpButton.GetComponent<Button>();
        }

        // ------------- Attack -------------
        attackButton.buttonTransform = Functions.FindDeepChild(transform, "AttackButton");
        // Passing true includes inactive children, so the button is found even while it is hidden.
        attackButton.button = attackButton.buttonTransform.GetComponentInChildren<Button>(true);
        attackButton.transparentImage = attackButton.buttonTransform.GetComponent<Image>();
        attackButton.filledImage = attackButton.buttonTransform.Find("FilledButton").GetComponent<Image>();
        // ------------- Combo -------------
        comboButton.buttonTransform = Functions.FindDeepChild(transform, "ComboButton");
        comboButton.glowImage = Functions.FindDeepChild(transform, "ComboGlow").GetComponent<Image>();

        if (comboButton.glowImage)
        {
            comboButton.glowImage.enabled = false;
        }
        comboButton.button = comboButton.buttonTransform.GetComponentInChildren<Button>(true);
        comboButton.transparentImage = comboButton.buttonTransform.GetComponent<Image>();
        comboButton.filledImage = comboButton.buttonTransform.Find("FilledButton").GetComponent<Image>();
        comboButton.sparkParticle = comboButton.buttonTransform.Find("SparkParticle").GetComponent<ParticleSystem>();
        comboButton.glowParticle = comboButton.buttonTransform.Find("GlowParticle").GetComponent<ParticleSystem>();
        comboButton.bangParticle = comboButton.buttonTransform.Find("BangParticle").GetComponent<ParticleSystem>();

        if (joystick == null)
        {
            // The joystick is cached once; GetJoystickBase also looks it up if it is needed before
            // this runs.
            joystick = GetComponentInChildren<SensitiveJoystick>();
        }
        moveX = 0f;
        moveY = 0f;
    }

    void Update()
    {
        UpdateComboButton();
        UpdateAttackButton();
    }

    void FixedUpdate()
    {
        // Movement runs on the physics step and uses fixedDeltaTime, so the ramp rate follows the
        // fixed timestep.
        UpdateMovement();
    }

    private void UpdateMovement()
    {
        if (controlledUnit == null)
        {
            // Only a player-team controller searches: first GameController.Player, else the first
            // Player-team BaseUnit found. The step returns even when a unit is found, so movement
            // begins on the next step.
            if (controlledTeam == Team.Player)
            {
                if (GameController.Instance != null && GameController.Instance.Player != null)
                {
                    controlledUnit = GameController.Instance.Player;
                }
                else
                {
                    BaseUnit[] all = FindObjectsOfType<BaseUnit>();
                    if (all != null)
                    {
                        for (int a = 0; a < all.Length; a++)
                        {
                            if (all[a].team == Team.Player)
                            {
                                controlledUnit = all[a];
                                break;
                            }
                        }
                    }
                }
            }
            return;
        }

        // moveX is clamped and sent to the unit before it is updated, so the unit receives the
        // previous step's value; the clamp also limits values written into the public field.
        moveX = Mathf.Clamp(moveX, -1f, 1f);
        controlledUnit.Move(moveX);
        if (left)
        {
            // At 3 per second, with a 0.02 s step, each step changes moveX by 0.06, so going from
            // 0 to -1 takes about 17 steps. Left wins if both directions are held.
            moveX -= Time.fixedDeltaTime * 3f;
            if (moveX <= -1)
            {
                moveX = -1;
            }
        }
        else if (right)
        {
            moveX += Time.fixedDeltaTime * 3f;
            if (moveX >= 1)
            {
                moveX = 1;
            }
        }
        else if (correct)
        {
            if (moveX > 0)
            {
                moveX -= Time.fixedDeltaTime * 3f;
                if (moveX <= 0)
                {
                    moveX = 0;
                    correct = false;
                }
            }
            else
            {
                moveX += Time.fixedDeltaTime * 3f;
                if (moveX >= 0)
                {
                    moveX = 0;
                    correct = false;
                }
            }
        }
    }

    private void UpdateComboButton()
    {
        if (controlledUnit != null)
        {
            float timeout = controlledUnit.ComboTimeout;
            if (timeout > maxTimeoutValue)
            {
                maxTimeoutValue = timeout;
            }
            // Fill is curve(1 - timeout/max); for example, with max 4 and timeout 1 it is
            // curve(0.75). The button counts as ready only if the curve reaches 1.
            comboButton.filledImage.fillAmount = fillInCurve.Evaluate(1 - timeout / maxTimeoutValue);

            if (!wasActive && comboButton.filledImage.fillAmount >= 1)
            {
                wasActive = true;
                // wasActive is set even when the button is hidden, so a combo that becomes ready
                // while hidden plays no burst or sound. SetComboButtonState restores only the glow
                // image.
                if (comboButton.buttonTransform.gameObject.activeInHierarchy)
                {
                    Functions.EnableEmission(comboButton.sparkParticle, true);
                    Functions.EnableEmission(comboButton.glowParticle, true);
                    comboButton.glowImage.enabled = true;
                    Functions.SetColorAlpha(comboButton.filledImage, 1);
                    // Simulate(0, true, true) rewinds the burst to its start so Play shows it from
                    // the beginning.
                    comboButton.bangParticle.Simulate(0, true, true);
                    comboButton.bangParticle.Play();
                    AudioManager.Instance.PlayEffect(AudioGame.Instance.comboReady, false, 1);
                }
            }
            else if (wasActive && comboButton.filledImage.fillAmount < 1)
            {
                wasActive = false;
                Functions.EnableEmission(comboButton.sparkParticle, false);
                Functions.EnableEmission(comboButton.glowParticle, false);
                comboButton.glowImage.enabled = false;
                Functions.SetColorAlpha(comboButton.filledImage, 0.35f);
            }
        }
    }

    private void UpdateAttackButton()
    {
        if (controlledUnit != null)
        {
            float timeout = controlledUnit.AttackTimeout;
            if (timeout > maxAttackTimeoutValue)
            {
                maxAttackTimeoutValue = timeout;
            }
            // The attack fill is linear, with no curve; its maximum grows in the same way as the
            // combo maximum.
            attackButton.filledImage.fillAmount = 1 - timeout / maxAttackTimeoutValue;
        }
    }

    /// <summary>
    /// Zeroes input, releases both directions (which sets correct) and sends a zero move, so the
    /// unit stops at once instead of on the next physics step.
    /// </summary>
    public void Reset()
    {
        if (joystick)
        {
            joystick.Reset();
        }
        moveX = moveY = 0;

        ButtonLeftUp();
        ButtonRightUp();
        if (controlledUnit == null)
        {
            return;
        }

        controlledUnit.Move(moveX);
    }

    public void AllOnJumpPress()
    {
        // Presses before GameStateManager.GameStarted are dropped.
        if (GameStateManager.GameStarted)
        {
            controlledUnit.OnJumpPress();
        }
    }

    public void AllOnAttackPress()
    {
        if (GameStateManager.GameStarted)
        {
            controlledUnit.OnAttackPress();
        }
    }

    public void AllOnAttackRelease()
    {
        if (GameStateManager.GameStarted)
        {
            controlledUnit.OnAttackRelease();
        }
    }

    public void OnComboPress()
    {
        if (GameStateManager.GameStarted)
        {
            controlledUnit.OnComboPress();
        }
    }

    public void DoComboPressInTest()
    {
        // Acts only when the unit is an Archer, and skips the GameStarted check that OnComboPress
        // has.
        Archer a = controlledUnit as Archer;

        if (a != null)
        {
            a.DoCombo();
        }
    }

    public void SetButtonsActiveState(bool state)
    {
        // Input is reset only when a container is assigned.
        if (buttonsContainer)
        {
            Reset();
            buttonsContainer.SetActive(state);
        }
    }

    public void SetAttackButtonState(bool state)
    {
        attackButton.buttonTransform.gameObject.SetActive(state);
    }

    public void SetJumpButtonState(bool state)
    {
        jumpButton.gameObject.SetActive(state);
    }

    public void SetComboButtonState(bool state)
    {
        comboButton.buttonTransform.gameObject.SetActive(state);
        // Showing the button restores the glow only when the combo is already ready; hiding it
        // always turns the glow off.
        if (state && wasActive)
        {
            comboButton.glowImage.enabled = state;
        }
        else if (!state)
        {
            comboButton.glowImage.enabled = state;
        }
    }

    public void ButtonLeft()
    {
        // A press also stops the return-to-zero drift until the matching release.
        left = true;
        correct = false;
    }

    public void ButtonLeftUp()
    {
        left = false;
        correct = true;
    }

    public void ButtonRight()
    {
        right = true;
        correct = false;
    }
    public void ButtonRightUp()
    {
        right = false;
        correct = true;
    }

    public Transform GetJoystickBase()
    {
        if (joystick == null)
        {
            joystick = GetComponentInChildren<SensitiveJoystick>();
        }
        return joystick.JoystickBase.rectTransform;
    }
}
