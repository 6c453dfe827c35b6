/*
 * Tests of ranked play: the matchmaking path from the ranked menu screen into a level, and the
 * daily-win chests. They also cover cancel and timeout, the PVP result screens after wins, losses
 * and rank-ups, the lobby, and the Photon connection. Menu builds the ranked screen; Game,
 * Screen<T> and Rewards build the level's result screens. FightEnds writes a fight's outcome into
 * GameSettings and sends the drop request, so it must run before a result screen reads it. Dispose
 * disconnects Photon so a room joined in one test is not still open in the next.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A ranked online fight. The menu's ranked screen asks the server stand-in for a match (it names an AI
/// opponent on the second poll) and the level loads; the result screens are shown with what a fight leaves (its
/// result, the drops and request 19). The Photon stand-in's rooms hold one player, so the lobby takes its AI path.
/// </summary>
public class RankedFightTests : EngineTest
{
    public override void Dispose()
    {
        PhotonNetwork.Disconnect();
        base.Dispose();
    }

    /// <summary>Boots a player past the tutorial (the boot keeps a PhotonController), builds the menu and shows the ranked screen.</summary>
    static UIPKPlayerSelect Menu()
    {
        // The tutorial is initialised with step "100_1_1" before the screens are built.
        Boot().AddComponent<PhotonController>();
        NewTutorialManager.Instance.Init("100_1_1");
        Build<CurrencyBar>();
        Build<AudioManager>();
        Build<TextMessage>().tweens = new Tween[0];
        UIScreenController screens = Build<UIScreenController>();
        UIScreen main = Build<UIScreen>(screens.transform);
        main.screenType = UIScreenType.Main;
        UIPKPlayerSelect pk = Build<UIPKPlayerSelect>(screens.transform);
        pk.screenType = UIScreenType.PKPlayerSelect;
        pk.UnitItemSelf = Card(pk.transform);
        pk.OpponentItem = Card(pk.transform);
        pk.SummaryCmp = Summary(pk.transform);
        // The progress bar's maximum of 15 matches the last daily chest, which DailyWins checks at
        // fifteen.
        pk.ProgressBar.maxValue = 15;
        pk.Chest1 = Chest(pk.transform);
        pk.Chest2 = Chest(pk.transform);
        pk.Chest3 = Chest(pk.transform);
        screens.defaultScreen = main;
        screens.screens = new UIScreen[] { main, pk };
        EngineLoop.Frame();
        screens.SwitchToScreen(UIScreenType.PKPlayerSelect);
        EngineLoop.Run(2);
        return pk;
    }

    /// <summary>A character card; its model (art, not shipped) is in place, so Init shows it without the unit prefab.</summary>
    internal static UnitMenuSettings Card(Transform parent)
    {
        UnitMenuSettings card = Build<UnitMenuSettings>(parent);
        Transform model = new GameObject("model").transform;
        model.SetParent(card.modelParent, false);
        model.gameObject.AddComponent<Animator>();
        model.gameObject.AddComponent<CharacterIdleManager>();
        // Set fills the card's models list with this one model.
        Set(card, "models", new List<Transform> { model });
        return card;
    }

    static UIPKPlayerSelectChestCmp Chest(Transform parent)
    {
        UIPKPlayerSelectChestCmp chest = Build<UIPKPlayerSelectChestCmp>(parent);
        // Each chest gets a SmoothShake for its shake field.
        chest.shake = chest.gameObject.AddComponent<SmoothShake>();
        return chest;
    }

    static UIPKPlayerSelectSummary Summary(Transform parent)
    {
        UIPKPlayerSelectSummary summary = Build<UIPKPlayerSelectSummary>(parent);
        // The summary gets three star images, two tier objects and empty tween arrays, so it has
        // no scale or rotation tweens to play.
        summary.duanWeiStarImages = new Image[3];
        for (int i = 0; i < 3; i++) summary.duanWeiStarImages[i] = Build<Image>(summary.transform);
        summary.duanWeiIconGOs = new[] { new GameObject("tier1"), new GameObject("tier2") };
        summary.tweensScale = summary.starTweensScale = new TweenScale[0];
        summary.tweensRotate = new TweenRotation[0];
        summary.gameObject.AddComponent<TweenScale>();
        return summary;
    }

    /// <summary>The loaded fight's GUI with its result screens to come: the level's controller is there, the fight over (its Start and Update do not run).</summary>
    internal static GameScreenController Game()
    {
        new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";
        Build<AdsController>();
        Build<AudioManager>();
        // GameController is disabled as soon as it is built.
        Build<GameController>().enabled = false;
        GameScreenController screens = Build<GameScreenController>();
        screens.defaultScreen = Build<GameScreen>(screens.transform);
        screens.screens = new List<GameScreen> { screens.defaultScreen };
        return screens;
    }

    /// <summary>A result screen: a GameScreen whose onShow calls the panel's OnShow.</summary>
    internal static T Screen<T>(GameScreenController screens, GameScreenController.ScreenType type) where T : MonoBehaviour
    {
        GameScreen screen = Build<GameScreen>(screens.transform);
        screen.screenType = type;
        // The screen starts inactive, so switching to it is what shows it.
        screen.gameObject.SetActive(false);
        T panel = screen.gameObject.AddComponent<T>();
        Wire(panel);
        screen.onShow = new UnityEvent();
        // The listener is bound by name to the panel's OnShow. Delegate.CreateDelegate throws if T
        // has no such instance method matching UnityAction.
        screen.onShow.AddListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), panel, "OnShow"));
        screens.screens.Add(screen);
        return panel;
    }

    static AfterscreenPVP Rewards(GameScreenController screens)
    {
        AfterscreenPVP after = Screen<AfterscreenPVP>(screens, GameScreenController.ScreenType.AfterscreenPVP);
        after.SummaryCmp = Summary(after.transform);
        after.OldSummaryCmp = Summary(after.transform);
        after.btnScale = after.gameObject.AddComponent<SimpleUIScale>();
        foreach (GameObject go in new[] { after.winText, after.loseText, after.king }) go.AddComponent<TweenScale>();
        foreach (GameObject go in new[] { after.addStarEffect, after.loseStarEffect, after.upgradeEffect, after.downgradeEffect }) go.AddComponent<ParticleSystem>();
        after.winText.AddComponent<Text>();
        after.loseText.AddComponent<Text>();
        // Each of the coin, gem and experience count texts is moved under its own new "row"
        // object.
        foreach (Text count in new[] { after.txtCoinCount, after.txtGemsCount, after.txtExpCount }) count.transform.SetParent(new GameObject("row").transform);
        return after;
    }

    /// <summary>What a ranked fight leaves: the result, 30 coins collected and request 19 sent.</summary>
    static void FightEnds(int myWins, int opponentWins)
    {
        // myEndWins is set equal to myWins for every result passed in.
        GameSettings.Instance.lastPKResults = new BattleResults { myWins = myWins, myEndWins = myWins, opponentWins = opponentWins };
        GameSettings.Instance.dropCollectedData.coinsCollected = 30;
        // IE_RequestAddDropData is started on DatabaseHandler and given two frames to answer.
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestAddDropData());
        EngineLoop.Run(2);
    }

    static bool MenuLoads()
    {
        // Waits with a bound of 300 for the Menu scene.
        return EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 300);
    }

    [Fact]
    public void RankedMatchMeetsTheAIOpponentLoadsALevelAndCollectsTheResult()
    {
        UIPKPlayerSelect pk = Menu();
        Assert.Equal("青铜I", pk.SummaryCmp.txtDuanWeiInfo.text);

        pk.StartGame();
        EngineLoop.Frame();
        Assert.True(pk.StartGameWaiting.activeSelf);
        // One frame after StartGame, the waiting view is shown and the server has the player
        // marked as searching.
        Assert.True(Server.Player.Ranked.Searching);
        Assert.True(EngineLoop.RunUntil(() => pk.GOMatchedInfo.activeSelf, 300));
        pk.gameObject.SendMessage("OnApplicationFocus", false); // a focus change once the opponent is named does not stop the load
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("GameGUI").isLoaded, 300));
        PVPStateinfo opponent = UIPKPlayerSelect.OtherPlayerPVPStateInfo;
        // The opponent's state is MatchAI, and its name is shown on the screen and stored as the
        // AI player name.
        Assert.Equal(PVPStateMatchState.MatchAI, opponent.Status);
        Assert.Equal(opponent.playerName, pk.txtOpponentNameMatched.text);
        Assert.Equal(opponent.playerName, GameSettings.Instance.AIPlayerName);
        Assert.True(GameSettings.Instance.isOnlineMultiplayerGameSimulate);

        // The coin snapshot is taken before FightEnds, so the win's 30 coins appear as the
        // difference.
        int coins = Server.Player.Coins;
        AfterscreenPVP after = Rewards(Game());
        FightEnds(2, 1);
        GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVP);
        EngineLoop.RunFor(3);
        Assert.Equal("恭喜获胜 胜场+1", after.winText.GetComponent<Text>().text);
        // A 2–1 win gives the first star and shows "x30" with the collect button.
        Assert.Equal(1, Server.Player.Ranked.Stars);
        Assert.Equal(coins + 30, Server.Player.Coins);
        Assert.Equal("x30", after.txtCoinCount.text);
        Assert.True(after.pvpCollectButtonGo.activeSelf);
        // OnCollect leads back to the Menu scene.
        after.OnCollect();
        Assert.True(MenuLoads());
    }

    [Fact]
    public void DailyWinsOpenTheChestsAtFiveTenAndFifteen()
    {
        UIPKPlayerSelect pk = Menu();
        // Twelve wins today, with the first chest already opened.
        Server.Player.Ranked.WinsToday = 12;
        Server.Player.Ranked.ChestOpened[0] = true;
        // ResetCache is called before switching again, so the screen reads these values.
        pk.ResetCache();
        UIScreenController.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
        EngineLoop.Run(2);

        Assert.Equal(12, pk.ProgressBar.value);
        Assert.True(pk.Chest1.GOGetted.activeSelf);
        Assert.True(pk.Chest2.GOLight.activeSelf);
        // The first chest shows as taken, the second is lit because 12 is at least 10, and the
        // third is neither.
        Assert.False(pk.Chest3.GOLight.activeSelf || pk.Chest3.GOGetted.activeSelf);
    }

    [Fact]
    public void CancelOrTimeoutEndsTheSearch()
    {
        UIPKPlayerSelect pk = Menu();
        pk.StartGame();
        EngineLoop.Frame();
        // Closing during the search stops it and returns to the main screen.
        pk.OnCloseClick();
        EngineLoop.Frame();
        Assert.False(Server.Player.Ranked.Searching);
        Assert.Equal(UIScreenType.Main, UIScreenController.Instance.currentScreen.screenType);

        UIScreenController.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
        pk.StartGame();
        EngineLoop.Frame();
        // With Polls at int.MinValue the poll count never reaches a match.
        Server.Player.Ranked.Polls = int.MinValue; // the server finds nobody, not even the AI
        // Running one second past PKTimeOutNew triggers the timeout message. The search stops, the
        // start button comes back and the Menu scene stays loaded.
        EngineLoop.RunFor(IDSSettingManager.Instance.PKTimeOutNew + 1);
        Assert.Equal("网络连接超时！", TextMessage.Instance.message.text);
        Assert.False(Server.Player.Ranked.Searching);
        Assert.True(pk.btnStartGameGO.activeSelf);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void RankUpShowsTheNewDivisionAndTheAdDoublesTheReward()
    {
        Boot();
        NewTutorialManager.Instance.Init("100_1_1");
        GameSettings.Instance.InitAI();
        // With two stars already, a 2–0 win moves the player up a division.
        Server.Player.Ranked.Stars = 2;
        AfterscreenPVP after = Rewards(Game());
        FightEnds(2, 0);
        GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVP);
        EngineLoop.RunFor(3);
        Assert.Equal("恭喜你 晋级成功！", after.winText.GetComponent<Text>().text);
        Assert.Equal("青铜II", after.SummaryCmp.txtDuanWeiInfo.text);
        Assert.True(after.SummaryCmp.gameObject.activeSelf);
        // The rank-up result also offers the video button.
        Assert.True(after.pvpVideoButtonGo.activeSelf);

        // The snapshot is taken after FightEnds has paid the 30 coins.
        int coins = Server.Player.Coins;
        after.OnCollect10Coins();
        // Collecting through the ad shows a total of "x60" while the server gains another 30.
        Assert.True(EngineLoop.RunUntil(() => after.txtCoinCount.text == "x60", 100));
        Assert.Equal(coins + 30, Server.Player.Coins);
    }

    [Fact]
    public void ResultShownBeforeTheRankInfoArrivesStillShowsTheCollectButton()
    {
        Boot();
        NewTutorialManager.Instance.Init("100_1_1");
        GameSettings.Instance.InitAI();
        AfterscreenPVP after = Rewards(Game());
        EngineLoop.Frame();
        // The player taps on before request 19 has answered: the screen has no rank to show yet.
        GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVP);
        FightEnds(2, 0);
        EngineLoop.RunFor(3);
        // The collect button and "x30" still appear once the drop request answers.
        Assert.True(after.pvpCollectButtonGo.activeSelf);
        Assert.Equal("x30", after.txtCoinCount.text);
    }

    [Fact]
    public void DuanShowMarksTheStarWonOrLostThenTheLossShowsNoReward()
    {
        Boot();
        GameSettings.Instance.InitAI();
        GameScreenController screens = Game();
        AfterScreenDuanShow duan = Screen<AfterScreenDuanShow>(screens, GameScreenController.ScreenType.AfterscreenPVPDuanShow);
        duan.SummaryCmp = Summary(duan.transform);
        foreach (GameObject go in new[] { duan.addStarEffect, duan.loseStarEffect, duan.upgradeEffect }) go.AddComponent<ParticleSystem>();
        AfterscreenPVP after = Rewards(screens);

        FightEnds(2, 0);
        // SwitchToScreen shows the duan screen at once. After a win, the add-star effect sits
        // under the first star image.
        screens.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVPDuanShow);
        Assert.True(duan.winText.activeSelf);
        Assert.Same(duan.SummaryCmp.duanWeiStarImages[0].transform, duan.addStarEffect.transform.parent);
        FightEnds(0, 2);
        // After a loss, the lose text shows and the lose-star effect moves under the first star
        // image.
        screens.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVPDuanShow);
        Assert.True(duan.loseText.activeSelf);
        Assert.Same(duan.SummaryCmp.duanWeiStarImages[0].transform, duan.loseStarEffect.transform.parent);

        // After eight seconds the duan screen has passed on to the rewards screen, which shows the
        // loss text and fail background without a collect button.
        EngineLoop.RunFor(8);
        Assert.True(after.gameObject.activeSelf);
        Assert.Equal("很遗憾，你失去了一星", after.loseText.GetComponent<Text>().text);
        Assert.True(after.pvpFailBackgroundGo.activeSelf);
        Assert.False(after.pvpCollectButtonGo.activeSelf);
    }

    [Fact]
    public void LobbyStartsTheAIOpponentWhenNobodyJoinsItsRoom()
    {
        Boot().AddComponent<PhotonController>();
        Build<CurrencyBar>();
        UILobby lobby = Build<UILobby>();
        RankBadge badge = Build<RankBadge>(lobby.transform);
        Set(badge, "ranks", new List<Rank> { Build<Rank>(badge.transform) });
        UILobby.LobbyPlayer local = new UILobby.LobbyPlayer { name = Build<Text>(lobby.transform), rank = badge, unitImage = Build<Image>(lobby.transform), canvasGroup = Build<CanvasGroup>(lobby.transform) };
        UILobby.LobbyPlayer remote = local;
        remote.name = Build<Text>(lobby.transform);
        Set(lobby, "localPlayer", local);
        Set(lobby, "remotePlayer", remote);

        lobby.Show();
        // Show joins a room within 10. The level's GUI then loads within 800 without anyone
        // joining.
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 10));
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("GameGUI").isLoaded, 800));
        // By the time the level has loaded, Photon is disconnected and the remote slot shows the
        // AI player's name.
        Assert.False(PhotonNetwork.connected);
        Assert.Equal(GameSettings.Instance.AIPlayerName, remote.name.text);
        Assert.True(GameSettings.Instance.isOnlineMultiplayerGameSimulate);
    }

    [Fact]
    public void PhotonConnectJoinsARoomAndSetsThePlayersProperties()
    {
        Boot().AddComponent<PhotonController>();
        PhotonController.Instance.Connect();
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 10));
        Hashtable props = PhotonNetwork.player.CustomProperties;
        // Connecting sets characterID to the selected PK unit's id and PhotonPrepared to false.
        Assert.Equal(GameSettings.Instance.SelectedPKUniqueID, props["characterID"]);
        Assert.Equal(false, props["PhotonPrepared"]);
        Assert.False(PhotonController.Instance.IsPrepared);
        Assert.False(PhotonController.Instance.IsInviteGame);

        // Disconnect leaves the local player with no custom properties.
        PhotonController.Instance.Disconnect();
        Assert.Empty(PhotonNetwork.player.CustomProperties);
    }
}
