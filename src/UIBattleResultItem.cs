/*
 * Fills one row of the battle results list from an AttackResult. Init sets the opponent's name,
 * level, picture, the win or loss styling, an optional consumables reward and the revenge button.
 * doRevenge uses the stored result to hide the results popup. It then selects the battle's area
 * and tournament and opens the tournament list there.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using I2.Loc;

public class UIBattleResultItem : MonoBehaviour {
	// UI Components
	public GameObject AABtnRevenge;
	public Image background;
	public Image areaIcon;
	public Text areaText;
	public Image resultIconBG;
	public Image[] resultIcons;
	public int opponentCharID;
	public Text opponentName;
	public Text opponentLevel;
	public Image opponentImage;
	public GameObject exp;
	public Transform consumablesContainer;
	public Transform consumablePrefab;
	// Colors
	Color defeatColor = new Color(0.8862745f,0.27058825f,0.16470589f, 1);
	Color defendedColor = new Color(0.5254902f,0.74509805f,0.3137255f, 1);
	// Data
	int areaIndex;
	int tourneyIndex;

	/// <summary>
	/// Kept from Init so doRevenge knows which area and tournament to open.
	/// </summary>
	AttackResult result;

	public void Init(AttackResult ar, bool bg){
		result = ar;
		// A tie counts as defended, because only a strictly lower own score is a defeat.
		bool defeated = ar.myScore < ar.opponentScore;
		areaIndex = ar.areaID;
		tourneyIndex = ar.tournamentID;
		opponentCharID = ar.opponentCharID;
		opponentName.text = ar.opponentName.ToUpper ();
		opponentLevel.text = string.Format (ScriptLocalization.Get ("levelTitle"), ar.opponentLevel.ToString ()); 
		areaText.text = areaIndex.ToString ();
		// A positive social ID wins over the character ID. A negative character ID means the
		// unknown icon.
		if (ar.opponentFBID > 0) {
			Singleton<SocialManager>.Instance.AssignPicture (opponentImage, ar.opponentFBID);
		} else if (opponentCharID < 0) {
			opponentImage.sprite = (Sprite)UnityEngine.Resources.Load ("Icon_Unknown", typeof(Sprite));
		} else {
			// The sprite name comes from the second segment of the unit's prefab path. For
			// example, "Units/Knight" gives "icon_knight". The path must contain a '/'.
			opponentImage.sprite = (Sprite)UnityEngine.Resources.Load ("icon_" + Singleton<GameSettings>.Instance.GetUnitPrefab (opponentCharID).Split ('/') [1].ToLower (), typeof(Sprite));
		}
		if (defeated) {
			resultIconBG.color = defeatColor;
			// resultIcons[0] marks a defeat and resultIcons[1] marks a successful defence.
			resultIcons [0].enabled = true;
			resultIcons [1].enabled = false;
			// Exp is only switched off here. On a defended row it keeps whatever state the prefab
			// had.
			exp.SetActive (false);
		} else {
			resultIconBG.color = defendedColor;
			resultIcons [0].enabled = false;
			resultIcons [1].enabled = true;
		}
		if (bg) {
			background.enabled = true;
		} else {
			background.enabled = false;
		}
		if (ar.consumables.Length > 0) {
			int consumablesReward = 0;
			// A non-numeric string parses to 0, and so does zero or below, and then no consumable
			// item is added.
			int.TryParse (ar.consumables, out consumablesReward);
			if (consumablesReward > 0) {
				Transform go = Instantiate (consumablePrefab) as Transform;
				go.SetParent (consumablesContainer);
				go.localScale = Vector3.one;
				UIConsumableItem item = go.GetComponent <UIConsumableItem> ();
				item.Init (consumablesReward);
			}
		}

		// The revenge button shows only for a defeat that has not been avenged yet. A null button
		// is skipped in both branches.
		if(defeated && AABtnRevenge != null && !result.isRevenge){
			AABtnRevenge.SetActive(true);
		}else if(AABtnRevenge != null){
			AABtnRevenge.SetActive(false);
		}
	}
	public void doRevenge(){
		// Init checks this flag, so a row built again from the same result keeps the button
		// hidden.
		result.isRevenge = true;
		AABtnRevenge.SetActive(false);
		Singleton<PopupManager>.Instance.battleResultsPopup.Hide ();
		Singleton<GameSettings> .Instance.SelectArea(result.areaID);
		Singleton<GameSettings> .Instance.SelectTournament (result.tournamentID);
		Singleton<PopupManager> .Instance.ShowTournamentListPopup (result.areaID, result.tournamentID);
	}
	void onTournamentListPopupBack(){
		return;
	}
}
