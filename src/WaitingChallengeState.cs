/*
 * Shows how many of the five player slots of a pending challenge are filled: yellow for joined
 * players and grey for open slots. Update blinks the next open slot once per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitingChallengeState : AbstractChallengeState
{
	public Text avgTime;

	[Header("Players")]
	[SerializeField]
	private Image[] playersImage;
	[SerializeField]
	private Sprite yellowPlayerImage;
	[SerializeField]
	private Sprite greyPlayerImage;

	public const int maxPlayersCount = 5;

	private int count;
	private float timer;

	public override void Show () {
		
		base.Show ();

		RefreshUI ();

	}

	private void SetActivePlayersCount () {

		for (int i = 0; i < maxPlayersCount; i++) {
			if (i < myChallenge.data.participants) {
				playersImage[i].sprite = yellowPlayerImage;
			} else {
				playersImage[i].sprite = greyPlayerImage;
			}
		}

		count = myChallenge.data.participants;
		avgTime.text = Functions.FormatToTime (Singleton<GameSettings>.Instance.challengeAvgTime, true, true);
	}

	void Update () {
		// Blinking runs only with 1 to 4 participants. For example, with 2 participants slot 2
		// toggles between yellow and grey every second while slots 0 and 1 stay yellow.
		if (count > 0 && count < maxPlayersCount) {
			timer += Time.deltaTime;
			if (timer > 1f) {
				timer = 0f;
				if (playersImage [count].sprite == yellowPlayerImage) {
					playersImage [count].sprite = greyPlayerImage;
				} else {
					playersImage [count].sprite = yellowPlayerImage;
				}
			}
		}
	}

	public void RefreshUI () {

		SetActivePlayersCount ();

	}
}
