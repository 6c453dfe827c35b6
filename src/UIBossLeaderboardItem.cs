/*
 * Displays one leaderboard row, with the rank followed by a dot, the upper-case name and the
 * score. Striped rows get a background. The local player's row always gets a background, painted
 * yellow with black text.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIBossLeaderboardItem : MonoBehaviour {

	public Image background;
	public Text rank;
	public Text name;
	public Text score;

	// Use this for initialization
	public void Init (int rank, string name, string score, bool bg, bool isPlayer) {
		// Rank 7 becomes "7.".
		this.rank.text = rank.ToString()+".";
		this.name.text = name.ToUpper();
		this.score.text = score;
		// The player's row shows a background even on an unstriped row. Colours are only changed
		// for the player, so other rows keep the prefab's colours.
		if (bg || isPlayer) {
			background.enabled = true;
			if (isPlayer) {
				background.color = Color.yellow;
				this.rank.color = Color.black;
				this.name.color = Color.black;
				this.score.color = Color.black;
			}
		} else {
			background.enabled = false;
		}
	}
}
