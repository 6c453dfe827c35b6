/*
 * Animates a floating score label: it rises by upSpeed per second for upDuration seconds while its
 * image and text fade in over alphaDuration, and when the rise ends it destroys the GameObject
 * passed to Show. SetScoreText sets the label before Show starts the animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeScoreText : MonoBehaviour
{

    public Image scoreImage;
    public Text scoreText;

    private RectTransform rt;
    private GameObject goToDestroy;

    public float upSpeed = 1f;
    public float upDuration = 0.5f;
    public float alphaDuration = 0.2f;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
    }

    public void SetScoreText(string text)
    {
        scoreText.text = text;
    }

    public void Show(GameObject goToDestroy)
    {
        this.goToDestroy = goToDestroy;
        StartCoroutine(IE_Show());
    }

    private IEnumerator IE_Show()
    {
        // Both animations run side by side as separate coroutines; this one ends after one frame.
        StartCoroutine(IE_GoUp());
        StartCoroutine(IE_AlphaFade());
        yield return null;
    }

    private IEnumerator IE_GoUp()
    {
        float duration = upDuration;
        float t = 0f;
        Vector2 startPos = rt.anchoredPosition;

        while (t < duration)
        {
            startPos.y += upSpeed * Time.deltaTime;

            rt.anchoredPosition = startPos;
            t += Time.deltaTime;
            yield return null;
        }
        // The object to destroy may be an ancestor, in which case this label goes with it.
        if (goToDestroy != null)
        {
            Destroy(goToDestroy);
        }

        yield return null;
    }

    private IEnumerator IE_AlphaFade()
    {
        float duration = alphaDuration;
        float t = 0f;

        while (t < duration)
        {
            Color im = scoreImage.color;
            Color txt = scoreText.color;

            // Alpha rises from 0 toward 1 as t / duration; the last value written is below 1
            // because the loop stops once t reaches duration.
            im.a = txt.a = t / duration;

            scoreImage.color = im;
            scoreText.color = txt;

            t += Time.deltaTime;
            yield return null;
        }

        yield return null;
    }

}
