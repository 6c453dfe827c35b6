/*
 * Explains the local multiplayer mode. Play sets GameSettings flags to local multiplayer on
 * tournament 0, with the other mode flags off, and moves to unit selection. Back returns to the
 * main screen.
 */
using UnityEngine;

public class UILocalMultiplayerAbout : UIScreen {

	public override void Show ()
	{
		base.Show ();
		SetBackButton();
	}

	public void OnPlayButton()
	{
		// Every flag is set before the screen switch, so unit selection starts in local
		// multiplayer mode.
		Singleton<GameSettings> .Instance.SelectTournament (0);
		Singleton<GameSettings> .Instance.isLocalMultiplayerGame = true;
		Singleton<GameSettings> .Instance.isInRole = false;
		Singleton<GameSettings> .Instance.isInPVP_RoleSelect = false;
		Singleton<GameSettings> .Instance.isChallengeGame = false;
		Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);

		Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.buttonTap);
	}


	private void SetBackButton()
	{
		// The old action is cleared first, then back is set to go to Main, and the button is made
		// visible.
		Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
		Singleton<CurrencyBar>.Instance.SetBackButtonAction(() => {Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Main);});
		Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
	}
}
