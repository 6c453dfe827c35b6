/*
 * Changes a Light's intensity linearly from from to to.
 */
using UnityEngine;

[AddComponentMenu("Tweens/Light Intensity")]
public class TweenLightIntensity : Tween {
	[Space]
	[Header("TWEEN Light Intensity")]
	public Transform currentTransform;
	public Light currentLight;
	public float from;
	public float to;

	public float value {
		get {
			return currentLight.intensity;
		}
		set {
			currentLight.intensity = value;
		}
	}

	protected override void OnUpdate(float curveValue) {
		value = from * (1f - curveValue) + to * curveValue;
	}

	protected override void OnReset() {
		// The check is on currentTransform, not currentLight. The first reset finds the Light on
		// currentObject and copies its intensity into both ends.
		if (currentTransform == null) {
			currentTransform = currentObject.transform;
			currentLight = currentTransform.GetComponent<Light>();
			from = to = value;
		} 
	}
}
