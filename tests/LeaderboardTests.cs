/*
 * Tests leaderboards, the rank bar, battle results, the challenge leaderboard, PVP boards and
 * season rewards, and provides the menu-scene builders these tests share. Menu boots to the menu
 * scene, then builds the managers. Popup, Effect, Row, RankBar, ChallengeLeaderboard and Summary
 * assemble components, setting fields before the objects go active or filling private fields
 * through Set. Each test changes Server.Player, runs a request or shows a popup, and pumps
 * EngineLoop. It then checks the UI texts and, where currency moves, that the server balance and
 * GameSettings.playerData agree.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Leaderboards, ranks and seasons. Holds the menu-scene builders the news and challenge tests share.</summary>
public class LeaderboardTests : EngineTest
{
    /// <summary>
    /// Boots to the menu (running loggedIn once the login is done, before the start-up requests) and
    /// builds the menu scene's managers the tests reach: the popup fader, sound, the currency bar with
    /// its fly-in effect, the screen controller with its blur and a plain screen of the given type, the
    /// menu bar, the camera.
    /// </summary>
    public static void Menu(System.Action loggedIn = null, UIScreenType screen = UIScreenType.None)
    {
        BootScene.Create();
        EngineLoop.Frame(); // AppLoader.Start clears the last boot's login flag
        // Login and the scene load each wait up to 3000 steps. loggedIn runs between them, so its
        // changes to Server.Player come before the start-up requests.
        Assert.True(EngineLoop.RunUntil(() => AppLoader.isLoginOk, 3000));
        loggedIn?.Invoke();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3000));
        // A player past the deals (the saved states); the shop tests show them.
        GameSettings.Instance.saveData.starterPackClaimed = GameSettings.Instance.saveData.oneTimeOfferClaimed = true;
        PopupManager.Instance.faderAlpha = Build<TweenAlpha>();
        PopupManager.Instance.faderState = Build<TweenState>();
        Build<AudioManager>();
        Build<AudioMenu>();
        CurrencyBar bar = Build<CurrencyBar>();
        bar.currencyEffectPrefab = Effect().transform;
        // The coin, gem and key images each get a shake and a pulse component.
        foreach (Image i in new[] { bar.coinsImage, bar.gemsImage, bar.keysImage })
        {
            i.gameObject.AddComponent<SmoothShake>();
            i.gameObject.AddComponent<ScalePulseUIObject>();
        }
        Build<BlurController>();
        UIScreenController screens = Build<UIScreenController>();
        // BlurOptimized goes on a new object that holds a Camera.
        screens.blur = new GameObject("Blur", typeof(Camera)).AddComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();
        screens.defaultScreen = Build<UIScreen>();
        screens.defaultScreen.screenType = screen;
        // The screen list holds only the default screen, typed as the caller asks.
        screens.screens = new[] { screens.defaultScreen };
        UIMenuBar menuBar = Build<UIMenuBar>();
        menuBar.barTween = Build<TweenPosition>(menuBar.transform);
        // The MainCamera tag lets Camera.main find this camera.
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
    }

    /// <summary>A scene popup: its object with a RectTransform and an Animator, its fields wired.</summary>
    public static T Popup<T>() where T : PopupTemplate
    {
        // The object starts inactive so that Wire fills the popup's fields before it is enabled.
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Animator));
        go.SetActive(false);
        T popup = go.AddComponent<T>();
        Wire(popup);
        go.SetActive(true);
        return popup;
    }

    /// <summary>The currency fly-in effect prefab (inactive: it plays when an instance is enabled).</summary>
    public static CurrencyEffect Effect()
    {
        CurrencyEffect fx = Build<CurrencyEffect>();
        fx.m_uiPS = fx.gameObject.AddComponent<UnityEngine.UI.Extensions.UIParticleSystem>();
        // The effect is left inactive so that only an enabled instance plays.
        fx.gameObject.SetActive(false);
        return fx;
    }

    static UILeaderboardScoreItem Row()
    {
        UILeaderboardScoreItem row = Build<UILeaderboardScoreItem>();
        // The row gets three cup sprites and five rank sprites, all null, sized for the indexes
        // the row reads.
        row.cups = new Sprite[3];
        row.ranks = new Sprite[5];
        return row;
    }

    /// <summary>The challenge leaderboard of the challenge popup's third tab.</summary>
    public static LeaderboardChallenge ChallengeLeaderboard(Transform parent)
    {
        LeaderboardChallenge board = Build<LeaderboardChallenge>(parent);
        board.leaderboardItemPrefab = Row().transform;
        board.leaderboardsScroll.verticalScrollbar = Build<Scrollbar>();
        board.claimButton.image = board.claimButton.gameObject.AddComponent<Image>();
        // Three name texts and three score texts; the challenge test reads index 0 for the player.
        board.playerNames = new Text[3];
        board.playerScores = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            board.playerNames[i] = Build<Text>(board.transform);
            board.playerScores[i] = Build<Text>(board.transform);
        }
        return board;
    }

    /// <summary>The currency bar's rank bar, with two badge tiers (ranks 1-9, 10-19); rankText is its exp text.</summary>
    static RankBar RankBar(out Text rankText)
    {
        // The bar is parented under the CurrencyBar instance and registered as its rankContainer,
        // so CurrencyBar.Instance must already exist, as it does after Menu.
        RankBar bar = Build<RankBar>(CurrencyBar.Instance.transform);
        bar.gameObject.AddComponent<RectTransform>();
        CurrencyBar.Instance.rankContainer = bar.gameObject;
        RankBadge badge = Build<RankBadge>(bar.transform);
        List<Rank> tiers = new List<Rank>();
        for (int i = 1; i <= 2; i++)
        {
            Rank tier = Build<Rank>(badge.transform);
            // The rankLimit is i * 10 - 1, so the two tiers end at ranks 9 and 19.
            Set(tier, "rankLimit", i * 10 - 1);
            tiers.Add(tier);
        }
        // These fields are filled through Set rather than assigned directly.
        Set(badge, "ranks", tiers);
        Set(bar, "rankBadge", badge);
        Set(bar, "moveTween", Build<TweenTransform>(bar.transform));
        Set(bar, "rewardEffect", Build<RewardEffectAfterscreen>(bar.transform));
        Set(bar, "rewardSprites", new Sprite[4]);
        Set(bar, "rankExpText", rankText = Build<Text>(bar.transform));
        bar.summaryScale = Build<TweenScale>(bar.transform);
        // Three summary reward objects: gems, keys and none.
        bar.summaryRewards = new[] { new GameObject("Gems"), new GameObject("Keys"), new GameObject("None") };
        return bar;
    }

    static UIPKPlayerSelectSummary Summary()
    {
        UIPKPlayerSelectSummary summary = Build<UIPKPlayerSelectSummary>();
        summary.duanWeiStarImages = new[] { Build<Image>(summary.transform), Build<Image>(summary.transform), Build<Image>(summary.transform) };
        // Seven tier objects, Tier0 to Tier6, for duanWeiIconGOs.
        summary.duanWeiIconGOs = Enumerable.Range(0, 7).Select(i => new GameObject("Tier" + i)).ToArray();
        return summary;
    }

    [Fact]
    public void ScoreLeaderboardListsTheBoardWithThePlayersRow()
    {
        Menu();
        LeaderboardScorePopup popup = Popup<LeaderboardScorePopup>();
        PopupManager.Instance.leaderboardScorePopup = popup;
        popup.leaderboardItemPrefab = Row().transform;
        popup.leaderboardsScroll.verticalScrollbar = Build<Scrollbar>();
        // With 100 exp the board lists seven rows, and the player's row, the one with the yellow
        // nickname, is NO.5 with score 100.
        Server.Player.Exp = 100;

        PopupManager.Instance.ShowScoreLeaderboardPopup();
        EngineLoop.Run(5);
        UILeaderboardScoreItem[] rows = popup.leaderboardsContent.GetComponentsInChildren<UILeaderboardScoreItem>();
        Assert.Equal(7, rows.Length);
        Assert.Equal("NO.1", rows[0].rank.text);
        UILeaderboardScoreItem mine = Assert.Single(rows, r => r.nickname.color == Color.yellow);
        Assert.Equal("NO.5", mine.rank.text);
        Assert.Equal("100", mine.score.text);
    }

    [Fact]
    public void RankBarCountsUpToTheNextRankAndCollectsItsGems()
    {
        Menu(null, UIScreenType.Main); // the bar counts only on the main, map and unit screens
        Server.Player.Exp = 25;
        // Exp is changed on the server, then fetched, and the rank bar is built only after that
        // fetch.
        DatabaseHandler.Instance.RequestPlayerData();
        EngineLoop.Run(2);
        RankBar bar = RankBar(out Text rankText);

        EngineLoop.RunFor(5);
        // 25 exp shows as rank 2 with 5/30 on the bar. The rank's gems reach 55 both on the server
        // and in playerData.
        Assert.Equal(25f, bar.actualExp);
        Assert.Equal(2, bar.actualRank);
        Assert.Equal("2", bar.GetRankBadge.GetLocalRank().GetComponentInChildren<Text>().text);
        Assert.Equal("5/30", rankText.text);
        Assert.Equal(55, Server.Player.Gems);
        Assert.Equal(55, GameSettings.Instance.playerData.gems);
        // Exp far past the top rank still maps to rank 10.
        Assert.Equal(10, GameSettings.Instance.GetRankDataFromExp(5000).rank); // past the top rank's exp
    }

    [Fact]
    public void RankBarJumpsPastFarRanksAndTheNextRankUpAsksOnlyForItsOwnReward()
    {
        Menu(null, UIScreenType.Main);
        Server.Player.Exp = 200; // rank 5, never shown on the bar
        DatabaseHandler.Instance.RequestPlayerData();
        EngineLoop.Run(2);
        // The bar settles straight on 200 exp, rank 5.
        RankBar bar = RankBar(out _);
        EngineLoop.RunFor(5);
        Assert.Equal(200f, bar.actualExp);

        Server.Player.Exp = 400; // rank 6
        DatabaseHandler.Instance.RequestPlayerData();
        EngineLoop.Run(2);
        bar.ExpChanged(); // as a claimed challenge's exp does (EndedChallengeState)
        EngineLoop.RunFor(5);
        // Only rank 6's reward is requested after the step from 200 to 400 exp; rank 5's is not.
        Assert.Equal(new[] { 6 }, Server.Player.RankRewards);
    }

    [Fact]
    public void BattleResultsListTheAttacksFetchedAtTheBootAndAddTheirExp()
    {
        int unit = 0;
        // The two attacks and 2 exp are set after login but before the start-up requests that
        // fetch them.
        Menu(() =>
        {
            unit = Server.Data.Units[0].Id;
            Server.Player.Attacks.Add(new AttackRecord { Area = 1, MyScore = 2, OpponentScore = 1, OpponentID = 77, CharID = unit, Name = "Raider", Consumables = 2 });
            Server.Player.Attacks.Add(new AttackRecord { Area = 1, Tournament = 1, OpponentScore = 2, OpponentID = 78, CharID = unit, Name = "Looter" });
            Server.Player.Exp = 2;
        }, UIScreenType.Main);
        DatabaseHandler.Instance.RequestPlayerData(); // the defended attack's exp
        EngineLoop.Run(2);
        RankBar bar = RankBar(out _);
        BattleResultsPopup popup = Popup<BattleResultsPopup>();
        PopupManager.Instance.battleResultsPopup = popup;
        UIBattleResultItem row = Build<UIBattleResultItem>();
        row.resultIcons = new[] { Build<Image>(row.transform), Build<Image>(row.transform) };
        row.consumablePrefab = Build<UIConsumableItem>().transform;
        popup.resultItemPrefab = row.transform;
        EngineLoop.Run(2);

        PopupManager.Instance.ShowBattleResultsPopup();
        EngineLoop.Run(2);
        UIBattleResultItem[] rows = popup.scrollViewContent.GetComponentsInChildren<UIBattleResultItem>();
        // Opponent names show in upper case, in the order the records were added; only the second
        // record shows the revenge button.
        Assert.Equal(new[] { "RAIDER", "LOOTER" }, rows.Select(r => r.opponentName.text));
        Assert.Equal(new[] { false, true }, rows.Select(r => r.AABtnRevenge.activeSelf));
        // The record with Consumables 2 produces one consumable item.
        Assert.Equal(1, rows[0].consumablesContainer.childCount);
        // Until the results are claimed, the bar is rewound by the win's exp, from 2 to 0.
        Assert.Equal(0f, bar.actualExp);

        // Closed without claiming and shown again: the bar is still rewound by the one win's exp.
        popup.ExecuteClose();
        // DeactivateGameObject stands for the popup's fade-out event, letting the popup be shown
        // again.
        popup.DeactivateGameObject();
        EngineLoop.Run(2);
        PopupManager.Instance.ShowBattleResultsPopup();
        EngineLoop.Run(2);
        Assert.Equal(0f, bar.actualExp);

        popup.ExecuteClaim();
        popup.DeactivateGameObject(); // the fade-out animation's event
        EngineLoop.RunFor(5);
        // Claiming and fading out lets the bar count up to the full 2 exp.
        Assert.Equal(2f, bar.actualExp);
    }

    [Fact]
    public void ChallengeLeaderboardShowsTheResultsAndClaimsTheirChestOnce()
    {
        Menu();
        ChallengePopup popup = ChallengeTests.ChallengeScene();
        // The ended challenge has scores 40, 30 and 20 and the value 3, and the first player's
        // Claimed is set to 1.
        ChallengeTests.Ended(new[] { 40, 30, 20 }, 3).Players[0].Claimed = 1;
        PopupManager.Instance.ShowChallengePopup(ChallengeType.Main);
        EngineLoop.Run(3);
        LeaderboardChallenge board = ((LeaderboardTab)popup.tabs[2]).leaderboard;

        popup.GoToTab(2);
        EngineLoop.Run(8);
        Assert.True(board.resultsContainer.activeSelf);
        Assert.Equal("ME", board.playerNames[0].text);
        Assert.Equal("90", board.playerScores[0].text);
        int coins = Server.Player.Coins;
        // Suppressing the chest-open popup leaves no popup showing after the claim, so CanHide
        // holds.
        PopupManager.Instance.DontShowNextPopup(PopupType.ChestOpen);
        board.OnClaimRewardClicked();
        EngineLoop.Run(3);
        Assert.True(Server.Player.Coins > coins);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        // The claim raises the server's coins, and playerData matches them.
        Assert.True(PopupManager.Instance.CanHide);

        popup.GoToTab(0);
        popup.GoToTab(2);
        EngineLoop.Run(8);
        // On reopening the tab the results are gone and the leaderboard scroll shows instead.
        Assert.False(board.resultsContainer.activeSelf);
        Assert.True(board.leaderboardsScroll.gameObject.activeSelf);
    }

    [Fact]
    public void PvpLeaderboardListsTheRankedBoardAndThePlayersPlace()
    {
        Menu();
        PVPLeaderboardPopupNew popup = Popup<PVPLeaderboardPopupNew>();
        PopupManager.Instance.pvpLeaderboardPopupNew = popup;
        popup.leaderboardsScroll.verticalScrollbar = Build<Scrollbar>();
        popup.badges = new Sprite[7];
        PVPLeaderboardItem row = Build<PVPLeaderboardItem>();
        row.badges = new Sprite[7];
        row.Nos = new Sprite[3];
        popup.leaderboardItemPrefab = row.transform;
        Server.Player.Ranked.Stars = 10;
        Server.Player.Ranked.Matches = 4;
        // With 3 wins in 4 matches the rate reads 75%, and with 10 stars the player is No.5 both
        // in the list and in the popup's own fields.
        Server.Player.Ranked.Wins = 3;

        PopupManager.Instance.ShowPVPLeaderboardPopup();
        EngineLoop.Run(5);
        PVPLeaderboardItem[] rows = popup.leaderboardsContent.GetComponentsInChildren<PVPLeaderboardItem>();
        Assert.Equal(7, rows.Length);
        // The player's row is the only one whose background is active.
        PVPLeaderboardItem mine = Assert.Single(rows, r => r.background.gameObject.activeSelf);
        Assert.Equal("No.5", mine.rank.text);
        Assert.Equal("10", mine.stars.text);
        Assert.Equal("No.5", popup.myRank.text);
        Assert.Equal("75%", popup.myRate.text);
        Assert.True(popup.myPostion.activeSelf);
    }

    [Fact]
    public void PvpRewardsInfoListsTheSeasonAndWeekTiers()
    {
        Menu();
        PVPRewardsInfoPopup popup = Popup<PVPRewardsInfoPopup>();
        PopupManager.Instance.pvpRewardsInfoPopup = popup;
        popup.seasonScroll.verticalScrollbar = Build<Scrollbar>();
        popup.weekScroll.verticalScrollbar = Build<Scrollbar>();
        PVPRewardInfoItem row = Build<PVPRewardInfoItem>();
        row.duanWeiIconGOs = new[] { new GameObject("Bronze"), new GameObject("Silver") };
        popup.leaderboardItemPrefab = row.transform;

        // Opened twice, ten minutes apart: the second opening fetches again and shows that fetch's tiers alone.
        for (int i = 0; i < 2; i++)
        {
            // Before each opening, the last request time is set 11 minutes back, so every opening
            // fetches again.
            Set(popup, "lastRequestStamp", System.DateTime.Now.AddMinutes(-11));
            PopupManager.Instance.ShowPVPRewardsInfoPopup();
            EngineLoop.Run(5);
            PVPRewardInfoItem[] season = popup.seasonContent.GetComponentsInChildren<PVPRewardInfoItem>();
            // Exactly three season tiers, x50, x100 and x150, both times.
            Assert.Equal(new[] { "x50", "x100", "x150" }, season.Select(r => r.gemText.text));
            Assert.All(season, r => Assert.True(r.seasonRewardGo.activeSelf));
            // Inactive rows are counted too, but exactly three show a week reward.
            Assert.Equal(3, popup.weekContent.GetComponentsInChildren<PVPRewardInfoItem>(true).Count(r => r.weekRewardGo.activeSelf));
            Assert.True(popup.seasonScroll.gameObject.activeSelf);
            popup.Hide();
            popup.DeactivateGameObject(); // the fade-out animation's event
            EngineLoop.Run(2);
        }
    }

    [Fact]
    public void SeasonEndShowsItsRewardThenTheNewSeason()
    {
        Menu();
        PVPSeasonRewardPopup reward = Popup<PVPSeasonRewardPopup>();
        reward.SummaryCmp = Summary();
        PVPSeasonStartPopup start = Popup<PVPSeasonStartPopup>();
        start.SummaryCmp = Summary();
        PopupManager.Instance.pvpSeasonRewardPopup = reward;
        PopupManager.Instance.pvpSeasonStartPopup = start;
        UnitData unit = GameSettings.Instance.unitsData[1];
        // Rare carries the unit's uniqueID and -3, which the reward shows as the unit's name in
        // upper case and x3; Gems 60 shows as x60 and Rank 4 as NO.4.
        Server.Player.Season = new SeasonRecord { Matches = 12, Level = "3-1-2", NewLevel = "2-3-0", Rank = 4, Gems = 60, Rare = unit.uniqueID + "-3" };

        // The starting-data request picks up the season record and leaves playerData.gems at 110.
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestStartingData());
        EngineLoop.Run(2);
        Assert.Equal(110, GameSettings.Instance.playerData.gems);
        PopupManager.Instance.ShowPVPSeasonRewardPopup();
        EngineLoop.Run(2);
        Assert.Same(reward, PopupManager.Instance.GetActualPopup);
        Assert.Equal("NO.4", reward.SummaryCmp.txtRank.text);
        Assert.Equal(unit.unitName.ToUpper(), reward.cardNameText.text);
        Assert.Equal("x3", reward.cardNumText.text);
        Assert.Equal("x60", reward.diamondNumText.text);

        reward.onGetRewardClick();
        reward.DeactivateGameObject();
        EngineLoop.Run(2);
        // Taking the reward and fading out passes the turn to the season-start popup, which shows
        // the NewLevel summary.
        Assert.Same(start, PopupManager.Instance.GetActualPopup);
        Assert.Equal("白银III", start.SummaryCmp.txtDuanWeiInfo.text);
        start.ExecuteClose();
        // Closing the start popup clears seasonStartPVPSummary.
        Assert.Null(GameSettings.Instance.seasonStartPVPSummary);
    }

    [Fact]
    public void WeekEndRewardOpensTheSeasonChest()
    {
        Menu();
        PVPSeasonRewardPopup reward = Popup<PVPSeasonRewardPopup>();
        reward.SummaryCmp = Summary();
        PopupManager.Instance.pvpSeasonRewardPopup = reward;
        // A week record with Chest 2: taking the reward opens that chest, so coins rise by at
        // least Chests[2].CoinsMin.
        Server.Player.Season = new SeasonRecord { Week = true, Matches = 5, Level = "2-2-1", Rank = 9, Chest = 2 };
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestStartingData());
        EngineLoop.Run(2);
        PopupManager.Instance.ShowPVPSeasonRewardPopup();
        EngineLoop.Run(2);
        Assert.True(reward.weekAwardGo.activeSelf);
        int coins = Server.Player.Coins;

        PopupManager.Instance.DontShowNextPopup(PopupType.ChestOpen);
        reward.onGetRewardClick();
        EngineLoop.Run(2);
        Assert.True(Server.Player.Coins >= coins + Server.Data.Chests[2].CoinsMin);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        // The week reward also leaves seasonStartPVPSummary null.
        Assert.Null(GameSettings.Instance.seasonStartPVPSummary);
    }
}
