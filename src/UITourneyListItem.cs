/*
 * Fills one tournament list row: the player's character icon, the opponent's social picture or
 * character icon, the row number, an optional score, greyed defeated styling and a save icon. It
 * can also strip the row's animations so it shows at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITourneyListItem : MonoBehaviour
{
    public int charID;
    public int opponentCharID;
    public Text opponentName;
    public Text score;
    public Text number;
    public Image charImageBG;
    public Image numberImageBG;
    public Image opponentImageBG;
    public Image charImage;
    public Image opponentImage;
    public Image crossIcon;
    public GameObject saveIcon;

    private bool _isDefeated;

    //UI colors
    private Color defeatedRowBG = new Color(160 / 255f, 160 / 255f, 160 / 255f, 1);
    private Color defeatedText = new Color(23 / 255f, 55 / 255f, 65 / 255f, 1);

    #region Properties
    public bool IsDefeated
    {
        get { return _isDefeated; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// A negative character id shows the unknown icon. Otherwise the icon name comes from the
    /// second '/' segment of the unit prefab path, lowercased, so "Units/Knight" loads
    /// "icon_knight".
    /// </summary>
    public void Init(int charID, long fbID, int opponentCharID, string opponentName, int order, int exp, string score = "", bool isActive = false, bool defeated = false, bool saveIcon = false, bool dontAnimate = false)
    {
        this.charID = charID;
        this.opponentCharID = opponentCharID;

        this.opponentName.text = opponentName.ToUpper();
        number.text = order.ToString();

        if (charID < 0)
        {
            charImage.sprite = Resources.Load("Icon_Unknown", typeof(Sprite)) as Sprite;
        }
        else
        {
            charImage.sprite = Resources.Load("icon_" + GameSettings.Instance.GetUnitPrefab(charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        }

        // A positive fbID takes priority, and the opponent's character id is used only when there
        // is no social picture.
        if (fbID > 0) //has fb image -> show it || 0 or negative -> show char img
        {
            Singleton<SocialManager>.Instance.AssignPicture(opponentImage, fbID);
        }
        else if (opponentCharID < 0)
        {
            opponentImage.sprite = Resources.Load("Icon_Unknown", typeof(Sprite)) as Sprite;
        }
        else
        {
            opponentImage.sprite = Resources.Load("icon_" + GameSettings.Instance.GetUnitPrefab(opponentCharID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
        }

        // The character background is hidden for rows that are neither active nor defeated.
        // Nothing here shows it again.
        if(!isActive && !defeated)
        {
            charImageBG.gameObject.SetActive(false);
        }

        this.score.text = score;
        // A non-empty score takes the place of the character image.
        if(score.Length > 0)
        {
            this.score.enabled = true;
            charImage.enabled = false;
        }
        else
        {
            this.score.enabled = false;
        }

        _isDefeated = defeated;
        // Defeated rows hide the character, grey the row and show the cross icon. IsDefeated
        // reports this state.
        if (defeated)
        {
            charImage.enabled = false;

            charImageBG.color = defeatedRowBG;
            opponentImageBG.color = defeatedRowBG;

            this.opponentName.color = defeatedText;

            crossIcon.gameObject.SetActive(true);
            numberImageBG.color = defeatedRowBG;
            number.color = Color.white;
        }
        else
        {
            crossIcon.gameObject.SetActive(false);
        }

        SetSaveIcon(saveIcon);

        if(dontAnimate)
        {
            // GetComponentsInChildren includes this object and active children. DestroyImmediate
            // removes their AnimationSequence components at once, before any can play.
            AnimationSequence[] animSeq = transform.GetComponentsInChildren<AnimationSequence>();
            for (int i = 0; i < animSeq.Length; i++)
            {
                DestroyImmediate(animSeq[i]);
            }
        }
    }

    public void SetSaveIcon(bool state)
    {
        // Showing the icon rebuilds the name rect from its current offsets to make room for it.
        // Hiding the icon leaves the rect as it is.
        if (state)
        {
            RectTransform rt = opponentName.rectTransform;
            Functions.SetRect(opponentName.rectTransform, rt.offsetMin.x, -rt.offsetMax.y, 35, rt.offsetMin.y);
        }
        saveIcon.SetActive(state);
    }
    #endregion
}
