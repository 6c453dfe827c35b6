/*
 * Shows a purchase confirmation. Show reads the currency from popupData.customData and uses
 * tourneyIndex to pick the product sprite and particle effect: 0 for a chest, 1 for a coin pack, 2
 * for a gem pack. areaIndex selects which variant is shown. The price text, icon and buy-button
 * colour follow the currency. During the BuyChest tutorial step, a gems purchase starts a delayed
 * guide on the buy button. ExecuteContinue plays the buy sound, runs afterOk and closes the popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationPopup : PopupTemplate {

	public Text title;
	public Text description;
	public Text reward;
	public Text price;
	public Image product;
	public Image rewardCoins;
	public Image rewardGems;

	public GameObject gemsIcon;
	public GameObject coinsIcon;

	public Button buy;

	public GameObject[] particles;
	public GameObject[] particlesGems;

	private Currency type;
	[Header("Resources")]
	public Color diamondPrice;
	public Color coinPrice;
	public Color buttonGreen;
	public Color buttonPink;
	public Color buttonDisabled = new Color32(167, 169, 172, 255);

	public override void Show() {
		base.Show();

		// customData carries the Currency value as an integer and is cast here.
		type = (Currency)popupData.customData;

		description.text = popupData.title;
		reward.text = popupData.text;
		gemsIcon.SetActive(false);
		coinsIcon.SetActive(false);
		rewardCoins.gameObject.SetActive(false);
		rewardGems.gameObject.SetActive(false);
		//Deactivate all unused Particle systems
		for (int i = 0; i < particles.Length; i++) {
			particles[i].SetActive(false);
		}
		//Deactivate all unused Gems particle systems
		for (int i = 0; i < particlesGems.Length; i++) {
			particlesGems[i].SetActive(false);
		}

		// areaIndex picks both the sprite and the particle slot. For example, tourneyIndex 1 with
		// areaIndex 2 loads "CoinsIAP_2" and activates particles[2]. Any other tourneyIndex leaves
		// the product sprite unchanged.
		if(popupData.tourneyIndex == 0) {
			product.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(popupData.areaIndex), typeof(Sprite)) as Sprite;
		}
		else if(popupData.tourneyIndex == 1) {
			product.sprite = Resources.Load("CoinsIAP_" + popupData.areaIndex, typeof(Sprite)) as Sprite;
			rewardCoins.gameObject.SetActive(true);
			//We paint the text price (Yellow)
			reward.color = coinPrice;
			//Activate Particle for special coins System;
			for (int i = 0; i < particles.Length; i++) {
				particles[i].SetActive(false);
			}
			particles[popupData.areaIndex].SetActive(true);

		}
		else if (popupData.tourneyIndex == 2) {
			product.sprite = Resources.Load("GemsIAP_" + popupData.areaIndex, typeof(Sprite)) as Sprite;
			rewardGems.gameObject.SetActive(true);
			//We paint the text price (blue)
			reward.color = diamondPrice;
			//Activate Particle for special Gems System;
			for (int i = 0; i < particlesGems.Length; i++) {
				particlesGems[i].SetActive(false);
			}
			particlesGems[popupData.areaIndex].SetActive(true);
		}

		// Both currencies show popupData.coins as the amount. Only gems also recolour the price
		// text. Any other currency leaves the price text, icons and button colour as they were.
		switch (type) {
			case Currency.coins:
				price.text = Functions.FormatToCurrency(popupData.coins);
				gemsIcon.SetActive(false);
				coinsIcon.SetActive(true);
				//We paint the button with gold color green for coins.
				buy.image.color = buttonGreen;
				break;
			case Currency.gems:
				price.color = diamondPrice;
				price.text = Functions.FormatToCurrency(popupData.coins);
				coinsIcon.SetActive(false);
				gemsIcon.SetActive(true);
				//We paint the button with gold color Purple for diamonds.
				buy.image.color = buttonPink;
				break;
		}

		if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.BuyChest && type == Currency.gems) {
			StartCoroutine(startGuide());
		}
	}

	IEnumerator startGuide() {
		// The guide starts 0.6 seconds after Show. It is begun, offset, aimed at the buy button
		// and then started, in that order.
		yield return new WaitForSeconds(0.6f);
		Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
		Singleton<NewGuideManagerCanvas>.Instance.SetGuideOffset(new Vector3(1, 0, 0));
		Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(buy.transform, GuideOverType.Button, false);
		Singleton<NewGuideManagerCanvas>.Instance.StartGuide();
	}

	public void ExecuteContinue() {
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buy);
		popupData.afterOk();
		// Calling base.Hide skips this class's Hide override, so only the buy sound plays and not
		// the tap sound as well.
		base.Hide();
	}

	public override void Hide() {
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		base.Hide();
	}
}
