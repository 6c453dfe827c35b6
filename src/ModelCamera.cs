/*
 * Sends a camera's output into a screen-sized render texture, shows it in a RawImage, and
 * stretches that image over its parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModelCamera : MonoBehaviour {

	public RawImage modelImage;
	public Camera camera;
	public RectTransform tmpParent;
	public RectTransform parent;
	RenderTexture rt;
	
	void Awake () {
		rt = new RenderTexture(Screen.width, Screen.height, 16);
		camera.targetTexture = rt;
		modelImage.texture = rt;
		modelImage.SetNativeSize();
		modelImage.transform.SetParent(tmpParent, false);
		modelImage.transform.SetParent(parent, false);
		
		// set up the rect transform
		modelImage.rectTransform.anchorMin = new Vector2(0,0);
		modelImage.rectTransform.anchorMax = new Vector2(1,1);
		modelImage.rectTransform.pivot = new Vector2(.5f, .5f);
		// With full-stretch anchors, these offsets push the rect 75 past the parent's right edge,
		// 65 past its left edge and 120 below its bottom, while the top stays flush.
		modelImage.rectTransform.offsetMax = new Vector2(75, 0);
		modelImage.rectTransform.offsetMin = new Vector2(-65, -120);
	}
}
