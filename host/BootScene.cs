// The boot scene as the game's scene file would hold it (scenes are not shipped): one object with the
// loader and the managers the boot reaches through Singleton<T>, their fields set before Awake, as a
// scene load does, at the start and at each reload of scene 0. The tests build their boot from here too.
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class BootScene
{
    /// <summary>Islands as the scene sets them: six of three tournaments (the home island's are the ones local and online games select).</summary>
    public const int Areas = 6;
    public const int TournamentsPerArea = 3;

    static BootScene()
    {
        // Each load of scene 0 (a reload of the whole game) builds its object again, as the scene file would.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.buildIndex == 0) Create(); };
    }

    public static GameObject Create()
    {
        GameObject boot = new GameObject("Boot");
        boot.SetActive(false);

        AppLoader loader = boot.AddComponent<AppLoader>();
        loader.loadingGO = Child(boot, "Loading", false);

        StartChecks checks = boot.AddComponent<StartChecks>();
        SetField(checks, "versionCheck", Child(boot, "VersionCheck", false));
        SetField(checks, "maintenanceCheck", Child(boot, "MaintenanceCheck", false));

        boot.AddComponent<Analytics>();
        boot.AddComponent<ConnectivityCheck>();
        boot.AddComponent<TimeManager>();
        boot.AddComponent<DatabaseHandler>();
        boot.AddComponent<Purchaser>();
        boot.AddComponent<NewTutorialManager>();
        PopupManager popups = boot.AddComponent<PopupManager>();
        popups.popupBackground = Child(boot, "PopupBackground", false).AddComponent<UnityEngine.UI.Image>();
        GameSettings settings = boot.AddComponent<GameSettings>();
        settings.areas = new AreaSettings[Areas];
        for (int i = 0; i < Areas; i++)
        {
            settings.areas[i].type = (Area)i;
            settings.areas[i].tournaments = new TournamentSettings[TournamentsPerArea];
            for (int t = 0; t < TournamentsPerArea; t++)
            {
                settings.areas[i].tournaments[t].opponents = new System.Collections.Generic.List<OpponentSettings>();
                settings.areas[i].tournaments[t].attackers = new System.Collections.Generic.List<OpponentSettings>();
            }
        }

        boot.SetActive(true);
        return boot;
    }

    /// <summary>The maintenance or version check the boot stopped at, if any.</summary>
    public static bool Stopped(GameObject boot)
    {
        return boot.transform.Find("MaintenanceCheck").gameObject.activeSelf || boot.transform.Find("VersionCheck").gameObject.activeSelf;
    }

    static GameObject Child(GameObject parent, string name, bool active)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.SetActive(active);
        return child;
    }

    /// <summary>Sets a [SerializeField] private field, as the scene file does.</summary>
    public static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
