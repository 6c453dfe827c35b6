/*
 * Shows the PVP leaderboard by instantiating one prefab row per entry, rather than through a
 * recycling scroll, together with the player's own rank, stars, rate and badge. Show resets the
 * scroll to the top and refetches at most every three minutes. RequestData clears the rows, waits
 * for DatabaseHandler, then builds rows from GameSettings.pvpLeaderboardData and scrolls to the
 * top. afterAction is passed to the database coroutine and fills the player's own row from the
 * returned PVPLeaderboardRecord.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon;

public class PVPLeaderboardPopupNew : PopupTemplate
{
	public ScrollRect leaderboardsScroll;
	public Transform leaderboardsContent;
	public Transform loading;
	public GameObject myPostion;
	public Image myBadge;
	public Text myName;
	public Text myRank;
	public Text myStarts;
	public Text myRate;
	public Text noPosition;
	public Sprite[] badges;
	private DateTime lastRequestStamp;

	public Transform leaderboardItemPrefab;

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

		// Stops any leftover inertia, then sets 0.999, which is close to the top since a vertical
		// normalized position of 1 is the top edge.
		leaderboardsScroll.StopMovement(); 
		leaderboardsScroll.verticalNormalizedPosition = 0.999f;
		leaderboardsScroll.verticalScrollbar.value = 0.999f;

		// Three-minute throttle; lastRequestStamp starts at DateTime.MinValue, so the first Show
		// always requests.
		if (lastRequestStamp + TimeSpan.FromMinutes (3) < DateTime.Now) {
            StartCoroutine(RequestData(afterAction));
		}
	}

    void afterAction(PVPLeaderboardRecord lr)
    {
        if (Singleton<GameSettings>.Instance.pvpLeaderboardData.Count > 0)
        {
            Canvas.ForceUpdateCanvases();
        }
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
            string[] badgeArr = lr.badge.Split(new char[] { '-' });
            int badgeId = int.Parse(badgeArr[0]);
            // Badge id 1 maps to sprite 0; the result is clamped to the array bounds, and
            // int.Parse throws on a non-numeric first segment.
            badgeId = Mathf.Clamp(badgeId - 1, 0, badges.Length - 1);
            myBadge.sprite = badges[badgeId];
        }
    }


    IEnumerator RequestData(Action<PVPLeaderboardRecord> action)
	{
		// Destroys the previous rows so a refresh doesn't append duplicates.
		Functions.RemoveAllChildren(leaderboardsContent);

		loading.gameObject.SetActive (true);
		yield return StartCoroutine (Singleton<DatabaseHandler>.Instance.IE_RequestPVPLeaderboard(action));
		lastRequestStamp = DateTime.Now;
		loading.gameObject.SetActive (false);

        for (int i = 0; i < Singleton<GameSettings>.Instance.pvpLeaderboardData.Count; i++)
        {
            Transform leaderboardItemTrans = Instantiate(leaderboardItemPrefab);
            // SetParent keeps world transform by default, which can alter the scale under a scaled
            // canvas; the next line restores unit scale.
            leaderboardItemTrans.SetParent(leaderboardsContent);
            leaderboardItemTrans.localScale = Vector3.one;
            PVPLeaderboardItem leaderboardItem = leaderboardItemTrans.GetComponent<PVPLeaderboardItem>();
            // Passes the entry's index rather than the record, so the row reads its own data.
            leaderboardItem.Init(i);
        }
		
		// Waits one frame so the new children are in the hierarchy before the layout is rebuilt
		// and the scroll is repositioned.
		yield return null;

        // Forces layout before and after moving the scroll so the position applies to the final
        // content height.
        Canvas.ForceUpdateCanvases();
        leaderboardsScroll.verticalNormalizedPosition = 0.999f;
        leaderboardsScroll.verticalScrollbar.value = 0.999f; 
        leaderboardsScroll.vertical = true;
        Canvas.ForceUpdateCanvases();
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
