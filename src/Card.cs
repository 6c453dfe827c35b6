/*
 * Shows one card revealed from a chest. Init reads the card's type, shows one card visual,
 * switches the matching UI groups on or off, plays a sound, and fills in the name and count text
 * and colours. For unit cards it also puts the unit's icon texture on the card mesh. Unless told
 * to skip, a unit card then starts a coroutine that shows the progress text without the new cards,
 * waits until mrScript reports that the animation has ended, and counts the text up to the unit's
 * current card total. SetFinalCount and ShowExtraText are called from outside after Init, and both
 * depend on the cd and ud values that Init stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class Card : MonoBehaviour
{
    [Header("GOs")]
    public GameObject[] cardGos;
    public GameObject sharedUI;
    public GameObject unitsUI;
    public GameObject currencyUI;
    public GameObject consumablesUI;

    [Header("Shared Refs")]
    public Text nameText;

    [Header("Units refs")]
    public Text countText;
    public Text countTextShadow;
    public Text progressBarText;
    public Transform progressBar;
    public GameObject progressBarParent;

    [Header("Currency refs")]
    public GameObject[] currencyGOs;

    [Header("Colors")]
    public ColorSettings[] unitsColors;
    public ColorSettings[] currencyColors;
    public ColorSettings[] consumableColors;

    [Header("Other")]
    public RotateScript mrScript;
    public Text extraText;
    public Text extraTextShadow;

    [Header("Summary")]
    public Transform containerTransform;
    [HideInInspector]
    public bool justUnlocked;
    [HideInInspector]
    public bool upgradeAvailable;

    [HideInInspector]
    public ChestOpenPopup.CardData cd;

    /// <summary>
    /// Looked up from cardData.unitID for every card type, currency cards included. It provides the
    /// unit name, the current card total and the next level's requirement.
    /// </summary>
    private UnitData ud;

    [Serializable]
    public struct ColorSettings
    {
        public Color nameColor;
        public Color countColor;
    }

    [HideInInspector]
    public bool AnimationEnded => mrScript.AnimationEnded;

    public void SkipAnimation()
    {
        mrScript.Skip();
    }

    /// <summary>
    /// When isSkipCountAnim is true, Init never writes progressBarText. SetFinalCount is the call
    /// that writes the final value in that case.
    /// </summary>
    public void Init(ChestOpenPopup.CardData cardData, bool isSkipCountAnim = false)
    {
        sharedUI.SetActive(true);

        cd = cardData;
        ud = GameSettings.Instance.GetUnitData(cardData.unitID);

        switch (cardData.cardType)
        {
            case CardType.Common:

                if (AudioManager.Instance != null && AudioMenu.Instance != null)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.chestCard);
                }

                ActivateCardGo(0);

                unitsUI.SetActive(true);
                currencyUI.SetActive(false);
                consumablesUI.SetActive(false);

                progressBarParent.SetActive(true);

                nameText.text = ud.unitName.ToUpper();
                // For example, a count of 5 gives "5x". The shadow text gets the same string so
                // the two stay in line.
                countText.text = countTextShadow.text = cardData.count + "x";
                nameText.color = unitsColors[0].nameColor;
                countText.color = unitsColors[0].countColor;

                // The coroutine writes the starting progress text at once, then waits for the
                // reveal animation to finish before it counts.
                if (!isSkipCountAnim)
                {
                    // add update on animation finish
                    StartCoroutine(IE_Update());
                }

                // The resource name is "icon_full_" plus the second slash-separated part of the
                // unit's prefab path, in lower case. For example, a prefab path of "Units/Knight"
                // loads "icon_full_knight". Reading .material gives this renderer its own material
                // instance, so other cards sharing the mesh are not changed.
                Sprite icon = Resources.Load("icon_full_" + GameSettings.Instance.GetUnitPrefab(cardData.unitID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
                cardGos[0].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = icon.texture;
                break;
            case CardType.Rare:

                if (AudioManager.Instance != null && AudioMenu.Instance != null)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.chestCardRare);
                }

                ActivateCardGo(1);

                unitsUI.SetActive(true);
                currencyUI.SetActive(false);
                consumablesUI.SetActive(false);

                progressBarParent.SetActive(true);

                nameText.text = ud.unitName.ToUpper();
                countText.text = countTextShadow.text = cardData.count + "x";
                nameText.color = unitsColors[1].nameColor;
                countText.color = unitsColors[1].countColor;

                if (!isSkipCountAnim)
                {
                    // add update on animation finish
                    StartCoroutine(IE_Update());
                }

                icon = Resources.Load("icon_full_" + GameSettings.Instance.GetUnitPrefab(cardData.unitID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
                cardGos[1].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = icon.texture;
                break;
            case CardType.Epic:

                if (AudioManager.Instance != null && AudioMenu.Instance != null)
                {
                    // Epic cards play the same sound as rare cards.
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.chestCardRare);
                }

                ActivateCardGo(2);

                unitsUI.SetActive(true);
                currencyUI.SetActive(false);
                consumablesUI.SetActive(false);

                progressBarParent.SetActive(true);

                nameText.text = ud.unitName.ToUpper();
                countText.text = countTextShadow.text = cardData.count + "x";
                nameText.color = unitsColors[2].nameColor;
                countText.color = unitsColors[2].countColor;

                if (!isSkipCountAnim)
                {
                    // add update on animation finish
                    StartCoroutine(IE_Update());
                }

                icon = Resources.Load("icon_full_" + GameSettings.Instance.GetUnitPrefab(cardData.unitID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
                cardGos[2].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = icon.texture;
                break;
            case CardType.Coins:

                if (AudioManager.Instance != null && AudioMenu.Instance != null)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.chestCard);
                }

                ActivateCardGo(3);

                currencyUI.SetActive(true);
                consumablesUI.SetActive(false);
                unitsUI.SetActive(false);

                nameText.enabled = false;
                countText.text = countTextShadow.text = cardData.count + "x";
                countText.color = currencyColors[0].countColor;
                currencyGOs[0].SetActive(true);
                currencyGOs[1].SetActive(false);
                break;
            case CardType.Gems:

                if (AudioManager.Instance != null && AudioMenu.Instance != null)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.chestCard);
                }

                ActivateCardGo(4);

                currencyUI.SetActive(true);
                consumablesUI.SetActive(false);
                unitsUI.SetActive(false);
                nameText.enabled = false;
                countText.text = countTextShadow.text = cardData.count + "x";
                countText.color = currencyColors[1].countColor;
                currencyGOs[0].SetActive(false);
                currencyGOs[1].SetActive(true);
                break;
            case CardType.Consumable:

                if (AudioManager.Instance != null && AudioMenu.Instance != null)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.chestCard);
                }

                ActivateCardGo(5);

                unitsUI.SetActive(true);
                currencyUI.SetActive(false);
                // Consumable cards keep unitsUI on for the count text but hide the progress bar,
                // since there is no unit level to show.
                progressBarParent.SetActive(false);

                consumablesUI.SetActive(true);

                nameText.enabled = false;
                countText.text = countTextShadow.text = cardData.count + "x";
                countText.color = consumableColors[0].countColor;

                // Random.Range with integers leaves out the upper bound, so this picks a value
                // from 0 to 7. The icon is chosen at random and does not come from cardData.
                int randomConsumable = Random.Range(0, 8);
                // When the value is 1, the Barrel name is used in its place. Any other value uses
                // its own Consumables enum name, and the sprite is loaded as "Render_" plus that
                // name.
                string prefabName = "Render_" + (randomConsumable == 1 ? Consumables.Barrel.ToString() : ((Consumables)randomConsumable).ToString());
                icon = Resources.Load(prefabName, typeof(Sprite)) as Sprite;
                cardGos[5].transform.GetChild(0).GetComponent<MeshRenderer>().material.mainTexture = icon.texture;
                break;
            // Multiplayer and Count cards change nothing beyond turning on sharedUI. Any value not
            // listed here throws.
            case CardType.Multiplayer:
                break;
            case CardType.Count:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ActivateCardGo(int index)
    {
        // Exactly one visual stays active. If index is outside the array, every visual is hidden.
        for (int p = 0; p < cardGos.Length; p++)
        {
            if (p == index)
            {
                cardGos[p].SetActive(true);
            }
            else
            {
                cardGos[p].SetActive(false);
            }
        }
    }

    private IEnumerator IE_Update()
    {
        // Subtracting the full card count first shows the total as it was before this chest was
        // opened.
        SetProgressBarText(cd.count);

        while (!AnimationEnded)
        {
            yield return null;
        }

        StartCoroutine(IE_AnimateProgressBar());
    }

    private IEnumerator IE_AnimateProgressBar()
    {
        float duration = 1.5f;
        float t = 0f;
        float toSubstract = cd.count;

        // Each frame removes count * deltaTime / 1.5, so the count finishes in about 1.5 seconds
        // whatever the frame rate. For example, with a count of 30 at 60 fps, each frame removes
        // about 0.33, and the count reaches zero after about 90 frames. A count of 0 skips the
        // loop.
        while (toSubstract > 0f)
        {
            toSubstract -= cd.count * (Time.deltaTime / duration);
            // Clamping at zero makes the last value shown exactly ud.cards.
            toSubstract = Mathf.Max(0, toSubstract);
            SetProgressBarText(Mathf.RoundToInt(toSubstract));

            t += Time.deltaTime;

            yield return null;
        }
    }



    private void SetProgressBarPercentage(float zeroToOnePercent)
    {
        // Only the X scale changes, so 0 gives an empty bar and 1 gives a full one.
        progressBar.localScale = new Vector3(zeroToOnePercent, 1, 1);
    }

    private float CalculateProgressBarPercentage(int countToSubstract)
    {
        var nextLevelData = ud.GetNextLevelData();
        // The capped value stops the bar going past full. For example, with 12 cards, 4 subtracted
        // and 10 required, min(8, 10) = 8, which gives 0.8.
        var count = Mathf.Min(ud.cards - countToSubstract, nextLevelData.requiredCards);
        return (float) count / nextLevelData.requiredCards;
    }

    private void SetProgressBarText(int countToSubstract)
    {
        var nextLevelData = ud.GetNextLevelData();
        // For example, with 12 cards, 4 subtracted and 20 required, this shows "8/20".
        progressBarText.text = (ud.cards-countToSubstract) + "/" + nextLevelData.requiredCards;
    }

    public void SetFinalCount()
    {
        // Subtracting nothing shows the full current total against the next level's requirement.
        SetProgressBarText(Mathf.RoundToInt(0f));
    }

    public void ShowExtraText()
    {
        // upgradeAvailable is checked first, so it takes priority over justUnlocked. If neither
        // flag is set, the extra text objects are left as they were.
        if (upgradeAvailable)
        {
            string toLocalize = I2.Loc.ScriptLocalization.Get("upgradeAvailableRowsTitle");
            extraText.text = toLocalize;

            extraTextShadow.text = toLocalize;

            extraText.gameObject.SetActive(true);
            extraTextShadow.gameObject.SetActive(true);
        }
        else if (justUnlocked)
        {
            string toLocalize = I2.Loc.ScriptLocalization.Get("unlockedTitle");
            extraText.text = toLocalize;

            extraTextShadow.text = toLocalize;

            extraText.gameObject.SetActive(true);
            extraTextShadow.gameObject.SetActive(true);
        }
    }
}
