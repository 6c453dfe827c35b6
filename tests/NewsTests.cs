/*
 * Tests of the news popup, mail rewards, the news download and the scrolling ticker. Each test
 * drives the menu through EngineLoop frames and compares the server's player record with the local
 * GameSettings copy. NewsPopup() builds a popup with only the parts that showing it touches and
 * registers it on PopupManager, so ShowNewsPopup opens that instance. Reopen closes and reshows it
 * the same way the first opening does. The first test expects one rewarded mail followed by two
 * news items.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>News and mail.</summary>
public class NewsTests : EngineTest
{
    static NewsPopup NewsPopup()
    {
        // Registering the built popup on PopupManager makes ShowNewsPopup open this instance and
        // not one from a scene.
        NewsPopup popup = LeaderboardTests.Popup<NewsPopup>();
        PopupManager.Instance.newsPopup = popup;
        popup.newsScroll.verticalScrollbar = Build<UnityEngine.UI.Scrollbar>();
        UINewsItem item = Build<UINewsItem>();
        // Both header colour arrays get two entries, and newsItemPrefab is set to the built item's
        // transform.
        item.headerColors = new Color[2];
        item.headerTextColors = new Color[2];
        popup.newsItemPrefab = item.transform;
        for (int i = 0; i < 2; i++) // the content's two fixed children, which Show keeps
            new GameObject("fixed").transform.SetParent(popup.newsContent);
        return popup;
    }

    [Fact]
    public void NewsPopupListsTheMailBeforeTheNewsAndCollectsItsReward()
    {
        LeaderboardTests.Menu();
        NewsPopup popup = NewsPopup();
        Assert.True(CurrencyBar.Instance.newsNotification.activeSelf);
        int coins = Server.Player.Coins;

        PopupManager.Instance.ShowNewsPopup();
        EngineLoop.Run(3);
        UINewsItem[] items = popup.newsContent.GetComponentsInChildren<UINewsItem>();
        // The mail is listed first with its reward background on, and the two news items follow
        // without one.
        Assert.Equal(new[] { true, false, false }, items.Select(i => i.rewardsBG.activeSelf));
        Assert.Equal(new[] { "Ranked season open", "Welcome fighter" }, items.Skip(1).Select(i => i.title.text));
        Assert.Equal("200", items[0].coins.text);
        // Showing the popup once is enough to switch off the currency bar's news notification.
        Assert.False(CurrencyBar.Instance.newsNotification.activeSelf);

        // Closed and opened again: the mail is still listed with its reward to collect.
        items = Reopen(popup);
        Assert.Equal(new[] { true, false, false }, items.Select(i => i.rewardsBG.activeSelf));
        Assert.Equal("200", items[0].coins.text);

        // PopupManager is told to skip the next ChestOpen popup before the reward is collected.
        PopupManager.Instance.DontShowNextPopup(PopupType.ChestOpen);
        items[0].CollectReward();
        EngineLoop.Run(2);
        // A successful collect removes the mail from the server's list, so the reopened popup has
        // no reward row.
        Assert.Empty(Server.Player.Mails);
        // Once collected, reopening lists the news alone.
        Assert.Equal(new[] { false, false }, Reopen(popup).Select(i => i.rewardsBG.activeSelf));
        // Coins must rise by at least the 200 shown. The following asserts check that the local
        // playerData mirrors the server's coins, gems and keys.
        Assert.True(Server.Player.Coins >= coins + 200);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        Assert.Equal(Server.Player.Gems, GameSettings.Instance.playerData.gems);
        Assert.Equal(Server.Player.Keys, GameSettings.Instance.playerData.keys);
    }

    /// <summary>
    /// Closes the popup and calls DeactivateGameObject directly, then waits three frames so the
    /// reshown popup has rebuilt its list before it is read.
    /// </summary>
    static UINewsItem[] Reopen(NewsPopup popup)
    {
        popup.ExecuteClose();
        popup.DeactivateGameObject(); // the fade-out animation's event
        PopupManager.Instance.ShowNewsPopup();
        EngineLoop.Run(3);
        return popup.newsContent.GetComponentsInChildren<UINewsItem>();
    }

    [Fact]
    public void CollectingACollectedMailFailsAndFreesTheButtonAndPopup()
    {
        LeaderboardTests.Menu();
        NewsPopup popup = NewsPopup();
        // The mail is removed on the server after the popup has listed it, so collecting it fails.
        Server.Player.Mails.Clear();
        PopupManager.Instance.ShowNewsPopup();
        EngineLoop.Run(3);
        UINewsItem mail = popup.newsContent.GetComponentsInChildren<UINewsItem>()[0];
        int coins = GameSettings.Instance.playerData.coins;

        mail.CollectReward();
        // While the request is pending, PopupManager.CanHide is false. After the failure, both the
        // collect button and hiding come back, and the coins stay unchanged.
        Assert.False(PopupManager.Instance.CanHide);
        EngineLoop.Run(2);
        Assert.True(mail.collectRewards.interactable);
        Assert.True(PopupManager.Instance.CanHide);
        Assert.Equal(coins, GameSettings.Instance.playerData.coins);
    }

    [Fact]
    public void NewsAreDownloadedAgainOnlyWhenTheirHashChanged()
    {
        LeaderboardTests.Menu();
        string path = WebSettings.instance().newsDataPath;
        string news = File.ReadAllText(path);
        // The flag starts as viewed, so only a changed download can clear it.
        GameSettings.Instance.saveData.newNewsViewed = true;

        Singleton<DatabaseHandler>.Instance.StartCoroutine(WebDataDownloader.DownloadData());
        // Waits for downloadFinished with a bound of 100.
        EngineLoop.RunUntil(() => WebDataDownloader.downloadFinished, 100);
        Assert.True(GameSettings.Instance.saveData.newNewsViewed);

        // Overwriting the local news file means the next download no longer matches it. The news
        // is then marked unseen and the file is rewritten with the downloaded text.
        File.WriteAllText(path, "{}");
        Singleton<DatabaseHandler>.Instance.StartCoroutine(WebDataDownloader.DownloadData());
        EngineLoop.RunUntil(() => WebDataDownloader.downloadFinished, 100);
        Assert.False(GameSettings.Instance.saveData.newNewsViewed);
        Assert.Equal(news, File.ReadAllText(path));
    }

    [Fact]
    public void TickerScrollsTheServersLinesOneByOne()
    {
        LeaderboardTests.Menu();
        Assets.Scripts.Menu.UIScreens.UIHorselight ticker = Build<Assets.Scripts.Menu.UIScreens.UIHorselight>();

        EngineLoop.Run(3);
        // After three frames the ticker shows its first line, the welcome text ending with the
        // player's id, and it holds two lines in strList.
        Assert.Equal("WELCOME PLAYER" + Server.Player.Pid, ticker.horseTxt.text.Trim());
        Assert.True(ticker.imgBg.activeSelf);
        Assert.Equal(2, ticker.strList.Count);
    }
}
