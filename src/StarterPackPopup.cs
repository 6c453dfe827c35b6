/*
 * Shows the starter pack sale with its contents, discount, prices and a live countdown. Show
 * reloads the in-app products, fills the texts from starterPackSaleData and the Purchaser's
 * product list, and starts a per-frame countdown coroutine. Hide stops that coroutine.
 * ExecuteContinue closes the popup, blocks input and starts the store purchase of the starter
 * pack.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;
using System.Collections.Generic;

public class StarterPackPopup : PopupTemplate
{
	public Text limitedTimeOfferText;
	public Image chestImage;
	public Text chestNameText;
	public Text coinsText;
	public Text gemsText;
	public Text discountText;
	public Text oldPriceText;
	public Text newPriceText;

	[Header("Sprites")]
	public Sprite[] chestSprites;

	private Coroutine updateCoroutine;

	public override void Show ()
	{
		base.Show ();
		
		Singleton<Purchaser>.Instance.ReloadInApps();
		InitStarterPack();
		updateCoroutine = StartCoroutine(IE_Update());
	}

	void InitStarterPack ()
	{
		DealSaleData dealSaleData = Singleton<GameSettings>.Instance.starterPackSaleData;
		// The rarity's enum value indexes chestSprites, so the array must follow the order of the
		// Rarity values.
		chestImage.sprite = chestSprites[(int)dealSaleData.chestRarity];
		for(int i = 0; i < Singleton<Purchaser>.Instance.iapList.Count; ++i){
			Purchaser.IAPProduct info = Singleton<Purchaser>.Instance.iapList[i];
			// The chest name comes from the first chest product whose id matches the chest
			// rarity; with no match the text keeps its previous value.
			if (info.type == ShopItemType.chest && info.id == (int)dealSaleData.chestRarity) {
				chestNameText.text = info.productName;
				chestNameText.text = chestNameText.text.Replace ("(FLING FIGHTERS)", string.Empty);
				break;
			}
		}
		coinsText.text = dealSaleData.coins.ToString();
		gemsText.text = dealSaleData.gems.ToString();

		// Discount % off:
		int discount = Mathf.CeilToInt( ( 1f - (float)Singleton<Purchaser>.Instance.starterPackIAP.priceDecimal / (float)Singleton<Purchaser>.Instance.starterPackOriginalIAP.priceDecimal) * 100f );
		discountText.text = string.Format(ScriptLocalization.Get("starterPackDiscount"), discount.ToString());

		// Prices
		newPriceText.text = Singleton<Purchaser>.Instance.starterPackIAP.price;
		oldPriceText.text = Singleton<Purchaser>.Instance.starterPackOriginalIAP.price;
	}

	
	public void ExecuteContinue()
	{
		// The popup is hidden before the purchase starts, which also stops the countdown.
		Hide();
		Singleton<AudioManager>.Instance.PlayEffect (Singleton<AudioMenu>.Instance.buttonTap);

		Singleton<GameSettings>.Instance.SaveAll();

		// Turning off the raycaster and showing the shop's fader blocks UI input while the store
		// purchase runs.
		Singleton<UIScreenController>.Instance.raycaster.enabled = false;
		(Singleton<UIScreenController>.Instance.GetScreen (UIScreenType.Shop) as UIShop).iapFader.SetActive (true);
		Singleton<GameSettings>.Instance.isPurchasingIApp = true;
		Singleton<Purchaser>.Instance.BuyProductID(Singleton<Purchaser>.Instance.starterPackIAP.key);
	}

	public override void ShowAnimationComplete()
	{
		base.ShowAnimationComplete();
		Singleton<PopupManager>.Instance.CanHide = true;
	}

	public override void Hide ()
	{
		base.Hide ();
		StopCoroutine(updateCoroutine);
	}

	
	private IEnumerator IE_Update()
	{
		GameSettings gs = Singleton<GameSettings>.Instance;
		while(true)
		{
			// The offer ends at its start time plus its duration. For example, start 1000,
			// duration 3600 and server time 4000 leave 600, and the clamp shows 0 once the offer
			// has ended.
			int timeLeft = gs.saveData.starterPackOfferTime + Singleton<GameSettings>.Instance.starterPackSaleData.duration - Singleton<TimeManager>.Instance.ServerTime;
			timeLeft = Mathf.Max(timeLeft, 0);

			string finalText = string.Format(ScriptLocalization.Get("starterPackOfferTitle"), Functions.FormatToTime(timeLeft, true, false, true));
			limitedTimeOfferText.text = finalText;

			// Yielding null runs the loop once per frame until Hide stops it.
			yield return null;
		}
	}
}
