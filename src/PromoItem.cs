/*
 * Picks one promo variant at random on start and shows its image, description and button color.
 */
using UnityEngine;
using UnityEngine.UI;
public class PromoItem : MonoBehaviour {
    public Image button;
    public GameObject[] buttonImages;
    public GameObject[] descriptions;
    public Color[] buttonColors;
    int index;
    // Use this for initialization
    void Start () {
        // Integer Random.Range excludes its maximum, so index stays within buttonImages;
        // descriptions and buttonColors must be at least as long.
        index = Random.Range(0,buttonImages.Length);
        buttonImages[index].SetActive(true);
        descriptions[index].SetActive(true);
        button.color = buttonColors[index];

    }

    public void OnPromoClicked()
    {
    }
}
