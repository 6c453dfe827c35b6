using UnityEngine;

/// <summary>
/// Fades the alpha of sprites from "from" to "to": PlayForward fades out, PlayBackward fades in.
/// </summary>
[AddComponentMenu("Tweens/Sprite Alpha Fade")]
public class SpriteAlphaFade : Tween {
	[Space]
	[Header("SPRITE ALPHA FADE")]
	public SpriteRenderer[] sprites;
	[Range(0, 1)]
	public float from = 1f;
	[Range(0, 1)]
	public float to = 0f;

	public void PlayBackward() {
		PlayReverse();
	}

	protected override void OnUpdate(float curveValue) {
		float alpha = Mathf.Lerp(from, to, curveValue);
		for (int i = 0; i < sprites.Length; i++) {
			Color color = sprites[i].color;
			color.a = alpha;
			sprites[i].color = color;
		}
	}

	/// <summary>
	/// With no sprites assigned, takes every sprite under currentObject.
	/// </summary>
	protected override void OnReset() {
		if (sprites == null || sprites.Length == 0) {
			sprites = currentObject.GetComponentsInChildren<SpriteRenderer>();
		}
	}
}
