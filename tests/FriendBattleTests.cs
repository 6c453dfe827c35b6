/*
 * Tests the friend-battle popup against the server and Photon: creating a room and having the
 * friend join it, refusing bad room numbers, and expiring an unjoined room or a friend who never
 * arrives. Open builds the boot objects and the popup, shows it, and returns it for the test to
 * drive. The test pumps EngineLoop between steps so that coroutines and polling run.
 * Server.TimeShift and the Photon connection are shared static state, so Dispose resets both
 * before the base teardown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A friend battle. The popup (kept by the boot scene with the PopupManager) creates or joins a numbered
/// room on the server stand-in and polls it. The test plays the friend: its join request and its start event in
/// the Photon room, which holds one player here.
/// </summary>
public class FriendBattleTests : EngineTest
{
    /// <summary>
    /// Disconnecting and zeroing the time shift comes before the base teardown, so the next test
    /// starts offline and on the server's unshifted clock.
    /// </summary>
    public override void Dispose()
    {
        PhotonNetwork.Disconnect();
        Server.TimeShift = 0;
        base.Dispose();
    }

    /// <summary>
    /// The popup's object stays inactive until Wire and both unit cards are set, so its start-up
    /// code sees every field already filled.
    /// </summary>
    static FriendBattle Open()
    {
        GameObject boot = Boot();
        boot.AddComponent<PhotonController>();
        PopupManager.Instance.faderAlpha = Build<TweenAlpha>(boot.transform);
        PopupManager.Instance.faderState = Build<TweenState>(boot.transform);
        GameObject go = new GameObject("FriendBattle");
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>();
        go.transform.SetParent(boot.transform);
        FriendBattle popup = go.AddComponent<FriendBattle>();
        Wire(popup);
        popup.UnitItemSelf = RankedFightTests.Card(popup.transform);
        popup.UnitItemOpponent = RankedFightTests.Card(popup.transform);
        go.SetActive(true);
        PopupManager.Instance.friendBattlePopup = popup;
        // One frame passes before the popup is shown, so the new components finish their first
        // frame; two more let its first request run.
        EngineLoop.Frame();
        PopupManager.Instance.ShowFriendBattlePopup();
        EngineLoop.Run(2);
        return popup;
    }

    /// <summary>
    /// The second entry of unitsData, so GameSettings must hold at least two units.
    /// </summary>
    static UnitData Friend { get { return GameSettings.Instance.unitsData[1]; } }

    /// <summary>The friend creates a room on the server and the popup joins it by its number.</summary>
    static int JoinAFriendsRoom(FriendBattle popup)
    {
        // The callback ignores its error; if it never runs, the room stays 0 and the popup is
        // asked to join room 0.
        int room = 0;
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestFriendBattlePVP(Friend, (id, error) => room = id));
        EngineLoop.Run(2);
        popup.btnJoinRoomClick();
        popup.txtRoomInput.text = room.ToString();
        popup.btnOKInJoinRoom();
        // The join counts only once Photon reports inRoom, within the 100-step bound of RunUntil.
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 100));
        return room;
    }

    [Fact]
    public void FriendJoinsTheCreatedRoomTheLevelLoadsAndPlayAgainRejoins()
    {
        FriendBattle popup = Open();
        popup.btnCreateRoomClick();
        EngineLoop.Run(2);
        // Creating a room stores its number in friendPreviousBattleRoomID, and the tip shows it
        // between > and <.
        int room = GameSettings.Instance.friendPreviousBattleRoomID;
        Assert.Contains(">" + room + "<", popup.txtCreateRoomTip.text);
        Assert.StartsWith("00:0", popup.txtDaoJiShi.text);

        // The friend joins with no callback; the popup then enters the Photon room and takes the
        // friend's charId.
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestFriendBattleJoinRoom(Friend, room, null));
        Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.inRoom, 100));
        Assert.Equal(Friend.uniqueID, UIPKPlayerSelect.OtherPlayerPVPStateInfo.charId);
        // ReceiverGroup.All delivers the event to the one player in the room, so the popup
        // receives the friend's start.
        PhotonNetwork.RaiseEvent((byte)PhotonEvent.LoadLevel, "Park", true, new RaiseEventOptions { Receivers = ReceiverGroup.All });
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName("GameGUI").isLoaded, 100));
        Assert.Equal("Park", SceneManager.GetActiveScene().name);
        popup.DeactivateGameObject(); // the end of its fade-out animation

        // A 2 to 1 score is a win, so the after screen must show GOWin and not GOFail.
        GameSettings.Instance.lastPKResults = new BattleResults { myWins = 2, opponentWins = 1 };
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestFriendBattleSendResult());
        AfterScreenFriendBattle after = RankedFightTests.Screen<AfterScreenFriendBattle>(RankedFightTests.Game(), GameScreenController.ScreenType.FriendBattle);
        GameScreenController.Instance.SwitchToScreen(GameScreenController.ScreenType.FriendBattle);
        EngineLoop.Frame();
        Assert.True(after.GOWin.activeSelf);
        Assert.False(after.GOFail.activeSelf);
        Assert.False(PhotonNetwork.connected);

        // Play again returns to the Menu scene, and the reopened popup rejoins the same room
        // number.
        after.btnPlayAgain();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 100));
        PopupManager.Instance.ShowFriendBattlePopup();
        EngineLoop.Run(3);
        Assert.StartsWith("成功进入房间", popup.txtCreateRoomTip.text);
        Assert.Contains(">" + room + "<", popup.txtCreateRoomTip.text);
    }

    [Fact]
    public void AWrongRoomNumberIsRefused()
    {
        FriendBattle popup = Open();
        popup.btnJoinRoomClick();
        // Text that is not a number is refused at once, with no frames run and no request sent.
        popup.txtRoomInput.text = "abc";
        popup.btnOKInJoinRoom();
        Assert.Equal("房间号码错误,请重新输入", popup.txtJoinRoomErrorTip.text);

        // A number that the server does not know fails there: the error shows, the join panel
        // stays open, and no room number is stored.
        popup.txtRoomInput.text = "999999";
        popup.btnOKInJoinRoom();
        EngineLoop.Run(2);
        Assert.True(popup.GOErrorInfo.activeSelf);
        Assert.Equal("room not found", popup.txtErrorInfo.text);
        Assert.True(popup.GOJoinRoomRoot.activeSelf);
        Assert.Equal(0, GameSettings.Instance.friendPreviousBattleRoomID);
    }

    [Fact]
    public void AnUnjoinedRoomExpiresAndAFriendMissingInPhotonTimesOut()
    {
        FriendBattle popup = Open();
        popup.btnCreateRoomClick();
        EngineLoop.Run(2);
        // The server clock moves 301 seconds ahead, so the next poll, within 1.1 seconds, finds
        // the room dissolved and the action buttons come back.
        Server.TimeShift = 301;
        EngineLoop.RunFor(1.1f);
        Assert.Equal("由于长时间未开启对战，房间自动解散……", popup.txtErrorInfo.text);
        Assert.True(popup.GOActionButtons.activeSelf);

        Server.TimeShift = 0;
        int room = JoinAFriendsRoom(popup);
        // The friend joined on the server but never entered Photon, so after 10.5 seconds the
        // popup times out, disconnects and leaves the room's status as Error.
        EngineLoop.RunFor(10.5f);
        Assert.Equal("等待玩家超时……", popup.txtErrorInfo.text);
        Assert.False(PhotonNetwork.connected);

        FriendBattlePVPStateinfo state = null;
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestFriendBattleStateinfo(info => state = info, room));
        EngineLoop.Run(2);
        Assert.Equal(enumFriendBattlePVPStateinfo.Error, state.Status);

        // Joining a room again subscribes the popup to the start event once: closing it leaves none.
        JoinAFriendsRoom(popup);
        popup.btnClose();
        // With no subscribers, OnEventCall is null, so an empty array stands in for the invocation
        // list.
        Assert.DoesNotContain(PhotonNetwork.OnEventCall?.GetInvocationList() ?? new System.Delegate[0], d => d.Target == popup);
    }
}
