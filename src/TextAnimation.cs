using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Floats a pickup text up while fading it out, then removes it. Play detaches the text first, so
/// it outlives the object that showed it.
/// </summary>
public class TextAnimation : MonoBehaviour
{
    public float duration = 1f;
    public float rise = 1f;

    public void Play()
    {
        transform.SetParent(null, true);
        StartCoroutine(IE_Play());
    }

    private IEnumerator IE_Play()
    {
        Text text = GetComponent<Text>();
        Vector3 start = transform.position;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / duration;
            transform.position = start + Vector3.up * rise * Mathf.Clamp01(t);
            if (text != null)
            {
                text.SetColorAlpha(1f - Mathf.Clamp01(t));
            }
            yield return null;
        }
        Destroy(gameObject);
    }
}
