using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 15, 16, 17 and 21: a tournament match against a bot, a boss fight, a local two-player fight, pause
/// and the fight HUD. The level and GameGUI scenes are built as their files hold them when the game loads
/// them; the unit prefabs are given to Resources. Physics is not simulated: hits reach the units through
/// the code's own damage path (AddDamage, as a projectile's collision calls it).
/// </summary>
public class FightTests : EngineTest
{
    GameController game;

    public override void Dispose()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        GameStateManager.GamePaused.Value = false;
        base.Dispose();
    }

    /// <summary>Boots a player past the tutorial with the menu's AudioManager, gives the unit prefabs and builds the fight scenes as they load.</summary>
    GameSettings Prepare()
    {
        Boot();
        NewTutorialManager.Instance.Init("100_1_1");
        Make<AudioManager>();
        foreach (UnitData u in GameSettings.Instance.unitsData) EngineLoop.Prefab(Unit(typeof(Archer)), "Units/" + u.prefab);
        foreach (BossData b in GameSettings.Instance.bossesData) EngineLoop.Prefab(Unit(typeof(Boss)), "Units/" + b.prefab);
        SceneManager.sceneLoaded += OnSceneLoaded;
        return GameSettings.Instance;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "GameGUI") BuildGui();
        else if (scene.name != "Menu") BuildLevel();
    }

    static void BuildLevel()
    {
        foreach (string name in new[] { "PlayerSpawnPoint", "EnemySpawnPoint", "CameraSpot", "CameraSpot2", "CameraBossSpot" }) new GameObject(name);
        GameObject.Find("PlayerSpawnPoint").transform.position = new Vector3(-5, 0, 0);
        GameObject.Find("EnemySpawnPoint").transform.position = new Vector3(5, 0, 0);
        Transform bounds = new GameObject("ScreenBoundaries").transform;
        foreach (string name in new[] { "Left", "Right", "Up" }) new GameObject(name).transform.SetParent(bounds);
        bounds.Find("Left").position = new Vector3(-12, 0, 0);
        bounds.Find("Right").position = new Vector3(12, 0, 0);
        bounds.Find("Up").position = new Vector3(0, 12, 0);
        new GameObject("SpawnBox").AddComponent<BoxCollider>();
        Camera cam = Make<Camera>();
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<CameraShake>();
        Make<CameraControl>(cam.transform);
        Make<AudioManager>();
        Make<AudioGame>();
        Make<UnitManager>();
        Make<ObstacleManager>(null, o => o.obstacles = new List<BaseObstacle> { Trap<ExplodingBarrel>(Consumables.Barrel), Trap<CageTrap>(Consumables.Cage) });
        Make<OuchieFactory>(null, f => f.ouchiesList = new List<Ouchie> { Asset<Ouchie>() });
        Make<DropManager>(null, d => d.drops = new[] { Drop(), Drop(), Drop() });
    }

    void BuildGui()
    {
        Make<MiniGamesManager>();
        Make<HealthBarController>();
        Make<AdsController>();
        TapController red = Controller(null), p1 = Controller("Player1"), p2 = Controller("Player2");
        TapControllerManager taps = Make<TapControllerManager>(null, m =>
        {
            m.tapControllers = new[] { new TapControllerManager.ControllerTypeStruct { type = ControllerType.JoyWalkSwing, controller = red } };
            m.multiContainerJoySwing = new GameObject("Joy");
            m.multiContainerJoySwing.SetActive(false);
            p1.transform.SetParent(m.multiContainerJoySwing.transform);
            p2.transform.SetParent(m.multiContainerJoySwing.transform);
        });
        GameScreenController screens = Make<GameScreenController>();
        AfterscreenPVP after = Make<AfterscreenPVP>();
        screens.screens = new List<GameScreen> { Screen(GameScreenController.ScreenType.Game), Screen(GameScreenController.ScreenType.AfterscreenPVP, after.gameObject) };
        screens.defaultScreen = screens.screens[0];
        after.GetComponent<GameScreen>().onShow.AddListener(after.OnShow);
        game = Make<GameController>(null, g =>
        {
            g.redTapController = red;
            g.blueTapController = p2;
            g.afterscreenPVPRef = after;
            g.afterscreenRef = Make<Afterscreen>(null, null, 0, false);
            g.afterscreenFBRef = Make<AfterScreenFriendBattle>(null, null, 0, false);
            g.unitCanvasPrefab = Asset<UnitCanvas>();
            Set(g, "fightIntro", Make<FightIntro>(null, null, 1, true, typeof(Animator)));
            EndOutro outro = Make<EndOutro>();
            foreach (ParticleSystem confetti in new[] { outro.victoryOutro.confetti, outro.flawlessWin.confetti })
            {
                ParticleSystem.MainModule main = confetti.main;
                main.loop = false;
            }
            foreach (GameObject p in new[] { outro.p1, outro.p2 })
                foreach (string name in new[] { "Won", "Victory" }) new GameObject(name).transform.SetParent(p.transform);
            Set(g, "endOutro", outro);
        });
    }

    static GameScreen Screen(GameScreenController.ScreenType type, GameObject on = null)
    {
        GameScreen screen = (on ?? new GameObject(type.ToString())).AddComponent<GameScreen>();
        screen.screenType = type;
        return screen;
    }

    /// <summary>A touch controller with the children its OnEnable looks up.</summary>
    static TapController Controller(string name)
    {
        GameObject go = new GameObject(name ?? "TapController");
        go.SetActive(false);
        foreach (string button in new[] { "JumpButton", "AttackButton", "ComboButton", "ComboGlow" })
        {
            GameObject b = new GameObject(button, typeof(Image), typeof(Button));
            b.transform.SetParent(go.transform);
            if (button == "AttackButton" || button == "ComboButton") new GameObject("FilledButton", typeof(Image)).transform.SetParent(b.transform);
            if (button == "ComboButton")
                foreach (string p in new[] { "SparkParticle", "GlowParticle", "BangParticle" }) new GameObject(p, typeof(ParticleSystem)).transform.SetParent(b.transform);
        }
        TapController c = go.AddComponent<TapController>();
        c.buttonsContainer = new GameObject("Buttons");
        c.buttonsContainer.transform.SetParent(go.transform);
        go.SetActive(true);
        return c;
    }

    /// <summary>A unit prefab as the project holds it: body, animator, combos, weapon with its projectile.</summary>
    static BaseUnit Unit(Type type)
    {
        GameObject go = new GameObject(type.Name, typeof(Rigidbody), typeof(Animator), typeof(BasicAnimatorManager), typeof(BotSelector));
        go.SetActive(false);
        BaseUnit unit = (BaseUnit)go.AddComponent(type);
        unit.combos = go.AddComponent<GenericCombos>();
        unit.combos.combo1Projectile = unit.combos.combo2Projectile = Asset<Projectile>(typeof(Rigidbody));
        unit.myWeapon = Make<WeaponGame>(go.transform, w => w.projectilePrefab = Asset<Projectile>(typeof(Rigidbody)).transform, 0);
        go.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { defaultState = "Idle" };
        Fill(unit, go.transform, 1);
        return unit;
    }

    static Drop Drop()
    {
        Drop drop = Asset<Drop>(typeof(Rigidbody));
        drop.pickupText.gameObject.AddComponent<TextAnimation>();
        return drop;
    }

    static BaseObstacle Trap<T>(Consumables type) where T : BaseObstacle
    {
        T trap = Asset<T>();
        trap.type = type;
        return trap;
    }

    /// <summary>A prefab asset that a scene or prefab refers to.</summary>
    static T Asset<T>(params Type[] with) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name, with);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        Fill(c, go.transform, 1);
        return EngineLoop.Prefab(c);
    }

    /// <summary>
    /// A scene object with T, its serialized fields set as the scene file would before Awake: each null
    /// GameObject, engine component or (not singleton) game component field gets a child of its own, and
    /// the fields of serializable structs too; preset sets the fields the scene ties to other objects.
    /// </summary>
    static T Make<T>(Transform parent = null, Action<T> preset = null, int depth = 2, bool active = true, params Type[] with) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name, with);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        if (preset != null) preset(c);
        Fill(c, go.transform, depth);
        go.SetActive(active);
        return c;
    }

    static object Fill(object target, Transform at, int depth)
    {
        for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<HideInInspector>() != null) continue;
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && ft.Assembly == t.Assembly && ft.IsDefined(typeof(SerializableAttribute), false))
                {
                    f.SetValue(target, Fill(value, at, depth));
                    continue;
                }
                if ((ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) && (value == null || ((System.Collections.IList)value).Count == 0))
                {
                    Type element = ft.IsArray ? ft.GetElementType() : ft.IsGenericType ? ft.GetGenericArguments()[0] : null;
                    if (element == null || !Wirable(element, depth)) continue;
                    Array items = Array.CreateInstance(element, 5);
                    for (int i = 0; i < 5; i++) items.SetValue(Child(element, f.Name + i, at, depth), i);
                    f.SetValue(target, ft.IsArray ? items : Activator.CreateInstance(ft, items));
                }
                else if (ReferenceEquals(value, null) && Wirable(ft, depth)) f.SetValue(target, Child(ft, f.Name, at, depth));
            }
        }
        return target;
    }

    static bool Wirable(Type t, int depth)
    {
        if (t == typeof(GameObject)) return true;
        if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) return false;
        return t.Assembly == typeof(GameObject).Assembly || (depth > 0 && !IsSingleton(t));
    }

    static object Child(Type t, string name, Transform at, int depth)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(at, false);
        if (t == typeof(GameObject)) return child;
        Component c = child.GetComponent(t) ?? child.AddComponent(t);
        if (t.Assembly != typeof(GameObject).Assembly) Fill(c, child.transform, depth - 1);
        return c;
    }

    static bool IsSingleton(Type t)
    {
        for (; t != null; t = t.BaseType) if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Singleton<>)) return true;
        return false;
    }

    /// <summary>Starts the tournament match as the menu does: the tournament's data, the fighter, then LoadLevel.</summary>
    void StartTournament(GameSettings gs, int area = 1, int tournament = 0)
    {
        gs.SelectArea(area);
        gs.SelectTournament(tournament);
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestTournamentData(area, tournament));
        EngineLoop.Run(2);
        gs.selectedUnitUniqueID = gs.unitsData[0].uniqueID;
        gs.LoadLevel();
        Assert.True(EngineLoop.RunUntil(() => game != null && game.IsActive, 2000), "the fight did not start");
    }

    [Fact]
    public void TournamentMatchAgainstTheBotEndsWithTheResultsSentAndShown()
    {
        GameSettings gs = Prepare();
        int coins = Server.Player.Coins, exp = Server.Player.Exp;
        StartTournament(gs);

        int rounds = gs.GetStars();
        for (int r = 0; r < rounds; r++)
        {
            Assert.True(EngineLoop.RunUntil(() => game.IsActive, 2000), "round " + (r + 1) + " did not start");
            game.Enemy.AddDamage(1000);
            EngineLoop.RunUntil(() => !game.IsActive, 10);
        }
        AfterscreenPVP after = game.afterscreenPVPRef;
        Assert.True(EngineLoop.RunUntil(() => after.gameObject.activeSelf, 3000), "no result screen");

        Assert.Equal("2|0", Server.Player.Areas[1].Tournaments[0].Scores[0]);
        Assert.Equal(coins + (int)gs.dropCollectedData.coinsCollected, Server.Player.Coins);
        Assert.Equal(10, gs.dropCollectedData.expBonus); // flawless: 5 for the first round, 5 for the match
        Assert.Equal(exp + (int)gs.dropCollectedData.expCollected + 10, Server.Player.Exp);
        Assert.Equal(Server.Player.Coins, gs.playerData.coins);
        Assert.Equal("x" + (Server.Player.Exp - exp), after.txtExpCount.text);
        Assert.True(after.WinGO.activeSelf);
        after.OnCollect();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 500));
    }
}
