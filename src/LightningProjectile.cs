/*
 * Strikes a single point. Play starts the particles and the optional audio, then casts a sphere of
 * radius 0.25 that starts 10 units above the object and runs 12 units down, reaching 2 units below
 * it. A hit on layer 21 damages the BaseUnit on the hit rigidbody, and a hit on layer 10 or 23
 * explodes an ExplodingBarrel. After any hit the object lasts 2 more seconds; a miss destroys it
 * at once.
 */
using UnityEngine;

public class LightningProjectile : MonoBehaviour {
    public ParticleSystem ps;
    public AudioSource audioSource;
    public float damage;
    Transform myTransform;

    void Awake() {
        myTransform = transform;
    }

    public void Play() {
        ps.Play();
        if(audioSource != null)
            audioSource.Play();
        CheckCollision();
    }

    void CheckCollision() {
        RaycastHit hit;
        int layermask = 10487040;
        if (Physics.SphereCast(myTransform.position + Vector3.up * 10, 0.25f, Vector3.down, out hit, 12, layermask)) {
            int layer = hit.collider.gameObject.layer;
            Debug.Log(layer);
            if (layer == 21) {
                Rigidbody rigBody = hit.rigidbody;
                if (rigBody) {
                    BaseUnit controller = rigBody.GetComponent<BaseUnit>();
                    if (controller) {
                        controller.AddDamage(damage);
                    }
                }
            }
            else if(layer == 10 || layer == 23) {
                Rigidbody rigBody = hit.rigidbody;
                if (rigBody) {
                    ExplodingBarrel barrel = rigBody.GetComponent<ExplodingBarrel>();
                    if (barrel) {
                        barrel.Explode();
                    }
                }
            }
            Destroy(gameObject, 2);
        }
        else {
            DestroyImmediate(gameObject);
        }
    }
}
