/*
 * Routes JSON replies to registered handlers by message ID. Static handlers use a caller-chosen ID
 * and stay until removed, while dynamic handlers get a generated ID, run once and are dropped.
 * HandleCallbacks parses an incoming string and dispatches it, checking the dynamic table first;
 * CheckTimeOut, polled by HUnityCallbacks, sends an error reply to dynamic handlers whose deadline
 * passed. All state is static and shared.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public delegate void BFCallback (JsonData data);

public static class BFCallbackExtensions
{
    /// <summary>
    /// Null-safe invoke, so timeout handling can call a handler without its own null check.
    /// </summary>
    public static void Call(this BFCallback callback, JsonData data)
    {
        if (callback != null)
        {
            callback(data);
        }
    }
}

public class HCallbackHelper
{
    /// <summary>
    /// Dictionary.Add throws if the ID is already registered, so each static ID can be added once
    /// until removed.
    /// </summary>
    public static void AddCallback(string msgID, BFCallback callback)
    {
        _staticCallbacks.Add(msgID, callback);
    }

    /// <summary>
    /// IDs come from a counter starting at 1, so calls return "1", "2" and so on. A timeout of 5
    /// set at Time.time 10 gives a deadline of 15; zero or less means no deadline.
    /// </summary>
    public static string AddCallback(BFCallback callback, int timeout = 0)
    {
        string msgID = Convert.ToString(id);
        id++;
        _dynamicCallbacks.Add(msgID, callback);

        if (timeout > 0)
        {
            _timeoutCallbacks.Add(new TimeoutCallback{id = msgID, timeoutTime = (Time.time + timeout)});
        }

        return msgID;
    }

    public static BFCallback GetCallback(string msgID)
    {
        if (!string.IsNullOrEmpty(msgID) && _dynamicCallbacks.ContainsKey(msgID))
        {
            return _dynamicCallbacks[msgID];
        }
        return null;
    }


    /// <summary>
    /// The dynamic table wins: if an ID sits in both tables, only the dynamic entry goes. A pending
    /// timeout entry stays in the list and is later dropped by CheckTimeOut without any call.
    /// </summary>
    public static void RemoveCallback(string msgID)
    {
        if (!string.IsNullOrEmpty(msgID))
        {
            if (_dynamicCallbacks.ContainsKey(msgID))
            {
                _dynamicCallbacks.Remove(msgID);
            }
            else if (_staticCallbacks.ContainsKey(msgID))
            {
                _staticCallbacks.Remove(msgID);
            }
        }       
    }

    public static void HandleCallbacks(string dataJson)
    {
        JsonData dataObj = JsonMapper.ToObject(dataJson);
        // Lookup and handler exceptions are caught and logged with their stack trace instead of
        // propagating.
        try 
        {
            string msgID = dataObj["msgID"].ToString();
            if (_dynamicCallbacks.ContainsKey(msgID))
            {
                BFCallback callback = _dynamicCallbacks[msgID];
                if (callback != null)
                {
                    callback(dataObj);
                }
                // Dynamic handlers are one-shot and are removed after running; static ones below
                // stay registered.
                _dynamicCallbacks.Remove(msgID);
            }
            else if (_staticCallbacks.ContainsKey(msgID))
            {
                BFCallback callback = _staticCallbacks[msgID];
                if (callback != null)
                {
                    callback(dataObj);
                }
            }
            else
            {
                Debug.LogError("No callbackKey: {" + msgID + "} found in callbackDictionary");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Exception while attempting ZDK callback: " + e.StackTrace);
        }
    }

    public static void CheckTimeOut()
    {
        if (_timeoutCallbacks.Count <= 0)
        {
            return;
        }
        float curTime = Time.time;
        // Walks backwards so RemoveAt does not shift entries not yet visited.
        for (int i = _timeoutCallbacks.Count - 1; i >= 0; i--)
        {
            if (curTime > _timeoutCallbacks[i].timeoutTime)
            {
                // If the reply already arrived, the handler is gone and the entry is just
                // discarded.
                if (_dynamicCallbacks.ContainsKey(_timeoutCallbacks[i].id)) 
                {
                    BFCallback callback = _dynamicCallbacks[_timeoutCallbacks[i].id];
                    if (callback != null)
                    {
                        JsonData data = new JsonData();
                        data[HSDKFlag.MSG_STATUS_KEY] = HSDKFlag.MSG_STATUS_ERROR;
                        data[HSDKFlag.MSG_REASON_KEY] = HSDKFlag.MSG_REASON_TIMEOUT;
                        callback.Call(data);
                    }
                    _dynamicCallbacks.Remove(_timeoutCallbacks[i].id);
                } 

                _timeoutCallbacks.RemoveAt(i);
            }
        }
    }

    public struct TimeoutCallback
    {
        public string id;
        public float timeoutTime;
    }
        
    private static List<TimeoutCallback> _timeoutCallbacks = new List<TimeoutCallback>();
    private static Dictionary<string, BFCallback> _staticCallbacks = new Dictionary<string, BFCallback>();
    private static Dictionary<string, BFCallback> _dynamicCallbacks = new Dictionary<string, BFCallback>();
    private static int id = 1;
}
