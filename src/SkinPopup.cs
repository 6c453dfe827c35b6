/*
 * Previews and sells one character skin. Show reads the character and skin ids from popupData,
 * shows a gem or coin price, and puts a copy of the supplied model in the popup. ExecuteBuy locks
 * the button and popup dismissal, then sends the purchase to DatabaseHandler. RequestStatus
 * reports the result. On success it updates the skin in a way that depends on the current screen,
 * then closes; on failure it restores the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinPopup : PopupTemplate {

	public Text title;
	public Button buy;
	public Text buyText;
	public Text priceValue;
	public Image gemsIcon;
	public Image coinsIcon;
	public Transform modelContainer;
	/// <summary>
	/// Button tint while a purchase is pending.
	/// </summary>
	private Color disabledButton = Color.gray;

	[Header ("Resources")]
	public Color diamondPrice;
	public Color coinsPrice;
	public Color buttonGreen;
	public Color buttonPink;

	/// <summary>
	/// The preview model from the last Show; it is destroyed before a new one is created.
	/// </summary>
	private Transform instantiatedModel;

	/// <summary>
	/// Set in Show from popupData.tourneyIndex.
	/// </summary>
	private int charID;
	/// <summary>
	/// Set in Show from popupData.areaIndex.
	/// </summary>
	private int skinID;
	
	public override void Show()
	{
		base.Show();

		buy.interactable = true;

		if (instantiatedModel)
		{
			// DestroyImmediate removes the old model at once, so it can't appear beside the new
			// one this frame.
			DestroyImmediate(instantiatedModel.gameObject);
		}

		charID = popupData.tourneyIndex;
		skinID = popupData.areaIndex;
		CharacterSkin sd = Singleton<GameSettings>.Instance.GetCharacterSkinInfo(skinID, charID);
		Analytics.Instance.logSkinPopup(skinID.ToString(),charID.ToString());
		title.text = Singleton<GameSettings>.Instance.GetUnitData(sd.charID).unitName.ToUpper();
		// A skin with a gem price above zero is sold for gems; otherwise it uses the coin price
		// and the green button.
		if (sd.gems>0)
		{
			coinsIcon.gameObject.SetActive (false);
			gemsIcon.gameObject.SetActive (true);
			priceValue.color = diamondPrice;
			priceValue.text = sd.gems.ToString();
			buy.image.color = buttonPink;
		}
		else
		{
			gemsIcon.gameObject.SetActive (false);
			coinsIcon.gameObject.SetActive (true);
			priceValue.text = sd.coins.ToString();
			priceValue.color = coinsPrice;
			buy.image.color = buttonGreen;
		}

		// popupData.customData must hold a Transform, or the cast throws.
		instantiatedModel = Instantiate((Transform)popupData.customData);
		instantiatedModel.gameObject.SetActive(true);
		instantiatedModel.SetParent(modelContainer);
		instantiatedModel.localPosition = Vector3.zero;
		// The model is scaled up 180 times and moved to the PopUps layer, recursively, so it
		// renders at popup size with the popup's layer.
		instantiatedModel.localScale = Vector3.one*180;
		Functions.SetLayerRecursive(instantiatedModel,LayerMask.NameToLayer("PopUps"));
	}

	public void ExecuteBuy()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);

		// Locks the button and the popup's dismissal until RequestStatus is called.
		buy.interactable = false;
		buy.image.color = disabledButton;
		Singleton<PopupManager>.Instance.CanHide = false;
	
		// Sends the ids straight from popupData; the ids are the same ones cached in Show.
		Singleton<DatabaseHandler>.Instance.RequestBuySkin(popupData.tourneyIndex, popupData.areaIndex );
	}

	public void RequestStatus(bool success)
	{
		// Dismissal is unlocked whether the purchase succeeded or failed.
		Singleton<PopupManager>.Instance.CanHide = true;

		if (success)
		{
			Analytics.Instance.logSkinBuy(skinID.ToString(),charID.ToString());
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buy);

			// On the upgrade screen, the open unit card shows the new skin at once.
			if (Singleton<UIScreenController>.Instance.currentScreen is UpgradeScreen)
			{
				(Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.UpgradeScreen) as UpgradeScreen).InstantiatedUnitCard.SetSkin(skinID);
			}

			if(Singleton<UIScreenController>.Instance.currentScreen is CharactersScreen )
			{
				// The characters screen applies the skin through its own afterOk callback, so the
				// skin is not updated here.
				if(popupData.afterOk!=null)
				popupData.afterOk();
			}
            else if (Singleton<UIScreenController>.Instance.currentScreen is UIShop)
            {
                Singleton<DatabaseHandler>.Instance.RequestSkinUpdate(charID, skinID);
                Singleton<GameSettings>.Instance.SetUnitSkin(charID, skinID);

                // In the shop, the skin is applied and tab 5 is reopened so the shop list
                // refreshes.
                Singleton<UIScreenController>.Instance.GetScreen<UIShop>(UIScreenType.Shop).OnNavBarClicked(5);
                IDSEventLogManager.instance.Shop("Skin_buy","3",charID+"-"+skinID);

            }
            else
			{
                Singleton<DatabaseHandler>.Instance.RequestSkinUpdate(charID, skinID);
                Singleton<GameSettings>.Instance.SetUnitSkin(charID,skinID);
			}
            
            Hide();

		}
		else
		{
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);

			buy.interactable = true;
			// The active icon shows which currency applied, and so picks the button color to
			// restore.
			if (!coinsIcon.gameObject.activeSelf)
			{
				buy.image.color = buttonPink;
			}
			else
			{
				buy.image.color = buttonGreen;
			}

			
		}
	}

	public override void ShowAnimationComplete ()
	{
		base.ShowAnimationComplete ();

		Singleton<PopupManager>.Instance.CanHide = true;
	}

	public override void Hide ()
	{
		base.Hide ();
	}
}
