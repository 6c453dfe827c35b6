/*
 * Sets up a local multiplayer match: the control scheme and how many rounds are needed to win,
 * kept in GameSettings. Show always resets the controls to JoyWalkSwing and hides the currency
 * bar. The back button returns to unit selection. Round changes are clamped to 2..5, and the add
 * and subtract buttons hide at the limits. Play either opens the level picker when the debugLevels
 * option is on, or loads a level and reports the round count to analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

public class UIControlsSelect : UIScreen {

	public GameObject joyButtonON;
	public GameObject joyButtonOFF;
	public GameObject joyTextON;
	public GameObject joyTextOFF;
	/// <summary>
	/// Round markers in order. Marker i stands for i + 2 rounds, so element 0 is the 2-round
	/// marker.
	/// </summary>
	public GameObject[] roundsSelection;
	public GameObject ronndsAdd;
	public GameObject roundsSubtract;
	public Text roundNum;

	public override void Show ()
	{
		base.Show ();
		// Set before OnSelectControls, so that call always takes the JoyWalkSwing branch on show.
		Singleton<GameSettings>.Instance.multiplayerControls = ControllerType.JoyWalkSwing;
		OnSelectControls ();
		Singleton<CurrencyBar>.Instance.SetBackButtonAction (OnBackSelected);
		Singleton<CurrencyBar>.Instance.SetVisibility (false, false);
	}

	public void OnBackSelected ()
	{
		Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.UnitSelection);
	}

	public void OnSelectControls()
	{
		if (Singleton<GameSettings>.Instance.multiplayerControls == ControllerType.JoyWalkSwing)
		{
			Singleton<GameSettings>.Instance.multiplayerControls = ControllerType.JoyWalkSwing;
			SetJoyButtons (true);
		} else
		{
			Singleton<GameSettings>.Instance.multiplayerControls = ControllerType.Standard;
			SetJoyButtons (false);
		}
	}
	private void SetJoyButtons(bool state)
	{
		joyButtonON.SetActive (state);
		joyButtonOFF.SetActive (!state);
		joyTextOFF.SetActive (state);
		joyTextON.SetActive (!state);
	}
	public void OnSelectRounds(int index)
	{
		Singleton<GameSettings>.Instance.multiplayerRounds = index ;
		ronndsAdd.SetActive (true);
		roundsSubtract.SetActive (true);

		// Clamps the stored value to at least 2 and hides the subtract button at the bottom.
		if (Singleton<GameSettings>.Instance.multiplayerRounds <= 2) 
		{
			Singleton<GameSettings>.Instance.multiplayerRounds = 2;
			roundsSubtract.SetActive (false);
		}

		// Clamps the stored value to at most 5 and hides the add button at the top.
		if (Singleton<GameSettings>.Instance.multiplayerRounds >= 5) {
			Singleton<GameSettings>.Instance.multiplayerRounds = 5;
			ronndsAdd.SetActive (false);
		}
		roundNum.text = Singleton<GameSettings>.Instance.multiplayerRounds.ToString ();
		for (int i = 0; i < roundsSelection.Length; i++)
		{
			// Compares with the raw index, not the clamped value. For example, index 4 turns on
			// markers 0 to 2 (2, 3 and 4 rounds) and turns off marker 3.
			if (i + 2 <= index)
				roundsSelection [i].SetActive (true);
			else
				roundsSelection [i].SetActive (false);
		}
	}
	/// <summary>
	/// Changes the round count by val, which can be negative. For example, 5 + 1 = 6 is clamped
	/// back to 5 and the add button is hidden.
	/// </summary>
	public void OnAddRounds(int val)
	{
		Singleton<GameSettings>.Instance.multiplayerRounds += val;
		ronndsAdd.SetActive (true);
		roundsSubtract.SetActive (true);

		if (Singleton<GameSettings>.Instance.multiplayerRounds <= 2) {
			Singleton<GameSettings>.Instance.multiplayerRounds = 2;
			roundsSubtract.SetActive (false);
		}

		if (Singleton<GameSettings>.Instance.multiplayerRounds >= 5) {
			Singleton<GameSettings>.Instance.multiplayerRounds = 5;
			ronndsAdd.SetActive (false);
		}
		roundNum.text = Singleton<GameSettings>.Instance.multiplayerRounds.ToString ();
		for (int i = 0; i < roundsSelection.Length; i++)
		{
			// Uses the clamped count, so markers always match the number shown.
			if (i + 2 <= Singleton<GameSettings>.Instance.multiplayerRounds)
				roundsSelection [i].SetActive (true);
			else
				roundsSelection [i].SetActive (false);
		}
	}

	public void OnPlayButton()
	{
		if (Singleton<GameSettings>.Instance.saveData.options.debugLevels)
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.LevelSelect);
		else {
			Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.buttonPlay);
			// An empty string is passed for the level name.
			Singleton<GameSettings>.Instance.LoadLevel (string.Empty);
			var dict = new Dictionary<string,object> () { 
				{ 
					"rounds_to_win",
					Singleton<GameSettings>.Instance.multiplayerRounds
				}
			};
			Analytics.Instance.LocalMultiplayerStart (dict);
		}
	}

}
