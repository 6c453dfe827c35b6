/*
 * MapShopTest builds the menu scene the way the scene file holds it, using reflection. Make adds a
 * component to an inactive object and fills its empty serialized references with child objects or
 * nested game components. A callback then sets whatever else the scene needs, and only after that
 * is the object activated, so Awake sees a wired object. BuildMenu boots, then creates the popups,
 * bars, managers, screens, the world map with its areas and the shop, and registers the unit model
 * prefabs. Frames steps the engine, fails on any logged exception and plays the popups' animation
 * events by hand. CampaignMapTests drive map actions through these objects and check both the
 * server's player record and the client's PlayerData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using GameServer;

/// <summary>
/// The menu scene's objects that the map, chest and shop tests pass through, built as the scene would hold them.
/// </summary>
public abstract class MapShopTest : EngineTest
{
    /// <summary>
    /// These four are set by BuildMenu and stay null in a test that never calls it.
    /// </summary>
    protected UIScreenController screens;
    protected UIWorldMap map;
    protected UIShop shop;
    protected PopupManager popups;
    /// <summary>
    /// Holds each exception logged through Application.logMessageReceived, with its stack; Frames
    /// fails the test at the first one.
    /// </summary>
    protected readonly List<string> errors = new List<string>();

    protected MapShopTest()
    {
        // The handler is added to a static event, so Dispose must remove it; otherwise finished
        // tests would keep collecting later tests' exceptions.
        Application.logMessageReceived += Log;
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= Log;
        // The language is static state; putting it back keeps localized texts such as the message
        // asserted in the trap test in English for the next test.
        I2.Loc.LocalizationManager.CurrentLanguage = "English";
        base.Dispose();
    }

    void Log(string condition, string stack, LogType type)
    {
        // Only LogType.Exception counts; errors and warnings logged by the game do not fail a
        // test.
        if (type == LogType.Exception) errors.Add(condition + "\n" + stack);
    }

    /// <summary>
    /// A scene object with the component T, wired before Awake as the scene file would: each null GameObject,
    /// engine component or plain game component field (tweens, effects) gets a child of its own (all UI
    /// objects, so with a RectTransform); then scene sets what else the scene holds.
    /// </summary>
    protected static T Make<T>(Transform parent = null, Action<T> scene = null) where T : Component
    {
        // Wraps the typed callback for the untyped Make; a null scene becomes a no-op through
        // ?.Invoke.
        return (T)Make(typeof(T), parent, c => scene?.Invoke((T)c));
    }

    /// <summary>A popup object: its Animator comes first, as PopupTemplate.Awake reads it.</summary>
    protected static T Popup<T>(Action<T> scene = null) where T : PopupTemplate
    {
        return (T)Make(typeof(T), null, c => scene?.Invoke((T)c), typeof(Animator));
    }

    static Component Make(Type type, Transform parent, Action<Component> scene, params Type[] with)
    {
        GameObject go = Node(type.Name, parent);
        // The object is inactive before any component is added, so each component's Awake and
        // OnEnable wait until the activation below, after the fields are filled and scene has run.
        go.SetActive(false);
        foreach (Type w in with) go.AddComponent(w);
        Component c = go.AddComponent(type);
        // Walks up from type through its base classes while they come from the same assembly, so
        // fields declared in a game base class such as PopupTemplate get filled too; the walk
        // stops at the first engine base class.
        for (Type t = type; t.Assembly == type.Assembly; t = t.BaseType)
        {
            // DeclaredOnly makes each level yield only its own fields, so no field is visited
            // twice on the way up.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                // Private fields without SerializeField are skipped, since a scene file cannot set
                // them. Fields that already hold something are skipped too, and a value-type field
                // always boxes to non-null, so those are never touched. ReferenceEquals tests the
                // real reference rather than Unity's overloaded null check.
                if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || !ReferenceEquals(f.GetValue(c), null)) continue;
                // Example: a Text or RectTransform field counts as engine (concrete and from the
                // engine assembly), while a field typed with an abstract engine class such as
                // Graphic is left null.
                bool engine = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && ft.Assembly == typeof(GameObject).Assembly && !ft.IsAbstract);
                // Popups, screens and singletons are excluded because BuildMenu creates and
                // assigns them itself; filling them here would make extra copies next to the ones
                // the managers use.
                bool plain = typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.Assembly == type.Assembly && !ft.IsAbstract
                    && !typeof(PopupTemplate).IsAssignableFrom(ft) && !typeof(UIScreen).IsAssignableFrom(ft) && !IsSingleton(ft);
                // A plain component is built by a nested Make under this object, so its own fields
                // are wired in turn; its object is named after its type rather than the field.
                if (plain) f.SetValue(c, Make(ft, c.transform, null));
                else if (engine)
                {
                    GameObject child = Node(f.Name, c.transform);
                    // The child is named after the field. GetComponent comes first because the
                    // child already has a RectTransform: a RectTransform or Transform field gets
                    // that existing one instead of adding a second.
                    f.SetValue(c, ft == typeof(GameObject) ? child : child.GetComponent(ft) ?? child.AddComponent(ft));
                }
                // A fallthrough field (neither engine nor plain) keeps its old value. Only a field
                // just filled can reach this line holding a Button, and that Button gets an Image
                // on the same object as its target graphic.
                if (f.GetValue(c) is Button b) b.image = b.gameObject.AddComponent<Image>();
            }
        }
        scene?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>A prefab asset: built under an inactive holder, so it is out of the running scene and its copies are live.</summary>
    protected T Prefab<T>(Action<T> scene = null) where T : Component
    {
        // The holder is created on first use and stays inactive. A prefab built under it has
        // activeSelf true (Make activates it), but it is inactive in the hierarchy, so its Awake
        // never runs. A copy made from it without a parent starts active.
        if (assets == null)
        {
            assets = new GameObject("Assets");
            assets.SetActive(false);
        }
        return Make(assets.transform, scene);
    }

    /// <summary>
    /// The holder is per test instance, so each test gets its own set of prefabs.
    /// </summary>
    GameObject assets;

    /// <summary>A UI object (with a RectTransform) under parent.</summary>
    protected static GameObject Node(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // The RectTransform takes the place of the Transform, so go.transform is the RectTransform
        // afterwards. That is why casts such as (RectTransform)s.content.transform succeed.
        go.AddComponent<RectTransform>();
        // The worldPositionStays argument is false, so the child keeps its local position,
        // rotation and scale under the new parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    protected static T Child<T>(Transform parent, string name) where T : Component
    {
        GameObject go = Node(name, parent);
        // GetComponent comes first because T may be RectTransform or Transform, which the node
        // already carries.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static bool IsSingleton(Type t)
    {
        // Checks every base class, so a type counts as a singleton whether it derives from
        // Singleton<> directly or through another class.
        for (; t != null; t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Singleton<>)) return true;
        return false;
    }

    /// <summary>Boots, then builds the menu scene: screens, bars, popups, sound, ads and messages.</summary>
    protected void BuildMenu(bool offers = false)
    {
        Boot();
        // A player past the guides (their progress comes with the login as "main_upgrade_map"), and
        // unless asked, past the deals too (these come with the saved states).
        Singleton<NewTutorialManager>.Instance.Init((int)NewTutorialState.Finished + "_1_1");
        SaveData save = Singleton<GameSettings>.Instance.saveData;
        save.starterPackClaimed = save.oneTimeOfferClaimed = !offers;
        popups = Singleton<PopupManager>.Instance;
        // PopupManager is a singleton and does not come from Make, so its fader fields are not
        // filled automatically; they are built here as separate root objects.
        popups.faderAlpha = Make<TweenAlpha>();
        popups.faderState = Make<TweenState>();
        // Each of these is only created at the root with Make's default wiring; a manager that is
        // itself a Singleton presumably becomes its Instance when Awake runs.
        foreach (Type t in new[] { typeof(AudioManager), typeof(AudioMenu), typeof(AdsController), typeof(TextMessage), typeof(AnimationSequenceController), typeof(BlurController), typeof(SocialManager) })
            Make(t, null, null);
        Make<CurrencyBar>(null, bar =>
        {
            bar.currencyEffectPrefab = Prefab<CurrencyEffect>().transform;
            // The three icon objects were created by Make for these Image fields; Make fills
            // fields only, so any further components on them have to be added here.
            foreach (Image icon in new[] { bar.coinsImage, bar.gemsImage, bar.keysImage })
            {
                icon.gameObject.AddComponent<SmoothShake>();
                icon.gameObject.AddComponent<ScalePulseUIObject>();
            }
        });
        // Two deals, each with its own content node, tween and two texts under the deal
        // controller.
        Make<UIMenuBar>(null, bar => bar.dealController.deals = new[] { Deal(bar.dealController), Deal(bar.dealController) });
        popups.starterpackPopup = Popup<StarterPackPopup>(p => p.chestSprites = new Sprite[4]);
        popups.oneTimeOfferPopup = Popup<OneTimeOfferPopup>(p => p.chestSprites = new Sprite[4]);
        popups.tourneyListPopup = Popup<TourneyListPopup>(p =>
        {
            p.playGO.AddComponent<Button>();
            p.free.gameObject.SetActive(false);
            p.saveButton.gameObject.AddComponent<EventTrigger>();
            // The list item prefab lives under the inactive holder, so only the popup's copies of
            // it take part in the scene.
            p.listItemPrefab = Prefab<UITourneyListItem>().transform;
        });
        popups.consumablesPopup = Popup<ConsumablePopup>();
        popups.freeGemsPopup = Popup<FreeGemsPopup>();
        popups.confirmationPopup = Popup<ConfirmationPopup>(p => p.particles = new[] { Node("P0", p.transform), Node("P1", p.transform), Node("P2", p.transform) });
        popups.doubleCoinPopup = Popup<DoubleCoinPopup>();
        popups.bossPopup = Popup<BossPopup>(p =>
        {
            // The cast holds because every node made here carries a RectTransform.
            p.scrollView.content = (RectTransform)p.leaderboardScrollViewContent;
            // The bracket prefab holds its own item prefab; both sit under the inactive holder.
            p.bossLeaderboardBracketPrefab = Prefab<UIBossLeaderboardBracket>(b =>
            {
                b.gradientMats = new[] { new Material((Shader)null), new Material((Shader)null) };
                b.scoreItemPrefab = Prefab<UIBossLeaderboardItem>().transform;
            }).transform;
        });
        // The keys popup is built as a popup in its own right, but it is not registered with
        // PopupManager; only its GameObject is given to the unlock popup.
        popups.chestUnlockPopup = Popup<ChestUnlockPopup>(p => p.bgFreeKeys = Popup<KeysPopup>().gameObject);
        popups.chestOpenPopup = Popup<ChestOpenPopup>(p =>
        {
            p.extraCollectBtnTrans.gameObject.AddComponent<Image>();
            p.extraCollectBtnTrans.gameObject.AddComponent<Button>();
            p.extraCollectBtnTrans.gameObject.AddComponent<SimpleUIScale>();
            p.chars = new[] { Node("Char", p.transform) };
            p.chestObjects = new GameObject[4];
            for (int i = 0; i < 4; i++) p.chestObjects[i] = Node("Chest" + i, p.transform);
            // This is the Animator that Popup added to the object ahead of the popup component.
            p.animators = new[] { p.GetComponent<Animator>() };
            p.cardPrefab = CardPrefab();
            p.cardPrefab_Extra = CardPrefab();
            p.unitCard.lockGO.AddComponent<TweenScale>();
            // The cards text is the Text the nested unit card already got from Make, not a new
            // object.
            p.cardsText = p.unitCard.ussCardsValue;
        });
        screens = Make<UIScreenController>();
        map = Make<UIWorldMap>(screens.transform, m =>
        {
            m.screenType = UIScreenType.WorldMap;
            m.areas = new UIArea[BootScene.Areas];
            // Areas are built in order, so areas[i] carries (Area)i, and there are BootScene.Areas
            // of them.
            for (int i = 0; i < m.areas.Length; i++) m.areas[i] = BuildArea(m, i);
        });
        shop = Make<UIShop>(screens.transform, s =>
        {
            s.screenType = UIScreenType.Shop;
            s.myScrollRect.content = (RectTransform)s.content.transform;
            s.NavBarItems = new GameObject[6];
            // Each tab node gets a Text child. The expression steps back to that child's parent,
            // so NavBarItems holds the tab nodes, not the texts.
            for (int i = 0; i < 6; i++) s.NavBarItems[i] = Child<Text>(Node("Tab" + i, s.navBar.transform).transform, "Text").transform.parent.gameObject;
            s.characterContent1.AddComponent<HorizontalLayoutGroup>();
            s.characterContent2.AddComponent<HorizontalLayoutGroup>();
            s.shopItemPrefab = Prefab<UIShopItem>(item =>
            {
                item.gemsIconGO.AddComponent<Image>();
                Child<Image>(item.gemsIconGO.transform, "Image_Gems");
            }).gameObject;
            s.characterCardPefab = Prefab<Card_Shop>().gameObject;
        });
        // The screens are registered only after both are built, with the map as the default
        // screen.
        screens.screens = new UIScreen[] { map, shop };
        screens.defaultScreen = map;
        // This has to come after Boot, because it reads unitsData from GameSettings.
        ShipUnitModels();
    }

    /// <summary>
    /// The units' model prefabs (Resources/Units/..., not shipped): a unit with two skins, kept inactive as a
    /// prefab asset is, put where Resources.Load finds it.
    /// </summary>
    static void ShipUnitModels()
    {
        GameObject unit = new GameObject("Unit");
        // Made inactive before Archer is added, so Archer's Awake does not run while the unit is
        // being set up.
        unit.SetActive(false);
        Archer archer = unit.AddComponent<Archer>();
        archer.combos = unit.AddComponent<GenericCombos>();
        archer.skinParents = new[] { Node("Skin", unit.transform), Node("Skin1", unit.transform) };
        // One shared unit object is registered under "Units/" plus each unit's prefab name, so
        // every unit loads the same two-skin model.
        foreach (UnitData u in Singleton<GameSettings>.Instance.unitsData) EngineLoop.Prefab(unit.transform, "Units/" + u.prefab);
        unit.SetActive(false); // its copies stay inactive: the cards only show the model
    }

    static DealController.DealRefs Deal(DealController deals)
    {
        // The tween comes from Make, so its own fields are wired; it sits under the deal
        // controller rather than under the deal's content node.
        return new DealController.DealRefs
        {
            content = Node("Deal", deals.transform),
            showTween = Make<TweenPosition>(deals.transform),
            dealTimerText = Child<Text>(deals.transform, "Timer"),
            dealPercent = Child<Text>(deals.transform, "Percent"),
        };
    }

    Card CardPrefab()
    {
        return Prefab<Card>(card =>
        {
            card.cardGos = new GameObject[6];
            // Six nodes, each with a child named Mesh that carries a MeshRenderer; the array
            // stores each node, that is, the Mesh child's parent.
            for (int i = 0; i < 6; i++) card.cardGos[i] = Child<MeshRenderer>(Node("Go" + i, card.transform).transform, "Mesh").transform.parent.gameObject;
            card.currencyGOs = new[] { Node("Coins", card.transform), Node("Gems", card.transform) };
            // The three color arrays are sized 3, 2 and 1, and each entry keeps its default value.
            card.unitsColors = new Card.ColorSettings[3];
            card.currencyColors = new Card.ColorSettings[2];
            card.consumableColors = new Card.ColorSettings[1];
        });
    }

    static UIArea BuildArea(UIWorldMap map, int i)
    {
        return Make<UIArea>(map.transform, a =>
        {
            // The area index becomes the Area value, so areas[0] is (Area)0.
            a.area = (Area)i;
            Child<Text>(a.title.transform, "Shadow");
            a.generatedCoins.gameObject.AddComponent<TweenAlpha>();
            a.generatedMax.gameObject.AddComponent<TweenAlpha>();
            Child<Text>(Node("Timer", a.bossCell.transform).transform, "Text");
            // Each cell is an Image object with a Button, an EventTrigger and a Text child, and
            // there are BootScene.TournamentsPerArea cells in each area.
            a.cells = new GameObject[BootScene.TournamentsPerArea];
            for (int c = 0; c < a.cells.Length; c++)
            {
                GameObject cell = Child<Image>(a.areaCells.transform, "Cell" + c).gameObject;
                cell.AddComponent<Button>();
                cell.AddComponent<EventTrigger>();
                Child<Text>(cell.transform, "Text");
                a.cells[c] = cell;
            }
        });
    }

    /// <summary>
    /// Runs frames, playing the animation events the popups' clips hold: the fade-in ends in ShowAnimationComplete,
    /// the fade-out in DeactivateGameObject, the chest's drop in DropAndKickOpen.
    /// </summary>
    protected void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            // Each frame is stepped first, then checked for exceptions, then the pending animation
            // events are played.
            EngineLoop.Frame();
            // The failure message is the first logged exception with its stack.
            Assert.True(errors.Count == 0, errors.FirstOrDefault());
            foreach (PopupTemplate p in UnityEngine.Object.FindObjectsOfType<PopupTemplate>())
            {
                // A bool the code has set on the Animator stands for the clip having reached its
                // event; Played clears it, so each event runs once for each time it is set.
                if (Played(p.MyAnimator, "FadeIn")) p.ShowAnimationComplete();
                if (Played(p.MyAnimator, "FadeOut")) p.DeactivateGameObject();
                if (p is ChestOpenPopup chest && Played(p.MyAnimator, "ChestDrop")) chest.DropAndKickOpen();
            }
        }
    }

    protected void ShowMap()
    {
        // Frames run on both sides of the switch, so the start-up before it and the screen change
        // after it both get time to run.
        Frames(5);
        screens.SwitchToScreen(UIScreenType.WorldMap);
        Frames(5);
    }

    /// <summary>A reward of the last chest opened, from the server's reply.</summary>
    protected static int Reward(string key)
    {
        // A key missing from the reply gives 0. A value that is not an integer makes int.Parse
        // throw, which fails the test.
        return Opened().TryGetValue(key, out string v) ? int.Parse(v) : 0;
    }

    protected static Dictionary<string, string> Opened()
    {
        // The server record's pending chest string is parsed with the game's own request splitter,
        // so the test reads rewards the same way the client does.
        return DatabaseHandler.SplitDataFromRequest(Server.Player.PendingChest);
    }

    protected static PlayerData Player => Singleton<GameSettings>.Instance.playerData;

    static bool Played(Animator a, string trigger)
    {
        // A null Animator, or a bool that was never set, counts as nothing played.
        if (a == null || !a.GetBool(trigger)) return false;
        a.SetBool(trigger, false);
        return true;
    }
}

public class CampaignMapTests : MapShopTest
{
    /// <summary>Island 1's first tournament: the first match won, the second lost.</summary>
    TournamentRecord LoseATournament()
    {
        // Areas[1] is island 1 and Areas[0] the first island. The scores follow the summary above:
        // the first match won, the second lost.
        TournamentRecord lost = Server.Player.Areas[1].Tournaments[0];
        lost.Scores.AddRange(new[] { "2|0", "0|2" });
        lost.Status = 2;
        return lost;
    }

    [Fact]
    public void MapOpensATournamentSavesItClaimsIslandCoinsAndSetsTraps()
    {
        BuildMenu();
        PlayerRecord p = Server.Player;
        TournamentRecord lost = LoseATournament();
        // Moving the first island's generation start back by 600 lets coins build up there; the
        // map is then expected to show 10.
        p.Areas[0].GenerateStart -= 600;
        ShowMap();
        Assert.Equal("10", map.areas[0].generatedCoins.text);
        Assert.True(map.areas[1].areaCells.activeSelf);

        map.areas[1].OnAreaCellClicked(0);
        Frames(5);
        TourneyListPopup list = popups.tourneyListPopup;
        Assert.Equal(3, list.scrollViewContent.childCount);
        Assert.True(list.opponentsList[0].IsDefeated && !list.opponentsList[1].IsDefeated);
        list.ExecuteSave();
        Frames(5);
        // After the paid save the test expects 450 coins, and the claim below then adds the 10
        // generated: 450 + 10 = 460.
        Assert.Equal(450, p.Coins);
        Assert.Equal(450, Player.coins);
        Assert.False(lost.Defeated);
        list.ExecuteClose();
        Frames(60);

        map.areas[0].OnAreaGenerateClaimClicked();
        Frames(5);
        popups.doubleCoinPopup.ExecuteContinueNormal();
        Frames(5);
        Assert.Equal(460, p.Coins);
        Assert.Equal(460, Player.coins);

        map.areas[0].OnAreaGenerateAddClicked();
        Frames(5);
        ConsumablePopup traps = popups.consumablesPopup;
        // The trap popup shows 5 in stock. Two adds place 2 traps on the island, leaving 5 − 2 = 3
        // in stock.
        Assert.Equal("5", traps.totalValue.text);
        traps.OnAddClicked();
        traps.OnAddClicked();
        traps.ExecuteContinue();
        Frames(5);
        Assert.Equal(3, p.Consumables);
        Assert.Equal(3, Player.consumables);
        Assert.Equal(2, p.Areas[0].Consumables);
        Assert.Equal("2", map.areas[0].consumables.text);
    }

    [Fact]
    public void MapRefusesASaveWithoutCoinsAClaimOfNothingAndTrapsWithoutStock()
    {
        BuildMenu();
        PlayerRecord p = Server.Player;
        TournamentRecord lost = LoseATournament();
        // 30 coins is less than the save asked for above, and no traps are in stock.
        p.Coins = 30;
        p.Consumables = 0;
        ShowMap();
        map.areas[1].OnAreaCellClicked(0);
        Frames(5);
        popups.tourneyListPopup.ExecuteSave();
        Frames(5);
        Assert.Equal(30, p.Coins);
        Assert.Equal(30, Player.coins);
        // The refused save leaves the tournament defeated.
        Assert.True(lost.Defeated);
        popups.tourneyListPopup.ExecuteClose();
        Frames(60);

        map.areas[0].OnAreaGenerateClaimClicked();
        Frames(5);
        // The generation start was not moved back here, so nothing has built up and no popup
        // opens.
        Assert.Null(popups.GetActualPopup);

        map.areas[0].OnAreaGenerateAddClicked();
        Frames(5);
        popups.consumablesPopup.OnAddClicked();
        // The English text can be asserted because Dispose puts the language back to English after
        // every test.
        Assert.Equal("You have no traps!", Singleton<TextMessage>.Instance.message.text);
        Assert.Equal("0", popups.consumablesPopup.usedValue.text);
    }

    [Fact]
    public void BossRewardComesBackWhenTheBossPeriodEnds()
    {
        BuildMenu();
        AreaRecord island = Server.Player.Areas[1];
        island.Won = true;
        // The island's generation start is aligned with the first island's, so any coins generated
        // there do not get in the way of the boss checks.
        island.GenerateStart = Server.Player.Areas[0].GenerateStart;
        island.BossScore = 5;
        ShowMap();
        Assert.True(map.areas[1].bossCell.activeSelf);
        Assert.False(map.areas[1].bossRewardChestGO.activeSelf);

        island.BossReward = 1;
        AreaSettings area = Singleton<GameSettings>.Instance.areas[1];
        // bossDuration × 60 added to bossLastStart gives the end of the boss period; 5 more puts
        // the clock just past it.
        Singleton<TimeManager>.Instance.SetTime(area.bossLastStart + area.bossDuration * 60 + 5);
        Frames(5);
        Assert.True(map.areas[1].bossRewardChestGO.activeSelf);

        map.areas[1].OnAreaBossCellClicked();
        Frames(5);
        BossPopup boss = popups.bossPopup;
        // The rank text is built from BossScore, which was set to 5 above.
        Assert.Equal("5. PLACE", boss.rank.text);
        Assert.Equal(3, boss.leaderboardScrollViewContent.childCount);
        boss.OnRewardClicked();
        Frames(5);
        Assert.Equal("2", popups.chestUnlockPopup.keysPrice.text);
        popups.chestUnlockPopup.ExecuteYes();
        Frames(5);
        Assert.Equal(1f, Server.Player.Keys);
        Assert.Equal(1f, Player.keys);
        // The chest reward is marked as taken by a BossReward of −1 after the keys are paid.
        Assert.Equal(-1, island.BossReward);
    }
}
