using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Job 20: the guide's progress (NewTutorialManager, saved with request 213), the guide overlay
/// (NewGuideManagerCanvas), a trap's first-meeting tutorial in a fight (GameTutorialManager) and the old
/// TutorialManager's call from the upgrade screen.
/// </summary>
public class TutorialTests : EngineTest
{
    public override void Dispose()
    {
        GameStateManager.GamePaused.Value = false;
        base.Dispose();
    }

    [Fact]
    public void ANewPlayersGuideIsSavedStepByStepAndReadBackAtLogin()
    {
        Boot();
        NewTutorialManager guide = Singleton<NewTutorialManager>.Instance;
        Assert.Equal(NewTutorialState.FirstGame, guide.MainTutorialState);
        Assert.Equal("0_1_0", Server.Player.Guidance);

        // The first fight's end finishes its step.
        guide.MainGuideStateFinish(NewTutorialState.FirstGame);
        EngineLoop.Run(2);
        Assert.Equal("1_1_0", Server.Player.Guidance);

        Server.Player.Guidance = "3_1_1";
        guide.StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestStartingData());
        EngineLoop.Run(2);
        Assert.Equal(NewTutorialState.FreeChest, guide.MainTutorialState);
        Assert.True(guide.IsZhanDaoGuided);
    }

    [Fact]
    public void TheMainGuideSkipsTheAdAndChestStepsAndTheMapGuideEndsAtChoosingARole()
    {
        Boot();
        NewTutorialManager guide = Singleton<NewTutorialManager>.Instance;
        guide.Init("4_1_0");
        guide.MainGuideStateFinish(NewTutorialState.SecondRankPK);
        EngineLoop.Run(2);
        Assert.Equal("7_1_0", Server.Player.Guidance);
        guide.MainGuideStateFinish(NewTutorialState.OpenZhanDao);
        EngineLoop.Run(2);
        Assert.Equal("100_1_0", Server.Player.Guidance);
        Assert.False(guide.IsInGuiding);

        guide.StartZhanDaoGuide();
        guide.ZhaoDaoGuideStateFinish(NewZhanDaoState.TapCell);
        Assert.Equal(NewZhanDaoState.BattleStart, guide.ZhaoDaoState);
        Assert.True(guide.IsInGuiding);
        guide.ZhaoDaoGuideStateFinish(NewZhanDaoState.BattleStart);
        EngineLoop.Run(2);
        Assert.Equal(NewZhanDaoState.Finised, guide.ZhaoDaoState);
        Assert.Equal("100_1_1", Server.Player.Guidance);
        Assert.False(guide.IsInGuiding);
    }

    [Fact]
    public void TheGuideLiftsTheElementPointsTheHandAtItAndPutsItBack()
    {
        NewGuideManagerCanvas guide = Build<NewGuideManagerCanvas>();
        guide.Follow = guide.GOGuide.AddComponent<UIFollow>();
        Transform bar = new GameObject("Bar").transform;
        new GameObject("Shop").transform.SetParent(bar);
        GameObject chest = new GameObject("FreeChest", typeof(Image), typeof(Button));
        chest.transform.SetParent(bar);
        new GameObject("Mail").transform.SetParent(bar);
        chest.transform.position = new Vector3(3f, 2f, 0f);
        int clicks = 0;

        guide.BeginGuide();
        guide.SetGuideOffset(new Vector3(1.5f, 0.3f, 0f));
        guide.PrepareGuide(chest.transform, GuideOverType.Button);
        guide.StartGuide();
        guide.event_BtnClickAction += () => clicks++;
        guide.OnBackgroundClick();
        EngineLoop.Frame();
        Assert.Same(guide.Container, chest.transform.parent);
        Assert.True(guide.GuideBackground.gameObject.activeSelf);
        Assert.Equal(chest.transform.position + new Vector3(1.5f, 0.3f, 0f), guide.GOGuide.transform.position);

        chest.GetComponent<Button>().onClick.Invoke();
        chest.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, clicks);
        Assert.Same(bar, chest.transform.parent);
        Assert.Equal(1, chest.transform.GetSiblingIndex());
        Assert.False(guide.GOGuide.activeSelf);
        Assert.False(guide.GuideBackground.gameObject.activeSelf);

        // A guide that lets a tap on the background close it.
        bool closed = false;
        guide.BeginGuide();
        guide.PrepareGuide(chest.transform);
        guide.StartGuide();
        guide.EnableBackgroundTriggerClick(() => closed = true);
        guide.OnBackgroundClick();
        Assert.True(closed);
        Assert.Same(bar, chest.transform.parent);
    }

    /// <summary>A touch controller with the children its OnEnable looks up.</summary>
    static TapController Controller()
    {
        GameObject go = new GameObject("TapController");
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
        go.SetActive(true);
        return c;
    }

    [Fact]
    public void ACagesFirstTrapPausesTheFightUntilAJumpAndIsSavedAsShown()
    {
        Boot();
        Singleton<NewTutorialManager>.Instance.Init("100_1_1");
        // The fight scene's objects that the tutorial reads; the fight itself (GameController's Start) is not run.
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        Build<CameraControl>(camera.transform);
        GameController game = Build<GameController>();
        game.enabled = false;
        TapController taps = game.redTapController = Controller();
        game.pauseManager = Build<PauseManager>();
        GameTutorialManager tutorial = Build<GameTutorialManager>();
        tutorial.cageScale = tutorial.cageStepGO.AddComponent<TweenScale>();
        MiniGamesManager games = Build<MiniGamesManager>();
        games.tutorialManager = tutorial;
        games.faderAlpha = Build<TweenAlpha>();
        games.faderState = Build<TweenState>();
        foreach (Tween t in new Tween[] { games.cage.AddComponent<TweenScale>(), games.cage.AddComponent<TweenAlpha>(), games.cage.AddComponent<TweenState>() }) t.Reset();
        Build<UIFollow>(games.cage.transform);
        EngineLoop.Run(2);

        games.ActivateMiniGame(MiniGame.cage, 3f);
        Assert.True(tutorial.cageStepGO.activeSelf);
        Assert.True(GameStateManager.GamePaused.Value);
        Assert.False(taps.attackButton.buttonTransform.gameObject.activeSelf);
        Assert.False(game.pauseManager.pauseButton.interactable);

        taps.jump.onClick.Invoke();
        EngineLoop.Run(2);
        Assert.False(GameStateManager.GamePaused.Value);
        Assert.True(taps.attackButton.buttonTransform.gameObject.activeSelf);
        Assert.True(game.pauseManager.pauseButton.interactable);
        Assert.Equal('1', Server.Player.SavedStates[2]);

        games.ActivateMiniGame(MiniGame.cage, 3f);
        Assert.False(GameStateManager.GamePaused.Value);
    }

    [Fact]
    public void TheUpgradeScreensComboCallReachesTheOldTutorialManager()
    {
        Boot();
        TutorialManager tutorial = Build<TutorialManager>();
        EngineLoop.Frame();
        // UpgradeScreen.CheckComboUnlock's call once an upgrade unlocks a combo: off the upgrade screen it shows nothing.
        tutorial.ActivateComboTutorial(0);
        Assert.False(tutorial.isActive);
    }
}
