/*
 * Cage obstacle that traps the first unit whose root is tagged Unit to enter its trigger. Capture
 * freezes the unit's animation, may open the cage mini game and plays the close effects. It also
 * runs a second coroutine that drags the unit under the cage. After duration seconds of unpaused
 * play, or once the unit dies, it calls BreakFree, which releases the unit and destroys the cage.
 * ResetObstacle restores the saved part rotations and clears the fired flag so the cage can trap
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CageTrap : BaseObstacle
{
	public new Animation animation;

	public GameObject[] particles;

	public BoxCollider[] colliders;

	public Transform[] origRots;

	private bool fired;

	public float duration = 3f;

	[Header("Unique Sounds")]
	[SerializeField]
	private AudioItem cageSpawnSound;

	[SerializeField]
	private AudioItem cageCloseSound;

	private Coroutine captureCoroutine;

	private Coroutine positionCoroutine;

	private BaseUnit capturedUnit;

	private List<Vector3> rots = new List<Vector3>();

	private void Awake()
	{
		base.Awake();
		// Rotations are recorded once here so ResetObstacle can undo whatever the close animation
		// left on the origRots parts.
		SaveInitialRotations();
	}

	private void SaveInitialRotations()
	{
		for (int i = 0; i < origRots.Length; i++)
		{
			rots.Add(origRots[i].eulerAngles);
		}
	}

	private void ResetInitialRotations()
	{
		for (int i = 0; i < rots.Count; i++)
		{
			origRots[i].eulerAngles = rots[i];
		}
	}

	private IEnumerator Capture(Transform t)
	{
		WaitForEndOfFrame wf = new WaitForEndOfFrame();
		capturedUnit = t.GetComponent<BaseUnit>();
		if (Singleton<UnitManager>.Instance.SomebodyDead())
		{
			// Clearing fired lets the same cage trigger again later instead of staying spent while
			// a unit is dead.
			fired = false;
			yield break;
		}
		capturedUnit.SetGround();
		capturedUnit.MyAnimatorManager.SetWalkSpeed(0f);
		capturedUnit.MyAnimatorManager.SetUpperLayerWeight(0f);
		capturedUnit.MyAnimatorManager.PlayCageAnimation(capturedUnit.IsLookingLeft);
		// The mini game only opens for the player team, and not in local multiplayer.
		if (!Singleton<GameSettings>.Instance.isLocalMultiplayerGame && capturedUnit.team == Team.Player)
		{
			Singleton<MiniGamesManager>.Instance.ActivateMiniGame(MiniGame.cage, duration, this);
		}
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].SetActive(value: true);
		}
		Singleton<AudioManager>.Instance.PlayEffect(cageCloseSound);
		animation.Play();
		capturedUnit.SetBlockTouches(state: true, duration);
		positionCoroutine = StartCoroutine(IE_PositionUpdate(t));
		float elapsed = 0f;
		while (elapsed < duration)
		{
			// Paused frames add nothing to elapsed, so the cage holds for duration seconds of
			// play; with duration 3 the unit is released after three unpaused seconds.
			while (GameStateManager.GamePaused.Value)
			{
				yield return wf;
			}
			elapsed += Time.deltaTime;
			if (capturedUnit.IsDead)
			{
				break;
			}
			yield return wf;
		}
		BreakFree();
	}

	private IEnumerator IE_PositionUpdate(Transform t)
	{
		WaitForEndOfFrame wf = new WaitForEndOfFrame();
		float elapsed = 0f;
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			if (t == null)
			{
				break;
			}
			// For the first half second the unit moves 30 percent of the remaining x and z gap
			// each frame, then snaps exactly under the cage. Its height is never changed.
			if (elapsed < 0.5f)
			{
				t.position = Vector3.Lerp(t.position, new Vector3(myTransform.position.x, t.position.y, myTransform.position.z), 0.3f);
			}
			else
			{
				t.position = new Vector3(myTransform.position.x, t.position.y, myTransform.position.z);
			}
			yield return wf;
		}
	}

	public void BreakFree(bool noDestroy = false)
	{
		if ((bool)capturedUnit && !capturedUnit.IsDead)
		{
			capturedUnit.SetBlockTouches(state: false);
			capturedUnit.MyAnimatorManager.PlayIdleAnimation();
			capturedUnit.MyAnimatorManager.RestoreWeight();
			capturedUnit = null;
		}
		if (positionCoroutine != null)
		{
			StopCoroutine(positionCoroutine);
		}
		// OnDestroy passes noDestroy so that releasing the unit there does not start a second
		// destruction of the cage.
		if (!noDestroy)
		{
			DestroyMyself(0f, mute: false);
		}
	}

	private void OnTriggerEnter(Collider c)
	{
		if (obstacleActive && !fired && c.attachedRigidbody != null && c.transform.root.tag.Equals("Unit"))
		{
			fired = true;
			captureCoroutine = StartCoroutine(Capture(c.transform.root));
		}
	}

	public override void ResetObstacle()
	{
		base.ResetObstacle();
		fired = false;
		animation.Stop();
		animation.Rewind();
		ResetInitialRotations();
		for (int i = 0; i < colliders.Length; i++)
		{
			colliders[i].enabled = false;
		}
		for (int j = 0; j < particles.Length; j++)
		{
			particles[j].SetActive(value: false);
		}
		if (!preload)
		{
			Singleton<AudioManager>.Instance.PlayEffect(cageSpawnSound);
		}
	}

	protected override void DestroyMyself(float time = 0f, bool mute = false)
	{
		base.DestroyMyself(time, mute: false);
		if (captureCoroutine != null)
		{
			StopCoroutine(captureCoroutine);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		BreakFree(noDestroy: true);
		if ((bool)Singleton<MiniGamesManager>.Instance)
		{
			Singleton<MiniGamesManager>.Instance.DeactivateMiniGames();
		}
	}
}
