// Stand-in for PUN classic's (Photon Unity Networking 1.x) data types: ExitGames.Client.Photon.Hashtable,
// Photon.MonoBehaviour / Photon.PunBehaviour (the callbacks the scripts override), the PunRPC attribute,
// PhotonPlayer, Room, RoomOptions, RaiseEventOptions, TypedLobby, PhotonTargets, DisconnectCause,
// PhotonMessageInfo, PhotonStream and SupportLogging. PUN's other enums are in src/ (Enums.cs,
// JoinTypes.cs, LobbyType.cs) with IPunObservable and IPunPrefabPool.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table; reading a missing key gives null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
    }

    /// <summary>PUN sends its callbacks as Unity messages; these are the ones the scripts override.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }

        public virtual void OnJoinedRoom() { }

        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }

        public virtual void OnConnectionFail(DisconnectCause cause) { }

        public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }

        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }

        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }

        public virtual void OnDisconnectedFromPhoton() { }
    }
}

/// <summary>Marks a method that PhotonView.RPC may call.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public class PhotonPlayer
{
    internal PhotonPlayer()
    {
        ID = -1;
        NickName = string.Empty;
        CustomProperties = new Hashtable();
    }

    /// <summary>The actor number in the room; -1 outside a room.</summary>
    public int ID { get; internal set; }

    public string NickName { get; set; }

    public Hashtable CustomProperties { get; internal set; }
}

/// <summary>A room of this process: the local player is its only player.</summary>
public class Room
{
    internal Room()
    {
        IsOpen = true;
    }

    public int PlayerCount { get { return 1; } }

    public bool IsOpen { get; set; }
}

public class RoomOptions
{
    public byte MaxPlayers;

    public int EmptyRoomTtl;
}

public class RaiseEventOptions
{
    public ReceiverGroup Receivers;
}

public class TypedLobby
{
}

public enum PhotonTargets
{
    All,
    Others
}

/// <summary>Connecting never fails here, so no cause is ever given; the scripts name none.</summary>
public enum DisconnectCause
{
}

public struct PhotonMessageInfo
{
}

/// <summary>The values a PhotonView's observed component writes (isWriting) or reads, in order.</summary>
public class PhotonStream
{
    private readonly bool write;
    private readonly List<object> data;
    private int readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get { return write; } }

    public void SendNext(object obj)
    {
        if (!write)
        {
            Debug.LogError("Error: you cannot write/send to this stream as you are reading from it! Check stream.isWriting.");
            return;
        }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return data[readIndex++];
    }
}

/// <summary>PUN's support logger; nothing is sent anywhere, so it has no traffic to log.</summary>
public class SupportLogging : UnityEngine.MonoBehaviour
{
    public bool LogTrafficStats;
}
