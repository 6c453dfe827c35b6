/*
 * Drives the challenge panel that needs a social login, moving between connect, invite and
 * challenge states. UpdateState picks the state from the login status, from whether the settings
 * hold this challenge, and then from the stored challenge data. RefreshUI runs UpdateState first,
 * because the island, timer and consumables views all read actualState. Update polls each frame
 * while in the connect state, so a login that finishes later moves the panel on without a manual
 * refresh. Init must set data before base.Init and RefreshUI read it.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class FacebookChallenge : BaseChallenge 
{
	public ChallengeIslandController islands;
	public ChallengeConsumablesController consumables;

	public GameObject timeLeft;
	public Timer timerLeft;

	#region ACTIONS

	protected override void Update () {
		base.Update ();

		// Once logged in, the panel resumes a challenge that is in progress and refreshes the
		// views. Any other challenge state goes to the invite screen.
		if (actualState == ChallengeStateEnum.FBConnect && Singleton<SocialManager>.Instance.IsFBInitializedAndLogged()) {

			if (data.GetCurrentState () == ChallengeStateEnum.InProgress) {
				GoToState (ChallengeStateEnum.InProgress);
				RefreshUI ();
			} else {
				GoToState (ChallengeStateEnum.FBInvite);
			}

		}

	}

	protected override void UpdateState () {

		Debug.Log ("Updating state");

		if (!Singleton<SocialManager>.Instance.IsFBInitializedAndLogged ()) {
			GoToState (ChallengeStateEnum.FBConnect);
		} else if (!Singleton<GameSettings>.Instance.ContainsChallenge (predefinedType)) {
			GoToState (ChallengeStateEnum.FBInvite);
		} else {
			GoToState (data.challengeState);
		}

	}

	public override void Init (ChallengeData _data) {

		data = _data;

		base.Init (_data);

		// The refresh states are only added when the user is logged in at Init time; otherwise
		// nothing is passed to AddRefreshState here.
		if (Singleton<SocialManager>.Instance.IsFBInitializedAndLogged()) {			

			Singleton<GameSettings>.Instance.saveData.isFacebookConnected = true;

			AddRefreshState (ChallengeStateEnum.FBInvite);
			AddRefreshState (ChallengeStateEnum.InProgress);

		}

		RefreshUI ();

	}

	public override void RefreshUI () {

		UpdateState ();
		ShowIsland ();

		CheckTimeLeft ();
		CheckConsumables ();
	}

	public override void Show () {

		base.Show ();

		RefreshUI ();

	}

	public override void Hide () 
	{
		base.Hide ();
		islands.ShowAreaIsland (-1);
	}

	#endregion

	/// <summary>
	/// The area island is shown only outside the invite state, when the challenge is in progress or
	/// ended, the player has not claimed the reward and the user is logged in; otherwise -1 is
	/// passed.
	/// </summary>
	private void ShowIsland () {

		// Check if we are waitng for invites
		if (actualState == ChallengeStateEnum.FBInvite) {
			islands.ShowAreaIsland (-1);
		} else {

			// Check if battle is starting or in progress
			if (data.challengeState == ChallengeStateEnum.InProgress || data.challengeState == ChallengeStateEnum.Ended) {

				if (data.GetMyPlayerData ().claimState != PlayerRewardState.Claimed && Singleton<SocialManager>.Instance.IsFBInitializedAndLogged ()) {

					islands.ShowAreaIsland (data.area);

				} else {
					islands.ShowAreaIsland (-1);
				}

			} else {
				islands.ShowAreaIsland (-1);
			}
		}
	}

	private void CheckTimeLeft () {

		if (actualState != ChallengeStateEnum.FBInvite && data.challengeState == ChallengeStateEnum.InProgress && Singleton<SocialManager>.Instance.IsFBInitializedAndLogged ()) {

			timeLeft.SetActive (true);
			// The remaining seconds are the start time plus the challenge length in minutes, minus
			// the server time. For example, 1000 + 30*60 - 2000 = 800 seconds.
			timerLeft.Init (data.startTime + Singleton<GameSettings>.Instance.globals.fbChallengeTime * 60 - Singleton<TimeManager>.Instance.ServerTime, null, true, null, true);

		} else if (actualState == ChallengeStateEnum.Ended) {

			timeLeft.SetActive (true);
			timerLeft.SetEndedState ("ENDED");

		} else {

			timeLeft.SetActive (false);

		}

	}

	private void CheckConsumables () {

		// Consumables are shown only while in progress and logged in. The player's general stock
		// and their challenge stock are passed, tagged with the Facebook challenge type.
		if (actualState == ChallengeStateEnum.InProgress && Singleton<SocialManager>.Instance.IsFBInitializedAndLogged ()) {

			ChallengePlayerData playerData = GetPlayerData ();
			consumables.Init (Singleton<GameSettings>.Instance.playerData.consumables, playerData.consumables, (int)ChallengeType.Facebook);

		} else {
			consumables.Hide ();
		}
	}
}
