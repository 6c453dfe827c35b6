/*
 * Snapshot of a rigidbody's velocity, angular velocity and kinematic flag, which CopyBack writes
 * back onto a body.
 */
using UnityEngine;

public struct RigidbodyState
{
	public Vector3 angularVelocity;

	public Vector3 velocity;

	public bool kinematic;

	public RigidbodyState(Rigidbody rb)
	{
		angularVelocity = rb.angularVelocity;
		velocity = rb.velocity;
		kinematic = rb.isKinematic;
	}

	public void CopyBack(ref Rigidbody rb)
	{
		rb.angularVelocity = angularVelocity;
		rb.velocity = velocity;
		rb.isKinematic = kinematic;
	}
}
