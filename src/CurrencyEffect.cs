/*
 * Flies a burst of UI currency particles toward a target transform, then destroys its own object.
 * Play picks the sprite for the currency and stores the target and callback. OnEnable starts the
 * coroutine with the callback stored at that moment, so Play must run before the object is
 * enabled. After half a second of free emission, each frame pulls every particle toward the target
 * and shrinks it near the target. The first particle to arrive shakes the currency icon once and
 * runs the callback.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI.Extensions;

public class CurrencyEffect : MonoBehaviour
{
	public Sprite coinSprite;
	public Sprite gemSprite;
	public Sprite keySprite;
	public Sprite expSprite;
	public UIParticleSystem m_uiPS;
	public ParticleSystem m_particleSystem;
	public Transform target;
	[Range(0.6f, 10f)]
	public float duration = 3f;
	Action effectCallBack;
	private Currency m_type;

	public void Play(Currency type, Transform _target, Action callback = null)
	{
		if (type == Currency.coins)
		{
			m_uiPS.ChangeSprite(coinSprite);
		}
		else if (type == Currency.gems)
		{
			m_uiPS.ChangeSprite(gemSprite);
		}
		else if (type == Currency.keys)
		{
			m_uiPS.ChangeSprite(keySprite);
		}
		else
		{
			m_uiPS.ChangeSprite(expSprite);
		}
		m_type = type;
		target = _target;
		effectCallBack = callback;
	}

	void OnEnable()
    {
		StartCoroutine(IE_Update(effectCallBack));
    }

	private IEnumerator IE_Update(Action callback)
    {
		m_particleSystem.randomSeed = (uint)((UnityEngine.Random.value < 0.5f ? 1596246784 : 18638012));
		// Particles live the whole effect, so none expire before reaching the target.
		m_particleSystem.startLifetime = duration;
		m_particleSystem.Play();
		yield return new WaitForSeconds(0.5f, true);

		WaitForEndOfFrame wf = new WaitForEndOfFrame();
		ParticleSystem.LimitVelocityOverLifetimeModule lm = m_particleSystem.limitVelocityOverLifetime;
		lm.enabled = false;

		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[m_particleSystem.main.maxParticles];
		Vector3[] randomPos = new Vector3[m_particleSystem.main.maxParticles];
		float[] randomDelay = new float[m_particleSystem.main.maxParticles];

		for (int i = 0; i < m_particleSystem.main.maxParticles; i++)
		{
			// The scalar is applied to both x and y, so offsets lie along a diagonal; a roll of
			// 0.05 gives (0.05, 0.05, 0).
			randomPos[i] = Vector3.one * UnityEngine.Random.Range(-0.1f, 0.1f);
			randomPos[i].z = 0f;
			randomDelay[i] = UnityEngine.Random.Range(0f, 0.75f);
		}

		bool triggeredEffect = false;

		float t = 0.5f;
		float s = 0f;
		// t starts at 0.5, so particles whose delay is under 0.5 move at once, and only delays
		// from 0.5 to 0.75 hold a particle back. With duration 3 the loop covers t from 0.5 to
		// 2.5.
		while(t < duration - 0.5f)
		{
			t += Time.deltaTime;
			s += Time.deltaTime / duration;
			int count = m_particleSystem.GetParticles(particles);
			for (int i = 0; i < count; i++)
            {
				// Zeroing velocity leaves the lerp below as the only thing that moves a particle;
				// each frame it covers 10% of the remaining gap.
				particles[i].velocity = Vector3.zero;

				if (t > randomDelay[i])
				{
					particles[i].position = Vector3.Lerp(particles[i].position, target.position + randomPos[i], 0.1f);
					particles[i].rotation = Mathf.Lerp(particles[i].rotation, 0f, 0.1f);
				}

				float d = Vector3.Distance(particles[i].position, target.position + randomPos[i]);
				if (d < 0.7f)
				{
					// Shrinks faster as the particle gets closer; at distance 0.2 it loses half
					// its size each frame.
					particles[i].startSize = Mathf.Lerp(particles[i].startSize, 0f, 0.7f - d);
				}

				if (!triggeredEffect && Vector3.Distance(particles[i].position, target.position + randomPos[i]) < 0.7f)
				{
					triggeredEffect = true;
					Singleton<CurrencyBar>.Instance.ShakeCurrencyIcon(m_type, false);					

					if (callback != null)
					{
						callback();
					}
				}
			}


			m_particleSystem.SetParticles(particles, count);
			yield return wf;
		}



		Destroy(this.gameObject);
	}
}
