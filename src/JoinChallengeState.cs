/*
 * Shows the join screen for the main challenge, or a cooldown countdown with a paid skip when a
 * previous run has ended and the wait has not passed yet. RefreshUI works out the remaining wait
 * and the skip price and keeps it in currentSkipPrice. ButtonSkipWaiting then checks that price
 * against the player's coins before it sends the same join request that ButtonRequestJoin sends.
 */
using UnityEngine;
using UnityEngine.UI;

public class JoinChallengeState : AbstractChallengeState
{
	[Space]
	public Button joinButton;

	[Header("Graphics")]
	public GameObject joinContent;
	public GameObject waitingContent;
	public Text waitingCost;
	public Timer waitingTimer;
	private int currentSkipPrice = 0;

	public override void Show () {

		base.Show ();

		joinButton.interactable = true;

		RefreshUI ();
	}

	public void RefreshUI () {
	
		// Check if main challenge is waiting to start
		int seconds = myChallenge.data.endTime + Singleton<GameSettings>.Instance.globals.mainChallengeWaiting * 60 - Singleton<TimeManager>.Instance.ServerTime;

		if (myChallenge.data.startTime > 0 && myChallenge.data.endTime > 0 && seconds > 0) {

			joinContent.SetActive(false);
			waitingContent.SetActive(true);

			waitingTimer.Init(seconds, null, true, null, true);

			// The skip price scales with the share of the wait that is left, is rounded up to a
			// multiple of 10 and is at least 10. For example, a price of 100 with a 600 s wait and
			// 250 s left gives 41, then 50.
			currentSkipPrice = (int) (Singleton<GameSettings>.Instance.globals.mainChallengeSkipPrice * ((float)seconds/(float)(Singleton<GameSettings>.Instance.globals.mainChallengeWaiting * 60)));
			currentSkipPrice = 10 * ((currentSkipPrice + 9) / 10);
			currentSkipPrice = Mathf.Max(currentSkipPrice, 10);
			waitingCost.text = Functions.FormatToCurrency(currentSkipPrice);

		} else {
			joinContent.SetActive(true);
			waitingContent.SetActive(false);
		}
	}

	public void ButtonRequestJoin () {

		// The button stays disabled until the join request calls back, so a second tap cannot send
		// a second request.
		joinButton.interactable = false; 
		Singleton<DatabaseHandler>.Instance.RequestJoinChallenge ((int)myChallenge.data.type, -1, () => OnRequestFinished());

		IDSEventLogManager.instance.Challenge("2", "", "");
	}

	private void OnRequestFinished() {
		joinButton.interactable = true; 
	}

	public void ButtonSkipWaiting () 
	{
		// If the player cannot afford the skip, a "no money" sound plays, the popup closes and the
		// coin shop opens with a hint.
		if (currentSkipPrice > Singleton<GameSettings>.Instance.playerData.coins) {

			Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.noMoney);

			Singleton<PopupManager>.Instance.HideActualPopupByTappingElsewhere ();
			(Singleton<UIScreenController>.Instance.GetScreen (UIScreenType.Shop) as UIShop).SetCategory (ShopItemType.coin);
			Singleton<UIScreenController>.Instance.SwitchToScreen (UIScreenType.Shop);
			Singleton<TextMessage>.Instance.ShowMessage (I2.Loc.ScriptLocalization.Get("hintNoCoins"));

		} else {

			Singleton<DatabaseHandler>.Instance.RequestJoinChallenge ((int)myChallenge.data.type, -1, null);
			Analytics.Instance.logChallengeEvent("rebuy", "", currentSkipPrice);

		}

	}
}
