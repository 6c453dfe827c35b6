using UnityEngine;
using UnityEngine.UI;

namespace CnControls
{
    /// <summary>
    /// The fight's on-screen joystick: a base image with a stick on it. Touches are not read here;
    /// Reset puts the stick back on the centre of the base.
    /// </summary>
    public class SensitiveJoystick : MonoBehaviour
    {
        public Image JoystickBase;
        public RectTransform Stick;

        public void Reset()
        {
            if (Stick != null)
            {
                Stick.anchoredPosition = Vector2.zero;
            }
        }
    }
}
