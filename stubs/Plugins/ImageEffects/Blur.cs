// Stand-in for Unity Standard Assets' image effects Blur and BlurOptimized, as the game's copy has
// them (BlurOptimized with its camera and the texture it renders into). Rendering is plain: the
// members keep the values set and nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class Blur : MonoBehaviour
    {
        public int iterations = 3;
        public float blurSpread = 0.6f;
        public Shader blurShader;
    }

    [RequireComponent(typeof(Camera))]
    public class BlurOptimized : MonoBehaviour
    {
        public int downsample = 1;
        public float blurSize = 3.0f;
        public int blurIterations = 2;
        public RenderTexture rt;

        public Camera GetCamera
        {
            get { return GetComponent<Camera>(); }
        }
    }
}
