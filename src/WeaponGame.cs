/*
 * Holds, aims and throws projectiles for the unit that owns it, and draws an aim guide.
 * CreateProjectile spawns a projectile parented to spawnPivot. FireProjectile detaches it, sets
 * its velocity or force from the aim direction, records a predicted trajectory, activates it and
 * tracks it until its destroyAction removes it. SetLastDir stores the aim used when lean is near
 * zero, and SetTempForceMultiplier overrides the throw strength for one throw. The trajectory, hit
 * prediction and guide code repeat the same aim calculation and step a point under gravity until
 * it reaches y = 0 or below.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponGame : MonoBehaviour
{
    protected Transform myTransform;
	public Transform MyTransform { get { return myTransform; } }

	[Header("Unit Settings")]
	public float damage;
	public Transform projectilePrefab;
	public Transform CurrentProjectile { get{ return currentProjectile;}}

	public List<Projectile> SpawnedProjectiles { get { return spawnedProjectiles; } }

	public Meelee meelee;
	public AudioItem meleeClip;
	[Header("Pivots")]
	public Transform spawnPivot;
	public Transform throwPivot;
	public Transform leftHandThrowPivot;

	[HideInInspector]
	public bool isReady;
	[HideInInspector]
	public bool isActive;
	[HideInInspector]
	public bool isLookingLeft;

    public bool TutorialGuide { get { return tutorialGuide; } set { tutorialGuide = value; } }

	[HideInInspector]
	public Team team;

	public float weaponSpeed = 2.5f;
	public float projectileForce = 5;

	private BaseUnit myUnit;
	private Vector3 lastThrowDir;
	private Transform currentProjectile;
	private List<Projectile> spawnedProjectiles = new List<Projectile>();
	/// <summary>
	/// A value above -1 replaces projectileForce * velocityPlus with value * projectileForce for
	/// the next throw only.
	/// </summary>
	private float tempForceMultiplier = -1;

	public float anglePlus;
	/// <summary>
	/// Extra speed factor used on physics throws, in GetProjectileTrajectory and in the guide, but
	/// not in WouldHitUnit or WouldHitObstacles.
	/// </summary>
	private float velocityPlus = 1.1f;

	private int layer;

    public int Layer { get { return layer; } }

	/// <summary>
	/// Layer that the unit-hit prediction raycasts against, chosen by SetTeam.
	/// </summary>
	private int hitLayer;

	protected void Awake()
	{
		myTransform = transform;

		// Read from the parent, so the weapon expects to sit under an object that carries a
		// BaseUnit.
		myUnit = transform.parent.GetComponent<BaseUnit>();

		lr = gameObject.GetComponent<LineRenderer>();

		// The guide line starts hidden; FixedUpdate enables it only while a projectile is held.
		if (lr != null)
			lr.enabled = false;
	}

	[HideInInspector]
	public bool jumping;

	public void SetTeam(Team t)
	{
		team = t;

		// Any team other than Player gets the enemy layers.
		if (t == Team.Player)
		{
			layer = LayerMask.NameToLayer("PlayerWeapon");
			hitLayer = LayerMask.NameToLayer("Enemy");
		}
		else
		{
			layer = LayerMask.NameToLayer("EnemyWeapon");
			hitLayer = LayerMask.NameToLayer("Player");
		}

		gameObject.layer = layer;
	}

	/// <summary>
	/// Stores the current aim; throws and predictions use it whenever lean is within 0.001 of zero.
	/// </summary>
	public void SetLastDir()
	{
		lastThrowDir = throwPivot.forward;
	}

	[HideInInspector]
	public float leanAngle;

	public void SetTempForceMultiplier(float f)
	{
		tempForceMultiplier = f;
	}

	public void SetCollisions(bool state)
	{
		// Toggles only the melee collider; thrown projectiles switch their own layers through
		// Projectile.SetCollisions.
		if (meelee)
		{
			meelee.myCollider.enabled = state;
		}
	}

	public float GetDamage()
	{
		return damage;
	}

	public void PlayFlingSound()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.weaponFling, false, 1);
	}

	public void CreateProjectile(Transform prefabOverride = null)
	{
		// With no prefab at all nothing is created and isReady is left unchanged.
		if (prefabOverride == null && projectilePrefab == null)
			return;

		// Only one projectile is held at a time, so an unthrown one is destroyed and replaced.
		if (currentProjectile != null)
		{
			Destroy(currentProjectile.gameObject);
		}

		currentProjectile = Instantiate(prefabOverride == null ? projectilePrefab : prefabOverride
			, spawnPivot.position, spawnPivot.localRotation);

		currentProjectile.gameObject.layer = layer;

		// Parenting to spawnPivot and resetting the local pose keeps the held projectile on the
		// pivot, and its scale is restored from the prefab that was used.
		currentProjectile.parent = spawnPivot;
		currentProjectile.localPosition = Vector3.zero;
		currentProjectile.localRotation = Quaternion.identity;
		currentProjectile.localScale = prefabOverride != null ? prefabOverride.localScale : projectilePrefab.localScale;

		currentProjectile.GetComponent<Projectile>().damage = GetDamage();

		Projectile proj = currentProjectile.GetComponent<Projectile>();
		proj.team = team;

		proj.Owner = myUnit;
		proj.MyWeapon = this;

		// Bot-controlled units link the projectile to their bot so hits and misses are reported
		// back.
		if (myUnit != null && myUnit.botControlled)
		{
			proj.MyBot = myUnit.MyBot;
		}

		isReady = true;
	}

	public Projectile FireProjectile(float lean)
	{
		if (currentProjectile == null)
		{
			CreateProjectile();
		}

		// Near-zero lean reuses the direction saved by SetLastDir. The sign of x is then forced to
		// match facing, so (0.6, 0.8, 0) while looking left becomes (-0.6, 0.8, 0), and z is
		// dropped to keep the throw in the plane.
		Vector3 forward = Mathf.Abs(lean) < 0.001f ? lastThrowDir : throwPivot.forward;

		if (isLookingLeft)
		{
			if (forward.x > 0)
			{
				forward.x *= -1;
			}
		}
		else
		{
			if (forward.x < 0)
			{
				forward.x *= -1;
			}
		}

		forward.z = 0;

		Debug.DrawLine(spawnPivot.position, spawnPivot.position + forward * 5, Color.blue, 2);

		// Detached and flattened to z = 0 before physics takes over.
		currentProjectile.parent = null;

		Vector3 pos = currentProjectile.position;
		pos.z = 0;
		currentProjectile.position = pos;

		Projectile proj = currentProjectile.GetComponent<Projectile>();

		spawnedProjectiles.Add(proj);

        // Removes the projectile from the tracked list when it is destroyed, whatever destroys it.
        proj.destroyAction = delegate
        {
            if (spawnedProjectiles.Contains(proj))
                spawnedProjectiles.Remove(proj);
        };

		Rigidbody rb = proj.MyRigidbody;

		if (rb != null)
		{
			rb.isKinematic = false;

            // With projectileForce 5 and no multiplier the speed is 5 * 1.1 = 5.5; with a
            // multiplier of 2 it is 2 * 5 = 10, without the 1.1 factor.
            rb.velocity = forward * (tempForceMultiplier > -1 ? tempForceMultiplier * projectileForce : projectileForce * velocityPlus);

			// Turns the velocity about z by anglePlus times its angle from the facing horizontal.
			// The opposite axes for the two facings make the turn mirror between left and right.
			if (anglePlus > 0)
			{
				if (isLookingLeft)
				{
					float ang = Vector3.Angle(rb.velocity, Vector3.left);

					rb.velocity = Quaternion.AngleAxis(ang * anglePlus, Vector3.forward) * rb.velocity;
				}
				else
				{
					float ang = Vector3.Angle(rb.velocity, Vector3.right);

					rb.velocity = Quaternion.AngleAxis(ang * anglePlus, Vector3.back) * rb.velocity;
				}
			}
		}
		else
		{
			// Without a rigidbody the projectile moves horizontally only: the direction becomes
			// exactly left or right, so projectileForce 5 gives a force of magnitude 5.
			forward.y = 0;
			forward.x = forward.x < 0 ? -1 : 1;

			proj.force = forward * (tempForceMultiplier > -1 ? tempForceMultiplier * projectileForce : projectileForce);
		}

		// Has to run before currentProjectile is cleared, because the trajectory starts from its
		// position.
		proj.trajectory = GetProjectileTrajectory(lean);

		proj.Activate();

		currentProjectile = null;

		PlayFlingSound();

		isReady = false;

		// Reset here so the override affects only this throw.
		tempForceMultiplier = -1;

		return proj;
	}

	/// <summary>
	/// Steps the path at the fixed timestep from the held projectile's position, and the first
	/// point is the start, so a start at or below y = 0 yields a single point. It uses the default
	/// throw speed and ignores any temporary multiplier.
	/// </summary>
	List<Vector3> GetProjectileTrajectory(float lean)
	{
		Vector3 start = currentProjectile.position;
		start.z = 0;

		Vector3 forward = Mathf.Abs(lean) < 0.001f ? lastThrowDir : throwPivot.forward;

		if (isLookingLeft)
		{
			if (forward.x > 0)
			{
				forward.x *= -1;
			}
		}
		else
		{
			if (forward.x < 0)
			{
				forward.x *= -1;
			}
		}

		forward.z = 0;

		Vector3 velocity = forward * projectileForce * velocityPlus;

		if (anglePlus > 0)
		{
			if (isLookingLeft)
			{
				float ang = Vector3.Angle(velocity, Vector3.left);

				velocity = Quaternion.AngleAxis(ang * anglePlus, Vector3.forward) * velocity;
			}
			else
			{
				float ang = Vector3.Angle(velocity, Vector3.right);

				velocity = Quaternion.AngleAxis(ang * anglePlus, Vector3.back) * velocity;
			}
		}

		List<Vector3> poss = new List<Vector3>();
		poss.Add(start);

		while (start.y > 0)
		{
			Vector3 last = start;

			start += velocity * Time.fixedDeltaTime;
			velocity += Physics.gravity * Time.fixedDeltaTime;

			poss.Add(start);
		}

		return poss;
	}

	public void DropProjectile()
	{
		if (currentProjectile == null)
			return;

		// Releases the held projectile without firing it: it is neither activated nor added to the
		// tracked list.
		currentProjectile.parent = null;
		Projectile proj = currentProjectile.GetComponent<Projectile>();
		Rigidbody rb = proj.MyRigidbody;

		if (rb != null)
		{
			rb.isKinematic = false;
			// The impulse pushes it away from the facing side by 2.5 to 4 along x, with a small
			// upward part of 0.2 to 0.7.
			rb.AddForce(new Vector3(isLookingLeft ? Random.Range(2.5f, 4) : Random.Range(-4f, -2.5f), Random.Range(0.2f, 0.7f), 0), ForceMode.Impulse);
		}

		SelfDestruct sd = currentProjectile.gameObject.AddComponent<SelfDestruct>();
		// The added SelfDestruct has its lifetime shortened by 3 from its starting value.
		sd.timeToLive -= 3;

		currentProjectile = null;
	}

	public void HitCallback(HitType type)
	{
		// A boss's weapon hitting ground raises the boss's roar count; other hits change nothing
		// here.
		if (myUnit.isBoss && type == HitType.ground)
		{
			(myUnit as Boss).CurrentRoarCount++;
		}
	}

	/// <summary>
	/// Predicts a hit on the opposing team's layer along a path that leaves out velocityPlus and
	/// anglePlus. At each step it casts a ray along the velocity for one frame's travel, and only
	/// hit points above y = 0.3 count. Returns false when nothing is held.
	/// </summary>
	public bool WouldHitUnit(float lean)
	{
		if (currentProjectile == null)
			return false;

		Vector3 start = currentProjectile.position;
		start.z = 0;

		Vector3 forward = Mathf.Abs(lean) < 0.001f ? lastThrowDir : throwPivot.forward;

		if (isLookingLeft)
		{
			if (forward.x > 0)
			{
				forward.x *= -1;
			}
		}
		else
		{
			if (forward.x < 0)
			{
				forward.x *= -1;
			}
		}

		forward.z = 0;

		Vector3 velocity = forward * projectileForce;

		while (start.y > 0)
		{
			Vector3 last = start;

			start += velocity * Time.fixedDeltaTime;
			velocity += Physics.gravity * Time.fixedDeltaTime;

			Debug.DrawLine(last, start, Color.red, 0.1f);

			RaycastHit hit;

			if (Physics.Raycast(start, velocity, out hit, velocity.magnitude * Time.deltaTime, 1 << hitLayer))
			{
				//hit layer is unit, raycast is on the same height
				if (hit.point.y > 0.3f)
				{
					return true;
				}
			}
		}

		return false;
	}

	public float helperStartOffset;

	float impactCheckSpeedUp = 3;

	LineRenderer lr;
	bool lrColorsSet;

	Color playerColor = Color.red;
	Color enemyColor = new Color(0, 0.54509807f, 1, 1);

	List<Vector3> poss = new List<Vector3>();

	private bool tutorialGuide;

	void FixedUpdate()
    {
		// Outside local multiplayer the enemy weapon never draws a guide and leaves its line
		// renderer as it was.
		if (!Singleton<GameSettings>.Instance.isLocalMultiplayerGame && team == Team.Enemy)
			return;
        

		// The guide needs showGuide, no active mini game, a living owner with no active combo, and
		// either a running game or the tutorial flag.
		if (GameSettings.showGuide && !Singleton<MiniGamesManager>.Instance.IsActive && !myUnit.IsDead && !myUnit.combos.isComboActive)
		{
            if (Singleton<GameController>.Instance.IsActive || tutorialGuide)
            {
                Vector3 start = spawnPivot.position;

                Vector3 forward = Mathf.Abs(leanAngle) < 0.0001f ? lastThrowDir : throwPivot.forward;

                if (isLookingLeft)
                {
                    if (forward.x > 0)
                    {
                        forward.x *= -1;
                    }
                }
                else
                {
                    if (forward.x < 0)
                    {
                        forward.x *= -1;
                    }
                }

                forward.z = 0;

                Vector3 velocity = forward * projectileForce * velocityPlus;

                if (anglePlus > 0)
                {
                    if (isLookingLeft)
                    {
                        float ang = Vector3.Angle(velocity, Vector3.left);

                        velocity = Quaternion.AngleAxis(ang * anglePlus, Vector3.forward) * velocity;
                    }
                    else
                    {
                        float ang = Vector3.Angle(velocity, Vector3.right);

                        velocity = Quaternion.AngleAxis(ang * anglePlus, Vector3.back) * velocity;
                    }
                }

                // Aims within 20 degrees of straight down, or exactly horizontal, hide the guide.
                float angle = Vector3.Angle(velocity, Vector3.down);

                if (angle < 20 || angle == 90)
                {
                    if (lr != null)
                        lr.enabled = false;

                    return;
                }

                poss.Clear();

                Vector3 g = Physics.gravity;

                // Points closer than helperStartOffset to the pivot are skipped. After that the
                // step grows to impactCheckSpeedUp times the fixed timestep, three by default, so
                // fewer points cover the rest of the arc.
                bool startAdding = false;

                while (start.y > 0)
                {
                    Vector3 last = start;

                    float calcTime = Time.fixedDeltaTime * (startAdding ? impactCheckSpeedUp : 1);
                    start += velocity * calcTime;
                    velocity += g * calcTime;

                    if (!startAdding)
                    {
                        float dist = Vector3.Distance(spawnPivot.position, start);

                        if (dist >= helperStartOffset)
                        {
                            startAdding = true;
                        }
                    }

                    if (startAdding)
                    {
                        poss.Add(start);
                    }
                }

                if (lr == null)
                    lr = gameObject.GetComponent<LineRenderer>();

                // The line is drawn only while a projectile is held.
                if (currentProjectile != null && lr != null)
                {
                    // Colors are set once, on first use, because material access creates a
                    // per-renderer copy.
                    if (!lrColorsSet)
                    {
                        lrColorsSet = true;

                        if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
                        {
                            if (team == Team.Player)
                            {
                                lr.material.color = playerColor;
                            }
                            else
                            {
                                lr.material.color = enemyColor;
                            }
                        }
                        else
                        {
                            lr.material.color = Color.white;
                        }


                    }

                    lr.enabled = true;

                    lr.SetVertexCount(poss.Count);
                    lr.SetPositions(poss.ToArray());
                }
                else
                {
                    if (lr != null)
                        lr.enabled = false;
                }
            }
            else
            {
                if (lr != null)
                    lr.enabled = false;
            }
		}
		else
		{
			if (lr != null)
				lr.enabled = false;
		}
	}

	/// <summary>
	/// Starts from the weapon's own position rather than the held projectile and casts against
	/// layer 10 only. A ray hit counts when its collider belongs to one of the given obstacles, and
	/// an empty list returns false at once.
	/// </summary>
	public bool WouldHitObstacles(List<BaseObstacle> obstacles, float lean)
	{
		if (obstacles.Count == 0)
			return false;

		Vector3 start = myTransform.position;

		Vector3 forward = Mathf.Abs(lean) < 0.001f ? lastThrowDir : throwPivot.forward;

		if (isLookingLeft)
		{
			if (forward.x > 0)
			{
				forward.x *= -1;
			}
		}
		else
		{
			if (forward.x < 0)
			{
				forward.x *= -1;
			}
		}

		forward.z = 0;

		Vector3 velocity = forward * projectileForce;

		while (start.y > 0)
		{
			Vector3 last = start;

			start += velocity * Time.fixedDeltaTime;
			velocity += Physics.gravity * Time.fixedDeltaTime;

			RaycastHit hit;

			if (Physics.Raycast(start, velocity, out hit, velocity.magnitude * Time.deltaTime, 1 << 10))
			{
				for (int i = 0; i < obstacles.Count; ++i)
				{
					if (obstacles[i].myCollider == hit.collider)
						return true;
				}
			}
		}

		return false;
	}

	public void DestroySpawnedProjectiles()
	{
		for (int i = spawnedProjectiles.Count - 1; i >= 0; i--)
		{
			if (spawnedProjectiles[i] != null)
			{
				// Immediate destroy fires each destroyAction at once, which removes the entry from
				// this list during the loop. Walking backward keeps the remaining entries in place,
				// and the Clear below empties what is left.
				DestroyImmediate(spawnedProjectiles[i].gameObject);
			}
		}

		spawnedProjectiles.Clear();
	}

	/// <summary>
	/// Plays the melee sound, then hands the attack to the melee component.
	/// </summary>
	public void MeleeAttack()
	{
		Singleton<AudioManager>.Instance.PlayEffect(meleeClip, false, 1);
		meelee.Attack();
	}
}
