/*
 * Drives an archer unit: every frame it updates accumulated damage, counts up the jump cooldown
 * and sets the weapon lean from the active controller, while input callbacks trigger jumps, shots
 * and combos. In online matches the owning client acts locally and mirrors jumps, shots, combos
 * and death to the other clients through Photon RPCs; offline the same methods run directly. Owner
 * shots send the projectile's pose and velocities so remote copies match it. On death the held
 * projectile is dropped and the body eases back to an upright rotation over about one second.
 */
using ExitGames.Client.Photon;
using System.Collections;
using UnityEngine;

/// <summary>
/// Handles the movement of the character.
/// </summary> 
public class Archer : BaseUnit
{
    bool isAttackPressed = false;

    /// <summary>
    /// Seconds counted while the animator allows a jump; Jump needs more than 0.15 and resets it to
    /// 0.
    /// </summary>
    private float jumpTimeout = 0;
    private Transform handPivot;

    float debugAnimTime = 0.0f;
    float targetLerp = 0;
    void SetAttack(int target)
    {
        targetLerp = target;
    }

    void Awake()
    {
        base.Awake();
    }
    void Update()
    {
        // Runs before the early return, so damage is still processed while dead, inactive or
        // paused.
        UpdateAccumulatedDamage();

        if (isDead || !isActive || GameStateManager.GamePaused.Value)
            return;

        base.Update();

        // The cooldown only advances while a jump is allowed, so time spent mid-air does not
        // count.
        if (myAnimatorManager.CanJump())
            jumpTimeout += Time.deltaTime;

        //Check if the controller is not the tap and change the value of the lean angle on the weapon.
        if (controllerType == ControllerType.ArrWalk || controllerType == ControllerType.JoyWalk || controllerType == ControllerType.JoyWalkSwing)
            myWeapon.leanAngle = myAnimatorManager.GetIdleLean();
        else
            myWeapon.leanAngle = Singleton<TapControllerManager>.Instance.GetActualTapController().moveX;
    }

    public void DoCombo()
    {
        // Only the owner broadcasts; on remote copies isMine is false, so the received call does
        // not echo back.
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && photonView.isMine)
            photonView.RPC("OnComboPress", PhotonTargets.Others);

        myAnimatorManager.SetWalkSpeed(0);

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.comboActivate, loop: false, pitch: 1);
        Haptics.FireSelectionFeedback();

        ResetComboTimeout(activeComboIndex);
        combos.StartCombo(activeComboIndex);

        if (team == Team.Player)
        {
            Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.combos_used++;
            Singleton<GameSettings>.Instance.gameAnalyticsData.match_data.combos_used++;
        }
        else
        {
            Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.combos_used_against++;
            Singleton<GameSettings>.Instance.gameAnalyticsData.match_data.combos_used_against++;
        }

        usedCombo = true;
    }

    //Make the archer jump.
    [PunRPC]
    void Jump()
    {
        // At 60 fps the 0.15 s cooldown is roughly nine or ten frames after landing or the
        // previous jump.
        if (jumpTimeout > 0.15f && MyAnimatorManager.CanJump())
        {
            PlayJumpStartSound();

            // Reflecting across a downward normal negates only the y component, e.g. (1, 0.2, 0)
            // becomes (1, -0.2, 0).
            Vector3 v = Vector3.Reflect(jumpDirBone.right, Vector3.down);

            v = SetSaltoBlend(v, false);

            // Horizontal push is widened and mirrored for facing, e.g. x = 0.4 becomes 0.7, or
            // -0.7 when looking left.
            v.x *= 1.75f;
            v.x *= isLookingLeft? -1 : 1;

            // This controller discards the bone-based direction: lastMove = 1 gives (0.65, 1, 0).
            if (controllerType == ControllerType.JoyWalkSwing) {
                v = new Vector3(lastMove * 0.65f, 1, 0);
            }

            // Normalizing fixes the direction's length, and multiplying by mass makes the impulse
            // change velocity by jumpForce × 1.2 regardless of mass.
            myRigidbody.AddForce(v.normalized * myRigidbody.mass * jumpForce * 1.2f, ForceMode.Impulse);
            jumpTimeout = 0;

            if (myAnimatorManager.GetIdleLean() != 0.0f)
                myWeapon.SetLastDir();

            myAnimatorManager.PlayJumpAnimation();

            myWeapon.jumping = true;
        }
    }

    [PunRPC]
    protected sealed override void Die()
    {
        /* Check if a player was killed before in the match */
        if (Singleton<UnitManager>.Instance.SomebodyDead()) 
            return;

        // Owner-only broadcast, as in DoCombo, so remote copies receiving Die do not resend it.
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && photonView.isMine)
            photonView.RPC("Die", PhotonTargets.Others);

        base.Die();

        myWeapon.DropProjectile();
        StartCoroutine(DieUpdate());
    }

    IEnumerator DieUpdate()
    {
        float t = 0;

        while (t < 1)
        {
            t += Time.deltaTime;

            // Each frame lerps from the current rotation, so it closes in faster than linearly;
            // Quaternion.Lerp clamps t, so the final pass, with t at or above 1, lands exactly on
            // identity.
            myTransform.localRotation = Quaternion.Lerp(myTransform.localRotation, Quaternion.identity, t);

            // Waits one frame between steps.
            yield return 0;
        }
    }

    public override void OnJumpPress()
    {
        // The minigame is notified before the dead or blocked check, so it receives the input even
        // then.
        Singleton<MiniGamesManager>.Instance.Interact(MiniGamesManager.InputType.jump, 0);
        if (isDead || blockedTouches)
            return;

        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
        {
            // The owner targets All, including itself, so its own Jump also runs through the RPC;
            // non-owners ignore the press.
            if (photonView.isMine)
                photonView.RPC("Jump", PhotonTargets.All);
        }
        else
            Jump();
    }

    public override void OnAttackPress()
    {
        Singleton<MiniGamesManager>.Instance.Interact(MiniGamesManager.InputType.attack, 0);
        if (isDead || blockedTouches)
            return;
        
        if (CanAttack())
        {
            ResetAttackTimeout();

            if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && photonView.isMine)
            {
                // The owner fires locally, then sends the resulting projectile state so others
                // rebuild the same shot via FireWeaponRPC.
                Projectile p = FireWeapon();
                photonView.RPC("FireWeaponRPC", PhotonTargets.Others, p.transform.position, p.transform.rotation, p.MyRigidbody.velocity, p.MyRigidbody.angularVelocity);
            }
            else
                FireWeapon();

            myAnimatorManager.PlayAttackAnimation(string.Empty);
        }
    }
    public override void OnAttackRelease()
    {
        isAttackPressed = false;
    }

    [PunRPC]
    public override void OnComboPress()
    {
        if (isDead || blockedTouches)
            return;

        if (CanCombo())
        {
            // Runs on both the owner and remote copies; only the owner forwards it, and each side
            // rechecks CanCombo.
            if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && photonView.isMine)
                photonView.RPC("OnComboPress", PhotonTargets.Others);

            myAnimatorManager.SetWalkSpeed(0);

            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.comboActivate, loop: false, pitch: 1);
            Haptics.FireSelectionFeedback();

            ResetComboTimeout(activeComboIndex);
            combos.StartCombo(activeComboIndex);

            // The player team counts as combos used, the other team as combos against, at round and match
            // level.
            if (team == Team.Player)
            {
                Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.combos_used++;
                Singleton<GameSettings>.Instance.gameAnalyticsData.match_data.combos_used++;
            }
            else
            {
                Singleton<GameSettings>.Instance.gameAnalyticsData.round_data.combos_used_against++;
                Singleton<GameSettings>.Instance.gameAnalyticsData.match_data.combos_used_against++;
            }

            usedCombo = true;
        }
    }

    /// <summary>
    /// The lean argument is used only for walk-type controllers on a non-owner client; otherwise
    /// lean comes from the animator's idle lean or the tap controller's moveX.
    /// </summary>
    public Projectile FireWeapon(float lean = 0.0f)
    {
        // Otro mando se lo pasa fijo
        if (controllerType == ControllerType.ArrWalk || controllerType == ControllerType.JoyWalk || controllerType == ControllerType.JoyWalkSwing)
        {
            if(Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !photonView.isMine)
                return myWeapon.FireProjectile(lean);
            else
                return myWeapon.FireProjectile(myAnimatorManager.GetIdleLean());
        }
        else
        {
            float out_moveX;
            out_moveX = Singleton<TapControllerManager>.Instance.GetActualTapController().moveX;
            return myWeapon.FireProjectile(out_moveX);
        }
    }

    [PunRPC]
    public void FireWeaponRPC(Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angular)
    {
        // Lean 0 is enough because the position, rotation and velocities are overwritten with the
        // owner's values right after.
        Projectile p = myWeapon.FireProjectile(0f);
        p.transform.position = pos;
        p.transform.rotation = rot;

        p.MyRigidbody.velocity = velocity;
        p.MyRigidbody.angularVelocity = angular;

        myAnimatorManager.PlayAttackAnimation(string.Empty);
    }
}
