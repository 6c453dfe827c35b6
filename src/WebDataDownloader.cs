/*
 * Static coroutines sync the client's server address and local data files with a server.
 * DownloadCDNFile fetches a text body and, if it starts with an http or https scheme, makes it the
 * new WebSettings.serverAddress. DownloadData fetches a "key:value;" hash list and stops early for
 * maintenance or a newer game version. It then compares each local data file's MD5 against the
 * server hash and re-downloads any file that differs, and finally does the same for news using a
 * separate hash request. Coroutines return no value, so callers poll the static flags. The
 * WebSettings instance builds its addresses from serverAddress at creation, so DownloadCDNFile
 * should finish before instance() is first called.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// All state is static, so two overlapping runs of either coroutine would overwrite the same flags
/// and downloadedData.
/// </summary>
public static class WebDataDownloader
{
    /// <summary>
    /// downloadFinished is set only when DownloadData reaches its end. The maintenance and version
    /// checks exit early and leave it false. downloadWithErrors collects any failed request along the way.
    /// </summary>
    public static bool downloadFinished, downloadWithErrors;
    /// <summary>
    /// Set true on both success and failure, so it marks completion, not success.
    /// </summary>
    public static bool downloadCDNFinished;
    /// <summary>
    /// Holds the last wrapped response body ("data:" + body + ";"); each re-downloaded file
    /// overwrites it.
    /// </summary>
    public static string downloadedData = null;

    /// <summary>
    /// Starts with UnityWebRequest.Get on WebSettings.CDNAddress and must be run as a coroutine,
    /// for example through StartCoroutine, for its yields to wait on the request.
    /// </summary>
    public static IEnumerator DownloadCDNFile()
    {
        // Reset first so a poller waits for this run rather than seeing an earlier run's true.
        downloadCDNFinished = false;
        WWWForm requestForm = new WWWForm();

        //CDN Data
        UnityWebRequest request = UnityWebRequest.Get(WebSettings.CDNAddress);
        // Turns off chunked transfer encoding for the request; every request in this file does the
        // same.
        request.chunkedTransfer = false;
        // Suspends the coroutine until the request completes or fails.
        yield return request.Send();

        string url = string.Empty;
        // On a network or HTTP error, serverAddress keeps its current value.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError(request.error);
            downloadCDNFinished = true;
        }
        else
        {
            url = request.downloadHandler.text;
            // Only a body starting with a scheme is accepted, so an empty body or an error page
            // leaves the address unchanged.
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                // Trim removes surrounding whitespace such as a trailing newline before "/" is
                // added; a body of a scheme and host plus "\n" becomes that scheme and host plus
                // "/".
                WebSettings.serverAddress = url.Trim() + "/";
            }
            downloadCDNFinished = true;
        }
    }

    /// <summary>
    /// Must run as a coroutine. It sets downloadFinished only when it reaches its last line, so a
    /// poller sees false after a maintenance or version exit.
    /// </summary>
    public static IEnumerator DownloadData()
    {
        downloadFinished = false;
        // Reset per run; any failed request below sets it again, and nothing clears it later in
        // the run.
        downloadWithErrors = false;
        WWWForm requestForm = new WWWForm();
        // One form with a single field is built once and reused as the body of every POST in this
        // method.
        requestForm.AddField("0", "0");

        //Check hashes
        UnityWebRequest request = UnityWebRequest.Post(WebSettings.instance().hashAddr, requestForm);
        // The hash list request: its body is expected as "key:value" pairs separated by ';'.
        request.chunkedTransfer = false;
        yield return request.Send();

        string rawHashes = string.Empty;
        // On failure rawHashes stays empty. "" splits into one empty entry with no ':', so the
        // dictionary stays empty and the maintenance branch runs.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError(request.error);
            downloadWithErrors = true;
        }
        else
        {
            rawHashes = request.downloadHandler.text;
        }

        //make dictionary string:string split hash file
        string[] rawSplitHashes = rawHashes.Split(';');
        Dictionary<string, string> hashes = new Dictionary<string, string>();
        // Example: "gameVersion:12;units:ab" yields { gameVersion: "12", units: "ab" }.
        for (int a = 0; a < rawSplitHashes.Length; a++)
        {
            // A value that itself contains ':' keeps only the text before its second ':'.
            string[] hashKeyValue = rawSplitHashes[a].Split(':');
            // Entries without ':' (including the empty one after a trailing ';') are skipped.
            if (hashKeyValue.Length > 1)
            {
                // For duplicate keys the first occurrence is kept and later ones are ignored.
                if (!hashes.ContainsKey(hashKeyValue[0]))
                {
                    hashes.Add(hashKeyValue[0], hashKeyValue[1]);
                }
            }
        }

        //-------------------------------------
        // Check Maintenance
        //-------------------------------------
        if (!hashes.ContainsKey("gameVersion"))
        {
            // Any hash list lacking gameVersion lands here, including the empty one from a failed
            // request; the coroutine ends with downloadFinished still false.
            Singleton<StartChecks>.Instance.ShowMaintenanceCheck();
            yield break;
        }

        //-------------------------------------
        // Check Version
        //-------------------------------------
        if (int.Parse(hashes["gameVersion"]) > GameSettings.gameVersion)
        {
            // Reached when the server's gameVersion parses to a number above the local one, for
            // example 13 against 12; an equal or lower value continues. int.Parse throws
            // FormatException on a non-integer value, which ends the coroutine with an exception.
            Singleton<StartChecks>.Instance.ShowVersionCheck();
            yield break;
        }

        //check units hash local with received
        string unitsLocalHash = GetFileHash(WebSettings.instance().unitsDataPath);
        // GetFileHash returns "" for a missing file, which differs from any non-empty server hash,
        // so a missing local file is always downloaded. The dictionary indexer throws
        // KeyNotFoundException if "units" is absent from the list.
        if (unitsLocalHash.Equals(hashes["units"]))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("File hash differs: downloading new data");
            // The request variable is reused; each file gets a fresh POST to its own address with
            // the shared form.
            request = UnityWebRequest.Post(WebSettings.instance().unitsDataAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();

            // The error flag is set but execution continues into the save below with whatever body
            // the handler holds.
            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }

            // The body is wrapped as "data:" + body + ";" and the result is then read by its
            // "data" key. Units, bosses, consumables, challengeConsumables and saves all follow
            // this pattern.
            downloadedData = "data:" + request.downloadHandler.text + ";";
            Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
            // Overwrites the local file; the next run hashes this saved text against the server's
            // units hash.
            SaveDownloadedData(WebSettings.instance().unitsDataPath, splitData["data"]);
        }

        //check bosses hash local with received
        string bossesLocalHash = GetFileHash(WebSettings.instance().bossesDataPath);
        // Same check as units, keyed by "bosses".
        if (bossesLocalHash.Equals(hashes["bosses"]))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("File hash differs: downloading new data");
            request = UnityWebRequest.Post(WebSettings.instance().bossesDataAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }

            downloadedData = "data:" + request.downloadHandler.text + ";";
            Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
            SaveDownloadedData(WebSettings.instance().bossesDataPath, splitData["data"]);
        }

        // Same check as units, keyed by "consumables".
        string consumablesLocalHash = GetFileHash(WebSettings.instance().consumablesDataPath);
        if (consumablesLocalHash.Equals(hashes["consumables"]))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("File hash differs: downloading new consumables data");

            request = UnityWebRequest.Post(WebSettings.instance().consumablesDataAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }

            downloadedData = "data:" + request.downloadHandler.text + ";";
            Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
            SaveDownloadedData(WebSettings.instance().consumablesDataPath, splitData["data"]);
        }

        //check challengeConsumables hash local with received
        string challengeConsumablesLocalHash = GetFileHash(WebSettings.instance().challengeConsumablesDataPath);
        // Same check as units, keyed by "challengeConsumables".
        if (challengeConsumablesLocalHash.Equals(hashes["challengeConsumables"]))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("File hash differs: downloading new challengeConsumables data");
            request = UnityWebRequest.Post(WebSettings.instance().challengeConsumablesDataAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }

            downloadedData = "data:" + request.downloadHandler.text + ";";
            Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
            SaveDownloadedData(WebSettings.instance().challengeConsumablesDataPath, splitData["data"]);
        }

        //check saves hash local with received
        string savesLocalHash = GetFileHash(WebSettings.instance().savesDataPath);
        // Same check as units, keyed by "saves".
        if (savesLocalHash.Equals(hashes["saves"]))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("File hash differs: downloading new saves data");
            request = UnityWebRequest.Post(WebSettings.instance().savesDataAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }

            downloadedData = "data:" + request.downloadHandler.text + ";";
            Dictionary<string, string> splitData = DatabaseHandler.SplitDataFromRequest(downloadedData);
            SaveDownloadedData(WebSettings.instance().savesDataPath, splitData["data"]);
        }

        //check botSettings hash local with received
        string botSettingsLocalHash = GetFileHash(WebSettings.instance().botSettingsDataPath);
        // Same hash check, keyed by "botSettings"; unlike the files above, this one is saved
        // without the "data:" wrapping.
        if (botSettingsLocalHash.Equals(hashes["botSettings"]))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("File hash differs: downloading new botSettings data");
            request = UnityWebRequest.Post(WebSettings.instance().botSettingsDataAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }
            // Writes the raw response body straight to the file.
            SaveDownloadedData(WebSettings.instance().botSettingsDataPath, request.downloadHandler.text);
        }
        //check ranks hash local with received
        string ranksLocalHash = GetFileHash(WebSettings.instance().ranksDataPath);
        // Same hash check, keyed by "ranks", and also saved raw.
        if (ranksLocalHash.Equals(hashes["ranks"]))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("File hash differs: downloading new ranks data");
            request = UnityWebRequest.Post(WebSettings.instance().ranksDataAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();

            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }
            SaveDownloadedData(WebSettings.instance().ranksDataPath, request.downloadHandler.text);
        }

        //News
        request = UnityWebRequest.Post(WebSettings.instance().newsHashAddr, requestForm);
        // News uses its own hash request instead of an entry in the hash list.
        request.chunkedTransfer = false;
        yield return request.Send();

        string newsHash = string.Empty;
        // On failure newsHash stays empty.
        if (request.isNetworkError || request.isHttpError)
        {
            Debug.LogError(request.error);
            downloadWithErrors = true;
        }
        else
        {
            newsHash = request.downloadHandler.text;
        }

        string newsLocalHash = GetFileHash(WebSettings.instance().newsDataPath);
        // If both the request failed and no local news file exists, both sides are "" and match,
        // so no news download is attempted.
        if (newsLocalHash.Equals(newsHash))
        {
            Debug.Log("File hash OK");
        }
        else
        {
            Debug.Log("New news available! downloading");
            request = UnityWebRequest.Post(WebSettings.instance().newsAddr, requestForm);
            request.chunkedTransfer = false;
            yield return request.Send();
            if (request.isNetworkError || request.isHttpError)
            {
                downloadWithErrors = true;
            }

            // A body that is empty or only whitespace clears the in-memory news list and leaves
            // the old file in place. The file hash therefore still differs on the next run, which
            // downloads again.
            if (string.IsNullOrEmpty(request.downloadHandler.text.Trim()))
            {
                Debug.LogError("New news available is empty");
                Singleton<GameSettings>.Instance.newsData.Clear();
            }
            else
            {
                // saveData may be null here, so the viewed flag is reset only when it exists.
                if (Singleton<GameSettings>.Instance.saveData != null)
                {
                    Singleton<GameSettings>.Instance.saveData.newNewsViewed = false;
                }
                SaveDownloadedData(WebSettings.instance().newsDataPath, request.downloadHandler.text);
            }
        }

        // Reached only without an early exit; downloadWithErrors may still be true, so both flags
        // need checking.
        downloadFinished = true;
    }

    /// <summary>
    /// Gets file hash with MD5
    /// </summary>
    /// <param name="filePath">file path</param>
    /// <returns>MD5 hash</returns>
    private static string GetFileHash(string filePath)
    {
        // Stays empty when the file is missing, so a missing file never matches a non-empty server
        // hash.
        string md5 = string.Empty;
        //check if file exists
        if (System.IO.File.Exists(filePath))
        {
            // The using blocks dispose the hasher and close the file even if hashing throws.
            using (MD5 tmpMD5 = MD5.Create())
            {
                using (FileStream tmpOpenedFile = File.OpenRead(filePath))
                {
                    // BitConverter gives uppercase pairs joined by '-', for example "AB-CD".
                    // Removing the dashes and lowercasing gives "abcd", 32 hex characters for MD5,
                    // so server hashes must be lowercase hex to match.
                    md5 = System.BitConverter.ToString(tmpMD5.ComputeHash(tmpOpenedFile)).Replace("-", string.Empty).ToLower();
                }
            }
        }
        return md5;
    }

    public static void SaveDownloadedData(string path, string data)
    {
        // Creates the file or replaces its contents; it throws if the directory does not exist.
        File.WriteAllText(path, data);
    }

    public static string LoadDownloadedData(string path)
    {
        // Throws FileNotFoundException for a missing file; DownloadedDataExists can be checked
        // first.
        return File.ReadAllText(path);
    }

    public static bool DownloadedDataExists(string path)
    {
        return File.Exists(path);
    }

    /// <summary>
    /// Reads the news file line by line and skips empty lines; lines holding only spaces are kept.
    /// Throws if the news file does not exist.
    /// </summary>
    public static List<string> LoadNewsPerLine()
    {
        string path = WebSettings.instance().newsDataPath;
        string line = string.Empty;
        List<string> news = new List<string>();
        using (StreamReader reader = new StreamReader(path))
        {
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length > 0)
                    news.Add(line);
            }
            reader.Close();
        }
        return news;
    }

    /// <summary>
    /// urlPath is used both as the download URL and, appended to persistentDataPath, as the local
    /// file path checked first. A picture downloaded here is not written to that path.
    /// </summary>
    public static IEnumerator AssignPicture(Image image, string urlPath, int width, int height, bool ignoreSquare = false) 
	{
		//check if file exists
		string link = urlPath;
        bool loadedFromFile = false;
		System.IO.FileInfo fileInfo = new System.IO.FileInfo(Application.persistentDataPath + (urlPath));
        WWW picLink = null;
        if (fileInfo.Exists) {
			//if exists: open data from file and assign picture
			picLink = new WWW ("file://" + Application.persistentDataPath + (urlPath));
			yield return picLink;
		} 

        // Downloads when there was no local file, or when the local load gave no error but also no
        // texture. A local load that failed with an error takes the else branch and downloads
        // nothing.
        if (picLink == null || (string.IsNullOrEmpty(picLink.error) && picLink.texture == null))
        {
            //if does not exists: download from server and assign picture
            picLink = new WWW(link);
            yield return picLink;
        }
        else
        {
            loadedFromFile = true;
        }


        // The image may be destroyed while the coroutine waits, and Unity's null check is true for
        // destroyed objects, so a late finish assigns nothing.
        if (picLink != null && string.IsNullOrEmpty(picLink.error) && picLink.texture != null && image != null)
        {
            // With ignoreSquare the sprite covers the whole texture. Otherwise it covers width by
            // height from the bottom-left corner, so a 256x256 texture with 128x128 shows its
            // lower-left quarter. Sprite.Create fails if that rectangle exceeds the texture.
            if (ignoreSquare)
            {
                image.sprite = Sprite.Create(picLink.texture, new Rect(0, 0, picLink.texture.width, picLink.texture.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                image.sprite = Sprite.Create(picLink.texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            }
            // Resets the tint to white and enables the image, so a hidden or tinted placeholder
            // shows the loaded picture.
            image.color = Color.white;
            image.enabled = true;
        }
    }
}
