/*
 * Shows a random loading background when first started and a fresh random tip each time the object
 * is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTipCmp : MonoBehaviour
{
    public Text txtTip;
    public Image loadingImage;

    void Start()
    {
        //Random bgImage
        int index = UnityEngine.Random.Range(1, 5);
        // Range(1, 5) excludes 5, so the sprite is one of loading/1 to loading/4.
        if (loadingImage != null)
        {
            loadingImage.sprite = Resources.Load<Sprite>("loading/" + index);
        }
    }

    void OnEnable()
    {
        string tip = LoadingTipManager.GetInstance().GetRandomTip();
        if (tip != string.Empty)
        {
            txtTip.text = tip;
        }
    }

}
