using UnityEngine;

/// <summary>
/// Explicit byte values 0, 2 and 3. Value 1 is not used.
/// </summary>
public enum LobbyType : byte
{
	/// This lobby is used unless another is defined by default.
	Default,
	/// Matchmaking is done based on SQL-like string filters. Class of type TypedLobby required.
	SqlLobby = 2,
	/// Room names can be used to question for rooms with certain names.
	AsyncRandomLobby = 3,
}
