/*
 * A plain data holder that groups a transform with a parent, a sibling index, trigger buttons and
 * layout components.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuideGameobject
{
    public Transform Self;
    public Transform Parent;
    public int SiblingIndex;
    public Button TriggerButton;
    public MultiImageButton TriggerImageButton;
    public HorizontalLayoutGroup HorizontalLayoutGoup;
    public VerticalLayoutGroup VerticalLayoutGroup;
    public ContentSizeFitter ContentSizeFitter;
}
