/*
 * Switches currentObject off when the curve value is at or below 0 and on when it is at or above
 * 1; values in between change nothing.
 */
using UnityEngine;

[AddComponentMenu("Tweens/GO State")]
public class TweenState : Tween {
	protected override void OnUpdate(float curveValue) {
		if (curveValue <= 0f) {
			currentObject.SetActive(false);
		} else if (curveValue >= 1f) {
			currentObject.SetActive(true);
		}
	}
	
	protected override void OnReset() {
	}
}
