/*
 * Runs a connectivity check and shows a blocking popup with its result. IE_Check remembers the
 * last known status and whether the popup was already up. It stops the periodic checker and runs
 * one check itself. If that check still reports running, it animates a "checking" text for up to
 * 10 seconds. It then shows "available", "not available" or nothing, depending on the old and new
 * status and the local-only flag. The button handlers close the popup and then either switch to
 * local-only play in the menu scene, reload the game, or open the store page.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using I2.Loc;

public class CheckingInternetPopup : Singleton<CheckingInternetPopup>
{
	public Text blockingText;
	public GameObject backgroundGo;
	public GameObject splashGO;
	public GameObject checkingGo;
	public Text checkingText;
	public GameObject available;
	public GameObject notAvailable;

	void Awake ()
	{
		backgroundGo.SetActive (false);
		splashGO.SetActive (false);
	}

	/// <summary>
	/// No check is started while the settings report maintenance.
	/// </summary>
	public void CheckInternetStatus ()
	{
		if (!Singleton<GameSettings>.Instance.maintenanceData.maintenance)
		{
			StartCoroutine (IE_Check ());
		}
	}

	IEnumerator IE_Check ()
	{
		bool lastStatus = Singleton<ConnectivityCheck>.Instance.InternetAvailable;
		// The popup counts as already shown when its background is active before this check hides
		// everything.
		bool alreadyActive = backgroundGo.activeInHierarchy;

		blockingText.enabled = true;

		Hide ();

		splashGO.SetActive (true);
		
		// The periodic checker is stopped before this check runs so that only one check reports
		// into ConnectivityCheck at a time.
		Singleton<ConnectivityCheck>.Instance.StopChecking ();
		yield return StartCoroutine (Singleton<ConnectivityCheck>.Instance.IE_CheckInternet ());

		// Check in progress	
		if (Singleton<ConnectivityCheck>.Instance.isCheckRunning)
		{
			backgroundGo.SetActive (true);

			checkingGo.SetActive (true);

			// 10 sec timeout
			float timeout = 10f;
			float dotTimer = 0f;
			while (Singleton<ConnectivityCheck>.Instance.isCheckRunning && timeout > 0f) 
			{
				checkingText.text = ScriptLocalization.Get("internetChecking");
				// One " ." is added for each whole second past 1, 2 and 3. For example, at
				// dotTimer 2.5 the text gets two dots, and after 4 seconds it wraps back to none.
				for (int i = 1; i < 4; i++) {
					if (dotTimer > i) {
						checkingText.text += " .";
					}
				}
				dotTimer += Time.deltaTime;
				if (dotTimer > 4f) {
					dotTimer = 0f;
				}
				timeout -= Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}
		}

		blockingText.enabled = false;
		checkingGo.SetActive (false);

		// A check that is still running after the 10 second loop counts as no connection.
		if (Singleton<ConnectivityCheck>.Instance.isCheckRunning) {

			Debug.Log ("TOO LONG");

			SetInternetStatus (false);

		} else  {
		
			// "Available" is shown when we are online and either were offline before, or were
			// online with the popup hidden while in local-only mode.
			if (Singleton<ConnectivityCheck>.Instance.InternetAvailable && (!lastStatus || (lastStatus && !alreadyActive && Singleton<GameSettings>.Instance.isLocalGameOnly))) {

				SetInternetStatus (true);

				Debug.Log ("OK 2");

			} else if ((lastStatus || alreadyActive || (!lastStatus && !alreadyActive)) && !Singleton<ConnectivityCheck>.Instance.InternetAvailable && !Singleton<GameSettings>.Instance.isLocalGameOnly) {

				SetInternetStatus (false);

				Debug.Log ("BAD 2");

			} else {

				Hide ();
			}
		}

		Debug.Log ("CHECK DONE");
	}

	private void Hide () {

		backgroundGo.SetActive (false);
		splashGO.SetActive (false);
		checkingGo.SetActive (false);
		available.SetActive (false);
		notAvailable.SetActive (false);

	}

	public void SetInternetStatus (bool status) {

		backgroundGo.SetActive (true);
		splashGO.SetActive (false);

		notAvailable.SetActive (!status);
		available.SetActive (status);

	}

	public void GoToLocalMultiplayerOnly () 
	{
		Hide ();
		
		AppLoader loader = FindObjectOfType<AppLoader> ();
		if (loader) {
			loader.loadingGO.SetActive (false);
		}

		// Unpause in case of internet status change in-battle
		if (GameController.Instance == null || (GameController.Instance != null && !GameController.Instance.pauseManager.isPauseActive ))
			GameStateManager.GamePaused.Value = false;
		
		Singleton<PopupManager>.Instance.Reset ();
		Singleton<GameSettings>.Instance.isLocalMultiplayerGame = true;
		Singleton<GameSettings>.Instance.isLocalGameOnly = true;
		SceneManager.LoadScene ("Menu");
	}

	public void ReloadWholeGameNonStatic () {
		
		Hide ();
		Singleton<GameSettings>.Instance.ReloadWholeGameNonStatic ();

	}

	public void GoToStore ()
	{
		Application.OpenURL ("market://details?id=com.brarozo.flingfighters");
	}
}
