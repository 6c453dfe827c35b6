/*
 * Presents a single unit card for the static unitData while this screen is visible. Show hides the
 * unit selection screen's area selection object and then calls Init. Init instantiates the card
 * under unitParent and tweens it to unitParent from a scene object named SelectedUnitOriginPoint,
 * which it reparents onto this screen. Hide and ButtonBack destroy that origin point, and Hide
 * also destroys the card, so each Show builds a fresh card.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ShopBuyScreen : UIScreen {
    [Header("References")]
    public RectTransform unitParent;
    public UnitMenuSettings cardPrefab;
    public TextMessageNotSingleton textMessage;
    public Button backButton;

    private UnitMenuSettings instantiatedUnitCard;

    /// <summary>
    /// Init reads this static value when building the card, so it must be assigned before Show is
    /// called.
    /// </summary>
    public static UnitData unitData;

    /// <summary>
    /// Show sets this and Cleanup clears it, so Cleanup destroys the origin point at most once per
    /// Show.
    /// </summary>
    private bool shouldCleanGO;

    private GameObject originPoint;


    public UnitMenuSettings InstantiatedUnitCard {
        get { return instantiatedUnitCard; }
    }

    public override void Show() {
        base.Show();
        shouldCleanGO = true;
        Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection)
            .areaSelectionGo.SetActive(false);
        Init();

    }

    public override void Hide() {
        base.Hide();
        Cleanup();
    }

    void Init() {
        instantiatedUnitCard = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
        instantiatedUnitCard.transform.SetParent(unitParent, false);
        instantiatedUnitCard.transform.localScale = Vector3.one;
        var ttComp = instantiatedUnitCard.GetComponent<TweenTransform>();
        ttComp.to = unitParent.transform;
        ttComp.currentObject = instantiatedUnitCard.gameObject;
        ttComp.currentTransform = instantiatedUnitCard.transform;

        originPoint = GameObject.Find("SelectedUnitOriginPoint");
        if (originPoint) {
            // The origin point is reparented with its world position kept, so it stays where it is
            // but now belongs to this screen, and Cleanup or ButtonBack can destroy it.
            originPoint.transform.SetParent(transform, true);
            ttComp.from = originPoint.transform;
        }
        else {
            // Without an origin point the tween starts and ends at unitParent, so the card simply
            // appears in place.
            ttComp.from = ttComp.to;
        }


        ttComp.PlayForward(true);
        instantiatedUnitCard.Init(unitData, UnitMenuSettings.InitType.unitSelection, false, false);


    }

    void UpdateGemsPriceText(string text) {
        if (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0) {
            // Scales the gem price by the fraction of upgrade time still remaining, with a floor
            // of 1. For example, 25 of 100 seconds left and a gem price of 40 gives 10.
            float percentage =
                (unitData.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime) /
                (float) unitData.GetNextLevelData().upgradeTime;
            int gemsPrice = (int) (unitData.GetNextLevelData().gemPrice * percentage);
            if (gemsPrice < 1) {
                gemsPrice = 1;
            }

            text = gemsPrice.ToString();
        }

        instantiatedUnitCard.usBuyWithGemsValue.text = text;
        instantiatedUnitCard.usBuyWithGemsSpeedValue.text = text;
    }

    private void Cleanup() {
        if (instantiatedUnitCard != null) {
            Destroy(instantiatedUnitCard.gameObject);
        }

        if (shouldCleanGO) {
            shouldCleanGO = false;
            if (originPoint) {
                Destroy(originPoint.gameObject);
            }
        }
    }

    public void ButtonBack() {
        if (originPoint) {
            Destroy(originPoint.gameObject);
        }

        (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.character);
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
    }
}
