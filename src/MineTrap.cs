/*
 * A mine that explodes once when a rigidbody enters while it is active: area damage through
 * GameController, particles, camera shake and sound, then self-destruction. ResetObstacle clears
 * the once-only flag for pooled reuse.
 */
using UnityEngine;

public class MineTrap : BaseObstacle {

	public float damage = 5f;
	public float damageArea = 1;
	public float upForce = 400;
	public Transform explodeParticles;

	bool dmgDone = false;

	void Awake(){
		base.Awake();
	}
	
	public void Explode(){
		if(!dmgDone){
			dmgDone = true;

			if(explodeParticles){
				if (!preload)
					Singleton<CameraShake>.Instance.Shake();

				// Particles appear offset by 0.2 on every axis from the mine.
				Instantiate(explodeParticles, myTransform.position + Vector3.one*.2f, Quaternion.identity);
			}

			Singleton<GameController>.Instance.ExplodeInArea(myTransform.position, damage, damageArea, false, hitOnlyPlayer);

			if (!preload)
				Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioGame>.Instance.explosion);

			DestroyMyself();
		}
	}

	void OnTriggerEnter(Collider c){
		if(obstacleActive){
			if(c.attachedRigidbody != null){
				Explode();

				// obstacleActive stays set, so later bodies still get the upward push, but dmgDone
				// blocks a second explosion.
				c.attachedRigidbody.AddForce(Vector3.up*upForce, ForceMode.Impulse);

				// A pushed projectile gets its collisions turned back on.
				if(c.attachedRigidbody.CompareTag("Weapon")){
					c.attachedRigidbody.GetComponent<Projectile>().SetCollisions(true);
				}
				DestroyMyself(1);
			}
		}
	}

	public override void ResetObstacle(){
		base.ResetObstacle();
		dmgDone = false;
		PlaySpawnObstacleSound();
	}

}
