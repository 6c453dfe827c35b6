/*
 * Tests the boot-time checks: the connectivity poll and its popup, the download of the data files
 * with their hash comparison, and whether the parsed game data matches what the server serves.
 * Reach sets the device's reachability and runs 1.5 seconds of frames so the poll reacts; Dispose
 * puts it back to local network, so no later test starts offline.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ChecksTests : MenuTest
{
    void Reach(NetworkReachability state)
    {
        // Setting the reachability alone changes nothing; the frames let the poll run its check.
        Application.internetReachability = state;
        EngineLoop.RunFor(1.5f);
    }

    public override void Dispose()
    {
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        base.Dispose();
    }

    [Fact]
    public void UnreachableServerShowsNoInternetThenLocalOnlyReloadsTheMenu()
    {
        Boot();
        CheckingInternetPopup popup = Build<CheckingInternetPopup>();
        WebSettings ws = WebSettings.instance();
        string addr = ws.internetCheckAddr;
        // The try/finally restores the shared check address even when the frames throw, so later
        // tests check against the usual address.
        ws.internetCheckAddr = Closed("internetCheck.html");
        try
        {
            Reach(NetworkReachability.ReachableViaCarrierDataNetwork);
        }
        finally
        {
            ws.internetCheckAddr = addr;
        }
        Assert.False(Singleton<ConnectivityCheck>.Instance.InternetAvailable);
        Assert.True(popup.notAvailable.activeInHierarchy);

        // The poll goes on after a check: the server back in reach shows "available".
        Reach(NetworkReachability.ReachableViaLocalAreaNetwork);
        Assert.True(Singleton<ConnectivityCheck>.Instance.InternetAvailable);
        Assert.True(popup.available.activeInHierarchy && !popup.notAvailable.activeSelf);

        Sound();
        string loaded = null;
        // The handler keeps the name of the last scene loaded; going local-only must load Menu and
        // set both local flags.
        SceneManager.sceneLoaded += (scene, mode) => loaded = scene.name;
        popup.GoToLocalMultiplayerOnly();
        EngineLoop.Run(2);
        Assert.Equal("Menu", loaded);
        Assert.True(Singleton<GameSettings>.Instance.isLocalGameOnly && Singleton<GameSettings>.Instance.isLocalMultiplayerGame);
    }

    [Fact]
    public void LocalOnlyModeHidesTheLossAndTellsWhenTheInternetIsBack()
    {
        Boot();
        CheckingInternetPopup popup = Build<CheckingInternetPopup>();
        // With local-only play set, losing the connection doesn't bring up the popup's background,
        // but its return still shows the available state.
        Singleton<GameSettings>.Instance.isLocalGameOnly = true;

        Reach(NetworkReachability.NotReachable);
        Assert.False(popup.backgroundGo.activeSelf);

        Reach(NetworkReachability.ReachableViaLocalAreaNetwork);
        Assert.True(popup.available.activeInHierarchy);
    }

    [Fact]
    public void DataFilesAreDownloadedOnceThenFoundEqual()
    {
        WebSettings ws = WebSettings.instance();
        string[] local = { ws.unitsDataPath, ws.bossesDataPath, ws.consumablesDataPath, ws.challengeConsumablesDataPath, ws.savesDataPath, ws.botSettingsDataPath, ws.ranksDataPath };
        // The seven local files are deleted so Boot must download each one; each download logs one
        // "File hash differs", so the count matches the number of files.
        foreach (string path in local) File.Delete(path);
        List<string> log = new List<string>();
        Application.LogCallback logged = (text, stack, type) => log.Add(text);
        Application.logMessageReceived += logged;
        GameObject boot = Boot();
        for (int i = 0; i < local.Length; i++)
        {
            // local[i] is paired with Server.DataFiles[i] by index, so the two lists must keep the
            // same order.
            Assert.Equal(File.ReadAllText(Path.Combine(Server.DataFolder, Server.DataFiles[i] + ".dat")), File.ReadAllText(local[i]));
        }
        Assert.Equal(local.Length, log.Count(l => l.StartsWith("File hash differs")));

        log.Clear();
        // A second download with every file present must log no hash difference and report no
        // errors; RunUntil returns false if it hasn't finished within its limit of 100.
        boot.GetComponent<AppLoader>().StartCoroutine(WebDataDownloader.DownloadData());
        Assert.True(EngineLoop.RunUntil(() => WebDataDownloader.downloadFinished, 100));
        // The handler is removed before the asserts, so a failing assert leaves no hook behind.
        Application.logMessageReceived -= logged;
        Assert.False(WebDataDownloader.downloadWithErrors);
        Assert.DoesNotContain(log, l => l.StartsWith("File hash differs"));
    }

    [Fact]
    public void GameDataHoldsTheServedUnitsBossesAndSaves()
    {
        Boot();
        GameSettings gs = Singleton<GameSettings>.Instance;
        foreach (UnitInfo unit in Server.Data.Units)
        {
            // Single throws if a served unit is missing from the client data or appears in it
            // twice.
            UnitData data = gs.unitsData.Single(u => u.uniqueID == unit.Id);
            Assert.Equal(unit.Name, data.unitName);
            Assert.Equal(unit.Rarity, data.unitRarity.ToString());
            // Each level is compared as a tuple, in order, so a missing, extra or reordered level
            // fails.
            Assert.Equal(unit.Levels.Select(l => (l.Exp, l.Coins, l.Gems, l.Seconds, l.Cards)),
                data.levelData.Select(l => (l.requiredExp, l.coinsPrice, l.gemPrice, l.upgradeTime, l.requiredCards)));
        }
        foreach (KeyValuePair<int, (string Type, int Cost)> save in Server.Data.Saves)
        {
            AreaSavesData data = gs.areaSavesData.Single(a => a.area == save.Key);
            Assert.Equal(save.Value.Type, data.GetCurrency(0).ToString());
            Assert.Equal(save.Value.Cost, data.GetCost(0));
        }
        // The first two lines of bosses.dat are skipped and blank lines dropped; a row with a
        // first column starts a boss, and the rows with an empty first column after it are that
        // boss's levels, with health in column 5.
        List<string[]> bosses = File.ReadAllLines(Path.Combine(Server.DataFolder, "bosses.dat")).Skip(2).Where(l => l.Length > 0).Select(l => l.Split(',')).ToList();
        Assert.Equal(bosses.Count(b => b[0].Length > 0), gs.bossesData.Length);
        Assert.Equal(bosses[0][0], gs.bossesData[0].bossName);
        Assert.Equal(bosses.Skip(1).TakeWhile(b => b[0].Length == 0).Select(b => float.Parse(b[5])), gs.bossesData[0].levelData.Select(l => l.health));
    }
}
