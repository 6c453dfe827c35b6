/*
 * Spins the object about its local x axis each frame, by the rigidbody's x velocity times
 * speedModifier.
 */
using UnityEngine;

public class RotateByVelocity : MonoBehaviour {

	public float speedModifier = 1;
	Transform myTransform;
	public Rigidbody rigidBody;

	void Awake(){
		myTransform = transform;
	}

	void Update(){
		myTransform.Rotate(rigidBody.velocity.x * speedModifier, 0, 0);
	}

}
