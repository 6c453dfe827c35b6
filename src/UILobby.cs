/*
 * Runs the online matchmaking lobby through Photon. Show connects and fills in the local player's
 * panel. Update then polls the room every frame. When a second player has published characterID,
 * their panel fades in. The master client runs a 3-second countdown, closes the room and
 * broadcasts a LoadLevel event, which every client answers by loading the level it names. If no
 * one joins before AITimeOut, the lobby disconnects and starts a match against the AI instead.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;

public class UILobby : UIScreen
{
	/// <summary>
	/// Widgets of one player panel. canvasGroup's alpha is used to fade the panel in.
	/// </summary>
	[Serializable]
	public struct LobbyPlayer
	{
		public Text name;
		public RankBadge rank;
		public Image unitImage;
		public CanvasGroup canvasGroup;
	}

	[SerializeField]
	private LobbyPlayer localPlayer;
	[SerializeField]
	private LobbyPlayer remotePlayer;
	[Space(20)]
	[SerializeField]
	private GameObject searchingGO;

	/// <summary>
	/// Stops the master from starting more than one countdown. It is cleared if the countdown
	/// aborts.
	/// </summary>
	private bool _goToGameEventSent;
	/// <summary>
	/// Time spent connected in a room. It is compared with AITimeOut to decide when to fall back to
	/// the AI.
	/// </summary>
	private float currentAITimeOutCount;

	private Coroutine waitForPlayCoroutine;

	public override void Show ()
	{
		base.Show ();
		currentAITimeOutCount = 0;
		_goToGameEventSent = false;
		// Subscribed here and removed in Hide and OnDestroy, so events only arrive while the lobby
		// is shown.
		PhotonNetwork.OnEventCall += OnEventCall;
		PhotonNetwork.player.NickName = Singleton<GameSettings>.Instance.playerData.nickname;
		PhotonController.Instance.Connect ();

		Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
		// Back disconnects from Photon before switching screens.
		Singleton<CurrencyBar>.Instance.SetBackButtonAction(() => {OnBackSelected (UIScreenType.UnitSelection);});
		searchingGO.SetActive (true);
		// The opponent panel starts invisible until a player or the AI fills it.
		remotePlayer.canvasGroup.alpha = 0;
		localPlayer.name.text = PhotonNetwork.player.NickName;
		localPlayer.rank.SetBadge (Singleton<GameSettings>.Instance.playerData.exp);
		localPlayer.unitImage.sprite = Resources.Load ("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab (Singleton<GameSettings>.Instance.selectedUnitUniqueID).Split ('/') [1].ToLower (), typeof(Sprite)) as Sprite;
		Singleton<GameSettings>.Instance.ResetAIState ();
	}

	public override void Hide ()
	{
		base.Hide ();
		PhotonNetwork.OnEventCall -= OnEventCall;
	}

	void OnDestroy()
	{
		PhotonNetwork.OnEventCall -= OnEventCall;
	}

	public void OnBackSelected(UIScreenType toScreen = UIScreenType.UnitSelection)
	{
		PhotonController.Instance.Disconnect ();
		Singleton<UIScreenController>.Instance.SwitchToScreen (toScreen);
	}

	void Update()
	{
		if (PhotonNetwork.connectedAndReady && PhotonNetwork.room != null) 
		{
			currentAITimeOutCount += Time.deltaTime;

			if (PhotonNetwork.room.PlayerCount == 2) 
			{
				// The remote player's details are read only after they publish characterID. This
				// code also reads their "exp" as an int.
				if (PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey ("characterID"))
				{
					remotePlayer.name.text = PhotonNetwork.otherPlayers [0].NickName;
					remotePlayer.rank.SetBadge ((int)PhotonNetwork.otherPlayers [0].CustomProperties ["exp"]);
					remotePlayer.unitImage.sprite = Resources.Load ("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab ((int)PhotonNetwork.otherPlayers [0].CustomProperties ["characterID"]).Split ('/') [1].ToLower (), typeof(Sprite)) as Sprite;
					// Restarted on every frame this branch runs. The fade stops once alpha reaches
					// 1.
					StartCoroutine (IE_ShowOpponent ());
					if (PhotonNetwork.isMasterClient && !_goToGameEventSent) 
					{
						_goToGameEventSent = true;
						if(waitForPlayCoroutine != null) StopCoroutine(waitForPlayCoroutine);
						waitForPlayCoroutine = StartCoroutine (IE_WaitForPlay ());
					}
				}
			}
			else if(currentAITimeOutCount >= Singleton<GameSettings>.Instance.AITimeOut && PhotonNetwork.room.PlayerCount == 1)
			{
				PhotonController.Instance.Disconnect ();
				Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
				// isOnlineMultiplayerGame is cleared before InitAI and the level load.
				Singleton<GameSettings>.Instance.InitAI (null, -1, -1, -1);
				StartCoroutine (startAIGame ());
			}
		}
	}

	IEnumerator IE_ShowOpponent()
	{
		searchingGO.SetActive (false);
		while(remotePlayer.canvasGroup.alpha < 0.95f)
		{
			remotePlayer.canvasGroup.alpha += Time.deltaTime * 2;
			yield return null;
		}
		remotePlayer.canvasGroup.alpha = 1;
	}

	IEnumerator IE_WaitForPlay()
	{
		// Three seconds counted with frame deltaTime, checked once per frame.
		float timer = 3;

		while(timer > 0)
		{
			// If the room is lost or the player count changes, the countdown stops and the flag is
			// cleared, so Update can start it again when two players are back.
			if(PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount != 2)
			{
				_goToGameEventSent = false;
				waitForPlayCoroutine = null;
				yield break;
			}

			timer-= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		if(PhotonNetwork.isMasterClient)
		{
			// Closing the room stops anyone else from joining once the match is starting.
			PhotonNetwork.room.IsOpen = false;
		}

		GoToGameEvent();

		waitForPlayCoroutine = null;
	}

	void GoToGameEvent()
	{
		// Sends a random level name to all receivers, the sender included, so the master also
		// loads it through OnEventCall.
		PhotonNetwork.RaiseEvent((byte)PhotonEvent.LoadLevel, Singleton<GameSettings> .Instance.GetRandomLevel(), true, new RaiseEventOptions(){ Receivers = ReceiverGroup.All });
	}

	void OnEventCall(byte eventCode, object content, int senderId) 
	{
		PhotonEvent id = (PhotonEvent)eventCode;
		
		switch (id) {  
		case PhotonEvent.LoadLevel:
			{
				// For LoadLevel the content must be the level name string. Other event codes are
				// ignored.
				Singleton<GameSettings>.Instance.LoadLevel ((string)content);
				break;
			}
		} 
	}
	IEnumerator startAIGame()
	{
		remotePlayer.name.text = Singleton<GameSettings>.Instance.AIPlayerName;
		remotePlayer.unitImage.sprite = Resources.Load ("icon_full_" + Singleton<GameSettings>.Instance.AIOpponent.prefab.Split ('/') [1].ToLower (), typeof(Sprite)) as Sprite;
		// Resets the timer that Update compares with AITimeOut.
		currentAITimeOutCount = 0;
		StartCoroutine (IE_ShowOpponent ());
		yield return new WaitForSeconds (1, true);
		// The AI match picks and loads its level locally, with no network event.
		string randomLevel = Singleton<GameSettings>.Instance.GetRandomLevel ();
		Singleton<GameSettings>.Instance.LoadLevel (randomLevel);
	}
}
