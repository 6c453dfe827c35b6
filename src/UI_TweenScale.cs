using UnityEngine;

/// <summary>
/// A scale tween for UI elements with a one-call play and reset.
/// </summary>
[AddComponentMenu("Tweens/UI Scale")]
public class UI_TweenScale : TweenScale {
	/// <summary>
	/// Plays from the start scale, also when a run is under way.
	/// </summary>
	public void Play() {
		PlayForwardFromStart();
	}

	/// <summary>
	/// Stops and puts the start scale back.
	/// </summary>
	public void ResetTween() {
		Reset();
		ResetToStart();
	}
}
