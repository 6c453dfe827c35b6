/*
 * A trap that freezes the first unit to walk into it. OnTriggerEnter starts the Freeze coroutine,
 * which pulls the unit to the trap's centre, freezes and blocks it, grows the ice block and light,
 * and waits. It then calls BreakFree, which releases the unit, spawns the break explosion and
 * destroys the trap. The fields fired, capturedUnit and freezeCoroutine carry state between these
 * steps. ResetObstacle re-arms a pooled instance. OnDestroy frees any held unit without spawning
 * effects and shuts down the minigame.
 */
using UnityEngine;
using System.Collections;

public class FreezeTrap : BaseObstacle {

	/// <summary>
	/// Total freeze time in seconds. ObstacleManager.LoadSettings overwrites it from consumable
	/// data, and it sets the animation speed, the minigame length and the hold time.
	/// </summary>
	public float duration = 4.0f;

	public Transform freezeBlock;
	public Transform breakExplosion;
	public GameObject[] particlesGO;
	public ParticleSystem[] particles;
	public Light myLight;
	/// <summary>
	/// Intensity read in Awake; the block-growing phase ramps the light from 0 up to this value.
	/// </summary>
	private float lightIntensity;

	/// <summary>
	/// Set on the first trigger so a second unit cannot start another freeze; cleared by
	/// ResetObstacle or when Freeze exits early.
	/// </summary>
	private bool fired = false;
	Coroutine freezeCoroutine;
	BaseUnit capturedUnit;

	[Header("Unique Sounds")]
	[SerializeField]
	AudioItem freezeActivateSound;
	[SerializeField]
	AudioItem freezeBreakSound;

	void Awake(){
		base.Awake();
		lightIntensity = myLight.intensity;
	}

	IEnumerator Freeze(Transform t){
		WaitForEndOfFrame wf = new WaitForEndOfFrame();

		capturedUnit = t.GetComponent<BaseUnit>();

		//if somebody is dead, come free
		if(Singleton<UnitManager>.Instance.SomebodyDead()){
			// Clearing fired leaves the trap armed, so a later entry can trigger it again.
			fired = false;
			yield break;
		}

		// freeze minigame
		if(!Singleton<GameSettings>.Instance.isLocalMultiplayerGame){
			if(capturedUnit.team == Team.Player){
				Singleton<MiniGamesManager>.Instance.ActivateMiniGame(MiniGame.freeze, duration, this);
			}
		}

		// Example: duration 4 gives 7/4 = 1.75, and duration 8 gives 6.5/8 = 0.8125.
		capturedUnit.MyAnimatorManager.SetFreezeSpeed((duration > 6) ? 6.5f/duration : 7.0f / duration);
		capturedUnit.MyAnimatorManager.PlayFreezeAnimation(capturedUnit.IsLookingLeft);
		capturedUnit.MyAnimatorManager.StartCoroutine(capturedUnit.MyAnimatorManager.UpdateAttackWeight(0));
		for(int i=0; i<particles.Length; i++){
			particlesGO[i].SetActive(true);
		}
		Singleton<AudioManager>.Instance.PlayEffect(freezeActivateSound);

		capturedUnit.Freeze();
		capturedUnit.SetBlockTouches(true, duration);

		if (!Singleton<GameSettings>.Instance.saveData.options.batterySaver) {
			myLight.enabled = true;
			myLight.intensity = 0;
		}

		// Move to spot for capture
		float timePassed = 0;
		// For half a second, each frame moves the unit 20% of the remaining x and z distance to
		// the trap centre while keeping its height. It stops early if the unit is gone or dead.
		while(timePassed < .5f){
			timePassed += Time.deltaTime;

			if (t == null) {
				break;
			}

			t.position = Vector3.Lerp(t.position, new Vector3(myTransform.position.x, t.position.y, myTransform.position.z), 0.2f);

			if (capturedUnit.IsDead) {
				break;
			}else{
				yield return wf;
			}
		}

		timePassed = 0;
		while(timePassed < .5f){
			// Z scale goes from 0 to about 1 over half a second (timePassed*2), and the light
			// intensity rises in step.
			freezeBlock.localScale = new Vector3(1,1,timePassed*2);
			myLight.intensity = lightIntensity*timePassed*2;
			timePassed += Time.deltaTime;

			if(capturedUnit.IsDead){
				break;
			}else{
				yield return wf;
			}
		}

		for(int i=0; i<particles.Length; i++){
			Functions.EnableEmission(particles[i], false);
		}

		timePassed = 0;
		// Holds for duration minus 1.5 seconds, and paused frames add no time. Example: duration 4
		// holds 2.5 s after about one second of pulling and growing.
		while(timePassed < duration-1.5f){
			while(GameStateManager.GamePaused.Value){
				yield return wf;
			}
			timePassed += Time.deltaTime;


			if(capturedUnit.IsDead){
				break;
			}else{
				yield return wf;
			}
		}

		BreakFree();
	}

	void OnTriggerEnter(Collider c){
		if(obstacleActive && !fired){
			if(c.attachedRigidbody != null){
				if(c.tag.Equals("Unit") && c.transform.root.tag.Equals("Unit")){
					fired = true;
					// The root transform is passed so the whole unit is moved and its BaseUnit is
					// found.
					freezeCoroutine = StartCoroutine(Freeze(c.transform.root));
				}
			}
		}
	}

	protected override void DestroyMyself(float time = 0, bool mute=false){
		if (!preload)
			Singleton<AudioManager>.Instance.PlayEffect(freezeBreakSound);
		base.DestroyMyself(time);
		if(freezeCoroutine != null)
			StopCoroutine(freezeCoroutine);
	}

	/// <summary>
	/// Releases the unit only if it is still held and alive. noDestroy true, as OnDestroy passes,
	/// skips the explosion and DestroyMyself.
	/// </summary>
	public void BreakFree(bool noDestroy = false){

		if(capturedUnit && !capturedUnit.IsDead){
			capturedUnit.MyAnimatorManager.RestoreWeight();
			capturedUnit.SetBlockTouches(false);
			capturedUnit.UnFreeze();
			capturedUnit.MyAnimatorManager.PlayIdleAnimation();
			capturedUnit = null;
		}

		myLight.enabled = false;

		if(!noDestroy){
			Transform b = (Transform)Instantiate(breakExplosion, Vector3.zero, Quaternion.identity);
			b.position = myTransform.position;

			DestroyMyself();
		}
	}

	public override void ResetObstacle(){
		base.ResetObstacle();

		for(int i=0; i<particles.Length; i++){
			particlesGO[i].SetActive(false);
		}

		for(int i=0; i<particles.Length; i++){
			Functions.EnableEmission(particles[i], true);
		}

		fired = false;
		// Collapses the block to zero depth, the starting point for the next growth phase.
		freezeBlock.localScale = new Vector3(1,1,0);
		PlaySpawnObstacleSound();
	}

	protected override void OnDestroy(){
		base.OnDestroy();

		// Frees any held unit without spawning the explosion or destroying again.
		BreakFree(true);

		if(Singleton<MiniGamesManager>.Instance){
			Singleton<MiniGamesManager>.Instance.DeactivateMiniGames();
		}

	}

} // Class
