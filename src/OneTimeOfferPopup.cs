/*
 * Offers a discounted chest pack for a limited time. Show reloads in-app data, fills the chest
 * sprite, coins, gems and both prices from GameSettings and Purchaser, and starts a per-frame
 * countdown that Hide stops. Continue closes the popup, blocks screen input with the shop's fader
 * and starts the purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

public class OneTimeOfferPopup : PopupTemplate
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

	//=============================================================================================================================
	public override void Show()
	{
		base.Show();
		Singleton<Purchaser>.Instance.ReloadInApps();
		InitOneTimeOffer();

		updateCoroutine = StartCoroutine(IE_Update());
	}
	//=============================================================================================================================
	private void InitOneTimeOffer()
	{
		DealSaleData data = Singleton<GameSettings>.Instance.oneTimeOfferData;

		// The rarity enum's integer value indexes chestSprites, so the array needs an entry for
		// each rarity value.
		chestImage.sprite = chestSprites[(int)data.chestRarity];
		coinsText.text = data.coins.ToString();
		gemsText.text = data.gems.ToString();

		newPriceText.text = Singleton<Purchaser>.Instance.oneTimeOfferIAP.price;
		oldPriceText.text = Singleton<Purchaser>.Instance.oneTimeOfferOriginalIAP.price;
		// The discount text always shows the fixed value 50, not a value worked out from the two
		// prices.
		discountText.text = string.Format(ScriptLocalization.Get("starterPackDiscount"), 50);
	}
	//=============================================================================================================================
	public void ExecuteContinue()
	{
		Hide();
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		Singleton<GameSettings>.Instance.SaveAll();

		// Raycasts are turned off and the shop fader is shown before the purchase starts, blocking
		// input while the purchase runs.
		Singleton<UIScreenController>.Instance.raycaster.enabled = false;
		(Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).iapFader.SetActive(true);
		Singleton<GameSettings>.Instance.isPurchasingIApp = true;
		Singleton<Purchaser>.Instance.BuyProductID(Singleton<Purchaser>.Instance.oneTimeOfferIAP.key);
	}
	//=============================================================================================================================
	public override void ShowAnimationComplete()
	{
		base.ShowAnimationComplete();
		Singleton<PopupManager>.Instance.CanHide = true;
	}
	//=============================================================================================================================
	public override void Hide()
	{
		base.Hide();
		// Stops the countdown started in Show, which otherwise loops forever.
		StopCoroutine(updateCoroutine);
	}
	//=============================================================================================================================
	private IEnumerator IE_Update()
	{
		GameSettings gs = Singleton<GameSettings>.Instance;

		while(true)
		{
			// End time minus server time; for example start 1000, duration 3600 and server time
			// 2000 leave 2600. Once the offer has expired the value is clamped to 0.
			int timeLeft = gs.saveData.oneTimeOfferTime + Singleton<GameSettings>.Instance.oneTimeOfferData.duration - Singleton<TimeManager>.Instance.ServerTime;
			timeLeft = Mathf.Max(timeLeft, 0);
			string finalText = string.Format(ScriptLocalization.Get("starterPackOfferTitle"), Functions.FormatToTime(timeLeft, true, false, true));
			limitedTimeOfferText.text = finalText;

			yield return null;
		}
	}

}
