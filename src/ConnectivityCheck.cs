/*
 * Tracks network reachability and whether a test request to a configured address succeeds. Start
 * wraps Application.internetReachability in an observable and polls it once a second. Each change
 * runs OnReachabilityChanged, which either starts a fresh request check or pauses the game, and
 * may ask CheckingInternetPopup to re-check.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ConnectivityCheck : Singleton<ConnectivityCheck>
{
	/// <summary>
	/// Starts true, so InternetAvailable reports true until a check finishes with a failure.
	/// </summary>
	private bool internetAvailable = true;

	public bool isCheckRunning;

	public Observable<NetworkReachability> reachability;

	private Action<NetworkReachability> reachabilityAction;

	public bool InternetAvailable
	{
		get
		{
			return internetAvailable;
		}
	}

	private void Start()
	{
		reachability = new Observable<NetworkReachability>(Application.internetReachability);
		reachabilityAction = delegate(NetworkReachability state)
		{
			OnReachabilityChanged(state);
		};
		reachability.OnChanged += reachabilityAction;
		StartCoroutine(IE_Update());
	}

	private IEnumerator IE_Update()
	{
		// This is the program's own WaitForSeconds, which does not count down while
		// GameStateManager.GamePaused is true, so polling halts during a pause.
		WaitForSeconds wfs = new WaitForSeconds(1f);
		while (true)
		{
			if (reachability.Value != Application.internetReachability)
			{
				reachability.Value = Application.internetReachability;
			}
			yield return wfs;
		}
	}

	public IEnumerator IE_CheckInternet()
	{
		isCheckRunning = true;
		UnityWebRequest www = UnityWebRequest.Get(WebSettings.instance().internetCheckAddr);
		www.Send();
		WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
		float timer = 0f;
		while (!www.isDone)
		{
			// WebSettings.timeout is compared against summed frame deltaTime, so it counts seconds
			// of scaled game time.
			if (timer > WebSettings.timeout)
			{
				internetAvailable = false;
				isCheckRunning = false;
				yield break;
			}
			timer += Time.deltaTime;
			yield return wfeof;
		}
		internetAvailable = string.IsNullOrEmpty(www.error);
		Debug.Log("checking available " + internetAvailable);
		isCheckRunning = false;
	}

	private void OnReachabilityChanged(NetworkReachability state)
	{
		Debug.Log("INTERNET STATUS " + state);
		if (state != NetworkReachability.NotReachable)
		{
			StopChecking();
			StartCoroutine(IE_CheckInternet());
			Singleton<CheckingInternetPopup>.Instance.CheckInternetStatus();
		}
		else
		{
			if ((bool)Singleton<GameController>.Instance)
			{
				GameStateManager.GamePaused.Value = true;
			}
			if (!Singleton<GameSettings>.Instance.isLocalGameOnly)
			{
				Singleton<CheckingInternetPopup>.Instance.CheckInternetStatus();
			}
		}
	}

	public void StopChecking()
	{
		// Ends the running checks; the one-second poll goes on.
		StopAllCoroutines();
		// StopAllCoroutines also ends the poll, so it is restarted here.
		StartCoroutine(IE_Update());
	}
}
