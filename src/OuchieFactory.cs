/*
 * Spawns a short-lived floating sprite above a given transform. The factory picks the first prefab
 * in its list whose type matches and instantiates it 2.35 units above the parent's position. The
 * spawned object then fades itself out while drifting upward and destroys itself, so the factory
 * keeps no reference to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Ouchie : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer ouchieRenderer;

    private Transform myTransform;
    public OuchieType ouchieType;

    public Transform MyTransform
    {
        get { return myTransform; }
    }

    void Awake()
    {
        myTransform = transform;
        StartCoroutine(IE_Show());
    }

    IEnumerator IE_Show()
    {
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
        const float fadeTime = 0.85f;
        const float posShift = 0.01f;
        float actualFade = 0;
        // The fade advances by deltaTime/0.85 each frame, so it lasts about 0.85 seconds. The rise
        // is 0.01 units per frame, not per second: at 60 fps that is about 51 frames and 0.5 units
        // in total.
        while (actualFade < 1f)
        {
            ouchieRenderer.color = new Color(1, 1, 1, 1 - actualFade);
            actualFade += Time.deltaTime / fadeTime;
            myTransform.position = new Vector3(myTransform.position.x, myTransform.position.y + posShift, myTransform.position.z);
            yield return wfeof;
        }
        ouchieRenderer.color = new Color(1, 1, 1, 0);
        Destroy(gameObject);
    }

    void Reset()
    {
        // Runs when the component is added or reset in the editor, and takes the renderer from the
        // first child; it needs at least one child.
        ouchieRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }
}

public class OuchieFactory : Singleton<OuchieFactory>
{
    public List<Ouchie> ouchiesList;

    public void ShowOuchie(OuchieType type, Transform parent)
    {
        for (int a = 0; a < ouchiesList.Count; a++)
        {
            // If no entry matches, nothing spawns; with duplicate types, only the first entry is
            // used.
            if (ouchiesList[a].ouchieType == type)
            {
                Instantiate(ouchiesList[a], parent.position + Vector3.up * 2.35f, Quaternion.identity);
                break;
            }
        }
    }
}
