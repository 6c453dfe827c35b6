/*
 * Moves a Text down by moveY while its button is pressed and back when released. Start fills the
 * field from the same object if it is unassigned, and captures the resting height.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class ButtonText : MonoBehaviour 
{
    public Text text;

    float origY;
    Vector3 currentPos;

    public float moveY = -5f;

    void Start()
    {
        Reset();

        // If no Text is found, the component disables itself. Note that OnClicked or OnReleased
        // would still throw if they are called afterward.
        if(text == null)
        {
            this.enabled = false;
            return;
        }

        origY = text.transform.localPosition.y;
        currentPos = text.transform.localPosition;
    }

    public void OnClicked()
    {
        currentPos.y = origY + moveY;
        text.transform.localPosition = currentPos;  
    }

    public void OnReleased()
    {
        currentPos.y = origY;
        text.transform.localPosition = currentPos;
    }

    private void Reset()
    {
        if (text == null)
            text = this.GetComponent<Text>();

    }
}
