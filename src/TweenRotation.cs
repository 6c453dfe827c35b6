/*
 * Rotates a Transform's local rotation between the Euler angles from and to.
 */
using UnityEngine;

[AddComponentMenu("Tweens/Rotation")]
public class TweenRotation : Tween {
	[Space]
	[Header("TWEEN ROTATION")]
	public Transform currentTransform;
	public bool quaternionLerp = false;
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	
	public Quaternion value {
		get {
			return currentTransform.localRotation;
		}
		set {
			currentTransform.localRotation = value;
		}
	}

	protected override void OnUpdate(float curveValue) {
		// Slerp takes the shortest arc. The per-axis lerp turns through the full numeric
		// difference, so going from 0 to 270 on y turns 270 degrees rather than 90.
		value = quaternionLerp ?
			Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), curveValue) :
			Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, curveValue), Mathf.Lerp(from.y, to.y, curveValue), Mathf.Lerp(from.z, to.z, curveValue)));
	}

	protected override void OnReset() {
		if (currentTransform == null) {
			currentTransform = currentObject.transform;
			// eulerAngles come back in the range 0 to 360, which affects the per-axis path.
			from = to = currentTransform.localRotation.eulerAngles;
		} 
	}
}
