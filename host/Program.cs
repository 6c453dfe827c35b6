// The start: plays the host program's part (Unity's player) for the game's scripts. It runs the engine
// stand-in's player loop over the boot scene and prints the log.
using System;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        Debug.Log("Data folder: " + Application.persistentDataPath);
        EngineLoop.Run(10);
        Debug.Log("Player loop ran " + Time.frameCount + " frames.");
        return 0;
    }
}
