using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls UpdateMe on every registered OverridableMonoBehaviour once a frame, from one Update. The
/// manager object creates itself on the first AddItem and is kept across scene loads.
/// </summary>
public class UpdateManager : MonoBehaviour
{
    private static UpdateManager instance;
    private static readonly List<OverridableMonoBehaviour> items = new List<OverridableMonoBehaviour>();

    /// <summary>
    /// Adding an item twice keeps one entry, so it is updated once a frame.
    /// </summary>
    public static void AddItem(OverridableMonoBehaviour item)
    {
        if (instance == null)
        {
            GameObject go = new GameObject("UpdateManager");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<UpdateManager>();
        }
        if (!items.Contains(item))
        {
            items.Add(item);
        }
    }

    public static void RemoveSpecificItem(OverridableMonoBehaviour item)
    {
        items.Remove(item);
    }

    /// <summary>
    /// Works on a copy, so items may add or remove themselves from UpdateMe. Destroyed items are
    /// dropped.
    /// </summary>
    void Update()
    {
        OverridableMonoBehaviour[] snapshot = items.ToArray();
        for (int i = 0; i < snapshot.Length; i++)
        {
            if (snapshot[i] == null)
            {
                items.Remove(snapshot[i]);
                continue;
            }
            snapshot[i].UpdateMe();
        }
    }
}
