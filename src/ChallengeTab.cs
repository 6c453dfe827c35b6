/*
 * Extends the base tab so that activating it shows its assigned challenge panel and deactivating
 * hides it, when one is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeTab : BaseTab
{
	public BaseChallenge challenge;

	private RectTransform rt;

	void Awake () 
	{
		rt = GetComponent<RectTransform> ();
	}

	public override void Activate () 
	{
		base.Activate ();

		if (challenge != null) {
			challenge.Show();
		}
	}

	public override void Deactivate () 
	{
		base.Deactivate ();

		if (challenge != null) {
			challenge.Hide();
		}

	}

}
