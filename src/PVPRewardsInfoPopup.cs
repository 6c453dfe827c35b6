/*
 * Shows the PVP reward tables in two tabs, season and week, each a scroll list of
 * PVPRewardInfoItem rows built from one shared prefab. Show refetches through DatabaseHandler at
 * most every ten minutes and logs a "Ranking_Page" event on every open. Once the data arrives,
 * RequestData fills both lists from GameSettings.PVPRewardInfoSeason and PVPRewardInfoWeek, then
 * selects the season tab. OnNavBarClicked switches tabs, enlarging the chosen nav item and
 * recoloring the nav images. The remaining buttons hand off to SocialManager's leaderboard and
 * achievements views.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon;

/// <summary>
/// One reward row; the constructor used decides isSeason.
/// </summary>
public class PVPRewardInfo
{
	public int chestId;
	public string level;
	public int gems;
	public int charType;
	public int charCount;
	public string charSkin;
	public bool isSeason;

	/// <summary>
	/// Chest reward: only chestId and level are set, and isSeason is false.
	/// </summary>
	public PVPRewardInfo(int chestId,string level)
	{
		this.chestId = chestId;
		this.level = level;
		isSeason = false;
	}

	/// <summary>
	/// Season reward with gems and a character grant; chestId stays 0 and isSeason is true.
	/// </summary>
	public PVPRewardInfo(string level,int gems,int charType,int charCount,string charSkin)
	{
		this.level = level;
		this.gems = gems;
		this.charType = charType;
		this.charCount = charCount;
		this.charSkin = charSkin;
		isSeason = true;
	}

}

public class PVPRewardsInfoPopup : PopupTemplate
{
	public ScrollRect seasonScroll;
	public Transform seasonContent;
	public Transform leaderboardItemPrefab;
	public ScrollRect weekScroll;
	public Transform weekContent;
	public Transform loading;

    public Image navSeason;
    public Image navWeek;

	/// <summary>
	/// Starts at DateTime.MinValue, so the first Show always requests.
	/// </summary>
	private DateTime lastRequestStamp;

	public GameObject[] NavBarItems;
	public override void Show ()
	{
		base.Show ();

		seasonScroll.StopMovement();
		seasonScroll.verticalNormalizedPosition = 0.999f;
		seasonScroll.verticalScrollbar.value = 0.999f;


		// Ten-minute throttle; when it skips, the lists and tab state from the previous load
		// remain.
		if (lastRequestStamp + TimeSpan.FromMinutes (10) < DateTime.Now) {
			StartCoroutine(RequestData());
		}
        IDSEventLog.OutGame("Ranking_Page");
	}


	IEnumerator RequestData()
	{
		// Locks scrolling while the content is torn down and rebuilt; showSeasonRewards turns it
		// back on.
		seasonScroll.vertical = false;
        Functions.RemoveAllChildren(seasonContent);
        Functions.RemoveAllChildren(weekContent);

		loading.gameObject.SetActive (true);
		yield return StartCoroutine (Singleton<DatabaseHandler>.Instance.IE_RequestPVPRewardInfo());
		lastRequestStamp = DateTime.Now;
		loading.gameObject.SetActive (false);

        // The season and week lists use the same prefab and differ only in their parent and source
        // list.
        for (int i = 0; i < Singleton<GameSettings>.Instance.PVPRewardInfoSeason.Count; i++)
        {
            Transform leaderboardItemTrans = Instantiate(leaderboardItemPrefab);
            leaderboardItemTrans.SetParent(seasonContent);
            leaderboardItemTrans.localScale = Vector3.one;
			PVPRewardInfoItem leaderboardItem = leaderboardItemTrans.GetComponent<PVPRewardInfoItem>();
            leaderboardItem.Init(Singleton<GameSettings>.Instance.PVPRewardInfoSeason[i]);
        }

        for (int j = 0; j < Singleton<GameSettings>.Instance.PVPRewardInfoWeek.Count; j++)
        {
            Transform leaderboardItemTrans = Instantiate(leaderboardItemPrefab);
            leaderboardItemTrans.SetParent(weekContent);
            leaderboardItemTrans.localScale = Vector3.one;
            PVPRewardInfoItem leaderboardItem = leaderboardItemTrans.GetComponent<PVPRewardInfoItem>();
            leaderboardItem.Init(Singleton<GameSettings>.Instance.PVPRewardInfoWeek[j]);
        }
		
		// Waits a frame so the new rows are laid out before showSeasonRewards sizes and positions
		// the scroll.
		yield return null;

        // After every reload the season tab is shown, whichever tab was open before.
        seasonScroll.gameObject.SetActive(true);
        weekScroll.gameObject.SetActive(false);
        showSeasonRewards();
    }

    void showSeasonRewards()
    {
        // The selected tab's image is white and the other gets its own accent color; both tab
        // methods follow this pattern.
        navSeason.color = new Color(1, 1, 1);
        navWeek.color = new Color(0 / 255f, 93 / 255f, 65 / 255f);
        Canvas.ForceUpdateCanvases();
        seasonScroll.verticalNormalizedPosition = 0.999f;
        seasonScroll.verticalScrollbar.value = 0.999f;
        seasonScroll.vertical = true;
        Canvas.ForceUpdateCanvases();
    }

    void showWeekRewards()
    {
        navSeason.color = new Color(143 / 255f, 71 / 255f, 0 / 255f);
        navWeek.color = new Color(1, 1, 1);
        Canvas.ForceUpdateCanvases();
        weekScroll.verticalNormalizedPosition = 0.999f;
        weekScroll.verticalScrollbar.value = 0.999f;
        weekScroll.vertical = true;
        Canvas.ForceUpdateCanvases();
    }

    public void OnNavBarClicked(int index)
    {
        Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.buttonTap);

		// Resets every nav item to normal scale so only the clicked one stays enlarged at 1.13.
		for(int i=0;i<NavBarItems.Length;i++)
		{
			NavBarItems[i].transform.localScale = new Vector3(1f,1f,1f);
		}

		// An index outside NavBarItems throws here; an in-range index other than 0 or 1 only
		// rescales and leaves the lists unchanged.
		NavBarItems[index].transform.localScale = new Vector3(1.13f,1.13f,1f);

		if(index==0)
		{
			seasonScroll.gameObject.SetActive(true);
            weekScroll.gameObject.SetActive(false);

            showSeasonRewards();
		}
        else if(index==1)
        {
            seasonScroll.gameObject.SetActive(false);
            weekScroll.gameObject.SetActive(true);

            showWeekRewards();
        }
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }

	public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
    }
    public void ExecuteShowOnlineLeaderboard() {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<SocialManager>.Instance.ShowLeaderboard();
    }
    public void ExecuteShowOnlineAchievements() {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

        Singleton<SocialManager>.Instance.ShowAchievements();
    }
}
