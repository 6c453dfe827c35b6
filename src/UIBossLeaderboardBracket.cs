/*
 * Builds one tier bracket of the boss leaderboard. Init sets the tier header and the reward chest.
 * It then creates a row for each LeaderboardRecord, with alternating backgrounds. When it reaches
 * the local player's record, it stores that record on the area's playerBossRecord. If the boss
 * popup is the active popup, it also scrolls that popup to this bracket.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

public class UIBossLeaderboardBracket : MonoBehaviour {

	public Image headerImage;
	public Text headerTitle;
	public LayoutElement bracketElement;
	public LayoutElement scoresElement;
	public Transform scoreItemPrefab;
	public Image reward;
	public Material[] gradientMats;
	/// <summary>
	/// The Init parameter of the same name hides this list, so Init never adds to it.
	/// </summary>
	private List<UIBossLeaderboardItem> scores = new List<UIBossLeaderboardItem>();

	// Use this for initialization
	public void Init (int percentage, List<LeaderboardRecord> scores, int rewardIndex, int areaIndex) {
		GameSettings gameSettingsInstance = Singleton<GameSettings>.Instance;

		headerTitle.text = string.Format(ScriptLocalization.Get("bossLeaderboardTier"),percentage.ToString());

		if (scores.Count > 3) {
			// Past three rows, the scores area gets a fixed preferred height of 290.
			scoresElement.preferredHeight = 290;
		}

		// Reward parity picks the header gradient. For example, rewardIndex 3 gives 3 % 2 = 1 and
		// uses gradientMats[1]. At least two materials are needed.
		int colourIndex = rewardIndex % 2;

		headerImage.material = gradientMats[colourIndex];

		reward.sprite = Resources.Load (Functions.GetRewardChestSpriteNameByIndex(rewardIndex), typeof(Sprite)) as Sprite;

		// Striping starts with a background on the first row, then alternates: true, false,
		// true...
		bool bg = true;

		for (int i = 0; i < scores.Count; i++) {
			bool isPlayer = false;

			// Matches the record to the player by ID. The match is stored so the area keeps the
			// player's boss standing.
			if (scores[i].playerID == Singleton<GameSettings>.Instance.playerData.id ) {
				isPlayer = true;
				gameSettingsInstance.areas[areaIndex].playerBossRecord = scores[i];
				if( Singleton<PopupManager>.Instance.GetActualPopup is BossPopup){
					(Singleton<PopupManager>.Instance.GetActualPopup as BossPopup).ScrollToItem(this.GetComponent<RectTransform>());
				}
			}
				
			Transform scoreInst = Instantiate (scoreItemPrefab) as Transform;
			scoreInst.SetParent (scoresElement.transform);
			scoreInst.localScale = Vector3.one;
			UIBossLeaderboardItem item = scoreInst.GetComponent <UIBossLeaderboardItem> ();
			item.Init (scores[i].rank, scores[i].name, scores[i].score.ToString(), bg, isPlayer);
			bg = !bg;
		}
	}
}
