/*
 * Stretches a panel's anchors to cover an area of the screen and re-applies them whenever that
 * area changes between frames.
 */
using UnityEngine;

public class SetCanvasBounds : MonoBehaviour {

    /// <summary>
    /// Starts as an empty rect, so the first Update always applies the area.
    /// </summary>
    Rect lastSafeArea = new Rect(0, 0, 0, 0);
    public RectTransform canvas;
    public RectTransform panel;

    Rect GetSafeArea()
    {
        float x1 = 0;
        float y1 = 0;
        float x2 = Screen.width;
        float y2 = Screen.height;

        // Rect takes x, y, width and height, so this covers the whole screen from the bottom-left
        // corner.
        return new Rect(x1, y1, x2, y2);
    }

    // Use this for initialization
    void Start () {
        
    }

    /// <summary>
    /// Converts pixel coordinates into normalized anchors. On a 1080x1920 screen, the full rect
    /// gives anchorMin (0,0) and anchorMax (1,1).
    /// </summary>
    void ApplySafeArea(Rect area)
    {
        var anchorMin = area.position;
        var anchorMax = area.position + area.size;
        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;
        panel.anchorMin = anchorMin;
        panel.anchorMax = anchorMax;

        lastSafeArea = area;
    }
	
	// Update is called once per frame
	void Update () {
        Rect safeArea = GetSafeArea();

        // Compares the area every frame but only rewrites the anchors when it changes, for example
        // after a resolution or orientation change.
        if(safeArea != lastSafeArea)
        {
            ApplySafeArea(safeArea);
        }
	}
}
