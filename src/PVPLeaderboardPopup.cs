/*
 * Shows the PVP leaderboard in a recycling scroll list, along with the player's own rank, stars,
 * rate and badge. Show asks DatabaseHandler for fresh data, but at most once a minute. The request
 * runs as a coroutine, and afterAction is handed to it as the callback. The list length comes from
 * the shared GameSettings.pvpLeaderboardData, and the player's row comes from the
 * PVPLeaderboardRecord passed to the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon;

public class PVPLeaderboardPopup : PopupTemplate
{
	public LoopScrollRect leaderboardsScroll;
	public Transform loading;
	public GameObject myPostion;
	public Image myBadge;
	public Text myName;
	public Text myRank;
	public Text myStarts;
	public Text myRate;
	public Text noPosition;
	/// <summary>
	/// Badge sprites indexed by badge id minus one, so id 1 maps to element 0.
	/// </summary>
	public Sprite[] badges;
	/// <summary>
	/// Starts as DateTime.MinValue, so the first Show always requests.
	/// </summary>
	private DateTime lastRequestStamp;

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
		base.Show ();

		// Skips the request if the last one finished under a minute ago; the list then keeps its
		// current cells.
		if (lastRequestStamp + TimeSpan.FromMinutes (1) < DateTime.Now) {
            StartCoroutine(RequestData(afterAction));
		}
	}

    void afterAction(PVPLeaderboardRecord lr)
    {
        if (Singleton<GameSettings>.Instance.pvpLeaderboardData.Count > 0)
        {
            leaderboardsScroll.totalCount = Singleton<GameSettings>.Instance.pvpLeaderboardData.Count;
            // Sets the count from the shared data before refilling, so the scroll builds exactly
            // one cell per stored entry.
            leaderboardsScroll.RefillCellsFromEnd();

            Canvas.ForceUpdateCanvases();
        }
        // A rank of zero or less means the player is unranked, so the "no position" label replaces
        // the player row.
        if (lr.rank > 0)
        {
            noPosition.gameObject.SetActive(false);
            myPostion.gameObject.SetActive(true);           
            myRank.text = "No." + lr.rank.ToString();
            myStarts.text = lr.stars.ToString();
            myRate.text = lr.rate;
        }
        else
        {
            noPosition.gameObject.SetActive(true);
            myPostion.gameObject.SetActive(false);        
        }
        if (!string.IsNullOrEmpty(lr.badge))
        {
            // Only the part before the first '-' is used. For "3-x", id 3 becomes index 2. For
            // "0-x", -1 is clamped to 0, and ids above the array length use the last sprite.
            // int.Parse throws if that part isn't an integer.
            string[] badgeArr = lr.badge.Split(new char[] { '-' });
            int badgeId = int.Parse(badgeArr[0]);
            badgeId = Mathf.Clamp(badgeId - 1, 0, badges.Length - 1);
            myBadge.sprite = badges[badgeId];
        }
    }


    IEnumerator RequestData(Action<PVPLeaderboardRecord> action)
	{
		// Empties the list before the request so old rows aren't shown while loading.
		leaderboardsScroll.ClearCells();

		loading.gameObject.SetActive (true);
		yield return StartCoroutine (Singleton<DatabaseHandler>.Instance.IE_RequestPVPLeaderboard(action));
		// The stamp is set only after the database coroutine has finished.
		lastRequestStamp = DateTime.Now;
		loading.gameObject.SetActive (false);
		
		yield return null;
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
