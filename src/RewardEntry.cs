/*
 * Displays one reward row. Initialize copies the coin, gem, key and experience amounts and
 * refreshes the view. The coin, gem and experience items are visible only for amounts above zero,
 * and the keys item is always hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardEntry : MonoBehaviour 
{
	[System.Serializable]
	public struct RewardEntryData 
	{
		public int rank;
		public int coins;
		public int gems;
		public int keys;
		public int exp;
	}

	public RewardEntryData data = new RewardEntryData ();

	[Header("References")]
	public GameObject coinsGo;
	public GameObject gemsGo;
	public GameObject keysGo;
	public GameObject expGo;

	[Header("Graphics")]
	public Text rewardText;
	public Text coinsText;
	public Text gemsText;
	public Text keysText;
	public Text expText;

	public void Initialize (RewardEntryData _data) 
	{

		data.coins = _data.coins;
		data.gems = _data.gems;
		data.keys = _data.keys;
		data.exp = _data.exp;

		RefreshUI ();

	}

	public void RefreshUI () 
	{
		coinsText.text = data.coins.ToString ();
		gemsText.text = data.gems.ToString ();
		keysText.text = data.keys.ToString ();
		expText.text = data.exp.ToString ();

		coinsGo.SetActive (data.coins > 0);
		gemsGo.SetActive (data.gems > 0);
		keysGo.SetActive (false);
		expGo.SetActive (data.exp > 0);

	}
}
