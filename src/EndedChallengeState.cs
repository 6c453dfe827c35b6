/*
 * Drives the finished-challenge view. Show and RefreshUI fill the leaderboard from the challenge
 * data, find the local player's position and pick one button: claim reward when the position is
 * rewarded, try again for an unrewarded main challenge, or the optional dismiss button otherwise.
 * ButtonClaim locks the buttons, logs analytics and requests the reward, passing this state along.
 * ShowReward plays a currency fly effect for each positive reward on the popup's coroutine runner
 * and then refreshes the challenge UI. EnableButton restores the buttons.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EndedChallengeState : AbstractChallengeState
{
	#region Public Members
	public ChallengeLeaderboard leaderboard;
	
	[Header("Graphics")]
	public GameObject content;
	public Text claimText;
	public Button claim;
	public Button dismiss;
	public Color activeClaimColor;
	public Color inactiveClaimColor;
	#endregion

	#region Private Members
	private bool activeReward;
	#endregion

	#region Methods
	public override void Show() 
	{
		base.Show();
		content.SetActive(true);
		claim.image.color = activeClaimColor;
		RefreshUI();
	}
	#region Refresh UI functions
	public void RefreshUI() 
	{
		// A short delayed call by method name on the challenge component.
		myChallenge.Invoke("RefreshPlayableChars", 0.01f);
		leaderboard.ParseChallengeRewardsData(myChallenge.data.rewardsData);
		leaderboard.ParseChallengePlayersData(myChallenge.data.playersData);
		// activeReward starts true, so a local player missing from the leaderboard is treated as
		// rewarded.
		activeReward = true;

		for (int i = 0; i < leaderboard.lbEntries.Count; i++)
		{
			if (leaderboard.lbEntries[i].data.playerID == Singleton<GameSettings>.Instance.playerData.id) 
			{
				// i is the zero-based row index: with 3 rewards, indices 0 to 2 (positions 1 to 3)
				// are rewarded and index 3 is not.
				if (i >= myChallenge.data.rewardsData.Count) 
				{
					activeReward = false;	
				}

				break;
			}
		}
		
		// Both buttons are hidden first so that only the one chosen below is shown.
		claim.gameObject.SetActive(false);

		// dismiss is optional, and the Unity object truth test skips it when unassigned.
		if(dismiss) 
		{
			dismiss.gameObject.SetActive(false);
		}

		if (activeReward == false)
		{
			// A main challenge with no reward reuses the claim button as a retry.
			if (myChallenge.data.type == ChallengeType.Main)
			{
				claim.gameObject.SetActive(true);
				claimText.text = ScriptLocalization.Get("buttonTryAgain");
			}
			else if (dismiss) 
			{
				dismiss.gameObject.SetActive(true);
			}
		}
		else
		{
			claim.gameObject.SetActive(true);
			claimText.text = ScriptLocalization.Get("buttonClaimReward");
		}

		// This undoes the lock that ButtonClaim sets, so a refresh after claiming makes the
		// buttons clickable again.
		EnableButton();		
	}
	#endregion

	public override void Hide()
	{
		base.Hide();
		content.SetActive(false);
	}
	#endregion

	#region Button response
	public void ButtonClaim()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		// The buttons stay locked until EnableButton runs again.
		claim.interactable = false;
		claim.image.color = inactiveClaimColor;
		if (dismiss != null) 
		{
			dismiss.interactable = false;
		}		
					
		// GA
		string reward = "reward";
		
		if(!activeReward) 
		{
			reward = "noreward";
		}
		
		Analytics.Instance.logChallengeEvent("claim", reward, 0);
		Singleton<DatabaseHandler>.Instance.RequestChallengeReward((int)myChallenge.data.type, this);
		// GA end

		// PELRIMEX Analytics
		if (Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList[(int)myChallenge.data.type].id == myChallenge.data.id)
		{
			var challengeEndData = Singleton<GameSettings>.Instance.saveData.analyticsData.challengeEndList[(int)myChallenge.data.type];
			var eventData = new Dictionary<string, object>
			{
				{ "points_total", challengeEndData.points_total },
				{ "type", challengeEndData.type },
				{ "points_wave_first", challengeEndData.points_wave_first },
				{ "points_wave_second", challengeEndData.points_wave_second },
				{ "points_wave_third", challengeEndData.points_wave_third },
				{ "placing", challengeEndData.placing },
				{ "island_number", challengeEndData.island_number },
				{ "challenge_duration", Functions.GetUnixTimestamp() - challengeEndData.challenge_duration }
			};
		} 
	}
	#endregion

	public void EnableButton()
	{
		claim.interactable = true;
		claim.image.color = activeClaimColor;
		if (dismiss != null) 
		{
			dismiss.interactable = true;
		}
	}
	
	#region Rewards Show
	[ContextMenu("Show rewards")]
	public void DebugShowRewards() 
	{
		Dictionary<string, int> rewards = new Dictionary<string, int>();
		rewards.Add("coins", 50);
		rewards.Add("gems", 50);
		rewards.Add("keys", 50);
		rewards.Add("exp", 50);
		ShowReward(rewards);
	}

	public void ShowReward(Dictionary<string, int> rewards)
	{
		// The coroutine runs on the popup's MonoBehaviour, not on this state.
		myChallenge.popup.StartCoroutine(IE_ShowReward(rewards));
	}

	private IEnumerator IE_ShowReward(Dictionary<string, int> rewards)
	{
		// Hiding the popup is blocked while the effects are being launched.
		Singleton<PopupManager>.Instance.CanHide = false;
		RankBar rb =  FindObjectOfType<RankBar>();
		// All four keys must be present, or the indexer throws KeyNotFoundException.
		int coins = rewards["coins"];
		int gems = rewards["gems"];
		int keys = rewards["keys"];
		int exp = rewards["exp"];

		if (rb != null) 
		{
			// Rank bar updates pause only when experience is awarded; the experience effect
			// callback turns them back on.
			rb.canUpdate = (exp <= 0);
		}

		if(coins > 0)
		{
			// The effect is spawned under the claim button so it starts there, then reparented to
			// the popup with its world position kept.
			CurrencyEffect ins = Instantiate(myChallenge.popup.rewardEffect, claim.transform) as CurrencyEffect;
			ins.transform.SetParent(myChallenge.popup.transform, true);

			ins.Play(Currency.coins, Singleton<CurrencyBar>.Instance.coinsTarget, delegate 
			{
				Singleton<CurrencyBar>.Instance.SetCoinsPauseState(false);
			});

			// Consecutive currency effects start 0.3 seconds apart.
			yield return new WaitForSeconds(0.3f, true);
		}

		if(gems > 0)
		{
			CurrencyEffect ins = Instantiate(myChallenge.popup.rewardEffect, claim.transform) as CurrencyEffect;
			ins.transform.SetParent(myChallenge.popup.transform, true);

			ins.Play(Currency.gems, Singleton<CurrencyBar>.Instance.gemsTarget, delegate
			{
				Singleton<CurrencyBar>.Instance.SetGemsPauseState(false);
			});

			yield return new WaitForSeconds(0.3f, true);
		}

		if(keys > 0)
		{
			CurrencyEffect ins = Instantiate(myChallenge.popup.rewardEffect, claim.transform) as CurrencyEffect;
			ins.transform.SetParent(myChallenge.popup.transform, true);

			ins.Play(Currency.keys, Singleton<CurrencyBar>.Instance.keysTarget, delegate
			{
				Singleton<CurrencyBar>.Instance.SetKeysPauseState(false);
			});

			yield return new WaitForSeconds(0.3f, true);
		}

		// The experience effect flies to the rank badge and needs a rank bar; no wait follows it.
		if (exp > 0 && rb != null) 
		{
			CurrencyEffect ins = Instantiate(myChallenge.popup.rewardEffect, claim.transform) as CurrencyEffect;
			ins.transform.SetParent(myChallenge.popup.transform, true);

			ins.Play(Currency.none, rb.GetRankBadge.transform, delegate
			{
				rb.canUpdate = true;
				rb.ExpChanged(); // set the status correctly, after effect finished
			});
		}

		// Hiding is unlocked once the effects are launched, not once they finish.
		Singleton<PopupManager>.Instance.CanHide = true;
		yield return null;

		// The challenge UI is refreshed one frame later.
		myChallenge.RefreshUI();
	}
	#endregion
}
