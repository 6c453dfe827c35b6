namespace ExitGames.UtilityScripts
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;


    /// <summary>
    /// A helper component to make a Button or Toggle work properly when being part of a Scroll View.
    /// Just clicking on a button embedded in a Scroll Rect will cause scrolling.
    /// To solve this problem, this little helper class can be attached to the button places inside a Scroll View's content.
    /// It will cancel the scrolling of the ScrollRect as soon as this button is pressed. As soon as the button is released, scrolling is re-enabled.
    /// </summary>
    public class ButtonInsideScrollList : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private ScrollRect scrollRect;         // To reference the parent Scroll View



        private void Start()
        {
            // Null when no ScrollRect sits above this object, and then both pointer handlers do
            // nothing.
            this.scrollRect = GetComponentInParent<ScrollRect>();        // Storing the reference to the parent Scroll View in the Start method
        }

        #region Implemented Interfaces

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (this.scrollRect != null)
            {
                this.scrollRect.StopMovement();         // As soon as this button is pressed, we stop the scrolling
                // A disabled ScrollRect no longer takes the drag that follows this press, so the
                // list stays put while the button is held.
                this.scrollRect.enabled = false;        // Then disable the ScrollRect
            }
        }



        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            // Only re-enables a ScrollRect that is still disabled, so a release without a matching
            // press changes nothing.
            if (scrollRect != null && !scrollRect.enabled)
            {
                scrollRect.enabled = true;      // When this button is released, we turn ScrollRect back on, again enabling scrolling
            }
        }

        #endregion
    }
}
