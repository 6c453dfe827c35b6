/*
 * Barrel obstacle that deals area damage through GameController.ExplodeInArea when it explodes. An
 * untimed barrel explodes on contact with a Weapon-tagged collider. A timed one counts down from
 * timeToExplode in IE_UpdateTimer and plays a looping sound while armed. Units that bump it knock
 * it away, and it is removed silently once it leaves the game boundaries by more than 3 units. The
 * dmgDone flag, cleared by ResetObstacle, limits each spawn to one explosion.
 */
using System.Collections;
using UnityEngine;

public class ExplodingBarrel : BaseObstacle
{
	public bool timed;

	public float timeToExplode = 5f;

	public float damageArea = 3f;

	public float damage = 10f;

	public float bumpForce = 5f;

	public Transform destroyParticles;

	public Renderer[] myRenderers;

	private MaterialPropertyBlock myProps;

	private Transform trigger;

	private float currentTime;

	[Header("Unique Sounds")]
	[SerializeField]
	private AudioClip timedBarrelLoopSound;

	private Coroutine updateTimerCoroutine;

	[Header("Spark")]
	public SparkFollowPath spark;

	private bool dmgDone;

	public Transform MyTransform => myTransform;

	public float CurrentTime => currentTime;

	private void Awake()
	{
		base.Awake();
		myRigidbody = GetComponent<Rigidbody>();
		trigger = base.transform.Find("Trigger");
		myProps = new MaterialPropertyBlock();
	}

	private void Update()
	{
		base.Update();
		if (!obstacleActive)
		{
			return;
		}
		Vector3 position = myTransform.position;
		float leftBoundary = Singleton<GameController>.Instance.LeftBoundary;
		float rightBoundary = Singleton<GameController>.Instance.RightBoundary;
		float upBoundary = Singleton<GameController>.Instance.UpBoundary;
		if (position.x < leftBoundary - 3f)
		{
			DestroyMyself(0f, mute: true);
		}
		else if (position.x > rightBoundary + 3f)
		{
			DestroyMyself(0f, mute: true);
		}
	}

	private void LateUpdate()
	{
		// Clearing the rotation after physics each frame keeps the barrel upright however
		// collisions spin it.
		myTransform.rotation = Quaternion.identity;
	}

	private IEnumerator IE_UpdateTimer()
	{
		WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
		currentTime = timeToExplode;
		while (true)
		{
			while (GameStateManager.GamePaused.Value)
			{
				yield return wfeof;
			}
			// Paused frames skip the decrement, so a timeToExplode of 5 explodes after five
			// seconds of unpaused play.
			currentTime -= Time.deltaTime;
			if (currentTime <= 0f)
			{
				Explode();
				break;
			}
			yield return wfeof;
		}
		yield return null;
	}

	private IEnumerator IE_HitEffect()
	{
		for (int i = 0; i < myRenderers.Length; i++)
		{
			myRenderers[i].GetPropertyBlock(myProps);
			myProps.Clear();
			myProps.SetFloat("_Multiplier", 80f);
			myRenderers[i].SetPropertyBlock(myProps);
		}
		yield return new WaitForSeconds(0.1f, shouldPause: false);
		for (int j = 0; j < myRenderers.Length; j++)
		{
			myRenderers[j].SetPropertyBlock(null);
		}
	}

	private void OnCollisionEnter(Collision c)
	{
		base.OnCollisionEnter(c);
		if (!timed && c.collider.CompareTag("Weapon"))
		{
			Explode();
			return;
		}
		Rigidbody rigidbody = c.rigidbody;
		if ((bool)rigidbody && rigidbody.CompareTag("Unit"))
		{
			// Velocity is replaced, not added to, along the unit-to-barrel direction: a barrel at
			// (2, 0, 0) hit by a unit at the origin with bumpForce 5 moves at (5, 0, 0).
			myRigidbody.velocity = (myTransform.position - rigidbody.transform.position).normalized * bumpForce;
		}
	}

	public void Explode()
	{
		if (!dmgDone && obstacleActive)
		{
			dmgDone = true;
			if ((bool)destroyParticles)
			{
				if (!preload)
				{
					// The camera shake is tied to the particle prefab being set and is skipped for
					// preloaded barrels.
					Singleton<CameraShake>.Instance.Shake();
				}
				Object.Instantiate(destroyParticles, myTransform.position + Vector3.one * 0.2f, Quaternion.identity);
			}
			Singleton<GameController>.Instance.ExplodeInArea(myTransform.position, damage, damageArea, ignoreHeight: false, hitOnlyPlayer, hitOnlyEnemy: false);
			audioSource.Stop();
			if (!preload)
			{
				Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.explosion);
			}
			DestroyMyself();
		}
	}

	public void ExplodeDelayed(float delay)
	{
		StartCoroutine(IE_ExplodeDelayed(delay));
	}

	private IEnumerator IE_ExplodeDelayed(float delay)
	{
		yield return new WaitForSeconds(delay, shouldPause: false);
		Explode();
	}

	public override void ResetObstacle()
	{
		base.ResetObstacle();
		currentTime = timeToExplode;
		dmgDone = false;
		if ((bool)spark)
		{
			spark.Reset();
			// The spark is given 1 / timeToExplode, which is 0.2 for the default 5 seconds.
			spark.Activate(1f / timeToExplode);
		}
		if (!preload)
		{
			PlaySpawnObstacleSound();
		}
		if (timed && !preload)
		{
			updateTimerCoroutine = StartCoroutine(IE_UpdateTimer());
			audioSource.clip = timedBarrelLoopSound;
			audioSource.loop = true;
			if (Singleton<AudioGame>.Instance.IsSoundsPlayable())
			{
				audioSource.PlayDelayed(1f);
			}
			Singleton<AudioGame>.Instance.AddActiveSource(audioSource);
		}
	}

	protected override void DestroyMyself(float time = 0f, bool mute = false)
	{
		base.DestroyMyself(time);
		// Turning loop off lets a playing loop finish its current pass unless mute stops it at
		// once. The timer is stopped so a removed barrel cannot explode later.
		audioSource.loop = false;
		if (!preload)
		{
			Singleton<AudioGame>.Instance.RemoveActiveSource(audioSource);
		}
		if (mute)
		{
			audioSource.Stop();
		}
		if (updateTimerCoroutine != null)
		{
			StopCoroutine(updateTimerCoroutine);
		}
	}
}
