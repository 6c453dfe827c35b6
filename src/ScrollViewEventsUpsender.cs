using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// This script upsends all drag events to the parentScrollRect variable if it is not null
/// Applying wheter for use for Scrollviews contained inside of other scrollviews.
/// </summary>
public class ScrollViewEventsUpsender : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// The parent that receives drags, so a nested scroll view can still move its outer one. When
    /// null, the drags are only handled locally.
    /// </summary>
    public ScrollRect parentScrollRect;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            // The event is sent straight to the parent's handler, so this object's own ScrollRect
            // is not involved.
            ExecuteEvents.beginDragHandler(parentScrollRect, eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            ExecuteEvents.dragHandler(parentScrollRect, eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (parentScrollRect != null)
        {
            ExecuteEvents.endDragHandler(parentScrollRect, eventData);
        }
    }

}
