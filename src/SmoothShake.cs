using UnityEngine;

/// <summary>
/// Wobbles the object's z rotation to draw attention, fading out over duration. Enabling starts a
/// shake; with a repeatInterval it shakes again after each pause until disabled, otherwise it
/// disables itself when done. The start rotation is put back when it stops.
/// </summary>
public class SmoothShake : MonoBehaviour
{
    public float angle = 12f;
    public float frequency = 25f;
    public float duration = 0.5f;
    public float repeatInterval = 0f;

    private float time;
    private Quaternion startRotation;

    void OnEnable()
    {
        startRotation = transform.localRotation;
        Activate();
    }

    void OnDisable()
    {
        transform.localRotation = startRotation;
    }

    /// <summary>
    /// Starts the shake again from full strength.
    /// </summary>
    public void Activate()
    {
        time = 0f;
    }

    void Update()
    {
        time += Time.deltaTime;
        if (time < duration)
        {
            float strength = 1f - time / duration;
            transform.localRotation = startRotation * Quaternion.Euler(0f, 0f, Mathf.Sin(time * frequency) * angle * strength);
            return;
        }
        transform.localRotation = startRotation;
        if (repeatInterval <= 0f)
        {
            enabled = false;
        }
        else if (time >= duration + repeatInterval)
        {
            time = 0f;
        }
    }
}
