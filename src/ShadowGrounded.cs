using UnityEngine;

/// <summary>
/// A unit's shadow: it leaves its parent on Start, so the unit's rotation and jumps don't move it,
/// and then stays on the ground under myParent. The unit destroys it when it goes.
/// </summary>
public class ShadowGrounded : MonoBehaviour
{
    public Transform myParent;

    void Start()
    {
        if (myParent == null)
        {
            myParent = transform.parent;
        }
        transform.SetParent(null, true);
    }

    void LateUpdate()
    {
        if (myParent != null)
        {
            transform.position = Functions.PositionGround(myParent);
        }
    }
}
