/*
 * Swings the object's local Y rotation back and forth between fromRot and toRot at rotationSpeed
 * degrees per second, reversing at each end. It can hold still at the turning points and stops
 * moving while the game is paused.
 */
using UnityEngine;
using System.Collections;

public class RotateInRange : MonoBehaviour {

    [Header("Pause Settings")]
    public bool shouldPauseAtEnd;

    [Header("Rotation Settings")]
    [Range (0,360)]
    public float fromRot = 50;
    [Range (0, 360)]
    public float toRot = 180;
    public float rotationSpeed = 10;
    public float pauseDuration = 0.5f;
    /// <summary>
    /// True while the angle rises toward toRot, false while it falls toward fromRot.
    /// </summary>
    bool dir = true;

    void Start()
    {
        StartCoroutine(IE_Update());
    }

    IEnumerator IE_Update()
    {
        // Built once, so pauseDuration is read only when the coroutine starts. Changing it later
        // has no effect.
        WaitForSeconds wfs = new WaitForSeconds(pauseDuration, true);
        while(true)
        {
            // Yields every frame until GameStateManager.GamePaused.Value becomes false, so no time
            // is accumulated during the pause.
            while(GameStateManager.GamePaused.Value)
            {
                yield return null;
            }

            Quaternion rotation = transform.localRotation;
            Vector3 euler = rotation.eulerAngles;
            // With rotationSpeed 10 and a 0.02 s frame, the angle moves 0.2 degrees in the current
            // direction.
            euler = new Vector3(euler.x, euler.y + Time.deltaTime * rotationSpeed * (dir ? 1 : -1), euler.z);

            bool pauseThisFrame = false;
            if (dir)
            {
                // Overshoot is clamped to the limit. For example, a step from 179.9 to 180.1 with
                // toRot 180 ends at 180 and reverses.
                if(euler.y > toRot)
                {
                    euler.y = toRot;
                    dir = !dir;
                    pauseThisFrame = true;
                }
            }
            else if(euler.y < fromRot)
            {
                euler.y = fromRot;
                dir = !dir;
                pauseThisFrame = true;
            }

            // Y is read back through eulerAngles each frame, so it is normalized to between 0 and
            // 360, which matches the 0 to 360 range of the limits.
            rotation.eulerAngles = euler;
            transform.localRotation = rotation;

            // The reversal frame waits pauseDuration only when shouldPauseAtEnd is set; every
            // other frame waits one frame.
            if (shouldPauseAtEnd && pauseThisFrame)
            {
                yield return wfs;
                pauseThisFrame = false;
            }
            else
                yield return null;
        }
    }
}
