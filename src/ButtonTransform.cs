/*
 * Shifts a Transform down by moveY on press and restores it on release. The Transform defaults to
 * this object's own, filled in by Reset during Start, and the resting height is captured there.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class ButtonTransform : MonoBehaviour
{
    public Transform myTransform;

    float origY;
    Vector3 currentPos;

    public float moveY = -5f;

    void Start()
    {
        Reset();

        origY = myTransform.localPosition.y;
        currentPos = myTransform.localPosition;
    }

    public void OnClicked()
    {
        currentPos.y = origY + moveY;
        myTransform.localPosition = currentPos;
    }

    public void OnReleased()
    {
        currentPos.y = origY;
        myTransform.localPosition = currentPos;
    }

    private void Reset()
    {
        if (myTransform == null)
            myTransform = this.GetComponent<Transform>();

    }
}
