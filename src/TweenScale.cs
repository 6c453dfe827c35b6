/*
 * Scales a Transform's localScale linearly between from and to.
 */
using UnityEngine;

[AddComponentMenu("Tweens/Scale")]
public class TweenScale : Tween {
	[Space]
	[Header("TWEEN SCALE")]
	public Transform currentTransform;
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	
	public Vector3 value {
		get {
			return currentTransform.localScale;
		}
		set {
			currentTransform.localScale = value;
		}
	}

	protected override void OnUpdate(float curveValue) {
		value = from * (1f - curveValue) + to * curveValue;
	}

	protected override void OnReset() {
		if (currentTransform == null) {
			currentTransform = currentObject.transform;
			// Copies the current scale into both ends, so the tween does nothing until they are
			// edited.
			from = to = currentTransform.localScale;
		} 
	}
}
