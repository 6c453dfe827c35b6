using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A tournament match against a bot, a boss fight, a local two-player fight, pause
/// and the fight HUD. The level and GameGUI scenes are built as their files hold them when the game loads
/// them; the unit prefabs are given to Resources. Physics is not simulated: hits reach the units through
/// the code's own damage path (AddDamage, as a projectile's collision calls it).
/// </summary>
public class FightTests : EngineTest
{
    /// <summary>
    /// Static because the static OnSceneLoaded path assigns it; it is replaced each time a GameGUI
    /// scene loads and BuildGui runs again.
    /// </summary>
    static GameController game;

    /// <summary>
    /// The scene hook is removed first, so a later test's scene loads build fight objects only if
    /// that test calls Prepare itself. GamePaused and GameStarted are static, so a test that pauses
    /// would otherwise leave the next one paused.
    /// </summary>
    public override void Dispose()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        GameStateManager.GamePaused.Value = false;
        GameStateManager.GameStarted = true;
        base.Dispose();
    }

    /// <summary>Boots a player (past the tutorial unless told) with the menu's AudioManager, gives the unit prefabs and builds the fight scenes as they load.</summary>
    internal static GameSettings Prepare(string guide = "100_1_1")
    {
        // Boot must reach the menu first: the loops below read the unit and boss lists parsed into
        // GameSettings.Instance during boot.
        Boot();
        NewTutorialManager.Instance.Init(guide);
        Make<AudioManager>();
        // Every unit entry gets the same Archer-based prefab, whatever unit it describes,
        // registered under "Units/" plus its prefab name.
        foreach (UnitData u in GameSettings.Instance.unitsData) EngineLoop.Prefab(Unit(typeof(Archer)), "Units/" + u.prefab);
        foreach (BossData b in GameSettings.Instance.bossesData)
        {
            // Each boss prefab carries an AudioSource and the ground special attack as its only
            // special attack, firing an Explode asset; the boss test triggers it by hand.
            Boss boss = (Boss)Unit(typeof(Boss), typeof(AudioSource), typeof(BossIllidanSpecialGround));
            boss.specialAttacks = new BossSpecialAttack[] { boss.GetComponent<BossIllidanSpecialGround>() };
            boss.specialAttacks[0].attackPrefab = Asset<Explode>().transform;
            EngineLoop.Prefab(boss, "Units/" + b.prefab);
        }
        // Hooked only after Boot, and OnSceneLoaded also ignores Menu, so the menu scene never
        // gets level objects.
        SceneManager.sceneLoaded += OnSceneLoaded;
        return GameSettings.Instance;
    }

    /// <summary>
    /// Dispatches by scene name alone: GameGUI gets the HUD and controllers, and any other scene
    /// except Menu is treated as a fight level.
    /// </summary>
    internal static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "GameGUI") BuildGui();
        else if (scene.name != "Menu") BuildLevel();
    }

    static void BuildLevel()
    {
        // Player and enemy spawn points sit 10 apart on x, at -5 and 5; the camera spots stay at
        // the origin.
        foreach (string name in new[] { "PlayerSpawnPoint", "EnemySpawnPoint", "CameraSpot", "CameraSpot2", "CameraBossSpot" }) new GameObject(name);
        GameObject.Find("PlayerSpawnPoint").transform.position = new Vector3(-5, 0, 0);
        GameObject.Find("EnemySpawnPoint").transform.position = new Vector3(5, 0, 0);
        // The left and right boundaries sit at x -12 and 12 and the top at y 12, well outside both
        // spawn points.
        Transform bounds = new GameObject("ScreenBoundaries").transform;
        foreach (string name in new[] { "Left", "Right", "Up" }) new GameObject(name).transform.SetParent(bounds);
        bounds.Find("Left").position = new Vector3(-12, 0, 0);
        bounds.Find("Right").position = new Vector3(12, 0, 0);
        bounds.Find("Up").position = new Vector3(0, 12, 0);
        new GameObject("SpawnBox").AddComponent<BoxCollider>();
        // The MainCamera tag is what Unity's Camera.main looks for; the shake component and
        // CameraControl sit on and under this camera.
        Camera cam = Make<Camera>();
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<CameraShake>();
        Make<CameraControl>(cam.transform);
        Make<AudioManager>();
        Make<AudioGame>();
        Make<UnitManager>();
        // The barrel is the only obstacle listed for the manager, which is why the barrel test can
        // cast the first spawned obstacle to ExplodingBarrel.
        Make<ObstacleManager>(null, o => o.obstacles = new List<BaseObstacle> { Trap<ExplodingBarrel>(Consumables.Barrel) });
        Make<OuchieFactory>(null, f => f.ouchiesList = new List<Ouchie> { Asset<Ouchie>() });
        // Each call makes a separate drop asset; the setup runs after Fill has given pickupText
        // its own child object, so TextAnimation goes onto that child.
        Func<Drop> drop = () => Asset<Drop>(d => d.pickupText.gameObject.AddComponent<TextAnimation>(), typeof(Rigidbody));
        Make<DropManager>(null, d => d.drops = new[] { drop(), drop(), drop() });
    }

    static void BuildGui()
    {
        Make<HealthBarController>();
        Make<AdsController>();
        // red is the single-player controller. p1 and p2 go under the multiplayer container, which
        // starts inactive.
        TapController red = Controller(null), p1 = Controller("Player1"), p2 = Controller("Player2");
        Make<TapControllerManager>(null, m =>
        {
            // JoyWalkSwing is the only controller type listed, and it maps to red.
            m.tapControllers = new[] { new TapControllerManager.ControllerTypeStruct { type = ControllerType.JoyWalkSwing, controller = red } };
            m.multiContainerJoySwing = new GameObject("Joy");
            m.multiContainerJoySwing.SetActive(false);
            p1.transform.SetParent(m.multiContainerJoySwing.transform);
            p2.transform.SetParent(m.multiContainerJoySwing.transform);
        });
        GameScreenController screens = Make<GameScreenController>();
        AfterscreenPVP after = Make<AfterscreenPVP>();
        // The result-screen entry is a GameScreen on AfterscreenPVP's own object, so tests can
        // wait on that object's activeSelf. The Game screen is the default.
        screens.screens = new List<GameScreen> { Screen(GameScreenController.ScreenType.Game), Screen(GameScreenController.ScreenType.AfterscreenPVP, after.gameObject) };
        screens.defaultScreen = screens.screens[0];
        // Binds the screen's onShow event in code, where a scene file would hold the binding.
        after.GetComponent<GameScreen>().onShow.AddListener(after.OnShow);
        // game is assigned only after Make returns, that is after the preset, Fill and activation,
        // so it is still unset while the controller's own enable runs.
        game = Make<GameController>(null, g =>
        {
            g.skipButton = new GameObject("Skip");
            g.skipButton.SetActive(false);
            g.redTapController = red;
            // The blue side is driven by p2, the second player's controller under the multiplayer
            // container.
            g.blueTapController = p2;
            g.afterscreenPVPRef = after;
            // Depth 0 and inactive: the other afterscreens get only engine-type children and stay
            // hidden.
            g.afterscreenRef = Make<Afterscreen>(null, null, 0, false);
            g.afterscreenFBRef = Make<AfterScreenFriendBattle>(null, null, 0, false);
            g.unitCanvasPrefab = Asset<UnitCanvas>();
            // fightIntro is a private serialized field, so it is set through Set. Its Animator is
            // the one the pause test reads "Play" from.
            Set(g, "fightIntro", Make<FightIntro>(null, null, 1, true, typeof(Animator)));
            EndOutro outro = Make<EndOutro>();
            foreach (ParticleSystem confetti in new[] { outro.victoryOutro.confetti, outro.flawlessWin.confetti })
            {
                // MainModule is a struct view, but setting its loop property still writes through
                // to the particle system.
                ParticleSystem.MainModule main = confetti.main;
                main.loop = false;
            }
            // Each player's outro object gets children named Won and Victory.
            foreach (GameObject p in new[] { outro.p1, outro.p2 })
                foreach (string name in new[] { "Won", "Victory" }) new GameObject(name).transform.SetParent(p.transform);
            Set(g, "endOutro", outro);
        });
        Make<MiniGamesManager>(null, m =>
        {
            // Scale, alpha and state tweens share one inactive cage object, made at depth 0, and
            // each tween is pointed at that object.
            m.cage = Make<TweenScale>(null, null, 0, false, typeof(TweenAlpha), typeof(TweenState)).gameObject;
            foreach (Tween t in m.cage.GetComponents<Tween>()) t.currentObject = m.cage;
            m.cage.GetComponent<TweenScale>().currentTransform = m.cage.transform;
            m.cage.GetComponent<TweenState>().curve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0)); // closing hides it
            new GameObject("Follow", typeof(UIFollow)).transform.SetParent(m.cage.transform);
            // The tutorial starts after GameController (it spawns at GameController's spawn points), its hints hidden.
            m.tutorialManager = Make<GameTutorialManager>();
            // Every public field whose name ends in GO is cast to GameObject and hidden. Fill has
            // already given each of them a child object.
            foreach (FieldInfo f in typeof(GameTutorialManager).GetFields()) if (f.Name.EndsWith("GO")) ((GameObject)f.GetValue(m.tutorialManager)).SetActive(false);
        });
    }

    static GameScreen Screen(GameScreenController.ScreenType type, GameObject on = null)
    {
        // Adds the GameScreen to the given object when there is one; otherwise it adds it to a new
        // object named after the screen type.
        GameScreen screen = (on ?? new GameObject(type.ToString())).AddComponent<GameScreen>();
        screen.screenType = type;
        return screen;
    }

    /// <summary>A touch controller with the children its OnEnable looks up.</summary>
    internal static TapController Controller(string name = null)
    {
        // Built inactive, so the controller's enable runs only at SetActive(true), after the
        // buttons, the container and the joystick exist.
        GameObject go = new GameObject(name ?? "TapController");
        go.SetActive(false);
        foreach (string button in new[] { "JumpButton", "AttackButton", "ComboButton", "ComboGlow" })
        {
            GameObject b = new GameObject(button, typeof(Image), typeof(Button));
            b.transform.SetParent(go.transform);
            // The attack and combo buttons each get a FilledButton image. Only the combo button
            // gets the three particle children.
            if (button == "AttackButton" || button == "ComboButton") new GameObject("FilledButton", typeof(Image)).transform.SetParent(b.transform);
            if (button == "ComboButton")
                foreach (string p in new[] { "SparkParticle", "GlowParticle", "BangParticle" }) new GameObject(p, typeof(ParticleSystem)).transform.SetParent(b.transform);
        }
        TapController c = go.AddComponent<TapController>();
        c.buttonsContainer = new GameObject("Buttons");
        c.buttonsContainer.transform.SetParent(go.transform);
        // The joystick is made with Make's default depth of 2 as a child of the controller.
        Make<CnControls.SensitiveJoystick>(go.transform);
        go.SetActive(true);
        return c;
    }

    /// <summary>A unit prefab as the project holds it: body, animator, combos, weapon with its projectile.</summary>
    static BaseUnit Unit(Type type, params Type[] with)
    {
        // The prefab is built inactive and tagged "Unit". The extra component types are added
        // before the unit component itself.
        GameObject go = new GameObject(type.Name, typeof(Rigidbody), typeof(Animator), typeof(BasicAnimatorManager), typeof(BotSelector), typeof(BoxCollider));
        go.SetActive(false);
        go.tag = "Unit";
        foreach (Type t in with) go.AddComponent(t);
        BaseUnit unit = (BaseUnit)go.AddComponent(type);
        unit.combos = go.AddComponent<GenericCombos>();
        // The chained assignment gives both combo slots one shared projectile asset. The weapon
        // gets a separate projectile asset of its own.
        unit.combos.combo1Projectile = unit.combos.combo2Projectile = Asset<Projectile>(null, typeof(Rigidbody));
        unit.myWeapon = Make<WeaponGame>(go.transform, w => w.projectilePrefab = Asset<Projectile>(null, typeof(Rigidbody)).transform, 0);
        go.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { defaultState = "Idle" };
        // Fill runs after the fields above are set, and it fills only null or empty fields, so
        // combos and myWeapon keep what was set here.
        Fill(unit, go.transform, 1);
        return unit;
    }

    /// <summary>A prefab asset that a scene or prefab refers to; setup sets what the prefab file holds beyond Make's wiring.</summary>
    static T Asset<T>(Action<T> setup = null, params Type[] with) where T : Component
    {
        // Built inactive. The setup runs after Fill so it can use the wired children, and the
        // component returned is the one EngineLoop.Prefab gives back.
        GameObject go = new GameObject(typeof(T).Name, with);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        Fill(c, go.transform, 1);
        if (setup != null) setup(c);
        return EngineLoop.Prefab(c);
    }

    static BaseObstacle Trap<T>(Consumables type) where T : BaseObstacle
    {
        // The trap's Consumables type is set on the asset, as its prefab file would hold it.
        return Asset<T>(t => t.type = type);
    }

    /// <summary>
    /// A scene object with T, its serialized fields set as the scene file would before Awake: each null
    /// GameObject, engine component or (not singleton) game component field gets a child of its own, and
    /// the fields of serializable structs too; preset sets the fields the scene ties to other objects.
    /// </summary>
    static T Make<T>(Transform parent = null, Action<T> preset = null, int depth = 2, bool active = true, params Type[] with) where T : Component
    {
        // The extra types are added first. GetComponent comes before AddComponent so that T is not
        // added a second time if it already sits among them.
        GameObject go = new GameObject(typeof(T).Name, with);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        // The preset runs before Fill, so fields it sets are no longer null and Fill leaves them
        // alone.
        if (preset != null) preset(c);
        Fill(c, go.transform, depth);
        // Activation comes last, once every field is wired. With active false, the object stays
        // disabled until the game shows it.
        go.SetActive(active);
        return c;
    }

    /// <summary>
    /// Walks the class chain from the concrete type upward and stops at engine types, object and
    /// ValueType. It fills null or empty fields and returns the target, which matters when the
    /// target is a boxed struct.
    /// </summary>
    static object Fill(object target, Transform at, int depth)
    {
        for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Skips fields that a scene file would not hold: non-serialized, readonly, private
                // without SerializeField, or hidden from the inspector.
                if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<HideInInspector>() != null) continue;
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && ft.Assembly == t.Assembly && ft.IsDefined(typeof(SerializableAttribute), false))
                {
                    // GetValue returns a boxed copy of the struct, so the filled copy must be
                    // written back with SetValue, or the changes would be lost.
                    f.SetValue(target, Fill(value, at, depth));
                    continue;
                }
                // A null or empty array or list gets five children named after the field plus an
                // index, for example "drops0" to "drops4". Public collections of game types are
                // skipped; private serialized ones are filled whenever Wirable allows.
                if ((ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) && (value == null || ((System.Collections.IList)value).Count == 0))
                {
                    Type element = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                    if (!Wirable(element, depth) || (f.IsPublic && element.Assembly != typeof(GameObject).Assembly && element != typeof(GameObject))) continue;
                    Array items = Array.CreateInstance(element, 5);
                    for (int i = 0; i < 5; i++) items.SetValue(Child(element, f.Name + i, at, depth), i);
                    // A list is built with its IEnumerable constructor from the filled array.
                    f.SetValue(target, ft.IsArray ? items : Activator.CreateInstance(ft, items));
                }
                else if (ReferenceEquals(value, null) && Wirable(ft, depth)) f.SetValue(target, Child(ft, f.Name, at, depth));
            }
        }
        return target;
    }

    /// <summary>
    /// Tells whether Fill may create a child for this type. GameObject and non-abstract engine
    /// components always qualify. Game components qualify only while depth is above 0, and never
    /// when the type derives from Singleton of itself. With Make's default depth of 2, the
    /// component sits at depth 2, its game-type fields get children filled at 1, theirs at 0, and
    /// at 0 only engine types are created.
    /// </summary>
    static bool Wirable(Type t, int depth)
    {
        if (t == typeof(GameObject)) return true;
        if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) return false;
        return t.Assembly == typeof(GameObject).Assembly || (depth > 0 && !(typeof(MonoBehaviour).IsAssignableFrom(t) && typeof(Singleton<>).MakeGenericType(t).IsAssignableFrom(t)));
    }

    /// <summary>
    /// A new GameObject already has a Transform, so GetComponent returns that one for Transform
    /// fields instead of adding another. Only game types are filled further, one level shallower.
    /// </summary>
    static object Child(Type t, string name, Transform at, int depth)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(at, false);
        if (t == typeof(GameObject)) return child;
        Component c = child.GetComponent(t) ?? child.AddComponent(t);
        if (t.Assembly != typeof(GameObject).Assembly) Fill(c, child.transform, depth - 1);
        return c;
    }

    /// <summary>Starts the fight as the menu does: LoadLevel once the fighter is chosen.</summary>
    void StartFight(GameSettings gs)
    {
        gs.selectedUnitUniqueID = gs.unitsData[0].uniqueID;
        gs.LoadLevel();
        // Waits until BuildGui has set game and the controller reports the round as active.
        Assert.True(EngineLoop.RunUntil(() => game != null && game.IsActive, 2000), "the fight did not start");
    }

    /// <summary>Opens the first island's first tournament as the menu does, with its data.</summary>
    internal static void OpenTournament(GameSettings gs)
    {
        gs.SelectArea(1);
        gs.SelectTournament(0);
        DatabaseHandler.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestTournamentData(1, 0));
        EngineLoop.Run(2);
    }

    [Fact]
    public void TournamentMatchAgainstTheBotEndsWithTheResultsSentAndShown()
    {
        GameSettings gs = Prepare();
        // These starting values let the asserts below check how much was gained rather than the
        // totals.
        int coins = Server.Player.Coins, exp = Server.Player.Exp;
        OpenTournament(gs);
        StartFight(gs);

        // The number of rounds to win comes from GetStars, and the HUD must light exactly that
        // many trophies.
        int rounds = gs.GetStars();
        Assert.Equal(rounds, Array.FindAll(HealthBarController.Instance.playerInfo.hpBar.trophyGOs, t => t.activeSelf).Length);
        for (int r = 0; r < rounds; r++)
        {
            Assert.True(EngineLoop.RunUntil(() => game.IsActive, 2000), "round " + (r + 1) + " did not start");
            // Each round is ended by a 1000-point hit on the enemy, and the loop runs briefly so
            // the round can close.
            game.Enemy.AddDamage(1000);
            EngineLoop.RunUntil(() => !game.IsActive, 10);
        }
        AfterscreenPVP after = game.afterscreenPVPRef;
        Assert.True(EngineLoop.RunUntil(() => after.gameObject.activeSelf, 3000), "no result screen");

        Assert.Equal("2|0", Server.Player.Areas[1].Tournaments[0].Scores[0]);
        Assert.Equal(coins + (int)gs.dropCollectedData.coinsCollected, Server.Player.Coins);
        Assert.Equal(10, gs.dropCollectedData.expBonus); // flawless: 5 for the first round, 5 for the match
        // Exp must grow by the collected exp plus the 10 bonus points, and the client's coin count
        // must match the server's.
        Assert.Equal(exp + (int)gs.dropCollectedData.expCollected + 10, Server.Player.Exp);
        Assert.Equal(Server.Player.Coins, gs.playerData.coins);
        Assert.Equal("x" + (Server.Player.Exp - exp), after.txtExpCount.text);
        Assert.True(after.WinGO.activeSelf);
        // Collecting on the result screen returns the game to the menu.
        after.OnCollect();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 500));
    }

    [Fact]
    public void BossFightRunsTheBossAttacksAndEndsWithTheBossDefeated()
    {
        GameSettings gs = Prepare();
        gs.SelectArea(1);
        // Tournament index -1 selects the area's boss fight, as the IsBossFight assert confirms.
        gs.SelectTournament(-1);
        StartFight(gs);
        Assert.True(game.IsBossFight);
        Assert.True(Time.time > 7.8f); // the boss's intro, with no skip button the first time
        Assert.False(game.skipButton.activeSelf);
        Assert.True(gs.saveData.playedBossFight);
        Boss boss = (Boss)game.Enemy;
        // The boss starts with the health from its area's level data.
        Assert.Equal(gs.GetBossLevelData(1, 0).health, boss.Health);
        // The boss throws with its level's fling, eased only by the fighters' distance (to 80-100%).
        EngineLoop.RunFor(3);
        float fling = gs.GetBossLevelData(1, 0).fling;
        // The lower bound keeps 0.01 of float slack. For a fling of 10, any force from 7.99 to 10
        // passes.
        Assert.InRange(boss.myWeapon.projectileForce, 0.8f * fling - 0.01f, fling);

        // The boss's AI starts an attack; its animation's events aim and fire the special attack.
        Assert.True(EngineLoop.RunUntil(() => boss.MyAnimatorManager.MyAnimator.GetBool("AttackTrigger0"), 500), "the boss did not attack");
        float armor = game.Player.Armor;
        AnimationEvent ev = new AnimationEvent();
        // The three animation-event calls are made directly, in the order the animation fires
        // them, each with an empty AnimationEvent.
        boss.specialAttacks[0].SetPosition();
        boss.InitSpecialAttack(ev);
        boss.ExecuteSpecialAttack(ev);
        // The player's armor must drop by exactly the boss weapon's damage, checked to 3 decimals,
        // and the HUD must show the same armor.
        Assert.Equal(armor - boss.myWeapon.damage, game.Player.Armor, 3);
        Assert.Equal(game.Player.Armor, HealthBarController.Instance.PlayerArmor);

        // Defeating the boss counts one boss play and one reward on the server, and one play in
        // the client's area data.
        boss.AddDamage(1000);
        Assert.True(EngineLoop.RunUntil(() => game.afterscreenPVPRef.gameObject.activeSelf, 3000), "no result screen");
        Assert.Equal(1, Server.Player.Areas[1].BossPlays);
        Assert.Equal(1, Server.Player.Areas[1].BossReward);
        Assert.Equal(1, gs.areas[1].bossPlays);
    }

    [Fact]
    public void LocalTwoPlayerFightGivesEachPlayerControlsAndEndsAfterTheChosenRounds()
    {
        GameSettings gs = Prepare();
        Make<AudioMenu>();
        Make<CurrencyBar>();
        // Both screens start inactive at depth 1, and UIScreenController switches between them by
        // screenType.
        UILocalMultiplayerAbout about = Make<UILocalMultiplayerAbout>(null, a => a.screenType = UIScreenType.LocalMultiplayerAbout, 1, false);
        UIControlsSelect controls = Make<UIControlsSelect>(null, c => c.screenType = UIScreenType.ControlsSelect, 1, false);
        Make<UIScreenController>(null, c => c.screens = new UIScreen[] { about, controls });
        UIScreenController.Instance.SwitchToScreen(UIScreenType.LocalMultiplayerAbout);
        int coins = Server.Player.Coins;

        about.OnPlayButton();
        Assert.True(gs.isLocalMultiplayerGame);
        gs.selectedUnitUniqueID = gs.unitsData[0].uniqueID; // the unit selection screen's two picks
        gs.selectedUnit2UniqueID = gs.unitsData[1].uniqueID;
        UIScreenController.Instance.SwitchToScreen(UIScreenType.ControlsSelect);
        Assert.True(controls.joyButtonON.activeSelf);
        // After +1 and then -5 the round count reads 2 and the subtract button is hidden. One more
        // +1 makes it 3, and the text shows that.
        controls.OnAddRounds(1);
        controls.OnAddRounds(-5);
        Assert.Equal(2, gs.multiplayerRounds);
        Assert.False(controls.roundsSubtract.activeSelf);
        controls.OnAddRounds(1);
        Assert.Equal("3", controls.roundNum.text);
        controls.OnPlayButton();
        Assert.True(EngineLoop.RunUntil(() => game != null && game.IsActive, 2000), "the fight did not start");

        TapControllerManager taps = TapControllerManager.Instance;
        // Player1 drives the player unit and Player2 the enemy. The enemy uses JoyWalkSwing with
        // an 8-second first combo cooldown and has no Bot component.
        Assert.Same(game.Player, taps.Player1.controlledUnit);
        Assert.Same(game.Enemy, taps.Player2.controlledUnit);
        Assert.Equal(ControllerType.JoyWalkSwing, game.Enemy.controllerType);
        Assert.Equal(8f, game.Enemy.combos.cooldowns[0]);
        Assert.Null(game.Enemy.GetComponent<Bot>());
        Assert.True(taps.Player2.buttonsContainer.activeSelf);

        // Player 2 wins a round, player 1 wins three: the match ends after the chosen three.
        foreach (BaseUnit loser in new[] { game.Player, game.Enemy, game.Enemy, game.Enemy })
        {
            Assert.True(EngineLoop.RunUntil(() => game.IsActive, 2000), "the round did not start");
            (loser == game.Player ? game.Player : game.Enemy).AddDamage(1000);
            EngineLoop.RunUntil(() => !game.IsActive, 10);
        }
        // Four rounds are played, three of them won by player 1, after which the game returns to
        // the menu. A local match pays no coins.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 1000), "the match did not end");
        Assert.Equal(coins, Server.Player.Coins);
    }

    [Fact]
    public void PauseResumesAndExitsWhileTheHudFollowsTheFight()
    {
        GameSettings gs = Prepare();
        OpenTournament(gs);
        StartFight(gs);
        HealthBarController hud = HealthBarController.Instance;
        Assert.True(hud.container.activeSelf);
        Assert.True(UnityEngine.Object.FindObjectOfType<FightIntro>().GetComponent<Animator>().GetBool("Play"));

        // A hit larger than the armor breaks it and takes the rest from health, on the bars too.
        BaseUnit enemy = game.Enemy;
        float health = enemy.health, armor = enemy.Armor;
        // With health H and armor A, a hit of A+1 breaks the armor and leaves H-1. For H = 50, the
        // bar's right edge moves in by 100/50 = 2.
        enemy.AddDamage(armor + 1);
        Assert.Equal(health - 1, hud.EnemyHealth);
        Assert.Equal(enemy.Armor, hud.EnemyArmor);
        Assert.Equal(-100f / health, hud.enemyInfo.hpBar.hpBarTransform.offsetMax.x, 3); // bars 100 wide

        // Pausing shows the background and makes the player's rigidbody kinematic; resuming undoes
        // both.
        game.pauseManager.OnButtonShow();
        Assert.True(GameStateManager.GamePaused.Value);
        Assert.True(game.pauseManager.bg.activeSelf);
        Assert.True(game.Player.MyRigidbody.isKinematic);
        game.pauseManager.OnButtonResume();
        Assert.False(GameStateManager.GamePaused.Value);
        Assert.False(game.Player.MyRigidbody.isKinematic);

        // The player loses the round: the defeat banner shows and the enemy's trophy lights.
        game.Player.AddDamage(1000);
        EngineLoop.Run(2);
        Assert.True(UnityEngine.Object.FindObjectOfType<EndOutro>().lose.enabled);
        Assert.True(hud.enemyInfo.hpBar.trophyWinImages[0].enabled);
        // The right-hand counter shows the enemy's single round win.
        Assert.Equal("1", hud.rightTxt.text);

        // Quitting from pause in the next round returns to the menu, stores the lost round as
        // "0|1" and counts one quit.
        Assert.True(EngineLoop.RunUntil(() => game.IsActive, 2000));
        game.pauseManager.OnButtonShow();
        game.pauseManager.OnButtonExit();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 500), "exit did not return to the menu");
        Assert.Equal("0|1", Server.Player.Areas[1].Tournaments[0].Scores[0]);
        Assert.Equal(1, gs.lastBattleResults.quit);
    }

    [Fact]
    public void ComboWaitsForItsCooldownBeforeAndAfterUse()
    {
        GameSettings gs = Prepare();
        OpenTournament(gs);
        StartFight(gs);
        BaseUnit player = game.Player;
        GameAnalyticsData.RoundData round = gs.gameAnalyticsData.round_data;

        game.redTapController.OnComboPress();
        Assert.Equal(0, round.combos_used); // the cooldown runs from the start
        Assert.True(EngineLoop.RunUntil(() => player.CanCombo(), 1000));
        game.redTapController.OnComboPress();
        Assert.Equal(1, round.combos_used);
        Assert.True(player.combos.isComboActive);
        // The cooldown is the combo's execute time plus its cooldown. With 1 and 8 it is 9: a
        // press at 8.5 seconds is ignored and one at 9.1 counts.
        float cooldown = player.combos.GetComboExecuteTime(0) + player.combos.GetComboCooldown(0);
        EngineLoop.RunFor(cooldown - 0.5f);
        game.redTapController.OnComboPress();
        Assert.Equal(1, round.combos_used);
        EngineLoop.RunFor(0.6f);
        game.redTapController.OnComboPress();
        Assert.Equal(2, round.combos_used);
    }

    [Fact]
    public void SpawnedBarrelExplodesOnTheUnitsNearItOnly()
    {
        GameSettings gs = Prepare();
        OpenTournament(gs);
        StartFight(gs);
        ObstacleManager traps = ObstacleManager.Instance;
        // Waits for the obstacle manager to spawn its first trap on its own.
        Assert.True(EngineLoop.RunUntil(() => traps.spawnedObstacles.Count > 0, 1000), "no trap spawned");
        ExplodingBarrel barrel = (ExplodingBarrel)traps.spawnedObstacles[0];
        Assert.Equal(2f, barrel.damage); // the island's trap data

        // A weapon hits the barrel next to the enemy: the blast reaches the enemy, not the player.
        barrel.MyTransform.position = game.Enemy.MyTransform.position + Vector3.right;
        float enemyArmor = game.Enemy.Armor, playerArmor = game.Player.Armor;
        // Explode is called directly, as a weapon hit would call it. The barrel sits one unit from
        // the enemy, while the player stands near the other spawn point 10 units away.
        barrel.Explode();
        Assert.Equal(enemyArmor - 2f, game.Enemy.Armor);
        Assert.Equal(playerArmor, game.Player.Armor);
        // After exploding, the barrel leaves the spawned list and goes back to the pool for reuse.
        Assert.True(EngineLoop.RunUntil(() => !traps.spawnedObstacles.Contains(barrel), 10));
        Assert.Contains(barrel, traps.spawnPool);
    }

    [Fact]
    public void CagedPlayerBreaksFreeByTappingJump()
    {
        GameSettings gs = Prepare();
        gs.saveData.cageTutorialShowed = true;
        OpenTournament(gs);
        StartFight(gs);
        // Ground traps need the ground's physics to spawn: the cage is placed as the trap manager places it.
        CageTrap cage = (CageTrap)UnityEngine.Object.Instantiate(Trap<CageTrap>(Consumables.Cage));
        // The cage is reset first, then OnTriggerEnter is sent with the player's collider, as the
        // physics contact would.
        cage.ResetObstacle();
        cage.SendMessage("OnTriggerEnter", game.Player.GetComponent<Collider>());
        MiniGamesManager games = MiniGamesManager.Instance;
        Assert.True(games.IsActive);
        Assert.True(games.cage.activeSelf);
        Assert.True(game.Player.blockedTouches);

        // Up to ten jump taps, one per frame; the loop stops as soon as the mini-game ends.
        for (int i = 0; i < 10 && games.IsActive; i++)
        {
            game.redTapController.AllOnJumpPress();
            EngineLoop.Frame();
        }
        Assert.False(games.IsActive);
        Assert.False(game.Player.blockedTouches); // freed well before the cage's 3 seconds
    }

    [Fact]
    public void DropsAreCollectedOnlyFromARoundThePlayerWins()
    {
        GameSettings gs = Prepare();
        OpenTournament(gs);
        StartFight(gs);
        Func<int> drops = () => UnityEngine.Object.FindObjectsOfType<Drop>().Length;
        Func<float> collected = () => gs.dropCollectedData.coinsCollected + gs.dropCollectedData.expCollected + gs.dropCollectedData.diamonsCollected;
        // While no drop exists, every 50th frame deals 0.01 damage to the enemy, small enough to
        // keep it alive, until a drop appears or 2000 runs pass.
        Func<bool> hitUntilDrops = () => EngineLoop.RunUntil(() => { if (drops() == 0 && Time.frameCount % 50 == 0) game.Enemy.AddDamage(0.01f); return drops() > 0; }, 2000);

        Assert.True(hitUntilDrops(), "no drop");
        // Losing the round must remove its drops without collecting any of them.
        game.Player.AddDamage(1000);
        EngineLoop.RunUntil(() => !game.IsActive, 10);
        Assert.True(EngineLoop.RunUntil(() => game.IsActive, 2000));
        Assert.Equal(0, drops());
        Assert.Equal(0f, collected());

        Assert.True(hitUntilDrops(), "no drop");
        int dropped = drops();
        game.Enemy.AddDamage(1000);
        EngineLoop.Frame();
        // One frame after the enemy loses, the collected coins, exp and diamonds together equal
        // the number of drops that were on the field.
        Assert.Equal(dropped, collected());
    }
}
