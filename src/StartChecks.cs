/*
 * Scene singleton whose methods show the version or maintenance notice objects, restart the game
 * through GameSettings, or open the game's store page.
 */
using UnityEngine;

public class StartChecks : Singleton<StartChecks> {
    [SerializeField]
    private GameObject versionCheck;
    [SerializeField]
    private GameObject maintenanceCheck;

	public void ShowVersionCheck() {
        versionCheck.SetActive(true);
    }

    public void ShowMaintenanceCheck() {
        maintenanceCheck.SetActive(true);
    }

    public void ReloadWholeGameNonStatic()
    {
        Singleton<GameSettings>.Instance.ReloadWholeGameNonStatic();
    }

    public void GoToStore()
    {
        Application.OpenURL("market://details?id=com.brarozo.flingfighters");
    }
}
