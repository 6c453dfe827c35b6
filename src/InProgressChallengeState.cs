/*
 * Runs the in-progress challenge view. RefreshUI fills the leaderboard and then
 * RefreshRoundGraphics, which finds the local player in playersData and shows a score for each
 * played round. It highlights the next round's button, dims the later ones, and swaps the play
 * button for an end marker once three scores exist. ButtonPlay writes a ChallengeGameData for the
 * next round and the challenge flags into GameSettings, switches to unit selection with a back
 * action to the world map, and hides the popup.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InProgressChallengeState : AbstractChallengeState
{
	#region Public Members
	public ChallengeLeaderboard leaderboard;
	
	[Header("Graphics")]
	public GameObject content;
	public Sprite roundSprite;
	public Sprite activeRoundSprite;
	public RoundGraphics[] roundGraphics;

	[Space]
	public Button playButton;
	public GameObject playEnd;
	public Color activeRoundColor;
	public Color inactiveRoundColor;
	#endregion

	#region Methods
	public override void Show() 
	{
		base.Show();
		content.SetActive(true);

		for (int i = 0; i < roundGraphics.Length; i++)
		{
			// Round titles are numbered from 1, so the third graphic gets "3".
			roundGraphics[i].roundButtonText.text = string.Format(ScriptLocalization.Get("challengesRoundTitle"), (i + 1).ToString());
		}

		RefreshUI();
	}
	#region Refresh UI functions
	public void RefreshUI() 
	{
		myChallenge.Invoke("RefreshPlayableChars", 0.01f);
		leaderboard.ParseChallengeRewardsData(myChallenge.data.rewardsData);
		leaderboard.ParseChallengePlayersData(myChallenge.data.playersData);
		RefreshRoundGraphics();
	}

	private void RefreshRoundGraphics()
	{
		// Safeguard, this should not happen, but It did happen
		if (myChallenge.data.playersData == null || myChallenge.data.playersData.Count == 0)
		{
			return;
		}

		// If the local player is not found, myIndex stays -1 and the round graphics and play
		// button are left as they were.
		int myIndex = -1;

		for (int i = 0; i < myChallenge.data.playersData.Count; i++)
		{
			if (myChallenge.data.playersData[i].playerID == Singleton<GameSettings>.Instance.playerData.id)
			{
				myIndex = i;
				break;
			}
		}

		if (myIndex != -1)
		{
			for (int i = 0; i < roundGraphics.Length; i++)
			{				
				List<int> myScores = myChallenge.data.playersData[myIndex].scores;

				// Example: with two scores and three graphics, rounds 1 and 2 show their scores
				// and round 3 is highlighted and tweened. With one score, round 2 is highlighted
				// and round 3 is dimmed.
				if(i < myScores.Count)
				{
					// Set button 
					roundGraphics[i].roundButton.gameObject.SetActive(false);
					// Set score bg
					roundGraphics[i].scoreBG.gameObject.SetActive(true);
					roundGraphics[i].scoreText.text = myScores[i].ToString();
				}
				else
				{
					// Set button
					roundGraphics[i].roundButton.gameObject.SetActive(true);
					// Set score bg
					roundGraphics[i].scoreBG.gameObject.SetActive(false);

					// Highlight the button
					if(i == myScores.Count)
					{
						roundGraphics[i].roundButton.color = activeRoundColor;
						roundGraphics[i].roundButton.GetComponent<TweenScale>().PlayForward();
					}
					else
					{
						roundGraphics[i].roundButton.color = inactiveRoundColor;
					}
				}					
			}

			// The check compares against a fixed 3, not against roundGraphics.Length.
			if (myChallenge.data.playersData[myIndex].scores.Count == 3)
			{
				// Disable play button
				playButton.gameObject.SetActive(false);
				playEnd.SetActive(true);
			}
			else
			{
				playButton.gameObject.SetActive(true);
				playEnd.SetActive(false);
			}
		}
	}
	#endregion

	public override void Hide()
	{
		base.Hide();
		content.SetActive(false);
	}
	#endregion

	#region Button response
	public void ButtonPlay()
	{
		// Setting game mode and data
		ChallengeGameData challengeGameData = new ChallengeGameData();
		challengeGameData.challengeType = myChallenge.predefinedType;
		challengeGameData.opponentIndex = 0;
		// The next round's zero-based index equals the number of scores already recorded.
		challengeGameData.roundIndex = myChallenge.data.GetMyPlayerData().scores.Count;
		challengeGameData.players = myChallenge.data.GetOpponentsList();
		challengeGameData.challengeID = myChallenge.data.id;
		Singleton<GameSettings>.Instance.challengeGameData = challengeGameData;
		// selectedArea is the challenge area's enum value plus one.
		Singleton<GameSettings>.Instance.selectedArea = (int)myChallenge.data.area+1;

		Singleton<GameSettings>.Instance.isChallengeGame = true;
		Singleton<GameSettings>.Instance.isInPVP_RoleSelect = false;
		Singleton<GameSettings>.Instance.isInRole = false;
		Singleton<GameSettings>.Instance.selectedTournament = -1;

		// Resetting the unit selection so that new decks are properly pulled from the server
		UnitSelectionScreen lastUSScreen = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);

		if (lastUSScreen != null)
		{
			lastUSScreen.lastArea = -2;
		}

		Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
		Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
		// The back button leads to the world map, not back to this popup.
		Singleton<CurrencyBar>.Instance.SetBackButtonAction(delegate
		{
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.WorldMap);
		});
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay);
		myChallenge.popup.Hide();
	}
	#endregion

	/// <summary>
	/// Inspector-assigned UI references for one round: the button and its title, and the score
	/// background and its text.
	/// </summary>
	[Serializable]
	public struct RoundGraphics
	{
		public Image roundButton;
		public Text roundButtonText;
		public Image scoreBG;
		public Text scoreText;
	}
}
