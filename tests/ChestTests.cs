/*
 * Tests island chests on the map and the shop's free chest against the server record: unlocking
 * with keys, with gems or for an ad, refusal when both fall short, and the reward reveal.
 * ChestOnIsland edits the server's island 1 before ShowMap, so the map is built from that record.
 * Frames advances the engine between steps, and each balance is checked against its value before
 * plus the chest's reward.
 */
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class ChestTests : MapShopTest
{
    /// <summary>Island 1 won, with a medium chest on it for 2 keys or 20 gems.</summary>
    AreaRecord ChestOnIsland()
    {
        AreaRecord island = Server.Player.Areas[1];
        island.Won = true;
        // Island 1 takes island 0's generation start.
        island.GenerateStart = Server.Player.Areas[0].GenerateStart;
        island.ChestAvailable = true;
        island.ChestType = 1;
        island.KeysPrice = 2;
        island.GemsPrice = 20;
        return island;
    }

    [Fact]
    public void IslandChestUnlockedWithKeysRevealsItsRewardsOneByOne()
    {
        BuildMenu();
        AreaRecord island = ChestOnIsland();
        ShowMap();
        PlayerData before = Player;
        // Each unit's cards are saved before the chest opens, so every card reward can be checked
        // as a difference.
        Dictionary<int, int> cards = Singleton<GameSettings>.Instance.unitsData.ToDictionary(u => u.uniqueID, u => u.cards);
        map.areas[1].OnAreaGenerateRewardChestClicked();
        Frames(5);
        ChestUnlockPopup unlock = popups.chestUnlockPopup;
        Assert.True(unlock.unlockWithKeys.activeSelf);
        Assert.Equal("2", unlock.keysPrice.text);
        unlock.ExecuteYes();
        Frames(60);
        // The unlock takes the 2-key price, leaving 1 key, and the island's chest is gone.
        Assert.Equal(1f, Player.keys);
        Assert.False(island.ChestAvailable);

        ChestOpenPopup open = popups.chestOpenPopup;
        int taps = 0;
        // Each tap reveals the next reward, then 150 frames let it play; the cap of 10 taps stops
        // the loop if the summary never shows.
        while (!open.summaryGO.activeSelf && taps++ < 10)
        {
            open.ExecuteTap();
            Frames(150);
        }
        Dictionary<string, string> opened = Opened();
        // One summary row is expected for each currency whose reward is above zero, plus one for
        // each card rarity the chest held.
        List<string> kinds = new[] { "coinsReward", "gemsReward", "consumables" }.Where(k => Reward(k) > 0).ToList();
        kinds.AddRange(new[] { "common", "rare", "epic" }.Where(opened.ContainsKey));
        Assert.Equal(kinds.Count, open.row2Parent.childCount);
        Assert.Equal(before.coins + Reward("coinsReward"), Player.coins);
        Assert.Equal(Player.coins.ToString(), open.coinsText.text);
        Assert.Equal(before.gems + Reward("gemsReward"), Player.gems);
        Assert.Equal(before.consumables + Reward("consumables"), Player.consumables);
        foreach (string kind in new[] { "common", "rare", "epic" }.Where(opened.ContainsKey))
        {
            // Card rewards read "unitId-count"; the unit's cards must have grown by exactly that
            // count.
            int[] card = opened[kind].Split('-').Select(int.Parse).ToArray();
            Assert.Equal(cards[card[0]] + card[1], Singleton<GameSettings>.Instance.GetUnitData(card[0]).cards);
        }
        Assert.Equal(Server.Player.Coins, Player.coins);

        open.HideSummary();
        Frames(60);
        Assert.False(open.gameObject.activeSelf);
        Assert.False(map.areas[1].rewardChestGO.activeSelf);
    }

    [Fact]
    public void ChestUnlockTakesGemsWhenKeysAreShortAndNothingForAnAd()
    {
        BuildMenu();
        AreaRecord island = ChestOnIsland();
        // One key is short of the 2-key price, so the popup offers the 20-gem unlock: 50 - 20 plus
        // the chest's gems.
        Server.Player.Keys = Singleton<GameSettings>.Instance.playerData.keys = 1;
        ShowMap();
        map.areas[1].OnAreaGenerateRewardChestClicked();
        Frames(5);
        ChestUnlockPopup unlock = popups.chestUnlockPopup;
        Assert.True(unlock.unlockWithDiamonds.activeSelf);
        Assert.Equal("20", unlock.diamondsPrice.text);
        unlock.ExecuteYes();
        Frames(5);
        Assert.Equal(50 - 20 + Reward("gemsReward"), Player.gems);
        Assert.Equal(1f, Player.keys);
        popups.chestOpenPopup.HideSummary();
        Frames(60);

        // The chest is offered again; unlocking it for an ad costs nothing, so gems rise only by
        // the reward, and keys stay at 1.
        island.ChestAvailable = true;
        ShowMap();
        int gems = Player.gems;
        map.areas[1].OnAreaGenerateRewardChestClicked();
        Frames(5);
        unlock.ExecuteAD();
        Frames(5);
        Assert.False(island.ChestAvailable);
        Assert.Equal(gems + Reward("gemsReward"), Player.gems);
        Assert.Equal(1f, Player.keys);
    }

    [Fact]
    public void ChestUnlockWithoutKeysOrGemsIsRefused()
    {
        BuildMenu();
        AreaRecord island = ChestOnIsland();
        // No keys, and 5 gems short of the 20-gem price: the chest stays, the gems are untouched,
        // and the player is sent to the shop.
        Server.Player.Keys = Singleton<GameSettings>.Instance.playerData.keys = 0;
        Server.Player.Gems = Singleton<GameSettings>.Instance.playerData.gems = 5;
        ShowMap();
        map.areas[1].OnAreaGenerateRewardChestClicked();
        Frames(5);
        popups.chestUnlockPopup.ExecuteYes();
        Frames(5);
        Assert.True(island.ChestAvailable);
        Assert.Equal(5, Server.Player.Gems);
        Assert.Equal("Not enough gems!", Singleton<TextMessage>.Instance.message.text);
        Assert.True(UIScreenController.IsCurrentScreen(UIScreenType.Shop));
    }

    [Fact]
    public void FreeChestWaitsForItsTimerThenOpensAndStartsTheNextWait()
    {
        BuildMenu();
        // The free chest's timer is pushed 2 seconds later, so the item starts disabled and
        // becomes ready after the next 100 frames.
        Server.Player.FreeChestAt += 2;
        Frames(5);
        screens.SwitchToScreen(UIScreenType.Shop);
        Frames(30);
        UIShopItem free = shop.content.GetComponentsInChildren<UIShopItem>().Last();
        Assert.False(free.buy.interactable);
        Frames(100);
        Assert.True(free.buy.interactable);
        Assert.Equal("FREE CHEST READY!", free.description.text);

        Server.Player.FreeChestAt -= 2; // the same two seconds on the server's clock
        free.OnBuyClicked();
        Frames(5);
        Assert.IsType<ChestOpenPopup>(popups.GetActualPopup);
        Assert.False(free.buy.interactable);
        Assert.Matches("^[34]<size", free.description.text); // about four hours to the next
        popups.chestOpenPopup.HideSummary();
        Frames(60);

        int coins = Player.coins;
        ShowMap();
        // Island 0 holds no chest: the click opens no popup and pays nothing.
        map.areas[0].OnAreaGenerateRewardChestClicked();
        Frames(5);
        Assert.Null(popups.GetActualPopup);
        Assert.Equal(coins, Player.coins);
    }
}
