/*
 * Lazily creates and caches one object holding server addresses and local file paths for the data
 * files. The static serverAddress can be replaced at runtime, but the instance builds its address
 * strings from it only once, when instance() first creates it. Paths sit under
 * Application.persistentDataPath, which Unity requires to be read on the main thread.
 */
using UnityEngine;

public class WebSettings
{
    /// <summary>
    /// Created on the first instance() call and never replaced.
    /// </summary>
    private static WebSettings _instance;

    public static float timeout = 10.0f;

    /// <summary>
    /// Built once during static initialization of the class, using GameSettings.gameVersion at that
    /// moment.
    /// </summary>
    public static string CDNAddress = "https://cdn.example/tzys/config/" + GameSettings.gameVersion + "_domain.ini";
    /// <summary>
    /// DownloadCDNFile may replace this value; addresses already built into an existing instance
    /// are not updated.
    /// </summary>
    public static string serverAddress = "https://game-server.example/";

    /// <summary>
    /// Instance field initializers run when instance() first constructs the object and read
    /// serverAddress as it is then. A later change to serverAddress leaves this and the other
    /// address fields unchanged.
    /// </summary>
    public string unitsDataAddr = serverAddress + "/DataFiles/units.dat";
    public string bossesDataAddr = serverAddress + "/DataFiles/bosses.dat";
    public string consumablesDataAddr = serverAddress + "/DataFiles/consumables.dat";
    public string challengeConsumablesDataAddr = serverAddress + "/DataFiles/challengeConsumables.dat";
    public string savesDataAddr = serverAddress + "/DataFiles/saves.dat";
    public string botSettingsDataAddr = serverAddress + "/DataFiles/botSettings.dat";
    public string ranksDataAddr = serverAddress + "/DataFiles/ranks.dat";

    public string requestHandlerAddr = serverAddress + "/requestHandler.php";
    public string internetCheckAddr = serverAddress + "/internetCheck.html";
    public string hashAddr = serverAddress + "/DataFiles/hashes.dat";
    public string newsHashAddr = serverAddress + "/news/newsHash.dat";
    public string newsAddr = serverAddress + "/news/news.dat";

    /// <summary>
    /// Each data file's local copy lives under persistentDataPath with the same file name as on the
    /// server.
    /// </summary>
    public string unitsDataPath = Application.persistentDataPath + "/units.dat";
    public string bossesDataPath = Application.persistentDataPath + "/bosses.dat";
    public string consumablesDataPath = Application.persistentDataPath + "/consumables.dat";
    public string challengeConsumablesDataPath = Application.persistentDataPath + "/challengeConsumables.dat";
    public string savesDataPath = Application.persistentDataPath + "/saves.dat";
    public string botSettingsDataPath = Application.persistentDataPath + "/botSettings.dat";
    public string ranksDataPath = Application.persistentDataPath + "/ranks.dat";
    public string newsDataPath = Application.persistentDataPath + "/news.dat";

    /// <summary>
    /// The first call creates and caches the object; every later call returns that same object, so
    /// its addresses stay as first built.
    /// </summary>
    public static WebSettings instance()
    {
        if (_instance == null)
        {
            _instance = new WebSettings();
        }
        return _instance;
    }
}
