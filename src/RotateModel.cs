/*
 * Spins the transform by axis * speed, either every unpaused frame in Update or once every
 * fixedTime seconds in a coroutine, depending on rotatePerFixedTime.
 */
using UnityEngine;
using System.Collections;

public class RotateModel : MonoBehaviour
{

    public Vector3 axis;
    public bool  rotatePerFixedTime = false;
    public float speed = 1f;
    public float fixedTime = 0.25f;

    void OnEnable()
    {
        // The flag is read only when the component is enabled, so changing it at runtime takes
        // effect only after the component is disabled and enabled again.
        if(rotatePerFixedTime)
        {
            StartCoroutine(FixedRotate());
        }
    }

    void OnDisable()
    {
        // Stops the stepping coroutine so that re-enabling does not leave two of them running.
        StopAllCoroutines();
    }


    void Update()
    {
        if (GameStateManager.GamePaused.Value) return;

        if(!rotatePerFixedTime)
        transform.Rotate(axis * speed);
    }
    IEnumerator FixedRotate()
    {
        while(true)
        {
            while (GameStateManager.GamePaused.Value)
            {
                // While paused it keeps polling at the same interval instead of rotating.
                yield return new WaitForSeconds(fixedTime, true);
            }
            transform.Rotate(axis * speed);
            yield return new WaitForSeconds(fixedTime, true);
        }
    }
}
