/*
 * Moves a Transform linearly between from and to, in local or world space.
 */
using UnityEngine;

[AddComponentMenu("Tweens/Position")]
public class TweenPosition : Tween {
	[Space]
	[Header("TWEEN Position")]
	public Transform currentTransform;
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	[Tooltip("Using local position.")]
	public bool localSpace = true;

	/// <summary>
	/// localSpace picks localPosition or world position for both reading and writing.
	/// </summary>
	public Vector3 value {
		get {
			if (localSpace) {
				return currentTransform.localPosition;
			} else {
				return currentTransform.position;
			}
		}
		set {
			if (localSpace) {
				currentTransform.localPosition = value;
			} else {
				currentTransform.position = value;
			}
		}
	}

	protected override void OnUpdate(float curveValue) {
		value = from * (1f - curveValue) + to * curveValue;
	}

	/// <summary>
	/// Seeds both ends in whichever space localSpace names at that moment; changing localSpace
	/// later does not convert from and to.
	/// </summary>
	protected override void OnReset() {
		if (currentTransform == null) {
			currentTransform = currentObject.transform;
			if (localSpace) {
				from = to = currentTransform.localPosition;
			} else {
				from = to = currentTransform.position;
			}	
		} 
	}
}
