/*
 * Tests the daily bonus, the daily reward tiers, the lucky wheel and the keys popup; each popup is
 * built with Popup and given the children its code reads. Every call runs through Tap, so it
 * happens in Update with a few frames for its requests, and each test checks that the server
 * record and the client's data agree and that no exception was logged.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DailyRewardsTests : UnitMenuTest
{
    DailyBonusPopup DailyBonus()
    {
        DailyBonusPopup popup = PopupManager.Instance.dailyBonusPopup = Popup<DailyBonusPopup>();
        // Each slot of the popup's bonuses array gets a new day with two card meshes, six texts, a
        // title and a rotation tween with its state.
        for (int i = 0; i < popup.bonuses.Length; i++)
        {
            DailyBonusPopup.DailyBonusDay day = new DailyBonusPopup.DailyBonusDay();
            day.myTransform = Build<RectTransform>(popup.transform);
            day.cardMeshes = new[] { Build<MeshRenderer>(day.myTransform), Build<MeshRenderer>(day.myTransform) };
            day.texts = Enumerable.Range(0, 6).Select(t => Build<Text>(day.myTransform)).ToArray();
            day.dayTitle = Build<Text>(day.myTransform);
            day.rotate = Build<TweenRotation>(day.myTransform);
            day.rotate.gameObject.AddComponent<TweenState>();
            day.cardEffects = new ParticleSystem[0];
            popup.bonuses[i] = day;
        }
        return popup;
    }

    [Fact]
    public void DailyBonusGivesTheDaysCardsOnceADay()
    {
        Menu();
        DailyBonusPopup popup = DailyBonus();
        // The first check of the day opens the bonus; collecting day 0 gives 5 cards of a common
        // unit, 6 in total when that unit is Thor, who already holds one.
        Tap(() => GameSettings.Instance.CheckDailyBonus());
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        Assert.True(popup.doubleCollect.gameObject.activeSelf);
        Tap(() => popup.ExecuteContinue());
        EngineLoop.RunFor(4);

        int unit = GameSettings.Instance.saveData.dailyCommonID;
        Assert.Equal(Rarity.Common, GameSettings.Instance.GetUnitData(unit).unitRarity);
        Assert.Equal(GameSettings.Instance.GetUnitData(unit).unitName.ToUpper(), popup.bonuses[0].texts[0].text);
        Assert.Equal("5x", popup.bonuses[0].texts[1].text);
        Assert.Equal(Server.Player.Character(unit).Cards, GameSettings.Instance.GetUnitData(unit).cards);
        Assert.Equal(unit == Thor ? 6 : 5, Server.Player.Character(unit).Cards);
        Assert.True(popup.close.gameObject.activeSelf);
        Tap(() => popup.Hide());
        FadedOut(popup);

        // A second check on the same day opens nothing.
        Tap(() => GameSettings.Instance.CheckDailyBonus());
        Assert.Null(PopupManager.Instance.GetActualPopup);
        Assert.Empty(errors);
    }

    [Fact]
    public void DailyBonusVideoDoublesTheDaysCoins()
    {
        Menu();
        // DailyIndex 1 is the second day, worth 1500 coins; the video pays it twice: 500 + 3000.
        Server.Player.DailyIndex = 1;
        Refresh();
        DailyBonusPopup popup = DailyBonus();
        Tap(() => GameSettings.Instance.CheckDailyBonus());
        Assert.Equal(string.Format(I2.Loc.ScriptLocalization.Get("dailyCoins"), 1500), popup.bonuses[1].texts[2].text);
        Tap(() => popup.ExecuteContinue2());
        EngineLoop.RunFor(2);
        Assert.Equal(500 + 2 * 1500, Server.Player.Coins);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        Assert.True(popup.close.gameObject.activeSelf);
        Assert.Empty(errors);
    }

    DailyRewardsPopup DailyRewards()
    {
        DailyRewardsPopup popup = PopupManager.Instance.dailyRewardsPopup = Popup<DailyRewardsPopup>();
        DailyRewardItem item = Build<DailyRewardItem>(prefabs.transform);
        item.gemsSprite = new Sprite[5];
        item.coinsSprite = new Sprite[5];
        Images(item);
        popup.leaderboardItemPrefab = item.transform;
        popup.gemsScroll.verticalScrollbar = Build<Scrollbar>(popup.transform);
        popup.coinsScroll.verticalScrollbar = Build<Scrollbar>(popup.transform);
        popup.NavBarItems = new[] { new GameObject("Gems"), new GameObject("Coins") };
        return popup;
    }

    /// <summary>Claims each tier of the tab after its video; returns the amounts paid, in order.</summary>
    static int[] ClaimAll(Transform content, Func<int> balance)
    {
        // Six slots, one more than the five tiers: the loop stops when no claimable button is
        // left, so the last slot stays 0, and the assert expects the config followed by 0.
        int[] paid = new int[6];
        for (int i = 0; i < paid.Length; i++)
        {
            // The next tier is the first item whose button is both shown and clickable.
            DailyRewardItem next = content.GetComponentsInChildren<DailyRewardItem>().FirstOrDefault(x => x.gemButton.gameObject.activeSelf && x.gemButton.interactable);
            if (next == null) break;
            int before = balance();
            Tap(() => next.gemButton.onClick.Invoke());
            EngineLoop.Run(5);
            paid[i] = balance() - before;
        }
        return paid;
    }

    [Fact]
    public void DailyRewardsPayEachTierAfterItsVideoAndStopAtTheLast()
    {
        Menu();
        DailyRewardsPopup popup = DailyRewards();
        Tap(() => PopupManager.Instance.ShowDailyRewardsPopup());
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);

        Assert.Equal(popup.GemsConfig.Append(0), ClaimAll(popup.gemsContent, () => Server.Player.Gems));
        Assert.Equal(Server.Player.Gems, GameSettings.Instance.playerData.gems);
        Assert.Equal(5, Server.Player.FreeGemsTaken);
        Tap(() => popup.OnNavBarClicked(1));
        Assert.Equal(popup.CoinsConfig.Append(0), ClaimAll(popup.coinsContent, () => Server.Player.Coins));
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        Assert.Empty(errors);
    }

    LuckyturntablePopup Lucky()
    {
        LuckyturntablePopup.ltData = null; // the wheel's data is fetched again, not kept from an earlier test
        return PopupManager.Instance.luckyturntablePopup = Popup<LuckyturntablePopup>(popup =>
        {
            // Six wheel slots, each with four content images and their objects.
            popup.luckyItems = new LuckyturntableItem[6];
            for (int i = 0; i < 6; i++)
            {
                LuckyturntableItem item = popup.luckyItems[i] = Build<LuckyturntableItem>(popup.transform);
                item.contentImages = Enumerable.Range(0, 4).Select(k => Build<Image>(item.transform)).ToArray();
                item.contentObjs = item.contentImages.Select(k => k.gameObject).ToArray();
            }
            Card card = popup.awardCard = Build<Card>(popup.transform);
            Parts(card);
            // Six card objects with mesh renderers, and colour arrays of 3, 2 and 1 settings.
            card.cardGos = new GameObject[6];
            for (int i = 0; i < 6; i++)
            {
                card.cardGos[i] = Build<RectTransform>(card.transform).gameObject;
                Build<MeshRenderer>(card.cardGos[i].transform);
            }
            card.currencyGOs = new[] { new GameObject("Coins"), new GameObject("Gems") };
            card.unitsColors = new Card.ColorSettings[3];
            card.currencyColors = new Card.ColorSettings[2];
            card.consumableColors = new Card.ColorSettings[1];
            Parts(popup);
            popup.objADBuy.AddComponent<Image>();
            popup.objADBuy.AddComponent<Button>();
            popup.objADBuy.AddComponent<SimpleUIScale>();
        });
    }

    /// <summary>What the server holds of each kind of prize: coins, gems, traps, then each unit's cards.</summary>
    static int[] Held()
    {
        // Held lists coins, gems and consumables, then each unit's cards in Server.Data.Units
        // order; Of reads that same layout, so a prize of the second unit's cards reads held[4].
        return new[] { Server.Player.Coins, Server.Player.Gems, Server.Player.Consumables }.Concat(Server.Data.Units.Select(u => Server.Player.Character(u.Id).Cards)).ToArray();
    }

    /// <summary>How much of the prize's kind the server holds in the record.</summary>
    static int Of(ChestOpenPopup.CardData prize, int[] held)
    {
        int kind = prize.cardType == CardType.Coins ? 0 : prize.cardType == CardType.Gems ? 1 : prize.cardType == CardType.Consumable ? 2 : 3 + Server.Data.Units.FindIndex(u => u.Id == prize.unitID);
        return held[kind];
    }

    [Fact]
    public void LuckyWheelSpinsPayThePrizeAVideoDoublesItAndTheSpinsRunOut()
    {
        Menu();
        // One ad spin is left, so after the free spin the ad button shows, and after the doubled
        // prize the wheel turns gray.
        Server.Player.WheelAds = 1;
        LuckyturntablePopup popup = Lucky();
        Tap(() => UIMain.Instance.OnLuckyturntableClicked());
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        Assert.True(popup.btnNormal.activeSelf);

        int[] before = Held();
        Tap(() => popup.OnClickOk());
        EngineLoop.RunFor(2);
        Assert.True(popup.awardObj.activeSelf);
        ChestOpenPopup.CardData prize = popup.awardCard.cd;
        // The server must hold the prize's amount more than before the spin.
        Assert.Equal(Of(prize, before) + prize.count, Of(prize, Held()));
        Tap(() => popup.OnClickAwardGet());
        Assert.Equal(new[] { Server.Player.Coins, Server.Player.Gems, Server.Player.Consumables }, new[] { GameSettings.Instance.playerData.coins, GameSettings.Instance.playerData.gems, GameSettings.Instance.playerData.consumables });
        Assert.True(popup.btnAD.activeSelf);

        Tap(() => popup.OnClickOk());
        EngineLoop.RunFor(2);
        prize = popup.awardCard.cd;
        int won = Of(prize, Held());
        Tap(() => popup.OnClickAwardDouble());
        Assert.Equal(won + prize.count, Of(prize, Held()));
        Assert.True(popup.btnGray.activeSelf);
        // The count text must show that no spins are left.
        Assert.Equal("今日可抽奖次数:0/6", popup.textCount.text);
        Tap(() => popup.ExcuseClose());
        FadedOut(popup);
        Assert.Empty(errors);
    }

    [Fact]
    public void LuckyWheelTappedTwiceDrawsOnceAndDrawsAgainWhenClosedBeforeTheAnswer()
    {
        Menu();
        Server.Player.WheelFree = 3;
        LuckyturntablePopup popup = Lucky();
        Tap(() => UIMain.Instance.OnLuckyturntableClicked());
        // Two taps in one frame draw once: free spins go from 3 to 2.
        Tap(() => { popup.OnClickOk(); popup.OnClickOk(); });
        EngineLoop.RunFor(2);
        Assert.Equal(2, Server.Player.WheelFree);
        Assert.True(popup.awardObj.activeSelf);

        // Closed before the server answers: opened again, the wheel still spins.
        Tap(() => popup.OnClickAwardGet());
        // The spin is started, then closed and deactivated in the same frame, before the server
        // answers; reopened, the wheel must still spin and show a prize.
        Tap(() => { popup.OnClickOk(); popup.ExcuseClose(); popup.DeactivateGameObject(); });
        Tap(() => UIMain.Instance.OnLuckyturntableClicked());
        Tap(() => popup.OnClickOk());
        EngineLoop.RunFor(2);
        Assert.True(popup.awardObj.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void KeysVideoGrantsAKeyUpToTheDaysThree()
    {
        Menu();
        // Parts is passed as scene, so the keys popup's fields are filled before its Awake.
        KeysPopup keys = PopupManager.Instance.keysPopup = Popup<KeysPopup>(Parts);
        float held = Server.Player.Keys;
        for (int i = 0; i < 4; i++)
        {
            Tap(() => CurrencyBar.Instance.OnKeysClicked());
            Assert.Same(keys, PopupManager.Instance.GetActualPopup);
            Assert.True(keys.watchAdButton.interactable);
            Tap(() => keys.ExecuteContinue());
            FadedOut(keys);
        }
        // Four video taps in a row pay only three keys, the most for one day.
        Assert.Equal(held + 3, Server.Player.Keys);
        Assert.Equal(Server.Player.Keys, GameSettings.Instance.playerData.keys);
        Assert.Empty(errors);
    }
}
