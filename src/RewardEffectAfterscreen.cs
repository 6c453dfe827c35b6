using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Flies reward icons from this object to a target on the result screens. Play runs on this
/// object and returns its coroutine, so a caller may wait for it or let it run: after flightTime
/// the target's shake and pulse start and onArrive runs, after endDelay the effect is over.
/// Particles are not simulated, so the arrival is timed rather than measured.
/// </summary>
public class RewardEffectAfterscreen : MonoBehaviour
{
    public Sprite coinSprite;
    public Sprite gemSprite;
    public ParticleSystem particles;
    public float flightTime = 0.8f;
    public float endDelay = 0.3f;

    private Coroutine playCoroutine;

    /// <summary>
    /// type picks the icon art and startSpeed the icons' launch speed; both only shape the
    /// particles' look, which is not drawn here.
    /// </summary>
    public Coroutine Play(RewardEffectType type, Transform target, Afterscreen.Shake shake, Action onArrive, ParticleSystem.MinMaxCurve startSpeed = default(ParticleSystem.MinMaxCurve))
    {
        Stop();
        playCoroutine = StartCoroutine(IE_Play(target, shake, onArrive));
        return playCoroutine;
    }

    /// <summary>
    /// Ends a running effect at once, without its arrival.
    /// </summary>
    public void Stop()
    {
        if (playCoroutine != null)
        {
            StopCoroutine(playCoroutine);
            playCoroutine = null;
        }
        if (particles != null)
        {
            particles.Stop();
        }
    }

    private IEnumerator IE_Play(Transform target, Afterscreen.Shake shake, Action onArrive)
    {
        if (particles != null)
        {
            particles.Play();
        }
        yield return new WaitForSeconds(flightTime, false);

        if (shake.shake != null)
        {
            shake.shake.enabled = true;
            shake.shake.Activate();
        }
        if (shake.scale != null)
        {
            shake.scale.enabled = true;
        }
        if (onArrive != null)
        {
            onArrive();
        }

        yield return new WaitForSeconds(endDelay, false);
        if (particles != null)
        {
            particles.Stop();
        }
        playCoroutine = null;
    }
}
