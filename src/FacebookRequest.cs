/*
 * Describes an incoming request: lobby id, a long timestamp, a request id string, the sender
 * profile and a DateTime created value. It also records whether the request is for multiplayer and
 * a room name. A default value has a null requestID and roomName, and DateTime.MinValue for
 * created.
 */
using System;
using UnityEngine;

[Serializable]
public struct FacebookRequest
{
    public int                              lobbyID;
    public long                             timestamp;
    public string	                        requestID;
    public FacebookProfile                  sender;
    public DateTime                         created;
    public bool                             isMultiplayerRequest;
    public string                           roomName;
}
