/*
 * Wraps the object's Animator so gameplay code can fire named triggers and query states by name.
 * Every Play method goes through SetTrigger, which drops requests after death. If layer 0 is in
 * Combo when a trigger is set, SetTrigger first starts fading layer 1 back up. Awake wraps the
 * controller in an AnimatorOverrideController when canOverride is set, and PlayComboAnimation
 * depends on that wrapper to put a clip into the "Combo2" slot. It then fades layer 1 out through
 * UpdateAttackWeight, and RestoreWeight fades it back. SetRigidbody supplies the body that CanWalk
 * reads.
 */
using UnityEngine;
using System.Collections;

public class BasicAnimatorManager : MonoBehaviour {
    /// <summary>
    /// Captured in Awake before OverrideController replaces the animator's controller with a
    /// wrapper.
    /// </summary>
    RuntimeAnimatorController originalController;

    Animator myAnimator;
    /// <summary>
    /// Each string must match a trigger, float or bool parameter name in the animator controller.
    /// </summary>
    const string deadTrigger = "DeadTrigger";
    const string walkForwardTrigger = "WalkForwardTrigger";
    const string walkBackwardsTrigger = "WalkBackwardsTrigger";
    const string attackTrigger = "AttackTrigger";
    const string idleTrigger = "IdleTrigger";
    const string jumpTrigger = "JumpTrigger";
    const string jumpEndTrigger = "JumpEndTrigger";
    const string attackBlend = "AttackBlend";
    const string walkSpeed = "WalkSpeed";
    const string swingSpeed = "SwingSpeed";
    const string trampolineTrigger = "TrampolineTrigger";
    const string barrelTrigger = "BarrelTrigger";
    const string teslaTrigger = "TeslaTrigger";
    const string teslaTriggerMirror = "TeslaMirrorTrigger";
    const string cageTrigger = "CageTrigger";
    const string cageTriggerMirror = "CageMirrorTrigger";
    const string freezeTrigger = "FreezeTrigger";
    const string freezeTriggerMirror = "FreezeMirrorTrigger";
    const string freezeSpeed = "FreezeSpeed";

    const string introTrigger = "IntroTrigger";
    const string injuredTrigger = "InjuredTrigger";
    const string injuredToIdleTrigger = "InjuredToIdleTrigger";
    const string roarTrigger = "RoarTrigger";
    const string isLevitating = "IsLevitating";
    const string idleLevitateTrigger = "IdleLevitateTrigger";

    /// <summary>
    /// State names are compared through AnimatorStateInfo.IsName, always on layer 0.
    /// </summary>
    const string introState = "Intro";
    const string idleState = "Idle";
    const string idleLevitateState = "IdleLevitate";
    const string idleCenterState = "IdleCenter";
    const string barrelRollState = "BarrelRoll";
    const string jumpState = "Jump";
    const string jumpLoopState = "JumpLoop";
    const string jumpEndState = "JumpEnd";
    const string comboState = "Combo";

    const string trampolineState = "Trampoline";
    const string walkForwardState = "WalkForward";
    const string walkBackwardsState = "WalkBackwards";
    const string levitateBackwardsState = "LevitateBackwards";
    const string levitateForwardState = "LevitateForward";

    const string injuredStartState = "InjuredStart";
    const string injuredLoopState = "InjuredLoop";
    const string injuredEndState = "InjuredEnd";
    const string roarState = "Roar";

    const string teslaState = "Tesla";
    const string teslaMirrorState = "TeslaMirror";

    const string attackState = "Attack";

    const string idleLean = "IdleLean";
    const string comboTrigger = "ComboTrigger";
    const string idleCenterTrigger = "IdleCenterTrigger";

    const string move = "Move";

    /// <summary>
    /// Hashed once at construction, so SetWalkSpeed and SetMove set their parameters by ID instead
    /// of by string.
    /// </summary>
    int walkSpeedID = Animator.StringToHash(walkSpeed);
    int moveID = Animator.StringToHash(move);

    Rigidbody myRigidbody;

    /// <summary>
    /// While true, SetUpperLayerWeight does nothing and SetWalkSpeed stops writing the leg layer's
    /// weight.
    /// </summary>
    bool isUpperLayerDisabled = false;

    public Animator MyAnimator {
        get {
            return myAnimator;
        }
    }

    bool isDead = false;

    /// <summary>
    /// Read only in Awake, so it has to be set in the inspector to take effect.
    /// </summary>
    public bool canOverride = true;

    /// <summary>
    /// Index of the layer whose weight SetWalkSpeed ties to walk speed.
    /// </summary>
    int legLayer = 2;

    public int LegLayer {
        get {
            return legLayer;
        }
        set {
            legLayer = value;
        }
    }

    /// <summary>
    /// Handle to the fade started by RestoreWeight, kept so a new call can stop the running fade
    /// first.
    /// </summary>
    Coroutine rwCoroutine;

    /// <summary>
    /// Selects the Idle trigger when true and the IdleCenter trigger when false in
    /// PlayIdleAnimation.
    /// </summary>
    bool isNormalIdle = true;

    void Awake () {
        myAnimator = GetComponent <Animator> ();
        originalController = myAnimator.runtimeAnimatorController;
        if (canOverride) {
            OverrideController ();
        }
        // Advances the animator by one frame's time right away, so the controller set above has
        // been evaluated before other scripts query states.
        myAnimator.Update (Time.deltaTime);
    }

    /// <summary>
    /// Wraps the current controller in an override controller with no replacements, so clips can
    /// later be swapped by slot name without changing the base controller.
    /// </summary>
    void OverrideController () {
        RuntimeAnimatorController runtimeAnimatorController = myAnimator.runtimeAnimatorController;
        AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController ();
        animatorOverrideController.runtimeAnimatorController = runtimeAnimatorController;
        myAnimator.runtimeAnimatorController = animatorOverrideController;
    }

    void SetTrigger (string triggerName) {
		// This check comes before the isDead test, so a trigger fired during Combo restarts the
		// layer 1 fade even when the trigger itself is then dropped.
		if (myAnimator.GetCurrentAnimatorStateInfo (0).IsName (comboState)) {
			RestoreWeight ();
		}
        // After PlayDieAnimation, every trigger request is ignored; nothing in this class clears
        // isDead.
        if (isDead) {
            return;
        }
        myAnimator.SetTrigger (triggerName);
    }

    public void PlayIdleAnimation () {
        if (isNormalIdle) {
            SetTrigger (idleTrigger);    
        }
        else {
            SetTrigger (idleCenterTrigger);
        }
    }

    public void PlayIdleLevitationAnimation () {
        SetTrigger (idleLevitateTrigger);
    }

    public void PlayJumpAnimation () {
        SetTrigger (jumpTrigger);
    }

    public void PlayJumpEndAnimation () {
        SetTrigger (jumpEndTrigger);    
    }

    public void PlayDieAnimation () {
        // The trigger is set before isDead becomes true, otherwise SetTrigger would drop the death
        // trigger itself.
        SetTrigger (deadTrigger);
        isDead = true;
        myAnimator.SetBool ("IsDead", true);
    }

    /// <summary>
    /// The index is appended to the base name, so "2" fires "AttackTrigger2" and the default empty
    /// string fires "AttackTrigger".
    /// </summary>
    public void PlayAttackAnimation (string index = "") {
        SetTrigger (attackTrigger + index);
    }
		
    public void SetAttackBlend (float blend) {
        myAnimator.SetFloat (attackBlend, blend);
    }

    public void SetUpperLayerWeight (float w) {
        if (isUpperLayerDisabled) {
            return;
        }
		// Layer 1 is the layer that the combo fade coroutines drive through this method.
		myAnimator.SetLayerWeight (1, w);
    }

    /// <summary>
    /// The weight drops to zero at once; EnableUpperLayer only clears the flag, so layer 1 stays at
    /// zero until something writes its weight again.
    /// </summary>
    public void DisableUpperLayer () {
        isUpperLayerDisabled = true;
        myAnimator.SetLayerWeight (1, 0f);
    } 

    public void EnableUpperLayer () {
        isUpperLayerDisabled = false;
    }

    public void PlayTrampolineAnimation () {
        SetTrigger (trampolineTrigger);    
    }

    public void PlayBarrelAnimation () {
        SetTrigger (barrelTrigger);    
    }

    public void PlayWalkForwardAnimation () {
        SetTrigger (walkForwardTrigger);    
    }

    public void PlayWalkBackwardsAnimation () {
        SetTrigger (walkBackwardsTrigger);    
    }


    public void PlayTeslaAnimation (bool mirrored) {
        SetTrigger (mirrored ? teslaTriggerMirror : teslaTrigger);    
    }

    public void PlayCageAnimation (bool mirrored) {
        SetTrigger (mirrored ? cageTriggerMirror : cageTrigger);    
    }

    public void PlayFreezeAnimation (bool mirrored) {
        SetTrigger (mirrored ? freezeTriggerMirror : freezeTrigger);    
    }

    public void PlayIdleCenterAnimation () {
        SetTrigger (idleCenterTrigger);    
    }

    public void PlayInjuredAnimation () {
        SetTrigger (injuredTrigger);    
    }

    public void PlayInjuredToIdleAnimation () {
        SetTrigger (injuredToIdleTrigger);    
    }

    public void PlayRoarAnimation () {
        SetTrigger (roarTrigger);    
    }

    /// <summary>
    /// When levitation is switched off and IdleLevitate is not the current state, the IdleLevitate
    /// trigger is fired as well.
    /// </summary>
    public void SetLevitate (bool state) {
        myAnimator.SetBool (isLevitating, state);
        if (!state && !IsIdleLevitationPlaying ()) {
            PlayIdleLevitationAnimation ();
        }
    }

    /// <summary>
    /// The same value drives the WalkSpeed parameter and the leg layer weight; for example, 0.5
    /// gives half walk speed and a half-weighted leg layer.
    /// </summary>
    public void SetWalkSpeed (float s) {
		myAnimator.SetFloat (walkSpeedID, s);
		if (!isUpperLayerDisabled) {
        	myAnimator.SetLayerWeight (legLayer, s);
		}
    }

    public void SetMove (float x) {
        myAnimator.SetFloat (moveID, x);
    }

    /// <summary>
    /// Jumping is allowed from the ground and movement states only. It is refused while a
    /// transition into Jump is already running, so one jump request is not repeated during the
    /// blend.
    /// </summary>
    public bool CanJump () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        AnimatorStateInfo newState = myAnimator.GetNextAnimatorStateInfo (0);
        bool currentState = asi.IsName (idleState) || asi.IsName (idleCenterState) || asi.IsName (barrelRollState)
            || asi.IsName (walkForwardState) || asi.IsName (walkBackwardsState)
            || asi.IsName (levitateForwardState) || asi.IsName (levitateBackwardsState);
        return !newState.IsName (jumpState) && currentState;
    }

    public bool CanAttack () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (jumpState) || asi.IsName (jumpLoopState)
            || asi.IsName (idleState) || asi.IsName (barrelRollState) || asi.IsName (idleLevitateState);
    }

    /// <summary>
    /// Also counts the frames where the animator is still transitioning into Jump.
    /// </summary>
    public bool IsJumping () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (jumpState) || asi.IsName (jumpLoopState)
            || asi.IsName (jumpState) || myAnimator.GetNextAnimatorStateInfo (0).IsName (jumpState);
    }
        
    /// <summary>
    /// Returns true in any state once the rigidbody's X position is frozen. The rigidbody is read
    /// only when no listed state matches, and then SetRigidbody must already have been called.
    /// </summary>
    public bool CanWalk () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return (asi.IsName (idleState) || asi.IsName (idleCenterState)
            || asi.IsName (walkForwardState) || asi.IsName (walkBackwardsState)
            || (myRigidbody.constraints & RigidbodyConstraints.FreezePositionX) != 0);
    }

    public bool CanRotate () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        // Rotation is blocked only in the three injured states.
        return !asi.IsName (injuredStartState) && !asi.IsName (injuredLoopState) && !asi.IsName (injuredEndState);
    }

    public bool CanRoar () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (idleState);
    }

    public bool IsWalkingForward () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (walkForwardState) || myAnimator.GetNextAnimatorStateInfo (0).IsName (walkForwardState);
    }

    public bool IsWalkingBackwards () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (walkBackwardsState) || myAnimator.GetNextAnimatorStateInfo (0).IsName (walkBackwardsState);
    }

    public bool IsLevitatingForward () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (levitateForwardState) || myAnimator.GetNextAnimatorStateInfo (0).IsName (levitateForwardState);
    }

    public bool IsLevitatingBackwards () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (levitateBackwardsState) || myAnimator.GetNextAnimatorStateInfo (0).IsName (levitateBackwardsState);
    }

    public bool IsInjured () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (injuredStartState) || asi.IsName (injuredLoopState);
    }

    public bool IsRolling () {
        return myAnimator.GetCurrentAnimatorStateInfo (0).IsName (barrelRollState);
    }

    public bool IsJumpLooping () {
        return myAnimator.GetCurrentAnimatorStateInfo (0).IsName (jumpLoopState);
    }

    public bool IsTeslaLooping () {
        return myAnimator.GetCurrentAnimatorStateInfo (0).IsName (teslaState) || myAnimator.GetCurrentAnimatorStateInfo (0).IsName (teslaMirrorState);
    }

    public bool IsIdleAnimationPlaying () {
        AnimatorStateInfo asi = myAnimator.GetCurrentAnimatorStateInfo (0);
        return asi.IsName (idleState) || asi.IsName (idleCenterState);
    }

    public bool IsIdleLevitationPlaying () {
        return myAnimator.GetCurrentAnimatorStateInfo (0).IsName (idleLevitateState);
    }

    public bool IsTrampolineAnimationPlaying () {
        return myAnimator.GetCurrentAnimatorStateInfo (0).IsName (trampolineState);
    }

    public bool IsPerformingCombo () {
        return myAnimator.GetCurrentAnimatorStateInfo (0).IsName (comboState);
    }

    public float GetIdleLean () {
        return myAnimator.GetFloat (idleLean);
    }

    public void SetSwingSpeed (float s) {
        myAnimator.SetFloat (swingSpeed, s);
    }

    public void SetFreezeSpeed (float s) {
        myAnimator.SetFloat (freezeSpeed, s);    
    }

    public void PlayIntroAnimation () {
        SetTrigger (introTrigger);    
    }

    public void PlayComboAnimation (AnimationClip animClip) {
        // The controller must already be an AnimatorOverrideController, as set up by
        // OverrideController.
        AnimatorOverrideController anim = myAnimator.runtimeAnimatorController as AnimatorOverrideController;
        // When the clip already fills Combo2, no new override is built and the combo starts at
        // once.
        if (anim["Combo2"] == animClip) {
            SetTrigger (comboTrigger);
            // This fade of layer 1 down to zero is not stored in rwCoroutine, so RestoreWeight
            // cannot stop it.
            StartCoroutine (UpdateAttackWeight (0));
            return;
        }
        // The base controller is detached from the old override and rewrapped with the clip in
        // Combo2. The old override is destroyed only after the animator has switched to the new
        // one.
        RuntimeAnimatorController ac = anim.runtimeAnimatorController;
        anim.runtimeAnimatorController = null;
        AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController ();
        animatorOverrideController.runtimeAnimatorController = ac;
        animatorOverrideController ["Combo2"] = animClip;
        myAnimator.runtimeAnimatorController = animatorOverrideController;
        SetTrigger (comboTrigger);
        StartCoroutine (UpdateAttackWeight (0));
        Destroy (anim);
    }

    /// <summary>
    /// Stops any running restore fade before starting another, so two fades never push the weight
    /// in the same direction at once.
    /// </summary>
    public void RestoreWeight () {
        if (rwCoroutine != null) {
            StopCoroutine (rwCoroutine);
        }
        rwCoroutine = StartCoroutine (UpdateAttackWeight (1));
    }

    /// <summary>
    /// Fades layer 1 at 3 units per second, so the fade takes about a third of a second. A target
    /// of 0 starts t at 1 and lowers it, and any other target starts t at 0 and raises it. The loop
    /// ends once t leaves 0..1, after passing that out-of-range value (for example -0.02) to
    /// SetUpperLayerWeight.
    /// </summary>
    public IEnumerator UpdateAttackWeight (float target) {
        float t = 1 - target;
        while (true) {
            t += target == 0 ? -Time.deltaTime * 3f : Time.deltaTime * 3f;
            SetUpperLayerWeight (t);
            if (t < 0 || t > 1) {
                break;
            }
            yield return new WaitForEndOfFrame ();
        }
        // Cleared when the fade ends, so RestoreWeight does not stop a coroutine that has already
        // finished.
        rwCoroutine = null;
    }

    public void SetAnimatorController (RuntimeAnimatorController rac) {
        // Assigns the new base controller and then wraps it again, so PlayComboAnimation can still
        // cast the controller to an override.
        myAnimator.GetComponent <Animator> ().runtimeAnimatorController = rac;
        OverrideController ();
    }

    public void SetRigidbody (Rigidbody r) {
        myRigidbody = r;
    }
}
