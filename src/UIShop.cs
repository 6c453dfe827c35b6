/*
 * Builds the shop screen. It shows one category at a time: unowned character cards, unowned skins
 * of unlocked characters, or products taken from the purchase list, with extra locally built coin
 * and free-chest entries. Show and OnNavBarClicked both run CleanupItems and then highlight the
 * chosen nav entry. They then start one fill coroutine, which fills either the two-row character
 * scroll or the horizontal product scroll. Product items are kept in instantiatedItems so that
 * SetItemsBuyState and SetFreeChestState can act on them later. SetCategory and SetScrollToItem
 * only store values, which Show and IE_ShowProducts read afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class UIShop : UIScreen
{
	[Header("Default")]
	public GameObject content;
	public GameObject shopItemPrefab;
	public GameObject notAvailable;
	public GameObject iapFader;
	public Text notAvailableDescription;
	public ScrollRect myScrollRect;
	public RectTransform viewRect;
	public RectTransform contentRect;
	public LayoutElement contentLayout;
	public GameObject defaultScroll;
	public GameObject navBar;

	[Header("Characters")]
	public GameObject characterScroll;
	public GameObject characterContent1;
	public GameObject characterContent2;
	public GameObject characterCardPefab;
	public GameObject rootCharacter;

	public GameObject[] NavBarItems;

	/// <summary>
	/// Holds only product items added by InstantiateProduct, in the order they were created.
	/// Character and skin cards are not tracked here.
	/// </summary>
	List<UIShopItem> instantiatedItems = new List<UIShopItem>();
	/// <summary>
	/// The fill coroutine that is running now. CleanupItems stops it so that a category switch does
	/// not let the old coroutine keep adding items.
	/// </summary>
	Coroutine showCoroutine = null;
	/// <summary>
	/// Also used, through a cast to int, as the index into NavBarItems, so the nav bar array must
	/// follow the enum order.
	/// </summary>
	ShopItemType selectedCategory = ShopItemType.chest;
	/// <summary>
	/// -1 means no coin purchase has been recorded. It changes only through SetLastCoinsIDPurchase.
	/// </summary>
	int lastCoinsIDPurchased = -1;
	/// <summary>
	/// -1 means no scroll is pending. IE_ShowProducts uses a pending index once and then resets it
	/// to -1.
	/// </summary>
	int setScrollIndex = -1;
	/// <summary>
	/// Caches the skin model transforms per unit uniqueID. GetModels fills it once per unit, and
	/// the entries stay for the life of the screen.
	/// </summary>
	Dictionary<int, List<Transform>> modelDic = new Dictionary<int, List<Transform>>();

	public int LastCoinsIDPurchased
	{
		get { return lastCoinsIDPurchased; }
	}

	/// <summary>
	/// Moves the nav bar on every physics step. On a notch device held landscape-left it sits at x
	/// 60, and otherwise at x -10. The y value stays at -133 in both cases.
	/// </summary>
	void FixedUpdate()
	{
		if (Infinario.Utils.IsNotchDevice() && Input.deviceOrientation == DeviceOrientation.LandscapeLeft) {
            navBar.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(60, -133, 0);
        } else {
            navBar.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-10, -133, 0);
        }
	}

	public override void Show()
	{
		base.Show();

		// Vertical dragging is turned off here. The product content grows in width only, and
		// IE_ShowProducts sets that width.
		myScrollRect.vertical = false;

		Singleton<Purchaser>.Instance.ReloadInApps();
		// Cleanup has to come before the new coroutine starts. Otherwise the stale coroutine and
		// the old items would mix with the new list.
		CleanupItems();

		for (int i = 0; i < NavBarItems.Length; i ++) {
			NavBarItems[i].transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}

		NavBarItems[(int)selectedCategory].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		NavBarItems[(int)selectedCategory].transform.GetComponentInChildren<Text>().color = new Color(88 / 255.0f, 66 / 255.0f, 38 / 255.0f);

		if (ShopItemType.character == selectedCategory){
			showCoroutine = StartCoroutine(IE_ShowCards());
		} else if (ShopItemType.skin == selectedCategory) {
			showCoroutine = StartCoroutine(IE_ShowSkins()); 
		} else {
			// DEFAULT SHOW CHEST
			selectedCategory = ShopItemType.chest; 
			showCoroutine = StartCoroutine(IE_ShowProducts());
		}

		Singleton<CurrencyBar>.Instance.SetBackButtonAction(OnBackClicked);
		IDSEventLog.OutGame("Shop_Page");
	}

	/// <summary>
	/// Fills two rows with cards for characters that are still locked and have no cards and no
	/// levels. Cards alternate between the rows.
	/// </summary>
	IEnumerator IE_ShowCards()
	{
		defaultScroll.SetActive(false);
		characterScroll.SetActive(true);

		// DestroyImmediate is used because Destroy waits until the end of the frame. With Destroy,
		// childCount would never drop and this loop would never end.
		while (characterContent1.transform.childCount > 0)
			DestroyImmediate(characterContent1.transform.GetChild(0).gameObject);
		while (characterContent2.transform.childCount > 0)
			DestroyImmediate(characterContent2.transform.GetChild(0).gameObject);

		yield return new WaitForSeconds(0.1f);

		UnitData[] unitsData = Singleton<GameSettings>.Instance.unitsData;
		SL_Unit[] savedData = Singleton<GameSettings>.Instance.saveData.units;
		int count = 0;

		// Walks rarity values from 2 down to 0, so cards are grouped by rarity starting with the
		// highest numeric value.
		for (int rarityT = 2; rarityT >= 0; rarityT--) {
			for (int i = 0; i < unitsData.Length; i++) {
				// if not null and not unlocked
				if (Functions.IsIndexValid(savedData, i) && !savedData[i].unlocked && unitsData[i].uniqueID != 100) {
					// Skips units that already have cards or are above level 1.
					if (unitsData[i].cards > 0 || unitsData[i].Level > 1)
						continue;
					if (unitsData[i].unitRarity != (Rarity)rarityT)
						continue;

					GameObject go = null;
					// An even count goes to row 1 and an odd count to row 2, each at slot count/2.
					// For example, count 0 goes to row 1 slot 0, count 1 to row 2 slot 0, and
					// count 2 to row 1 slot 1.
					if (count % 2 == 0) {
						if (characterContent1.transform.childCount > count / 2)
							go = characterContent1.transform.GetChild(count / 2).gameObject;
						else
							go = Instantiate(characterCardPefab, Vector3.zero, Quaternion.identity, characterContent1.transform);
					} else { 
						if (characterContent2.transform.childCount > count / 2)
							go = characterContent2.transform.GetChild(count / 2).gameObject;
						else
							go = Instantiate(characterCardPefab, Vector3.zero, Quaternion.identity, characterContent2.transform);
					}
					go.transform.localPosition = Vector3.zero;
					go.GetComponent<Card_Shop>().Init(unitsData[i]);
					// Pauses once after each completed pair of cards, so the rows fill over
					// several frames.
					if (count % 2 != 0)
						yield return new WaitForSeconds(0.01f);
					count++;
				}
			}
		}

		yield return null;

		// turn off and on again to update spacing
		characterContent1.GetComponent<HorizontalLayoutGroup>().enabled = false;
		// Turning each layout group off and on again makes it recompute spacing after all the
		// cards exist.
		characterContent1.GetComponent<HorizontalLayoutGroup>().enabled = true;
		characterContent2.GetComponent<HorizontalLayoutGroup>().enabled = false;
		characterContent2.GetComponent<HorizontalLayoutGroup>().enabled = true;

		// log
		IDSEventLogManager.instance.Shop("Role_buttle", string.Empty, string.Empty);
	}

	/// <summary>
	/// Same two-row layout as IE_ShowCards. Here each card is one skin of an unlocked character
	/// that the player does not own yet.
	/// </summary>
	IEnumerator IE_ShowSkins()
	{
		defaultScroll.SetActive(false);
		characterScroll.SetActive(true);

		while (characterContent1.transform.childCount > 0)
			DestroyImmediate(characterContent1.transform.GetChild(0).gameObject);
		while (characterContent2.transform.childCount > 0)
			DestroyImmediate(characterContent2.transform.GetChild(0).gameObject);

		yield return new WaitForSeconds(0.1f);

		UnitData[] unitsData = Singleton<GameSettings>.Instance.unitsData;
		SL_Unit[] savedData = Singleton<GameSettings>.Instance.saveData.units;
		int count = 0;

		for (int rarityT = 2; rarityT >= 0; rarityT--) {
			for (int i = 0; i < unitsData.Length; i++) {
				if (unitsData[i].unitRarity != (Rarity)rarityT)
					continue;

				// if not null and unlocked
				if (Functions.IsIndexValid(savedData, i) && savedData[i].unlocked) {
					GameObject go = null;
					List<Transform> models = GetModels(unitsData[i]);

					// Skin index 0 is never offered. Indices already listed in unlockedSkins are
					// skipped.
					for (int x = 1; x < models.Count; x++) {
						if (unitsData[i].unlockedSkins != null && unitsData[i].unlockedSkins.Contains(x))
							continue;
						
						if (count % 2 == 0) {
							if (characterContent1.transform.childCount > count / 2)
								go = characterContent1.transform.GetChild(count / 2).gameObject;
							else
								go = Instantiate(characterCardPefab, Vector3.zero, Quaternion.identity, characterContent1.transform);
						} else { 
							if (characterContent2.transform.childCount > count / 2)
								go = characterContent2.transform.GetChild(count / 2).gameObject;
							else
								go = Instantiate(characterCardPefab, Vector3.zero, Quaternion.identity, characterContent2.transform);
						}
						go.transform.localPosition = Vector3.zero;
						go.GetComponent<Card_Shop>().Init(unitsData[i], x, models);

						// Waits 0.001 s after a card in row 1 and 0.01 s after a card in row 2.
						yield return new WaitForSeconds((count % 2 == 0) ? 0.001f : 0.01f);
						count++;
					}
				}
			}
		}

		yield return null;

		// turn off and on again to update spacing
		characterContent1.GetComponent<HorizontalLayoutGroup>().enabled = false;
		characterContent1.GetComponent<HorizontalLayoutGroup>().enabled = true;
		characterContent2.GetComponent<HorizontalLayoutGroup>().enabled = false;
		characterContent2.GetComponent<HorizontalLayoutGroup>().enabled = true;

		// log
		IDSEventLogManager.instance.Shop("Skin_buttle", string.Empty, string.Empty);
	}

	/// <summary>
	/// Returns the cached list if one exists. Otherwise it loads the unit prefab from Resources,
	/// falling back to a fixed model if the load fails. It then moves each skin parent under
	/// rootCharacter, hidden, and discards the rest of the instance.
	/// </summary>
	List<Transform> GetModels(UnitData unitData)
	{
		if (modelDic.ContainsKey(unitData.uniqueID))
			return modelDic[unitData.uniqueID];

		modelDic.Add(unitData.uniqueID, new List<Transform>());
		List<Transform> result = modelDic[unitData.uniqueID];

		// The list was added empty just above, so this branch always runs on a cache miss.
		if (result.Count == 0) {
			Transform character = (Transform)Resources.Load("Units/" + unitData.prefab, typeof(Transform));
			if (character == null) {
				character = (Transform)Resources.Load("Units/Medium/Jordan", typeof(Transform));
				Debug.LogError(unitData.prefab + " model cannot be loaded. Please check if it exists. (Using Jordan instead)");
			}
			Transform obj = Instantiate(character, Vector3.zero, Quaternion.identity) as Transform;
			BaseUnit bu = obj.GetComponent<BaseUnit>();

			for (int i = 0; i < bu.skinParents.Length; i++) {
				Transform t = bu.skinParents[i].transform;
				// With worldPositionStays false, the skin keeps its local pose under
				// rootCharacter. Reparenting also keeps it alive when the prefab instance is
				// destroyed below.
				t.SetParent(rootCharacter.transform, false);

				t.gameObject.AddComponent<Animator>();
				t.gameObject.AddComponent<DummyComboReceiver>();
				t.gameObject.AddComponent<CharacterIdleManager>();

				Functions.SetLayerRecursive(t, 5);
				t.gameObject.SetActive(false);
				result.Add(t);
			}
			// Only the body of the instance is destroyed. The skin parents were detached
			// beforehand, so they survive.
			Destroy(bu.gameObject);
		}
		return result;
	}

	/// <summary>
	/// Sizes the content first and then adds items. The counting loop must apply the same filters
	/// as the instantiation loop so that the width matches the number of cells.
	/// </summary>
	IEnumerator IE_ShowProducts()
	{
		defaultScroll.SetActive(true);
		characterScroll.SetActive(false);
		notAvailable.SetActive(false);

		yield return new WaitForSeconds(0.1f);

		bool available = false;

		// count extra cells
		int count = 0;
		for (int i = 0; i < Singleton<Purchaser>.Instance.iapList.Count; i++) {
			if (Singleton<Purchaser>.Instance.iapList[i].isValid && Singleton<Purchaser>.Instance.iapList[i].type == selectedCategory) {
				if (selectedCategory == ShopItemType.gem) {
					if (Singleton<Purchaser>.Instance.iapList[i].productName == null)
						continue;
				}
				count++;
			}
		}

		if (selectedCategory == ShopItemType.chest) {
			int index = Singleton<GameSettings>.Instance.chestData.FindIndex(x => x.gemsPrice == 0);
			if (index >= 0)
				count++;
		}

		if (selectedCategory == ShopItemType.coin)
			count++;

		// Resets the scroll to the start before the width changes.
		myScrollRect.normalizedPosition = Vector2.zero;
		contentLayout.minWidth = 429 * count;
		contentLayout.preferredWidth = 429 * count;
		// Waits one frame so the new width is applied before the items are parented.
		yield return null;

		if (selectedCategory == ShopItemType.coin) {
			// A locally built coin entry always comes first in the coin list.
			Purchaser.IAPProduct newItem = new Purchaser.IAPProduct();
			newItem.bestSeller = false;
			newItem.currencyCode = null;
			newItem.description = null;
			newItem.id = 100;
			newItem.imageRes = 0;
			newItem.isValid = true;
			newItem.key = "coins100";
			newItem.offerEndTime = 0;
			newItem.price = null;
			newItem.priceDecimal = 0;
			newItem.priceUSD = 0;
			newItem.productName = "money talks";
			newItem.rewardCoins = 300;
			newItem.rewardGems = 0;
			newItem.salePercent = 0;
			newItem.type = ShopItemType.coin;
			InstantiateProduct(newItem);
		}

		// INSTANTIATE ACTUAL IAPS
		for (int i = 0; i < Singleton<Purchaser>.Instance.iapList.Count; i++) {
			if (Singleton<Purchaser>.Instance.iapList[i].isValid && Singleton<Purchaser>.Instance.iapList[i].type == selectedCategory) {
				if (selectedCategory == ShopItemType.gem) {
					if (Singleton<Purchaser>.Instance.iapList[i].productName == null)
						continue;
				}
				InstantiateProduct(Singleton<Purchaser>.Instance.iapList[i]);
				available = true;
				// Spaces each real product 0.1 s apart, so the list appears item by item.
				yield return new WaitForSeconds(0.1f);
			}
		}

		// The free chest is added last. SetFreeChestState relies on this when it searches from the
		// end of the list.
		if (selectedCategory == ShopItemType.chest) {
			Purchaser.IAPProduct newItem = new Purchaser.IAPProduct();
			newItem.productName = "FREE CHEST";
			int index = Singleton<GameSettings>.Instance.chestData.FindIndex(x => x.gemsPrice == 0);
			if (index >= 0) {
				newItem.id = Singleton<GameSettings>.Instance.chestData[index].id;
				newItem.isValid = true;
				newItem.imageRes = -1;
				InstantiateProduct(newItem);
				available = true;
			}
		}

		// available becomes true only for real products or the free chest. The coin entry alone
		// does not set it.
		if (!available) {
			notAvailable.SetActive(true);
			if (selectedCategory == ShopItemType.chest)
				notAvailableDescription.text = ScriptLocalization.Get("shopNoChests");
			else if (selectedCategory == ShopItemType.coin)
				notAvailableDescription.text = ScriptLocalization.Get("shopNoCoins");
			else if (selectedCategory == ShopItemType.gem)
				notAvailableDescription.text = ScriptLocalization.Get("shopNoIaps");
			else
				notAvailableDescription.text = ScriptLocalization.Get("shopNoOffers");
		} else if (setScrollIndex > -1) {
			yield return null; // the scroll does not update in the same frame
			ScrollToItem(setScrollIndex);
			setScrollIndex = -1;
		}

		// During the buy-chest tutorial step, the guide points at the item keyed chest2. If there
		// is no such item, it points at the first item.
		if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.BuyChest) {
			int selectIndex = 0;
			for (int i = 0; i < instantiatedItems.Count; i++) {
				UIShopItem item = instantiatedItems[i];
				if (item.Product.key == "chest2") {
					selectIndex = i;
					break;
				}
			}

			// Force scroll to select the chest
			ScrollRect scrollRect = defaultScroll.GetComponent<ScrollRect>();
			Functions.ScrollTo(scrollRect, instantiatedItems[selectIndex].GetComponent<RectTransform>(), content.transform);
            
			// The pause lets the forced scroll settle before the guide reads the item's position.
			yield return new WaitForSeconds(0.3f);
			Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
            Singleton<NewGuideManagerCanvas>.Instance.SetGuideOffset(new Vector3(1, 0, 0));
			Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(instantiatedItems[selectIndex].transform, GuideOverType.Button);
            Singleton<NewGuideManagerCanvas>.Instance.StartGuide();
		}
	}

	/// <summary>
	/// Parents the item under content, so the order of calls sets the on-screen order and the index
	/// used by ScrollToItem.
	/// </summary>
	void InstantiateProduct(Purchaser.IAPProduct product)
	{
		var go = Instantiate(shopItemPrefab, Vector3.zero, Quaternion.identity, content.transform);
		go.transform.localPosition = Vector3.zero;
		var item = go.GetComponent<UIShopItem>();
		item.Init(product, myScrollRect);
		if (item != null)
			instantiatedItems.Add(item);
	}

	/// <summary>
	/// Stops the running fill coroutine before clearing, so it cannot add to the list after the
	/// clear. Destroy happens at the end of the frame. The null check skips items that were already
	/// destroyed elsewhere.
	/// </summary>
	void CleanupItems()
	{
		if (showCoroutine != null)
			StopCoroutine(showCoroutine);

		for (int i = 0; i < instantiatedItems.Count; i++)
			if (instantiatedItems[i] != null)
				Destroy(instantiatedItems[i].gameObject);

		instantiatedItems.Clear();
	}

	/// <summary>
	/// index is both the NavBarItems position and the ShopItemType value. The method resets every
	/// entry's scale and text colour, then highlights the chosen one.
	/// </summary>
	public void OnNavBarClicked(int index)
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		CleanupItems();
		selectedCategory = (ShopItemType)index;

		for (int i = 0; i < NavBarItems.Length; i ++) {
			NavBarItems[i].transform.localScale = new Vector3(1f, 1f, 1f);
			NavBarItems[i].transform.GetComponentInChildren<Text>().color = new Color(1, 1, 1);
		}

		NavBarItems[index].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		NavBarItems[index].transform.GetComponentInChildren<Text>().color = new Color(88 / 255.0f, 66 / 255.0f, 38 / 255.0f);

		if (selectedCategory == ShopItemType.character)
			showCoroutine = StartCoroutine(IE_ShowCards());
		else if (selectedCategory == ShopItemType.skin)
			showCoroutine = StartCoroutine(IE_ShowSkins()); 
		else {
			selectedCategory = ShopItemType.chest; // Prevent selecting coin or other categories which are not shown
			showCoroutine = StartCoroutine(IE_ShowProducts());
		}
	}

	public void OnBackClicked()
	{
		// If the shop was reached from ShopBuyScreen, back leads to the world map instead of
		// returning there.
		if (Singleton<UIScreenController>.Instance.lastScreen is ShopBuyScreen) {
			Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.WorldMap);
		} else {
			Singleton<UIScreenController>.Instance.SwitchToScreen(Singleton<UIScreenController>.Instance.lastScreen);
		}
	}

	public void SetCategory(ShopItemType cat)
	{
		selectedCategory = cat;
	}

	/// <summary>
	/// Items are recognised as free by comparing their price text with the localized free title.
	/// Those items keep whatever interactable state they had.
	/// </summary>
	public void SetItemsBuyState(bool state)
	{
		for (int i = 0; i < instantiatedItems.Count; i++) {
			// Free items (price text freeTitle) are never locked or unlocked by this method.
			if (!instantiatedItems[i].price.text.Equals(ScriptLocalization.Get("freeTitle")))
				instantiatedItems[i].buy.interactable = state;
		}
	}

	public void SetFreeChestState(bool state)
	{
		if (selectedCategory == ShopItemType.chest) {
			// Searches from the end because the free chest is appended last. Only the first match
			// is changed.
			for (int i = instantiatedItems.Count - 1; i >= 0; i--) {
				if (instantiatedItems[i].price.text.Equals(ScriptLocalization.Get("freeTitle"))) {
					instantiatedItems[i].FreeChestCollected(state);
					break;
				}
			}
		}
	}


	/// <summary>
	/// The stored index is only used the next time IE_ShowProducts finishes with at least one item.
	/// </summary>
	public void SetScrollToItem(int index)
	{
		setScrollIndex = index;
	}

	void ScrollToItem(int index)
	{
		if (myScrollRect.content.childCount > 0) {
			myScrollRect.StopMovement();
			// The clamp allows index to equal childCount, which gives position 1.0. For example,
			// with 5 children and index 2, the target x is 0.4.
			index = Mathf.Clamp(index, 0, myScrollRect.content.childCount);
			StartCoroutine(IE_ScrollToUpdate(new Vector2((float)index / myScrollRect.content.childCount, 0.0f)));
		}
	}
		
	/// <summary>
	/// Moves the scroll 25% of the remaining distance each frame for about one second of frame
	/// time. This coroutine is not stored in showCoroutine, so CleanupItems does not stop it.
	/// </summary>
	IEnumerator IE_ScrollToUpdate(Vector2 pos)
	{
		float deltaTimer = 0.0f;
		while (deltaTimer < 1.0f) {
			deltaTimer += Time.deltaTime;
			myScrollRect.normalizedPosition = Vector2.Lerp(myScrollRect.normalizedPosition, pos, 0.25f);
			yield return null;
		}
	}

	public void SetLastCoinsIDPurchase(int coinID)
	{
		lastCoinsIDPurchased = coinID;
	}
}
