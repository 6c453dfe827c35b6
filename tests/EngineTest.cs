using System;
using System.IO;
using System.Reflection;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in's state (objects, time, scenes) is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each starts with no objects, time at zero and empty PlayerPrefs. One game server
/// stand-in runs for the whole test run, and the game points at it (its addresses are made once).
/// Scenes are not shipped: tests build the objects a scene would hold with Build.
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
        Server.GameVersion = GameSettings.gameVersion;
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
    }

    /// <summary>Runs the boot scene until the menu is loaded (logged in, game data parsed); returns the boot object.</summary>
    protected static GameObject Boot()
    {
        GameObject boot = BootScene.Create();
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 3000), "the boot did not reach the menu");
        return boot;
    }

    /// <summary>
    /// A scene object with the component T, its fields wired before Awake as the scene file would:
    /// every null GameObject or engine component field (Text, Image, Button, Transform...) gets a child
    /// of its own. Fields of the game's own types are left to the test.
    /// </summary>
    protected static T Build<T>(Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        T component = go.AddComponent<T>();
        Wire(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>Gives each null GameObject or engine component field of the component a child object.</summary>
    protected static void Wire(Component component)
    {
        for (Type t = component.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsStatic || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || !ReferenceEquals(f.GetValue(component), null)) continue;
                GameObject child = null;
                if (f.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(GameObject).Assembly && !f.FieldType.IsAbstract))
                {
                    child = new GameObject(f.Name);
                    child.transform.SetParent(component.transform, false);
                }
                if (child == null) continue;
                if (f.FieldType == typeof(GameObject)) f.SetValue(component, child);
                else if (typeof(Transform).IsAssignableFrom(f.FieldType)) f.SetValue(component, child.AddComponent(f.FieldType) ?? child.transform);
                else f.SetValue(component, child.AddComponent(f.FieldType));
            }
        }
    }

    /// <summary>Sets a private [SerializeField] field, as the scene file does.</summary>
    protected static void Set(object target, string field, object value)
    {
        BootScene.SetField(target, field, value);
    }
}
