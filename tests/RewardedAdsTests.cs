/*
 * Checks that each rewarded-video path pays what its popup shows and keeps Server.Player equal to
 * GameSettings' copy of the player. Each test opens the menu first, usually hands PopupManager a
 * fresh popup of the kind it needs, drives each step through Tap, and ends by asserting that
 * errors is empty. The sums are written as the starting balance plus the reward, with a player
 * starting at 500 coins and 50 gems. Tournament selects island 1's first tournament and runs its
 * data request for two engine steps, for paths that need a fight context.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static AdsController;

public class RewardedAdsTests : UnitMenuTest
{
    /// <summary>The first tournament of island 1 chosen, with its data, as the tournament list leaves it.</summary>
    static void Tournament()
    {
        GameSettings.Instance.SelectArea(1);
        GameSettings.Instance.SelectTournament(0);
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestTournamentData(1, 0));
        EngineLoop.Run(2);
    }

    [Fact]
    public void WinBonusVideoPaysTenTimesTheWinCoins()
    {
        Menu();
        WinBonusPopup popup = PopupManager.Instance.winBonusPopup = Popup<WinBonusPopup>();
        // With five win coins the popup shows X5, and the video pays ten times that: 50 coins on
        // top of the starting 500.
        GameSettings.Instance.winCoins = 5;
        Tap(() => PopupManager.Instance.ShowWinBonusPop(1, 0));
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        Assert.Equal("X5", popup.coinText.text);
        Tap(() => popup.BtnVideoView());
        Assert.Equal(500 + 50, Server.Player.Coins);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        // The claim is counted in PlayerPrefs, one per video watched.
        Assert.Equal(1, PlayerPrefs.GetInt(FreeItemSpawner.Key_WinBonusCount));
        FadedOut(popup);
        Assert.Null(PopupManager.Instance.GetActualPopup);
        Assert.Empty(errors);
    }

    [Fact]
    public void EachRewardKindRunsItsAfterVideoActionOnceOrPaysItsCurrency()
    {
        Menu();
        VideoReward[] withAction =
        {
            VideoReward.doubleCoin, VideoReward.tryCharacter, VideoReward.tryCharacterMain, VideoReward.freeChest, VideoReward.endGame,
            VideoReward.freeCoinInShop, VideoReward.startAd, VideoReward.extraBonus, VideoReward.luckyturntable,
            VideoReward.luckyturntableDouble, VideoReward.daily, VideoReward.battleResult10Coin, VideoReward.freeGems, VideoReward.freeCoins,
        };
        // runs is sized by the number of values and indexed by each value's integer, so the test
        // relies on the enum running from zero without gaps.
        VideoReward[] kinds = (VideoReward[])Enum.GetValues(typeof(VideoReward));
        Tournament();
        int[] runs = new int[kinds.Length];
        float keys = Server.Player.Keys;
        foreach (VideoReward kind in kinds)
        {
            // Set again before each ad so that a run is counted for that kind only. The loop
            // variable is captured fresh on each pass.
            AdsController.Instance.SetAfterVideoAction(() => runs[(int)kind]++);
            Tap(() => AdsController.Instance.ShowRewardedAd(kind));
            // Each ad must clear isAdShowing before the next one starts.
            Assert.False(GameSettings.Instance.isAdShowing);
        }
        Assert.Equal(kinds.Select(k => withAction.Contains(k) ? 1 : 0), runs);
        Assert.Equal(keys + 1, Server.Player.Keys);
        // 50 starting gems plus four gem payouts of 5, 2, 2 and 5 from the kinds that pay
        // currency.
        Assert.Equal(50 + 5 + 2 + 2 + 5, Server.Player.Gems);
        Assert.Equal(Server.Player.Gems, GameSettings.Instance.playerData.gems);
        Assert.Empty(errors);
    }

    [Fact]
    public void FailBonusVideoOpensAChest()
    {
        Menu();
        FailBonusPopup popup = PopupManager.Instance.failBonusPopup = Popup<FailBonusPopup>();
        Tap(() => PopupManager.Instance.ShowFailBonusPop(1, 0));
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        // Cards are totalled over all characters, since the chest may add them to any of them.
        int coins = Server.Player.Coins, cards = Server.Player.Characters.Values.Sum(c => c.Cards);
        // Tells the manager to skip the next ChestOpen popup. The chest's rewards are still paid,
        // as the asserts below check.
        PopupManager.Instance.DontShowNextPopup(PopupType.ChestOpen);
        Tap(() => popup.BtnVideoView());
        FadedOut(popup);

        // A small chest: coins and common cards.
        Assert.True(Server.Player.Coins > coins && Server.Player.Characters.Values.Sum(c => c.Cards) > cards);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        Assert.Equal(1, PlayerPrefs.GetInt(FailBonusPopup.Key_SavedClickCount));
        Assert.Empty(errors);
    }

    [Fact]
    public void DoubleCoinPopupPaysTheShownAmounts()
    {
        Menu();
        DoubleCoinPopup popup = PopupManager.Instance.doubleCoinPopup = Popup<DoubleCoinPopup>();
        UIArea home = Build<UIArea>(menu.transform);
        Parts(home);
        Images(home);
        // Island 1 (won) doubled, then the home island plain and five times over.
        int[] islands = { 1, 0, 0 };
        for (int i = 0; i < islands.Length; i++)
        {
            // Ten minutes of coins on the island, as the island shows them.
            home.area = (Area)islands[i];
            Server.Player.Areas[islands[i]].Won = true;
            // 600 seconds before now gives the ten minutes.
            Server.Player.Areas[islands[i]].GenerateStart = Server.Now - 600;
            // Both fields are reset on each pass, so every claim starts from 10 generated coins
            // with no claim in progress.
            Set(home, "currentGeneratedCoins", 10);
            Set(home, "gettingCoins", false);
            Tap(() => home.OnAreaGenerateClaimClicked());
            Assert.Same(popup, PopupManager.Instance.GetActualPopup);
            // The paid amount is read from the text the popup shows: the normal value on the plain
            // pass (i == 1) and the doubled value otherwise. The payout is therefore checked
            // against the display rather than against a formula.
            int coins = Server.Player.Coins, paid = int.Parse(i == 1 ? popup.valueNormal.text : popup.valueDouble.text);
            // Tap runs the lambda during this pass, so the lambda reads the current i.
            Tap(() => { if (i == 1) popup.ExecuteContinueNormal(); else popup.ExecuteContinueDouble(); });
            FadedOut(popup);
            Assert.Equal(coins + paid, Server.Player.Coins);
        }
        // The last pass's doubled value: 10 coins five times over gives 50.
        Assert.Equal("50", popup.valueDouble.text);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        Assert.Empty(errors);
    }

    [Fact]
    public void StarterAdGiftPaysCoinsGemsAndItsRareCardOnce()
    {
        Menu();
        StarterADPopup popup = PopupManager.Instance.starterADPopup = Popup<StarterADPopup>();
        UIMain main = (UIMain)UIScreenController.Instance.currentScreen;
        // The first-ad button shows before the gift, is hidden after it, and the daily-rewards
        // button takes its place.
        Assert.True(main.goFirstAd.activeSelf);
        Tap(() => main.btnADSClick());
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        Tap(() => popup.ExecuteContinue());
        FadedOut(popup);

        // 500 coins plus 500 and 50 gems plus 20, and one card of character 103 in both the server
        // player and the local unit data.
        Assert.Equal(500 + 500, Server.Player.Coins);
        Assert.Equal(50 + 20, Server.Player.Gems);
        Assert.Equal(Server.Player.Gems, GameSettings.Instance.playerData.gems);
        Assert.Equal(1, Server.Player.Character(103).Cards);
        Assert.Equal(1, GameSettings.Instance.GetUnitData(103).cards);
        Assert.False(main.goFirstAd.activeSelf);
        Assert.True(main.goDailyRewardsAd.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void TryCharacterVideoLendsTheShownCharacterForTheFight()
    {
        Menu();
        TryCharacterPopup popup = PopupManager.Instance.tryCharacterPopup = Popup<TryCharacterPopup>();
        UnitSelection();
        Tournament();
        Tap(() => UIScreenController.Instance.SwitchToScreen(UIScreenType.UnitSelection));
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        // Single finds the unit whose name the popup shows and fails the test unless exactly one
        // unit matches.
        UnitData lent = GameSettings.Instance.unitsData.Single(u => u.unitName == popup.reward.text);
        // The player doesn't own this character, so the fight uses it on loan.
        Assert.False(Server.Player.Character(lent.uniqueID).Owned);

        Tap(() => popup.ExecuteContinue());
        Assert.Equal(lent.uniqueID, GameSettings.Instance.selectedUnitUniqueID);
        // Accepting starts the fight: within 100 steps the active scene is no longer Menu.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name != "Menu", 100));
        Assert.Empty(errors);
    }

    [Fact]
    public void FreeGemsOfferForMissingGemsStopsAtTheDaysLimitAndComesBackNextDay()
    {
        Menu();
        FreeGemsPopup gems = PopupManager.Instance.freeGemsPopup;
        CharactersScreen screen = Characters();
        Tap(() => Card(screen, Golem).OnClick());
        // Each pass opens the offer from the coin-buy button and claims it for 2 gems, up to
        // maxFailDiamondCount passes.
        for (int i = 0; i < FreeItemSpawner.maxFailDiamondCount; i++)
        {
            Tap(() => screen.characterProperty.CoinBuyObj.onClick.Invoke());
            Assert.Same(gems, PopupManager.Instance.GetActualPopup);
            Tap(() => gems.ExecuteContinue());
            FadedOut(gems);
        }
        Assert.Equal(50 + 2 * FreeItemSpawner.maxFailDiamondCount, Server.Player.Gems);
        // Past the day's limit the button brings up no popup.
        Tap(() => screen.characterProperty.CoinBuyObj.onClick.Invoke());
        Assert.Null(PopupManager.Instance.GetActualPopup);

        // After NextDay the offer appears again.
        NextDay();
        Tap(() => screen.characterProperty.CoinBuyObj.onClick.Invoke());
        Assert.Same(gems, PopupManager.Instance.GetActualPopup);
        Assert.Empty(errors);
    }
}
