/*
 * Shows the player's starting rank for the new season. The level comes in through popupData.title
 * as a '-'-separated string and is turned into a PVPSummaryInfo for UIPKPlayerSelectSummary.
 * Closing clears the shared season summary so the season flow doesn't run again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Photon;

public class PVPSeasonStartPopup : PopupTemplate
{
    public UIPKPlayerSelectSummary SummaryCmp;
    private string seasonCurLevel = string.Empty;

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
        seasonCurLevel = popupData.title;
        if (!string.IsNullOrEmpty(seasonCurLevel))
        {
            PVPSummaryInfo mInfo = new PVPSummaryInfo();
            // The expected form is "id-num-stars". For "3-2-15", id is 3, num is 2 and stars is
            // 15. Fewer than three parts, or a non-numeric part, throws.
            string[] mDuanWei = seasonCurLevel.Split(new char[] { '-' });
            mInfo.DuanWeiID = int.Parse(mDuanWei[0]);
            mInfo.DuanWeiNum = int.Parse(mDuanWei[1]);
            mInfo.DuanWeiStarCount = int.Parse(mDuanWei[2]);
            SummaryCmp.Init(mInfo);
        }
    }


    public void ExecuteClose()
    {
        // Clears the summary so the season award flow begins only once.
        Singleton<GameSettings>.Instance.seasonStartPVPSummary = null;
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }

	public override void ShowAnimationComplete ()
	{
		base.ShowAnimationComplete ();
	}

}
