// Stand-in for PUN classic's PhotonNetwork (Photon Unity Networking 1.x) and its hidden PhotonHandler.
// No server: one process, one player. Connecting always succeeds, a random join finds no room, a
// created or joined room holds the local player only (its master client), events raised to All or
// MasterClient come back to this client, events to Others reach nobody. Results arrive as PUN's
// callbacks, sent as Unity messages to every active MonoBehaviour from a later frame of the player loop.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    private enum State
    {
        Disconnected,
        ConnectingToMaster,
        ConnectedToMaster,
        Joining,
        Joined
    }

    private static State state = State.Disconnected;
    private static Room currentRoom;
    private static int session;
    private static int lastViewSubId;
    private static int _sendRate = 20;
    private static int _sendRateOnSerialize = 10;
    private static readonly PhotonPlayer localPlayer = new PhotonPlayer();
    private static readonly PhotonPlayer[] noPlayers = new PhotonPlayer[0];

    /// <summary>Called for each event of a room (RaiseEvent of this client sent to All or MasterClient).</summary>
    public static EventCallback OnEventCall;

    public static bool connected
    {
        get { return state == State.ConnectedToMaster || state == State.Joining || state == State.Joined; }
    }

    public static bool connectedAndReady
    {
        get { return state == State.ConnectedToMaster || state == State.Joined; }
    }

    public static bool inRoom { get { return state == State.Joined; } }

    public static Room room { get { return inRoom ? currentRoom : null; } }

    public static PhotonPlayer player { get { return localPlayer; } }

    /// <summary>Nobody else is ever in a room.</summary>
    public static PhotonPlayer[] otherPlayers { get { return noPlayers; } }

    /// <summary>The only player of a room is its master client.</summary>
    public static bool isMasterClient { get { return inRoom; } }

    public static int sendRate
    {
        get { return _sendRate; }
        set
        {
            _sendRate = value;
            if (value < _sendRateOnSerialize) _sendRateOnSerialize = value;
        }
    }

    public static int sendRateOnSerialize
    {
        get { return _sendRateOnSerialize; }
        set
        {
            if (value > _sendRate)
            {
                Debug.LogError("Error: Can not set the OnSerialize rate higher than the overall SendRate.");
                value = _sendRate;
            }
            _sendRateOnSerialize = value;
        }
    }

    /// <summary>Connects (on the next frame: OnConnectedToPhoton, then OnConnectedToMaster).</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        state = State.ConnectingToMaster;
        Later(() =>
        {
            state = State.ConnectedToMaster;
            Send("OnConnectedToPhoton", null);
            Send("OnConnectedToMaster", null);
        });
        return true;
    }

    /// <summary>Leaves room and server at once; OnDisconnectedFromPhoton follows on the next frame.
    /// Results still pending from the connection are dropped.</summary>
    public static void Disconnect()
    {
        if (state == State.Disconnected) return;
        session++;
        state = State.Disconnected;
        currentRoom = null;
        localPlayer.ID = -1;
        Later(() => Send("OnDisconnectedFromPhoton", null));
    }

    /// <summary>No room is open to join here: OnPhotonRandomJoinFailed (32760, "No match found") follows.</summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (!ReadyForMatchmaking("JoinRandomRoom")) return false;
        Later(() =>
        {
            state = State.ConnectedToMaster;
            Send("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
        });
        return true;
    }

    /// <summary>Creates the room: OnCreatedRoom and OnJoinedRoom follow.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterNewRoom("CreateRoom");
    }

    /// <summary>The room is not open anywhere else, so it is created: OnCreatedRoom and OnJoinedRoom follow.</summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return EnterNewRoom("JoinOrCreateRoom");
    }

    /// <summary>Merges the properties into the local player's (a null value removes its key); in a
    /// room OnPhotonPlayerPropertiesChanged (player, properties) follows.</summary>
    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        Hashtable changed = new Hashtable();
        if (customProperties != null)
        {
            foreach (KeyValuePair<object, object> pair in customProperties)
            {
                changed[pair.Key] = pair.Value;
                if (pair.Value == null) localPlayer.CustomProperties.Remove(pair.Key);
                else localPlayer.CustomProperties[pair.Key] = pair.Value;
            }
        }
        if (inRoom) Later(() => Send("OnPhotonPlayerPropertiesChanged", new object[] { localPlayer, changed }));
    }

    /// <summary>Removes the named properties of the local player, or all of them for null or none; local only.</summary>
    public static void RemovePlayerCustomProperties(string[] customPropertiesToDelete)
    {
        if (customPropertiesToDelete == null || customPropertiesToDelete.Length == 0)
        {
            localPlayer.CustomProperties = new Hashtable();
            return;
        }
        foreach (string key in customPropertiesToDelete) localPlayer.CustomProperties.Remove(key);
    }

    /// <summary>A view id owned by the local player: player.ID * 1000 + the next free number.</summary>
    public static int AllocateViewID()
    {
        lastViewSubId++;
        return localPlayer.ID * PhotonView.MaxViewIds + lastViewSubId;
    }

    /// <summary>Only in a room. Receivers All or MasterClient: OnEventCall on this client on the next
    /// frame; Others (the default): nobody.</summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom || eventCode >= 200)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        ReceiverGroup receivers = options == null ? ReceiverGroup.Others : options.Receivers;
        if (receivers != ReceiverGroup.Others)
        {
            int senderId = localPlayer.ID;
            Later(() =>
            {
                if (OnEventCall != null) OnEventCall(eventCode, eventContent, senderId);
            });
        }
        return true;
    }

    private static bool ReadyForMatchmaking(string operation)
    {
        if (state != State.ConnectedToMaster)
        {
            Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Current state: " + state);
            return false;
        }
        state = State.Joining;
        return true;
    }

    private static bool EnterNewRoom(string operation)
    {
        if (!ReadyForMatchmaking(operation)) return false;
        Later(() =>
        {
            localPlayer.ID = 1;
            lastViewSubId = 0;
            currentRoom = new Room();
            state = State.Joined;
            Send("OnCreatedRoom", null);
            Send("OnJoinedRoom", null);
        });
        return true;
    }

    /// <summary>Runs the step on a later frame, unless Disconnect ends the connection first.</summary>
    private static void Later(Action step)
    {
        int stepSession = session;
        PhotonHandler.Queue(() =>
        {
            if (stepSession == session) step();
        });
    }

    /// <summary>Sends a callback as PUN does: a Unity message to every active object with a MonoBehaviour.</summary>
    private static void Send(string callback, object argument)
    {
        HashSet<GameObject> objects = new HashSet<GameObject>();
        foreach (UnityEngine.MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            objects.Add(behaviour.gameObject);
        }
        foreach (GameObject go in objects)
        {
            if (go != null) go.SendMessage(callback, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}

/// <summary>The hidden object ("PhotonMono", kept through scene loads) whose Update delivers the
/// results queued on earlier frames, in order.</summary>
internal class PhotonHandler : UnityEngine.MonoBehaviour
{
    private static PhotonHandler instance;
    private static readonly Queue<KeyValuePair<int, Action>> pending = new Queue<KeyValuePair<int, Action>>();

    internal static void Queue(Action step)
    {
        if (instance == null)
        {
            // A destroyed handler (the engine loop was reset) takes its undelivered results with it.
            pending.Clear();
            GameObject go = new GameObject("PhotonMono");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<PhotonHandler>();
        }
        pending.Enqueue(new KeyValuePair<int, Action>(Time.frameCount, step));
    }

    private void Update()
    {
        while (pending.Count > 0 && pending.Peek().Key < Time.frameCount)
        {
            Action step = pending.Dequeue().Value;
            try
            {
                step();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
