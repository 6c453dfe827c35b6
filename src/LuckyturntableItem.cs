/*
 * Shows one turntable prize by parsing its type name, activating only the matching content object,
 * loading an icon for cards and consumables, and placing the count label for that layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class LuckyturntableItem : MonoBehaviour {

    public GameObject[] contentObjs;
    public Image[] contentImages;
    public Text conteentCounts;

    enum ItemType
    {
        coins = 0, gems, card, consumables
    }

    public void UpdateData(string strType, int id, int count)
    {
        // Enum.Parse is case-sensitive and throws for any name other than coins, gems, card or
        // consumables. The value indexes contentObjs, so coins is 0 and consumables is 3.
        ItemType type = (ItemType)System.Enum.Parse(typeof(ItemType), strType);

        for (int i = 0; i < contentObjs.Length; i++)
            contentObjs[i].SetActive(false);

        conteentCounts.text = "X" + count.ToString();

        if (contentObjs[(int)type] != null)
        {
            contentObjs[(int)type].SetActive(true);

            if(type == ItemType.card)
            {
                // The icon name is the second segment of the unit prefab path, lowercased. For
                // example, a path Units/Archer loads icon_archer.
                Sprite cardSprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(id).Split('/')[1].ToLower() , typeof(Sprite)) as Sprite;
                contentImages[(int)type].sprite = cardSprite;

                // Card and consumable layouts put the count at (175, -16), while coins and gems
                // put it at (0, -160).
                conteentCounts.transform.localPosition = new Vector3(175f, -16, 0f);
            }

            else if(type == ItemType.consumables)
            {
                int temp = 0;

                string itemName  = "Render_" + (temp == 1 ? Consumables.Barrel.ToString() : ((Consumables)temp).ToString());
                Sprite itemSprite = Resources.Load(itemName, typeof(Sprite)) as Sprite;
                contentImages[(int)type].sprite = itemSprite;

                conteentCounts.transform.localPosition = new Vector3(175f, -16, 0f);
            }
            else
                conteentCounts.transform.localPosition = new Vector3(0f, -160, 0f);
        }
    }
}
