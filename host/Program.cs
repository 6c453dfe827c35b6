// The start: plays the host program's part (Unity's player) for the game's scripts. Unless the setting
// GAME_CDN_ADDRESS names the CDN file, it runs the game's server stand-in in-process and points the game
// at it; then it creates the boot scene, runs the player loop until the menu is loaded or the boot
// stops at a check, and prints the log. Exit code 0 when the menu loaded.
using System;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        string cdn = Environment.GetEnvironmentVariable("GAME_CDN_ADDRESS");
        Server server = null;
        if (string.IsNullOrEmpty(cdn))
        {
            server = Server.FromEnvironment();
            server.Start();
            cdn = server.Address + "/config/" + GameSettings.gameVersion + "_domain.ini";
        }
        WebSettings.CDNAddress = cdn;
        Debug.Log("CDN file: " + cdn);
        Debug.Log("Data folder: " + Application.persistentDataPath);

        GameObject boot = BootScene.Create();
        bool menu = EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu" || BootScene.Stopped(boot), 3000);
        if (server != null) server.Dispose();

        if (SceneManager.GetActiveScene().name == "Menu")
        {
            Debug.Log("Menu loaded after " + Time.frameCount + " frames.");
            return 0;
        }
        Debug.Log(BootScene.Stopped(boot) ? "The boot stopped at the maintenance or version check." : "The boot did not reach the menu.");
        return 1;
    }
}
