/*
 * Plays a victory celebration as a coroutine. The victory image grows from zero along scaleCurve
 * while a boss-defeat or win sound plays, and confetti fires at the screen centre. The coroutine
 * ends after the confetti stops and a further wait. Awake hides the image, and Update keeps the
 * confetti at the screen centre only while the image is enabled; the image stays enabled after the
 * coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VictoryOutro : MonoBehaviour {

    public Image victoryImage;
    public AnimationCurve scaleCurve;
    public float scaleSpeed = 1.5f;
    public ParticleSystem confetti;

    void Awake() {
        victoryImage.enabled = false;
    }

    public IEnumerator IE_PlayVictoryUpdate() {
        Transform vTransform = victoryImage.transform;
        vTransform.localScale = Vector3.zero;
        victoryImage.enabled = true;
        // Which sound plays is decided by GameController's IsBossFight: the boss-defeated effect
        // for a boss fight, the win effect otherwise.
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<GameController>.Instance.IsBossFight?Singleton<AudioGame>.Instance.bossDefeated:Singleton<AudioGame>.Instance.win);

        confetti.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 31f));

        float timer = 0f;
        bool particlePlayed = false;

        while(timer < 1f) {
            if(!particlePlayed && timer > 0.2f) {
                particlePlayed = true;
                confetti.Play();
            }
            // scaleCurve is sampled with timer running from 0 up to just under 1, so its values
            // over that range shape the pop-in.
            vTransform.localScale = Vector3.one * scaleCurve.Evaluate(timer);
            timer += Time.deltaTime * scaleSpeed;
            yield return null;
        }

        // The last sample may not land on full size, so the scale is snapped to one after the
        // loop.
        vTransform.localScale = Vector3.one;

        while (confetti.isPlaying) {
            yield return null;
        }

        yield return new WaitForSeconds(1f, true);
    }

    // Update is called once per frame
	void Update () {
        if(victoryImage.enabled) {
            confetti.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 31f));
        }
	}
}
