/*
 * Fades alpha between from and to on each assigned Image, Text and CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Tweens/Alpha")]
public class TweenAlpha : Tween {
	[Space]
	[Header("TWEEN ALPHA")]
	public Image currentImage;
	public Text currentText;
	public CanvasGroup currentCanvasGroup;
	[Range(0, 1)]
	public float from = 1f;
	[Range(0, 1)]
	public float to = 1f;
	
	/// <summary>
	/// The getter reads the first assigned target, in the order Image, Text, CanvasGroup, and
	/// returns 0 if none is assigned. The setter writes every assigned target and keeps its RGB.
	/// </summary>
	public float value {
		get {
			if (currentImage != null) {
				return currentImage.color.a;
			}
			if (currentText != null) {
				return currentText.color.a;
			}
			if (currentCanvasGroup != null) {
				return currentCanvasGroup.alpha;
			}
			return 0;
		}
		set {
			if (currentImage != null) {
				currentImage.color = new Color (currentImage.color.r, currentImage.color.g, currentImage.color.b, value);
			}
			if (currentText != null) {
				currentText.color = new Color (currentText.color.r, currentText.color.g, currentText.color.b, value);
			}
			if (currentCanvasGroup != null) {
				currentCanvasGroup.alpha = value;
			}
		}
	}

	protected override void OnUpdate(float curveValue) {
		value = Mathf.Lerp(from, to, curveValue);
	}

	protected override void OnReset() {
		// Looks up targets only when none is assigned. Because the getter prefers Image, from and
		// to both end up at the first found target's alpha, so the tween changes nothing until
		// they are edited.
		if (currentImage == null && currentText == null && currentCanvasGroup == null) {
			currentImage = GetComponent<Image>();
			if (currentImage != null) {
				from = to = value;
			}
			currentText = GetComponent<Text>();
			if (currentText != null) {
				from = to = value;
			}
			currentCanvasGroup = GetComponent<CanvasGroup>();
			if (currentCanvasGroup != null) {
				from = to = value;
			}
		}
	}
}
