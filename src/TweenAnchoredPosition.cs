/*
 * Moves a RectTransform's offsetMin and offsetMax linearly between the from and to pairs. When
 * tweenScroll is set, it also sets a ScrollRect to updateTo on every update.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Tweens/Anchored Position")]
public class TweenAnchoredPosition : Tween {
	[Space]
	[Header("Tween Anchored Position")]
	public RectTransform rectTransform;
	public Vector2 fromOffsetMin;
	public Vector2 fromOffsetMax;
	public Vector2 toOffsetMin;
	public Vector2 toOffsetMax;
    [Header("Tween scroll?")]
	public ScrollRect scrollRect;
	public bool tweenScroll;
	public Vector2 updateTo;

	protected override void OnUpdate(float curveValue) {
		// A curve value of 0.5 gives the midpoint; curve values outside 0 to 1 extrapolate past
		// the ends.
		rectTransform.offsetMin = fromOffsetMin * (1f - curveValue) + toOffsetMin * curveValue;
		rectTransform.offsetMax = fromOffsetMax * (1f - curveValue) + toOffsetMax * curveValue;

		if (tweenScroll) {
			scrollRect.normalizedPosition = updateTo;
		}
	}

	protected override void OnReset() {
		// On the first reset, takes the RectTransform from currentObject and copies its current
		// offsets into both ends. The ScrollRect is looked up on this component's own GameObject.
		if (rectTransform == null) {

			rectTransform = currentObject.GetComponent<RectTransform> ();

			fromOffsetMin = toOffsetMin = rectTransform.offsetMin;
			fromOffsetMax = toOffsetMax = rectTransform.offsetMax;

            if (scrollRect == null) {
				scrollRect = GetComponent<ScrollRect>();
            }
		}
	}
}
