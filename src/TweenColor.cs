/*
 * Blends the color of an Image and/or Text from from to to.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Tweens/Color")]
public class TweenColor : Tween {
	[Space]
	[Header("TWEEN COLOR")]
	public Image currentImage;
	public Text currentText;
	public Color from = Color.white;
	public Color to = Color.white;

	/// <summary>
	/// The getter prefers Image, then Text, and returns white if neither is assigned.
	/// </summary>
	public Color value {
		get {
			if (currentImage != null){
				return currentImage.color;
			}
			if (currentText != null){
				return currentText.color;
			}
			return Color.white;
		}
		set {
			if (currentImage != null){
				currentImage.color = value;
			}
			if (currentText != null){
				currentText.color = value;
			}
		}
	}

	protected override void OnUpdate(float curveValue) {
		value = Color.Lerp(from, to, curveValue);
	}

	/// <summary>
	/// Each target is looked up on its own. If both are found, from and to take the Image color,
	/// because the getter prefers Image.
	/// </summary>
	protected override void OnReset() {
		if (currentImage == null) {
			currentImage = GetComponent<Image>();
			if (currentImage != null) {
				from = to = value;
			}
		}
		if (currentText == null) {
			currentText = GetComponent<Text>();
			if (currentText != null) {
				from = to = value;
			}
		}
	}
}
