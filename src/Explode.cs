/*
 * Applies a one-shot area explosion. Execute with a delay counts time only while the game is
 * unpaused and then calls the full Execute. The exploded flag limits that call to one run, which
 * asks GameController to damage the area, plays the lightning effect and shakes the camera.
 */
using UnityEngine;
using System.Collections;

public class Explode : MonoBehaviour {
    public AudioSource audioSource;
    public float damageArea;
    public float damage;
    public bool hitOnlyPlayer;

    Transform myTransform;

    void Awake() {
        myTransform = transform;
    }

    bool exploded;

    public void Execute(float delay = 0) {
        if (delay > 0)
            StartCoroutine(IE_DelayExecute(delay));
        else
            Execute(damage, damageArea, false, hitOnlyPlayer);
    }

    IEnumerator IE_DelayExecute(float delay) {
        WaitForEndOfFrame wf = new WaitForEndOfFrame();
        float t = 0;
        while (t < delay) {
            // Paused frames add no time, so the delay measures unpaused play only.
            while (GameStateManager.GamePaused.Value) {
                yield return wf;
            }
            t += Time.deltaTime;
            yield return wf;
        }
        Execute(damage, damageArea, false, hitOnlyPlayer);
    }

    public void Execute(float damage, float damageArea, bool ignoreHeight, bool hitOnlyPlayer) {
        if (!exploded) {
            exploded = true;
            GameController.Instance.ExplodeInArea(myTransform.position, damage, damageArea, ignoreHeight, hitOnlyPlayer, false);
            AudioManager.Instance.PlayEffect(AudioGame.Instance.lightning, false, Random.Range(0.85f, 1.15f));
            CameraShake.Instance.Shake(0);
        }
    }
}
