/*
 * Builds the challenge popup with its five-player tab, friends tab and leaderboard tab from
 * scene-like objects, then drives it frame by frame against the shared game server. Each test
 * first calls LeaderboardTests.Menu and then builds the popup through ChallengeScene. It shows a
 * challenge with PopupManager.ShowChallengePopup, runs frames with EngineLoop, and checks the
 * challenge's state, the texts shown, and the balances held on the server and in GameSettings.
 * Challenge records are written straight into Server.Player.Challenges, so a test can start from
 * an ended or running challenge instead of playing one out.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The five-player and friends challenges.</summary>
public class ChallengeTests : EngineTest
{
    /// <summary>
    /// The panel is a child of the challenge. It is added to the list that later becomes
    /// challengeStateData, so the list follows the order of the calls.
    /// </summary>
    static T State<T>(BaseChallenge challenge, ChallengeStateEnum state, List<AbstractChallengeState> states) where T : AbstractChallengeState
    {
        T panel = Build<T>(challenge.transform);
        panel.state = state;
        states.Add(panel);
        return panel;
    }

    static ChallengeLeaderboard Board(Transform parent)
    {
        ChallengeLeaderboard board = Build<ChallengeLeaderboard>(parent);
        // Build's wiring gives the board's own engine fields an object but leaves scroll.content
        // empty, so it gets a RectTransform under the board here.
        board.scroll.content = Build<RectTransform>(board.transform);
        // The prefabs are built without a parent, so they stand apart from the board the way
        // prefab assets would.
        board.rewardEntryPrefab = Build<RewardEntry>();
        board.leaderboardEntryPrefab = Build<LeaderboardEntry>();
        return board;
    }

    /// <summary>A challenge tab's view: its island, traps, timer and state panels.</summary>
    static T Challenge<T>(ChallengePopup popup, ChallengeType type, List<BaseTab> tabs) where T : BaseChallenge
    {
        // The tab is added to the list in call order, so the tabs array ends up holding the
        // five-player tab, then the friends tab, then the leaderboard tab.
        ChallengeTab tab = Build<ChallengeTab>(popup.transform);
        T challenge = Build<T>(tab.transform);
        tab.challenge = challenge;
        tabs.Add(tab);
        challenge.popup = popup;
        challenge.predefinedType = type;
        challenge.playableCharPrefab = Build<Image>().transform;
        ChallengeIslandController islands = Build<ChallengeIslandController>(challenge.transform);
        islands.islands = Enumerable.Range(0, 5).Select(i => new GameObject("Island" + i)).ToArray();
        Timer timer = Build<Timer>(challenge.transform);
        timer.myText = Build<Text>(timer.transform);
        // islands, consumables and timerLeft are private serialized fields, so they are filled
        // through Set instead of being assigned directly.
        Set(challenge, "islands", islands);
        Set(challenge, "consumables", Build<ChallengeConsumablesController>(challenge.transform));
        Set(challenge, "timerLeft", timer);
        List<AbstractChallengeState> states = new List<AbstractChallengeState>();
        // The Main type gets Join and WaitingForStart panels, and every other type gets FBConnect
        // and FBInvite panels. Both kinds then get InProgress and Ended panels.
        if (type == ChallengeType.Main)
        {
            State<JoinChallengeState>(challenge, ChallengeStateEnum.Join, states).waitingTimer = Build<Timer>(challenge.transform);
            WaitingChallengeState waiting = State<WaitingChallengeState>(challenge, ChallengeStateEnum.WaitingForStart, states);
            Set(waiting, "playersImage", Enumerable.Range(0, 5).Select(i => Build<Image>(waiting.transform)).ToArray());
        }
        else
        {
            State<FacebookConnectState>(challenge, ChallengeStateEnum.FBConnect, states);
            State<InviteFriendsState>(challenge, ChallengeStateEnum.FBInvite, states);
        }
        InProgressChallengeState progress = State<InProgressChallengeState>(challenge, ChallengeStateEnum.InProgress, states);
        progress.leaderboard = Board(progress.transform);
        // There are three round slots. Each round button's object also gets a TweenScale, and the
        // button's texts and score image sit under it.
        progress.roundGraphics = new InProgressChallengeState.RoundGraphics[3];
        for (int i = 0; i < 3; i++)
        {
            Image round = Build<Image>(progress.transform);
            round.gameObject.AddComponent<TweenScale>();
            progress.roundGraphics[i] = new InProgressChallengeState.RoundGraphics { roundButton = round, roundButtonText = Build<Text>(round.transform), scoreBG = Build<Image>(round.transform), scoreText = Build<Text>(round.transform) };
        }
        EndedChallengeState ended = State<EndedChallengeState>(challenge, ChallengeStateEnum.Ended, states);
        ended.leaderboard = Board(ended.transform);
        ended.claim.image = Build<Image>(ended.claim.transform);
        Set(challenge, "challengeStateData", states);
        return challenge;
    }

    /// <summary>The challenge popup with its three tabs (five-player, friends, leaderboard), as the menu scene holds it.</summary>
    public static ChallengePopup ChallengeScene()
    {
        // The SocialManager exists before the popup is built.
        Build<SocialManager>();
        ChallengePopup popup = LeaderboardTests.Popup<ChallengePopup>();
        // ShowChallengePopup looks up the popup through PopupManager, so it is registered there.
        PopupManager.Instance.challengePopup = popup;
        List<BaseTab> tabs = new List<BaseTab>();
        MainChallenge main = Challenge<MainChallenge>(popup, ChallengeType.Main, tabs);
        FacebookChallenge friends = Challenge<FacebookChallenge>(popup, ChallengeType.Facebook, tabs);
        LeaderboardTab board = Build<LeaderboardTab>(popup.transform);
        board.leaderboard = LeaderboardTests.ChallengeLeaderboard(board.transform);
        tabs.Add(board);
        popup.tabs = tabs.ToArray();
        // There is one TweenScale for each of the three tabs.
        popup.tabsScale = new[] { Build<TweenScale>(popup.transform), Build<TweenScale>(popup.transform), Build<TweenScale>(popup.transform) };
        popup.tabSelectorFollow = Build<UIFollow>(popup.transform);
        popup.tabSelectorTween = Build<TweenRectT>(popup.transform);
        // Index 0 is the five-player challenge and index 1 is the friends challenge; Open and the
        // friends test read them by these indices.
        popup.challengeRefs = new List<BaseChallenge> { main, friends };
        popup.rewardEffect = LeaderboardTests.Effect();
        return popup;
    }

    /// <summary>Opens the challenge popup on the five-player challenge, as the menu's challenge button does.</summary>
    static MainChallenge Open(out ChallengePopup popup)
    {
        popup = ChallengeScene();
        PopupManager.Instance.ShowChallengePopup(ChallengeType.Main);
        // Three frames let the popup open and settle the challenge into its first state.
        EngineLoop.Run(3);
        return (MainChallenge)popup.challengeRefs[0];
    }

    /// <summary>A five-player challenge on the server that ended a minute ago: the player's three rounds and four bots of one round each.</summary>
    public static ChallengeRecord Ended(int[] mine, int bots)
    {
        // With these times the challenge was created 4000 seconds ago, started 3000 seconds ago,
        // and ended 60 seconds ago.
        int now = Server.Now, unit = Server.Data.Units[0].Id;
        ChallengeRecord ended = new ChallengeRecord { Id = 7, Area = 2, Created = now - 4000, Start = now - 3000, End = now - 60 };
        ended.Players.Add(new Challenger { Pid = Server.Player.Pid, Name = "ME", CharIDs = { unit, unit, unit }, Levels = { 1, 1, 1 }, Scores = mine.ToList() });
        // The bots have Pids -1 to -4 and one score each, all equal to bots.
        for (int i = 1; i < 5; i++) ended.Players.Add(new Challenger { Pid = -i, Name = "BOT" + i, CharIDs = { unit }, Levels = { 1 }, Scores = { bots } });
        // The record always replaces slot 0, and the assignment's value is returned so a caller
        // can still change the stored record.
        return Server.Player.Challenges[0] = ended;
    }

    [Fact]
    public void FivePlayerChallengeJoinsStartsPlaysARoundAndPaysItsReward()
    {
        LeaderboardTests.Menu();
        MainChallenge main = Open(out ChallengePopup popup);
        Assert.Equal(ChallengeStateEnum.Join, main.actualState);

        main.GetChallengeState<JoinChallengeState>(ChallengeStateEnum.Join).ButtonRequestJoin();
        EngineLoop.Run(3);
        Assert.Equal(ChallengeStateEnum.WaitingForStart, main.actualState);
        // Thirty-one seconds cover three of those ten-second polls.
        EngineLoop.RunFor(31); // the popup polls every ten seconds while the others join
        Assert.Equal(ChallengeStateEnum.InProgress, main.actualState);
        // The participant count is five: the player and the four who joined.
        Assert.Equal(5, main.data.participants);

        main.consumables.OnAddClicked();
        EngineLoop.Run(2);
        // Adding one consumable moves it from the player's stock onto their entry in the
        // challenge, as the two counts show.
        Assert.Equal(4, Server.Player.Consumables);
        Assert.Equal(1, Server.Player.Challenges[0].Players[0].Consumables);
        Assert.Equal("1", main.consumables.usedValue.text);

        InProgressChallengeState progress = main.GetChallengeState<InProgressChallengeState>(ChallengeStateEnum.InProgress);
        progress.ButtonPlay();
        popup.DeactivateGameObject(); // the fade-out animation's event
        Assert.True(GameSettings.Instance.isChallengeGame);
        ChallengeGameData round = GameSettings.Instance.challengeGameData;
        // The round holds four players, one fewer than the challenge's five participants.
        Assert.Equal(4, round.players.Count);
        // The fight's end (GameController.NextChallenger, IE_EndGame) sends the round's score; the menu shows the popup again.
        round.UpdateScore(120);
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_SendChallengeScore(Server.Data.Units[0].Id, 1, round.challengeType, round.ChallengeRoundResult));
        EngineLoop.Run(2);
        PopupManager.Instance.ShowChallengePopup(round.challengeType);
        EngineLoop.Run(4);
        // Only after the popup is shown again does round one show the 120 that was sent.
        Assert.Equal("120", progress.roundGraphics[0].scoreText.text);
        Assert.Equal(GameSettings.Instance.playerData.id, progress.leaderboard.lbEntries[0].data.playerID);

        // Moving the server clock on by 31 minutes puts the challenge past its end, so the next
        // poll reports it as Ended.
        Server.TimeShift += 31 * 60;
        popup.RequestChallengesData();
        EngineLoop.Run(2);
        Assert.Equal(ChallengeStateEnum.Ended, main.actualState);
        main.GetChallengeState<EndedChallengeState>(ChallengeStateEnum.Ended).ButtonClaim();
        EngineLoop.RunFor(2);
        // Elsewhere a free try-again keeps 500 coins and a 50-coin skip leaves 450, so the menu
        // starts at 500 and this claim adds 300.
        Assert.Equal(800, Server.Player.Coins);
        Assert.Equal(800, GameSettings.Instance.playerData.coins);
        Assert.Equal(30, GameSettings.Instance.playerData.exp);
        Assert.Equal(ChallengeStateEnum.Join, main.actualState);
    }

    [Fact]
    public void EndedChallengeOutsideTheRewardsOffersToTryAgainForNothing()
    {
        LeaderboardTests.Menu();
        // The player's total of 1 (0 + 1 + 0) is below each bot's 5, which puts them last and
        // outside the rewards.
        Ended(new[] { 0, 1, 0 }, 5);
        MainChallenge main = Open(out ChallengePopup popup);
        Assert.Equal(ChallengeStateEnum.Ended, main.actualState);
        EndedChallengeState ended = main.GetChallengeState<EndedChallengeState>(ChallengeStateEnum.Ended);
        Assert.Equal(I2.Loc.ScriptLocalization.Get("buttonTryAgain"), ended.claimText.text);

        // Claiming from last place pays nothing and brings the challenge back to Join.
        ended.ButtonClaim();
        EngineLoop.RunFor(2);
        Assert.Equal(500, Server.Player.Coins);
        Assert.Equal(500, GameSettings.Instance.playerData.coins);
        Assert.Equal(ChallengeStateEnum.Join, main.actualState);
    }

    [Fact]
    public void JoiningAgainDuringTheWaitCostsTheSkipPriceShown()
    {
        LeaderboardTests.Menu();
        ChallengeRecord last = Ended(new[] { 9, 9, 9 }, 1);
        last.End = Server.Now - 15 * 60; // half of the 30 minutes' wait is left
        // Claimed marks the reward as taken, so Join shows the waiting content instead of the
        // Ended panel.
        last.Players[0].Claimed = 1;
        MainChallenge main = Open(out ChallengePopup popup);
        JoinChallengeState join = main.GetChallengeState<JoinChallengeState>(ChallengeStateEnum.Join);
        Assert.True(join.waitingContent.activeSelf);
        Assert.Equal("50", join.waitingCost.text);

        join.ButtonSkipWaiting();
        EngineLoop.Run(2);
        // The 50 shown is charged: 500 minus 50 leaves 450.
        Assert.Equal(450, Server.Player.Coins);
        Assert.Equal(450, GameSettings.Instance.playerData.coins);
        Assert.Equal(ChallengeStateEnum.WaitingForStart, main.actualState);
    }

    [Fact]
    public void FriendsChallengeAsksToConnectFacebook()
    {
        LeaderboardTests.Menu();
        ChallengePopup popup = ChallengeScene();
        PopupManager.Instance.ShowChallengePopup(ChallengeType.Facebook);
        EngineLoop.Run(3);
        BaseChallenge friends = popup.challengeRefs[1];
        Assert.True(friends.gameObject.activeSelf);
        // Showing the friends challenge makes its view active and leaves the five-player view
        // inactive.
        Assert.False(popup.challengeRefs[0].gameObject.activeSelf);
        Assert.Equal(ChallengeStateEnum.FBConnect, friends.actualState);
        FacebookConnectState connect = friends.GetChallengeState<FacebookConnectState>(ChallengeStateEnum.FBConnect);
        Assert.True(connect.contentFirstTime.activeSelf);

        // A login that doesn't finish: the popup closes with its button and, opened again, offers the login again.
        connect.OnLoginButton();
        // The login button stays disabled while the login is pending; opening the popup again
        // enables it.
        Assert.False(connect.login.interactable);
        popup.Hide();
        popup.DeactivateGameObject(); // the fade-out animation's event
        PopupManager.Instance.ShowChallengePopup(ChallengeType.Facebook);
        EngineLoop.Run(3);
        Assert.True(popup.gameObject.activeSelf);
        Assert.True(connect.login.interactable);

        // On a first run the server lists a running friends challenge and no five-player one: the request still answers.
        Server.Player.Challenges[1] = Ended(new[] { 1 }, 1); // one round played
        // An end time 600 seconds ahead makes the record a running challenge.
        Server.Player.Challenges[1].End = Server.Now + 600;
        Server.Player.Challenges[0] = null;
        bool answered = false;
        DatabaseHandler.Instance.RequestChallengesData(() => answered = true);
        EngineLoop.Run(2);
        Assert.True(answered);
    }
}
