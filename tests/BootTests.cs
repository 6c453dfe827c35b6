/*
 * Runs the boot scene against the test server and checks where it ends. A normal boot loads the
 * unit list and the player into GameSettings, logs in and reaches the Menu scene. Server
 * maintenance halts the boot in the boot scene until maintenance ends and StartChecks reloads the
 * game. A newer served version halts it at the version check. Each test creates the boot object
 * with BootScene.Create, then steps EngineLoop until a condition holds, with 3000 as the bound,
 * and only then asserts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : EngineTest
{
    [Fact]
    public void BootDownloadsTheDataLogsInAndLoadsTheMenu()
    {
        GameObject boot = BootScene.Create();

        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3000));
        GameSettings settings = Singleton<GameSettings>.Instance;
        Assert.True(AppLoader.isLoginOk);
        Assert.Equal(Server.Data.Units.Count, settings.unitsData.Length);
        Assert.Equal(Server.Player.Pid, settings.playerData.id);
        Assert.Equal(Server.Player.Coins, settings.playerData.coins);
        Assert.True(boot != null);
        Assert.False(boot.GetComponent<AppLoader>().loadingGO.activeSelf);
    }

    [Fact]
    public void MaintenanceStopsTheBootAtTheCheckAndTheRetryReachesTheMenu()
    {
        Server.Maintenance = true;
        GameObject boot = BootScene.Create();

        Assert.True(EngineLoop.RunUntil(() => BootScene.Stopped(boot), 3000));
        // These extra frames run past the stop, so a boot that carried on after it would still
        // fail the asserts below.
        EngineLoop.Run(5);
        Assert.False(AppLoader.isLoginOk);
        Assert.Equal(SceneManager.BootSceneName, SceneManager.GetActiveScene().name);

        // The retry once maintenance is over reloads the boot scene and boots again, with one set of managers.
        Server.Maintenance = false;
        Singleton<StartChecks>.Instance.ReloadWholeGameNonStatic();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3000));
        Assert.True(AppLoader.isLoginOk);
        Assert.Single(Object.FindObjectsOfType<GameSettings>());
        Assert.Single(Object.FindObjectsOfType<DatabaseHandler>());
    }

    [Fact]
    public void ANewerServedVersionStopsTheBootAtTheVersionCheck()
    {
        Server.GameVersion = GameSettings.gameVersion + 1;
        GameObject boot = BootScene.Create();

        Assert.True(EngineLoop.RunUntil(() => BootScene.Stopped(boot), 3000));
        EngineLoop.Run(5);
        // The check object that is shown tells the two stops apart: the version check is on and
        // the maintenance check is off.
        Assert.True(boot.transform.Find("VersionCheck").gameObject.activeSelf);
        Assert.False(boot.transform.Find("MaintenanceCheck").gameObject.activeSelf);
        Assert.False(AppLoader.isLoginOk);
        Assert.Equal(SceneManager.BootSceneName, SceneManager.GetActiveScene().name);
    }
}
