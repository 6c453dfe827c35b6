using UnityEngine;

/// <summary>
/// Keeps this UI element on another UI element's position each frame; with no target it stays
/// where it is.
/// </summary>
public class UISimpleFollow : MonoBehaviour
{
    public RectTransform objectToFollow;

    void LateUpdate()
    {
        if (objectToFollow != null)
        {
            transform.position = objectToFollow.position;
        }
    }
}
