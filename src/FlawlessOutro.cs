/*
 * Plays a flawless-result celebration as a coroutine. It shows the container, starts its scale and
 * rotation tweens and fires confetti at the screen centre. It then waits for the confetti to
 * finish, plays the scale-out tween and hides the container. Update keeps the confetti pinned to
 * the screen centre while the container is visible, so it tracks camera movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlawlessOutro : MonoBehaviour {

    public GameObject container;
    public AnimationCurve scaleCurve;
    public float scaleSpeed = 1.5f;
    public ParticleSystem confetti;

    public TweenScale[] tweensScale;
    public TweenRotation[] tweensRotate;
    public TweenScale scaleOut;

    public IEnumerator IE_PlayFlawlessUpdate() {
        container.SetActive(true);
        scaleOut.ResetToStart();

        // The z of 31 places the confetti 31 units in front of the main camera at the centre of
        // the screen.
        confetti.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 31f));

        for (int i = 0; i < tweensScale.Length; i ++) {
            tweensScale[i].PlayForward(true);
        }
        for (int i = 0; i < tweensRotate.Length; i ++) {
            tweensRotate[i].PlayForward(true);
        }

        float timer = 0f;
        bool particlePlayed = false;

		// The timer rises from 0 to 1 at scaleSpeed per second, so with 1.5 the loop lasts about
		// 0.67 s, and the confetti starts once the timer passes 0.2, about 0.13 s in.
		while(timer < 1f) {
            if(!particlePlayed && timer > 0.2f) {
                particlePlayed = true;
                confetti.Play();
            }
        
            timer += Time.deltaTime * scaleSpeed;
            yield return null;
        }

        while(confetti.isPlaying) {
            yield return null;
        }

        yield return new WaitForSeconds(1.25f, true);
        scaleOut.PlayForward(true);
        yield return new WaitForSeconds(0.35f, true);
        container.SetActive(false);
    }

    // Update is called once per frame
	void Update () {
        if(container.activeInHierarchy) {
            confetti.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 31f));
        }
	}
}
