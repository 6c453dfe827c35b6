using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades the material alpha of particle renderers from "from" to "to": PlayForward fades out,
/// PlayBackward fades in.
/// </summary>
[AddComponentMenu("Tweens/Particle Alpha Fade")]
public class ParticleAlphaFade : Tween {
	[Space]
	[Header("PARTICLE ALPHA FADE")]
	public Renderer[] renderers;
	[Range(0, 1)]
	public float from = 1f;
	[Range(0, 1)]
	public float to = 0f;

	public void PlayBackward() {
		PlayReverse();
	}

	protected override void OnUpdate(float curveValue) {
		float alpha = Mathf.Lerp(from, to, curveValue);
		for (int i = 0; i < renderers.Length; i++) {
			Color color = renderers[i].material.color;
			color.a = alpha;
			renderers[i].material.color = color;
		}
	}

	/// <summary>
	/// With no renderers assigned, takes the renderers of every particle system under
	/// currentObject.
	/// </summary>
	protected override void OnReset() {
		if (renderers == null || renderers.Length == 0) {
			List<Renderer> found = new List<Renderer>();
			ParticleSystem[] systems = currentObject.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < systems.Length; i++) {
				Renderer r = systems[i].GetComponent<Renderer>();
				if (r != null) {
					found.Add(r);
				}
			}
			renderers = found.ToArray();
		}
	}
}
