/*
 * Runs the Facebook challenge invite view. OnInviteButton first joins a Facebook challenge when
 * none exists, locking both buttons during the request, and passes Invite as the callback. Invite
 * opens the social invite only if the challenge now exists, then unlocks the buttons. RefreshUI
 * shows either the no-invites panel or a five-slot friend list, with one slot per joined player,
 * numbered empty slots for the rest, an invite-more count and a countdown to the challenge
 * deadline.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;

public class InviteFriendsState : AbstractChallengeState
{
	#region Public Members
	public GameObject noInvites;
	public GameObject inviteMore;
	public Transform friendsContainer;
	public Transform friendPrefab;
	public Text inviteMoreText;
	public GameObject moreTextGO;
	public GameObject timerGO;
	public Transform timer;
	public Text timerText;
	public Button invite;
	public Button start;
	#endregion

	#region Methods
	public override void Show() 
	{
		base.Show();
		Singleton<PopupManager>.Instance.CanHide = true;
		RefreshUI();
	}

	public void OnInviteButton()
	{
		// If we do not have a Facebook challenge
		if (!Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook))
		{
			invite.interactable = false;
			start.interactable = false;
			// Invite also runs as the callback for this request, and it re-enables both buttons.
			Singleton<DatabaseHandler>.Instance.RequestJoinChallenge(1, -1, Invite);
		}
		else
		{
			Invite();
		}
	}

	private void Invite()
	{
		if (Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook))
		{
			Singleton<SocialManager>.Instance.InviteToChallenge(myChallenge.data.id);
		}

		invite.interactable = true;
		start.interactable = true;
	}

	#region Refresh UI functions
	private void RefreshUI() 
	{
		// && binds tighter than ||, so the no-invites panel shows when there is no Facebook
		// challenge, when a non-null player list has fewer than 2 players, or when the local
		// player's claimState is 1.
		if (!Singleton<GameSettings>.Instance.ContainsChallenge(ChallengeType.Facebook) || 
			  myChallenge.data.playersData != null && myChallenge.data.playersData.Count < 2 || 
				myChallenge.data.GetMyPlayerData().claimState == 1) 
		{
			noInvites.SetActive(true);
			inviteMore.SetActive(false);
		}
		else 
		{
			noInvites.SetActive(false);
			inviteMore.SetActive(true);
			// Old friend slots are removed before the list is rebuilt.
			Functions.RemoveAllChildren(friendsContainer, 0);
			int playerCount = 0;

			if(myChallenge.data.playersData != null) 
			{
				playerCount = myChallenge.data.playersData.Count;

				for (int f = 0; f < myChallenge.data.playersData.Count; f++) 
				{
					Transform ins = Instantiate(friendPrefab) as Transform;
					ins.SetParent(friendsContainer);
					ins.localScale = Vector3.one;

					UIFacebookFriend friend = ins.GetComponent<UIFacebookFriend>();
					friend.Init(myChallenge.data.playersData[f].playerName, myChallenge.data.playersData[f].playerFBID, -1);
					
				}
			}

			// Example: with 2 players, slots 3, 4 and 5 are created empty and labelled with their
			// number, and the text asks for 3 more.
			for(int f = playerCount; f < 5; f++) 
			{
				Transform ins = Instantiate(friendPrefab) as Transform;
				ins.SetParent(friendsContainer);
				ins.localScale = Vector3.one;

				UIFacebookFriend friend = ins.GetComponent<UIFacebookFriend>();
				friend.Init(string.Empty, string.Empty, f+1);
			}

			inviteMoreText.text = string.Format(ScriptLocalization.Get("challengesFBInviteMore"), (5-playerCount).ToString());
			moreTextGO.SetActive(true);
			timerGO.SetActive(true);
			// The existing Timer is reused, or one is added if the object has none.
			Timer t = timer.GetComponent<Timer>() == null ? timer.gameObject.AddComponent<Timer>() : timer.GetComponent<Timer>();
			// Remaining seconds are creation time plus fbChallengeTime minutes minus server time:
			// created at 1000 with 30 minutes at 2000 gives 1000 + 1800 - 2000 = 800. A negative
			// result clamps to 0, and then no timer is started.
			int x = (myChallenge.data.createdTime  + (Singleton<GameSettings>.Instance.globals.fbChallengeTime * 60)) -  Singleton<TimeManager>.Instance.ServerTime;
			x = Mathf.Clamp(x, 0, x);

			if (x > 0) 
			{
				t.Init(x, timerText, true, null, true);
			}
		}
	}
	#endregion
	#endregion
}
