/*
 * Builds and drives the character browser screen, where the player views units, inspects their
 * model, properties and skins, and picks the unit used for PK battles. Show resets state, rebuilds
 * the card list through ShowCards and SortCharacter, then selects a card through
 * SelectedCharacterChange, which refreshes the name, rarity colours, 3D model, skin button and
 * select-button state. The static fields selectedCategory, SelectedCharacter, setScrollIndex and
 * CurFromType keep values across visits and let other screens preset the scroll target or the
 * return path. The list order in sortCharacters matches the child order under characterContent, so
 * an index means the same unit in both. During one tutorial step, coroutines highlight a card and
 * then the select button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CharactersScreen : UIScreen
{
	public GameObject characterScroll;
	public GameObject characterContent;
	public GameObject characterCardPefab;
	public Image[] NavBarItems;
	public Sprite[] selectedNavBarSprite;
	public Sprite[] unselectedNavbarSprite;
	public UnitMenuSettings unitInfo;
	[Header ("Battlle State")]
	public GameObject selectBtn;
	public GameObject selectedObj;
	public Text unitNameText;
	public RarityIcon[] rarityIcon;
	public Image nameBackground;
	[Header("Model references")]
	public Transform modelParent;
	public Material modelMaterial;
	private CharacterIdleManager myIdleManager;
	public RuntimeAnimatorController idleController;
	public RuntimeAnimatorController idleSkinnyController;
	public List<Transform> models = new List<Transform> ();
	[HideInInspector]
	public AnimationClip[] comboClips = new AnimationClip[2];
	[Header ("Property")]
	public Button propertyBtn;
	public Button skinBtn;
    public CharacterSkins characterSkins;
    public CharacterProperty characterProperty;
	public GameObject GOTips;
	public static int selectedCategory;
	public UIScreen lastScreen;

	public enum FromType
	{
		None,
		FriendBattle
	}
	public static FromType CurFromType;

	UnityEngine.UI.ScrollRect _scrollRectChar;

	public UnityEngine.UI.ScrollRect ScrollRectChar
	{
		get{ 
			if (_scrollRectChar == null) {
				// Looked up once on first use and cached for later reads.
				_scrollRectChar = characterScroll.GetComponent<UnityEngine.UI.ScrollRect> ();
			}

			return _scrollRectChar;
		}
	}

	Card_CharaterInfo _scrollToCard;
	public Card_CharaterInfo ScrollToCard {
		get{ 
			return _scrollToCard;
		}
	}

	int _scrollToIndex;
	public int ScrollToIndex
	{
		get { 
			return _scrollToIndex;
		}
	}

	/// <summary>
	/// A unit uniqueID that Show consumes once and then resets to -1, so the next visit does not
	/// scroll again.
	/// </summary>
	public static int setScrollIndex = -1;

	public static int SelectedCharacter = -1;

	List<UnitData> sortCharacters = new List<UnitData>();
	List<Card_CharaterInfo> goCardsInfos = new List<Card_CharaterInfo>();

	// Whether this Screen is In PopUpCanvas
	[HideInInspector]
	public bool isInPopup = false;


	public override void Show(){
		base.Show ();
		// Coming back from the shop keeps the earlier return target, so the back button does not
		// lead into the shop.
		if (Singleton<UIScreenController>.Instance.lastScreen.screenType != UIScreenType.Shop)
		{
			lastScreen = Singleton<UIScreenController>.Instance.lastScreen;
		}
		Singleton<CurrencyBar>.Instance.SetVisibility (true, false);

		_scrollToCard = null;
		_scrollToIndex = -1;

		// Reset to First Char
		SelectedCharacter = 0;
		// Refreseh Panel to Property Mode
		characterProperty.gameObject.SetActive (true);
		characterSkins.gameObject.SetActive (false);

		for(int i=0;i<NavBarItems.Length;i++)
		{
			// Every nav item is reset before the active category is highlighted, so only one item
			// shows the selected sprite.
			NavBarItems [i].sprite = unselectedNavbarSprite [i];
		}
		NavBarItems [selectedCategory].sprite = selectedNavBarSprite [selectedCategory];
		ShowCards ();

		RectTransform rect = characterContent.GetComponent<RectTransform> ();
		// Puts the card list back at its top before any scroll to a specific card.
		rect.anchoredPosition = new Vector2 (0, 0);

		Singleton<CurrencyBar>.Instance.SetBackButtonAction(OnBackClicked);

		if (SelectedCharacter == -1) {
			SelectedCharacterChange (0);
		} else {
			// SelectedCharacter was just set to 0, so force is needed here to refresh card 0 even
			// though the index did not change.
			SelectedCharacterChange (SelectedCharacter, true);
		}
		//test character Pk guidance.
		IDSEventLog.OutGame("Character_Page");
		checkGuide_CharClick();
		if (setScrollIndex !=-1)
		{
			SelectCharacter(setScrollIndex);
			setScrollIndex = -1;
		}
	}

	public void OnClickSkinBtn(){
		characterProperty.gameObject.SetActive (false);
		characterSkins.gameObject.SetActive (true);
		characterSkins.Init (sortCharacters[SelectedCharacter], this);
	}

	public void OnClickPropertyBtn(){
		characterProperty.gameObject.SetActive (true);
		characterSkins.gameObject.SetActive (false);
		characterProperty.Init (sortCharacters[SelectedCharacter], this);
	}

	public void OnClickSelectBtn()
	{
		// Only in the tutorial step where a new role is chosen, picking a unit ends that step and
		// moves the tutorial on to the battle button.
		if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.SecondRankPK
			&& Singleton<NewTutorialManager>.Instance.SecondRankPKState == SecondRankPKState.ChooseNewRole)
		{
			Singleton<NewTutorialManager>.Instance.MainGuideStateFinish(NewTutorialState.SecondRankPK);
			Singleton<NewTutorialManager>.Instance.SecondRankPKState = SecondRankPKState.ClickBattleButton;
			IDSEventLogManager.instance.Tutorial("MugameS_Choice_clmn_02", "", "");
		}

		UnitData data = sortCharacters[SelectedCharacter];

		// The chosen unit becomes the PK unit, which also moves it to the top of the "all" list
		// the next time it is sorted.
		Singleton<GameSettings>.Instance.SelectedPKUniqueID = data.uniqueID;
		OnBackClicked ();
	}

	void checkGuide_CharClick()
	{
		if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.SecondRankPK
			&& Singleton<NewTutorialManager>.Instance.SecondRankPKState == SecondRankPKState.ChooseNewRole)
		{
			//test character Pk guidance.
			var gochar = 	ScrollToCharactorId(101);
			// ScrollToCharactorId has already set ScrollToCard, which the coroutine reads after
			// its delay.
			StartCoroutine(startGuide_SelectChar());
		}
	}

	IEnumerator startGuide_SelectChar()
	{
		// The short wait gives the list time to lay out before the card's transform is used to
		// place the guide.
		yield return new WaitForSeconds(0.3f);
		var selectChar = ScrollToCard;
		if (selectChar == null)
			yield break;

		Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
		Singleton<NewGuideManagerCanvas>.Instance.SetGuideOffset(new Vector3(3f, -0.5f, 0));
		Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(selectChar.transform, GuideOverType.Button);
		Singleton<NewGuideManagerCanvas>.Instance.StartGuide();
		// After the card is clicked, the tutorial goes on to highlight the select button.
		Singleton<NewGuideManagerCanvas>.Instance.event_BtnClickAction += NewGuideManagerCanvas_Instance_event_BtnClickAction;
	}

	private void NewGuideManagerCanvas_Instance_event_BtnClickAction()
	{
		if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.SecondRankPK
			&& Singleton<NewTutorialManager>.Instance.SecondRankPKState == SecondRankPKState.ChooseNewRole)
		{
			StartCoroutine(startGuide_ClickBattle());
			IDSEventLogManager.instance.Tutorial("MugameS_Choice_clmn_01", "", "");
		}

	}

	IEnumerator startGuide_ClickBattle()
	{
		// Waiting until the end of the frame lets the click on the card finish before the next
		// guide starts.
		yield return new WaitForEndOfFrame();
		
		Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
		Singleton<NewGuideManagerCanvas>.Instance.SetGuideOffset(new Vector3(1.5f, -0.5f, 0));
		Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(selectBtn, GuideOverType.Button);
		Singleton<NewGuideManagerCanvas>.Instance.StartGuide();

	}
	public void UpdateCharacterInfo()
	{
		UnitData ud = sortCharacters [SelectedCharacter];

		InitBaseProperty (ud);
		// InitModel must run before InitSkin, because InitSkin decides from models.Count whether
		// the unit has more than one skin.
		InitModel (ud);
		InitSkin (ud);
		InitBattleState (ud);
		characterProperty.Init (ud,this);
		characterSkins.Init (ud, this);

	}

	public void InitSkin(UnitData unitData)
	{
		// One model per skin, so the skin panel is offered only when the unit has at least two
		// skins; otherwise the property panel is forced back on.
		if (models.Count > 1) {
			skinBtn.gameObject.SetActive (true);
		} else {
			skinBtn.gameObject.SetActive (false);

			characterSkins.gameObject.SetActive (false);
			characterProperty.gameObject.SetActive (true);
		}
	}

	public void InitModel(UnitData unitData)
	{
		Transform model = (Transform)Resources.Load ("Units/"+unitData.prefab, typeof(Transform));
		if (model == null) {
			// If the unit's prefab is missing, a fixed prefab is loaded in its place and an error
			// is logged, so the screen still shows a model.
			model = (Transform)Resources.Load ("Units/Medium/Jordan", typeof(Transform));
			Debug.LogError (unitData.prefab+" model cannot be loaded. Please check if it exists. (Using Jordan instead)");
		}

		if (models.Count >0)
		{
			// Children are destroyed from last to first, so the indices still to visit are not
			// affected.
			for(int i = modelParent.childCount-1;i >= 0;i --)
			{
				Destroy(modelParent.GetChild(i).gameObject);
			}
			models.Clear ();
		}

		if (models.Count == 0) {
			Transform trans = Instantiate (model, Vector3.zero, Quaternion.identity) as Transform;
			BaseUnit baseUnit = trans.GetComponent<BaseUnit> ();
			int tmpLayer = 5;
			if (isInPopup)
			{
				// When the screen sits in a popup canvas, the model goes on the "PopUps" layer so
				// that canvas's camera renders it.
				tmpLayer = LayerMask.NameToLayer("PopUps");
			}
			for(int i = 0 ; i < baseUnit.skinParents.Length;i ++)
			{
					Transform obj = baseUnit.skinParents[i].transform;
					// Each skin root is moved out of the loaded instance and under modelParent,
					// and gets its own Animator, combo receiver and idle manager; its position in
					// models becomes its skin index.
					obj.SetParent(modelParent, false);
					obj.gameObject.AddComponent<Animator>();
					obj.gameObject.AddComponent<DummyComboReceiver>();
					obj.gameObject.AddComponent<CharacterIdleManager>();
					Functions.SetLayerRecursive(obj, tmpLayer);
					models.Add (obj);
				}
				
				comboClips[0] = baseUnit.combos.comboClips[0];
				comboClips[1] = baseUnit.combos.comboClips[1];
				// The combo clips are copied first, because the rest of the loaded instance, with
				// its BaseUnit, is destroyed here.
				Destroy(baseUnit.gameObject);
		}

		SetSkin (unitData.skinIndex, unitData);
	}

	public void SetSkin(int index, UnitData unitData)
	{
		for (int i = 0; i < models.Count; i++) {
			models [i].gameObject.SetActive (false);
		}

		// A skin index past the loaded models falls back to the first skin.
		if (index >= models.Count)
			index = 0;
		
		models [index].gameObject.SetActive (true);
		myIdleManager = models [index].gameObject.GetComponent<CharacterIdleManager> ();
		// Units with a uniqueID below 200 get the skinny idle controller and skinny mode; all
		// others get the standard controller.
		if (unitData.uniqueID < 200) {
			myIdleManager.SetController (idleSkinnyController);
			myIdleManager.SetSkinnyType ();
		} else {
			myIdleManager.SetController (idleController);
		}
		myIdleManager.SetActive (true);
	}

	public void InitBaseProperty (UnitData unitData)
	{
		unitNameText.text = unitData.unitName.ToUpper();

		for (int i = 0; i < rarityIcon.Length; i++) {
			rarityIcon [i].SetRarityIcon ((int)unitData.unitRarity, true);
		}

		// Common keeps black text on a light background, Rare gets a yellow background, Epic gets
		// white text on a magenta background, and any other rarity keeps the defaults.
		Color nameColor = Color.black;
		Color bgColor = new Color (240f/255f, 249f/255f, 254f/255f);
		switch (unitData.unitRarity) {
		case Rarity.Common:
			break;
		case Rarity.Rare:
			bgColor = new Color (1f, 231f/255f, 39f/255f);
			break;
		case Rarity.Epic:
			nameColor = Color.white;
			bgColor = new Color (207f/255f, 86f/255f, 160f/255f);
			break;
		}
		unitNameText.color = nameColor;
		nameBackground.color = bgColor;
	}

	/// <summary>
	/// Inits the state of the battle.
	/// </summary>
	/// <param name="unitData">Unit data.</param>
	public void InitBattleState(UnitData unitData)
	{
		selectBtn.SetActive (false);
		selectedObj.SetActive (false);
		// The current PK unit shows the "selected" marker instead of the select button.
		if (Singleton<GameSettings>.Instance.GetUnitData (Singleton<GameSettings>.Instance.SelectedPKUniqueID).uniqueID == unitData.uniqueID)
		{
			selectedObj.SetActive (true);
		}
		else
		{
			var allUnitData = Singleton<GameSettings>.Instance.unitsData;
			var allSaveUnitData = Singleton<GameSettings>.Instance.saveData.units;
			for (int i = 0; i < allUnitData.Length; i ++)
			{
				if (allUnitData [i].uniqueID == unitData.uniqueID)
				{
					// Save entries are matched to unit data by array position, so units past the
					// end of the save array never get the select button.
					if (Functions.IsIndexValid (allSaveUnitData, i))
					{
						// The unit with ID 100 is never selectable; any other unit is selectable
						// if its save entry is unlocked, it has cards, or its level is above 1.
						if (allUnitData [i].uniqueID != 100 && 
						    (allSaveUnitData [i].unlocked || allUnitData [i].cards > 0 || allUnitData [i].Level > 1))
						{
							selectBtn.SetActive (true);
						}
					}

					break;
				}
			}
		}
	}

	public void SelectedCharacterChange (int index, bool force = false)
	{
		if ((SelectedCharacter == index) && !force)
			return;

		// The previous card is deselected only if it still exists under characterContent, which
		// protects against an index left over from a longer list.
		if (SelectedCharacter >= 0 && characterContent.transform.childCount > SelectedCharacter) {
			characterContent.transform.GetChild(SelectedCharacter).GetComponent<Card_CharaterInfo>().SetSelectState (false);
		}

		SelectedCharacter = index;

		if (characterContent.transform.childCount > SelectedCharacter) {
			characterContent.transform.GetChild(SelectedCharacter).GetComponent<Card_CharaterInfo> ().SetSelectState (true);
		}

		UpdateCharacterInfo ();
	}

	public void SelectCharacter (int charId)
	{
		Card_CharaterInfo gocard = ScrollToCharactorId (charId);
		if (gocard != null) {
			// ScrollToCharactorId has just set ScrollToIndex to the found card's position, and
			// that position is used as the list index.
			SelectedCharacterChange (ScrollToIndex, false);
		}
	}

	/// <summary>
	/// Sorte the character.
	/// </summary>
	/// <param name="type">Type.</param> 0-all 1-leisure 2-combat
	private void SortCharacter (int type)
	{
		sortCharacters.Clear ();
		var allUnitData = Singleton<GameSettings>.Instance.unitsData;
		var allSaveUnitData = Singleton<GameSettings>.Instance.saveData.units;
		switch (type) {
		case 0:
		{
			// Category 0 puts the current PK unit first. Then, for each grade from Epic down to
			// Common, it appends the owned units of that grade, skipping ID 100 and the PK unit.
			var curSelUnit = Singleton<GameSettings>.Instance.GetUnitData (Singleton<GameSettings>.Instance.SelectedPKUniqueID);
			//Sort selected character to top.
			sortCharacters.Add (curSelUnit);
			//Find exclude selected character.
			var lockedUnits = new List<UnitData>();
			for (int i = (int)Rarity.Epic; i >= (int)Rarity.Common; i --)
			{
				var grade = i;
				var curGradeLockedUnit = new List<UnitData>();
				for (int j = 0; j < allUnitData.Length; j ++)
				{
					if (Functions.IsIndexValid (allSaveUnitData, j))
					{
						if (allUnitData [j].uniqueID != 100 && allUnitData [j].uniqueID != curSelUnit.uniqueID)
						{
							if ((int)allUnitData [j].unitRarity != grade)
							{
								continue;
							}
							// Ownership here uses the same rule as InitBattleState: unlocked in
							// the save, cards above 0, or level above 1.
							if (allSaveUnitData [j].unlocked || allUnitData [j].cards > 0 || allUnitData [j].Level > 1)
							{
								sortCharacters.Add (allUnitData [j]);
							} 
							else
							{
								curGradeLockedUnit.Add (allUnitData[j]);
							}
						}
					}
				}
				//Sort cur grade locked character to each grade bottom.
				lockedUnits.InsertRange (0, curGradeLockedUnit);
			}
			sortCharacters.AddRange (lockedUnits);
		}
			break;
		// Categories 1 and 2 list every unit of Rare or Epic rarity, whether owned or not,
		// skipping ID 100; any other category leaves the list empty.
		case 1:
			for (int j = 0; j < allUnitData.Length; j++) {
				if (Functions.IsIndexValid (allSaveUnitData, j)) {
					if (allUnitData [j].uniqueID != 100) {
						if ((int)allUnitData[j].unitRarity != (int)Rarity.Rare)
						{
							continue;
						}
						sortCharacters.Add (allUnitData [j]);
					}
				}
			}
			break;
		case 2:
			for (int j = 0; j < allUnitData.Length; j++) {
				if (Functions.IsIndexValid (allSaveUnitData, j)) {
					if (allUnitData [j].uniqueID != 100) {
						if ((int)allUnitData[j].unitRarity != (int)Rarity.Epic)
						{
							continue;
						}
						sortCharacters.Add (allUnitData [j]);
					}
				}
			}
			break;
		default:
			break;
		}
	}

	public void ShowCards(bool needResort = true)
	{
		characterScroll.SetActive (true);

		while (characterContent.transform.childCount > 0) {
			// DestroyImmediate removes each child at once, so childCount drops and the loop ends.
			// Destroy would only remove them at the end of the frame, so the loop would never end.
			DestroyImmediate (characterContent.transform.GetChild (0).gameObject);
		}

		if (needResort)
			SortCharacter(selectedCategory);

		goCardsInfos.Clear ();
		for (int i = 0; i < sortCharacters.Count; i++) {
			GameObject obj = null;
			// Because the content was just emptied, this finds no child, and each card is created
			// from the prefab in list order.
			if (characterContent.transform.childCount > i) {
				obj = characterContent.transform.GetChild (i).gameObject;
			} else {
				obj = Instantiate (characterCardPefab, Vector3.zero, Quaternion.identity, characterContent.transform) as GameObject;
			}
			obj.transform.localPosition = Vector3.zero;

			Card_CharaterInfo card = obj.GetComponent<Card_CharaterInfo> ();
			card.Init (sortCharacters[i], i, this);
			goCardsInfos.Add (card);
		}
		characterContent.GetComponent<VerticalLayoutGroup>().enabled = false;
		// Turning the layout group off and on again makes it lay out the new cards.
		characterContent.GetComponent<VerticalLayoutGroup>().enabled = true;
	}

	public Card_CharaterInfo ScrollToCharactorId(int id)
	{
		Card_CharaterInfo ret = null;

		_scrollToIndex = -1;
		if (goCardsInfos.Count > 0) {

			int indexCount = 0;
			for (int i = 0; i < goCardsInfos.Count; ++i)
			{
				var goCard = goCardsInfos [i];
				if (goCard.UnitData.uniqueID == id) {
					_scrollToIndex = i;
					indexCount = i;
					ret = goCard;
					break;
				}
			}
			
			if (ret != null) {
				indexCount++;
				
				RectTransform rectThis = ret.GetComponent<RectTransform> ();
				RectTransform rect = characterContent.GetComponent<RectTransform> ();
				VerticalLayoutGroup verticalGroup = characterContent.GetComponent<VerticalLayoutGroup> ();
				
				Vector2 pos = rect.anchoredPosition;
				// Offsets the content so the found card sits at the top of the view. For example,
				// the card at i = 2 with height 100 and spacing 10 gives indexCount 3 and y =
				// 3·100 + 10·2 = 320.
				pos.y = indexCount * rectThis.rect.height + verticalGroup.spacing * (indexCount - 1);
				rect.anchoredPosition = pos;
			}
		}
		// Clears ScrollToCard and ScrollToIndex to null and -1 when no card has the ID.
		_scrollToCard = ret;
		return ret;
	}

	#region config combo anim
	public CharacterIdleManager MyIdleManager {
		get {
			return myIdleManager;
		}
	}

	public void ComboUnitAnimation(int comboIndex)
    {
        // comboIndex 0 plays the first stored clip; any other value plays the second.
        AnimationClip comboClip = comboIndex == 0? comboClips[0]:comboClips[1];
        Animator ac = MyIdleManager.MyAnimator;
		//判断动画控制是否为动画重写控制
		var lastController = ac.runtimeAnimatorController as AnimatorOverrideController;
		if (lastController == null) {
			//如果不为动画重写控制器，需重写动画。
			OverrideAnimationController();
			lastController = ac.runtimeAnimatorController as AnimatorOverrideController;
		}
		 
        // The base controller is taken from the current override and detached, then wrapped in a
        // new override whose "Combo1" slot holds the chosen clip, and the old override is
        // destroyed once it has been replaced.
        var temp = lastController.runtimeAnimatorController;
        lastController.runtimeAnimatorController = null;

        var insAni = new AnimatorOverrideController();
        insAni.runtimeAnimatorController = temp;
        insAni["Combo1"] = comboClip;
        ac.runtimeAnimatorController = insAni ;
        ac.SetTrigger ("Combo");

		Destroy (lastController);
    }

	private void OverrideAnimationController()
    {
        Animator ac = MyIdleManager.MyAnimator;
        var temp = ac.runtimeAnimatorController;

        var insAni = new AnimatorOverrideController();
        insAni.runtimeAnimatorController = temp;
        ac.runtimeAnimatorController = insAni ;
    }
	#endregion

	public void OnClickBottomCharacterList()
	{
		RectTransform rect = characterContent.GetComponent<RectTransform> ();
		// Moves the list content up by 10 units each time it is clicked.
		rect.anchoredPosition += new Vector2 (0, 10);
	}

    public void OnNavBarClicked(int index)
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		// selectedCategory is static, so the chosen tab is still selected the next time Show runs.
		selectedCategory = index;
		for(int i=0;i<NavBarItems.Length;i++)
		{
			NavBarItems [i].sprite = unselectedNavbarSprite [i];
		}
		NavBarItems [selectedCategory].sprite = selectedNavBarSprite [selectedCategory];
		SelectedCharacter = 0;
		ShowCards ();
		SelectedCharacterChange (0, true);
	}

	public void OnBackClicked()
	{
		// The FriendBattle return path reopens the friend battle popup after switching screens.
		// CurFromType is always reset afterwards, so it applies to one exit only.
		Singleton<UIScreenController>.Instance.SwitchToScreen (lastScreen);

		if (CurFromType == FromType.FriendBattle)
		{
			Singleton<PopupManager>.Instance.ClearPools ();
			Singleton<PopupManager>.Instance.ShowFriendBattlePopup();
			FriendBattle.SetBackAction();
		}
		CurFromType = FromType.None;
	}

	public void SetScrollToItem(int index){
		// The value is later passed to SelectCharacter, which looks it up as a unit uniqueID.
		setScrollIndex = index;
	}

	void ScrollToItem (int index){
	}



	IEnumerator IE_ScrollToUpdate(Vector2 pos)
	{
		float t = 0;
		while (t < 1)
		{
			t += Time.deltaTime;
			// Each frame covers 25% of the remaining distance, so a gap of 1 shrinks to 0.75, then
			// to about 0.56, and so on, for about one second of accumulated frame time.
			ScrollRectChar.normalizedPosition = Vector2.Lerp (ScrollRectChar.normalizedPosition, pos, 0.25f);
			yield return null;
		}
	}
}
