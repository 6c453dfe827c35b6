/*
 * Covers the guide's saved progress, the overlay that lifts a UI element for a guided tap, and the
 * fight tutorials for a new player's first fight and a cage trap. Progress is kept in
 * Server.Player.Guidance as three underscore-separated numbers. As these tests show, the first is
 * the main guide's step and reaches 100 when that guide ends, and the last turns to 1 once the map
 * guide is done. The fight tests load scenes through FightTests and can pause the game, so Dispose
 * removes the scene hook and restores the static pause and start flags for the next test.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The guide's progress (NewTutorialManager, saved with request 213), the guide overlay
/// (NewGuideManagerCanvas), the first fight's and a trap's first-meeting tutorials (GameTutorialManager, in
/// the fight scenes that FightTests builds) and the old TutorialManager's call from the upgrade screen.
/// </summary>
public class TutorialTests : EngineTest
{
    public override void Dispose()
    {
        SceneManager.sceneLoaded -= FightTests.OnSceneLoaded;
        // These flags are static and shared by every test, so a test that ends paused would leave
        // the next one paused.
        GameStateManager.GamePaused.Value = false;
        GameStateManager.GameStarted = true;
        base.Dispose();
    }

    [Fact]
    public void ANewPlayersGuideStartsAtTheFirstFightAndIsReadBackAtLogin()
    {
        Boot();
        NewTutorialManager guide = Singleton<NewTutorialManager>.Instance;
        Assert.Equal(NewTutorialState.FirstGame, guide.MainTutorialState);
        Assert.Equal("0_1_0", Server.Player.Guidance);

        // A saved string read back at login: step 3 gives FreeChest, and the trailing 1 marks the
        // map guide as done.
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
        // Finishing the step saves 7, jumping past the steps in between.
        guide.MainGuideStateFinish(NewTutorialState.SecondRankPK);
        EngineLoop.Run(2);
        Assert.Equal("7_1_0", Server.Player.Guidance);
        // Finishing OpenZhanDao ends the main guide at 100.
        guide.MainGuideStateFinish(NewTutorialState.OpenZhanDao);
        EngineLoop.Run(2);
        Assert.Equal("100_1_0", Server.Player.Guidance);
        Assert.False(guide.IsInGuiding);

        guide.StartZhanDaoGuide();
        // TapCell leads on to BattleStart while the guide is still running. Finishing BattleStart
        // ends the map guide and saves the trailing 1.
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
        // With GuideOverType.Button, the chest is moved under the guide's Container while the
        // guide runs.
        guide.PrepareGuide(chest.transform, GuideOverType.Button);
        guide.StartGuide();
        guide.event_BtnClickAction += () => clicks++;
        // In this guide a background tap does nothing, and the chest stays lifted.
        guide.OnBackgroundClick();
        EngineLoop.Frame();
        Assert.Same(guide.Container, chest.transform.parent);
        Assert.True(guide.GuideBackground.gameObject.activeSelf);
        // The hand sits at the chest's position plus the offset: (3, 2, 0) + (1.5, 0.3, 0) = (4.5,
        // 2.3, 0).
        Assert.Equal(chest.transform.position + new Vector3(1.5f, 0.3f, 0f), guide.GOGuide.transform.position);

        chest.GetComponent<Button>().onClick.Invoke();
        // A second click after the guide has ended does not count again.
        chest.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, clicks);
        Assert.Same(bar, chest.transform.parent);
        // The chest is put back at index 1, between Shop and Mail, where it was before.
        Assert.Equal(1, chest.transform.GetSiblingIndex());
        Assert.False(guide.GOGuide.activeSelf);
        Assert.False(guide.GuideBackground.gameObject.activeSelf);

        // A guide that lets a tap on the background close it.
        bool closed = false;
        guide.BeginGuide();
        guide.PrepareGuide(chest.transform);
        guide.StartGuide();
        // With this trigger set, a background tap calls the callback and returns the chest to its
        // parent.
        guide.EnableBackgroundTriggerClick(() => closed = true);
        guide.OnBackgroundClick();
        Assert.True(closed);
        Assert.Same(bar, chest.transform.parent);
    }

    [Fact]
    public void ANewPlayersFirstFightLeadsThroughWalkJumpAttackAndComboThenSavesTheStep()
    {
        // Guidance 0_1_0 is a new player. The first unit is chosen and the level loaded, and the
        // walk step must appear within 500 steps.
        GameSettings gs = FightTests.Prepare("0_1_0");
        FightTests.OpenTournament(gs);
        gs.selectedUnitUniqueID = gs.unitsData[0].uniqueID;
        gs.LoadLevel();
        GameTutorialManager tutorial = null;
        Assert.True(EngineLoop.RunUntil(() => (tutorial = Object.FindObjectOfType<GameTutorialManager>()) != null && tutorial.walkStepGO.activeSelf, 500), "no walk step");
        GameController game = GameController.Instance;
        TapController taps = game.redTapController;
        // The jump button stays hidden until the jump step shows it.
        Assert.False(taps.jumpButton.gameObject.activeSelf);

        // Walk right until the jump step shows its button; a jump ends it, then the attack step spawns the target.
        taps.ButtonRight();
        Assert.True(EngineLoop.RunUntil(() => tutorial.jumpStepGO.activeSelf, 500), "no jump step");
        taps.ButtonRightUp();
        Assert.True(taps.jumpButton.gameObject.activeSelf);
        // The press followed by the click finishes the jump step.
        taps.AllOnJumpPress();
        taps.jump.onClick.Invoke();
        Assert.False(tutorial.jumpStepGO.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => tutorial.attackStepGO.activeSelf, 500), "no attack step");
        Assert.True(taps.attackButton.buttonTransform.gameObject.activeSelf);

        // A hit on the target (as the arrow's collision gives it) leads to the fight.
        taps.AllOnAttackPress();
        taps.AllOnAttackRelease();
        game.Enemy.AddDamage(1f);
        Assert.True(EngineLoop.RunUntil(() => game.IsActive, 1000), "the fight did not start");
        Assert.True(tutorial.playerInfoPanelGUI.activeSelf);

        // With the enemy low (below 25) the combo is the only button left; using it gives the others back.
        Assert.True(EngineLoop.RunUntil(() => tutorial.comboStepGO.activeSelf, 10), "no combo step");
        Assert.False(taps.jumpButton.gameObject.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => game.Player.CanCombo(), 1000));
        taps.OnComboPress();
        taps.comboButton.button.onClick.Invoke();
        Assert.True(game.Player.UsedCombo);
        Assert.False(tutorial.comboStepGO.activeSelf);
        Assert.True(taps.jumpButton.gameObject.activeSelf);

        // The one-round fight's win ends the step (request 213) and goes back to the menu without the results.
        game.Enemy.AddDamage(1000f);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 1000), "no return to the menu");
        // The saved step moves from 0 to 1, and the next main state is PlayerNameChange.
        Assert.Equal("1_1_0", Server.Player.Guidance);
        Assert.Equal(NewTutorialState.PlayerNameChange, NewTutorialManager.Instance.MainTutorialState);
        Assert.False(gs.showLastBattleResults);
    }

    [Fact]
    public void ACagesFirstTrapPausesTheFightUntilAJumpAndIsSavedAsShown()
    {
        Boot();
        // 100_1_1 means the main and map guides are already done, so only the trap tutorial can
        // appear.
        Singleton<NewTutorialManager>.Instance.Init("100_1_1");
        // The fight scene's objects that the tutorial reads; the fight itself (GameController's Start) is not run.
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        Build<CameraControl>(camera.transform);
        GameController game = Build<GameController>();
        game.enabled = false;
        TapController taps = game.redTapController = FightTests.Controller();
        game.pauseManager = Build<PauseManager>();
        GameTutorialManager tutorial = Build<GameTutorialManager>();
        tutorial.cageScale = tutorial.cageStepGO.AddComponent<TweenScale>();
        MiniGamesManager games = Build<MiniGamesManager>();
        games.tutorialManager = tutorial;
        games.faderAlpha = Build<TweenAlpha>();
        games.faderState = Build<TweenState>();
        // The cage's tweens are reset before use so that they start from their initial state.
        foreach (Tween t in new Tween[] { games.cage.AddComponent<TweenScale>(), games.cage.AddComponent<TweenAlpha>(), games.cage.AddComponent<TweenState>() }) t.Reset();
        Build<UIFollow>(games.cage.transform);
        EngineLoop.Run(2);

        // The first cage pauses the game, hides the attack button and disables the pause button
        // until the player jumps.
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
        // Index 2 of SavedStates turns to '1', recording the cage tutorial as shown.
        Assert.Equal('1', Server.Player.SavedStates[2]);

        // The tutorial has already been shown, so a second cage doesn't pause the game.
        games.ActivateMiniGame(MiniGame.cage, 3f);
        Assert.False(GameStateManager.GamePaused.Value);
    }

    [Fact]
    public void TheUpgradeScreensComboCallReachesTheOldTutorialManager()
    {
        Boot();
        TutorialManager tutorial = Build<TutorialManager>();
        // One frame lets the manager start before the call is made.
        EngineLoop.Frame();
        // UpgradeScreen.CheckComboUnlock's call once an upgrade unlocks a combo: off the upgrade screen it shows nothing.
        tutorial.ActivateComboTutorial(0);
        Assert.False(tutorial.isActive);
    }
}
