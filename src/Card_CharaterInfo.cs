/*
 * Sets up one character card in the character list. Init stores the unit, its list index and the
 * owning screen, then shows one state marker, loads the card icon from Resources and fills in the
 * name and rarity icons. OnClick uses the index and screen that Init stored, so Init must run
 * first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Card_CharaterInfo : MonoBehaviour
{
    public Image imgCard;
    public RarityIcon rarityIcon;
    public RarityIcon rarityIcon2;
    public Text nameText;
    /// <summary>
    /// Init reads index 0 for the currently selected unit, 1 for an owned unit and 2 for a locked
    /// one, so at least three entries are needed.
    /// </summary>
    public GameObject[] state;
    public GameObject objSelect;

    private UnitData unitData;
    public UnitData UnitData { get { return unitData; } }
    private int cardIndex;
    private CharactersScreen parentScreen;

    public void SetSelectState(bool val)
    {
        objSelect.SetActive(val);
    }

    public void OnClick()
    {
        SetSelectState(true);
        // The card shows its own highlight and then passes its stored index to the screen.
        parentScreen.SelectedCharacterChange(cardIndex, false);
    }

    public void Init(UnitData data, int index, CharactersScreen screen)
    {
        parentScreen = screen;
        unitData = data;
        cardIndex = index;

        // All markers are cleared first so a reused card never shows two states at once.
        objSelect.SetActive(false);

        for (int i = 0; i < state.Length; i++)
        {
            state[i].SetActive(false);
        }

        if (Singleton<GameSettings>.Instance.GetUnitData(Singleton<GameSettings>.Instance.SelectedPKUniqueID).uniqueID == unitData.uniqueID)
        {
            state[0].SetActive(true);
        }
        else
        {
            // State
            UnitData[] dataList = Singleton<GameSettings>.Instance.unitsData;
            SL_Unit[] saveData = Singleton<GameSettings>.Instance.saveData.units;
            // The position i found in unitsData is also used to read saveData.units, so the two
            // arrays are read as parallel. If no entry matches, no state marker is shown.
            for (int i = 0; i < dataList.Length; i++)
            {
                if (dataList[i].uniqueID == unitData.uniqueID)
                {
                    // A unit with uniqueID 100, or one with no save entry at index i, is always
                    // shown as locked here.
                    if (saveData.IsIndexValid(i) && dataList[i].uniqueID != 100)			
                    {
                        // A unit counts as owned if its save entry is unlocked, it has any cards,
                        // or its level is above 1.
                        if (saveData[i].unlocked || dataList[i].cards > 0 || dataList[i].Level > 1)
                        {
                            state[1].SetActive(true);
                        }
                        else
                        {
                            state[2].SetActive(true);
                        }
                    }
                    else
                    {
                        state[2].SetActive(true);
                    }
                    break;
                }
            }
        }

        // The icon name comes from the second segment of the prefab path, for example
        // "Medium/Jordan" becomes "icon_jordan". A path with no '/' throws here.
        Sprite cardSprite = Resources.Load("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab(unitData.uniqueID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        imgCard.sprite = cardSprite;

        switch (unitData.unitRarity)
        {
            case Rarity.Common:
                nameText.text = unitData.unitName.ToUpper();
                rarityIcon.SetRarityIcon((int)Rarity.Common, true);
                rarityIcon2.SetRarityIcon((int)Rarity.Common, false);
                break;
            case Rarity.Rare:
                nameText.text = unitData.unitName.ToUpper();
                rarityIcon.SetRarityIcon((int)Rarity.Rare, true);
                rarityIcon2.SetRarityIcon((int)Rarity.Rare, false);
                break;
            case Rarity.Epic:
                nameText.text = unitData.unitName.ToUpper();
                // Only Epic changes the name colour; the other cases leave it as it is.
                nameText.color = Color.white;
                rarityIcon.SetRarityIcon((int)Rarity.Epic, true);
                rarityIcon2.SetRarityIcon((int)Rarity.Epic, false);
                break;
            // An unknown rarity throws after the state markers and sprite have already been set.
            default: throw new ArgumentOutOfRangeException();
        }
    }
}
