/*
 * Reports the y position of this object's transform as the ground height, caching the transform in
 * Awake.
 */
using UnityEngine;

public class GroundLevel : Singleton<GroundLevel>
{
    private Transform myTransform;
	// Use this for initialization
	void Awake ()
    {
        this.myTransform = this.transform;
	}

    public float groundLevel
    {
        get
        {
            return myTransform.position.y;
        }
    }
}
