/*
 * Holds one badge tier's inspector-set rank limit and writes a given rank number into its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class Rank : MonoBehaviour
{
    [SerializeField]
    private int rankLimit;
    [SerializeField]
    private Text rankText;

    public int RankLimit { get { return rankLimit; } }

    public void SetRankText (int rank)
    {
        rankText.text = rank.ToString ();
    }
}
