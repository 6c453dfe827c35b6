/*
 * Changes an Image's fillAmount from fromFill to toFill.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Tweens/Image Fill")]
public class TweenImageFill : Tween {
	[Space]
	[Header("Tween Fill")]
	public Image currentImage;
	public float fromFill = 1f;
	public float toFill = 1f;

	protected override void OnUpdate(float curveValue) {
		currentImage.fillAmount = Mathf.Lerp(fromFill, toFill, curveValue);
	}

	protected override void OnReset() {
		// On the first reset, uses the Image on this GameObject and copies its fill into both
		// ends.
		if (currentImage == null) {
			currentImage = GetComponent<Image>();
			fromFill = toFill = currentImage.fillAmount;
		}
	}
}
