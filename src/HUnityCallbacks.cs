/*
 * Keeps one persistent component that forwards JSON strings to HCallbackHelper and polls its
 * timeouts every half second.
 */
using UnityEngine;

public class HUnityCallbacks : MonoBehaviour
{
    public const float CHECK_INTERVAL = 0.5f;

    private float _time;

    private static HUnityCallbacks _instance;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(_instance);
        }
        else
        {
            Destroy(this);
        }
    }

    private void HandleCallbacks(string dataJson)
    {
        HCallbackHelper.HandleCallbacks(dataJson);
    }

    void Update()
    {
        _time += Time.deltaTime;
        if (_time > CHECK_INTERVAL)
        {
            // Subtracting rather than zeroing keeps the leftover: with 0.3 s frames, 0.6 becomes
            // 0.1.
            _time -= CHECK_INTERVAL;
            HCallbackHelper.CheckTimeOut();
        }
    }
}
