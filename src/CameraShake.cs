/*
 * Shakes the attached camera by random offsets for a short time and then restores its position.
 * Only one shake runs at a time. Pausing freezes the shake without ending it. Setting the shake
 * flag in the inspector triggers one shake on the next Update.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : Singleton<CameraShake> 
{
    Camera camera;
    Coroutine shakeCoroutine;

    [Header("ShakeAttributes")]
    public float shakeStrength = 1f;
    public float shakeDuration = 0.2f;
    public float timeBetween = 0.1f;

    public bool shake = false;

    void Awake()
    {
        camera = GetComponent<Camera>();
    }

    [ContextMenu("Shake")]
    public void Shake(float delay = 0f)
    {
        // Calls made while a shake is running are ignored, not queued.
        if (shakeCoroutine == null)
            shakeCoroutine = StartCoroutine(IE_Shake(delay));
    }

    IEnumerator IE_Shake(float delay)
    {
        WaitForEndOfFrame wf = new WaitForEndOfFrame();
        WaitForSeconds wfs = new WaitForSeconds(timeBetween, true);

        // The start position is captured before the delay. Camera moves made during the delay or
        // the shake are overwritten when the shake ends.
        var origPos = camera.transform.position;

        var t = 0f;

        if(delay > 0f)
            yield return new WaitForSeconds(delay, true);

        while (true)
        {  
            while(GameStateManager.GamePaused.Value)
            {
                yield return wf;
            }

            // t advances by timeBetween per step. With duration 0.2 and step 0.1, t reaches 0.1,
            // 0.2, then 0.3, so three offsets are applied before the break.
            if (t > shakeDuration)
                break;

            t += timeBetween;

            // Each offset is a random point inside a circle of radius shakeStrength, applied only
            // on x and y.
            Vector2 rand = Random.insideUnitCircle * shakeStrength;

            camera.transform.position = origPos + new Vector3(rand.x, rand.y, 0f);

            yield return wfs; 
        }

        camera.transform.position = origPos;
        shakeCoroutine = null;
        yield return null;
    }

    void Update()
    {
        if (shake)
        {
            shake = false;
            Shake();
        }
    }
}
