/*
 * Fills one PVP leaderboard row for a given index from GameSettings.pvpLeaderboardData. With a
 * record at that index it shows rank, name, stars, rate, a badge sprite chosen from the badge
 * string, and a highlight for the player's own row. Without one it shows only the index as the
 * rank. In both cases rows 0, 1 and 2 get the matching Nos sprite and all other rows hide it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPLeaderboardItem : MonoBehaviour {

    public Image background;

    public Text rank;
    public Text name;
    public Text stars;
    public Text rate;

    public Image badge;

    public Image No;  //显示底边栏为金色

    public Sprite[] badges;

    public Sprite[] Nos;

    void Start () {
	
	}


    public void Init(int idx)
    {
        // Falls to the bare branch when the list is empty or idx is past its end.
        if (Singleton<GameSettings>.Instance.pvpLeaderboardData.Count > 0 && idx < Singleton<GameSettings>.Instance.pvpLeaderboardData.Count)
        {
            PVPLeaderboardRecord record = Singleton<GameSettings>.Instance.pvpLeaderboardData[idx];

            rank.text = "No." + record.rank.ToString();
            name.text = record.name;
            stars.text = record.stars.ToString();
            rate.text = record.rate;

            // The badge string's first '-' part is a 1-based tier. For example, "3-2" gives index
            // 2. The clamp maps out-of-range tiers to the first or last sprite, and int.Parse
            // throws on a non-numeric part.
            string[] s = record.badge.Split('-');
            int badgeID = int.Parse(s[0]);
            badgeID--;
            badgeID = Mathf.Clamp(badgeID, 0, badges.Length - 1);

            badge.sprite = badges[badgeID];
            badge.SetNativeSize();

            if (badgeID == 0)//青铜段位纹章多出30个像素需要调整
            {
                // Adds 15 to the current x, so the shift is relative to wherever the badge already
                // sits.
                badge.rectTransform.localPosition = new Vector3(badge.rectTransform.localPosition.x + 15f, badge.rectTransform.localPosition.y, badge.rectTransform.localPosition.z);
            }

            if (record.isSelf == 1)    //判断是不是自己，是自己的话背景为底框是黄色的
            {
                background.gameObject.SetActive(true);
            }
            else
            {
                background.gameObject.SetActive(false);
            }

            // Nos must hold at least three sprites for the top three rows.
            switch (idx)
            {
                case 0:
                    No.gameObject.SetActive(true);
                    No.sprite = Nos[0];
                    break;
                case 1:
                    No.gameObject.SetActive(true);
                    No.sprite = Nos[1];
                    break;
                case 2:
                    No.gameObject.SetActive(true);
                    No.sprite = Nos[2];
                    break;
                default:
                    No.gameObject.SetActive(false);
                    break;
            }
        }
        else
        {
            // Shows the raw 0-based index with no "No." prefix, unlike the record branch.
            rank.text = idx.ToString();

            switch (idx)
            {
                case 0:
                    No.gameObject.SetActive(true);
                    No.sprite = Nos[0];
                    break;
                case 1:
                    No.gameObject.SetActive(true);
                    No.sprite = Nos[1];
                    break;
                case 2:
                    No.gameObject.SetActive(true);
                    No.sprite = Nos[2];
                    break;
                default:
                    No.gameObject.SetActive(false);
                    break;
            }
        }
    }
}
