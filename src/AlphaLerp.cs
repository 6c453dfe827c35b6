/*
 * Pulses an Image's alpha back and forth between minAlpha and 1 at lerpSpeed units per second;
 * with lerpSpeed 1 each rise or fall over the full range takes about one second.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaLerp : MonoBehaviour {

    public float minAlpha;

    public float lerpSpeed = 1.0f;
    public Image imageToLerp;
    private float timer = 0;

    private bool direction = true;

	// Use this for initialization
	void Start () {

        // Deactivating the object stops Update from ever running, so Update never reads a missing
        // image.
        if (imageToLerp == null)
        {
            this.gameObject.SetActive(false);
        }
	
	}
	
	// Update is called once per frame
	void Update () 
    {

        // The alpha applied this frame is the timer value from before this frame's step, so the
        // image trails the timer by one frame.
        Color color = imageToLerp.color;
        color.a = timer;

        if (direction == true)
        {
            timer += Time.deltaTime * lerpSpeed;
            if (timer >= 1.0f) {
                timer = 1.0f;
                direction = false;
            }

        }
        else
        {
            timer -= Time.deltaTime * lerpSpeed;

            if (timer <= minAlpha)
            {
                timer = minAlpha;
                direction = true;
            }
        }
        imageToLerp.color = color;
	
	}
}
