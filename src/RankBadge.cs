/*
 * Chooses which Rank badge object to show for an experience value and writes the rank number onto
 * it. GameSettings turns experience into rank data, and a negative exp means the local player's
 * stored exp. The first-match scans over ranks give the tightest tier only when the list is
 * ordered by ascending RankLimit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RankBadge : MonoBehaviour {

    [SerializeField]
    private List<Rank> ranks;

    /// <summary>
    /// The default of -1 shows the local player's badge; afterwards the local badge's scale is
    /// reset to one, even when a non-negative exp picked a different badge.
    /// </summary>
    public void SetBadge(float exp = -1)
    {
        Debug.Log("SEtting badge " + exp);
        InstantUpdateBadgeUI(exp);
        GetLocalRank().transform.localScale = Vector3.one;
        return;
    }

    public void InstantUpdateBadgeUI(float exp)
    {
        // Hides every tier first so only the chosen one stays active.
        for (int i = 0; i < ranks.Count; i++)
        {
            ranks[i].gameObject.SetActive(false);
        }

        Rank newRank = null;
        if (exp < 0)
        {
            newRank = GetLocalRank();
        }
        else
        {
            newRank = GetRankFromExp(exp);
        }
        newRank.gameObject.SetActive(true);

        // GetRankDataFromExp maps a negative exp to the stored player exp in the same way, so the
        // text matches the chosen badge.
        newRank.SetRankText(GetRankDataFromExp(exp).rank);
    }

    public Rank GetLocalRank()
    {
        RankData playerRankData = GetRankDataFromExp(-1);

        for (int i = 0; i < ranks.Count; i++)
        {
            // Example: with limits 10, 20 and 30, rank 15 returns the limit-20 tier; a rank above
            // every limit falls through to the last tier.
            if (ranks[i].RankLimit >= playerRankData.rank)
            {
                return ranks[i];
            }
        }

        return ranks[ranks.Count - 1];
    }

    public Rank GetPrevLocalRank()
    {
        RankData playerRankData = GetRankDataFromExp(-1);

        // Scans from the highest tier down for a limit at or below the rank: with limits 10, 20
        // and 30, rank 25 returns the limit-20 tier, and rank 5 falls back to the first.
        for (int i = ranks.Count-1; i >= 0; i--)
        {
            if (ranks[i].RankLimit <= playerRankData.rank)
            {
                return ranks[i];
            }
        }

        return ranks[0];
    }

    private RankData GetRankDataFromExp(float exp = -1)
    {
        // Any negative exp, not only -1, selects the player's saved exp.
        return GameSettings.Instance.GetRankDataFromExp(exp < 0? GameSettings.Instance.playerData.exp : exp);
    }

    private Rank GetRankFromExp(float exp)
    {
        RankData rankData = GetRankDataFromExp(exp);

        for (int i = 0; i < ranks.Count; i++)
        {
            if (ranks[i].RankLimit >= rankData.rank)
            {
                return ranks[i];
            }
        }

        // Unlike GetLocalRank, a rank above every limit falls back to the first tier here.
        return ranks[0];
    }
}
