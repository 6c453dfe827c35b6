/*
 * Drives a light's intensity from a curve over duration seconds, once or looping. With battery
 * saver on, the light stays off.
 */
using UnityEngine;

public class LightFlash : MonoBehaviour {

	public Light myLight;
	
	public AnimationCurve lightIntensity;
	public float duration;
	public float intensityMultiplier;
	public bool loop;
	
	
	private float t = 0f;
    private bool isActive = true;

    private void Awake()
    {
        if(Singleton<GameSettings>.Instance.saveData.options.batterySaver)
        {
            // isActive is never set back, so the light stays off for this object's lifetime.
            isActive = false;
            myLight.enabled = false;
        }
        else
        {
            myLight.enabled = true;
        }
    }

    void Update ()
	{
        if (isActive && !GameStateManager.GamePaused.Value)
        {
            // Without looping, updates stop once t reaches 1, keeping the last intensity; looping
            // wraps t to 0.
            if (t < 1f || loop)
            {
                t += Time.deltaTime / duration;
                if (t > 1f && loop)
                {
                    t = 0f;
                }
                myLight.intensity = lightIntensity.Evaluate(t) * intensityMultiplier;
            }
        }
	}
}
