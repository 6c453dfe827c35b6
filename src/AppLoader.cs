using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Boot of the game: finds the server through the CDN file, brings the data files up to date and
/// hands them to GameSettings, logs in, asks for the start-up data, then loads the menu. The
/// managers sit on this object and are kept through scene loads. Maintenance or a failed download
/// stops the boot at StartChecks.
/// </summary>
public class AppLoader : MonoBehaviour
{
	public static bool isLoginOk;

	public GameObject loadingGO;

	void Awake()
	{
		// A reload of the boot scene builds this object again: the managers kept by the earlier boot
		// go at once, before the new ones wake, so that one of each stays.
		foreach (AppLoader kept in FindObjectsOfType<AppLoader>())
		{
			if (kept != this)
			{
				DestroyImmediate(kept.gameObject);
			}
		}
	}

	IEnumerator Start()
	{
		isLoginOk = false;
		loadingGO.SetActive(true);
		DontDestroyOnLoad(gameObject);

		yield return StartCoroutine(WebDataDownloader.DownloadCDNFile());
		Debug.Log("Server address: " + WebSettings.serverAddress);
		yield return StartCoroutine(WebDataDownloader.DownloadData());
		// A missing or newer gameVersion already showed the maintenance or version check inside DownloadData.
		if (!WebDataDownloader.downloadFinished || WebDataDownloader.downloadWithErrors)
		{
			Debug.LogError("Data download failed");
			if (WebDataDownloader.downloadFinished)
			{
				Singleton<StartChecks>.Instance.ShowMaintenanceCheck();
			}
			yield break;
		}

		WebSettings ws = WebSettings.instance();
		GameSettings gs = Singleton<GameSettings>.Instance;
		gs.PopulateUnitsData(CSVReader.ReadUnitsData(WebDataDownloader.LoadDownloadedData(ws.unitsDataPath)));
		gs.PopulateBossesData(CSVReader.ReadBossesData(WebDataDownloader.LoadDownloadedData(ws.bossesDataPath)));
		gs.PopulateConsumablesData(CSVReader.ReadConsumablesData(WebDataDownloader.LoadDownloadedData(ws.consumablesDataPath)));
		gs.PopulateChallengeConsumablesData(CSVReader.ReadConsumablesData(WebDataDownloader.LoadDownloadedData(ws.challengeConsumablesDataPath)));
		gs.PopulateAreaSavesData(CSVReader.ReadSavesData(WebDataDownloader.LoadDownloadedData(ws.savesDataPath)));
		gs.PopulateBotSettingsData(CSVReader.ReadBotSettingsData(WebDataDownloader.LoadDownloadedData(ws.botSettingsDataPath)));
		gs.PopulateRanksData(CSVReader.ReadRankData(WebDataDownloader.LoadDownloadedData(ws.ranksDataPath)));
		if (WebDataDownloader.DownloadedDataExists(ws.newsDataPath))
		{
			gs.PopulateNewsData(WebDataDownloader.LoadNewsPerLine());
		}
		Debug.Log("Game data: " + gs.unitsData.Length + " units, " + gs.bossesData.Length + " bosses, " + gs.consumablesData.Length + " consumables, "
			+ gs.areaSavesData.Length + " saves, " + gs.botSettingsData.Length + " bot settings, " + gs.ranksData.Count + " ranks");

		DatabaseHandler db = Singleton<DatabaseHandler>.Instance;
		yield return StartCoroutine(db.IE_RequestStartingData());
		// Maintenance and failed servers are shown by the login itself.
		if (!isLoginOk)
		{
			yield break;
		}
		Debug.Log("Logged in: player " + gs.playerData.id + ", " + gs.playerData.coins + " coins, " + gs.playerData.gems + " gems");

		yield return StartCoroutine(db.IE_RequestGlobalSettings());
		yield return StartCoroutine(db.IE_RequestPurchasesData());
		yield return StartCoroutine(db.IE_RequestChestData());
		yield return StartCoroutine(db.IE_RequestBossRewardData());
		yield return StartCoroutine(db.IE_RequestSkinOffers());
		yield return StartCoroutine(db.IE_RequestIDSSetting());
		yield return StartCoroutine(db.IE_RequestBattleResults());
		yield return StartCoroutine(db.IE_RequestMailRewards());

		yield return SceneManager.LoadSceneAsync("Menu");
		loadingGO.SetActive(false);
	}
}
