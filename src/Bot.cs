/*
 * Drives an AI opponent by giving the BaseUnit on this object the same inputs a player would: move
 * values, jump, attack and combo presses. Each active, unpaused frame, Update runs pit, obstacle
 * and projectile avoidance. It then picks at most one of a retreat, an approach or a random walk,
 * may jump when close to the enemy, and decides whether to fire, using countdown timers it lowers
 * at the end of the frame. Walks run as coroutines tracked in movementData with a priority, so
 * more important moves replace lesser ones, while jumps and delayed shots are fire-and-forget
 * coroutines. Other code reports hits, misses and damage taken through the public counter methods,
 * and trigger callbacks keep track of the current pit trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bot : MonoBehaviour
{
    /// <summary>
    /// Handle of the single walking coroutine and its priority: 0 for random walks, 1 for normal
    /// moves, 2 for walking away from a pit. A null handle means the bot is not walking; IE_Move
    /// and StopMove reset priority to 0 when the walk ends.
    /// </summary>
    public struct MovementData
    {
        public Coroutine moveCoroutine;
        public int priority;
    }

    private Transform myTransform;
    private Rigidbody myRigidbody;
    private BasicAnimatorManager myAnimator;
    private TapController myTapController;
    private WeaponGame weapon;
    private BaseUnit myUnit;
    private BaseUnit enemy;
    /// <summary>
    /// Must be assigned, in the inspector or through CopySettings, before Start, since Start reads
    /// it through SetNewFireIn and every decision in Update depends on it.
    /// </summary>
    public BotSettingsData botSettings;

    /// <summary>
    /// Set by OnTriggerEnter and cleared by OnTriggerExit for colliders tagged "PitTrigger"; while
    /// it is non-null, CheckAvoidPit acts every frame.
    /// </summary>
    private PitTrigger pitTrigger;
    /// <summary>
    /// Assigned from outside; IE_Move reads it to end a walk away from the enemy when that walk
    /// heads toward the edge it marks.
    /// </summary>
    [HideInInspector]
    public EdgeTrigger edgeTrigger;

    /// <summary>
    /// Multiplier on the horizontal input of a jump in IE_Jump; 1 means a full sideways jump, and
    /// UpdatePitAvoidanceData lowers it near pits.
    /// </summary>
    private float maxJumpMoveCoeficient = 1f;
    /// <summary>
    /// Update does nothing until SetActive(true) is called.
    /// </summary>
    private bool isActive = false;
    /// <summary>
    /// Countdowns in seconds, lowered by Time.deltaTime at the end of each Update: fireIn gates
    /// aimed shots, actualMinimalDelayBetweenShots gates random shots, and moveIn gates retreats
    /// and approaches.
    /// </summary>
    private float fireIn = 0f;
    private float actualMinimalDelayBetweenShots = 0f;
    private float moveIn = 1f;
    private bool wouldHitPerfectly = false;
    private bool wouldHitObstacle = false;
    /// <summary>
    /// True while a delayed aimed shot is scheduled, so Update does not queue a second one before
    /// the first callback fires and clears the flag.
    /// </summary>
    private bool perfectHitSet = false;
    private bool obstacleHitSet = false;
    private bool nextHitPerfect = false;
    private bool nextHitObstacle = false;
    private int weaponLayer;
    /// <summary>
    /// missCount counts consecutive misses (reset by ProjectileHit), and takenHitCount counts hits
    /// taken since the last retreat; Update compares both with the settings thresholds.
    /// </summary>
    private int missCount;
    private int takenHitCount;
    private float delayBetweenProjectileAvoid = 2f;
    private float actualComboTimer = 0f;
    private float comboTimer = 0f;
    private float jumpCheckTimeout;
    private int obstacleCheckWait;
    private Projectile actualProjectile;
    /// <summary>
    /// When false, MakeJump returns at once and CheckAvoidPit only walks instead of jumping.
    /// </summary>
    private bool canJump = true;
    /// <summary>
    /// Region the incoming projectile comes down into, built by WillHitMe; a yMax of 0 means no
    /// descending point below unitHeight was found.
    /// </summary>
    private Rect badPosRect = Rect.zero;
    private Vector3 potentialHitPoint = Vector3.zero;
    /// <summary>
    /// Used both as the top of badPosRect and, halved, as the highest hit point at which
    /// IE_AvoidProjectile may jump.
    /// </summary>
    private float unitHeight = 2.2f;

    // Pit Avoiding part
    private List<PitTrigger> pitTriggersList;

    private MovementData movementData = new MovementData();
    /// <summary>
    /// Seconds between random-walk rolls in Update.
    /// </summary>
    private const float randomMoveDelay = 0.1f;
    private float randomMoveIn = randomMoveDelay;

    //vars for Projectile avoid
    private Coroutine avoidObstacleCoroutine = null;
    /// <summary>
    /// Non-null while the matching avoidance coroutine runs; the matching Check method skips its
    /// work while the handle is set, so only one of each runs at a time.
    /// </summary>
    private Coroutine avoidProjectileCoroutine = null;

    public bool CanJump { get { return canJump; } set { canJump = value; } }

    private void Awake()
    {
        weaponLayer = LayerMask.NameToLayer("PlayerWeapon");
        myTransform = transform;
        myRigidbody = GetComponent<Rigidbody>();
        myAnimator = GetComponent<BasicAnimatorManager>();
        // Requires GameController.Instance to exist when this Awake runs.
        myTapController = GameController.Instance.blueTapController;
    }

    private void Start()
    {
        Init();
        SetNewFireIn();
    }

    public void CopySettings(BotSettingsData s)
    {
        print("Setting BotLevel: " + s.botLevel);
        botSettings = s;
    }

    private void Init()
    {
        // Links the unit back to this bot and marks it bot-controlled before taking its weapon;
        // FindEnemy needs myUnit set because it excludes that unit.
        myUnit = myTransform.GetComponent<BaseUnit>();
        myUnit.botControlled = true;
        myUnit.MyBot = this;
        weapon = myUnit.myWeapon;
        FindEnemy();
    }

    private void FindEnemy()
    {
        // Keeps the last BaseUnit found that is not this bot's unit, so with more than two units
        // the choice follows the order FindObjectsOfType returns. Update calls this again while
        // enemy is null.
        if (enemy == null)
        {
            BaseUnit[] units = FindObjectsOfType<BaseUnit>();
            foreach (BaseUnit t in units)
            {
                if (t != myUnit)
                {
                    enemy = t;
                }
            }
        }
    }

    private void SetNewFireIn()
    {
        // A fresh random wait between from and to seconds before the next aimed shot is allowed.
        fireIn = UnityEngine.Random.Range(botSettings.fireDelay.from, botSettings.fireDelay.to);
    }

    private void SetNewMinimalShootDelay()
    {
        // Random shots use a fixed delay, unlike fireIn, which is drawn from a range.
        actualMinimalDelayBetweenShots = botSettings.minimalDelayBetweenShots;
    }

    // Scales the horizontal part of a jump down when the bot is close to a pit,
    // so it does not jump into it. Without a nearby pit the full jump is used.
    private void UpdatePitAvoidanceData()
    {
        // The pit list is built on the first call only, so pits created later are not considered.
        if (this.pitTriggersList == null)
        {
            this.pitTriggersList = new List<PitTrigger>();
            this.pitTriggersList.AddRange(FindObjectsOfType<PitTrigger>());
        }

        bool hasPit = false;
        for (int i = 0; i < this.pitTriggersList.Count; i++)
        {
            PitTrigger pt = this.pitTriggersList[i];
            float distanceToPit = Vector3.Distance(pt.MyTransform.position, this.myTransform.position);
            // Only pits closer than 5 units count, so a counted coefficient stays below 5/7 ≈
            // 0.71; for example, a pit 3.5 units away gives 3.5 / 7 = 0.5.
            if (distanceToPit < 5)
            {
                float coef = distanceToPit / 7f;
                if (coef < maxJumpMoveCoeficient)
                {
                    maxJumpMoveCoeficient = coef;
                    hasPit = true;
                }
            }
        }

        // hasPit is set only when a pit lowers the stored value below its current value; otherwise
        // the coefficient goes back to 1.
        if (hasPit)
            return;

        // outside the cycle
        maxJumpMoveCoeficient = 1f; // hard reset

    }

    private void Update()
    {
        // Timers are not lowered while inactive or paused, so they resume where they stopped.
        if (!isActive || GameStateManager.GamePaused.Value)
            return;

        if (enemy == null)
        {
            FindEnemy();
        }
        // Avoidance runs before the move choice, so a pit walk-away started this frame (priority
        // 2) makes Move below return without replacing it.
        if (enemy != null && !myUnit.IsDead)
        {
            CheckAvoidPit();

            // Jump around the map a little more
            CheckAvoidObstacle();

            CheckAvoidProjectile();

            // Only one of three branches runs per frame: a retreat after too many hits taken, an
            // approach after too many misses, or otherwise a random-walk roll every
            // randomMoveDelay seconds. Retreat and approach both wait for moveIn to expire, and
            // Move resets moveIn.
            if (takenHitCount > botSettings.takenHitCountThreshold && moveIn <= 0)
            {
                Move(false);
                takenHitCount = 0;
            }
            else if (missCount >= botSettings.missCountThreshold && moveIn <= 0)
            {
                // Move towards enemy only when far away
                if (Vector3.Distance(myTransform.position, enemy.MyTransform.position) > 6)
                {
                    Move(true);
                }
            }
            else if (randomMoveIn <= 0f)
            {
                // The chance itself is drawn from a range on each roll; MoveRandom only starts a
                // walk when none is running.
                if (UnityEngine.Random.Range(0f, 1f) < botSettings.randomMovementChance.GetRandom())
                    MoveRandom();
                randomMoveIn = randomMoveDelay;
            }

            // Within 2 units there is a 25% chance per frame to jump in a random direction; if a
            // walk is running, the jump keeps the walk's horizontal input.
            if (Vector3.Distance(myTransform.position, enemy.MyTransform.position) < 2f && UnityEngine.Random.Range(0, 100) < 25)
            {
                MakeJump(UnityEngine.Random.Range(0, 2) == 0 ? true : false, movementData.moveCoroutine != null);
            }


            // Boss units are moved by this bot but never fire or use combos from here.
            if (myUnit.isBoss == false)
            {
                // Both predictions are recomputed every frame with the animator's current idle
                // lean, even while fireIn is still counting down.
                wouldHitPerfectly = weapon.WouldHitUnit(myAnimator.GetIdleLean());
                wouldHitObstacle = weapon.WouldHitObstacles(GetHittableObstacles(), myAnimator.GetIdleLean());

                // The order is an enemy hit, then an obstacle hit, then a random shot. Aimed shots
                // are delayed by a random reaction time and reset fireIn only when they fire; the
                // random shot resets only the minimal shot delay.
                if (fireIn <= 0)
                {
                    if (wouldHitPerfectly && !perfectHitSet)
                    {
                        StartTimedCoroutine(botSettings.shouldShootEnemyReactTime, delegate
                        {
                            myUnit.OnAttackPress();

                            SetNewFireIn();
                            perfectHitSet = false;
                        });
                        perfectHitSet = true;
                    }
                    else if (wouldHitObstacle && !obstacleHitSet)
                    {
                        StartTimedCoroutine(botSettings.shouldShootObstacleReactTime, delegate
                        {
                            myUnit.OnAttackPress();

                            SetNewFireIn();
                            obstacleHitSet = false;
                        });
                        obstacleHitSet = true;
                    }
                    else if (actualMinimalDelayBetweenShots < 0)
                    {
                        if (UnityEngine.Random.Range(0.01f, 1f) < botSettings.randomShootChance)
                        {
                            myUnit.OnAttackPress();
                        }
                        SetNewMinimalShootDelay();
                    }
                }

                // A from value of 9999 in ultiWaitTime turns combos off. A comboTimer of 0 means
                // no wait has started: a wait is drawn once a combo is available, and the press
                // happens after actualComboTimer runs out. For example, a draw of 3 presses after
                // about 3 seconds of frames in which a combo was available.
                if (botSettings.ultiWaitTime.from != 9999f && myUnit.CanCombo())
                {
                    if (comboTimer == 0f)
                    {
                        comboTimer = botSettings.ultiWaitTime.GetRandom();
                        actualComboTimer = comboTimer;
                    }
                    if (actualComboTimer <= 0)
                    {
                        myUnit.OnComboPress();
                        comboTimer = 0f;
                    }
                    actualComboTimer -= Time.deltaTime;
                }
            }

            // All countdowns can go negative; the checks above only test for <= 0 or < 0.
            fireIn -= Time.deltaTime;
            moveIn -= Time.deltaTime;
            randomMoveIn -= Time.deltaTime;
            actualMinimalDelayBetweenShots -= Time.deltaTime;
        }
    }

    private List<BaseObstacle> GetHittableObstacles()
    {
        // Only exploding barrels are collected: untimed ones within 4 units of the enemy and timed
        // ones within 4.5 units of this bot.
        List<BaseObstacle> list = new List<BaseObstacle>();
        List<BaseObstacle> spawnedObstacles = ObstacleManager.Instance.spawnedObstacles;
        for (int i = 0; i < spawnedObstacles.Count; i++)
        {
            if (spawnedObstacles[i] != null)
            {
                if (spawnedObstacles[i] is ExplodingBarrel)
                {
                    ExplodingBarrel e = spawnedObstacles[i] as ExplodingBarrel;
                    if (!e.timed)
                    {
                        if (Vector3.Distance(enemy.MyTransform.position, e.transform.position) < 4f)
                        {
                            list.Add(spawnedObstacles[i]);
                        }
                    }
                    else if (Vector3.Distance(myUnit.MyTransform.position, e.transform.position) < 4.5f)
                    {
                        list.Add(spawnedObstacles[i]);
                    }
                }
            }
        }
        // Sorting on the timed flag puts untimed barrels (false) before timed ones (true); the
        // casts hold because only barrels are added.
        if (list.Count > 2)
        {
            list.Sort((BaseObstacle x, BaseObstacle y) => (x as ExplodingBarrel).timed.CompareTo((y as ExplodingBarrel).timed));
        }
        return list;
    }


    /// <summary>
    /// pitTrigger is set while the bot stands inside a pit trigger. A walk-away move already under
    /// way is kept; any other current move is stopped first, then the bot jumps or walks away.
    /// </summary>
    private void CheckAvoidPit()
    {
        if (pitTrigger != null)
        {
            // A running priority-2 walk is the walk-away started here, so it is left to finish
            // instead of being restarted every frame.
            if (movementData.moveCoroutine != null && movementData.priority == 2)
                return;
            StopMove();
            bool teleportBot = false;
            float dirX = (pitTrigger.MyTransform.position - myTransform.position).x;
            if (dirX < 0)
            {
                teleportBot = !myUnit.IsLookingLeft;
            }
            else if (dirX > 0)
            {
                teleportBot = myUnit.IsLookingLeft;
            }

            // For a pit that can be jumped over, the bot has a one-in-three chance each of jumping
            // toward the enemy, jumping away, or walking away; when jumping is disabled it always
            // walks.
            if (pitTrigger.canJumpOver)
            {
                if (movementData.moveCoroutine == null)
                {
                    int rand = canJump ? UnityEngine.Random.Range(0, 3) : 2;
                    if (rand == 0)
                    {
                        MakeJump(true);
                    }
                    else if (rand == 1)
                    {
                        MakeJump(false);
                    }
                    else if (rand == 2)
                    {
                        MoveAwayFrom(pitTrigger.MyTransform);
                    }
                }
            }
            else
            {
                // For other pits, the bot walks away or jumps away with equal chance, or always
                // walks when jumping is disabled.
                int rand = canJump ? UnityEngine.Random.Range(0, 2) : 0;

                if (rand == 0)
                {
                    // try to move away from pits
                    MoveAwayFrom(pitTrigger.MyTransform);
                }
                else if (rand == 1)
                {
                    MakeJumpAwayFrom(pitTrigger.MyTransform);
                }
            }
        }
    }

    private void CheckAvoidObstacle()
    {
        if (avoidObstacleCoroutine != null)
            return;

        // Any non-null obstacle within 2 units starts one delayed jump; the loop stops at the
        // first match.
        List<BaseObstacle> obstacles = ObstacleManager.Instance.spawnedObstacles;
        for (int i = 0; i < obstacles.Count; i++)
        {
            if (obstacles[i] != null)
            {
                if (Vector3.Distance(obstacles[i].transform.position, myTransform.position) < 2f)
                {
                    avoidObstacleCoroutine = StartCoroutine(IE_AvoidObstacle(botSettings.avoidObstacleReactTime));
                    break;
                }
            }
        }
    }

    private IEnumerator IE_AvoidObstacle(Range waitRange)
    {
        // Waits a random reaction time from avoidObstacleReactTime, then jumps toward or away with
        // equal chance; during a walk the jump keeps the walk's input. Clearing the handle last
        // lets CheckAvoidObstacle start the next one.
        yield return new WaitForSeconds(UnityEngine.Random.Range(waitRange.from, waitRange.to));
        bool towardEnemy = UnityEngine.Random.Range(0, 2) == 0 ? true : false;

        if (movementData.moveCoroutine != null)
        {
            MakeJump(towardEnemy, true);
        }
        else
        {
            MakeJump(towardEnemy);
        }

        avoidObstacleCoroutine = null;
    }

    private void CheckAvoidProjectile()
    {
        // The evade check is rolled every frame against a chance that is itself drawn from
        // avoidHitChance; for example, a range of 0.2 to 0.4 runs the check on roughly 20 to 40%
        // of frames.
        if (UnityEngine.Random.Range(0f, 1f) < UnityEngine.Random.Range(botSettings.avoidHitChance.from, botSettings.avoidHitChance.to))
        {
            if (this.avoidProjectileCoroutine != null) // skip the check while already evading
                return;

            // Each projectile that has not dealt damage, is active and is predicted to hit stops
            // the current walk and starts an evade; WillHitMe also rewrites the badPosRect and
            // potentialHitPoint that the coroutine reads.
            List<Projectile> enemyProjectiles = enemy.myWeapon.SpawnedProjectiles;
            for (int i = 0; i < enemyProjectiles.Count; i++)
            {
                if (enemyProjectiles[i] != null)
                {
                    if (!enemyProjectiles[i].DmgDealt && enemyProjectiles[i].IsActive && WillHitMe(enemyProjectiles[i]))
                    {
                        StopMove();
                        avoidProjectileCoroutine = StartCoroutine(IE_AvoidProjectile(enemyProjectiles[i]));
                    }
                }
            }
        }
    }

    private IEnumerator IE_AvoidProjectile(Projectile projectile)
    {
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
        // Gives up when WillHitMe found no descending point below unitHeight.
        if (badPosRect.yMax == 0)
        {
            avoidProjectileCoroutine = null;
            yield break;
        }
        // Each frame the unit walks away from the horizontal centre of badPosRect until it leaves
        // the rectangle; moveDirection is -1 when the unit is left of the centre and 1 otherwise.
        while (badPosRect.Contains(myUnit.transform.position))
        {
            if (projectile == null) // is destroyed by player while Bot is trying to evade
            {
                avoidProjectileCoroutine = null;
                yield break;
            }
            int moveDirection = (myUnit.transform.position - new Vector3(badPosRect.center.x, badPosRect.center.y)).x < 0f ? -1 : 1;
            // Instead of walking, the unit may jump (30% per frame) when the projectile is falling
            // or level, is within 2 units, and the predicted hit point lies above 0 and at most
            // half the unit height, up to 1.1 with unitHeight 2.2. Horizontal input is zeroed
            // before the jump press.
            if (projectile.actualDirection.y <= 0f && Vector3.Distance(projectile.transform.position, myUnit.transform.position) < 2f && potentialHitPoint.y > 0 && potentialHitPoint.y <= unitHeight / 2 && UnityEngine.Random.Range(0f, 10f) < 3)
            {
                myUnit.Move(0f);
                myUnit.OnJumpPress();
                avoidProjectileCoroutine = null;
                yield break;
            }
            else
            {
                myUnit.Move(moveDirection);
            }
            yield return wfeof;
        }
        // Zeroes the input once the unit is outside the rectangle, so it stops.
        myUnit.Move(0f);
        avoidProjectileCoroutine = null;
    }

    /// <summary>
    /// Tracks only the most recent PitTrigger entered; leaving any PitTrigger clears it, even if
    /// another is still overlapped.
    /// </summary>
    private void OnTriggerEnter(Collider c)
    {
        if (c.CompareTag("PitTrigger"))
        {
            pitTrigger = c.GetComponent<PitTrigger>();
        }
    }

    private void OnTriggerExit(Collider c)
    {
        if (c.CompareTag("PitTrigger"))
        {
            pitTrigger = null;
        }
    }


    /// <summary>
    /// Presses attack after a fixed 0.23-second delay.
    /// </summary>
    private IEnumerator IE_Attack()
    {
        yield return new WaitForSeconds(0.23f);
        myUnit.OnAttackPress();
    }

    private void MakeJump(bool towardEnemy, bool alreadyMoving = false)
    {
        if (!canJump) return;

        // GetTowardEnemy turns the wish into true only when the unit also faces the enemy; IE_Jump
        // then chooses the sign of the horizontal input.
        towardEnemy = GetTowardEnemy(towardEnemy);

        StartCoroutine(IE_Jump(towardEnemy, alreadyMoving));
    }

    private void MakeJumpAwayFrom(Transform awayFrom)
    {
        // The direction depends on both the pit side and the enemy side: with the pit to the bot's
        // right and the enemy to the right, the flag is true, and equal x gives false. It is
        // passed straight to IE_Jump without GetTowardEnemy.
        bool enemyIsRight = EnemyIsRight();
        bool actualMoveRight = false;
        float dirX = myTransform.position.x - awayFrom.position.x;
        if (dirX < 0)
        {
            actualMoveRight = enemyIsRight ? true : false;
        }
        else if (dirX > 0)
        {
            actualMoveRight = enemyIsRight ? false : true;
        }

        StartCoroutine(IE_Jump(actualMoveRight));
    }

    private Coroutine MoveAwayFrom(Transform awayFrom)
    {
        // dirX here is pit minus bot, the opposite sign to MakeJumpAwayFrom: with the pit left of
        // the bot and the enemy to the right, the flag is true, and it is passed to IE_Move as its
        // toward-enemy flag. Priority 2 keeps Move and CheckAvoidPit from replacing this walk.
        bool enemyIsRight = EnemyIsRight();
        bool actualMoveRight = false;
        float dirX = awayFrom.position.x - myTransform.position.x;
        if (dirX < 0)
        {
            actualMoveRight = enemyIsRight ? true : false;
        }
        else if (dirX > 0)
        {
            actualMoveRight = enemyIsRight ? false : true;
        }

        if (movementData.moveCoroutine != null)
            StopMove();
        movementData.moveCoroutine = StartCoroutine(IE_Move(UnityEngine.Random.Range(botSettings.movementDistance.from, botSettings.movementDistance.to), actualMoveRight));
        movementData.priority = 2;

        return movementData.moveCoroutine;
    }

    private IEnumerator IE_Jump(bool towardEnemy, bool alreadyMoving = false)
    {
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
        bool enemyIsToRight = EnemyIsRight();

        // The enemy-side flag is flipped once when the unit looks left and again when jumping
        // away; for example, enemy to the right, unit looking right and towardEnemy true leave it
        // true, giving an input of -1 × maxJumpMoveCoeficient.
        enemyIsToRight = myUnit.IsLookingLeft ? !enemyIsToRight : enemyIsToRight;
        enemyIsToRight = towardEnemy ? enemyIsToRight : !enemyIsToRight;

        // Without an ongoing walk, the walk coroutine is stopped and the horizontal input is held
        // for one frame around the jump press, then zeroed; with alreadyMoving the walk keeps
        // steering and only jump is pressed.
        if (!alreadyMoving)
        {
            if (movementData.moveCoroutine != null)
                StopCoroutine(movementData.moveCoroutine);
            myUnit.Move((enemyIsToRight ? -1 : 1) * maxJumpMoveCoeficient);
        }
        myUnit.OnJumpPress();
        if (!alreadyMoving)
        {
            yield return wfeof;
            myUnit.Move(0f);
        }
    }

    private bool GetTowardEnemy(bool wantGoToward)
    {
        bool towardEnemy = false;
        // Returns true only when wantGoToward is true and the enemy is on the side the unit is
        // looking toward; at equal x it returns false.
        float dirX = (enemy.MyTransform.position - myTransform.position).x;
        if (dirX < 0)
        {
            towardEnemy = myUnit.IsLookingLeft && wantGoToward;
        }
        else if (dirX > 0)
        {
            towardEnemy = !myUnit.IsLookingLeft && wantGoToward;
        }

        return towardEnemy;
    }

    /// <summary>
    /// A new move replaces the current walk only when its priority is strictly higher; otherwise it
    /// is dropped and moveIn is not reset.
    /// </summary>
    private void Move(bool towardEnemy, int priority = 1)
    {
        if (movementData.moveCoroutine != null)
        {
            if (movementData.priority < priority)
            {
                StopMove();
            }
            else
            {
                return;
            }
        }

        moveIn = botSettings.movementPause.GetRandom();

        towardEnemy = GetTowardEnemy(towardEnemy);
        movementData.moveCoroutine = StartCoroutine(IE_Move(botSettings.movementDistance.GetRandom(), towardEnemy));
        movementData.priority = priority;
    }

    private void MoveRandom()
    {
        // Starts a priority-0 walk only when idle, so any Move call can replace it; the
        // random-walk delay restarts either way.
        if (movementData.moveCoroutine == null)
        {
            bool towardEnemy = GetTowardEnemy(UnityEngine.Random.Range(0, 2) == 0);
            movementData.moveCoroutine = StartCoroutine(IE_Move(botSettings.randomMovementDistance.GetRandom(), towardEnemy));
            movementData.priority = 0;
        }
        randomMoveIn = randomMoveDelay;
    }

    private IEnumerator IE_Move(float distanceToMove, bool towardEnemy)
    {
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
        float timer = 0f;
        float actualMovement = 0f;
        float movedDistance = 0f;
        Vector3 lastPos = myTransform.position;
        // movedDistance sums the actual frame-to-frame displacement, not the input, so the walk
        // ends once the unit has really covered distanceToMove.
        while (movedDistance < distanceToMove)
        {
            // A walk away from the enemy stops at an edge trigger on the far side: a left edge
            // while the enemy is to the right, or a right edge while the enemy is to the left.
            bool enemyIsToRight = EnemyIsRight();

            // Now bot cannot walk to the side edge hitting an invible wall (except in the jump)
            if (edgeTrigger != null && !towardEnemy && ((edgeTrigger.isLeft && enemyIsToRight) || (!edgeTrigger.isLeft && !enemyIsToRight)))
            {
                break;
            }

            // The target input is +1 or -1 depending on facing, and actualMovement eases toward it
            // at a rate of 3 × deltaTime; at 60 fps the first frame gives about 0.05, so the walk
            // starts slowly.
            float moveTarget = 0f;
            if (towardEnemy)
            {
                moveTarget = myUnit.IsLookingLeft ? -1 : 1;
            }
            else
            {
                moveTarget = myUnit.IsLookingLeft ? 1 : -1;
            }
            actualMovement = Mathf.Lerp(actualMovement, moveTarget, Time.deltaTime * 3f);
            myUnit.Move(actualMovement);

            movedDistance += Vector3.Distance(myTransform.position, lastPos);
            lastPos = myTransform.position;
            timer += Time.deltaTime;

            if (towardEnemy)
            {
                // After a third of the distance, and within 5 units of the enemy, each frame has a
                // 25% chance to end the walk.
                if (movedDistance > distanceToMove / 3f && UnityEngine.Random.Range(0, 100) < 25 && (Vector3.Distance(myTransform.position, enemy.MyTransform.position) <= 5))
                {
                    // Sometimes when near the enemy the move will be interrupted
                    break;
                }
            }

            yield return wfeof;
        }
        // Clears movementData so Move, MoveRandom and CheckAvoidPit see the bot as idle again.
        myUnit.Move(0f);
        movementData.moveCoroutine = null;
        movementData.priority = 0;
    }

    private bool EnemyIsRight()
    {
        return enemy.MyTransform.position.x > myTransform.position.x;
    }

    /// <summary>
    /// Returns true within 1.1 units of either boundary; the out flag is true near the right
    /// boundary and false near the left.
    /// </summary>
    private bool IsOnSideEdge(out bool left)
    {
        bool result = false;
        left = false;
        if (myTransform.position.x < GameController.Instance.LeftBoundary + 1.1f)
        {
            left = false;
            result = true;
        }
        else if (myTransform.position.x > GameController.Instance.RightBoundary - 1.1f)
        {
            left = true;
            result = true;
        }
        return result;
    }

    public void SetActive(bool state)
    {
        isActive = state;
    }

    /// <summary>
    /// Waits a random time from waitRange in seconds, then runs action once; Update uses it to
    /// delay aimed shots by a reaction time.
    /// </summary>
    public void StartTimedCoroutine(Range waitRange, Action action)
    {
        StartCoroutine(IE_TimedCoroutine(waitRange, action));
    }

    private IEnumerator IE_TimedCoroutine(Range waitRange, Action action)
    {
        float randomWait = UnityEngine.Random.Range(waitRange.from, waitRange.to);
        yield return new WaitForSeconds(randomWait);
        action();
    }

    /// <summary>
    /// missCount feeds the approach rule in Update; TakenHit feeds the retreat rule there.
    /// </summary>
    public void ProjectileHit()
    {
        missCount = 0;
    }

    public void ProjectileMiss()
    {
        missCount++;
    }

    public void TakenHit()
    {
        takenHitCount++;
    }

    /// <summary>
    /// Does nothing when no walk is running; otherwise stops the walk, clears movementData and
    /// zeroes the horizontal input.
    /// </summary>
    public void StopMove()
    {
        if (movementData.moveCoroutine != null)
        {
            StopCoroutine(movementData.moveCoroutine);
            movementData.moveCoroutine = null;
            movementData.priority = 0;
            myUnit.Move(0f);
        }
    }

    // Determines whether the projectile's trajectory hits this unit and builds the
    // rectangle the projectile comes down into. If the bot is inside that rectangle
    // after detecting an incoming projectile, it tries to move out of it.
    private bool WillHitMe(Projectile currentProjectile)
    {
        // Both results are overwritten on every call, so with several incoming projectiles the
        // evade coroutine uses whatever the last call left.
        badPosRect = new Rect(0, 0, 0, 0);
        potentialHitPoint = Vector3.zero;
        List<Vector3> trajectory = currentProjectile.trajectory;
        bool result = false;
        LayerMask layer = LayerMask.NameToLayer("Enemy");

        // The first point on the path that is at or below unitHeight while descending sets the top
        // of the rectangle and one horizontal edge, 1 unit past that point; facing decides which
        // side.
        for (int i = 0; i + 1 < trajectory.Count; i++)
        {
            Vector3 direction = (trajectory[i + 1] - trajectory[i]);
            if (badPosRect.yMax == 0)
            {
                if (trajectory[i].y <= unitHeight && direction.y <= 0f)
                {
                    badPosRect.yMax = unitHeight;
                    if (myUnit.IsLookingLeft)
                    {
                        badPosRect.xMin = (trajectory[i].x - 1);
                    }
                    else
                    {
                        badPosRect.xMax = trajectory[i].x + 1f;
                    }
                }
            }
            RaycastHit hit;
            // Each segment is swept with a sphere of radius 0.35 against the "Enemy" layer only;
            // any hit marks the projectile as hitting and records the contact point, with later
            // hits overwriting earlier ones.
            if (Physics.SphereCast(trajectory[i], 0.35f, direction, out hit, direction.magnitude, 1 << layer))
            {
                result = true;
                potentialHitPoint = hit.point;
            }
        }

        actualProjectile = currentProjectile;

        // set rect min to slightly below the ground
        badPosRect.yMin = -0.05f;
        // The other horizontal edge is 1 unit past the last trajectory point, on the side opposite
        // the one set in the loop.
        if (myUnit.IsLookingLeft)
        {
            badPosRect.xMax = trajectory[trajectory.Count - 1].x + 1f;
        }
        else
        {
            badPosRect.xMin = trajectory[trajectory.Count - 1].x - 1;
        }

        return result;

    }
}
