/*
 * A spring pad. When a rigidbody enters while it is active, it disarms itself, plays its sound,
 * animation and particles, gives the body an upward impulse of upForce, and destroys itself after
 * one second. ResetObstacle rewinds the animation, hides the particles and restores the spring's
 * local position saved in Awake, so a pooled instance can fire again.
 */
using UnityEngine;

public class SpringTrap : BaseObstacle {

	public float upForce = 400;
	public Animation animation;
	public GameObject[] particles;
	public Transform spring;
	/// <summary>
	/// Captured once in Awake; ResetInitialPosition restores it on reuse.
	/// </summary>
	public Vector3 localSpringPos;

	[Header("Unique Sounds")]
	[SerializeField]
	AudioItem springActivateSound;

	void Awake(){
		base.Awake();
		SaveInitialPosition();
	}

	void SaveInitialPosition(){
		localSpringPos = spring.localPosition;
	}

	void ResetInitialPosition(){
		spring.localPosition = localSpringPos;
	}

	public void Spring(){
		if (!preload)
			Singleton<AudioManager>.Instance.PlayEffect(springActivateSound);
		animation.Play();

		for (int i = 0; i < particles.Length; i++) {
			particles [i].SetActive (true);
		}
	}

	void OnTriggerEnter(Collider c){
		if(obstacleActive){
			if(c.attachedRigidbody != null){
				// Cleared first, so only the first body to enter is launched.
				obstacleActive = false;

				Spring();

				c.attachedRigidbody.AddForce(Vector3.up*upForce, ForceMode.Impulse);

				if(c.attachedRigidbody.CompareTag("Weapon")){
					c.attachedRigidbody.GetComponent<Projectile>().SetCollisions(true);
				}
				DestroyMyself(1);
			}
		}
	}

	public override void ResetObstacle(){
		base.ResetObstacle();
		animation.Stop();
		animation.Rewind();
		ResetInitialPosition();

		for (int i = 0; i < particles.Length; i++) {
			particles [i].SetActive (false);
		}
		PlaySpawnObstacleSound();
	}

}
