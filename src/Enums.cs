/*
 * Declares networking enums and constants, several backed by byte so they fit in one byte.
 * Encryption keys, matchmaking, serialization choices, ownership, logging, property scope,
 * receivers, server kinds and view synchronization are all covered. Members with explicit values
 * keep them regardless of their order.
 */
using System;
using UnityEngine;
using LitJson;

#region GETTER_SETTER_KEYS
/// <summary>
/// Byte keys 0, 1 and 2 identifying the mode and the two secret entries.
/// </summary>
public static class EncryptionDataParameters
{
    public const byte Mode = 0;
    public const byte Secret1 = 1;
    public const byte Secret2 = 2;
}

/// <summary>
/// The values 0 and 10 are set explicitly, so the members are not consecutive.
/// </summary>
public enum EncryptionMode
{
    PayloadEncryption = 0,
    DatagramEncryption = 10
}
#endregion

public enum MatchmakingMode : byte
{
    FillRoom = 0,
    SerialMatching = 1,
    RandomMatching = 2
}

public enum OnSerializeRigidBody
{
    OnlyVelocity,
    OnlyAngularVelocity,
    All
}

public enum OnSerializeTransform
{
    OnlyPosition,
    OnlyRotation,
    OnlyScale,
    PositionAndRotation,
    All
}

public enum OwnershipOption
{
    Fixed,
    Takeover,
    Request
}

public enum PhotonLogLevel
{
    ErrorsOnly,
    Informational,
    Full
}

/// <summary>
/// With Flags, Game (1) and Actor (2) combine by bitwise OR: 1 | 2 gives 3, which is GameAndActor.
/// </summary>
[Flags]
public enum PropertyTypeFlag : byte
{
    None = 0,
    Game = 1,
    Actor = 2,
    GameAndActor = 3
}

public enum ReceiverGroup : byte
{
    Others = 0,
    All = 1,
    MasterClient = 2
}

public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}

public enum ViewSynchronization
{
    Off,
    ReliableDeltaCompressed,
    Unreliable,
    UnreliableOnChange
}
