/*
 * Drives one fighting unit by keeping its stats, health and armor, rigidbody, weapon, combos,
 * animations and network sync. Awake caches components and subscribes to pause changes; Start
 * tunes the rigidbody and ground mask; SetDefaultValues or SetBossValues then load stats and push
 * them to the health bars. While active and not paused, Update ticks timeouts and armor regen,
 * tunes weapon force, clamps the unit to the arena plane and bounds, and raycasts for ground. Hits
 * flow from OnCollisionEnter through AddDamage, which sends an RPC online, into AddDamageInternal,
 * where armor absorbs damage before health and Die may follow. OnPhotonSerializeView exchanges
 * move, position and lean, and Update replays the last move each frame while in a room.
 */
using System;
using UnityEngine;
using System.Collections;

public abstract class BaseUnit : MonoBehaviour, IPunObservable
{
	#region Properties

	/// <summary>
	/// Cached in Awake; the other components are also cached there, so they are null until Awake
	/// has run.
	/// </summary>
	protected Transform myTransform;
	public Transform MyTransform { get { return myTransform; } }

	protected Rigidbody myRigidbody;
	public Rigidbody MyRigidbody { get { return myRigidbody; } }

	/// <summary>
	/// Set only by SetDefaultValues, so it stays null for units configured through SetBossValues
	/// alone.
	/// </summary>
	public UnitLevelData LevelData { get; private set; }

	[Space]
	protected BasicAnimatorManager myAnimatorManager;
	public BasicAnimatorManager MyAnimatorManager { get { return myAnimatorManager; } }

	[Header("BaseUnit Settings")]
	public float health;
	/// <summary>
	/// Length in seconds of the window after a hit during which OnCollisionEnter ignores further
	/// weapon hits.
	/// </summary>
	public float damageTakenTimeout = 0.2f;
	/// <summary>
	/// Maximum armor; regen per second and the post-hit delay before regen follow.
	/// </summary>
	public float armor;
	public float armorRegen;
	public float armorHitTimeout;
	/// <summary>
	/// Shots per second: ResetAttackTimeout sets the wait to 1 / rateOfFire, so 2 gives 0.5 s
	/// between attacks.
	/// </summary>
	public float rateOfFire = 1;
	public float swingSpeed = 1;
	public float moveSpeed = 1;
	public Team team;
	/// <summary>
	/// Index passed to the combos component for cooldown and execute time lookups.
	/// </summary>
	public int activeComboIndex;
	public BasicCombos combos;

	[Header("BaseUnit Physics Settings")]
	public float mass = 1;
	public float jumpForce = 1;
	public float centerOfMassY = -1;
	/// <summary>
	/// Push strength BounceOffInternal uses whenever it is called with the default force of 1.
	/// </summary>
	public float colliderForce = 5;

	[Header("BaseUnit bones references")]
	public Transform jumpDirBone;
	[Space]
	public WeaponGame myWeapon;
	public Transform graphicsParent;

	/// <summary>
	/// Counts down in Update; BounceOffInternal only pushes when it is at or below zero, then sets
	/// it to 0.5 s.
	/// </summary>
	public float colliderTimeout;
	/// <summary>
	/// Disabled by Die so the dead body stops colliding through them.
	/// </summary>
	public Collider[] myBodyColliders;

	/// <summary>
	/// Reflecting across a down normal only flips y, so this is the x of the bone's right axis: a
	/// right of (0.6, 0.8, 0) gives 0.6.
	/// </summary>
	public float DirBoneX { get { return Vector3.Reflect(jumpDirBone.right, Vector3.down).x; } }

	[HideInInspector]
	public bool shouldJumpRight;

	[HideInInspector]
	public bool botControlled;
	public Bot MyBot { get; set; }

	// Healthbar
	[HideInInspector]
	public UnitCanvas unitCanvasPrefab;

	// Skins
	[Header("Skins")]
	public Avatar[] skinAvatars;
	/// <summary>
	/// Parallel to skinParents: UpdateSkin reads every array below at the same skin index, so each
	/// needs an entry there.
	/// </summary>
	public GameObject[] skinParents;
	public Transform[] skinWeaponPivots;
	public Transform[] skinThrowPivots;
	public Transform[] skinLeftHandPivots;
	public Transform[] skinSpines;

	// Protected Fields
	protected float _health;

	public float Health { get { return _health; } }

	public bool IsOnGround { get { return isOnGround; } }

	/// <summary>
	/// Written by the ground raycast and SetGround; Move only plays walk animations while it is
	/// true.
	/// </summary>
	protected bool isOnGround;
	protected bool isOnObstacle;

	public bool IsLookingLeft { get { return isLookingLeft; } }

	protected bool isLookingLeft;

	/// <summary>
	/// An immortal unit still drops to 0 health on lethal damage but Die is not called.
	/// </summary>
	protected bool isImmortal;

	public bool IsDead { get { return isDead; } }

	protected bool isDead;

	protected float _armor;

	public float Armor { get { return _armor; } }

	/// <summary>
	/// Total armor restored by regen since SetDefaultValues zeroed it.
	/// </summary>
	protected float _armorRegenerated;

	public float ArmorRegenerated { get { return _armorRegenerated; } }

	/// <summary>
	/// Remaining hit immunity; AddDamageInternal restarts it at damageTakenTimeout and Update
	/// counts it down.
	/// </summary>
	protected float _damageTakenTimeout;

	/// <summary>
	/// Remaining delay before armor regen resumes; every armor hit restarts it at armorHitTimeout.
	/// </summary>
	protected float _armorHitTimeout;

	/// <summary>
	/// While true, Move, AddCustomForce and SetLookingLeft ignore input.
	/// </summary>
	public bool blockedTouches;

	public bool isBoss;

	protected BossLevelData myBossData;

	/// <summary>
	/// Rigidbody center of mass as computed before Start overrides it.
	/// </summary>
	protected Vector3 originalCalculatedCenterOfMass;

	/// <summary>
	/// Gates almost all of Update's per-frame work; toggled only through SetActive.
	/// </summary>
	protected bool isActive;

	#endregion

	// Private Fields

	float leftBoundary;
	/// <summary>
	/// Recomputed every active frame from the GameController bounds, inset by 0.25 units.
	/// </summary>
	float rightBoundary;
	float upBoundary;

	public float heightOffset;
	/// <summary>
	/// Applied every active frame as the local y of graphicsParent.
	/// </summary>
	protected float currentHeightOffset;

	float attackTimeout;
	public float AttackTimeout { get { return attackTimeout; } }

	float comboTimeout;
	public float ComboTimeout { get { return comboTimeout; } }

	/// <summary>
	/// Absolute time from Time.time, not a countdown; the next hit popup may appear only after it.
	/// </summary>
	float ouchieTimeout;

	// Layer Mask
	int layerMask;

	// Flow Control
	bool canRegenerateArmor = true;
	/// <summary>
	/// Set by AddDamageInternal; this class never clears it.
	/// </summary>
	protected bool isDamaged;
	public bool IsDamaged { get { return isDamaged; } }
	protected bool usedCombo;
	public bool UsedCombo { get { return usedCombo; } }

	/// <summary>
	/// When true, Move also picks levitation animations.
	/// </summary>
	protected bool isLevitating;

	/// <summary>
	/// Chosen in Start by team; OnCollisionEnter reads its moveX to tell which way the unit is
	/// pushing.
	/// </summary>
	protected TapController myController;

	[HideInInspector]
	public ControllerType controllerType;

	/// <summary>
	/// Kept in a field so OnDestroy can unsubscribe the same delegate instance it subscribed.
	/// </summary>
	Action<bool> pauseAction;

	/// <summary>
	/// Displacement over the last active frame, used as a movement direction when no controller
	/// input is present.
	/// </summary>
	protected Vector3 deltaPosition;
	protected Vector3 currentPosition;

	/// <summary>
	/// One is picked at random for each hit popup.
	/// </summary>
	private OuchieType[] damageOuchies = new OuchieType[] { OuchieType.Argh, OuchieType.Bang, OuchieType.Critical, OuchieType.Ouch, OuchieType.Paw, OuchieType.Sling };

	private string unitTag = "Unit";

	protected void Awake()
	{
		myRigidbody = GetComponent<Rigidbody>();
		myAnimatorManager = GetComponent<BasicAnimatorManager>();
		myTransform = transform;

		if (combos == null)
		{
			combos = GetComponent<BasicCombos>();		
		}

		// Includes inactive children so renderers of skins switched on later still get the hit
		// flash.
		myRenderers = GetComponentsInChildren<Renderer>(true);
		myProps = new MaterialPropertyBlock();

		pauseAction = state => OnPauseGame(state);
		GameStateManager.GamePaused.OnChanged += pauseAction;
	}

	protected void Start()
	{
		// Read before the override below; after that line the rigidbody no longer reports the
		// collider-derived value.
		originalCalculatedCenterOfMass = myRigidbody.centerOfMass;
		myAnimatorManager.SetRigidbody(myRigidbody);
		myRigidbody.mass = mass;
		myRigidbody.centerOfMass = new Vector3(0, this.centerOfMassY, 0);

		// Bit mask for the ground raycast; SetTeam adds the opponent's layer bit to it.
		layerMask = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Obstacle"));

		if (combos)
		{
			// Starts the combo on cooldown, so CanCombo stays false for execute time plus cooldown
			// after spawning.
			ResetComboTimeout(this.activeComboIndex);
		}

		SetGround();

		myController = team == Team.Player ? GameController.Instance.redTapController : GameController.Instance.blueTapController;

		StartCoroutine(IE_Start());
	}

	/// <summary>
	/// Waits 0.1 s so setup such as SetDefaultValues can run, then spawns a projectile if the
	/// weapon is empty and attacks are allowed.
	/// </summary>
	IEnumerator IE_Start()
	{
		yield return new WaitForSeconds(0.1f);

		if (this.CanAttack() && !this.myWeapon.isReady)
		{
			this.myWeapon.CreateProjectile();
		}
	}


	protected void FixedUpdate()
	{
		// While paused, physics state is frozen by OnPauseGame and this skips the slide damping.
		if (GameStateManager.GamePaused.Value)
		{
			return;
		}

		// Slide when dead
		if (this.isDead)
		{
			// Lerp with 0.95 keeps 5% of x velocity per physics step: an x of 10 becomes 0.5,
			// while y and z are kept.
			this.myRigidbody.velocity = Vector3.Lerp(this.myRigidbody.velocity, new Vector3(0, this.myRigidbody.velocity.y, this.myRigidbody.velocity.z), 0.95f);
		}
	}



	protected void Update()
	{
		if (GameStateManager.GamePaused.Value)
		{
			return;
		}
		if(isActive)
		{
			// NETWORK -- remote players -- lean blending
			if (GameSettings.Instance.isOnlineMultiplayerGame && !photonView.isMine)
			{
				// Remote units have no local input, so their lean eases toward nextLean received
				// in OnPhotonSerializeView.
				float previousLean = MyAnimatorManager.MyAnimator.GetFloat("ManualBlend");
				MyAnimatorManager.MyAnimator.SetFloat("ManualBlend", Mathf.Lerp(previousLean, nextLean, Time.deltaTime * 2f));
			}

			this.UpdateAttackTimeout();
			this.UpdateComboTimeout();
			this.UpdateArmorRegen();
			this.UpdateWeaponVelocity();

			// Refills the weapon on the first frame the attack timeout has run out.
			if (this.CanAttack() && !this.myWeapon.isReady)
			{
				this.myWeapon.CreateProjectile();
			}

			leftBoundary = GameController.Instance.LeftBoundary + .25f;
			rightBoundary = GameController.Instance.RightBoundary - .25f;
			upBoundary = GameController.Instance.UpBoundary - .25f;

			//	Z == 0 ALWAYS
			Vector3 rot = this.myTransform.localRotation.eulerAngles;
			// Keeps only the z rotation and zeroes x and y, holding the unit upright in the 2D
			// fighting plane.
			this.myTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, rot.z));
			this.myTransform.position = new Vector3(this.myTransform.position.x, this.myTransform.position.y, 0);

			// Clamping runs before the raycast, so ground is tested from the clamped position.
			this.CheckPositionBoundaries();
			this.CheckIsOnGroundRaycast();

			this._damageTakenTimeout -= Time.deltaTime;

			colliderTimeout -= Time.deltaTime;

			// Heights
			Vector3 pos = graphicsParent.localPosition;
			pos.y = currentHeightOffset;
			graphicsParent.localPosition = pos;

			// currentPosition starts at the zero vector, so the first active frame measures from
			// the origin.
			deltaPosition = (this.myTransform.position - currentPosition);
			currentPosition = this.myTransform.position;
		}

		// Runs even when inactive: remote units move with the lastMove received from the network,
		// and local ones repeat their own last input.
		if (PhotonNetwork.inRoom)
		{
			Move(lastMove);
		}
	}

	void UpdateWeaponVelocity()
	{
		// Tunes this unit's throw from the distance between the camera's tracked player and enemy,
		// and skips if either is missing.
		CameraControl cameraControl = Singleton<CameraControl>.Instance;

		if (cameraControl.Player == null || cameraControl.Enemy == null)
		{
			return;
		}

		float distance = Vector3.Distance(cameraControl.Player.gameObject.transform.position, cameraControl.Enemy.gameObject.transform.position);

		float forceFactor;
		float targetAngle;

		// Example: a distance of 6 falls in the middle band, so force eases toward 90% of
		// preSetForce and anglePlus toward 0.15.
		if (distance > 8f)
		{
			forceFactor = 1f;
			targetAngle = 0f;
		}
		else if (distance > 4f)
		{
			forceFactor = 0.9f;
			targetAngle = 0.15f;
		}
		else if (distance <= 4f)
		{
			forceFactor = 0.8f;
			targetAngle = 0.3f;
		}
		else
		{
			// Only a NaN distance fails all three tests and reaches this return.
			return;
		}

		// Lerp with t = deltaTime moves a small fraction per frame, so changes are gradual rather
		// than instant.
		this.myWeapon.projectileForce = Mathf.Lerp(this.myWeapon.projectileForce, this.preSetForce * forceFactor, Time.deltaTime);
		this.myWeapon.anglePlus = Mathf.Lerp(this.myWeapon.anglePlus, targetAngle, Time.deltaTime);
	}

	void UpdateSkin(int index)
	{
		// Index 0 or an index outside skinParents leaves the current skin and its references
		// untouched; with three skins, index 2 switches and 3 is ignored.
		if (index > 0 && skinParents.Length > index)
		{
			for (int i = 0; i < skinParents.Length; ++i)
			{
				skinParents[i].SetActive(false);
			}

			skinParents[index].SetActive(true);
			// Rewires graphics, jump bone, weapon pivots and animator avatar to the chosen skin so
			// later code follows the new model.
			graphicsParent = skinParents[index].transform;
			jumpDirBone = skinSpines[index];
			myWeapon.spawnPivot = skinWeaponPivots[index];
			myWeapon.throwPivot = skinThrowPivots[index];
			myWeapon.leftHandThrowPivot = skinLeftHandPivots[index];
			myAnimatorManager.MyAnimator.avatar = skinAvatars[index];
		}
	}

	#region Armor Update

	void UpdateArmorRegen()
	{
		// Turned off once armor breaks in AddDamageInternal; this class never turns it back on, so
		// broken armor does not regrow.
		if (this.canRegenerateArmor)
		{
			this._armorHitTimeout -= Time.deltaTime;

			// Regen waits for the post-hit delay and stops adding once the current armor reaches
			// its maximum.
			if (this._armorHitTimeout <= 0 && this._armor < this.armor)
			{
				this._armor += this.armorRegen * Time.deltaTime;
				this._armorRegenerated += this.armorRegen * Time.deltaTime;
				this.UpdateArmorBar();
			}
		}
	}

	#endregion


	void CheckIsOnGroundRaycast()
	{
		// Dead units and active combos keep their previous isOnGround value because the check is
		// skipped.
		if (this.isDead)
		{
			return;
		}

		if (this.combos && this.combos.isComboActive)
		{
			return;
		}

		// Starting one unit above the pivot and casting 1.1 units finds surfaces up to 0.1 below
		// the feet.
		Ray ray = new Ray(this.myTransform.position + Vector3.up, Vector3.down);
		RaycastHit hit;

		if (Physics.Raycast(ray, out hit, 1.1f, layerMask))
		{
			Collider hitCollider = hit.collider;
			Rigidbody hitRigi = hit.rigidbody;

			// A hit that is neither Ground-tagged nor on a rigidbody leaves isOnGround unchanged.
			if (!this.isDead && !myAnimatorManager.IsPerformingCombo())
			{
				if (hitCollider != null && hitCollider.CompareTag("Ground"))
				{
					// Landing transition: a normal landing plays jump end and its sound, while a
					// roll returns straight to idle.
					if (!this.isOnGround)
					{
						if (!myAnimatorManager.IsRolling())
						{
							myAnimatorManager.PlayJumpEndAnimation();
							this.PlayJumpEndSound();
						}
						else
						{
							myAnimatorManager.PlayIdleAnimation();
						}

						this.myWeapon.jumping = false;
					}

					// Ends roll, jump or tesla loop states once on the ground; the tesla loop only
					// ends while touches are not blocked.
					if (myAnimatorManager.IsRolling() || myAnimatorManager.IsJumping() || (myAnimatorManager.IsTeslaLooping() && !this.blockedTouches))
					{
						myAnimatorManager.PlayIdleAnimation();
						this.myWeapon.jumping = false;
					}

					this.isOnGround = true;

				}
				else if (hitRigi != null)
				{
					// Logs and exploding barrels start a roll, spring traps a bounce; neither
					// changes isOnGround.
					if (hitRigi.CompareTag("Obstacle"))
					{
						BaseObstacle myObstacle = hitRigi.GetComponent<BaseObstacle>();

						if (myObstacle)
						{
							if (IsRollableObstacle(myObstacle) && !myAnimatorManager.IsRolling())
							{
								StepOnBarrel();
							}
							else if (IsTrampolineObstacle(myObstacle) && !myAnimatorManager.IsTrampolineAnimationPlaying())
							{
								StepOnTrampoline();
							}
						}
					}
					else if (hitCollider.gameObject.layer == 21)
					{
						this.SetGround();
					}
					else
					{
						this.isOnGround = false;
					}
				}
			}
		}
		else
		{
			this.isOnGround = false;
		}
	}

	/// <summary>
	/// Call this method to make the character react to the trampoline.
	/// </summary>
	public void StepOnTrampoline()
	{
		if (this.isDead)
		{
			return;
		}

		myAnimatorManager.PlayTrampolineAnimation();
		// With Vector3.up the x stays zero, so JumpBlend becomes 1 facing right and 0 facing left.
		SetSaltoBlend(Vector3.up, true);
	}

	/// <summary>
	/// Call this method to make the character roll.
	/// </summary>
	public void StepOnBarrel()
	{
		if (this.isDead)
		{
			return;
		}

		// Rolling only starts while airborne, so a barrel touched from the ground is ignored.
		if (!this.isOnGround)
		{
			this.myAnimatorManager.PlayBarrelAnimation();

			this.myWeapon.jumping = false;
		}
	}

	/// <summary>
	/// To be used with setting negative jumpBlend in animator
	/// </summary>
	/// <param name="inputVector"></param>
	protected Vector3 SetSaltoBlend(Vector3 inputVector, bool reverse = false)
	{
		// Picks JumpBlend from the horizontal direction relative to facing and returns the vector,
		// mirrored when facing right.
		Vector3 finalV = inputVector;

		if (reverse)
			finalV.x = -finalV.x;

		float blend = 0;
		if (!isLookingLeft)
		{
			// Reflecting across the right normal negates x: facing right, an input of (1, 1, 0)
			// becomes (-1, 1, 0) and blend 0.
			finalV = Vector3.Reflect(finalV, Vector3.right);
			if (finalV.x < 0)
			{
				blend = 0;

			}
			else
			{
				blend = 1;
			}
		}
		else
		{
			if (finalV.x > 0)
			{
				blend = 1;
			}
			else
			{
				blend = 0;
			}
		}

		MyAnimatorManager.MyAnimator.SetFloat("JumpBlend", blend);

		return finalV;
	}


	protected bool IsRollableObstacle(BaseObstacle o)
	{
		// Obstacles of these types make the unit roll when stepped on.
		return (o is WoodenLog || o is ExplodingBarrel);
	}

	protected bool IsTrampolineObstacle(BaseObstacle o)
	{
		return (o is SpringTrap);
	}


	public void SetGround()
	{
		// Plays the landing animation only on the transition from airborne.
		if (!this.isOnGround)
		{
			this.isOnGround = true;
			myAnimatorManager.PlayJumpEndAnimation();
		}
	}

	void CheckPositionBoundaries()
	{
		Vector3 pos = myTransform.position;

		// Only x and the top are clamped; nothing bounds y from below.
		if (pos.x < leftBoundary)
		{
			pos.x = leftBoundary;
		}
		else if (pos.x > rightBoundary)
		{
			pos.x = rightBoundary;
		}

		if (this.MyBot != null)
		{
			// Bots are warned within 0.5 units of an edge: with leftBoundary -7.75, any x below
			// -7.25 sets a left-edge trigger, otherwise it is cleared.
			if (pos.x < leftBoundary + 0.5f)
			{
				this.MyBot.edgeTrigger = new EdgeTrigger (true);
			}
			else if (pos.x > rightBoundary - 0.5f)
			{
				this.MyBot.edgeTrigger = new EdgeTrigger(false);
			}
			else
			{
				this.MyBot.edgeTrigger = null;
			}
		}

		if (pos.y > upBoundary)
		{
			pos.y = upBoundary;
		}

		myTransform.position = pos;
	}

	public void SetActive(bool state)
	{
		this.isActive = state;
	}

	public void SetDefaultValues(UnitLevelData levelData, UnitData baseData)
	{
		this.LevelData = levelData;

		// Applies the skin first so the weapon pivots point at the chosen model.
		this.UpdateSkin(baseData.skinIndex);

		this.swingSpeed = levelData.speed;
		this.rateOfFire = levelData.firerate;
		this.health = levelData.health;
		this.armor = levelData.armor;
		this.armorRegen = levelData.armorRegen;
		this.armorHitTimeout = levelData.armorHitTimeout;
		this.jumpForce = levelData.jump;
		this.myWeapon.projectileForce = levelData.fling;
		// Baseline throw force; UpdateWeaponVelocity scales it by distance.
		this.preSetForce = levelData.fling;
		this.myWeapon.damage = levelData.damage;

		this.activeComboIndex = baseData.SelectedCombo;

		this.myAnimatorManager.SetSwingSpeed(this.swingSpeed);

		// Resets live values to the new maxima; a zero hit timeout lets the first hit land at
		// once.
		this._health = this.health;
		this._armor = this.armor;
		this._armorHitTimeout = this.armorHitTimeout;
		this._damageTakenTimeout = 0;
		this._armorRegenerated = 0;

		// Update combos values
		if (this.combos)
		{
			// Passes the level stats and skin to the combos component.
			this.combos.SetDefaultValues(levelData, baseData.skinIndex);
		}

		if (this.team == Team.Player)
		{
			HealthBarController.Instance.PlayerBaseHealth = this.health;
			HealthBarController.Instance.PlayerHealth = this.health;
			HealthBarController.Instance.PlayerBaseArmor = this.armor;
			HealthBarController.Instance.PlayerArmor = this.armor;
		}
		else
		{
			HealthBarController.Instance.EnemyBaseHealth = this.health;
			HealthBarController.Instance.EnemyHealth = this.health;
			HealthBarController.Instance.EnemyBaseArmor = this.armor;
			HealthBarController.Instance.EnemyArmor = this.armor;
		}
	}

	public virtual void SetBossValues(BossLevelData data)
	{
		this.health = data.health;
		this.armor = data.armor;
		this.armorRegen = data.armorRegen;
		this.armorHitTimeout = data.armorHitTimeout;
		// Unlike SetDefaultValues, boss setup allows an attack at once and starts with a full
		// hit-immunity window.
		this.attackTimeout = 0;
		this.myWeapon.damage = data.damage;
		this.myWeapon.projectileForce = data.fling;
		this.preSetForce = data.fling;

		if (this.myWeapon.meelee)
		{
			// Tags the melee weapon with team and owner; OnCollisionEnter ignores melee hits whose
			// Owner is the struck unit.
			this.myWeapon.meelee.team = this.team;
			this.myWeapon.meelee.Owner = this;
		}

		_health = this.health;
		_armor = this.armor;
		_armorHitTimeout = this.armorHitTimeout;
		_damageTakenTimeout = this.damageTakenTimeout;

		if (team == Team.Player)
		{
			HealthBarController.Instance.PlayerBaseHealth = this.health;
			HealthBarController.Instance.PlayerHealth = this.health;
		}
		else
		{
			HealthBarController.Instance.EnemyBaseHealth = this.health;
			HealthBarController.Instance.EnemyHealth = this.health;
			HealthBarController.Instance.EnemyBaseArmor = this.armor;
			HealthBarController.Instance.EnemyArmor = this.armor;
		}
	}

	public void DestroySpawnedProjectiles()
	{
		this.myWeapon.DestroySpawnedProjectiles();
	}

	/// <summary>
	/// Hook run with the raw damage before armor is applied; empty here.
	/// </summary>
	protected virtual void AddDamageEvent(float dmg)
	{

	}

	#region Challenge Mode

	private float accumulatedDamage;
	private const float challengeScoreTimeout = 0.45f;
	private float challengeScoreTimer;

	private void AddAccumulatedDamage(float damage)
	{
		accumulatedDamage += damage;
	}

	/// <summary>
	/// Shows accumulated damage as a percentage of max health in a popup, at most once every 0.45 s
	/// and only once it reaches at least 1%.
	/// </summary>
	protected void UpdateAccumulatedDamage()
	{
		if (GameSettings.Instance.isChallengeGame && unitCanvasPrefab != null)
		{
			// Example: max health 200 with 5 accumulated gives 2.5, shown as 2, or -2 for the
			// player team; below 1% it keeps accumulating.
			float damagePercentage = accumulatedDamage / (health) * 100;
			if (challengeScoreTimer <= 0 && (int)damagePercentage > 0)
			{
				UnitCanvas canvas = Instantiate(this.unitCanvasPrefab, transform);
				// Detached from the unit so the popup stays where it spawned instead of following
				// the unit.
				canvas.transform.SetParent(null, true);
				if (team == Team.Player)
				{
					canvas.ShowChallengeScore((int)(-damagePercentage));
				}
				else
				{
					canvas.ShowChallengeScore((int)damagePercentage);
				}
				challengeScoreTimer = challengeScoreTimeout;
				accumulatedDamage = 0;
			}
			challengeScoreTimer -= Time.deltaTime;
		}
	}

	#endregion

	#region Add damage

	public PhotonView photonView;
	float preSetForce;

	public void AddDamage(float dmg)
	{
		// Online, the RPC goes to all clients including this one, so every client applies the
		// damage in the same way.
		if (GameSettings.Instance.isOnlineMultiplayerGame && photonView != null)
		{
			photonView.RPC("AddDamageInternal", PhotonTargets.All, dmg);
		}
		else
		{
			AddDamageInternal(dmg);
		}
	}

	[PunRPC]
	protected void AddDamageInternal(float dmg)
	{
		// Once any unit is dead the round is settled and further hits are ignored.
		if (UnitManager.Instance.SomebodyDead())
		{
			return;
		}

		this.AddDamageEvent(dmg);

		isDamaged = true;

		// bot stuff
		if (this.MyBot != null)
		{
			this.MyBot.TakenHit();
		}

		// Drops are generated per hit on enemy units, outside local multiplayer and after the
		// first tutorial game.
		bool shouldGenerateDrop = !(GameSettings.Instance.isLocalMultiplayerGame) && team == Team.Enemy && NewTutorialManager.Instance.MainTutorialState > NewTutorialState.FirstGame;
		if (shouldGenerateDrop)
		{
			DropManager.Instance.GenerateDrop(this.myTransform);
		}

		//	If armor, desconta armor
		if (_armor > 0)
		{
			_armorHitTimeout = armorHitTimeout;
			_armor -= Mathf.Abs(dmg);

			if (_armor <= 0)
			{
				dmg = Mathf.Abs(_armor);
				canRegenerateArmor = false;
				if (team == Team.Player)
				{
					HealthBarController.Instance.PlayerHPFlashEffect();
				}
				else
				{
					HealthBarController.Instance.EnemyHPFlashEffect();
				}
			}
			else
			{
				dmg = 0;
			}

			if (team == Team.Player)
			{
				HealthBarController.Instance.PlayerArmorFlashEffect();
			}
			else
			{
				HealthBarController.Instance.EnemyArmorFlashEffect();
			}
		}
		else
		{
			if (team == Team.Player)
			{
				HealthBarController.Instance.PlayerHPFlashEffect();
			}
			else
			{
				HealthBarController.Instance.EnemyHPFlashEffect();
			}
		}

		// If still alive after possibly descounting armor, give damage to hp
		if (GameSettings.Instance.isChallengeGame && !UnitManager.Instance.SomebodyDead())
		{
			// Counts only health actually removed: 10 damage against 4 health adds 4.
			AddAccumulatedDamage(Mathf.Min(dmg, _health));
		}

		_health -= Mathf.Abs(dmg);

		_damageTakenTimeout = damageTakenTimeout;

		StartCoroutine(this.IE_HitEffect());

		// Health is clamped to zero; immortal units stay alive at 0.
		if (this._health <= 0)
		{
			this._health = 0;

			// Die
			if (!this.isImmortal)
			{
				this.Die();
			}
		}

		this.UpdateHealthBar();
		this.UpdateArmorBar();

		// Popups are throttled to one per random 1 to 2.5 s and are not shown in challenge games.
		if (ouchieTimeout < Time.time && !GameSettings.Instance.isChallengeGame)
		{
			ouchieTimeout = Time.time + UnityEngine.Random.Range(1f, 2.5f);
			Singleton<OuchieFactory>.Instance.ShowOuchie(damageOuchies[UnityEngine.Random.Range(0, damageOuchies.Length)], myTransform);
		}

		if(team == Team.Player)
		{
			CameraShake.Instance.Shake();
		}
	}

	#region Damage Hit Effect

	Renderer[] myRenderers;
	MaterialPropertyBlock myProps;

	/// <summary>
	/// Flashes every renderer by setting _Multiplier to 80, then clears all property blocks after
	/// 0.1 s.
	/// </summary>
	IEnumerator IE_HitEffect()
	{
		for (int i = 0; i < myRenderers.Length; i++)
		{
			myRenderers[i].GetPropertyBlock(myProps);
			// Clear drops the fetched values, so the block holds only the flash value.
			myProps.Clear();
			myProps.SetFloat("_Multiplier", 80);
			myRenderers[i].SetPropertyBlock(myProps);
		}

		yield return new WaitForSeconds(0.1f);

		for (int i = 0; i < myRenderers.Length; i++)
		{
			myRenderers[i].SetPropertyBlock(null);
		}
	}
	#endregion

	#endregion

	#region Die

	protected virtual void Die()
	{
		// Guards against dying twice and against a second death once the round has a loser.
		if (this.isDead || UnitManager.Instance.SomebodyDead())
		{
			return;
		}

		// Set all of the unit's colliders to be on the oppenent's Obstacle layer
		Collider[] cols = this.myTransform.GetComponentsInChildren<Collider>();
		for (int i = 0; i < cols.Length; ++i)
		{
			// Swaps collision layers so the corpse collides as the opposing side: an Enemy-team
			// unit's colliders move to the Player layer.
			if (cols[i].gameObject.layer == LayerMask.NameToLayer("PlayerOnlyCollision"))
			{
				cols[i].gameObject.layer = LayerMask.NameToLayer("EnemyOnlyCollision");
			}
			else
			{
				cols[i].gameObject.layer = team == Team.Enemy ? LayerMask.NameToLayer("Player") : LayerMask.NameToLayer("Enemy");
			}
		}

		if (myBodyColliders != null)
		{
			for (int i = 0; i < myBodyColliders.Length; ++i)
			{
				myBodyColliders[i].enabled = false;
			}
		}

		if (this.team == Team.Player)
		{
			AudioManager.Instance.PlayEffect(AudioGame.Instance.loose);

			if (!GameSettings.Instance.isLocalMultiplayerGame)
			{
				MiniGamesManager.Instance.DeactivateMiniGames();
			}
		}

		if (this.myWeapon)
		{
			this.myWeapon.isActive = false;
		}

		if (!UnitManager.Instance.SomebodyDead())
		{
			// Awards the round point to the opposing team.
			GameController.Instance.AddPoint(team == Team.Player ? Team.Enemy : Team.Player);
		}


		this.isDead = true;
		// Lower drag and a capped depenetration velocity let the body slide and settle, while
		// FixedUpdate damps its x velocity.
		myRigidbody.drag = 0.75f;
		myRigidbody.maxDepenetrationVelocity = 1;
		myRigidbody.freezeRotation = true;
		myAnimatorManager.SetWalkSpeed(0);
		myAnimatorManager.MyAnimator.speed = 1;
		myAnimatorManager.PlayDieAnimation();
		// Makes sure physics drives the body even if it was kinematic when it died.
		SetKinematic(false);
	}

	#endregion

	/// <summary>
	/// Pushes the live health to the bar that matches this unit's team.
	/// </summary>
	protected void UpdateHealthBar()
	{
		if (team == Team.Player)
		{
			HealthBarController.Instance.PlayerHealth = this._health;
		}
		else
		{
			HealthBarController.Instance.EnemyHealth = this._health;
		}
	}

	protected void UpdateArmorBar()
	{
		if (team == Team.Player)
		{
			HealthBarController.Instance.PlayerArmor = this._armor;
		}
		else
		{
			HealthBarController.Instance.EnemyArmor = this._armor;
		}
	}

	Coroutine rotateRoutine;

	public void SetLookingLeft(bool state)
	{
		// Turning is refused while dead, kinematic, blocked, or when the animator disallows
		// rotation.
		if (this.isDead || this.myRigidbody.isKinematic || this.blockedTouches || !this.myAnimatorManager.CanRotate())
		{
			return;
		}

		if (this.combos)
		{
			if (this.combos.isComboActive)
			{
				return;
			}
			else
			{
				this.combos.SetLookingLeft(state);
			}
		}

		this.isLookingLeft = state;

		// Stops a running turn so two lerps don't fight over graphicsParent.
		if (this.rotateRoutine != null)
		{
			StopCoroutine(this.rotateRoutine);
		}
		rotateRoutine = StartCoroutine(this.RotateLerp());

		if (myWeapon)
		{
			// Flips the weapon half a turn about the vertical axis through the unit so it faces
			// the new side.
			this.myWeapon.MyTransform.RotateAround(this.myTransform.position, Vector3.up, 180);
			this.myWeapon.isLookingLeft = this.isLookingLeft;
		}
	}
	/// <summary>
	/// Cached so each frame of RotateLerp reuses one yield instruction.
	/// </summary>
	WaitForEndOfFrame wait = new WaitForEndOfFrame();

	IEnumerator RotateLerp()
	{
		Quaternion rot = graphicsParent.localRotation;
		// Faces yaw 270 for left and 90 for right.
		Quaternion newRot = Quaternion.Euler(0, this.isLookingLeft ? 270 : 90, 0);
		float t = 0f;

		while (t < 1)
		{
			// t gains 3 per second, so the turn finishes in about a third of a second; Lerp clamps
			// the final overshoot past 1.
			t += Time.deltaTime * 3f;
			graphicsParent.localRotation = Quaternion.Lerp(rot, newRot, t);
			yield return wait;
		}
	}

	public void SetTeam(Team t)
	{
		this.team = t;
		// Places the unit on its team layer, and the next line lets the ground raycast also hit
		// the opponent's layer.
		this.gameObject.layer = t == Team.Enemy ? LayerMask.NameToLayer("Enemy") : LayerMask.NameToLayer("Player");

		this.layerMask |= (1 << (t == Team.Player ? LayerMask.NameToLayer("Enemy") : LayerMask.NameToLayer("Player")));

		if (this.myWeapon)
		{
			this.myWeapon.SetTeam(t);
		}

		if (combos)
		{
			combos.SetTeam(t);
		}
	}


	void OnCollisionEnter(Collision c)
	{
		// NETWORK
		if (GameSettings.Instance.isOnlineMultiplayerGame
			&& photonView != null
			&& !photonView.isMine)
		{
			return;
		}

		if (c.collider.CompareTag("Weapon"))
		{
			// Within the hit-immunity window weapon contacts are ignored entirely, including the
			// hit sound.
			if (this._damageTakenTimeout <= 0)
			{
				AudioManager.Instance.PlayEffect(AudioGame.Instance.RandomWeaponHit, false, 1f);

				// The Projectile may sit on the collider or on its rigidbody's object, so both are
				// tried.
				Projectile enemyProj = c.collider.transform.GetComponent<Projectile>();
				if (enemyProj == null)
				{
					enemyProj = c.rigidbody.GetComponent<Projectile>();
				}

				// DmgDealt ensures each projectile hits once, and a unit's own projectiles are
				// ignored.
				if (enemyProj && !enemyProj.DmgDealt && (enemyProj.Owner != this) && enemyProj.IsActive)
				{
					Transform smokeEffect = Resources.Load<Transform>("SmokePuffRed");

					Instantiate(smokeEffect, c.contacts[0].point, Quaternion.identity);

					this.AddDamage(enemyProj.damage);
					enemyProj.DmgDealt = true;
				}
				else
				{
					Meelee enemyMeelee = c.collider.transform.GetComponent<Meelee>();

					if (enemyMeelee && !enemyMeelee.DmgDealt && (enemyMeelee.Owner != this) && enemyMeelee.IsActive)
					{
						Transform smokeEffect = Resources.Load<Transform>("SmokePuffRed");

						Instantiate(smokeEffect, c.contacts[0].point, Quaternion.identity);

						this.AddDamage(enemyMeelee.damage);
						enemyMeelee.DmgDealt = true;
						// Melee hits also disable the weapon collider and knock the unit back with
						// the weapon's knockForce.
						enemyMeelee.myCollider.enabled = false;
						this.BounceOff(c.collider.transform.root.position, c.collider.transform.root.position, enemyMeelee.knockForce);
					}
				}
			}
		}
		else if (c.collider.CompareTag(unitTag))
		{
			// When the other unit is lower, this unit is standing on it and is pushed off.
			if (c.collider.transform.position.y < this.myTransform.position.y)
			{
				this.BounceOff(c.collider.transform.position, c.contacts[0].point);
			}
			else
			{
				if (myTransform.position.x < c.collider.transform.position.x)
				{
					// Example: this unit at x 0, the other at x 1, moving right; the hit point is
					// one unit to the right, so the push is (-1, 0.5, 0) times 10, driving it back
					// left.
					if ((myController != null && myController.moveX > 0f) || this.deltaPosition.x > 0) // move right
					{
						this.BounceOff(Vector3.zero, this.myTransform.position + Vector3.right, 10);
						return;
					}
				}

				if (myTransform.position.x > c.collider.transform.position.x)
				{
					if ((myController != null && myController.moveX < 0f) || this.deltaPosition.x < 0) // move left
					{
						this.BounceOff(Vector3.zero, this.myTransform.position - Vector3.right, 10);
					}
				}

			}
		}
	}

	void OnCollisionStay(Collision c)
	{
		// NETWORK
		if (GameSettings.Instance.isOnlineMultiplayerGame
			&& photonView != null
			&& !photonView.isMine)
		{
			return;
		}

		if (c.collider.CompareTag(unitTag))
		{
			if (c.collider.transform.position.y < this.myTransform.position.y)
			{
				this.BounceOff(c.collider.transform.position, c.contacts[0].point);
			}
		}
	}

	protected void BounceOff(Vector3 otherPos, Vector3 hitPos, float force = 1)
	{
		// Applies the push locally, then sends the resulting velocity to other clients only if the
		// push was applied.
		bool rigidbodyChanged = BounceOffInternal(otherPos, hitPos, force);
		if (GameSettings.Instance.isOnlineMultiplayerGame
			&& rigidbodyChanged
			&& photonView != null)
		{
			photonView.RPC("SyncRigidbodyVelocity", PhotonTargets.Others, this.myRigidbody.velocity);
		}
	}

	[PunRPC]
	protected void SyncRigidbodyVelocity(Vector3 velocity)
	{
		this.myRigidbody.velocity = velocity;
	}

	protected bool BounceOffInternal(Vector3 otherPos, Vector3 hitPos, float force = 1)
	{
		bool rigidbodyChanged = false;
		if (this.colliderTimeout <= 0)
		{
			Vector3 myPos = myTransform.position;
			// Flattens y so the push is horizontal, then sets a fixed upward part.
			otherPos.y = hitPos.y = myPos.y = 0;
			Vector3 dir = myPos - hitPos;
			dir.y = 0.5f;
			// Example: myPos x 2, hit x 1, colliderForce 5, mass 1 adds (5, 2.5, 0); any force of
			// exactly 1 uses colliderForce.
			this.myRigidbody.velocity += dir * (force != 1f ? force : colliderForce) / this.myRigidbody.mass;
			this.colliderTimeout = 0.5f;

			rigidbodyChanged = true;
		}

		// The bot is stopped even when the cooldown blocked the push.
		if (botControlled && this.MyBot != null)
		{
			this.MyBot.StopMove();
		}

		return rigidbodyChanged;
	}

	protected bool CanAttack()
	{
		return this.attackTimeout <= 0;
	}

	public bool CanCombo()
	{
		// Needs a combos component, an expired combo timeout, and a positive cooldown for the
		// active combo.
		return this.combos != null && this.comboTimeout <= 0 && this.combos.GetComboCooldown(this.activeComboIndex) > 0;
	}

	protected void SetComboTimeoutToZero()
	{
		this.comboTimeout = 0;
	}

	protected void UpdateAttackTimeout()
	{
		this.attackTimeout -= Time.deltaTime;
	}

	protected void UpdateComboTimeout()
	{
		this.comboTimeout -= Time.deltaTime;
	}

	protected void ResetAttackTimeout()
	{
		this.attackTimeout = 1f / this.rateOfFire;
	}

	protected void ResetComboTimeout(int comboIndex)
	{
		// Example: an execute time of 1.5 and a cooldown of 4 block the next combo for 5.5 s.
		this.comboTimeout = this.combos.GetComboExecuteTime(comboIndex) + this.combos.GetComboCooldown(comboIndex);
	}

	public void SetImmortal(bool state)
	{
		this.isImmortal = state;
	}

	public void SetKinematic(bool state)
	{
		this.myRigidbody.isKinematic = state;
	}

	public void Freeze()
	{
		// OR keeps any constraints already set and adds the X and Y position locks.
		this.myRigidbody.constraints |= RigidbodyConstraints.FreezePositionY;
		this.myRigidbody.constraints |= RigidbodyConstraints.FreezePositionX;

		myAnimatorManager.SetWalkSpeed(0);
	}

	public void UnFreeze()
	{
		// Clears only the two position locks, so other constraints survive.
		this.myRigidbody.constraints &= ~RigidbodyConstraints.FreezePositionY;
		this.myRigidbody.constraints &= ~RigidbodyConstraints.FreezePositionX;

		myAnimatorManager.MyAnimator.speed = 1;
	}

	public void SetBlockTouches(bool state, float duration = -1)
	{
		this.blockedTouches = state;
		// The default of -1 blocks with no timer; any duration above -1 schedules an unblock.
		if (duration > -1)
		{
			StartCoroutine(BlockTouchesTimeout(duration));
		}
	}

	IEnumerator BlockTouchesTimeout(float duration)
	{
		yield return new WaitForSeconds(duration);
		// Always unblocks when the wait ends, whatever the current state is.
		this.blockedTouches = false;
	}

	/// <summary>
	/// Input entry points that each concrete unit implements.
	/// </summary>
	public abstract void OnJumpPress();
	
	public abstract void OnAttackPress();

	public abstract void OnAttackRelease();

	public abstract void OnComboPress();

	/// <summary>
	/// Latest horizontal input; replayed by Update while in a room and sent over the network.
	/// </summary>
	protected float lastMove;

	public void Move(float x)
	{
		if (isDead)
		{
			return;
		}

		if (!GameSettings.Instance.isLocalMultiplayerGame && team == Team.Player)
		{
			// Reports the input sign to mini games even when movement is blocked: -1 for left, 1
			// for right, 2 for none.
			MiniGamesManager.Instance.Interact(MiniGamesManager.InputType.joystick, x < 0 ? -1 : x > 0 ? 1 : 2);
		}

		if (myRigidbody.isKinematic || this.blockedTouches)
		{
			return;
		}

		myAnimatorManager.SetMove (x);

		// Animate
		if (this.myAnimatorManager.CanWalk())
		{
			// Walk animation speed is |x| times 2 times moveSpeed: x of 0.5 with moveSpeed 1 gives
			// 1.
			myAnimatorManager.SetWalkSpeed(Mathf.Abs(x) * 2f * this.moveSpeed);
		}
		else
		{
			myAnimatorManager.SetWalkSpeed(0);
		}

		if (isOnGround && this.myAnimatorManager.CanWalk())
		{
			// Forward and backward are relative to facing, so the same x picks opposite animations
			// when facing left or right.
			if (x < 0) // walking forwards
			{
				if (this.isLookingLeft)
				{
					if (!myAnimatorManager.IsWalkingForward())
					{
						myAnimatorManager.PlayWalkForwardAnimation();
					}
				}
				else
				{
					if (!myAnimatorManager.IsWalkingBackwards())
					{
						myAnimatorManager.PlayWalkBackwardsAnimation();
					}
				}
			}
			else if (x > 0) // walking backwards
			{
				if (this.isLookingLeft)
				{
					if (!myAnimatorManager.IsWalkingBackwards())
					{
						myAnimatorManager.PlayWalkBackwardsAnimation();
					}
				}
				else
				{
					if (!myAnimatorManager.IsWalkingForward())
					{
						myAnimatorManager.PlayWalkForwardAnimation();
					}
				}
			}
			else if (!myAnimatorManager.IsIdleAnimationPlaying())
			{
				myAnimatorManager.PlayIdleAnimation();
			}
		}

		// Levitation runs independently of the ground check and reuses the walk animations for
		// movement.
		if (isLevitating)
		{
			if (x < 0) // walking forwards
			{
				if (this.isLookingLeft)
				{
					if (!myAnimatorManager.IsLevitatingForward())
					{
						myAnimatorManager.PlayWalkForwardAnimation();
					}
				}
				else
				{
					if (!myAnimatorManager.IsLevitatingBackwards())
					{
						myAnimatorManager.PlayWalkBackwardsAnimation();
					}
				}
			}
			else if (x > 0) // walking backwards
			{
				if (this.isLookingLeft)
				{
					if (!myAnimatorManager.IsLevitatingBackwards())
					{
						myAnimatorManager.PlayWalkBackwardsAnimation();
					}
				}
				else
				{
					if (!myAnimatorManager.IsLevitatingForward())
					{
						myAnimatorManager.PlayWalkForwardAnimation();
					}
				}
			}
			else if (!myAnimatorManager.IsIdleLevitationPlaying())
			{
				myAnimatorManager.PlayIdleLevitationAnimation();
			}
		}

		this.lastMove = x;

		// Walk schemes move the body only for nonzero input, lean schemes only blend the animator,
		// and lean-walk schemes do both.
		if (controllerType == ControllerType.ArrWalk || controllerType == ControllerType.JoyWalk 
			|| controllerType == ControllerType.JoyWalkSwing)
		{
			if (myAnimatorManager.CanJump () && x != 0) 
			{
				// Walk speed per call is x * 5 * moveSpeed units per second scaled by the frame
				// time: x 1 and moveSpeed 1 give 0.1 units at a 0.02 s frame.
				myRigidbody.MovePosition (myTransform.position + (Vector3.right * x) * Time.deltaTime * 5f * moveSpeed); // walk controll
			}
		}
		else if (controllerType == ControllerType.ArrLean || controllerType == ControllerType.JoyLean)
		{
			Lean(x);
		}
		else if (controllerType == ControllerType.ArrLeanWalk || controllerType == ControllerType.JoyLeanWalk)
		{
			if (myAnimatorManager.CanJump())
			{
				myRigidbody.MovePosition(myTransform.position + (Vector3.right * x) * Time.deltaTime * 5f * moveSpeed);
			}

			Lean(x);
		}
	}

	void Lean(float lean)
	{
		// Mirrored when facing left so the same blend means leaning the same way relative to the
		// body: 0.7 becomes -0.7.
		if(isLookingLeft)
		{
			lean *= -1;
		}

		myAnimatorManager.MyAnimator.SetFloat("ManualBlend", lean);
	}

	#region Sounds

	protected void PlayJumpStartSound()
	{
		AudioManager.Instance.PlayEffect(AudioGame.Instance.jumpStart);
	}
	protected void PlayJumpEndSound()
	{
		AudioManager.Instance.PlayEffect(AudioGame.Instance.jumpEnd);
	}
	#endregion

	public void AddCustomForce(Vector3 force)
	{
		// Ignored while touches are blocked or the body is kinematic.
		if (!this.blockedTouches && !this.myRigidbody.isKinematic)
		{
			this.myRigidbody.AddForce(force);
		}
	}

	/// <summary>
	/// Hook for units with an intro; empty here.
	/// </summary>
	public virtual void SkipIntro()
	{

	}

	protected RigidbodyState rigidbodyState;

	protected void OnPauseGame(bool state)
	{
		Debug.Log("BaseUnit::OnGamePause");
		// The snapshot is taken before the body turns kinematic so unpausing restores its
		// pre-pause physics state.
		if (state)
		{
			rigidbodyState = new RigidbodyState(this.myRigidbody);
			this.myRigidbody.isKinematic = true;
			this.myAnimatorManager.MyAnimator.enabled = false;
		}
		else
		{
			rigidbodyState.CopyBack(ref this.myRigidbody);
			this.myAnimatorManager.MyAnimator.enabled = true;
		}
	}

	private void OnDestroy()
	{
		// Destroys the first shadow found that follows this transform, then stops looking.
		var shadows = FindObjectsOfType<ShadowGrounded>();
		foreach(var shadow in shadows)
		{
			if(shadow != null && shadow.myParent == this.myTransform)
			{
				DestroyImmediate(shadow.gameObject);
				break;
			}
		}

		// Unsubscribes with the stored delegate from Awake.
		GameStateManager.GamePaused.OnChanged -= pauseAction;
	}

	public float GetPercentualHP()
	{
		// Live health as a fraction of max: 30 of 120 gives 0.25.
		return _health / health;
	}

	#region Network Synchronization

	/// <summary>
	/// Starts at 15 so the first position received is applied at once.
	/// </summary>
	int counter = 15;

	public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if (photonView == null)
		{
			return;
		}

		if (stream.isWriting)
		{
			// Send data
			if (photonView.isMine)
			{
				// Fields are written in the same order the receiving branch reads them: move, 2D
				// position, lean.
				stream.SendNext(this.lastMove);
				stream.SendNext(new Vector2(this.transform.position.x, this.transform.position.y));
				// The idle lean is negated when facing left, matching the mirroring Lean applies.
				stream.SendNext(isLookingLeft ? -(this.myAnimatorManager.GetIdleLean()) : this.MyAnimatorManager.GetIdleLean());
			}
		}
		else
		{
			// Receiving data
			this.lastMove = (float)stream.ReceiveNext();

			Vector2 pos = (Vector2)stream.ReceiveNext();

			// Position is snapped on the first message and then every fifth, at messages 1, 6, 11
			// and so on, with z forced to 0.
			if (counter >= 5)
			{
				counter = 0;
				this.transform.position = new Vector3(pos.x, pos.y, 0);
			}
			counter++;

			nextLean = (float)stream.ReceiveNext();
		}
	}

	/// <summary>
	/// Lean target received from the owner; Update eases the animator toward it on remote units.
	/// </summary>
	float nextLean;

	#endregion
}
