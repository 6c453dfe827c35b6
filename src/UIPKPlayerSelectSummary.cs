/*
 * Fills the opponent-selection summary panel from a PVPSummaryInfo in one Init call: star sprites,
 * the single visible rank icon, win or loss styling with tweens, and the text fields. Win or loss
 * is read from the shared GameSettings singleton rather than from info, and the player name also
 * comes from GameSettings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// 这个是选择对手的界面display

public class UIPKPlayerSelectSummary : MonoBehaviour
{
	
	[Header("所有的宝箱资源图片，等级从低到高")]
    public Sprite[] chestIcons;
	
	[Header("段位对应的图片对象，等级从低到高")]
	public GameObject[] duanWeiIconGOs;
	
	[Header("段位星星")]
	public Sprite duanWeiStarGray;
	public Sprite duanWeiStarNormal;
	public Image[] duanWeiStarImages;
	
	
	[Header("宝箱图片")]
    public Image imageChest;
	
	[Header("总局数")]
	public Text txtPVPTotalCount;
	
	[Header("胜率")]
	public Text txtPVPWinPro;

	[Header("奖励的钻数量")]
	public Text txtPVPBonusDiamond;
	
	[Header("段位信息")]
	public Text txtDuanWeiInfo;
	
	[Header("段位赛季信息")]
	public Text txtDuanWeiSaijiInfo;
	
	
	[Header("玩家信息的名字")]
	public Text txtPlayerName;
	
	[Header("排名")]
	public Text txtRank;
	
	public TweenScale[] tweensScale;
	public TweenRotation[] tweensRotate;
	public TweenScale[] starTweensScale;
	
	public GameObject leftImg;
	public GameObject rightImg;
	public GameObject leftImg1;
	public GameObject rightImg1;
	public Image middleImg;
	
	/// <summary>
	/// The star image and rank icon arrays are indexed without checks and must be assigned; each
	/// Text field is tested with Unity's object bool, so any of them may be left unassigned.
	/// </summary>
	public void Init(PVPSummaryInfo info)
	{

		// 段位，星星个数, 段位icon
		int starCount = info.DuanWeiStarCount;
		// Fills stars from the left: with starCount 2, images 0 and 1 get the normal sprite and
		// image 2 the gray one, so three star images are expected.
		for (int i = 0; i < 3; i++)
		{
			if (i < starCount) // (不大于) 满星
			{
				duanWeiStarImages[i].sprite = duanWeiStarNormal;
			}
			else
			{
				duanWeiStarImages[i].sprite = duanWeiStarGray;
			}
		}
		
		// The left/right image group is optional; when leftImg is absent, the win and loss styling
		// and all tweens are skipped.
		if (leftImg != null)
		{
			leftImg.SetActive(true);
			rightImg.SetActive(true);
			leftImg1.SetActive(false);
			rightImg1.SetActive(false);
			middleImg.color = new Color(238f / 255f, 84f / 255f, 19f / 255f);
		}
		if (Singleton<GameSettings>.Instance.lastPKResultsPlayerWin && leftImg != null)
		{
			for (int i = 0; i < tweensScale.Length; i++)
			{
				tweensScale[i].PlayForward(true);
			}
			for (int i = 0; i < tweensRotate.Length; i++)
			{
				tweensRotate[i].PlayForward(true);
			}
			// Plays only the newest star's tween, e.g. starCount 2 plays starTweensScale[1]; zero
			// stars, or more stars than tweens, play none.
			if (starCount > 0 && starCount <= starTweensScale.Length)
				starTweensScale[starCount - 1].PlayForward(true);
		}
		else if (leftImg != null)
		{
			leftImg.SetActive(false);
			rightImg.SetActive(false);
			leftImg1.SetActive(true);
			rightImg1.SetActive(true);
			middleImg.color = new Color(146f / 255f, 146f / 255f, 146f / 255f);
		}
		
		int duanweiId = info.DuanWeiID;
		
		// Converts the 1-based DuanWeiID to an icon index and clamps it, so with five icons ID 0
		// shows icon 0 and ID 9 shows icon 4, with exactly one icon active.
		int clampIndex = Mathf.Clamp(duanweiId - 1, 0, duanWeiIconGOs.Length - 1);
		for (int i = 0; i < duanWeiIconGOs.Length; i++)
		{
			if (i == clampIndex)
			{
				duanWeiIconGOs[i].SetActive(true);
			}
			else
			{
				duanWeiIconGOs[i].SetActive(false);
			}
		}
		
        
        // 段位6之后不显示星星
        if (duanweiId == 7)
        {
            duanWeiStarImages[0].gameObject.SetActive(false);
            duanWeiStarImages[1].gameObject.SetActive(false);
            duanWeiStarImages[2].gameObject.SetActive(false);
        }
		
		// 段位信息
		if (duanweiId == 7)
		{
			txtDuanWeiInfo.text = info.GetDuanWeiName() + starCount + "星";
		}
		else
		{
			txtDuanWeiInfo.text = info.GetDuanWeiName() + info.GetDuanWeiNumSymbol();
		}
		
		
		// 段位赛季结束信息
		string str = "本赛季在{0}结算段位奖励:";
		str = string.Format(str, info.EndDay);
		// The sentence is cleared when EndDay is missing, so the text never shows a half-filled
		// date.
		if (String.IsNullOrEmpty(info.EndDay))
		{
			str = string.Empty;
		}
		
		if (txtDuanWeiSaijiInfo)
			txtDuanWeiSaijiInfo.text = str;
		
		// 胜利奖励钻石数
		if (txtPVPBonusDiamond)
			txtPVPBonusDiamond.text = "x" + info.RewardDiamondCount.ToString();
		
		if (txtPlayerName)
			txtPlayerName.text = Singleton<GameSettings>.Instance.playerData.nickname;
		
		if (txtPVPWinPro)
			txtPVPWinPro.text = info.PVPWinPro;
		
		if (txtPVPTotalCount)
			txtPVPTotalCount.text = info.PVPTotalCount.ToString();
		
		if (txtRank)
			txtRank.text = "NO." + info.Rank.ToString();
	}
	
	
}
