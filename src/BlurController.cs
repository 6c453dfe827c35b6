/*
 * Shows a blurred RenderTexture on a RawImage and narrows the camera to one layer while it is
 * visible. The Awake-saved culling mask is restored when the image is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlurController : Singleton<BlurController>
{
    public Camera c;
    public RawImage image;

    int origMask;

    void Awake()
    {
        // Saved once, so every disable returns to the mask the camera had at startup.
        origMask = c.cullingMask;
    }

    public void EnableBlurredImage(RenderTexture rt, RawImage overrideImage = null)
    {
        if(overrideImage != null)
        {
            overrideImage.enabled = true;
            overrideImage.texture = rt;
        }
        else
        {
            image.texture = rt;
            image.enabled = true;
        }

        // The bit shift keeps only layer 27, so the camera stops drawing every other layer until
        // DisableBlurredImage runs.
        c.cullingMask = 1 << 27; //allow only one blur layer
    }

    public void DisableBlurredImage(RawImage overrideImage = null)
    {
        if (overrideImage != null)
        {
            overrideImage.enabled = false;
            overrideImage.texture = null;
        }
        else
        {
            image.enabled = false;
            image.texture = null;
        }

        c.cullingMask = origMask;
    }
}
