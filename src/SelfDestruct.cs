/*
 * Destroys its GameObject once timeToLive seconds of active, unpaused time have passed.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour {

    public float timeToLive = 5;

    public bool isActive = true;

    void Update()
    {
        if(isActive)
        {
            // While paused the countdown is frozen; setting isActive to false stops it completely.
            if (GameStateManager.GamePaused.Value) return;

            // timeToLive is public, so raising it while the object is counting down extends its
            // life.
            timeToLive -= Time.deltaTime;
            if (timeToLive <= 0)
            {
                Destroy(gameObject);
            }
        }     
    }
}
