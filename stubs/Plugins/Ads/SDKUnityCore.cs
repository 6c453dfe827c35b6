// Stand-in for the ad SDK's Unity side (SDKUnityCore), written from its callers (src/AdsController.cs,
// src/DatabaseHandler.cs) and the answer path the scripts hold (src/HCallbackHelper.cs,
// src/HUnityCallbacks.cs, src/HSDKFlag.cs). A plain ad service: a video is always cached; a shown video
// finishes, and on the next frame its answer reaches the game as the native side's would: the JSON
// {"msgID": id, "STATUS": "OK"} sent as the message HandleCallbacks to the HUnityCallbacks object,
// which hands it to the callback registered with HCallbackHelper.
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;

public class SDKUnityCore : MonoBehaviour
{
    private static SDKUnityCore _instance;

    public static SDKUnityCore instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("SDKUnityCore");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<SDKUnityCore>();
            }
            return _instance;
        }
    }

    /// <summary>Nothing to fetch: every video is cached.</summary>
    public void LoadAd(string adUnitId)
    {
    }

    public bool HasCachedVideo(string adUnitId)
    {
        return true;
    }

    public void ShowVideoAd(string adUnitId, BFCallback callback)
    {
        string msgID = HCallbackHelper.AddCallback(callback);
        JsonData answer = new JsonData();
        answer["msgID"] = msgID;
        answer[HSDKFlag.MSG_STATUS_KEY] = HSDKFlag.MSG_STATUS_OK;
        StartCoroutine(Answer(answer.ToJson()));
    }

    /// <summary>The device's id: here one derived from the machine's name, the same on every run.</summary>
    public string GetDeviceID()
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
            return BitConverter.ToString(hash, 0, 8).Replace("-", string.Empty).ToLowerInvariant();
        }
    }

    private IEnumerator Answer(string dataJson)
    {
        yield return null;
        HUnityCallbacks target = FindObjectOfType<HUnityCallbacks>();
        if (target == null)
        {
            target = gameObject.AddComponent<HUnityCallbacks>();
        }
        target.SendMessage("HandleCallbacks", dataJson);
    }
}
