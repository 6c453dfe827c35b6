/*
 * Shows a character offer with texts from the popup data and a fresh copy of the Transform passed
 * as customData. The copy is placed in the model container on the PopUps layer. The icon and
 * button colour shown with the price depend on the type. Continuing runs the popup's afterOk
 * callback and hides with the buy sound.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class BuyCharacterPopup : PopupTemplate 
{
    public Text title;
    public Text description;
    public Text reward;
    public Text price;
    public Image product;
    public Image rewardCoins, rewardGems;
    public GameObject gemsIcon, coinsIcon;
    public Button buy;
    public GameObject[] particles;
    public GameObject[] particlesGems;
    
    private int type;
    private Transform instantiatedModel;

    public Transform modelContainer;
    public Color buttonDisabled = new Color(167f / 255f, 169f / 255f, 172f / 255f);
    [Header("Resources")]
    public Color diamondPrice;
    public Color coinPrice;
    public Color buttonGreen;
    public Color buttonPink;

    public override void Show()
    {
        base.Show();

        // tourneyIndex carries the price type here: 1 shows coins with the green button, 2 shows
        // gems with the pink one, and any other value leaves the price untouched.
        type = popupData.tourneyIndex;

        description.text = popupData.title;
        reward.text = popupData.text;
        gemsIcon.SetActive(false);
        coinsIcon.SetActive(false);
        rewardCoins.gameObject.SetActive(false);
        rewardGems.gameObject.SetActive(false);

        for (int i = 0; i < particles.Length; i++)
            particles[i].SetActive(false);

        for (int i = 0; i < particlesGems.Length; i++)
            particlesGems[i].SetActive(false);

        // The previous model is destroyed at once, so only one copy sits in the container.
        if (instantiatedModel)
            DestroyImmediate(instantiatedModel.gameObject);

        int areaID = popupData.areaIndex;

        CharacterSkin skin = GameSettings.Instance.GetCharacterSkinInfo(0, areaID);

        // customData must be a Transform, or the cast throws.
        instantiatedModel = Instantiate<Transform>((Transform)popupData.customData);
        instantiatedModel.gameObject.SetActive(true);
        instantiatedModel.SetParent(modelContainer);
        instantiatedModel.localPosition = Vector3.zero;
        // Scaled uniformly by 180 relative to the container.
        instantiatedModel.localScale = Vector3.one * 180;

        Functions.SetLayerRecursive(instantiatedModel, LayerMask.NameToLayer("PopUps"));

        switch (type)
        {
            case 1:
                price.text = Functions.FormatToCurrency(popupData.coins);
                gemsIcon.SetActive(false);
                coinsIcon.SetActive(true);
                buy.image.color = buttonGreen;
                break;
            case 2:
                price.color = diamondPrice;
                price.text = Functions.FormatToCurrency(popupData.coins);
                coinsIcon.SetActive(false);
                gemsIcon.SetActive(true);
                buy.image.color = buttonPink;
                break;
            default:
                break;
        }
    }

    public void ExecuteContinue()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buy);
        popupData.afterOk();
        // Calls base.Hide directly, so the tap sound in the override is not played after the buy
        // sound.
        base.Hide();
    }

    public override void Hide()
    {
        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap);
        base.Hide();
    }
}
