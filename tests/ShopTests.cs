/*
 * Drives the shop screen from the MapShopTest fixture: the chest list and card tabs, the video
 * chest, coin packs bought with gems or after an ad, and the limited-time deals that appear when a
 * popup closes. OpenShop lets five frames pass, switches screens, then waits thirty more so the
 * lists are built. Later steps likewise wait frames for popups to open or close. Most asserts
 * compare Player with Server.Player so that both copies of the balances agree.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests : MapShopTest
{
    void OpenShop()
    {
        Frames(5);
        screens.SwitchToScreen(UIScreenType.Shop);
        Frames(30);
    }

    /// <summary>
    /// The fighter cards are split over two containers, so both are counted.
    /// </summary>
    int Cards => shop.characterContent1.transform.childCount + shop.characterContent2.transform.childCount;

    [Fact]
    public void ShopListsChestsAndCardsAndSellsAChestForGems()
    {
        BuildMenu();
        I2.Loc.LocalizationManager.CurrentLanguage = "German"; // free items read GRATIS
        // Moving the free chest's time an hour ahead keeps it unclaimable for this test.
        Server.Player.FreeChestAt += 3600;
        OpenShop();
        shop.OnNavBarClicked(4);
        Frames(30);
        Assert.Equal(Server.Data.Units.Count - 1, Cards); // every fighter but the one the player starts with
        shop.OnNavBarClicked(5);
        Frames(30);
        Assert.Equal(1, Cards); // the second skin of that one

        shop.OnNavBarClicked(0);
        Frames(30);
        UIShopItem[] items = shop.content.GetComponentsInChildren<UIShopItem>();
        // Display order: the three priced chests first, then the chest with Id 0.
        Assert.Equal(new[] { 1, 2, 3, 0 }, items.Select(i => i.Id));
        Assert.Equal("30", items[0].price.text);
        items[0].OnBuyClicked();
        Frames(5);
        popups.confirmationPopup.ExecuteContinue();
        Frames(5);
        Assert.IsType<ChestOpenPopup>(popups.GetActualPopup);
        // 50 starting gems minus the 30-gem price, plus whatever gems the opened chest adds.
        Assert.Equal(50 - 30 + Reward("gemsReward"), Player.gems);
        Assert.Equal(Server.Player.Gems, Player.gems);
        Assert.False(items[3].buy.interactable); // the free chest still waits for its timer
    }

    [Fact]
    public void VideoChestOpensForAnAd()
    {
        BuildMenu();
        Singleton<GameSettings>.Instance.freeChestActiveType = ChestRarity.medium; // nothing sets it in the game: the offer's spawner is missing
        OpenShop();
        UIShopItem video = shop.content.GetComponentsInChildren<UIShopItem>().First(i => i.Id == 1);
        Assert.Equal("FREE", video.price.text);
        video.OnBuyClicked();
        Frames(5);
        Assert.IsType<ChestOpenPopup>(popups.GetActualPopup);
        Assert.Equal(1, Reward("chestRarity"));
        Assert.Equal(50 + Reward("gemsReward"), Server.Player.Gems);
        Assert.Equal(Server.Player.Gems, Player.gems);
    }

    /// <summary>A shop card for the product, as UIShop makes one for the products of a category.</summary>
    UIShopItem Item(Purchaser.IAPProduct product)
    {
        // Instantiated under the shop's content and given its scroll rect, like the cards the shop
        // lists for a category.
        UIShopItem item = Object.Instantiate(shop.shopItemPrefab, shop.content.transform).GetComponent<UIShopItem>();
        item.Init(product, shop.myScrollRect);
        return item;
    }

    [Fact]
    public void CoinPacksSellForGemsOrComeFreeAfterAnAd()
    {
        BuildMenu();
        OpenShop();
        UIShopItem pack = Item(Singleton<Purchaser>.Instance.iapList.First(p => p.type == ShopItemType.coin && p.id == 1));
        pack.OnBuyClicked();
        Frames(5);
        popups.confirmationPopup.ExecuteContinue();
        Frames(5);
        // The purchase uses up all the gems and puts 1000 coins in both copies of the player.
        Assert.Equal(1000, Player.coins);
        Assert.Equal(0, Player.gems);
        Assert.Equal(1000, Server.Player.Coins);

        pack.OnBuyClicked();
        Frames(5);
        // With no gems left, a second buy only shows the message: no popup opens and the coins
        // stay at 1000.
        Assert.Equal("Not enough gems!", Singleton<TextMessage>.Instance.message.text);
        Assert.Null(popups.GetActualPopup);
        Assert.Equal(1000, Server.Player.Coins);

        // A product built here with 300 reward coins. Buying it after the ad gives 1000 + 300 =
        // 1300 coins and then disables its button.
        UIShopItem free = Item(new Purchaser.IAPProduct { id = 100, key = "coins100", productName = "money talks", rewardCoins = 300, type = ShopItemType.coin, isValid = true });
        Assert.True(free.buy.interactable);
        free.OnBuyClicked();
        Frames(5);
        Assert.Equal(1300, Server.Player.Coins);
        Assert.Equal(1300, Player.coins);
        Assert.False(free.buy.interactable);
    }

    /// <summary>Opens and closes a popup: the deals are checked when one closes.</summary>
    void CloseAPopup()
    {
        // Sixty frames after the close leave time for the deal check to run.
        popups.ShowConsumablesPopup(0);
        Frames(5);
        popups.consumablesPopup.ExecuteClose();
        Frames(60);
    }

    [Fact]
    public void DealsShowTheirOfferAndCountdownAndTheStoreLeavesThemUnpaid()
    {
        BuildMenu(offers: true);
        Frames(5);
        CloseAPopup();
        DealController deals = Singleton<UIMenuBar>.Instance.dealController;
        Assert.Equal(DealController.DealType.StarterPack, deals.ActiveDeal);
        StarterPackPopup pack = popups.starterpackPopup;
        Assert.Same(pack, popups.GetActualPopup);
        Assert.Equal("1000", pack.coinsText.text);
        string countdown = pack.limitedTimeOfferText.text;
        Frames(60);
        Assert.NotEqual(countdown, pack.limitedTimeOfferText.text);
        // The second deal's timer starts at 23:59, a day-long window that has just begun.
        Assert.StartsWith("23:59:", deals.deals[1].dealTimerText.text);
        // Continuing goes through the store, which leaves the player unpaid. Coins and gems stay
        // at 500 and 50, and neither the purchase flags nor the fader stays set.
        pack.ExecuteContinue();
        Frames(60);
        Assert.Equal(500, Player.coins);
        Assert.Equal(50, Player.gems);
        Assert.False(Server.Player.BoughtInapp);
        Assert.False(Singleton<GameSettings>.Instance.isPurchasingIApp);
        Assert.False(shop.iapFader.activeSelf);

        // 86400 seconds, one day, ends the starter pack. No deal is active until a popup closes
        // again.
        Singleton<TimeManager>.Instance.SetTime(Singleton<TimeManager>.Instance.ServerTime + 86400);
        Frames(5);
        Assert.Equal(DealController.DealType.None, deals.ActiveDeal);
        CloseAPopup();
        Assert.Equal(DealController.DealType.OneTimeOffer, deals.ActiveDeal);
        OneTimeOfferPopup offer = popups.oneTimeOfferPopup;
        Assert.Same(offer, popups.GetActualPopup);
        Assert.Equal("3000", offer.coinsText.text);
        // The one-time offer's timer starts at 00:59, an hour-long window.
        Assert.StartsWith("00:59:", deals.deals[0].dealTimerText.text);
        offer.ExecuteContinue();
        Frames(60);
        Assert.Equal(500, Server.Player.Coins);
        Assert.False(Server.Player.BoughtInapp);
        Assert.False(Singleton<GameSettings>.Instance.isPurchasingIApp);
    }
}
