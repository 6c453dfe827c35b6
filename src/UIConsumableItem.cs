/*
 * A consumable row; Init writes the count as "x" plus the number, e.g. "x3".
 */
using UnityEngine;
using UnityEngine.UI;

public class UIConsumableItem : MonoBehaviour
{
    public Consumables type;
    public Text itemCount;
    public Image icon;

    public void Init(int count)
    {
        itemCount.text = "x" + count.ToString();
    }
}
