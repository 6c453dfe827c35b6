/*
 * A MonoBehaviour that serves as one shared point for logging gameplay events. Awake stores the
 * component in a static field, and callers reach it through Instance once Awake has run. Most log
 * methods pass a fixed category name with an action, a label and a value to setGAValues, which
 * writes them to the Unity console. GenerateDictionary builds a snapshot of player balances, rank,
 * session timing and device details, then merges in entries supplied by the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Infinario;
using System.Linq;

public class Analytics : MonoBehaviour
{
    /// <summary>
    /// Set by Awake. It stays null until an Awake has run, and each later Awake overwrites it, so
    /// the most recently awoken component is the one kept.
    /// </summary>
    private static Analytics instance;
    private Infinario.Infinario infinario;

    /// <summary>
    /// Returns null if read before any Awake has run, for example from another object's Awake that
    /// Unity happens to run first.
    /// </summary>
    public static Analytics Instance
    {
        get
        {
            return instance;
        }
    }

    void Start()
    {
    }

    void Awake()
    {
        instance = this;
    }

    public void logStartEvent()
    {
        Debug.Log("logStartEvent");
    }

    public void IdentifyPlayer(string playerID, string fbid)
    {
    }

    public void logFirstRun()
    {
    }

    public void logCloseEvent()
    {
        Debug.Log("logCloseEvent");
    }

    void OnApplicationPause(bool state)
    {
    }

    public void logSkinPopup(string one, string two)
    {
        setGAValues("SkinPopup", one, two, 0);
    }

    public void logSkinBuy(string one, string two)
    {
        setGAValues("SkinBuy", one, two, 0);
    }

    public void logScreenEvent(string name)
    {
        Debug.Log("logScreenEvent " + name);
    }

    public void logStoreEvent(string name, int priceUSD, string currency, string price)
    {
        // priceUSD goes in as the numeric value and the label is empty.
        setGAValues("StoreEvent", name, string.Empty, priceUSD);

        // Maps store item names to product identifiers with an exact, case-sensitive match. For
        // example, "gems2" gives "gems_600", and any unlisted name leaves the empty string. A null
        // name throws at the first Equals call.
        var productID = string.Empty;
        if (name.Equals("gems1")) {
            productID = "gems_100";
        }
        else if (name.Equals("gems2")) {
            productID = "gems_600";
        }
        else if (name.Equals("gems3")) {
            productID = "gems_1400";
        }
        else if (name.Equals("gems4")) {
            productID = "gems_3500";
        }
        else if (name.Equals("starterpack")) {
            productID = "starter_pack";
        }
    }

    public void logFreeChest(string name, Currency currency, int price)
    {
        // currency.ToString() puts the enum member's name into the label slot.
        setGAValues("FreeChest", name, currency.ToString(), price);
    }

    public void logPurchaseEvent(string name, Currency currency, int price, string cause)
    {
        setGAValues("PurchaseEvent", name, currency.ToString(), price);
    }

    public void logClickEvent(string name)
    {
        setGAValues("ClickEvent", name, string.Empty, 0);
    }

    public void logTutorialStart()
    {
    }

    public void logTutorialEvent(string state, int step_number)
    {
        // Only state is logged; step_number is not passed on.
        setGAValues("TutorialEvent", state, string.Empty, 0);
    }

    public void logSaveTournamentEvent(string name)
    {
        setGAValues("SaveTournamentEvent", name, string.Empty, 0);
    }

    /// <summary>
    /// Every balance and session value is read from Singleton&lt;GameSettings&gt;.Instance, so that
    /// singleton and its playerData and saveData must be available when this runs.
    /// </summary>
    Dictionary<string, object> GenerateDictionary(Dictionary<string, object> addDict)
    {
        var dict = new Dictionary<string, object>() {
                { "game_version", Application.version },
                { "money_balance", Singleton<GameSettings>.Instance.playerData.coins },
                { "diamond_balance", Singleton<GameSettings>.Instance.playerData.gems },
                { "key_balance", Singleton<GameSettings>.Instance.playerData.keys },
                { "current_rank", Singleton<GameSettings>.Instance.GetRankDataFromExp(Singleton<GameSettings>.Instance.playerData.exp).rank },
                { "current_exp", Singleton<GameSettings>.Instance.playerData.exp },
                { "cum_session_time", Singleton<GameSettings>.Instance.saveData.sessionTimeCum },
                { "session_time", Singleton<GameSettings>.Instance.sessionTime },
                { "os_info", SystemInfo.operatingSystem },
                { "CPU", SystemInfo.processorType + " | " + SystemInfo.processorFrequency },
                { "RAM", SystemInfo.systemMemorySize },
                { "Cores", SystemInfo.processorCount }
            };

        // ToDictionary rejects duplicate keys. If addDict repeats a base key such as "RAM", this
        // throws ArgumentException instead of overriding the value, and a null addDict throws
        // ArgumentNullException.
        dict = dict.Concat(addDict).ToDictionary(x => x.Key, x => x.Value);
        return dict;
    }

    public void logBattleEndEvent(string name, string result)
    {
        setGAValues("BattleEndEvent", name, result, 0);
    }

    public void logSetConsumablesEvent(string name, int value)
    {
        // The same number is logged twice, as label text and as the value. For example, 3 gives
        // label "3" and value 3.
        setGAValues("SetConsumablesEvent", name, value.ToString(), value);
    }

    public void logTournamentDoneEvent(string name)
    {
        setGAValues("TournamentDoneEvent", name, string.Empty, 0);
    }

    public void logOpenNewsEvent()
    {
        setGAValues("OpenNewsEvent", "open", string.Empty, 0);
    }

    public void logUpgradeEvent(string name, Currency currency, int price)
    {
        setGAValues("UpgradeEvent", name, currency.ToString(), price);
    }

    public void logRewardedVideoEvent(string name)
    {
        setGAValues("RewardedVideoEvent", name, string.Empty, 0);
    }

    /// <summary>
    /// With the defaults, the label is empty and the value is 0.
    /// </summary>
    public void logChallengeEvent(string name, string label = "", int value = 0)
    {
        setGAValues("ChallengeEvent", name, label, value);
    }

    private void setGAValues(string category, string action, string label, long value)
    {
        // The value parameter is not part of the message. Only "logGA category / action / label"
        // is written.
        Debug.Log("logGA " + category + " / " + action + " / " + label);
    }

    /// <summary>
    /// Its parameters match Application.logMessageReceived, and only Error-type entries enter the
    /// branch.
    /// </summary>
    public void OnLogReceived(string message, string stackTrace, LogType type)
    {
        if(type == LogType.Error) {

        }
    }

    public void OnDestroy()
    {
        // Detaches the handler so Unity stops calling a destroyed component. Removing a handler
        // that was never added has no effect.
        Application.logMessageReceived -= OnLogReceived;
    }

    public void LocalMultiplayerStart(Dictionary<string, object> dict)
    {
    }

    public void LocalMultiplayerEnd(Dictionary<string, object> dict)
    {
    }

    public void RoundStart(Dictionary<string, object> dict)
    {
    }

    public void RoundEnd(Dictionary<string, object> dict)
    {
    }

    public void BossEnd(Dictionary<string, object> dict)
    {
    }

    public void BossStart(Dictionary<string, object> dict)
    {
    }

    public void ChestAction(Dictionary<string, object> dict)
    {
    }

    public void Reward(Dictionary<string, object> dict)
    {
    }

    public void UpgradeCharacter(Dictionary<string, object> dict)
    {
    }

    public void MatchEnd(Dictionary<string, object> dict)
    {
    }

    public void MatchStart(Dictionary<string, object> dict)
    {
    }

    public void TournamentEnd(Dictionary<string, object> dict)
    {
    }

    public void TournamentStart(Dictionary<string, object> dict)
    {
    }

    public void Save(Dictionary<string, object> dict)
    {
    }

    public void VideoStart(Dictionary<string, object> dict)
    {
    }

    public void VideoEnd(Dictionary<string, object> dict)
    {
    }

    public void ChallengeStart(Dictionary<string, object> dict)
    {
    }

    public void ChallengeEnd(Dictionary<string, object> dict)
    {
    }

    public void ChallengeInvite(Dictionary<string, object> dict)
    {
    }

    public void FacebookConnect(Dictionary<string, object> dict)
    {
    }

    public void Prompt(Dictionary<string, object> dict)
    {
    }
}
