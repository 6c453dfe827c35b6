/*
 * Drives the main challenge panel. UpdateState shows the join state until the settings hold this
 * challenge, and after that the stored challenge state. RefreshUI runs UpdateState before it
 * refreshes the island, countdown and consumables, because they read the resulting state.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainChallenge : BaseChallenge 
{
	public ChallengeIslandController islands;
	public ChallengeConsumablesController consumables;

	public GameObject timeLeft;
	public Timer timerLeft;

	#region ACTIONS

	protected override void UpdateState () 
	{
		if (!Singleton<GameSettings>.Instance.ContainsChallenge (predefinedType)) {
			GoToState (ChallengeStateEnum.Join);
		} else {
			GoToState (data.challengeState);
		}

	}

	public override void Init (ChallengeData _data) 
	{

		base.Init (_data);
		RefreshUI ();

		// The refresh states are added after the first RefreshUI.
		AddRefreshState (ChallengeStateEnum.WaitingForStart);
		AddRefreshState (ChallengeStateEnum.InProgress);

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

	private void ShowIsland () {

		// Check if battle is starting or in progress
		if (data.challengeState == ChallengeStateEnum.InProgress || data.challengeState == ChallengeStateEnum.Ended) {
			islands.ShowAreaIsland (data.area);
		} else {
			islands.ShowAreaIsland (-1);
		}
	}

	private void CheckTimeLeft () {

		if (actualState == ChallengeStateEnum.InProgress) {

			timeLeft.SetActive (true);
			// The seconds left are the start time plus the main challenge length in minutes, minus
			// the server time. For example, 500 + 60*60 - 3000 = 1100.
			int endTime = data.startTime + Singleton<GameSettings>.Instance.globals.mainChallengeTime * 60 - Singleton<TimeManager>.Instance.ServerTime;
			timerLeft.Init (endTime, null, true, null, true);

		} else if (actualState == ChallengeStateEnum.Ended) {

			timeLeft.SetActive (true);
			timerLeft.SetEndedState ("ENDED");

		} else {

			timeLeft.SetActive (false);

		}

	}

	private void CheckConsumables () {

		// Consumables show only in the in-progress state and use the Main challenge type.
		if (actualState == ChallengeStateEnum.InProgress) {

			ChallengePlayerData playerData = GetPlayerData ();
			consumables.Init (Singleton<GameSettings>.Instance.playerData.consumables, playerData.consumables, (int)ChallengeType.Main);

		} else {
			consumables.Hide ();
		}
	}
}
