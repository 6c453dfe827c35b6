/*
 * Loads tip lines once from the LoadingTip text resource and hands out a random one on request.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingTipManager
{

    private static LoadingTipManager _instance;
    List<string> tips = new List<string>();


    private LoadingTipManager()
    {
        TextAsset textLoadingTips = Resources.Load<TextAsset>("LoadingTip");
        // Splitting on CR and LF separately leaves an empty entry inside each CRLF pair, and the
        // loop drops it.
        string[] tipsArray = textLoadingTips.text.Split(new char[] { '\r', '\n' });
        foreach (string s in tipsArray)
        {
            if (s != string.Empty)
            {
                tips.Add(s);
            }
        }


    }

    public static LoadingTipManager GetInstance()
    {
        lock (typeof(LoadingTipManager))
        {
            if (_instance == null)
            {
                _instance = new LoadingTipManager();
            }
            return _instance;
        }
    }

    public string GetRandomTip()
    {
        if (tips.Count > 0)
        {
            // The upper bound is exclusive, so every index from 0 to Count-1 can be picked.
            int r = UnityEngine.Random.Range(0, tips.Count);
            return tips[r];
        }
        return string.Empty;
    }


}
