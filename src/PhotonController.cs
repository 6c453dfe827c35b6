/*
 * Wraps Photon matchmaking in a scene component. Connect records whether a named invite room is
 * pending, and OnConnectedToMaster then joins that room or a random two-player room; if the random
 * join fails, a new room is created. On joining, InitPlayerProps publishes the local player's
 * custom properties, which ScenecePrepared and PhotonPrepared later update and resend.
 * IsOtherPlayerPrepared reads the first remote player's flag. When a player drops or the
 * connection closes, a visible lobby screen is sent back to player select unless the game is
 * simulated.
 */
using UnityEngine;
using System.Collections;

public class PhotonController : Photon.PunBehaviour 
{
    /// <summary>
    /// Each Awake overwrites this reference, so Instance returns whichever controller woke last.
    /// </summary>
    private static PhotonController _instance;

    public static PhotonController Instance
    {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// Properties of each player in the room
    /// </summary>
    public ExitGames.Client.Photon.Hashtable playerProps;

    /// <summary>
    /// Empty means random matchmaking; any other value is the room that OnConnectedToMaster joins
    /// or creates.
    /// </summary>
    public string roomNameWaiting = string.Empty;

	public bool IsInviteGame { get; private set; }

    private void Awake()
    {
        _instance = this;

        Configure();
    }

    private void Configure()
    {
        // Both the general send rate and the serialization rate are set to 30 updates per second.
        PhotonNetwork.sendRate = 30;
        PhotonNetwork.sendRateOnSerialize = 30;
    }
        
    public void Connect(string roomName = null)
    {
        Debug.Log("Connecting to photon");

        if (roomName == null) {
            roomNameWaiting = string.Empty;
			IsInviteGame = false;
        } else {
            roomNameWaiting = roomName;
			IsInviteGame = true;
        }

        // The string "20" is the game version, and Photon only matches clients that connected with
        // the same version.
        PhotonNetwork.ConnectUsingSettings((20).ToString());
    }

    public void Disconnect()
    {
        Debug.Log("Disconnecting from photon");


        PhotonNetwork.Disconnect();
        // Passing null asks Photon to drop all of the local player's custom properties.
        PhotonNetwork.RemovePlayerCustomProperties(null);
    }

    public override void OnConnectedToMaster()
    {
        Debug.Log("OnconnectedToMaster");

        if (roomNameWaiting == string.Empty) {
            // No property filter is applied; only rooms expecting 2 players are considered.
            PhotonNetwork.JoinRandomRoom(null, 2);
        } else {
            // JoinOrCreateRoom lets both sides of an invite make the same call: the first to
            // arrive creates the room, and the second joins it.
            PhotonNetwork.JoinOrCreateRoom(roomNameWaiting, null, null);
			IsInviteGame = true;
        }
    }

    // Called after joining/creating the room
    public override void OnJoinedRoom()
    {
        Debug.Log("COnJoinedRoom");

        InitPlayerProps();
    }

    /// <summary>
    /// Equips player props with current informations
    /// </summary>
    public void InitPlayerProps()
    {
        // The stored fbID is sent only when the face option is 1 and an ID exists; otherwise "0"
        // is sent.
        string facebookID = Singleton<GameSettings>.Instance.saveData.options.faceType == 1 && Singleton<GameSettings>.Instance.playerData.fbID.Length > 0 ? Singleton<GameSettings>.Instance.playerData.fbID : "0";
        UnitData unitData = Singleton<GameSettings>.Instance.GetUnitData(Singleton<GameSettings>.Instance.SelectedPKUniqueID);

        //Init custom properties
        playerProps = new ExitGames.Client.Photon.Hashtable();
        playerProps.Add("characterID", unitData.uniqueID);
        // The level is stored zero-based, so Level 5 is published as 4.
        playerProps.Add("characterLevel", Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(0).Level - 1);
        // The view ID is reserved on this client and published so remote clients can read it from
        // the properties.
        playerProps.Add("allocatedViewID", PhotonNetwork.AllocateViewID());
        playerProps.Add("skinID", unitData.skinIndex);
        playerProps.Add("comboID", unitData.SelectedCombo);
        playerProps.Add("facebookID", facebookID);
        playerProps.Add("exp", Singleton<GameSettings>.Instance.playerData.exp);
        playerProps.Add("prepared", false); // Tells whether we are prepared and the fight can start: both have to have this set to true
        playerProps.Add("PhotonPrepared", false);

        PhotonNetwork.SetPlayerCustomProperties(playerProps);
    }

    /// <summary>
    /// InitPlayerProps must have run first, because playerProps is null until then; the whole table
    /// is resent with the flag changed.
    /// </summary>
    public void ScenecePrepared()
    {
        playerProps["prepared"] = true;
        PhotonNetwork.SetPlayerCustomProperties(playerProps);
    }

    public void PhotonPrepared()
    {
        playerProps["PhotonPrepared"] = true;
        PhotonNetwork.SetPlayerCustomProperties(playerProps);
    }

    /// <summary>
    /// Returns the 'prepared' property on the photon controller - shorthand for bool photonController.playerProps["prepared"]
    /// </summary>
    public bool IsPrepared
    {
        get {
            // The cast needs InitPlayerProps to have run; otherwise playerProps is null and the
            // key is absent.
            return (bool)playerProps["prepared"];
        }
    }

    /// <summary>
    /// Returns other enemies prepared state.
    /// If he's not prepared yet or doesn't exist, returns false.
    /// </summary>
    public bool IsOtherPlayerPrepared
    {
        get {
            // Only the first remote player is checked, which suits rooms capped at two players. A
            // missing key or an empty room yields false.
            if (PhotonNetwork.otherPlayers != null && PhotonNetwork.otherPlayers.Length > 0 && PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("prepared"))
            return (bool)PhotonNetwork.otherPlayers[0].CustomProperties["prepared"];

            return false;
        }
    }

    /// <summary>
    /// No match found - create new room
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        Debug.Log("OnPhotonRandomJoinFailed");
    
        RoomOptions roomOpts = new RoomOptions();
        roomOpts.MaxPlayers = 2;

		// A TTL of 0 closes the room as soon as its last player leaves.
		roomOpts.EmptyRoomTtl = 0;
        
        // A null name lets the server generate a room name.
        PhotonNetwork.CreateRoom(null, roomOpts, null);
    }
    
    public override void OnConnectionFail(DisconnectCause cause)
    {
        Debug.LogFormat("OnConnectionFail Cause: {0}", cause.ToString());
    
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        Debug.Log("Player props changed");
    }

    /// <summary>
    /// Set the bool, that this player is loaded
    /// </summary>
    /// <param name="state">If set to <c>true</c> state.</param>
    public void SetPlayerSceneLoaded(bool state)
    {
        // This local table shadows the field and carries only sceneReady; Photon updates just the
        // keys sent and leaves the other properties intact.
        ExitGames.Client.Photon.Hashtable playerProps = new ExitGames.Client.Photon.Hashtable();
        playerProps.Add("sceneReady", state);
        PhotonNetwork.SetPlayerCustomProperties(playerProps);
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // Reacts only while still in a room, with the UI controller present, and outside simulated
        // games.
        if (PhotonNetwork.inRoom &&  Singleton<UIScreenController>.Instance != null && !Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate) {
            UILobby lobby = Singleton<UIScreenController>.Instance.currentScreen as UILobby;
            if (lobby != null) {
                lobby.OnBackSelected(UIScreenType.PKPlayerSelect);
                Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("mpOpponentDisconnected"));
            }
        }
    }

    public override void OnDisconnectedFromPhoton()
    {
        if (Singleton<UIScreenController>.Instance != null && !Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate) {
            UILobby lobby = Singleton<UIScreenController>.Instance.currentScreen as UILobby;
            if (lobby != null) {
                lobby.OnBackSelected(UIScreenType.PKPlayerSelect);
            }
        }
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (Singleton<UIScreenController>.Instance != null) {
            UILobby lobby = Singleton<UIScreenController>.Instance.currentScreen as UILobby;
            if (lobby != null) {
                // When an opponent joins while the lobby screen is showing, the currency bar's
                // back-button action is cleared.
                Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
            }
        }
    }
}
