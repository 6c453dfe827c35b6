/*
 * Drives one thrown projectile from firing to removal. A weapon instantiates it, and Activate
 * marks it active, registers it with the game controller and sets its initial facing and spin.
 * Update then advances a timer, fades the projectile out after duration, and moves it by force
 * when physics is off. Trigger and collision entries apply damage, knockback, area damage, bot hit
 * or miss reports and weapon callbacks. A pause handler subscribed in Awake freezes the rigidbody,
 * and OnDestroy unsubscribes it and then runs destroyAction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Projectile : MonoBehaviour
{
	private Transform myTransform;
	public float damage;

	public Transform MyTransform{ get{ return myTransform; } }
	private Rigidbody myRigidbody;
	public Rigidbody MyRigidbody{ get{ return myRigidbody; } }
	private SelfDestruct selfDestruct;

	[HideInInspector]
	public Vector3 force;

	private bool isActive;

	public bool IsActive{ get{ return isActive; } }

	public float startDelay;
	public float duration;

	public Direction localRotDir;
	public float localRotSpeed;
	public Transform localTransform;

	[HideInInspector]
	public Team team;
	public Collider myCollider;

	/// <summary>
	/// Set after the first damage a trigger contact deals, so through triggers one projectile
	/// damages at most one unit.
	/// </summary>
	public bool DmgDealt { get; set; }

	public float angular;

	public ParticleSystem activeParticles;

	public Transform hitParticles;
	public bool destroyOnHit;

	private bool particleFired;

	public float knockForce = 1f;

	public BaseUnit Owner { get; set; }

	public float forwardLerp = 0.35f;
	public bool lookForward = true;

	public bool initialHitOnly = true;

	/// <summary>
	/// Kept in a field so OnDestroy can unsubscribe the same delegate that Awake subscribed.
	/// </summary>
	private System.Action<bool> pauseAction;

	public Bot MyBot { get; set; }

	/// <summary>
	/// Invoked from OnDestroy; WeaponGame sets it to drop this projectile from its spawned list.
	/// </summary>
	public System.Action destroyAction;

	[Header("Radius dmg")]
	public bool doesRadiusDmg;

	public GameObject enableOnFire;

	public GameObject[] rotateWhenFlipped;

	[Header("Sound")]
	public AudioSource audioSource;
	public AudioSource destroySoundSource;
	public AudioItem destroyClip;

	public bool usePhysics = true;

	/// <summary>
	/// Seconds accumulated in Update while active and unpaused, compared with both startDelay and
	/// duration.
	/// </summary>
	private float t;

	public WeaponGame MyWeapon { get; set; }
	public float dmgRadius = 1.0f;

	public List<Vector3> trajectory = new List<Vector3>();
	public Vector3 actualDirection = Vector3.zero;
	private Vector3 lastPos = Vector3.zero;

	/// <summary>
	/// Only a true state does anything: each such call adds a further 180 degree turn about local z
	/// to every listed object, so two calls cancel each other out.
	/// </summary>
	public void SetLookingLeft(bool state)
	{
		for (int i = 0; i < rotateWhenFlipped.Length; i++)
		{
			if (state)
				rotateWhenFlipped[i].transform.localRotation = rotateWhenFlipped[i].transform.localRotation * Quaternion.Euler(0, 0, 180);
		}
	}

	void Awake()
	{
		myTransform = transform;
		myRigidbody = GetComponent<Rigidbody>();

		selfDestruct = GetComponent<SelfDestruct>();

		pauseAction = delegate (bool state)
		{
			OnPauseGame(state);
		};
		GameStateManager.GamePaused.OnChanged += pauseAction;
	}

	void Update()
	{
		if (isActive && !GameStateManager.GamePaused.Value)
		{
			t += Time.deltaTime;

			// Until startDelay has elapsed nothing else in the frame runs. Duration counts from
			// activation, so startDelay 1 with duration 3 leaves 2 seconds before the fade.
			if (startDelay > t)
				return;

			if (duration > 0 && !isDeactivated)
			{
				if (t >= duration)
				{
					Deactivate();
				}
			}

			if (lookForward && angular == 0)
			{
				// Faces along the rigidbody velocity, or along force when physics is off, blending
				// forwardLerp of the way each frame.
				myTransform.rotation = Quaternion.Lerp(myTransform.rotation, Quaternion.LookRotation((usePhysics ? myRigidbody.velocity : force)), forwardLerp);
			}

			if (!usePhysics)
			{
				if (isDeactivated)
				{
					// After deactivation slowdown closes a quarter of its gap to 1 each frame, so
					// the speed factor 1 - slowdown runs 0.75, 0.5625, about 0.42, and so on
					// toward zero.
					slowdown = Mathf.Lerp(slowdown, 1, 0.25f);
				}
				myTransform.position += force * Time.deltaTime * (isDeactivated ? 1 - slowdown : 1);
			}

			// Spins localTransform by localRotSpeed degrees every frame, unscaled by time, about
			// an axis taken from its own up, right or forward vectors as localRotDir selects.
			if (localRotSpeed != 0 && localTransform != null)
			{
				if (localRotDir == Direction.up)
				{
					localTransform.Rotate(localTransform.up, localRotSpeed);
				}
				else if (localRotDir == Direction.down)
				{
					localTransform.Rotate(-localTransform.up, localRotSpeed);
				}
				else if (localRotDir == Direction.left)
				{
					localTransform.Rotate(-localTransform.right, localRotSpeed);
				}
				else if (localRotDir == Direction.right)
				{
					localTransform.Rotate(localTransform.right, localRotSpeed);
				}
				else if (localRotDir == Direction.forward)
				{
					localTransform.Rotate(localTransform.forward, localRotSpeed);
				}
				else if (localRotDir == Direction.back)
				{
					localTransform.Rotate(-localTransform.forward, localRotSpeed);
				}
			}
		}
	}

	public void Activate()
	{
		SetActive(true);

		// Registers with the game controller's spawned list on each activation.
		Singleton<GameController>.Instance.AddSpawnedProjectile(this);

		if (enableOnFire)
		{
			enableOnFire.SetActive(true);
		}

		if (usePhysics)
		{
			if (lookForward && angular == 0)
			{
				// Without spin the projectile turns part of the way toward its launch velocity;
				// with spin it looks exactly along that velocity before the torque is applied.
				myTransform.rotation = Quaternion.Lerp(myTransform.rotation, Quaternion.LookRotation(myRigidbody.velocity), forwardLerp);
			}
			else if (angular != 0)
			{
				myTransform.LookAt(myTransform.position + myRigidbody.velocity);
			}

			if (angular != 0)
			{
				// Raises the angular speed cap to 30 so the impulse torque about local x is not
				// clipped at a lower limit.
				myRigidbody.maxAngularVelocity = 30;
				myRigidbody.AddRelativeTorque(angular, 0, 0, ForceMode.Impulse);
			}
		}
	}

	void OnTriggerEnter(Collider c)
	{
		if (isActive)
		{
			// Trigger colliders of other objects are ignored entirely.
			if (!c.isTrigger)
			{
				Rigidbody rb = c.attachedRigidbody;
				if (rb != null)
				{
					BaseUnit unit = rb.GetComponent<BaseUnit>();

					if (MyWeapon)
					{
						if (c.CompareTag("Unit"))
						{
							MyWeapon.HitCallback(HitType.unit);
						}
						else if (c.CompareTag("Obstacle"))
						{
							MyWeapon.HitCallback(HitType.obstacle);
						}
					}

					if (unit != null)
					{
						if (!DmgDealt)
						{
							// The owner never takes damage from its own projectile, and DmgDealt
							// limits damage to the first unit hit.
							if (Owner != unit && isActive)
							{
								Transform smokePuffPf = Resources.Load<Transform>("SmokePuffRed");
								Instantiate(smokePuffPf, c.transform.position, Quaternion.identity);

								unit.AddDamage(damage);

								DmgDealt = true;
							}
						}
					}

					// A living unit is pushed through its own force method, while anything else
					// with a rigidbody, a dead unit included, gets a plain AddForce. The push is
					// velocity or force scaled by knockForce.
					if (unit != null && !unit.IsDead)
					{
						unit.AddCustomForce(usePhysics ? myRigidbody.velocity * knockForce : force * knockForce);
					}
					else
					{
						rb.AddForce(usePhysics ? myRigidbody.velocity * knockForce : force * knockForce);
					}

					if (MyBot != null)
					{
						MyBot.ProjectileHit();
					}
				}
				else
				{
					if (doesRadiusDmg)
					{
						// Contact with something that has no rigidbody causes area damage when
						// enabled. The last two arguments are false for the Player and the Enemy
						// team respectively, and true otherwise.
						Singleton<GameController>.Instance.ExplodeInArea(myTransform.position, damage, dmgRadius, false, team == Team.Player ? false : true, team == Team.Enemy ? false : true);
					}

					if (MyBot != null)
					{
						MyBot.ProjectileMiss();
					}
				}

				if (hitParticles)
				{
					// With initialHitOnly the particles spawn only on the first contact; without
					// it they spawn on every contact.
					if (!initialHitOnly || (initialHitOnly && !particleFired))
					{

						particleFired = true;
						Instantiate(hitParticles, myTransform.position + Vector3.one * 0.2f, Quaternion.identity);

					}
				}

				if (c.CompareTag("Ground"))
				{
					if (MyWeapon)
					{
						MyWeapon.HitCallback(HitType.ground);
					}
					// Ground contact reports to the weapon and calls SetCollisions(false), which
					// moves the whole hierarchy to layer 14.
					SetCollisions(false);
				}

				if (destroyOnHit)
				{
					Destroy(gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Mirrors the trigger handler for solid collisions, but deals no direct damage, pushes a
	/// living unit only while its horizontal speed is below 6, and applies no force to a dead unit.
	/// </summary>
	void OnCollisionEnter(Collision c)
	{
		if (isActive)
		{
			Rigidbody rb = c.rigidbody;
			if (rb != null)
			{
				BaseUnit unit = rb.GetComponent<BaseUnit>();

				if (MyWeapon)
				{
					if (c.collider.CompareTag("Unit"))
					{
						MyWeapon.HitCallback(HitType.unit);
					}
					else if (c.collider.CompareTag("Obstacle"))
					{
						MyWeapon.HitCallback(HitType.obstacle);
					}
				}

				if (unit != null && !unit.IsDead)
				{
					if (Mathf.Abs(unit.MyRigidbody.velocity.x) < 6)
					{
						unit.AddCustomForce(usePhysics ? myRigidbody.velocity * knockForce : force * knockForce);
					}
				}
				else if (unit == null)
				{
					rb.AddForce(usePhysics ? myRigidbody.velocity * knockForce : force * knockForce);
				}

				if (MyBot != null)
				{
					MyBot.ProjectileHit();
				}
			}
			else
			{
				if (doesRadiusDmg)
				{
					Singleton<GameController>.Instance.ExplodeInArea(myTransform.position, damage, dmgRadius, false, team == Team.Player ? false : true, team == Team.Enemy ? false : true);
				}

				if (MyBot != null)
				{
					MyBot.ProjectileMiss();
				}
			}

			if (hitParticles)
			{
				if (!initialHitOnly || (initialHitOnly && !particleFired))
				{

					particleFired = true;
					Instantiate(hitParticles, myTransform.position + Vector3.one * 0.2f, Quaternion.identity);

				}
			}

			if (c.collider.CompareTag("Ground"))
			{
				if (MyWeapon)
				{
					MyWeapon.HitCallback(HitType.ground);
				}
				SetCollisions(false);
			}

			if (destroyOnHit)
			{
				Destroy(gameObject);
			}
		}
	}

	public void SetActive(bool state)
	{
		isActive = state;

		if (state)
		{
			if (audioSource != null && Singleton<GameSettings>.Instance.saveData.options.sound)
			{
				audioSource.Play();
			}

			if (selfDestruct)
			{
				selfDestruct.isActive = state;
			}
		}
	}

	public void SetCollisions(bool collide)
	{
		// Layer 11 when collisions are on and 14 when they are off; it is set on this object and,
		// through the helper, on its children.
		int layer = 14;

		if (collide)
		{
			layer = 11;
		}

		gameObject.layer = layer;

		Functions.SetLayerRecursive(myTransform, layer);
	}

	public Vector3 GetVelocity()
	{
		return myRigidbody.velocity;
	}

	RigidbodyState rigidbodyState;

	/// <summary>
	/// Pausing snapshots the rigidbody and makes it kinematic, and unpausing copies the snapshot
	/// back, so a resume relies on an earlier pause having stored one. Projectiles moved by force
	/// are left alone.
	/// </summary>
	protected void OnPauseGame(bool state)
	{
		if (myRigidbody && usePhysics)
		{
			if (state)
			{
				rigidbodyState = new RigidbodyState(myRigidbody);
				myRigidbody.isKinematic = true;
			}
			else
			{
				rigidbodyState.CopyBack(ref myRigidbody);
			}
		}
	}

	void OnDestroy()
	{
		if (destroyClip != null && destroyClip.clip != null)
		{
			if (Singleton<AudioManager>.Instance != null)
			{
				Singleton<AudioManager>.Instance.PlayEffect(destroyClip, false, 1);
			}
		}

		GameStateManager.GamePaused.OnChanged -= pauseAction;

		if (destroyAction != null)
            destroyAction();
	}

	/// <summary>
	/// Turns collisions off and starts both alpha fades. Update then reads isDeactivated so it does
	/// not re-enter here and, without physics, so it slows the projectile.
	/// </summary>
	void Deactivate()
	{
		isDeactivated = true;
		SetCollisions(false);
		SpriteAlphaFade sa = GetComponent<SpriteAlphaFade>();
		ParticleAlphaFade pa = GetComponent<ParticleAlphaFade>();
		sa.PlayForward();
		pa.PlayForward();
	}

	float slowdown;
	bool isDeactivated;
}
