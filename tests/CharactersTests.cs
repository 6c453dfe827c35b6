/*
 * Builds the menu scene in code for the character, upgrade and daily-reward tests, drives it with
 * taps and engine frames, and checks that the server record, the client's data and the UI agree.
 * Menu must run first. It boots, marks the deals as claimed, registers one model per unit in
 * Resources, builds the managers and the main screen, then runs two frames. Characters,
 * UnitSelection and Upgrade then append their screens to the UIScreenController's list. Parts and
 * Images fill public fields by reflection so the screens' code finds the objects it reads. Every
 * test shares the errors list fed by the log hook; Dispose unhooks it and resets the server's time
 * shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu scene of the character, daily reward and ad tests: the boot, then the menu's managers, its
/// screen controller and one model per unit in Resources, as the scene and the asset folder hold them.
/// Exceptions logged on the way are collected in errors.
/// </summary>
public abstract class UnitMenuTest : EngineTest
{
    /// <summary>Units of the server stand-in's data: Thor is the first one the player owns.</summary>
    protected const int Thor = 200, Ninja = 201, Golem = 300;
    /// <summary>
    /// Filled by OnLog during the whole test; most tests end with Assert.Empty(errors), so an
    /// exception logged in any frame fails the test even when every earlier assert passed.
    /// </summary>
    protected readonly List<string> errors = new List<string>();
    /// <summary>
    /// prefabs is made inactive in Menu, so templates built under it stay inactive in the hierarchy
    /// and don't run their Unity callbacks until they are instantiated elsewhere; menu is the root
    /// that screens and popups hang from.
    /// </summary>
    protected GameObject menu, prefabs;
    /// <summary>The unit card prefab of the menu's screens.</summary>
    protected UnitMenuSettings cardPrefab;

    /// <summary>
    /// The hook is attached in the constructor, so messages from Boot onward are caught; xUnit
    /// builds a new instance for each test, so each test starts with an empty list.
    /// </summary>
    protected UnitMenuTest()
    {
        Application.logMessageReceived += OnLog;
    }

    /// <summary>
    /// The handler is removed first so a later test's messages can't reach this instance's list;
    /// TimeShift is reset because Wait and NextDay only ever add to it.
    /// </summary>
    public override void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Server.TimeShift = 0;
        base.Dispose();
    }

    /// <summary>
    /// Every other log type, including plain errors and warnings, is ignored unless its text starts
    /// with the prefix.
    /// </summary>
    void OnLog(string message, string stack, LogType type)
    {
        // The ad callbacks' exceptions are caught and logged as errors (HCallbackHelper).
        if (type == LogType.Exception || message.StartsWith("Exception while")) errors.Add(message + "\n" + stack);
    }

    /// <summary>
    /// Order matters here: Boot comes first, the unit models are registered before the managers are
    /// built, and the main screen is made before the controller's list is set.
    /// </summary>
    protected void Menu()
    {
        Boot();
        // A player past the deals (the saved states); the shop tests show them.
        GameSettings.Instance.saveData.starterPackClaimed = GameSettings.Instance.saveData.oneTimeOfferClaimed = true;
        // Deactivated before anything is built under it, so no template starts running as a live
        // object.
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        menu = new GameObject("Canvas");
        // One model is registered per entry in unitsData, under the path that entry names.
        foreach (UnitData unit in GameSettings.Instance.unitsData) UnitPrefab(unit.prefab);
        PopupManager pm = PopupManager.Instance;
        pm.faderAlpha = Build<TweenAlpha>(pm.transform);
        pm.faderState = Build<TweenState>(pm.transform);
        pm.freeGemsPopup = Popup<FreeGemsPopup>();
        CurrencyBar bar = Build<CurrencyBar>(menu.transform);
        // Parts gives the bar each missing game component; the three currency images below come
        // from the bar's own build, because Parts skips UnityEngine.UI types.
        Parts(bar);
        CurrencyEffect effect = Build<CurrencyEffect>(prefabs.transform);
        Parts(effect);
        bar.currencyEffectPrefab = effect.transform;
        foreach (Image icon in new[] { bar.coinsImage, bar.gemsImage, bar.keysImage })
        {
            icon.gameObject.AddComponent<SmoothShake>();
            icon.gameObject.AddComponent<ScalePulseUIObject>();
        }
        Build<AudioManager>(menu.transform);
        Build<AudioMenu>(menu.transform);
        Build<TextMessage>(menu.transform);
        Build<AdsController>(menu.transform);
        Build<BlurController>(menu.transform);
        Build<SocialManager>(menu.transform);
        UIScreenController screens = Build<UIScreenController>(menu.transform);
        screens.blur = Build<UnityStandardAssets.ImageEffects.BlurOptimized>(menu.transform);
        screens.blur.gameObject.AddComponent<Camera>();
        Parts(Build<UIMenuBar>(menu.transform));
        // Main sets up the main screen fully before it is activated; the controller's list starts
        // with that screen alone, and Screen<T> appends the rest.
        screens.defaultScreen = Main();
        screens.screens = new UIScreen[] { screens.defaultScreen };
        // The shop is appended hidden, like every screen after the main one.
        Screen(UIScreenType.Shop, Build<UIShop>(menu.transform));
        // Two frames let the new components run their start-up code before the test goes on.
        EngineLoop.Run(2);
    }

    /// <summary>The main screen, with its unit card.</summary>
    UIMain Main()
    {
        // The card template is kept as cardPrefab; UnitSelection and Upgrade hand that same
        // template to their screens.
        UnitMenuSettings card = Build<UnitMenuSettings>(prefabs.transform);
        card.gameObject.AddComponent<RectTransform>();
        card.gameObject.AddComponent<TweenTransform>();
        Parts(card);
        Images(card);
        cardPrefab = card;
        // The screen object stays inactive while it is wired and filled, so UIMain's start-up code
        // runs only at SetActive(true), after every field below is set.
        GameObject go = new GameObject("Main");
        go.SetActive(false);
        go.transform.SetParent(menu.transform, false);
        UIMain main = go.AddComponent<UIMain>();
        Wire(main);
        Parts(main);
        main.rightButton.AddComponent<RectTransform>();
        // UnitItemSelf is a live copy of the template under the main screen, not the template
        // itself.
        main.UnitItemSelf = UnityEngine.Object.Instantiate(card, main.transform);
        main.duanWeiStarImages = new[] { Build<Image>(main.transform), Build<Image>(main.transform), Build<Image>(main.transform) };
        // An empty array rather than null, so the screen's loops over it simply do nothing.
        main.duanWeiIconGOs = new GameObject[0];
        // Each of the three mode components gets its own Material instance.
        foreach (UIMainModeCmp mode in new[] { main.challage5PCmp, main.localBattleCmp, main.zhanDaoCmp }) mode.grayMaterial = new Material(Shader.Find("Default"));
        main.screenType = UIScreenType.Main;
        go.SetActive(true);
        return main;
    }

    /// <summary>Adds a screen of the type to the screen controller, hidden.</summary>
    protected static T Screen<T>(UIScreenType type, T screen) where T : UIScreen
    {
        // Append builds a new array on each call, so adding the same screen twice lists it twice;
        // the screen is hidden after it is listed.
        screen.screenType = type;
        UIScreenController c = UIScreenController.Instance;
        c.screens = c.screens.Append(screen).ToArray();
        screen.gameObject.SetActive(false);
        return screen;
    }

    /// <summary>Gives each button field of the component the image it draws with.</summary>
    protected static void Images(Component c)
    {
        // Only public instance fields are walked; the pattern match skips nulls and non-Button
        // values, and a button that already has an image keeps it.
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.GetValue(c) is Button b && b.image == null) b.image = b.gameObject.AddComponent<Image>();
        }
    }

    /// <summary>Gives each null field of the game's own part kinds (tweens, timers, icons...) a wired child.</summary>
    protected static void Parts(Component c) { Parts(c, 2); }

    /// <summary>
    /// Recursion is two levels deep: Parts(bar) gives the bar a child for each missing part, then
    /// gives each of those children its own missing parts, and stops there, which also ends any
    /// chain of part types.
    /// </summary>
    static void Parts(Component c, int depth)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type t = f.FieldType;
            // Only concrete MonoBehaviours from the game's assembly are filled, never
            // UnitMenuSettings (cards come from cardPrefab), never fields hidden from the
            // inspector, and never fields holding a live object; the as-cast with Unity's !=
            // treats a destroyed object as missing.
            if (t.Assembly != typeof(GameSettings).Assembly || !typeof(MonoBehaviour).IsAssignableFrom(t) || t.IsAbstract || t == typeof(UnitMenuSettings)
                || f.IsDefined(typeof(HideInInspector)) || f.GetValue(c) as UnityEngine.Object != null) continue;
            // The child is named after the field and sits under the component with a
            // RectTransform; it is wired and filled before the field is set.
            GameObject child = new GameObject(f.Name);
            child.transform.SetParent(c.transform, false);
            child.AddComponent<RectTransform>();
            Component part = child.AddComponent(t);
            Wire(part);
            if (depth > 1) Parts(part, depth - 1);
            f.SetValue(c, part);
        }
    }

    /// <summary>A popup as the scene holds it; scene sets the fields its Awake reads.</summary>
    protected T Popup<T>(Action<T> scene = null) where T : PopupTemplate
    {
        // Built inactive with an Animator, then wired, given button images and passed to scene,
        // and activated last, so the popup's Awake sees every field that scene set.
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(menu.transform, false);
        go.AddComponent<RectTransform>();
        go.AddComponent<Animator>();
        T popup = go.AddComponent<T>();
        Wire(popup);
        Images(popup);
        scene?.Invoke(popup);
        go.SetActive(true);
        return popup;
    }

    /// <summary>Runs the action in the next frame's Update, where the event system delivers a tap, and lets its requests finish.</summary>
    protected static void Tap(Action action)
    {
        // The tapper runs the action in its first Update; the remaining frames of the five let the
        // requests it started finish, and it is destroyed afterwards so a later tap gets a fresh
        // one.
        Tapper tapper = new GameObject("EventSystem").AddComponent<Tapper>();
        tapper.action = action;
        EngineLoop.Run(5);
        UnityEngine.Object.Destroy(tapper.gameObject);
    }

    class Tapper : MonoBehaviour
    {
        public Action action;

        void Update()
        {
            // Clearing the action after the call means it runs once even though Update runs in
            // every frame.
            action?.Invoke();
            action = null;
        }
    }

    /// <summary>The end of a popup's fade-out: its animation event frees the popup slot.</summary>
    protected static void FadedOut(PopupTemplate popup)
    {
        popup.DeactivateGameObject();
        // One frame lets the deactivation take effect before the test goes on.
        EngineLoop.Frame();
    }

    /// <summary>The player record changed on the server (cards, levels, balances): the client reads it again.</summary>
    protected static void Refresh()
    {
        // Both requests are sent before any frame runs, so cards, levels and balances all come
        // back within the same two frames.
        DatabaseHandler.Instance.SendCharactersDataRequest();
        DatabaseHandler.Instance.RequestPlayerData();
        EngineLoop.Run(2);
    }

    /// <summary>The server's and the client's clock move on by the seconds, as for a player who waits.</summary>
    protected static void Wait(int seconds)
    {
        // The server's shift moves first, so it sees the full wait at once, while the client's
        // timers advance over RunFor; Wait(61) in the upgrade test lets a one-minute upgrade
        // finish.
        Server.TimeShift += seconds;
        EngineLoop.RunFor(seconds);
    }

    /// <summary>A new day on the server, and on the client's clock as the login sets it.</summary>
    protected static void NextDay()
    {
        // 86400 seconds is one day; no frames run here, only the server shift and TimeManager's
        // time move.
        Server.TimeShift += 86400;
        TimeManager.Instance.SetTime(Server.Now);
    }

    /// <summary>A unit's model as Resources holds it (Units/...): the unit with two skins.</summary>
    void UnitPrefab(string path)
    {
        // Each model is an Archer whatever the unit, with GenericCombos and two empty skin
        // parents, Skin0 and Skin1, registered under Units/ plus the unit's prefab path.
        BaseUnit unit = Build<Archer>(prefabs.transform);
        unit.combos = unit.gameObject.AddComponent<GenericCombos>();
        unit.skinParents = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            unit.skinParents[i] = new GameObject("Skin" + i);
            unit.skinParents[i].transform.SetParent(unit.transform, false);
        }
        EngineLoop.Prefab(unit, "Units/" + path);
    }

    protected CharactersScreen Characters()
    {
        PopupManager.Instance.buyCharacterPopup = Popup<BuyCharacterPopup>();
        PopupManager.Instance.skinPopup = Popup<SkinPopup>();
        CharactersScreen screen = Build<CharactersScreen>(menu.transform);
        Card_CharaterInfo card = Build<Card_CharaterInfo>(prefabs.transform);
        // Three state objects; the tests read state[0] on the selected unit, state[1] on an owned
        // one and state[2] on a locked one.
        card.state = new[] { Build<RectTransform>(card.transform).gameObject, Build<RectTransform>(card.transform).gameObject, Build<RectTransform>(card.transform).gameObject };
        card.rarityIcon = Build<RarityIcon>(card.transform);
        card.rarityIcon2 = Build<RarityIcon>(card.transform);
        screen.characterCardPefab = card.gameObject;
        screen.characterContent.AddComponent<RectTransform>();
        screen.characterContent.AddComponent<VerticalLayoutGroup>();
        screen.NavBarItems = new[] { Build<Image>(screen.transform), Build<Image>(screen.transform), Build<Image>(screen.transform) };
        screen.selectedNavBarSprite = new Sprite[3];
        screen.unselectedNavbarSprite = new Sprite[3];
        screen.rarityIcon = new RarityIcon[0];
        screen.characterProperty = Build<CharacterProperty>(screen.transform);
        screen.characterSkins = Build<CharacterSkins>(screen.transform);
        // The tests read wearStates[0] on the worn skin and wearStates[2] on a skin for sale.
        screen.characterSkins.wearStates = new[] { new GameObject("Worn"), new GameObject("Owned"), new GameObject("ForSale") };
        Screen(UIScreenType.Charaters, screen);
        // The upgrade screen is added too, so the characters screen's upgrade path finds it.
        Upgrade();
        // The switch runs inside a tap, so the screen opens in Update, where a real tap would open
        // it.
        Tap(() => UIScreenController.Instance.SwitchToScreen(UIScreenType.Charaters));
        return screen;
    }

    protected static Card_CharaterInfo Card(CharactersScreen screen, int id)
    {
        // Single throws when no card, or more than one card, has the id, so a missing or doubled
        // card fails the test here.
        return screen.characterContent.GetComponentsInChildren<Card_CharaterInfo>().Single(c => c.UnitData.uniqueID == id);
    }

    /// <summary>The unit selection screen and the upgrade screen it leads to.</summary>
    protected UnitSelectionScreen UnitSelection()
    {
        // Parts fills the screen's missing components before the shared card template is set.
        UnitSelectionScreen screen = Build<UnitSelectionScreen>(menu.transform);
        Parts(screen);
        screen.cardPrefab = cardPrefab;
        Upgrade();
        return Screen(UIScreenType.UnitSelection, screen);
    }

    /// <summary>The upgrade screen with the unit card prefab.</summary>
    protected UpgradeScreen Upgrade()
    {
        UpgradeScreen upgrade = Build<UpgradeScreen>(menu.transform);
        upgrade.cardPrefab = cardPrefab;
        upgrade.unitParent = Build<RectTransform>(upgrade.transform);
        Parts(upgrade);
        return Screen(UIScreenType.UpgradeScreen, upgrade);
    }

    /// <summary>
    /// Null while the message container is hidden, so a hint assert fails both when no message
    /// shows and when its text differs.
    /// </summary>
    protected static string Message => TextMessage.Instance.container.activeSelf ? TextMessage.Instance.message.text : null;
}

public class CharactersTests : UnitMenuTest
{
    [Fact]
    public void CharactersScreenListsTheUnitsAndBuysALockedOneAtItsCharsCfgPrice()
    {
        Menu();
        CharactersScreen screen = Characters();
        CharacterProperty property = screen.characterProperty;

        // One card per unit: Thor, owned at the start, shows the selected state, and every other
        // unit shows the locked state.
        Assert.Equal(GameSettings.Instance.unitsData.Length, screen.characterContent.transform.childCount);
        Assert.True(Card(screen, Thor).state[0].activeSelf);
        Assert.All(GameSettings.Instance.unitsData.Where(u => u.uniqueID != Thor), u => Assert.True(Card(screen, u.uniqueID).state[2].activeSelf));

        Tap(() => Card(screen, Ninja).OnClick());
        Assert.True(property.BuyObj.activeSelf);
        // Ninja costs 300 coins: the panel shows "x300", the popup "300", and the buy leaves 500 -
        // 300 = 200 on both the server and the client.
        Assert.Equal("x300", property.LockGoText.text);
        Tap(() => property.CoinBuyObj.onClick.Invoke());
        BuyCharacterPopup popup = PopupManager.Instance.buyCharacterPopup;
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        Assert.Equal("300", popup.price.text);
        Tap(() => popup.ExecuteContinue());

        Assert.Equal(500 - 300, Server.Player.Coins);
        Assert.Equal(Server.Player.Coins, GameSettings.Instance.playerData.coins);
        Assert.True(Server.Player.Character(Ninja).Owned);
        Assert.True(Card(screen, Ninja).state[1].activeSelf);
        // After the buy, Ninja's card switches to the owned state and the panel offers the
        // upgrade.
        Assert.True(property.updatObj.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void BuyingACharacterOrSkinWithoutEnoughIsRefusedAndOffersFreeGems()
    {
        Menu();
        CharactersScreen screen = Characters();
        // Golem's price of 150 is more than the player's 50 gems, so the buy is refused with the
        // no-gems hint, the free-gems popup opens, and nothing changes on the server.
        Tap(() => Card(screen, Golem).OnClick());
        Assert.Equal("x150", screen.characterProperty.LockGoText.text);
        Tap(() => screen.characterProperty.CoinBuyObj.onClick.Invoke());
        Assert.Equal(ScriptLocalization.Get("hintNoGems"), Message);
        Assert.Same(PopupManager.Instance.freeGemsPopup, PopupManager.Instance.GetActualPopup);
        Assert.False(Server.Player.Character(Golem).Owned);
        Assert.Equal(50, Server.Player.Gems);

        // 400 coins is short of the second skin's 500, so the skin buy is refused and Thor keeps
        // only skin 0.
        Server.Player.Coins = 400;
        Refresh();
        Tap(() => Card(screen, Thor).OnClick());
        Tap(() => screen.OnClickSkinBtn());
        Tap(() => screen.characterSkins.OnClickNext());
        Assert.Equal("x500", screen.characterSkins.LockGoText.text);
        Tap(() => screen.characterSkins.lockBuyButton.onClick.Invoke());
        Assert.Equal(ScriptLocalization.Get("hintNoCoins"), Message);
        Assert.Equal(400, Server.Player.Coins);
        Assert.Equal(new List<int> { 0 }, Server.Player.Character(Thor).Skins);
        Assert.Empty(errors);
    }

    [Fact]
    public void SkinIsBoughtWithItsPriceAndWorn()
    {
        Menu();
        CharactersScreen screen = Characters();
        Tap(() => screen.OnClickSkinBtn());
        // Skin 0 is worn first; the next skin shows as for sale.
        Assert.True(screen.characterSkins.wearStates[0].activeSelf);
        Tap(() => screen.characterSkins.OnClickNext());
        Assert.True(screen.characterSkins.wearStates[2].activeSelf);
        Tap(() => screen.characterSkins.lockBuyButton.onClick.Invoke());
        SkinPopup popup = PopupManager.Instance.skinPopup;
        Assert.Same(popup, PopupManager.Instance.GetActualPopup);
        Assert.Equal("500", popup.priceValue.text);
        Tap(() => popup.ExecuteBuy());

        // 500 coins buy the 500-coin skin exactly, leaving 0; skin 1 is added, worn, and its model
        // is shown.
        Assert.Equal(0, Server.Player.Coins);
        Assert.Equal(new List<int> { 0, 1 }, Server.Player.Character(Thor).Skins);
        Assert.Equal(1, Server.Player.Character(Thor).Skin);
        Assert.Equal(1, GameSettings.Instance.GetUnitData(Thor).skinIndex);
        Assert.True(screen.characterSkins.wearStates[0].activeSelf);
        Assert.True(screen.characterSkins.models[1].gameObject.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void UpgradesWithCoinsAndGemsRaiseTheLevelToTheTopAndAreRefusedWithoutEnough()
    {
        Menu();
        // Ninja gets 40 cards so it can be upgraded; Refresh brings the changed record to the
        // client.
        Server.Player.Character(Ninja).Cards = 40;
        Refresh();
        UnitSelectionScreen selection = UnitSelection();
        Tap(() => UIMenuBar.Instance.OnChallengesClicked());
        // Area 2 lists one unit, locked and showing "x40"; the extra frames let each area's list
        // build before it is read.
        Tap(() => selection.ShowAreaButtonClicked(2));
        EngineLoop.Run(5);
        Assert.All(selection.instantiatedUnits, u => Assert.True(u.lockGO.activeSelf));
        Assert.Equal(new[] { "x40" }, selection.instantiatedUnits.Select(u => u.LockGoText.text));
        Tap(() => selection.ShowAreaButtonClicked(1));
        EngineLoop.Run(5);
        UnitMenuSettings unit = selection.instantiatedUnits.Single();
        Assert.Equal(Ninja, unit.unitData.uniqueID);
        Assert.True(unit.upgradeButton.gameObject.activeSelf);
        Tap(() => unit.upgradeButton.onClick.Invoke());
        UpgradeScreen upgrade = UIScreenController.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen);
        Assert.Same(upgrade, UIScreenController.Instance.currentScreen);
        UnitMenuSettings card = upgrade.InstantiatedUnitCard;
        Assert.Equal("100", card.usBuyWithCoinsValue.text);

        // Level 2 costs 100 coins: 500 goes to 400 at once on the server.
        Tap(() => card.usUpgradeWithCoins.onClick.Invoke());
        Assert.Equal(2, Server.Player.Character(Ninja).Level);
        Assert.Equal(400, Server.Player.Coins);

        // Level 3 with coins takes a minute: the level rises when the time is up.
        Tap(() => card.usUpgradeWithCoins.onClick.Invoke());
        Assert.Equal(150, GameSettings.Instance.playerData.coins);
        Assert.Equal(2, GameSettings.Instance.GetUnitData(Ninja).Level);
        Wait(61);
        Assert.Equal(3, GameSettings.Instance.GetUnitData(Ninja).Level);
        Assert.Equal("50", card.usBuyWithGemsValue.text);

        // Level 4 costs 50 gems, leaving 0; a second gem upgrade is refused with the no-gems hint,
        // and the level stays 4.
        Tap(() => card.usUpgradeWithGems.onClick.Invoke());
        Assert.Equal(4, GameSettings.Instance.GetUnitData(Ninja).Level);
        Assert.Equal(0, Server.Player.Gems);
        Tap(() => card.usUpgradeWithGems.onClick.Invoke());
        Assert.Equal(4, Server.Player.Character(Ninja).Level);
        Assert.Equal(ScriptLocalization.Get("hintNoGems"), Message);
        Assert.Same(PopupManager.Instance.freeGemsPopup, PopupManager.Instance.GetActualPopup);

        Server.Player.Gems = 100;
        Refresh();
        // With 100 gems the unit reaches level 5 and both buy options hide, because it is at the
        // top level.
        Tap(() => card.usUpgradeWithGems.onClick.Invoke());
        Assert.Equal(5, GameSettings.Instance.GetUnitData(Ninja).Level);
        Assert.Equal(0, GameSettings.Instance.playerData.gems);
        Assert.False(card.usBuyWithGemsGO.activeSelf || card.usBuyWithCoinsGO.activeSelf);

        // Going back and opening the unit again checks that the new level shows on a freshly built
        // card.
        Tap(() => upgrade.ButtonBack());
        Tap(() => selection.instantiatedUnits.Single().unitButton.onClick.Invoke());
        Assert.Equal("5", upgrade.InstantiatedUnitCard.levelText.text);
        Assert.Empty(errors);
    }

    [Fact]
    public void UpgradeToTheTopLevelFromTheCharactersScreenEndsWithoutAnError()
    {
        Menu();
        // Thor at level 4 with 16 cards and 100 gems; the gem upgrade to the top level must log no
        // exception.
        Server.Player.Character(Thor).Level = 4;
        Server.Player.Character(Thor).Cards = 16;
        Server.Player.Gems = 100;
        Refresh();
        CharactersScreen screen = Characters();
        Tap(() => screen.characterProperty.Upgrade(true));
        Assert.Equal(5, Server.Player.Character(Thor).Level);
        Assert.Empty(errors);
    }

    [Fact]
    public void CombosAreChosenOnceUnlockedAndTheRankedHeroIsKept()
    {
        Menu();
        // Thor at level 5 has every combo unlocked; the second combo button stores SelectedCombo
        // 1, so the index counts from zero.
        Server.Player.Character(Thor).Level = 5;
        Server.Player.Character(Ninja).Cards = 1;
        Refresh();
        CharactersScreen screen = Characters();
        CharacterProperty property = screen.characterProperty;
        Assert.True(property.fullLevel.activeSelf);
        Tap(() => property.usCombo2.onClick.Invoke());
        Assert.Equal(1, GameSettings.Instance.GetUnitData(Thor).SelectedCombo);
        Assert.True(property.usCombo2SelectObj.gameObject.activeSelf);

        Tap(() => Card(screen, Ninja).OnClick());
        // Ninja is below the level that unlocks the combo, so the tap is refused with the hint and
        // its combo stays 0.
        Tap(() => property.usCombo2.onClick.Invoke());
        Assert.Equal(ScriptLocalization.Get("hintUnlockCombo"), Message);
        Assert.Equal(0, GameSettings.Instance.GetUnitData(Ninja).SelectedCombo);

        Assert.True(screen.selectBtn.activeSelf);
        Tap(() => screen.OnClickSelectBtn());
        // The chosen unit is stored in PlayerPrefs; reopening the screen lists it first, in the
        // selected state.
        Assert.Equal(Ninja, PlayerPrefs.GetInt("SelectedPKUniqueID"));
        Tap(() => UIScreenController.Instance.SwitchToScreen(UIScreenType.Charaters));
        Assert.Equal(Ninja, screen.characterContent.transform.GetChild(0).GetComponent<Card_CharaterInfo>().UnitData.uniqueID);
        Assert.True(Card(screen, Ninja).state[0].activeSelf);
        Assert.Empty(errors);
    }
}
