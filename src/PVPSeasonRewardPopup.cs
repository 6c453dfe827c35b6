/*
 * Shows the end-of-season or weekly award using the shared GameSettings.seasonStartPVPSummary.
 * Show fills the player summary and, for a season award, shows a unit card, an optional skin and a
 * gem count; otherwise it shows the weekly panel. onGetRewardClick either claims a chest and
 * clears the summary, or passes the new season level to the season-start popup, which clears the
 * summary when it closes. Award strings are '-'-separated pairs parsed with int.Parse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon;

/// <summary>
/// Award data read from the summary. The card fields hold "unitId-count", and AwardSkinId holds
/// "skin-unitId", as parsed in Show.
/// </summary>
public class PVPSeansonAwardInfo
{
    public bool isSeason;
    public int AwardChestID;
	public int AwardDiamondCount;
    public string season_current_level;
    public string AwardSkinId;
    public string AwardCommon;
    public string AwardRare;
    public string AwardEpic;
}

public class PVPSeasonRewardPopup : PopupTemplate
{
    public Image imgCard;
    public Image imgBg1;
    public Image imgBg2;
    public Text cardNameText;
    public Text cardNumText;
    public Image imgeSkin;
    public Text skinNameText;
	public Text skinNumText;
	public Text diamondNumText;
	public UIPKPlayerSelectSummary SummaryCmp;
    private PVPSeansonAwardInfo mAwardInfo;
    public GameObject seasonAwardGo;
    public GameObject weekAwardGo;
    public GameObject SkinGo;
    public GameObject SkinPlusGo;
    private List<Transform> models = new List<Transform>();

    public void Init()
	{
		base.Init();

		try {           
		} catch (Exception ex) {
			Debug.LogError (ex.StackTrace);
		}
	}

	public override void Show ()
    {
        base.Show();
        
        // With no pending summary, Show leaves the fields from the last display unchanged.
        if (Singleton<GameSettings>.Instance.seasonStartPVPSummary != null)
        {
            SummaryCmp.Init(Singleton<GameSettings>.Instance.seasonStartPVPSummary);
            {
                mAwardInfo = new PVPSeansonAwardInfo();
                mAwardInfo = Singleton<GameSettings>.Instance.seasonStartPVPSummary.seasonAwardInfo;
                
                if (mAwardInfo.isSeason)
                {
                    seasonAwardGo.SetActive(true);
                    weekAwardGo.SetActive(false);
                    int unitId = 100;
                    int awardCount = 0;
                    // Common, Rare and Epic are read in that order, and each non-empty one
                    // overwrites the last. Given Common "101-5" and Epic "205-1", the card shows
                    // unit 205 x1. If all three are empty, unit 100 with count 0 is shown.
                    if (!string.IsNullOrEmpty(mAwardInfo.AwardCommon))
                    {
                        var tempStr = mAwardInfo.AwardCommon.Split(new char[] { '-' });
                        unitId = int.Parse(tempStr[0]);
                        awardCount = int.Parse(tempStr[1]);    
                    }
                    if (!string.IsNullOrEmpty(mAwardInfo.AwardRare))
                    {
                        var tempStr = mAwardInfo.AwardRare.Split(new char[] { '-' });
                        unitId = int.Parse(tempStr[0]);
                        awardCount = int.Parse(tempStr[1]);       
                    }
                    if (!string.IsNullOrEmpty(mAwardInfo.AwardEpic))
                    {
                        var tempStr = mAwardInfo.AwardEpic.Split(new char[] { '-' });
                        unitId = int.Parse(tempStr[0]);
                        awardCount = int.Parse(tempStr[1]);   
                    }
                    if (!string.IsNullOrEmpty(mAwardInfo.AwardSkinId))
                    {
                        var tempStr = mAwardInfo.AwardSkinId.Split(new char[] { '-' });
                        // The order here is the reverse of the card strings: segment 0 is the skin
                        // and segment 1 is the unit id.
                        int unitId1 = 100;                     
                        unitId1 = int.Parse(tempStr[1]);
                        UnitData unitdata1 = Singleton<GameSettings>.Instance.GetUnitData(unitId1);
                        // The icon name is "icon_full_" plus the prefab path's second '/' segment,
                        // lowercased, plus "_" plus the skin. For a prefab "A/B" and skin 2, this
                        // gives icon_full_b_2. A path without '/' throws.
                        string tmpStr = "icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(unitdata1.uniqueID).Split(new char[] { '/' })[1].ToLower() + "_" + tempStr[0];
                        Debug.LogError("skin name:" + tmpStr);
                        // Resources.Load returns null if no sprite has that name, which leaves the
                        // skin image blank.
                        Sprite unitSkinBtnSprite = Resources.Load(tmpStr, typeof(Sprite)) as Sprite;
                        imgeSkin.sprite = unitSkinBtnSprite;
                        skinNameText.text = unitdata1.unitName.ToUpper();
                    }
                    else
                    {
                        // Without a skin award, both the skin block and its plus sign are hidden.
                        SkinGo.SetActive(false);
                        SkinPlusGo.SetActive(false);
                    }
                    UnitData unitdata = Singleton<GameSettings>.Instance.GetUnitData(unitId);
                    // The unit card uses the same naming as the skin icon but without the skin
                    // suffix.
                    Sprite unitBtnSprite = Resources.Load("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(unitdata.uniqueID).Split(new char[] { '/' })[1].ToLower(), typeof(Sprite)) as Sprite;
                    imgCard.sprite = unitBtnSprite;
                    cardNumText.text = "x" + awardCount;
                    // Rarity picks the two background colors; Epic also turns the name and count
                    // text white to contrast with its darker background.
                    switch(unitdata.unitRarity)
                    {
                        case Rarity.Common:
                            cardNameText.text = unitdata.unitName.ToUpper();
                            imgBg1.color = new Color(199f / 255f, 227 / 255f, 208 / 255f);
                            imgBg2.color = new Color(241f / 255f, 249 / 255f, 255 / 255f);
                            break;
                        case Rarity.Rare:
                            cardNameText.text = unitdata.unitName.ToUpper();
                            imgBg1.color = new Color(254f / 255f, 192 / 255f, 14 / 255f);
                            imgBg2.color = new Color(255f / 255f, 228 / 255f, 41 / 255f);
                            break;
                        case Rarity.Epic:
                            cardNameText.text = unitdata.unitName.ToUpper();
                            cardNameText.color = Color.white;
                            imgBg1.color = new Color(240f / 255f, 158 / 255f, 193 / 255f);
                            imgBg2.color = new Color(236 / 255f, 0f, 138 / 255f);
                            cardNumText.color = Color.white;
                            break;
                        default:
                            cardNameText.text = unitdata.unitName.ToUpper();
                            imgBg1.color = new Color(199f / 255f, 227 / 255f, 208 / 255f);
                            imgBg2.color = new Color(241f / 255f, 249 / 255f, 255 / 255f);
                            break;
                    }
                    diamondNumText.text = "x" + mAwardInfo.AwardDiamondCount;
                }
                else
                {
                    seasonAwardGo.SetActive(false);
                    weekAwardGo.SetActive(true);
                }
            }
        }
    }

    public void onGetRewardClick()
    {
        // A weekly award claims its chest and clears the summary right away. A season award opens
        // the season-start popup, whose ExecuteClose clears the summary instead. This requires
        // seasonStartPVPSummary to still be set when the button is pressed.
        if (!Singleton<GameSettings>.Instance.seasonStartPVPSummary.seasonAwardInfo.isSeason)
        {
            IDSBonusManager.Instance.RequestChestBonus(ChestType.seasonChest, mAwardInfo.AwardChestID);
            Singleton<GameSettings>.Instance.seasonStartPVPSummary = null;

        }
        else
        {
            if (!string.IsNullOrEmpty(Singleton<GameSettings>.Instance.seasonStartPVPSummary.season_current_level))
            {
                Singleton<PopupManager>.Instance.ShowPVPSeasonStartPopup(Singleton<GameSettings>.Instance.seasonStartPVPSummary.season_current_level);
            }

        }
        // Both branches close this popup, including a season award with no level string.
        ExecuteClose();
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }

	public override void ShowAnimationComplete ()
	{
		base.ShowAnimationComplete ();
	}

}
