/*
 * Runs the chest-opening popup, from the chest walking in, through revealing each reward card, to
 * a summary screen with a normal collect button and an ad-backed extra collect button. Show resets
 * per-open state, picks the chest and character visuals, and turns popupData.customData into a
 * queue of CardData. Each ExecuteTap call either cuts the walk-in short, skips the current card's
 * animation, or moves the finished card into the summary and spawns the next queued card; an empty
 * queue switches to the summary. Each spawned card starts IE_ContainerUpdate, which slides in a
 * counter panel and counts it up. Coroutine handles, activeCard and skipSummary are shared across
 * these calls and are stopped, replaced or reset along the way.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.UI;
using static Afterscreen;

public class ChestOpenPopup :  PopupTemplate
{
	/// <summary>
	/// One reward entry. count is the amount; unitID picks the unit for Common, Rare and Epic cards
	/// and is a random 0 to 7 for consumables; cardType decides which panel and effect the card
	/// drives.
	/// </summary>
	public struct CardData
	{
		public int count;
		public int unitID;
		public CardType cardType;
	}

	/// <summary>
	/// Multiplies Time.deltaTime in IE_ContainerUpdate's slide loop, so at 1.8 the counter panel
	/// covers its curve in about 0.56 s.
	/// </summary>
	public float cardSpeed = 1.8f;
	[Header("References")]
	public Card cardPrefab;
	public Card cardPrefab_Extra;
	public GameObject extraBonusTitleGo;
	public GameObject[] chars;
	public GameObject[] chestObjects;
	public Transform chestShadow;
	public Animator[] animators;

	[Space]
	public Transform cardParent;
	public Canvas canvas;
	public Camera cameraToSwitchTo;
	public Transform cardFromTransform;
	public Transform cardToTransform;
	[Space]
	public RectTransform moveParent;

	[Header("Summary")]
	public GameObject cardsOpenGO;
	public GameObject summaryGO;
	public GameObject explainGO;
	public RectTransform row1Parent;
	public RectTransform row2Parent;
	public GameObject AALoadingGO;

	public AnimationCurve scaleCurve;
	public RectTransform collectButtonTransform;
	public RectTransform extraCollectBtnTrans;
	/// <summary>
	/// Fetched in Show and switched on or off by checkAdsState, so it pulses only while a rewarded
	/// ad is ready.
	/// </summary>
	SimpleUIScale extraCollectBtnUIScale;
	public Button collect;

	[Header("Nevim neptej se")]
	public Transform otherToPivot;
	public Transform otherContainer;
	public GameObject coinsGo;
	public GameObject gemsGo;
	public GameObject cardsGo;
	public GameObject consumablesGo;
	public Transform expTarget;
	public Image expOkayImage;

	public RewardEffectAfterscreen rewardEffect;
	public Shake coinsShake;
	public Shake gemsShake;
	public Shake cardsShake;
	public Shake consumablesShake;
	public Text coinsText;
	public Text gemsText;
	public Text cardsText;
	public Text consumablesText;
	public Image coinsIcon;
	public Image gemsIcon;
	public Sprite cardsSprite;
	public Sprite consumableSprite;
	public UnitMenuSettings unitCard;

	public AnimationCurve rewardEffectPlusScale;
	public Color cardsColor;
	public Color coinsColor;
	public Color gemsColor;
	public Color consumableColor;
	public Text infoText;
	public Transform plusContainer;
	public Text plusText;

	[Header("Guide")]
	public GameObject goChaoLiuMeiNanTip = null;
	public GameObject tipDialog;
	private Camera origCamera;
	int currencyType;
	/// <summary>
	/// Filled by GetCardsData and drained one entry per tap in ExecuteTap.
	/// </summary>
	Queue<CardData> cardsList = new Queue<CardData>();
	/// <summary>
	/// Keeps every chest entry after the queue has been drained, so checkCoinGemsEffects can still
	/// tell whether coins or gems were won.
	/// </summary>
	List<CardData> cachedCardList = new List<CardData>();
	/// <summary>
	/// Instantiated cards in the order they reached the summary; IE_UpdateSummary scales them in
	/// this order, and Show destroys them on the next open.
	/// </summary>
	List<Card> summaryCards = new List<Card>();

	int cardsPerRow = 6;

	/// <summary>
	/// Set only by the ad callback, so the collect path also scans extraCardDatas for currency
	/// effects.
	/// </summary>
	private bool effectCheckCloseIsFromExtraBonus;

	/// <summary>
	/// When true, IE_UpdateSummary stops animating and snaps cards and buttons to their final
	/// scale; it is also set at the end of the summary.
	/// </summary>
	private bool skipSummary = false;
	private Card activeCard;
	/// <summary>
	/// Consumables in this chest, set by GetCardsData; subtracting it from the player's total gives
	/// the count shown before the reward.
	/// </summary>
	private int totalConsumablesFromChest;
	/// <summary>
	/// Starts as the player's total minus the chest amount and grows as each consumable card is
	/// moved into the summary, so the next count-up starts from the right value.
	/// </summary>
	private int consumablesBaseCount;

	/// <summary>
	/// Stays null until the bonus setting callback supplies a list; while null, the extra collect
	/// button falls back to a plain collect.
	/// </summary>
	private List<CardData> extraCardDatas;
	private Image extrabuttonImage;
	private Color extrabuttonImageColor;
	private Button extrabuttonCmp;

	/// <summary>
	/// True only when the popup opened during the FreeChest tutorial state; controls the tip for
	/// unitID 101 and the guide check in Hide.
	/// </summary>
	bool isForNewGuide=false;

	/// <summary>
	/// Caches the extra button's Image, Button and starting colour so checkAdsState can grey the
	/// button out and later restore it.
	/// </summary>
	void Awake () {
		base.Awake ();
		extrabuttonImage        = extraCollectBtnTrans.GetComponent<Image>();
		extrabuttonCmp          = extraCollectBtnTrans.GetComponent<Button>();
		extrabuttonImageColor   = extrabuttonImage.color;
	}

	/// <summary>
	/// ParseCustomData runs before PlayWalkIn so totalConsumablesFromChest is set before the
	/// walk-in coroutine reads it.
	/// </summary>
	public override void Show ()
	{
		base.Show ();

		if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FreeChest)
		{
			isForNewGuide = true;

			// Marks the tutorial step finished at once, so reopening the popup later leaves
			// isForNewGuide false.
			Singleton<NewTutorialManager>.Instance.MainGuideStateFinish (NewTutorialState.FreeChest);
		}
		else
		{
			isForNewGuide = false;
		}

		// The popup instance is reused, so state from a previous open is cleared here before the
		// new reward data is parsed.
		effectCheckCloseIsFromExtraBonus = false;
		extraCardDatas = null;
		cachedCardList.Clear();

		goChaoLiuMeiNanTip.SetActive(false);

		if (Singleton<CurrencyBar>.Instance != null) {
			Singleton<CurrencyBar>.Instance.SetVisibility(false);
			Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
		}

		if(Singleton<UIMenuBar>.Instance!=null && Singleton<UIMenuBar>.Instance.isShown)
		{
			Singleton<UIMenuBar>.Instance.Hide(false);
		}

		// Kept hidden until ShowAnimationComplete; IE_WalkIn waits for it to become active before
		// firing ChestDrop.
		moveParent.gameObject.SetActive(false);
		cameraToSwitchTo.enabled = true;
		// The canvas camera is swapped here and restored in DeactivateGameObject, so the original
		// has to be saved first.
		origCamera = canvas.worldCamera;
		canvas.worldCamera = cameraToSwitchTo;

		skipWalkIn = false;
		walkInEnded = false;
		// Stops the popup manager from hiding this popup until doNewCollect lets it again.
		Singleton<PopupManager>.Instance.CanHide = false;
		cardsOpenGO.SetActive (true);
		summaryGO.SetActive (false);
		explainGO.SetActive (true);
		extraBonusTitleGo.SetActive (false);
		skipSummary = false;
		// Cards left from the previous open are destroyed; the null check skips entries whose
		// objects are already gone.
		summaryCards.ForEach (x => {
			if (x != null)
			{ Destroy(x.gameObject); }});
		summaryCards.Clear ();

		ActivateRelevantGOs ();
		ParseCustomData ();

		PlayWalkIn ();

		coinsGo.SetActive (false);
		gemsGo.SetActive (false);
		cardsGo.SetActive (false);
		consumablesGo.SetActive (false);
		// Scale zero keeps the "+N" label hidden until IE_PlusContainerUpdate pops it in.
		plusContainer.localScale = Vector3.zero;
		collectButtonTransform.gameObject.SetActive (false);
		extraCollectBtnTrans.gameObject.SetActive (false);
		collectButtonTransform.localScale = Vector3.zero;
		extraCollectBtnTrans.localScale = Vector3.zero;

		// The scaler must be fetched before checkAdsState, which uses it. It is then switched off
		// whatever the ad state was, and only turned back on by the checkAdsState call at the end
		// of the summary.
		extraCollectBtnUIScale = extraCollectBtnTrans.GetComponent<SimpleUIScale>();
		checkAdsState();
		extraCollectBtnUIScale.enabled = false;

		//请求consumables;
		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestConsumables(0));

			// The callback may arrive at any later point; if it brings a list, the extra cards are
			// put straight into the top summary row.
			IDSBonusManager.Instance.RequestBonusSetting(IDSBonusID.ChestExtraBonus, OnExtraBonusSettingCallback);

		IDSEventLog.OutGame("Box_Page");
	}

	/// <summary>
	/// Ready rewarded ad: the extra button is enabled, pulses, gets its saved colour back and an ad
	/// start event is logged. Otherwise it is disabled and grey.
	/// </summary>
	private void checkAdsState()
	{
		if (Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.extraBonus))
		{
			extraCollectBtnUIScale.enabled                  = true;
			extrabuttonCmp.interactable = true;
			extrabuttonImage.color      = extrabuttonImageColor;
			IDSEventLog.AdEvent("Ad_Additionalrewards", AdStatus.start, 0, 0);
		}
		else
		{
			extraCollectBtnUIScale.enabled                  = false;
			extrabuttonCmp.interactable = false;
			extrabuttonImage.color      = Color.gray;
		}
	}

	/// <summary>
	/// A null list leaves extraCardDatas null. A list is stored, skipSummary is set, and each entry
	/// becomes an already-finished card in row1Parent. If this arrives before the summary starts,
	/// the summary later snaps to its final state without the spawn sounds.
	/// </summary>
	private void OnExtraBonusSettingCallback(List<CardData> datas)
	{
		if (datas != null)
		{
			extraCardDatas = datas;
			SkipSummary();

			for (int i = 0; i < datas.Count; ++i)
			{
				Card card = InstantiateExtraCard(datas[i]);
				card.SkipAnimation();
				card.mrScript.Skip();
				PutToSummary(card, true);
			}
		
		}
	}

	/// <summary>
	/// Builds a card from the extra prefab in the top row. The second Init argument is true here,
	/// while chest cards use the one-argument Init. Any running reward effect is stopped.
	/// </summary>
	private Card InstantiateExtraCard(CardData cardData)
	{
		Card card = (Card)GameObject.Instantiate(cardPrefab_Extra, Vector3.zero, Quaternion.identity);
		card.transform.SetParent(row1Parent, false);
		card.Init(cardData, true);
		rewardEffect.Stop ();
		return card;
	}

	/// <summary>
	/// Showing moveParent here is what lets IE_WalkIn go on past its wait and fire ChestDrop.
	/// </summary>
	public override void ShowAnimationComplete ()
	{
		base.ShowAnimationComplete ();
		moveParent.gameObject.SetActive (true);
	}


	void PlayWalkIn () {
		StartCoroutine (IE_WalkIn ());
	}

	bool skipWalkIn = false;
	bool walkInEnded = false;

	/// <summary>
	/// Moves moveParent from (-400,-280) to (250,-300) at 300 units per second in fixed steps. The
	/// distance is about 650.3, so the walk takes about 2.17 s unless skipWalkIn cuts it short;
	/// either way the position then snaps to the end point.
	/// </summary>
	IEnumerator IE_WalkIn() {

		float speed = 300f;
		Vector2 fromPos = new Vector2 (-400f, -280f);
		Vector2 toPos = new Vector2 (250f, -300f);
		float t = 0f;
		float totalDist = Vector2.Distance (fromPos, toPos);
		WaitForFixedUpdate wffu = new WaitForFixedUpdate ();
		moveParent.anchoredPosition = fromPos;
		while (Vector2.Distance (moveParent.anchoredPosition, toPos) > 1f  && !skipWalkIn) {
			moveParent.anchoredPosition = Vector2.Lerp (fromPos, toPos, t);
			// t is the fraction of the path; with a 0.02 s fixed step it grows by 0.02 × 300 /
			// 650.3 ≈ 0.0092 per step.
			t += Time.fixedDeltaTime * speed / totalDist;
			yield return wffu;
		}
		moveParent.anchoredPosition = Vector2.Lerp (fromPos, toPos, 1f);

		// Waits for ShowAnimationComplete to activate moveParent, so ChestDrop never fires during
		// the popup's show animation.
		while (!moveParent.gameObject.activeSelf) {
			yield return null;
		}
		SetTrigger ("ChestDrop");
		// Example: a player total of 12 with 3 consumables from this chest shows 9, and the
		// count-up later adds the 3.
		int total = Singleton<GameSettings>.Instance.playerData.consumables;
		consumablesBaseCount = total - totalConsumablesFromChest;
		consumablesText.text = consumablesBaseCount.ToString ();
	}

	void SetTrigger(string triggerName) {
		for (int i = 0; i < animators.Length; ++i) {
			animators [i].SetTrigger (triggerName);
		}
	}

	void DisableAllChests () {
		for (int i = 0; i < chestObjects.Length; ++i) {
			chestObjects [i].SetActive (false);
		}
	}

	/// <summary>
	/// Turns the chest type into an array index and enables only that chest. The shadow is parented
	/// to that chest, or to the first one when the index is out of range, and reset to zero scale
	/// for IE_ChestShadowUpdate to grow.
	/// </summary>
	void ActivateRelevantGOs()
	{
		bool hasChest = false;
		int chestIndex = (int)popupData.chestType;
		for (int i = 0; i < chestObjects.Length; ++i)
		{
			if (i == chestIndex)
			{
				hasChest = true;
				chestObjects[i].SetActive(true);
			}
			else
			{
				chestObjects[i].SetActive(false);
			}
		}
		chestShadow.parent = chestObjects [hasChest ? chestIndex : 0].transform;
		chestShadow.localScale = Vector3.zero;
		chestShadow.localPosition = Vector3.zero;
		// hasChest is false only when the index falls outside chestObjects, so the fallback fires
		// when the type is none and has no matching slot.
		if (popupData.chestType == ChestRarity.none && !hasChest) {
			// If none set for some reason we activate normal chest (first in array)
			chestObjects[0].SetActive(true);
		}

		// The integer Random.Range excludes the upper bound, so every index in chars can be picked
		// and exactly one character is shown.
		int randCharInd = Random.Range (0, chars.Length);
		for (int i = 0; i < chars.Length; ++i) {
			if (i == randCharInd) {
				chars [i].SetActive (true);
			} else {
				chars [i].SetActive (false);
			}
		}
	}

	/// <summary>
	/// The guide check runs before base.Hide. The fade multiplier of 10 speeds up the closing fade,
	/// and DeactivateGameObject sets it back to 1 for the next open.
	/// </summary>
	public override void Hide ()
	{
		if (isForNewGuide)
		{
			UIMain screen = Singleton<UIScreenController>.Instance.GetScreen (UIScreenType.Main) as UIMain;
			if (screen != null)
				screen.CheckGuide();
		}

		base.Hide();
		myAnimator.SetFloat ("FadeOutMultiplier", 10f);
	}


	/// <summary>
	/// Restores the currency bar unless the PK select screen is current, shows the menu bar on the
	/// world map, puts back the original canvas camera, resets moveParent's x to 0 while keeping y,
	/// and disables all chests.
	/// </summary>
	public override void DeactivateGameObject ()
	{
		base.DeactivateGameObject ();
		if(!UIScreenController.IsCurrentScreen(UIScreenType.PKPlayerSelect)) {
			Singleton<CurrencyBar>.Instance.SetVisibility(true);
		}
		if (UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
		{
			Singleton<UIMenuBar>.Instance.Show();
		}

		cameraToSwitchTo.enabled = false;
		canvas.worldCamera = origCamera;
		Vector2 temp = moveParent.anchoredPosition;
		temp.x = 0;
		moveParent.anchoredPosition = temp;
		DisableAllChests ();
		myAnimator.SetFloat ("FadeOutMultiplier", 1f);
	}

	void ParseCustomData()
	{
		cardsList = GetCardsData((Dictionary<string, string>)popupData.customData);
	}

	/// <summary>
	/// Enqueues coins, gems and consumables first, then common, rare and epic cards, and copies
	/// each into cachedCardList. Card entries are comma-separated "id-count" pairs: "3-5,7-2" under
	/// "common" yields Common cards for unit 3 with 5 and unit 7 with 2. int.Parse throws on text
	/// that is not a number.
	/// </summary>
	Queue<CardData> GetCardsData(Dictionary<string, string> data)
	{
		Queue<CardData> newSorted = new Queue<CardData>();
		int coins = 0;
		if (data.ContainsKey("coinsReward"))
			coins = int.Parse(data["coinsReward"]);

		int gems = 0;
		if (data.ContainsKey("gemsReward"))
			gems = int.Parse(data["gemsReward"]);

		int consumables = 0;
		if (data.ContainsKey("consumables"))
			consumables = int.Parse(data["consumables"]);

		// Entries are built even for zero counts, but only counts above zero are enqueued.
		CardData coinCard = new CardData(){unitID = 0, cardType = CardType.Coins, count = coins};
		CardData gemCard = new CardData(){unitID = 0, cardType = CardType.Gems, count = gems};
		CardData consCard = new CardData(){unitID = Random.Range(0, 8), cardType = CardType.Consumable, count = consumables};

		if (coins > 0) {
			newSorted.Enqueue (coinCard);
			cachedCardList.Add (coinCard);
		}
		if (gems > 0) {
			newSorted.Enqueue (gemCard);
			cachedCardList.Add (gemCard);
		}
		if (consumables > 0) {
			newSorted.Enqueue (consCard);
			cachedCardList.Add (consCard);
		}
		totalConsumablesFromChest = consumables;


		string consumablesData = string.Empty;;
		string commonData = string.Empty;
		string rareData = string.Empty;
		string epicData = string.Empty;

		if (data.ContainsKey ("consumables")) {
			consumablesData = data ["consumables"];
		}
		if (data.ContainsKey ("common")) {
			commonData = data ["common"];
		}
		if (data.ContainsKey ("rare")) {
			rareData = data ["rare"];
		}
		if (data.ContainsKey ("epic")) {
			epicData = data ["epic"];
		}

		// Splitting an empty string gives one empty element, which the Equals checks below skip,
		// so a missing key adds no cards.
		string[] commonSplit = commonData.Split(',');
		string[] rareSplit = rareData.Split(',');
		string[] epicSplit = epicData.Split(',');
		for (int i = 0; i < commonSplit.Length; i++) {
			if (!commonSplit [i].Equals (string.Empty)) {
				CardData cd = new CardData ();
				string[] mySplit = commonSplit [i].Split ('-');
				cd.unitID = int.Parse (mySplit [0]);
				cd.count = int.Parse (mySplit [1]);
				cd.cardType = CardType.Common;
				newSorted.Enqueue (cd);
				cachedCardList.Add (cd);
			}
		}
		for (int i = 0; i < rareSplit.Length; i++) {
			if (!rareSplit [i].Equals (string.Empty)) {
				CardData cd = new CardData ();
				string[] mySplit = rareSplit [i].Split ('-');
				cd.unitID = int.Parse (mySplit [0]);
				cd.count = int.Parse (mySplit [1]);
				cd.cardType = CardType.Rare;
				newSorted.Enqueue (cd);
				cachedCardList.Add (cd);
			}
		}
		for (int i = 0; i < epicSplit.Length; i++) {
			if (!epicSplit [i].Equals (string.Empty)) {
				CardData cd = new CardData ();
				string[] mySplit = epicSplit [i].Split ('-');
				cd.unitID = int.Parse (mySplit [0]);
				cd.count = int.Parse (mySplit [1]);
				cd.cardType = CardType.Epic;
				newSorted.Enqueue (cd);
				cachedCardList.Add (cd);
			}
		}

		// Analytics
		// output the log for DB here
		foreach (CardData item in newSorted)
		{
			if (item.cardType == CardType.Common
				|| item.cardType == CardType.Rare
				|| item.cardType == CardType.Epic)
			{
				var content = new Dictionary<string, object>() {
					{ "type", "card " + item.cardType.ToString() },
					{ "name", Singleton<GameSettings>.Instance.GetUnitData(item.unitID).unitName},
					{ "amount", item.count},
					{ "cause", "chest_open" },
				};

				Analytics.Instance.Reward(content);
			}
			else if (item.cardType == CardType.Coins)
			{
				var content = new Dictionary<string, object>() {
					{ "type", "currency" },
					{ "name", "coins"},
					{ "amount", item.count},
					{ "cause", "chest_open" },
				};

				Analytics.Instance.Reward(content);
			}
			else if (item.cardType == CardType.Gems)
			{
				var content = new Dictionary<string, object>() {
					{ "type", "currency" },
					{ "name", "gems"},
					{ "amount", item.count},
					{ "cause", "chest_open" },
				};

				Analytics.Instance.Reward(content);
			}
			else if (item.cardType == CardType.Consumable)
			{
				var content = new Dictionary<string, object>() {
					{ "type", "consumable" },
					{ "name", "defense card"},
					{ "amount", item.count},
					{ "cause", "chest_open" },
				};

				Analytics.Instance.Reward(content);
			}
		}

		return newSorted;
	}

	/// <summary>
	/// If called before the walk-in ended, the shadow is moved three levels up its parent chain.
	/// walkInEnded is set before ExecuteTap, so that tap takes the card branch rather than the
	/// skip-walk-in branch.
	/// </summary>
	public void DropAndKickOpen(){
		if (!walkInEnded) {
			chestShadow.parent = chestShadow.parent.parent.parent;
		}
		walkInEnded = true;
		ExecuteTap ();
	}

	/// <summary>
	/// The first tap during the walk-in sets skipWalkIn. A tap while the card is animating skips
	/// the animation. A tap after it moves the card to the summary and spawns the next one, or
	/// opens the summary when the queue is empty. Taps after the cards phase set skipSummary.
	/// </summary>
	public void ExecuteTap()
	{
		if(cardsOpenGO.activeSelf)
		{
			if (!walkInEnded) {
				skipWalkIn = true;
			} else if (activeCard != null && !activeCard.AnimationEnded) {
				activeCard.SkipAnimation ();
			} else {
				if (activeCard != null) {
					PutToSummary (activeCard);
					if (activeCard.cd.cardType == CardType.Consumable) {
						// Adds the filed consumable card's amount to the base count, so a later
						// consumable card starts its count-up from the new total.
						consumablesBaseCount += activeCard.cd.count;
					}
				}
				// Stops the previous card's panel sequence so it cannot keep acting on shared
				// panels once the next card becomes activeCard.
				if (containerUpdateCoroutine != null) {
					StopCoroutine (containerUpdateCoroutine);
					containerUpdateCoroutine = null;
				} 
				if (cardsList.Count > 0) {
					InstantiateCard (cardsList.Dequeue ());
					SetTrigger ("ChestKick");
					Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.chestKick);
				} else {
					SwitchToSummary ();
				}
			}
		}
		else
		{
			SkipSummary ();
		}
	}

	public void ChestThrow(){
		StartCoroutine (IE_ChestShadowUpdate ());
	}

	/// <summary>
	/// Grows the shadow by three units of scale per second, so it reaches full size in about 0.33
	/// s. t is not clamped, so the last frame can end slightly above 1.
	/// </summary>
	IEnumerator IE_ChestShadowUpdate() {
		float t = 0f;
		while (t < 1f) {
			t += Time.deltaTime * 3f;
			chestShadow.localScale = Vector3.one * t;
			yield return new WaitForEndOfFrame ();
		}
	}

	/// <summary>
	/// Swaps the card view for the summary view and shows both rows before IE_UpdateSummary starts
	/// animating them.
	/// </summary>
	void SwitchToSummary()
	{
		cardsOpenGO.SetActive (false);
		summaryGO.SetActive (true);
		explainGO.SetActive (false);
		extraBonusTitleGo.SetActive (true);

		row1Parent.gameObject.SetActive(true);
		row2Parent.gameObject.SetActive(true);
		StartCoroutine (IE_UpdateSummary ());
	}

	/// <summary>
	/// Extra bonus cards go to the top row and chest cards to the bottom row. The container scale
	/// is zeroed so IE_UpdateSummary can scale it in, and SetFinalCount is called on the card.
	/// </summary>
	void PutToSummary(Card card, bool isExtraCard = false)
	{
		summaryCards.Add (card);
		card.ShowExtraText ();
		Transform parent = null;

		if(isExtraCard)
		{ parent = row1Parent; }
		else
		{ parent = row2Parent; }

		card.transform.SetParent (parent, false);
		card.containerTransform.localScale = Vector3.zero;
		card.transform.localScale = Vector3.one;
		card.SetFinalCount ();
	}

	/// <summary>
	/// Scales each card to 0.675 along scaleCurve. The speed is multiplied by the card count, so
	/// the whole set takes about one second: with 4 cards, each takes about 0.25 s. The random pick
	/// plays one of four spawn sounds with chances of 23%, 23%, 24% and 30%.
	/// </summary>
	IEnumerator IE_UpdateSummary()
	{
		float scaleSpeed = 1f;
		float finalScale = 0.675f;

		for (int i = 0; i < summaryCards.Count; ++i) {
			float t = 0f;
			Card card = summaryCards [i];
			if (!skipSummary) {
				float rand = Random.value;
				if (rand < 0.23f) {
					Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.cardSpawn1);
				} else if (rand >= 0.23f && rand < 0.46f) {
					Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.cardSpawn2);
				} else if (rand >= 0.46f && rand < 0.70f) {
					Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.cardSpawn3);
				} else {
					Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.cardSpawn4);
				}
			}
			while (t < 1f && !skipSummary) {
				t += Time.deltaTime * scaleSpeed * summaryCards.Count;
				card.containerTransform.localScale = Vector3.one * finalScale * scaleCurve.Evaluate (t);
				yield return null;
			}
			card.containerTransform.localScale = Vector3.one * finalScale;
		}
		// Both collect buttons appear only after every card, then scale in together along
		// scaleCurve over 0.5 s.
		collectButtonTransform.gameObject.SetActive (true);
		extraCollectBtnTrans.gameObject.SetActive (true);
		if (!skipSummary) {
			float t = 0f;
			float dur = 0.5f;
			while (t < dur && !skipSummary) {
				collectButtonTransform.localScale = Vector3.one * scaleCurve.Evaluate (t / dur);
				extraCollectBtnTrans.localScale = collectButtonTransform.localScale;
				t += Time.deltaTime;
				yield return null;
			}
		}
		// Snaps every card and both buttons to their final scale, covering loops that skipSummary
		// cut short.
		for (int a = 0; a < summaryCards.Count; ++a) {
			summaryCards [a].transform.localScale = Vector3.one;
			summaryCards [a].containerTransform.localScale = Vector3.one * finalScale;
		}
		collectButtonTransform.localScale = Vector3.one;
		extraCollectBtnTrans.localScale = Vector3.one;

		// Checked again here because an ad may have become ready while the popup was open.
		checkAdsState();

		skipSummary = true;
	}

	void SkipSummary()
	{
		skipSummary = true;
	}
		
	/// <summary>
	/// With no rewarded ad ready, the popup collects at once; otherwise a confirm dialog is shown
	/// and a second-offer ad event is logged.
	/// </summary>
	public void showTipdialog()
	{
		if (!Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.extraBonus))
		{
			HideSummary();
		}
		else
		{
			tipDialog.SetActive(true);
			IDSEventLog.AdEvent("Ad_Additionalrewards_second", AdStatus.start, 0, 0);
		}
	}

	public void hideTipdialog()
	{
		tipDialog.SetActive(false);
	}

    /// <summary>
    /// Same steps as HideSummary, plus an ad click event.
    /// </summary>
    public void OnClickHideSummary()
    {
        collect.interactable = false;

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.collectChest);

        doNewCollect();

        if ((int)Singleton<GameSettings>.Instance.saveData.tutorialState <= 2)
        {
            IDSEventLogManager.instance.Tutorial("Click_to_collect", "0", string.Empty);
        }

        Singleton<CurrencyBar>.Instance.SetActive(true);

        checkCoinGemsEffects(effectCheckCloseIsFromExtraBonus);

        hideTipdialog();

        IDSEventLog.AdEvent("Ad_Additionalrewards_click", AdStatus.start, 0, 0);

    }

    /// <summary>
    /// Disables the collect button and hides the popup through doNewCollect, then plays currency
    /// effects. These read effectCheckCloseIsFromExtraBonus, which is true only after an extra
    /// bonus was granted.
    /// </summary>
    public void HideSummary()
    {
        collect.interactable = false;

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.collectChest);

        doNewCollect();
        if ((int)Singleton<GameSettings>.Instance.saveData.tutorialState <= 2)
        {
            IDSEventLogManager.instance.Tutorial("Click_to_collect", "0", string.Empty);
        }

        Singleton<CurrencyBar>.Instance.SetActive(true);

        checkCoinGemsEffects(effectCheckCloseIsFromExtraBonus);

        hideTipdialog();
    }


    /// <summary>
    /// With a bonus list, this registers the after-video callback before showing the rewarded ad;
    /// type 1 also logs a click event. Without a list, it collects normally.
    /// </summary>
    public void HideSummary_CollectExtraBonus(int type)
    {
        if (extraCardDatas != null)
        {
            Singleton<AdsController>.Instance.SetAfterVideoAction(collectExtraBonusAdsCallback);
            Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.extraBonus);

            if (type == 1)
            {
                IDSEventLog.AdEvent("Ad_Additionalrewards_click", AdStatus.finish, 0, 0);
            }
        }
        else
        {
            HideSummary();
        }

        hideTipdialog();
    }

	/// <summary>
	/// Runs after the rewarded video. It opens a bonus transaction, adds extraCardDatas to it and
	/// commits it. For the log, the last coin and gem entries win: coin entries of 50 and then 20
	/// log 20.
	/// </summary>
	private void collectExtraBonusAdsCallback()
	{
		effectCheckCloseIsFromExtraBonus = true;
		// 额外的bonus
		IDSBonusManager.Instance.BeginGetbonusTrans(IDSBonusID.ChestExtraBonus);
		IDSBonusManager.Instance.PrepareBonus_ListCardData(extraCardDatas);
		IDSBonusManager.Instance.CommitGetBonusTrans(extraBonusCollectCallBack);

		int coinScore = 0;
		int gemScore  = 0;
		if(extraCardDatas!=null)
		{
			for(int i=0; i<extraCardDatas.Count; ++i)
			{
				CardData item = extraCardDatas[i];
				switch(item.cardType)
				{
					case CardType.Coins:
						coinScore=item.count;
					break;
					case CardType.Gems:
						gemScore=item.count;
					break;
				}
			}
		}
        
        IDSEventLog.AdEvent("Ad_Additionalrewards", AdStatus.finish, coinScore, gemScore);
    }

    /// <summary>
    /// HideSummary runs before the list is cleared, because checkCoinGemsEffects reads
    /// extraCardDatas once the extra flag is set. The success argument is not read.
    /// </summary>
    private void extraBonusCollectCallBack(bool sucess)
    {
		HideSummary();
		extraCardDatas = null;
	}

	/// <summary>
	/// Plays at most one coin effect and one gem effect, however many entries of each type the
	/// chest and bonus lists hold.
	/// </summary>
	void checkCoinGemsEffects(bool hasExtraBonus)
	{
		bool hasCoins = false;
		bool hasGems = false;

		for (int i = 0; i < cachedCardList.Count; ++i) {
			CardData item = cachedCardList [i];
			if (item.cardType == CardType.Coins) {
				hasCoins = true;
			} else if (item.cardType == CardType.Gems) {
				hasGems = true;
			}
		}


		if (hasExtraBonus) {
			for (int i = 0; i < extraCardDatas.Count; ++i) {
				CardData item = extraCardDatas [i];
				if (item.cardType == CardType.Coins) {
					hasCoins = true;
				} else if (item.cardType == CardType.Gems) {
					hasGems = true;
				}
			}
		}

		if (hasCoins) {
			Singleton<CurrencyBar>.Instance.MakeCurrencyEffect (Currency.coins);
		}
		if (hasGems) {
			Singleton<CurrencyBar>.Instance.MakeCurrencyEffect (Currency.gems);
		}
	}

	/// <summary>
	/// Shows the back button on the shop, PK select and world map screens, re-enables collect for
	/// the next open, allows hiding again, and hides the popup.
	/// </summary>
	void doNewCollect() {
		if (Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Shop || Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.PKPlayerSelect
			|| Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.WorldMap) {
			Singleton<CurrencyBar>.Instance.SetBackButtonVisibility (true);
		}
		collect.interactable = true;
		Singleton<PopupManager>.Instance.CanHide = true;
		Hide ();
	}

	/// <summary>
	/// Waits for the collect request to finish. On success it does the same as doNewCollect; on
	/// failure it only re-enables collect, so the player can press it again.
	/// </summary>
	IEnumerator IE_Collect()
	{
		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCollectChestReward ());
		if (Singleton<DatabaseHandler>.Instance.collectChestRewardSuccess) {
			if (Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Shop || Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.PKPlayerSelect
				|| Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.WorldMap) {
				Singleton<CurrencyBar>.Instance.SetBackButtonVisibility (true);
			}
			collect.interactable = true;
			Singleton<PopupManager>.Instance.CanHide = true;
			Hide ();
		} else {
			collect.interactable = true;
		}
	}

	/// <summary>
	/// Spawns the next card at z -100 under cardParent and sets its path points. Counters are set
	/// to their value before the reward so the count-up ends at the real total: 500 coins with a
	/// 120 card shows 380, which then counts up to 500.
	/// </summary>
	Card InstantiateCard(CardData cardData)
	{
		//checkChaoLiuMeiNan		
		if (isForNewGuide && cardData.unitID == 101)
		{
			goChaoLiuMeiNanTip.SetActive(true);
		}
		else
		{
			goChaoLiuMeiNanTip.SetActive(false);
		}

		Card card = (Card)GameObject.Instantiate (cardPrefab, -Vector3.forward * 100f, Quaternion.identity);
		card.transform.SetParent (cardParent, false);
		card.Init (cardData);
		card.mrScript.from = cardFromTransform.position;
		card.mrScript.to = cardToTransform.position;

		activeCard = card;
		RewardEffectType type = RewardEffectType.Count;
		if (card.cd.cardType == CardType.Coins) {
			coinsText.text = (Singleton<GameSettings>.Instance.playerData.coins - card.cd.count).ToString();
			type = RewardEffectType.coin;
		} else if (card.cd.cardType == CardType.Gems) {
			gemsText.text = (Singleton<GameSettings>.Instance.playerData.gems - card.cd.count).ToString();
			type = RewardEffectType.gem;
		} else if (card.cd.cardType == CardType.Common || card.cd.cardType == CardType.Rare || card.cd.cardType == CardType.Epic) {
			type = RewardEffectType.exp;
			UnitData realUnitData = Singleton<GameSettings>.Instance.GetUnitData (cardData.unitID);
			// The count is subtracted from the unit data that GetUnitData returned before unitCard
			// shows it, so the progress bar starts before the reward. The upgrade check adds the
			// count back: 8 cards plus 3 against a requirement of 10 gives true.
			realUnitData.cards -= card.cd.count;
			unitCard.Deinitialize ();
			unitCard.Init (realUnitData, UnitMenuSettings.InitType.chestOpen, false, false);
			Functions.SetLayerRecursive(unitCard.transform, 4);
			activeCard.justUnlocked = realUnitData.justUnlocked;
			activeCard.upgradeAvailable = realUnitData.cards + card.cd.count >= realUnitData.GetNextLevelData().requiredCards;
		} else if (card.cd.cardType == CardType.Consumable) {
			consumablesText.text = consumablesBaseCount.ToString ();
			type = RewardEffectType.consumable;
		}
		// Clears effects, the info text and the "+N" popup left by the previous card before the
		// new sequence starts.
		rewardEffect.Stop ();
		infoText.text = string.Empty;

		if (plusContainerCoroutine != null) {
			StopCoroutine (plusContainerCoroutine);
		}
		plusContainer.localScale = Vector3.zero;

		containerUpdateCoroutine = StartCoroutine (IE_ContainerUpdate(type, card.cd.count));

		return card;
	}

	/// <summary>
	/// Places the panel at the curve's start (x 500), waits for the card animation to end, shows
	/// the panel that matches the type, and slides it to x -250. After a 0.4 s pause it shrinks the
	/// card, pops "+N" and plays the reward effect, and the count-up starts in the effect's
	/// callback. The Count type never picks a panel and ends early.
	/// </summary>
	IEnumerator IE_ContainerUpdate(RewardEffectType type, int count)
	{
		RectTransform rt = otherContainer.GetComponent<RectTransform>();
		Vector2 pos = rt.anchoredPosition;
		float fromX = 500f;
		float toX = -250f;
		float t = 0f;
		pos.x = Functions.UnclampedLerp (fromX, toX, scaleCurve.Evaluate (t));
		rt.anchoredPosition = pos;
		while (!activeCard.AnimationEnded) {
			yield return null;
		}

		if (type == RewardEffectType.coin) {
			coinsGo.SetActive (true);
			gemsGo.SetActive (false);
			cardsGo.SetActive (false);
			consumablesGo.SetActive (false);
		} else if (type == RewardEffectType.gem) {
			coinsGo.SetActive (false);
			gemsGo.SetActive (true);
			cardsGo.SetActive (false);
			consumablesGo.SetActive (false);
		} else if (type == RewardEffectType.exp){
			coinsGo.SetActive (false);
			gemsGo.SetActive (false);
			cardsGo.SetActive (true);
			consumablesGo.SetActive (false);
		} else if (type == RewardEffectType.consumable) {
			coinsGo.SetActive (false);
			gemsGo.SetActive (false);
			cardsGo.SetActive (false);
			consumablesGo.SetActive (true);
		} else {
			yield break;
		}

		while (t <= 1f) {
			pos.x = Functions.UnclampedLerp (fromX, toX, scaleCurve.Evaluate (t));
			t += Time.deltaTime * cardSpeed;
			rt.anchoredPosition = pos;
			yield return null;
		}
			
		yield return new WaitForSeconds (0.4f);

		StartCoroutine (IE_CardScale ());
		plusContainerCoroutine = StartCoroutine (IE_PlusContainerUpdate(type, count));
		if (type == RewardEffectType.coin) {
			yield return rewardEffect.Play (type, coinsIcon.transform, coinsShake, () => 
				{
					StartRewardCountUp (coinsText, count, RewardEffectType.coin);
				});
		} else if (type == RewardEffectType.gem) {
			yield return rewardEffect.Play (type, coinsIcon.transform, gemsShake, () => 
				{
					StartRewardCountUp (gemsText, count, RewardEffectType.gem);
				});
		} else if (type == RewardEffectType.consumable) {
			yield return rewardEffect.Play (type, coinsIcon.transform, consumablesShake, () => 
				{
					StartRewardCountUp (consumablesText, count, RewardEffectType.consumable);
				});
		} else if (type == RewardEffectType.exp) {
			// Only a level-1, just-unlocked unit plays the unlock animation and achievement check,
			// and the exp effect waits for it to finish.
			if (unitCard.unitData.Level == 1 && unitCard.unitData.justUnlocked) {
				if (lockUpdateCoroutine != null) {
					StopCoroutine (lockUpdateCoroutine);
				}
				lockUpdateCoroutine = StartCoroutine (IE_LockUnlock ());
				Singleton<GameSettings>.Instance.isPausedAchievementUpdate = false;
				Singleton<GameSettings>.Instance.CheckCharacterAchievements(unitCard.unitData.uniqueID);
				yield return lockUpdateCoroutine;
			}
			yield return  new WaitForSeconds (0.25f);
			yield return rewardEffect.Play (type, expTarget, cardsShake, () => 
				{
					StartRewardCountUp (cardsText, count, RewardEffectType.exp);
					StartCoroutine (IE_StartCheckOkayImage(count));
				});
		}

		// Cleared so ExecuteTap knows there is no running sequence to stop.
		containerUpdateCoroutine = null;
	}

	/// <summary>
	/// Colours the "+N" text by reward type and pops it along rewardEffectPlusScale over 0.25 s.
	/// </summary>
	IEnumerator IE_PlusContainerUpdate(RewardEffectType type, int count)
	{
		if (type == RewardEffectType.coin) {
			plusText.color = coinsColor;
		} else if (type == RewardEffectType.gem) {
			plusText.color = gemsColor;
		} else if (type == RewardEffectType.exp) {
			plusText.color = cardsColor;
		}
		else if (type == RewardEffectType.consumable) {
			plusText.color = consumableColor;
		}
		float duration = 0.25f;
		float t = 0f;

		plusText.text = "+" + count.ToString ();

		while (t < duration) {
			t += Time.deltaTime;
			float scale = rewardEffectPlusScale.Evaluate (t / duration);
			plusContainer.transform.localScale = new Vector3 (scale, scale, scale);
			yield return null;
		}

		plusContainerCoroutine = null;
	}

	/// <summary>
	/// Shrinks the active card linearly from 1 to 0 over 0.25 s and ends at exactly zero.
	/// </summary>
	IEnumerator IE_CardScale()
	{
		float duration = 0.25f;
		float t = 0f;
		while (t < duration) {
			t += Time.deltaTime;
			activeCard.transform.localScale = Vector3.one - Vector3.one * (t/duration);
			yield return null;
		}
		activeCard.transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// Stops a running panel sequence and hides the coin, gem and card panels and the reward
	/// effect.
	/// </summary>
	void StopContainerUpdate()
	{
		if (containerUpdateCoroutine != null) {
			StopCoroutine (containerUpdateCoroutine);
			coinsGo.SetActive (false);
			gemsGo.SetActive (false);
			cardsGo.SetActive (false);
			rewardEffect.Stop ();
		}
	}

	Coroutine lockUpdateCoroutine;
	Coroutine containerUpdateCoroutine;
	Coroutine plusContainerCoroutine;

	public AnimationCurve lockCurve;

	/// <summary>
	/// Plays the lock tween, shows the unit stats after 0.5 s, then pops the localized unlocked
	/// title over 0.5 s. The clamp keeps t / duration at 1 or below when evaluating the curve.
	/// </summary>
	IEnumerator IE_LockUnlock() {
		unitCard.lockGO.GetComponent<TweenScale> ().PlayForward ();
		yield return new WaitForSeconds (0.5f);
		unitCard.ussStats.SetActive (true);

		float t = 0f;
		float duration = 0.5f;
		infoText.text = ScriptLocalization.Get ("unlockedTitle");
		while (t < duration) {
			t += Time.deltaTime;
			t = Mathf.Clamp (t, 0f, duration);
			float s = rewardEffectPlusScale.Evaluate (t / duration);
			infoText.rectTransform.localScale = new Vector3 (s, s, s);
			yield return null;
		}

		lockUpdateCoroutine = null;
	}

	/// <summary>
	/// After 0.25 s, shows the upgrade title only if the cards plus this reward reach the next
	/// level's requirement, using the same check as InstantiateCard.
	/// </summary>
	IEnumerator IE_StartCheckOkayImage(int count) {
		yield return  new WaitForSeconds (0.25f);
		if (unitCard.unitData.cards + count >= unitCard.unitData.GetNextLevelData().requiredCards) {
			float t = 0f;
			float dur = 0.5f;
			infoText.text = ScriptLocalization.Get ("upgradeAvailableTitle");

			while (t < dur) {
				t += Time.deltaTime;
				t = Mathf.Clamp (t, 0f, dur);
				float s = rewardEffectPlusScale.Evaluate (t / dur);
				infoText.rectTransform.localScale = new Vector3 (s, s, s);
				yield return new WaitForEndOfFrame ();
			}
		}
	}

	void StartRewardCountUp(Text text, float countToAdd, RewardEffectType type) {
		StartCoroutine (IE_RewardCountUp(text, countToAdd, type));
	}

	/// <summary>
	/// Lowers the displayed value by countToAdd, not below 0, keeping any "/total" part: "7/10"
	/// with 3 becomes "4/10".
	/// </summary>
	void InitRewardCountUp(Text text, float countToAdd, bool isExp = false) {
		float initValue = 0;
		string rightSide = string.Empty;
		if (isExp) {
			string[] sides = text.text.Split ('/');
			initValue = int.Parse (sides [0]);
			rightSide = sides [1];
		} else {
			initValue = int.Parse (text.text);
		}
		initValue = Mathf.Max (0, initValue - countToAdd);
		if (isExp) {
			text.text = initValue.ToString ("0") + "/" + rightSide;
		} else {
			text.text = initValue.ToString ("0");
		}
	}

	/// <summary>
	/// Reads the shown value and lerps it up by countToAdd at speed 2, about 0.5 s. For exp the
	/// text is "have/required": "4/10" plus 3 counts up to "7/10", moves the progress bar to 0.7,
	/// grows the text to 1.15 scale, then shrinks it back over 0.2 s.
	/// </summary>
	IEnumerator IE_RewardCountUp(Text text, float countToAdd, RewardEffectType type) {
		float oldValue = 0f;
		float requiredValue = 0f;
		string rightSide = string.Empty;
		if (type == RewardEffectType.exp) {
			string[] sides = text.text.Split ('/');
			oldValue = int.Parse (sides [0]);
			rightSide = sides [1];
			requiredValue = int.Parse (rightSide);
		} else {
			oldValue = int.Parse (text.text);
		}
		float newValue = oldValue + countToAdd;
		float actualValue = oldValue;

		float t = 0f;
		float lerpSpeed = 2f;
		Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.coinCollect);
		while (t < 1f) {
			actualValue = Mathf.Lerp (oldValue, newValue, t);
			t += Time.deltaTime * lerpSpeed;

			// Ends the count early once Functions.IsInRange, given a tolerance of 1, reports the
			// value near the target; it then shows the exact target.
			if (Functions.IsInRange (actualValue, (int)newValue, 1f)) {
				actualValue = newValue;
				t = 1f;
			}
			if (type == RewardEffectType.exp) {
				float timeToScale = 0.2f;
				text.transform.localScale = Vector3.one * Mathf.Lerp (1f, 1.15f, Mathf.Min(t, timeToScale) / timeToScale);
				text.text = actualValue.ToString ("0") + "/" + rightSide;
				float cardProgress = Mathf.Clamp01 (actualValue / requiredValue);
				unitCard.UpdateCardsProgress (cardProgress);
			} else {
				text.text = actualValue.ToString ("0");
			}
			yield return null;
		}
		if (type == RewardEffectType.exp) {
			text.text = newValue.ToString ("0") + "/" + rightSide;

			t = 0f;
			while (t < 0.2f) {
				 text.transform.localScale = Vector3.one * Mathf.Lerp (1.15f, 1f, t / 0.2f);
				t += Time.deltaTime;
				yield return null;
			}
		} else {
			text.text = newValue.ToString ("0");
		}
	}
}
