/*
 * Extends the base tab so that activating it shows the challenge leaderboard and deactivating
 * hides it, when one is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardTab : BaseTab
{
	public LeaderboardChallenge leaderboard;

	private RectTransform rt;

	void Awake () 
	{
		rt = GetComponent<RectTransform> ();
	}

	public override void Activate () 
	{
		base.Activate ();

		if (leaderboard != null) {
			leaderboard.Show ();
		}
	}

	public override void Deactivate () 
	{
		base.Deactivate ();

		if (leaderboard != null) {
			leaderboard.Hide ();
		}

	}

}
