/*
 * Drives a skin picker for one unit. It instantiates the unit's prefab, moves each skin object
 * under a display parent, and lets arrow buttons step through the skins. Init, the arrows and
 * purchases all run the same sequence: rebuild the models, show the current index, then refresh
 * the worn, owned or locked marker. A locked skin's buy button checks the player's coins or gems,
 * then opens a skin popup. Confirming that popup equips the skin through OnClickWear, which saves
 * the choice and informs the parent screen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CharacterSkins : MonoBehaviour {

	public Text skinName;
	public Transform modelParent;
	public Material modelMaterial;
	public RuntimeAnimatorController idleController;
	public RuntimeAnimatorController idleSkinnyController;

	public List<Transform> models = new List<Transform>();
	/// <summary>
	/// Needs at least three entries: 0 marks the equipped skin, 1 an owned but unequipped skin, and
	/// 2 a locked skin with its price.
	/// </summary>
	public GameObject[] wearStates;

	[HideInInspector]
	public AnimationClip[] comboClips = new AnimationClip[2];

	public GameObject leftBtn;
	public GameObject rightBtn;

	public Text LockGoText;
	public GameObject lockGOCoin;
	public GameObject lockGOGem;
	public Button lockBuyButton;



	public bool isInPopup;

	UnitData unitData;
	int curSkinIndex = 0;
	public CharactersScreen parentScreen;

	CharacterIdleManager myIdleManager;


	/// <summary>
	/// Starts on the equipped skin with both arrows visible. updateModel must run before SetSkin,
	/// because SetSkin indexes the models list that updateModel fills.
	/// </summary>
	public void Init(UnitData data, CharactersScreen screen)
	{
		unitData = data;
		parentScreen = screen;
		rightBtn.SetActive(true);
		leftBtn.SetActive(true);

		curSkinIndex = unitData.skinIndex;
		updateModel();
		SetSkin(curSkinIndex);
		UpdateWearState();
	}

	public void UpdateWearState()
	{
		for(int i = 0; i < wearStates.Length; i++)
		{
			wearStates[i].gameObject.SetActive(false);
		}
		// When HadUnitybyID returns false, no marker is shown, since every marker was hidden
		// above.
		if (Singleton<GameSettings>.Instance.HadUnitybyID(unitData.uniqueID)) {
			if (curSkinIndex == unitData.skinIndex) {
				wearStates [0].SetActive (true);
			} else if (unitData.unlockedSkins != null && unitData.unlockedSkins.Contains (curSkinIndex)) {
				wearStates [1].SetActive (true);
			} else {
				wearStates [2].SetActive (true);
				CharacterSkin thseSkinInfo = Singleton<GameSettings> .Instance.GetCharacterSkinInfo (curSkinIndex, unitData.uniqueID);
				// A skin with any gem price is sold for gems. Only a zero gem price falls back to
				// the coin price.
				if (thseSkinInfo.gems > 0) {
					setPrice (2, thseSkinInfo.gems);
				} else {
					setPrice (1, thseSkinInfo.coins);
				}

			}
		}
	}

	private void setPrice(int type, int price)
	{
		if (type == 1) {
			lockGOCoin.SetActive (true);
			lockGOGem.SetActive (false);
		} else {
			lockGOCoin.SetActive (false);
			lockGOGem.SetActive (true);
		}
		LockGoText.text = "x" + price.ToString ();
		// This runs each time a locked skin is shown, so clearing first keeps a single purchase
		// handler on the button. The lambda captures this skin's price and currency type (1 is
		// coins, anything else gems).
		this.lockBuyButton.onClick.RemoveAllListeners ();
		this.lockBuyButton.onClick.AddListener (() => {
			ShowUnlockSkin(price, type);
		});
	}

	void ShowUnlockSkin(int price, int currencyType)
	{
		// When the balance is short, a free gems popup is offered only while the day's failure
		// count is below its cap and a rewarded ad is ready. The hint message is shown either way
		// before returning.
		if (currencyType == 1 &&  Singleton<GameSettings>.Instance.playerData.coins < price) {
			Debug.LogError ("not enought currency ");
			if (FreeItemSpawner.GetCurrentDateClickCount (FreeItemSpawner.Key_FailCoinsCount) < FreeItemSpawner.maxFailCoinsCount) {
				if (Singleton<AdsController>.Instance.IsRewardedAdsReady (AdsController.VideoReward.diamondMulti)) {
					Singleton<PopupManager>.Instance.ShowFreeGemsPopup (4);
				}
			}
			Singleton<TextMessage>.Instance.ShowMessage (I2.Loc.ScriptLocalization.Get ("hintNoCoins"));
			return;
		} else if (currencyType == 2 && Singleton<GameSettings>.Instance.playerData.gems < price) {
			Debug.LogError ("not enought currency ");
			if (FreeItemSpawner.GetCurrentDateClickCount (FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount) {
				if (Singleton<AdsController>.Instance.IsRewardedAdsReady (AdsController.VideoReward.diamondMulti)) {
					Singleton<PopupManager>.Instance.ShowFreeGemsPopup (3);
				}
			}
			Singleton<TextMessage>.Instance.ShowMessage (I2.Loc.ScriptLocalization.Get ("hintNoGems"));
			return;
		} else {
			// The popup's callback equips the previewed skin. The shop event below is logged when
			// the popup opens, not when the callback runs.
			Singleton<PopupManager>.Instance.ShowSkinPopup (curSkinIndex, unitData.uniqueID, models [curSkinIndex], () => {
				Dictionary<string,string> dic = new Dictionary<string, string>();
				dic.Add("eid","1");
				if(currencyType == 1){
					dic.Add("coins",price.ToString());
					dic.Add("gems","0");
				}else{
					dic.Add("coins","0");
					dic.Add("gems",price.ToString());
				}
				this.OnClickWear ();

			});
			IDSEventLogManager.instance.Shop("Skin_buy", "2", unitData.uniqueID.ToString());
		}

	}

	/// <summary>
	/// Saves through DatabaseHandler and GameSettings, then sets unitData.skinIndex before
	/// UpdateWearState so the previewed skin now shows marker 0.
	/// </summary>
	public void OnClickWear()
	{

		Singleton<DatabaseHandler>.Instance.RequestSkinUpdate(unitData.uniqueID, curSkinIndex);
		
		Singleton<GameSettings>.Instance.SetUnitSkin(unitData.uniqueID, curSkinIndex);

		unitData.skinIndex = curSkinIndex;
		UpdateWearState();

		parentScreen.SetSkin(unitData.skinIndex, unitData);
	}

	public void updateModel()
	{
		var model = (Transform)Resources.Load("Units/" + unitData.prefab, typeof(Transform));
		if (model == null)
		{
			model = (Transform)Resources.Load("Units/Medium/Jordan", typeof(Transform));
			Debug.LogError(unitData.prefab + " model cannot be loaded. Please check if it exists. (Using Jordan instead)");
		}
		

		// Every call rebuilds the models: old children of modelParent are destroyed and the list
		// is cleared, so the check below always passes.
		if(models.Count > 0)
		{
			for (int i = modelParent.childCount - 1; i >= 0; --i)
			{
				Destroy(modelParent.GetChild(i).gameObject);
			}
			models.Clear();
		}

		if (models.Count == 0)
		{	
			var unit = (Transform)Instantiate(model, Vector3.zero, Quaternion.identity);
			BaseUnit baseUnit = unit.GetComponent<BaseUnit>();

			int layer = 5;

			if(isInPopup)
				layer = LayerMask.NameToLayer("PopUps");

			// Each skin parent is moved out of the spawned unit with its local transform kept and
			// given its own animator and idle manager. They are collected in order, so skin index
			// i is skinParents[i].
			for (int i = 0; i < baseUnit.skinParents.Length; i++)
			{
				Transform t = baseUnit.skinParents[i].transform;
				t.SetParent(modelParent, false);
				t.gameObject.AddComponent<Animator>();
				t.gameObject.AddComponent<DummyComboReceiver>();
				t.gameObject.AddComponent<CharacterIdleManager>();
				Functions.SetLayerRecursive(t, layer);

				models.Add(t);
			}

			comboClips[0] = baseUnit.combos.comboClips[0];
			comboClips[1] = baseUnit.combos.comboClips[1];
			// Only the unit root is destroyed. The skin objects survive because they were
			// reparented under modelParent above.
			Destroy(baseUnit.gameObject);
		}

	}

	public void SetSkin(int index)
	{
		skinName.text = string.Format(I2.Loc.ScriptLocalization.Get("buttonSkin"), (index + 1).ToString());

		for(int i = 0; i < models.Count; i++)
		{
			models[i].gameObject.SetActive(false);
		}

		// An out-of-range index falls back to the first skin, though the label above keeps the
		// requested number.
		if(index >= models.Count)
			index = 0;

		models[index].gameObject.SetActive(true);

		myIdleManager = models[index].GetComponent<CharacterIdleManager>();
		if(unitData.uniqueID < 200){
			myIdleManager.SetController(idleSkinnyController);
			myIdleManager.SetSkinnyType();
		}
		else{
			myIdleManager.SetController(idleController);
		}
		myIdleManager.SetActive(true);
	}

	public void OnClickPre()
	{
		if(curSkinIndex <= 0)
		{
			curSkinIndex = 0;
			leftBtn.SetActive(false);
		}else{
			curSkinIndex--;
			rightBtn.SetActive(true);
		}
		updateModel();
		SetSkin(curSkinIndex);
		UpdateWearState();
	}

	public void OnClickNext()
	{
		// With three models, a click at index 2 stays on 2 and hides the right arrow. A step
		// forward re-shows the left arrow.
		if(curSkinIndex >= models.Count - 1)
		{
			curSkinIndex = models.Count - 1;
			rightBtn.SetActive(false);
		}else{
			curSkinIndex++;
			leftBtn.SetActive(true);
		}
		updateModel();
		SetSkin(curSkinIndex);
		UpdateWearState();
	}
}
