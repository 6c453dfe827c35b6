using UnityEngine;

/// <summary>
/// Pulses the object's scale up by scaleAmount and back once per pulseDuration while enabled.
/// After totalDuration it puts the start scale back and disables itself; a totalDuration of 0
/// pulses until disabled.
/// </summary>
public class ScalePulseUIObject : MonoBehaviour
{
    public float scaleAmount = 0.15f;
    public float pulseDuration = 0.35f;
    public float totalDuration = 0f;

    private float time;
    private Vector3 startScale;

    void OnEnable()
    {
        startScale = transform.localScale;
        time = 0f;
    }

    void OnDisable()
    {
        transform.localScale = startScale;
    }

    void Update()
    {
        time += Time.deltaTime;
        if (totalDuration > 0f && time >= totalDuration)
        {
            enabled = false;
            return;
        }
        float phase = Mathf.Repeat(time, pulseDuration) / pulseDuration;
        transform.localScale = startScale * (1f + scaleAmount * Mathf.Sin(phase * Mathf.PI));
    }
}
