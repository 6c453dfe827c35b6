/*
 * Shows the challenge leaderboard, or the previous season's results with a reward chest. Show
 * reuses the built list when the last request is under a minute old; otherwise RequestData runs.
 * RequestData fetches the leaderboard, fetches the results if none are cached, rebuilds the rows
 * and then decides between the results panel and the list. With the list, it also starts the
 * season countdown, and when that countdown expires it runs RequestData again. HideResults saves
 * that the results were seen and reloads. OnClaimRewardClicked locks the popup until a claim
 * succeeds elsewhere or OnFailedClaim unlocks it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

public class LeaderboardChallenge : MonoBehaviour 
{
	public ScrollRect leaderboardsScroll;
	public Transform leaderboardsContent;
	public Transform leaderboardItemPrefab;
	public Transform leaderboardItemSeparator;

	public GameObject timerContainer;
	public Text timer;

	[Header("Results")]
	public GameObject resultsContainer;
	public Text[] playerNames;
	public Text[] playerScores;
	public Image rewardChest;
	public Button claimButton;
	public Button resultsButton;
	public Transform loading;

	public Color activeClaimColor;
	public Color inactiveClaimColor;

	/// <summary>
	/// Holds the time of the last finished request. ResetRequestTimer sets it to the file-time
	/// epoch, so the next Show always requests.
	/// </summary>
	private DateTime lastRequestStamp;

	/// <summary>
	/// Holds the player's index in the results when they have an unclaimed reward, and -1
	/// otherwise. It picks the chest tier.
	/// </summary>
	int rewardIndex = -1;
	private bool playerExists = false;
	private bool playerHaveReward = false;
	private bool showingResults = false;
	/// <summary>
	/// Set when a countdown expiry triggered the request, so the next countdown is started without
	/// an expiry callback.
	/// </summary>
	private bool timerRefreshed = false;

	public void Show () {
		
		gameObject.SetActive (true);

		timerRefreshed = false;

		leaderboardsScroll.gameObject.SetActive (false);
		timerContainer.SetActive (false);
		resultsContainer.SetActive(false);
		claimButton.image.color = activeClaimColor;

		leaderboardsScroll.StopMovement ();
		// A normalized position of 0.999 puts the list just below its top.
		leaderboardsScroll.verticalNormalizedPosition = 0.999f;
		leaderboardsScroll.verticalScrollbar.value = 0.999f;

		if (lastRequestStamp + TimeSpan.FromMinutes(1.0) < DateTime.Now) {
			StartCoroutine (RequestData ());
		} else {
			if (showingResults && !Singleton<GameSettings>.Instance.saveData.showedChallengeResults) {
				resultsContainer.SetActive (true);
			} else {
				leaderboardsScroll.gameObject.SetActive (true);
				timerContainer.SetActive (true);
			}
		}


	}

	private IEnumerator RequestData () {

		// Scrolling stays off while the rows are rebuilt. It is turned back on at the end of the
		// list path, which the results-panel path skips.
		leaderboardsScroll.vertical = false;
		Functions.RemoveAllChildren (leaderboardsContent);
		loading.gameObject.SetActive (true);
		yield return StartCoroutine (Singleton<DatabaseHandler>.Instance.IE_RequestChallengeLeaderboard ());

		// If results are empty, request the data (might be called from result screen)
		if (Singleton<GameSettings>.Instance.leaderboardChallengeResultsData.Count == 0) {
			yield return StartCoroutine (Singleton<DatabaseHandler>.Instance.IE_RequestChallengeLeaderboardResults ());
		}

		leaderboardsScroll.gameObject.SetActive (true);

		lastRequestStamp = DateTime.Now;

		loading.gameObject.SetActive (false);

		// A separator goes above the first row, and another one after the row at index 3, which
		// splits off the top four rows.
		if (Singleton<GameSettings>.Instance.leaderboardChallengeData.Count > 0) {

			Transform item = Instantiate (leaderboardItemSeparator) as Transform;
			item.SetParent (leaderboardsContent);
			item.localScale = Vector3.one;

		}

		for (int i = 0; i < Singleton<GameSettings>.Instance.leaderboardChallengeData.Count; i++) {

			if (Singleton<GameSettings>.Instance.leaderboardChallengeData [i].playerID == Singleton<GameSettings>.Instance.playerData.id) {
				playerExists = true;
			}

			Transform obj = Instantiate (leaderboardItemPrefab) as Transform;
			obj.SetParent (leaderboardsContent);
			obj.localScale = Vector3.one;

			UILeaderboardScoreItem item = obj.GetComponent<UILeaderboardScoreItem> ();

			bool isBorder = false;
			// Index 3 is flagged as a border row, and so is index 99 when exactly 101 entries came
			// back.
			if ((i == 99 && Singleton<GameSettings>.Instance.leaderboardChallengeData.Count == 101)
				|| i == 3)
				isBorder = true;

			item.Init (Singleton<GameSettings>.Instance.leaderboardChallengeData [i], isBorder);

			if (i == 3) {
				
				obj = Instantiate (leaderboardItemSeparator) as Transform;
				obj.SetParent (leaderboardsContent);
				obj.localScale = Vector3.one;
			}
		}
		playerHaveReward = false;
		this.rewardIndex = -1;

		int placeIndex = -1;
		for (int i = 0; i < Singleton<GameSettings>.Instance.leaderboardChallengeResultsData.Count; i++) {
			
			if (Singleton<GameSettings>.Instance.leaderboardChallengeResultsData [i].playerID == Singleton<GameSettings>.Instance.playerData.id) {

				// The player counts as having a reward only when their results entry has a
				// rankDifference of 0.
				if (Singleton<GameSettings>.Instance.leaderboardChallengeResultsData [i].rankDifference == 0) {
					playerHaveReward = true;
					this.rewardIndex = i;
				}

				placeIndex = i;
			}

			// Names and scores fill only as many result slots as there are Text fields. Entries
			// beyond that are only scanned for the player.
			if (i < playerNames.Length) {

				playerNames [i].text = Singleton<GameSettings>.Instance.leaderboardChallengeResultsData [i].name.ToUpper ();
				playerScores [i].text = Singleton<GameSettings>.Instance.leaderboardChallengeResultsData [i].score.ToString();

				if (placeIndex == i) {
					playerNames [i].color = Color.yellow;
					playerScores [i].color = Color.yellow;
				}

			}
		}

		// Show results screen when player isn't listed or has a reward
		if (!playerExists || playerHaveReward) {
			// The results panel takes over only when results exist and have not been marked as
			// seen. The yield break then skips the countdown and the scroll reset.
			if (Singleton<GameSettings>.Instance.leaderboardChallengeResultsData.Count > 0 && !Singleton<GameSettings>.Instance.saveData.showedChallengeResults) {

				leaderboardsScroll.gameObject.SetActive (false);
				resultsContainer.SetActive (true);
				timerContainer.SetActive (false);
				showingResults = true;

				if (playerHaveReward) {
					// The chest tier is 3 - rewardIndex clamped to 0..3. For example, first place
					// (index 0) gets tier 3, index 1 gets tier 2, and index 3 or lower places get
					// tier 0.
					rewardChest.sprite = Resources.Load (string.Format("{0}", Functions.GetRewardChestSpriteNameByIndex (Mathf.Clamp(3 - rewardIndex, 0, 3))), typeof(Sprite)) as Sprite;
					claimButton.interactable = true;
				} else {
					
					claimButton.gameObject.SetActive (false);
					rewardChest.gameObject.SetActive (false);
					resultsButton.gameObject.SetActive (true);
					RectTransform rt = resultsContainer.GetComponent<RectTransform> ();

				}

				yield break;
			}
		}

		// Timer
		int challengeEndStamp = Singleton<GameSettings>.Instance.challengeLeaderboardSettings.lastStart + Singleton<GameSettings>.Instance.challengeLeaderboardSettings.seasonDuration * 60 - Singleton<TimeManager>.Instance.ServerTime;

		if (challengeEndStamp > 0) {

			timerContainer.SetActive (true);

			// The Timer component on the text is reused when there is one, and added otherwise.
			Timer timerScript = timer.gameObject.GetComponent<Timer> () == null ? timer.gameObject.AddComponent<Timer> () : timer.gameObject.GetComponent<Timer> ();

			if (timerRefreshed) {
				timerScript.Init (Singleton<GameSettings>.Instance.challengeLeaderboardSettings.lastStart + Singleton<GameSettings>.Instance.challengeLeaderboardSettings.seasonDuration * 60 - Singleton<TimeManager>.Instance.ServerTime, timer, true);
			} else {
				timerScript.Init (Singleton<GameSettings>.Instance.challengeLeaderboardSettings.lastStart + Singleton<GameSettings>.Instance.challengeLeaderboardSettings.seasonDuration * 60 - Singleton<TimeManager>.Instance.ServerTime, timer, true, () => TimerExpired ());
			}

		}

		// Waiting one frame and forcing a canvas update lets the new rows get their layout before
		// the scroll is reset to the top.
		yield return null;
		Canvas.ForceUpdateCanvases ();
		leaderboardsScroll.verticalNormalizedPosition = 0.999f;
		leaderboardsScroll.verticalScrollbar.value = 0.999f;
		leaderboardsScroll.vertical = true;

		Canvas.ForceUpdateCanvases ();

	}

	private void TimerExpired () {
		timerRefreshed = true;
		StartCoroutine(RequestData());
	}

	public void OnClaimRewardClicked () {
		claimButton.interactable = false;
		claimButton.image.color = inactiveClaimColor;
		// The popup cannot be dismissed while the claim is pending. OnFailedClaim allows it again.
		Singleton<PopupManager>.Instance.CanHide = false;
		// Sends the same clamped 3 - rewardIndex value used for the chest sprite.
		Singleton<DatabaseHandler>.Instance.SendChestRewardRequest (0, -1, (int)ChestType.challenge, Mathf.Clamp(3 - rewardIndex, 0, 3));
	}

	public void OnFailedClaim () {
		claimButton.interactable = true;
		claimButton.image.color = activeClaimColor;
		Singleton<PopupManager>.Instance.CanHide = true;
	}

	public void Hide () {

		leaderboardsScroll.gameObject.SetActive (false);
		timerContainer.SetActive (false);
		resultsContainer.SetActive(false);
		loading.gameObject.SetActive (false);
		// Stopping the coroutines keeps a pending request from turning the panels back on after
		// the leaderboard is hidden.
		StopAllCoroutines ();

	}

	public void ResetRequestTimer () {
		lastRequestStamp = DateTime.FromFileTime (0);
	}

	public void HideResults () {

		// The seen flag is saved before reloading, so RequestData shows the list instead of the
		// results again.
		Singleton<GameSettings>.Instance.saveData.showedChallengeResults = true;
		Singleton<GameSettings>.Instance.SaveAll ();

		resultsButton.gameObject.SetActive (false);
		timerContainer.SetActive (false);
		resultsContainer.SetActive (false);

		StartCoroutine (RequestData ());

	}
}
