using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>The menu scene's objects, built as the scene holds them, for the menu, options and nickname tests.</summary>
public abstract class MenuTest : EngineTest
{
    protected readonly List<string> errors = new List<string>();

    protected MenuTest()
    {
        Application.logMessageReceived += Log;
    }

    public override void Dispose()
    {
        Application.logMessageReceived -= Log;
        base.Dispose();
    }

    void Log(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception) errors.Add(condition + "\n" + stackTrace);
    }

    /// <summary>A scene object: the component on an object with a RectTransform (and the extra components), fields set before Awake.</summary>
    protected static T Make<T>(Action<T> scene = null, params Type[] with) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.SetActive(false);
        foreach (Type t in with) go.AddComponent(t);
        T c = go.AddComponent<T>();
        if (scene != null) scene(c);
        Wire(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>A popup as its prefab holds it: with an Animator; PopupManager holds it.</summary>
    protected static T Popup<T>() where T : PopupTemplate
    {
        return Make<T>(null, typeof(Animator));
    }

    /// <summary>The address of a path on a closed port of 127.0.0.1: a request there fails.</summary>
    protected static string Closed(string path)
    {
        System.Net.Sockets.TcpListener port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        port.Start();
        port.Stop();
        return "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/" + path;
    }

    /// <summary>The end of a popup's FadeOut animation, whose event deactivates it.</summary>
    protected static void FadedOut(PopupTemplate popup)
    {
        popup.DeactivateGameObject();
    }

    /// <summary>The menu's sound objects and the popups' fader.</summary>
    protected static PopupManager Sound()
    {
        PopupManager popups = Singleton<PopupManager>.Instance;
        popups.faderAlpha = Make<TweenAlpha>(f => { f.from = 0f; f.to = 0.8f; });
        popups.faderState = Make<TweenState>();
        Build<AudioManager>();
        Build<AudioMenu>();
        Build<BandController>();
        Build<SocialManager>();
        return popups;
    }

    /// <summary>The menu scene: sound, fader, blur and the screens, the first the default one.</summary>
    protected static UIScreenController MenuScene(params UIScreen[] screens)
    {
        Sound();
        Build<BlurController>();
        UIScreenController ui = Make<UIScreenController>(u => u.blur = u.gameObject.AddComponent<BlurOptimized>(), typeof(Camera));
        ui.screens = screens;
        ui.defaultScreen = screens.Length > 0 ? screens[0] : null;
        return ui;
    }

    protected static T Screen<T>(UIScreenType type) where T : UIScreen
    {
        return Make<T>(s => s.screenType = type);
    }

    static UIMainModeCmp Mode()
    {
        return Make<UIMainModeCmp>(m =>
        {
            m.grayMaterial = new Material(Shader.Find("Default"));
            m.btnTrigger = Make<MultiImageButton>();
        });
    }

    protected static UIMain Main()
    {
        return Make<UIMain>(m =>
        {
            m.screenType = UIScreenType.Main;
            m.rightButton = new GameObject("right", typeof(RectTransform));
            m.shopGoShake = Make<SmoothShake>();
            m.shopGoPulse = Make<ScalePulseUIObject>();
            m.freeChestShake = Make<SmoothShake>();
            m.freeChestPulse = Make<ScalePulseUIObject>();
            m.freeChestHeaderTween = Make<TweenPosition>();
            // The card already holds its unit's model (unit prefabs are not shipped).
            m.UnitItemSelf = Make<UnitMenuSettings>(u => Set(u, "models", new List<Transform> { Make<CharacterIdleManager>(null, typeof(Animator)).transform }));
            m.duanWeiStarImages = new[] { Make<Image>(), Make<Image>(), Make<Image>() };
            m.challage5PCmp = Mode();
            m.localBattleCmp = Mode();
            m.zhanDaoCmp = Mode();
        });
    }

    /// <summary>The main menu: ads, currency bar, menu bar and the main screen (the default one) beside the other screens.</summary>
    protected static UIMain MainMenu(params UIScreen[] others)
    {
        Build<AdsController>();
        Build<CurrencyBar>();
        Make<UIMenuBar>(b => b.barTween = Make<TweenPosition>(t => { t.currentTransform = b.transform; t.from = new Vector3(0f, -200f, 0f); t.to = Vector3.zero; }));
        UIMain main = Main();
        List<UIScreen> screens = new List<UIScreen> { main };
        screens.AddRange(others);
        MenuScene(screens.ToArray());
        return main;
    }
}

public class MenuTests : MenuTest
{
    [Fact]
    public void MenuShowsTheSummaryAndBalancesAndItsBarReachesTheScreens()
    {
        Boot();
        UIScreen map = Screen<UIScreen>(UIScreenType.WorldMap);
        UIScreen pk = Screen<UIScreen>(UIScreenType.PKPlayerSelect);
        UIMain main = MainMenu(map, pk);
        CurrencyBar bar = Singleton<CurrencyBar>.Instance;
        UIMenuBar menuBar = Singleton<UIMenuBar>.Instance;
        EngineLoop.Run(3);
        Assert.True(main.gameObject.activeSelf && !map.gameObject.activeSelf);
        Assert.Matches(@"^NO\.[1-9]", main.txtRank.text);
        Assert.Equal(Server.Player.Coins.ToString(), bar.coinsText.text);
        Assert.Equal(Server.Player.Gems.ToString(), bar.gemsText.text);
        Assert.Equal(Server.Player.Keys + "/10", bar.keysText.text);

        // The map brings the menu bar in; the back button returns to the main screen.
        main.OnZhanDaoClicked();
        Assert.True(map.gameObject.activeSelf && !main.gameObject.activeSelf);
        EngineLoop.RunFor(0.3f);
        Assert.True(menuBar.isShown);
        Assert.Equal(Vector3.zero, menuBar.transform.localPosition);
        bar.back.onClick.Invoke();
        Assert.True(main.gameObject.activeSelf && !map.gameObject.activeSelf && !menuBar.isShown);
        menuBar.OnMultiplayerClicked();
        Assert.True(pk.gameObject.activeSelf && !main.gameObject.activeSelf);

        // A new balance is counted up to over frames.
        int coins = Server.Player.Coins;
        Server.Player.Coins += 1000;
        Singleton<DatabaseHandler>.Instance.RequestPlayerData();
        EngineLoop.Run(5);
        Assert.InRange(int.Parse(bar.coinsText.text.Replace(" ", "")), coins + 1, coins + 999);
        EngineLoop.RunFor(3f);
        Assert.Equal(Functions.FormatToCurrency(coins + 1000), bar.coinsText.text);
        Assert.Empty(errors);
    }

    [Fact]
    public void PopupsShowOneAtATimeAndTheBackKeyClosesTheTop()
    {
        Boot();
        // A player past the tutorial: the back key does nothing while a guide runs.
        Singleton<NewTutorialManager>.Instance.Init("100_1_1");
        PopupManager popups = Sound();
        SimplePopup simple = popups.simplePopup = Popup<SimplePopup>();
        int oks = 0;
        popups.ShowSimplePopup("first", () => oks++);
        popups.ShowSimplePopup("second");
        EngineLoop.RunFor(1.5f);
        Assert.Equal("first", simple.text.text);
        Assert.True(simple.gameObject.activeSelf && popups.popupBackground.gameObject.activeSelf);
        // The fader's tween has run to its end.
        Assert.Equal(0.8f, popups.faderAlpha.currentImage.color.a, 3);

        EngineLoop.PressKey(KeyCode.Escape);
        EngineLoop.Run(2);
        Assert.Equal(1, oks);
        Assert.Equal("first", simple.text.text);
        FadedOut(simple);
        EngineLoop.Run(1);
        Assert.Equal("second", simple.text.text);
        Assert.True(simple.gameObject.activeSelf);

        EngineLoop.PressKey(KeyCode.Escape);
        EngineLoop.Run(1);
        FadedOut(simple);
        EngineLoop.Run(2);
        Assert.False(simple.gameObject.activeSelf || popups.popupBackground.gameObject.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void MenuBarOpensTheChallengesLock()
    {
        UIMenuBar menuBar = Make<UIMenuBar>(b => b.lockLoop = Make<Image>());
        menuBar.UnlockChallenges();
        EngineLoop.RunFor(1.5f);
        Assert.False(menuBar.lockGroup.blocksRaycasts || menuBar.lockGroup.gameObject.activeSelf);
        Assert.Equal(0f, menuBar.lockGroup.alpha);
    }
}
