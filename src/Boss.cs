/*
 * Drives a boss opponent on top of BaseUnit, with its own attack timing, injury and levitation
 * logic. SetBossValues fills the attack sequence, delays and hit thresholds from level data, and
 * Start reads the area's boss level and attaches a Bot. Each Update counts hits toward an injured
 * pause and plays a roar once the roar count is reached. When the attack timer expires, it plays a
 * random melee animation if the player is within meleeDistance, and otherwise the next entry of
 * the looping attack sequence, rising or landing first as that entry needs. Animation events call
 * the public methods for projectiles, special attacks, the injury loop sound and intro audio.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boss : BaseUnit {
    [Header("Special Attacks")]
    public BossSpecialAttack[] specialAttacks;
    
    [Header("Sounds")]
    public AudioItem introSound;
    public AudioItem jumpSound;
    public AudioItem jumpEndSound;
    public AudioItem roarSound;
    public AudioItem deathSound;
    public AudioItem recoverSound;
    public AudioItem injuredStartSound;
    public AudioItem injuredLoopSound;

    bool isJumping = false;
    float jumpTimeout = 0;

    float injuredTimer;
    int injureLoop;

    int loopSoundTick = 0;
    /// <summary>
    /// Nothing in this class raises the roar count, so it reaches hitRoarCount only through this
    /// setter; Update resets it to 0 after each roar.
    /// </summary>
    public int CurrentRoarCount {
        get { return currentRoarCount; }
        set { currentRoarCount = value; }
    }

    int hitInjuryCount;
    float hitInjuredTimeout;
    int hitRoarCount;
    /// <summary>
    /// Attack indices parsed by SetBossValues. Update walks them in order and wraps to the start,
    /// so the list must hold at least one entry before the first non-melee attack.
    /// </summary>
    List<int> attackSequence = new List<int>();
    public List<int> meeleeAnimIndex = new List<int>();
    public List<int> rangedAnimIndex = new List<int>();
    /// <summary>
    /// Attack indices that play while levitating; IE_DoAttack lifts or lowers the boss to match
    /// before playing any index.
    /// </summary>
    public List<int> levitateAnimIndex = new List<int>();
    float attackMinDelay, attackMaxDelay;
    int currentAttackIndex;
    int currentHitInjuryCount;
    int currentRoarCount;
    float currentHitInjuredTimeout;

    public float meleeDistance = 1.0f;

    Transform handPivot;

    bool skippedIntro;
    int myLevel;
    Bot myBot;

    AudioSource myAudio;

    WaitForEndOfFrame wait = new WaitForEndOfFrame();

    float debugAnimTime;
    public Bot MyBot {
        get { return myBot; }
    }

    void Awake() {
        base.Awake();
        isBoss = true;
        myAudio = GetComponent<AudioSource>();
    }

    void Start() {
        base.Start();
        myAnimatorManager.LegLayer = 1;
        CameraShake.Instance.Shake(0.35f);

        myLevel = GameSettings.Instance.Area.bossLevel;
        myBot = gameObject.AddComponent<Bot>();
        // The bot level is twice the area's boss level, so boss level 2 gives bot level 4. A level
        // 0 boss's bot is also barred from jumping.
        myBot.GetComponent<BotSelector>().SetBotLevel(myLevel * 2);
        if (myLevel == 0)
            myBot.CanJump = false;

        // attackTimer starts 0.5 s short of randomTime, so the first attack comes about half a
        // second after Start, once the animator allows it.
        randomTime = Random.Range(attackMinDelay, attackMaxDelay);
        attackTimer = randomTime - 0.5f;
    }

    float targetLerp;
    void SetAttack(int target) {
        targetLerp = target;
    }

    float attackTimer, randomTime;
    void Update() {
        if (isDead || !isActive || blockedTouches || GameStateManager.GamePaused.Value) return;
        if (Input.GetKeyDown(KeyCode.F)) {
            debugAnimTime = Time.time;
        }
        base.Update();
        // While injured, the timer ticks down and the rest of Update is skipped, which freezes the
        // roar, jump and attack timers. On the frame it expires, the recover animation plays, the
        // hit window is cleared and Update carries on.
        if (injuredTimer > 0) {
            injuredTimer -= Time.deltaTime;
            if (injuredTimer <= 0) {
                AudioManager.Instance.PlayEffect(recoverSound);
                myAnimatorManager.PlayInjuredToIdleAnimation();
                currentHitInjuredTimeout = 0;
            }
            else return;
        }


        if (currentRoarCount >= hitRoarCount && myAnimatorManager.CanRoar()) {
            currentRoarCount = 0;
            AudioManager.Instance.PlayEffect(roarSound);
            myAnimatorManager.PlayRoarAnimation();
        }

        // Once a hit has been counted, the window timer runs, and passing hitInjuredTimeout drops
        // the count, so hitInjuryCount hits must land inside that window. Example: a count of 3
        // with a delay of 2 needs three hits within about 2 s.
        if (currentHitInjuryCount > 0) {
            currentHitInjuredTimeout += Time.deltaTime;
        }

        if (currentHitInjuredTimeout > hitInjuredTimeout) {
            currentHitInjuryCount = 0;
            currentHitInjuredTimeout = 0;
        }

        // Only time during which the animator allows jumping is counted, and Jump needs more than
        // 0.15 s of it.
        if (myAnimatorManager.CanJump())
            jumpTimeout += Time.deltaTime;

        attackTimer += Time.deltaTime;
        if (attackTimer > randomTime && myAnimatorManager.CanAttack()) {
            bool performed = false;
            // Melee is tried first and needs melee indices, a melee weapon and the player within
            // meleeDistance; otherwise the next sequence entry is used.
            if (meeleeAnimIndex.Count > 0 && myWeapon.meelee != null && Vector3.Distance(myTransform.position, CameraControl.Instance.Player.MyTransform.position) <= meleeDistance) {
                int index = meeleeAnimIndex[Random.Range(0, meeleeAnimIndex.Count)];
                myAnimatorManager.PlayAttackAnimation(index.ToString());

                myWeapon.MeleeAttack();
                performed = true;
            }
            if (!performed) {
                int index = attackSequence[currentAttackIndex];
                DoAttack(index);
                performed = true;
            }
            // performed is always true here, so every expiry resets the timer, draws a new delay
            // and advances the sequence index, even after a melee attack. Example: sequence 2-5-7
            // plays indices 2, 5 and 7, then 2 again.
            if (performed) {
                attackTimer = 0;
                randomTime = Random.Range(attackMinDelay, attackMaxDelay);
                currentAttackIndex++;
                if (currentAttackIndex > attackSequence.Count - 1) {
                    currentAttackIndex = 0;
                }
            }
        }
    }

    void ChangeHeight(bool instant = false) {
        StartCoroutine(IE_ChangeHeight(instant));
    }

    /// <summary>
    /// Toggles levitation relative to isLevitating at call time. After an animator lead-in (0.4 s
    /// up, 0.25 s down, none when instant), it lerps currentHeightOffset over about 0.5 s, or 0.25
    /// s when instant. Going up makes the rigidbody 100 times heavier, turns gravity off and
    /// freezes Y before the lerp; landing undoes these only after the lerp, so the two mass changes
    /// pair up. isLevitating flips only at the end, so a second call made meanwhile reads the old
    /// value and heads the same way.
    /// </summary>
    IEnumerator IE_ChangeHeight(bool instant = false) {
        bool targetLevitate = !isLevitating;
        myAnimatorManager.SetLevitate(targetLevitate);
        if (!instant)
            yield return new WaitForSeconds(targetLevitate ? 0.4f : 0.25f);
        float targetOffset = 0.0f;
        if (targetLevitate) {
            targetOffset = heightOffset;
            myAnimatorManager.DisableUpperLayer();
            myRigidbody.mass *= 100.0f;
            myRigidbody.useGravity = false;
            myRigidbody.constraints |= RigidbodyConstraints.FreezePositionY;
        }
        else {
            myAnimatorManager.EnableUpperLayer();
        }
        float t = 0;
        float startOffset = currentHeightOffset;

        while (t < 1.0f) {
            t += Time.deltaTime * 2 * (instant ? 2 : 1);
            currentHeightOffset = Mathf.Lerp(startOffset, targetOffset, t);
            yield return wait;
        }
        currentHeightOffset = targetLevitate ? heightOffset : 0;
        isLevitating = targetLevitate;

        if (!isLevitating) {
            myRigidbody.mass /= 100.0f;
            myRigidbody.useGravity = true;
            myRigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;
        }
    }

    void DoAttack(int index) {
        StartCoroutine(IE_DoAttack(index));
    }

    /// <summary>
    /// A levitation change adds 2.5 s both to this wait and to randomTime, so the next attack's
    /// countdown also covers the transition. The animation is dropped if the boss died during the
    /// wait.
    /// </summary>
    IEnumerator IE_DoAttack(int index) {
        float waitTime = 0;
        if (levitateAnimIndex.Contains(index)) {
            if (!isLevitating) {
                ChangeHeight();
                waitTime += 2.5f;
                randomTime += 2.5f;
            }
        }
        else {
            if (isLevitating) {
                ChangeHeight();
                waitTime += 2.5f;
                randomTime += 2.5f;
            }
        }
        if (waitTime > 0)
            yield return new WaitForSeconds(waitTime);
        if (!isDead)
            myAnimatorManager.PlayAttackAnimation(index.ToString());
    }

    /// <summary>
    /// Hits are ignored while dead or already injured. Reaching hitInjuryCount starts an injury
    /// lasting 1.5 + injureLoop × 1.23 s (injureLoop 2 gives 3.96 s) and drops the boss instantly
    /// out of levitation.
    /// </summary>
    protected override void AddDamageEvent(float dmg) {
        if (!isDead && !myAnimatorManager.IsInjured()) {
            currentHitInjuryCount++;
            if (currentHitInjuryCount >= hitInjuryCount) {
                currentHitInjuryCount = 0;
                injuredTimer = 1.5f + (injureLoop * 1.23f);
                if (!myAnimatorManager.IsInjured()) {
                    AudioManager.Instance.PlayEffect(injuredStartSound);
                    myAnimatorManager.PlayInjuredAnimation();
                    if (isLevitating)
                        ChangeHeight(true);
                }
            }
        }
    }

    public override void SetBossValues(BossLevelData data) {
        base.SetBossValues(data);
        hitInjuryCount = data.hitInjuryCount;
        hitInjuredTimeout = data.hitInjuryDelay;
        hitRoarCount = data.hitRoar;
        jumpForce = data.jump;
        // Sequence text is dash-separated integers such as 1-3-2, appended to the existing list.
        // attackInterval holds two dash-separated floats, the minimum delay and then the maximum.
        var sAr = data.attackSequence.Split('-');
        for (int i = 0; i < sAr.Length; i++)
            attackSequence.Add(int.Parse(sAr[i]));
        string[] times = data.attackInterval.Split('-');
        attackMinDelay = float.Parse(times[0]);
        attackMaxDelay = float.Parse(times[1]);
        randomTime = Random.Range(attackMinDelay, attackMaxDelay);
        injureLoop = data.injureLoop;
        meleeDistance = data.meleeDistance;
    }

    protected sealed override void Die() {
        // The death sequence runs only once, and only if no spawned unit has died yet, so only the
        // first death in a fight plays out.
        if (isDead || UnitManager.Instance.SomebodyDead()) return;
        base.Die();
        AudioManager.Instance.PlayEffect(deathSound);
        myAnimatorManager.PlayDieAnimation();
        myRigidbody.freezeRotation = true;
        myWeapon.SetCollisions(false);

        if (isLevitating) {
            ChangeHeight(true);
        }

        StartCoroutine(DieUpdate());
    }

    IEnumerator DieUpdate() {
        float t = 0;
        while (t < 1f) {
            t += Time.deltaTime;
            // t grows each frame and also serves as the lerp factor from the current rotation, so
            // the body turns upright within about a second; the object is destroyed 2 s later.
            myTransform.localRotation = Quaternion.Lerp(myTransform.localRotation, Quaternion.identity, t);
            yield return 0;
        }
        yield return new WaitForSeconds(2.0f);
        Destroy(gameObject);

        yield break;
    }

    public void FireProjectile() {
        myWeapon.FireProjectile(0f);
    }

    public void ExecuteInjureLoopEvent() {
        // The tick is tested before it increments, so the sound plays on the first call and on
        // every third call after it, and only while more than 0.85 s of injury remain.
        if (loopSoundTick++ % 3 == 0 && injuredTimer > 0.85f)
            AudioManager.Instance.PlayEffect(injuredLoopSound);
    }

    public override void SkipIntro() {
        base.SkipIntro();
        myAnimatorManager.PlayIdleAnimation();
        myAudio.Stop();
        skippedIntro = true;
    }

    void Jump() {
        if (jumpTimeout > 0.15f && MyAnimatorManager.CanJump()) {
            PlayJumpStartSound();
            // Reflecting across Vector3.down flips the y component of the bone axis. x is then
            // stretched by 1.75 and mirrored when facing left. The JoyWalkSwing controller
            // replaces this direction with (lastMove × 0.65, 1, 0), and a level 1 boss jumps
            // straight up.
            Vector3 dir = Vector3.Reflect(jumpDirBone.right, Vector3.down);
            dir = SetSaltoBlend(dir, false);
            dir.x *= 1.75f;
            dir.x *= isLookingLeft ? -1 : 1;
            if (controllerType == ControllerType.JoyWalkSwing) {
                dir = new Vector3(lastMove * 0.65f, 1, 0);
            }
            if (myLevel == 1) {
                dir.x = 0;
            }
            // Scaling the impulse by mass makes the velocity change equal dir × jumpForce × 1.2,
            // whatever the mass.
            myRigidbody.AddForce(dir.normalized * myRigidbody.mass * jumpForce * 1.2f, ForceMode.Impulse);
            jumpTimeout = 0;
            if (myAnimatorManager.GetIdleLean() != 0)
                myWeapon.SetLastDir();
            myAnimatorManager.PlayJumpAnimation();
            myWeapon.jumping = true;
        }
    }

    /// <summary>
    /// The animation event's int parameter selects the special attack, and Execute also receives
    /// its float parameter.
    /// </summary>
    public void ExecuteSpecialAttack(AnimationEvent animEvent) {
        specialAttacks[animEvent.intParameter].Execute(animEvent.floatParameter);
    }

    public void InitSpecialAttack(AnimationEvent animEvent) {
        specialAttacks[animEvent.intParameter].Init();
    }

    /// <summary>
    /// Intro audio plays on this object's AudioSource only when the intro was not skipped and sound
    /// is enabled; SkipIntro stops the same source.
    /// </summary>
    public void SetIntroSpeed() {
        myAnimatorManager.MyAnimator.SetFloat("IntroSpeed", 1f);
        if (!skippedIntro) {
            if (GameSettings.Instance.saveData.options.sound) {
                myAudio.clip = introSound.clip;
                myAudio.volume = introSound.volumeScale;
                myAudio.Play();
            }
        }
    }

    /// <summary>
    /// Attack, release and combo presses do nothing, because this class starts attacks only from
    /// the timer in Update.
    /// </summary>
    public override void OnAttackPress() {
    }

    public override void OnJumpPress() {
        if (isDead || blockedTouches) return;
        Jump();
    }

    public override void OnAttackRelease() {
    }

    public override void OnComboPress() {
    }
}
