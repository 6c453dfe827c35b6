using UnityEngine;

/// <summary>
/// Keeps a UI element over another object each frame while isActive. With a canvas set, the
/// target is a world object: its screen spot, moved by offset in world units, is mapped into
/// canvasRectT. Without one, the target lives in the same space (another UI element) and the
/// element takes its position plus offset.
/// </summary>
public class UIFollow : MonoBehaviour
{
    public Transform objectToFollow;
    public Vector3 offset;
    public bool isActive = true;
    public Canvas canvas;
    public RectTransform canvasRectT;

    void LateUpdate()
    {
        if (!isActive || objectToFollow == null)
        {
            return;
        }
        Vector3 target = objectToFollow.position + offset;
        if (canvas == null || canvasRectT == null)
        {
            transform.position = target;
            return;
        }
        Camera cam = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
        RectTransform rt = transform as RectTransform;
        if (cam == null || rt == null)
        {
            return;
        }
        // Viewport 0..1 onto the canvas size, measured from the canvas centre.
        Vector3 viewport = cam.WorldToViewportPoint(target);
        Vector2 size = canvasRectT.sizeDelta;
        rt.anchoredPosition = new Vector2((viewport.x - 0.5f) * size.x, (viewport.y - 0.5f) * size.y);
    }
}
