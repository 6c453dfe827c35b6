/*
 * Changes a RectTransform's sizeDelta linearly between from and to.
 */
using UnityEngine;

[AddComponentMenu("Tweens/RectT")]
public class TweenRectT : Tween {
	[Space]
	[Header("TWEEN RECTT")]
	public RectTransform currentRectT;
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	
	/// <summary>
	/// Assigning to the Vector2 sizeDelta drops z, so only x and y of from and to matter.
	/// </summary>
	public Vector3 value {
		get {
			return currentRectT.sizeDelta;
		}
		set {
			currentRectT.sizeDelta = value;
		}
	}

	protected override void OnUpdate(float curveValue) {
		value = from * (1f - curveValue) + to * curveValue;
	}

	protected override void OnReset() {
		if (currentRectT == null) {
			currentRectT = currentObject.GetComponent<RectTransform>();
			// Copies the current size into both ends, so nothing changes until to is edited.
			from = to = currentRectT.sizeDelta;
		} 
	}
}
