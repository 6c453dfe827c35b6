/*
 * Score leaderboard popup that refetches scores at most once a minute and rebuilds its list in a
 * coroutine. RequestData clears the content, waits for DatabaseHandler's fetch and adds a tutorial
 * text once. It then lays out rows from GameSettings.leaderboardScoreData, with separators around
 * the first three. Two buttons open the online leaderboard and the achievements.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LeaderboardScorePopup : PopupTemplate
{

    public ScrollRect leaderboardsScroll;
    public Transform leaderboardsContent;

    public Transform leaderboardItemPrefab;
    public Transform leaderboardItemSeparator;

    public Transform loading;

    [Header("Tutorial")]
    public GameObject tutorialTextPrefab;

    /// <summary>
    /// Defaults to DateTime.MinValue, so the first Show always fetches. It is set only after a
    /// fetch finishes.
    /// </summary>
    System.DateTime lastRequestStamp;

    public override void Show()
    {
        base.Show();
        leaderboardsScroll.StopMovement();
        // 0.999 places the view just below the top edge, where 1 is the top.
        leaderboardsScroll.verticalNormalizedPosition = 0.999f;
        leaderboardsScroll.verticalScrollbar.value = 0.999f;

        if (lastRequestStamp + System.TimeSpan.FromMinutes(1) < System.DateTime.Now)
        {
            StartCoroutine(RequestData());
        }
        IDSEventLog.OutGame("Ranking_Page");
    }

    IEnumerator RequestData()
    {
        // Scrolling is off while old rows are removed and the fetch runs, and is turned back on at
        // the end.
        leaderboardsScroll.vertical = false;

        Functions.RemoveAllChildren(leaderboardsContent, 0);
        loading.gameObject.SetActive(true);

        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestScoreLeaderboard());
        lastRequestStamp = System.DateTime.Now;
        loading.gameObject.SetActive(false);

        if (!Singleton<GameSettings>.Instance.saveData.leaderboardPopupShowed)
        {
            GameObject gameObject = (GameObject)Instantiate(tutorialTextPrefab);
            gameObject.SetActive(true);
            gameObject.transform.SetParent(leaderboardsContent);
            gameObject.transform.localScale = Vector3.one;
            // The flag is saved at once, so the tutorial text appears only in the first filled
            // list.
            Singleton<GameSettings>.Instance.saveData.leaderboardPopupShowed = true;
            Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
            Singleton<GameSettings>.Instance.SaveAll();
        }

        // Layout order is a separator, rows 0 to 2, a second separator after row 2, then the
        // remaining rows. With no data, neither separator is added.
        if (Singleton<GameSettings>.Instance.leaderboardScoreData.Count > 0)
        {
            Transform trans = (Transform)Instantiate(leaderboardItemSeparator);
            trans.SetParent(leaderboardsContent);
            trans.localScale = Vector3.one;
        }

        for (int i = 0; i < Singleton<GameSettings>.Instance.leaderboardScoreData.Count; i++)
        {
            Transform trans = (Transform)Instantiate(leaderboardItemPrefab);
            trans.SetParent(leaderboardsContent);
            trans.localScale = Vector3.one;

            UILeaderboardScoreItem temp = trans.GetComponent<UILeaderboardScoreItem>();

            bool lastItem = false;

            // && binds tighter than ||, so i == 2 alone sets lastItem. Row 99 is also marked, but
            // only when the list has exactly 101 entries.
            if (i == 99 && Singleton<GameSettings>.Instance.leaderboardScoreData.Count == 101
                || i == 2)
                lastItem = true;

            temp.Init(Singleton<GameSettings>.Instance.leaderboardScoreData[i], lastItem);

            if (i == 2)
            {
                trans = (Transform)Instantiate(leaderboardItemSeparator);
                trans.SetParent(leaderboardsContent);
                trans.localScale = Vector3.one;
            }
        }

        // Waiting one frame lets the layout size the new rows before the scroll is reset to the
        // top.
        yield return null;
        Canvas.ForceUpdateCanvases();
        leaderboardsScroll.verticalNormalizedPosition = 0.999f;
        leaderboardsScroll.verticalScrollbar.value = 0.999f;
        leaderboardsScroll.vertical = true;
        Canvas.ForceUpdateCanvases();
    }

    public void ExecuteClose()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        Hide();
    }

    public override void ShowAnimationComplete()
    {
        base.ShowAnimationComplete();
    }

    public void ExecuteShowOnlineLeaderboard()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        Singleton<SocialManager>.Instance.ShowLeaderboard();
    }

    public void ExecuteShowOnlineAchievements()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
        Singleton<SocialManager>.Instance.ShowAchievements();
    }
}
