/*
 * Displays one leaderboard row: position, character icon, name and points. Initialize copies the
 * data, colours the local player's row yellow and calls RefreshUI. RefreshUI loads the icon only
 * once unless asked to reload, and then writes the texts in the current colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour 
{
	[System.Serializable]
	public struct LeaderboardEntryData 
	{
		public int pos;
		public int playerID;
		public int charID;
		public string name;
		public int points;
	}

	public LeaderboardEntryData data = new LeaderboardEntryData ();

	[Header("Graphics")]
	public Text posText;
	public Image charImage;
	public Text nameText;
	public Text pointsText;
	public Image horizontalLine;

	public Color textColor = Color.white;

	private bool spriteInitialized = false;

	public void Initialize (LeaderboardEntryData _data, bool showLine = true) 
	{

		data.pos = _data.pos;
		data.charID = _data.charID;
		data.name = _data.name;
		data.points = _data.points;
		data.playerID = _data.playerID;

		horizontalLine.enabled = showLine;

		if (_data.playerID == Singleton<GameSettings>.Instance.playerData.id) {
			textColor = Color.yellow;
		}

		RefreshUI ();

	}

	public void RefreshUI (bool reloadSprite = false) 
	{
		if (!spriteInitialized || reloadSprite) {

			Sprite sprite = null;
			if (data.charID > -1) {
				// The icon name is "icon_" plus the lowercased second segment of the unit prefab
				// path, so "Units/Knight" becomes "icon_knight". A charID of -1 or lower uses the
				// unknown icon instead.
				sprite = Resources.Load ("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab (data.charID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
			} else {
				sprite = Resources.Load ("Icon_Unknown", typeof(Sprite)) as Sprite;
			}			
			charImage.sprite = sprite;
			spriteInitialized = true;
		}

		// The position gets a trailing dot, so 3 shows as "3.".
		posText.text = data.pos.ToString () + ".";
		nameText.text = data.name;
		pointsText.text = Functions.FormatToCurrency (data.points);

		// The position, name and points texts are all recoloured on every refresh, so a colour set
		// before the call is applied.
		Text[] uiTextItems = new Text[3] { posText, nameText, pointsText };
		foreach (var item in uiTextItems) {
			item.color = textColor;
		}

	}

}
