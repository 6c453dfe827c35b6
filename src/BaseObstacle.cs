/*
 * Shared base for spawned obstacles. On Awake it caches its components and the obstacle manager's
 * spawn area, and it subscribes to the game-pause signal. While active, Update pins the obstacle
 * to z = 0. Once it drifts well outside the spawn area, Update hands it back through
 * DestroyMyself. DestroyMyself moves its collider to layer 10 and removes any taunt, then after an
 * optional delay returns the obstacle to ObstacleManager. ResetObstacle re-arms it, and preload
 * suppresses its sounds.
 */
using System.Collections;
using UnityEngine;

public class BaseObstacle : MonoBehaviour
{
	[Header("Sounds")]
	[SerializeField]
	protected AudioSource audioSource;

	[SerializeField]
	protected AudioItem groundHitSound;

	[SerializeField]
	protected AudioItem spawnSound;

	[Header("Other")]
	public Consumables type;

	public float spawnTime;

	public float spawnTimeConsumable;

	[Space]
	public ParticleSystem spawnParticle;

	protected Transform myTransform;

	protected Rigidbody myRigidbody;

	public Collider myCollider;

	[HideInInspector]
	public Transform activeTaunt;

	[HideInInspector]
	public bool hitOnlyPlayer;

	private BoxCollider spawnArea;

	private Transform spawnAreaTransform;

	private Transform smokePuffPrefab;

	protected bool obstacleActive;

	protected bool preload;

	/// <summary>
	/// Kept as a field so OnDestroy can unsubscribe the same delegate instance that Awake added.
	/// </summary>
	private System.Action<bool> pauseAction;

	protected RigidbodyState rigidbodyState;

	public Transform MyTransform => myTransform;

	public bool Preload
	{
		get
		{
			return preload;
		}
		set
		{
			preload = value;
		}
	}

	protected virtual void Awake()
	{
		myTransform = base.transform;
		myRigidbody = GetComponent<Rigidbody>();
		spawnArea = Singleton<ObstacleManager>.Instance.spawnArea;
		spawnAreaTransform = spawnArea.transform;
		myCollider = GetComponentInChildren<Collider>();
		smokePuffPrefab = Resources.Load<Transform>("SmokePuff");
		pauseAction = delegate(bool state)
		{
			OnPauseGame(state);
		};
		GameStateManager.GamePaused.OnChanged += pauseAction;
	}

	protected void Update()
	{
		if (obstacleActive)
		{
			myTransform.position = new Vector3(base.transform.position.x, base.transform.position.y, 0f);
			// Removal bounds are the spawn box edges widened by 5 units: a box centred at x = 0
			// with size.x = 20 keeps the obstacle while x lies between -15 and 15.
			float num = spawnAreaTransform.position.x - spawnArea.size.x / 2f;
			float num2 = spawnAreaTransform.position.x + spawnArea.size.x / 2f;
			if (myTransform.position.x < num - 5f)
			{
				DestroyMyself();
			}
			else if (myTransform.position.x > num2 + 5f)
			{
				DestroyMyself();
			}
		}
	}

	protected virtual void DestroyMyself(float time = 0f, bool mute = false)
	{
		SetCollisionLayer(10);
		if (activeTaunt != null)
		{
			UnityEngine.Object.Destroy(activeTaunt.gameObject);
		}
		// Coroutines cannot start on an inactive object, so an obstacle that is already disabled
		// skips the delayed hand-back to the manager.
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(IE_Destroy(time));
		}
	}

	private IEnumerator IE_Destroy(float time)
	{
		yield return new WaitForSeconds(time, shouldPause: false);
		obstacleActive = false;
		Singleton<ObstacleManager>.Instance.RemoveObstacle(this);
		preload = false;
	}

	public virtual void ResetObstacle()
	{
		obstacleActive = true;
		PlaySpawnParticle();
		if ((bool)myRigidbody)
		{
			myRigidbody.velocity = Vector3.zero;
			myRigidbody.angularVelocity = Vector3.zero;
		}
	}

	protected void OnCollisionEnter(Collision c)
	{
		if (obstacleActive && c.collider.CompareTag("Ground"))
		{
			PlayGroundHitSound();
		}
	}

	public void PlayGroundHitSound()
	{
		if (!preload && groundHitSound.clip != null)
		{
			Singleton<AudioManager>.Instance.PlayEffect(groundHitSound);
		}
	}

	public void PlaySpawnObstacleSound()
	{
		if (!preload)
		{
			Singleton<AudioManager>.Instance.PlayEffect(spawnSound);
		}
	}

	public void PlaySpawnParticle()
	{
		if (spawnParticle != null)
		{
			spawnParticle.Play();
		}
	}

	protected virtual void OnPauseGame(bool state)
	{
		if ((bool)myRigidbody)
		{
			if (state)
			{
				// Pausing snapshots both velocities and the kinematic flag before freezing the
				// body. Resuming restores all three, so a resume without a prior pause applies a
				// default, zeroed snapshot.
				rigidbodyState = new RigidbodyState(myRigidbody);
				myRigidbody.isKinematic = true;
			}
			else
			{
				rigidbodyState.CopyBack(ref myRigidbody);
			}
		}
	}

	protected virtual void OnDestroy()
	{
		if (activeTaunt != null)
		{
			UnityEngine.Object.Destroy(activeTaunt.gameObject);
		}
		GameStateManager.GamePaused.OnChanged -= pauseAction;
	}

	public void SetCollisionLayer(int layer)
	{
		myCollider.gameObject.layer = layer;
	}
}
