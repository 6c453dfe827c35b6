using UnityEngine;

/// Describes how to participate in a room by JoinMode flags
public enum JoinMode : byte
{
	/// Nothing Special
	Default,
	/// Create the room if it does not exist
	CreateIfNotExists,
	/// Toggled join
	JoinOrRejoin,
	/// Toggled rejoin
	RejoinOnly,
}

/// <summary>
/// Internal record of which join call was made.
/// </summary>
internal enum JoinType
{
	CreateRoom,
	JoinRoom,
	JoinRandomRoom,
	JoinOrCreateRoom,
}
