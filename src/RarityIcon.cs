/*
 * Shows a rarity level by swapping this object's Image sprite, optionally resizing it to the
 * sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityIcon: MonoBehaviour
{
    public Sprite[] raritySprite;

    public void SetRarityIcon(int rarity, bool natvie = true)
    {
        Image image = GetComponent<Image>();
        if (image != null)
        {
            // Rarity must be a valid index into raritySprite.
            image.sprite = raritySprite[rarity];
            if (natvie)
            {
                image.SetNativeSize();
            }
        }
    }
}
