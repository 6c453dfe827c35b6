using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Offers a character the player does not own for one fight, paid for by a rewarded ad.
/// </summary>
public class TryCharacterManager
{
    private static TryCharacterManager _instance;

    public static TryCharacterManager instance()
    {
        if (_instance == null)
        {
            _instance = new TryCharacterManager();
        }
        return _instance;
    }

    private TryCharacterManager()
    {
    }

    /// <summary>
    /// Puts back the skin of the last trial, then, when a rewarded ad is ready, queues the trial
    /// popup for a random unowned character in a random skin. After the ad, the skin is applied and
    /// afterSelect gets the character's id. Nothing is offered when every character is owned or
    /// the model can't be loaded.
    /// </summary>
    public void checkTryCharacter(Action<int> afterSelect)
    {
        GameSettings gs = Singleton<GameSettings>.Instance;
        gs.resetTryCharacterSkin();

        if (!Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.tryCharacter))
        {
            return;
        }

        // Owned means unlocked in the save, or holding cards or levels, as GameSettings counts it.
        List<UnitData> candidates = new List<UnitData>();
        for (int i = 0; i < gs.unitsData.Length; i++)
        {
            UnitData unit = gs.unitsData[i];
            bool owned = (gs.saveData.units.IsIndexValid(i) && gs.saveData.units[i].unlocked) || unit.cards > 0 || unit.Level > 1;
            if (!owned && unit.uniqueID != 100)
            {
                candidates.Add(unit);
            }
        }
        if (candidates.Count == 0)
        {
            return;
        }

        UnitData chosen = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        BaseUnit prefab = Resources.Load("Units/" + chosen.prefab, typeof(BaseUnit)) as BaseUnit;
        if (prefab == null || prefab.skinParents == null || prefab.skinParents.Length == 0)
        {
            Debug.Log("TryCharacterManager: no model for " + chosen.prefab);
            return;
        }

        int charId = chosen.uniqueID;
        int skinId = UnityEngine.Random.Range(0, prefab.skinParents.Length);
        string free = ScriptLocalization.Get("freeTitle");
        Singleton<PopupManager>.Instance.ShowTryCharacterPopup(free, chosen.unitName, charId, 0, prefab.skinParents[skinId].transform, skinId, () =>
        {
            gs.setTryCharacterSkin(charId, skinId);
            if (afterSelect != null)
            {
                afterSelect(charId);
            }
        });
    }
}
