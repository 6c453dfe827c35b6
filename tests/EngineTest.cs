using System;
using System.IO;
using GameServer;
using UnityEngine;
using Xunit;

// The engine stand-in's state (objects, time, scenes) is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each starts with no objects, time at zero and empty PlayerPrefs. One game server
/// stand-in runs for the whole test run, and the game points at it (its addresses are made once).
/// </summary>
public abstract class EngineTest : IDisposable
{
    private static Server server;

    protected static Server Server
    {
        get
        {
            if (server == null)
            {
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
                server = new Server();
                server.Start();
                WebSettings.CDNAddress = server.Address + "/config/" + GameSettings.gameVersion + "_domain.ini";
                WebSettings.serverAddress = server.Address + "/";
            }
            return server;
        }
    }

    protected EngineTest()
    {
        Server.Maintenance = false;
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
    }
}
