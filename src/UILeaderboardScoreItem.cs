/*
 * Fills one leaderboard row from a LeaderboardRecord: rank, name, score, count, rank change, badge
 * and picture. It then enlarges the top three rows and shows reward chests for the top four. The
 * local player's row is coloured yellow and shows their social picture only when the saved face
 * option is 1. Rows without a social ID show a rank-tier sprite chosen from experience or score.
 * Init only switches elements off or shifts them relative to where they are, and never restores
 * them, so calling it twice on one row compounds those changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILeaderboardScoreItem : MonoBehaviour {
	public Text rank;
	public Text rankImageText;
	public Text nickname;
	public Text score;
	public Text count;
	public Text rankDifference;
	public Text badgeNumber;
	public Image rankStatusUp;
	public Image rankStatusDown;
	public GameObject badge;
	public GameObject chestReward;
	public GameObject badgeReward;
	public Image chest;
	public Image horizontalLine;
	public Image picture;
	public RectTransform pictureRect;
	public RectTransform rankImageTextRect;
	public LayoutElement layoutElement;

	public Image cupImage;

	[Header("Resources")]
	public Sprite[] ranks;
	/// <summary>
	/// Cup sprites for ranks 1, 2 and 3 sit at indices 0 to 2.
	/// </summary>
	public Sprite[] cups;

	/// <summary>
	/// Each of the top three spots has its own font size, row height and picture size, and the
	/// values get smaller from first to third place.
	/// </summary>
	private int topSpotFontSize = 42; // rank
	private int topSpotLayoutHeight = 80;
	private int topSpotImageSize = 60;

	private int secondSpotFontSize = 38; // rank
	private int secondSpotLayoutHeight = 70;
	private int secondSpotImageSize = 55;

	private int thirdSpotFontSize = 34;// rank
	private int thirdSpotLayoutHeight = 65;
	private int thirdSpotImageSize = 50;

	public void Init(LeaderboardRecord data, bool separator = false) {
		rankStatusUp.enabled = false;
		rankStatusDown.enabled = false;
		rankDifference.enabled = false;

		// rank
		rank.text = "NO." + Functions.FormatToCurrency(data.rank);


		if (data.rank <= 3) {
			cupImage.sprite = cups[data.rank - 1];
			cupImage.gameObject.SetActive(true);
		} else {
			cupImage.gameObject.SetActive(false);
		}
		// name
		nickname.text = data.name.ToUpper();

		// score
		score.text = Functions.FormatToCurrency(data.score);

		// count or disable
		if (data.count > 0) {
			count.text = Functions.FormatToCurrency(data.count);
		} else {
			count.enabled = false;

			// With no count, the score text is moved to a fixed x of -68.
			Vector2 pos = score.rectTransform.anchoredPosition;
			pos.x = -68;
			score.rectTransform.anchoredPosition = pos;
		}

		// yellow color for my record
		if (data.playerID == GameSettings.Instance.playerData.id) {
			rank.color = score.color = nickname.color = Color.yellow;

			if (GameSettings.Instance.saveData.options.faceType == 1) {
				// A failed parse leaves fbID at 0, so the picture branch below falls back to the
				// rank sprite.
				long.TryParse(GameSettings.Instance.playerData.fbID, out data.fbID);
			} else {
				// Any other face option forces the rank sprite instead of the social picture.
				data.fbID = 0;
			}

		}

		// rank status
		if (data.rankDifference != 0 && data.rank > 3) {
			if (data.rankDifference > 0) {
				rankStatusUp.enabled = true;
			} else if (data.rankDifference < 0) {
				rankStatusDown.enabled = true;
			}

			rankDifference.text = Mathf.Clamp(Mathf.Abs(data.rankDifference), 0, 999).ToString();
			rankDifference.enabled = true;
		}

		// badge
		if (data.badge > 0) {
			badgeNumber.text = data.badge.ToString();
		} else {
			badge.SetActive(false);
		}

		if (separator) {
			horizontalLine.color = Color.white;
		}

		if (data.fbID > 0) {
			rankImageText.enabled = false;
			SocialManager.Instance.AssignPicture(picture, data.fbID);
		} else {
			// Experience chooses the tier when it is positive; otherwise the score is used.
			RankData rDat = GameSettings.Instance.GetRankDataFromExp(data.exp > 0 ? data.exp : data.score);

			rankImageText.text = rDat.rank.ToString();

			// Example: tier rank 25 fails the first two checks and gets ranks[2].
			if (rDat.rank < 10) {
				picture.sprite = ranks[0];
			} else if (rDat.rank < 20) {
				picture.sprite = ranks[1];
			} else if (rDat.rank < 30) {
				picture.sprite = ranks[2];
			} else if (rDat.rank < 40) {
				picture.sprite = ranks[3];
			} else {
				picture.sprite = ranks[4];
			}
		}

		// The chained assignment gives the rank, score and nickname texts one font size and one
		// auto-size maximum; only rank 1 also turns on the badge reward.
		if (data.rank == 1) {
			rank.fontSize =
			score.resizeTextMaxSize =
			score.fontSize =
			nickname.resizeTextMaxSize =
			nickname.fontSize =
			rank.resizeTextMaxSize =
			rank.resizeTextMaxSize =  topSpotFontSize;

			rankImageText.fontSize = 20;
			// The rank label moves left by 2 units from its current position.
			rankImageTextRect.anchoredPosition = new Vector2(rankImageTextRect.anchoredPosition.x - 2, rankImageTextRect.anchoredPosition.y);

			pictureRect.sizeDelta = new Vector2(topSpotImageSize, topSpotImageSize);
			layoutElement.preferredHeight = topSpotLayoutHeight;
			// The Unity object check skips the chest when it is unassigned or destroyed.
			if (chest) chest.rectTransform.sizeDelta = new Vector2(70, 70);
			if (badgeReward) {
				badgeReward.SetActive(true);
			}
		} else if (data.rank == 2) {
			rank.fontSize =
			score.resizeTextMaxSize =
			score.fontSize =
			nickname.resizeTextMaxSize =
			nickname.fontSize =
			rank.resizeTextMaxSize =
			rank.resizeTextMaxSize = secondSpotFontSize;

			rankImageText.fontSize = 20;
			rankImageTextRect.anchoredPosition = new Vector2(rankImageTextRect.anchoredPosition.x - 2, rankImageTextRect.anchoredPosition.y);

			pictureRect.sizeDelta = new Vector2(secondSpotImageSize, secondSpotImageSize);
			layoutElement.preferredHeight = secondSpotLayoutHeight;
			if (chest) chest.rectTransform.sizeDelta = new Vector2(60, 60);
		} else if (data.rank == 3) {
			rank.fontSize =
			score.resizeTextMaxSize =
			score.fontSize =
			nickname.resizeTextMaxSize =
			nickname.fontSize =
			rank.resizeTextMaxSize =
			rank.resizeTextMaxSize = thirdSpotFontSize;

			rankImageText.fontSize = 18;
			rankImageTextRect.anchoredPosition = new Vector2(rankImageTextRect.anchoredPosition.x - 1, rankImageTextRect.anchoredPosition.y);

			pictureRect.sizeDelta = new Vector2(thirdSpotImageSize, thirdSpotImageSize);
			layoutElement.preferredHeight = thirdSpotLayoutHeight;
			if (chest) chest.rectTransform.sizeDelta = new Vector2(55, 55);
		} else if (data.rank == 4 && chest) {
			chest.rectTransform.sizeDelta = new Vector2(55, 55);
		}

		if (data.rank < 5 && chest) {
			chest.enabled = true;
			// The sprite index is 4 minus rank, so rank 1 loads index 3 and rank 4 loads index 0.
			chest.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(4 - data.rank), typeof(Sprite)) as Sprite;
		}

	}
}
