/*
 * Marks a pit with a box trigger, exposing its transform, its box width along x and whether it can
 * be jumped over. Reset gives a newly added component a 2×1×4 trigger.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class PitTrigger : MonoBehaviour
{
    private Transform myTransform;
    public bool canJumpOver;
    private BoxCollider myCollider;

    public Transform MyTransform
    {
        get { return myTransform; }
    }

    public float xSize
    {
        // This is the collider's local size, so the transform's scale does not affect it.
        get { return myCollider.size.x; }
    }

    void Awake()
    {
        myTransform = transform;
        myCollider = GetComponent<BoxCollider>();
    }

    void Reset()
    {
        myCollider = GetComponent<BoxCollider>();
        myCollider.isTrigger = true;
        myCollider.size = new Vector3(2, 1, 4);
    }
}
