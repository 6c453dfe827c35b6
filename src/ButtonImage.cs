/*
 * Moves the assigned Image down by moveY when pressed and back up when released. The resting
 * height is taken once in Start. In the editor, Reset fills the field from the same object.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ButtonImage : MonoBehaviour
{
    public Image image;

    float origY;
    Vector3 currentPos;

    public float moveY = -5f;

    void Start()
    {
        origY = image.transform.localPosition.y;
        currentPos = image.transform.localPosition;
    }

    public void OnClicked()
    {
        // Offsets from the stored origin rather than the current position, so repeated clicks do
        // not accumulate.
        currentPos.y = origY + moveY;
        image.transform.localPosition = currentPos;
    }

    public void OnReleased()
    {
        currentPos.y = origY;
        image.transform.localPosition = currentPos;
    }

    private void Reset()
    {
        if (image == null)
            image = this.GetComponent<Image>();

    }
}
