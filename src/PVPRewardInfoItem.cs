/*
 * Fills one rank-reward entry from a PVPRewardInfo. It parses the level string "tier-sub" to pick
 * a single tier icon and build the tier name plus a Roman numeral; tier 7 shows the name alone.
 * Season rewards show the optional skin, the character reward's count and color scheme, and the
 * gem count. Weekly rewards only swap which reward group is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPRewardInfoItem : MonoBehaviour {
    
    //段位图标
    public GameObject[] duanWeiIconGOs;

    //段位信息
    public Text txtDuanWeiInfo;

    public Text gemText;

    public Image charImage;

    public Image charBgImage1;

    public Image charBgImage2;

    public Text charText;

    public Text charNumText;

    public Text skinNameText;

    public Image skinImage;

    public GameObject skinGo;

    public GameObject skinPlusGo;

    public GameObject weekRewardGo;

    public GameObject seasonRewardGo;

    /// <summary>
    /// Indexed by tier minus one, through a clamp in GetDuanWeiName.
    /// </summary>
    private static string[] DuanWeiNames = new string[] {"青铜","白银","黄金","铂金","钻石","大师","王者"};

    /// <summary>
    /// Sub-level numerals, indexed by sub-level minus one.
    /// </summary>
    private static string[] DuanWeiSmall = new string[] { "I", "II", "III", "IV", "V" };

    void Start () {
	
	}

    //根据奖励信息初始化段位显示和奖励
    public void Init(PVPRewardInfo info)
    {
        // For example, "3-2" gives level 3, icon index 2, and the text DuanWeiNames[2] + "II".
        string[] levelInfos = info.level.Split('-');

        int level = int.Parse(levelInfos[0]);

        // The clamp keeps tiers below 1 on the first icon and tiers above the array on the last.
        int duanWeiIconIdx = Mathf.Clamp(level-1, 0, duanWeiIconGOs.Length-1);

        //显示当前段位图标
        for (int i = 0; i < duanWeiIconGOs.Length; i++)
        {
            if (i == duanWeiIconIdx)
            {
                duanWeiIconGOs[i].SetActive(true);
            }
            else
            {
                duanWeiIconGOs[i].SetActive(false);
            }
        }

        //显示王者
        if(level == 7)
        {
            // For tier 7, levelInfos[1] is never read, so the string may lack a second part.
            txtDuanWeiInfo.text = GetDuanWeiName(level);
        }
        //End
        else
        {
            txtDuanWeiInfo.text = GetDuanWeiName(level) + GetDuanWeiNumSymbol(int.Parse(levelInfos[1]));   //显示段位
        }

        //赛季结束冲榜奖励
        if (info.isSeason)
        {
            seasonRewardGo.SetActive(true);
            weekRewardGo.SetActive(false);
            if (!string.IsNullOrEmpty(info.charSkin))
            {
                // charSkin is read as "A-B". B is parsed as the unit id passed to GetUnitData, and
                // A becomes the suffix of the sprite resource name.
                string[] skins = info.charSkin.Split('-');
                int skinId = 100;//默认 
                skinId = int.Parse(skins[1]);
                Debug.LogError("skin name:" + info.charSkin + " skin id :" + skinId);

                UnitData data = Singleton<GameSettings>.Instance.GetUnitData(skinId);

                Debug.LogError("skin uid:" + data.uniqueID);

                Sprite icon;

                // Uses the second '/' segment of the unit's prefab path, lowercased. For example,
                // prefab "Units/Hero" with skin part "2" gives "icon_full_hero_2".
                string s = "icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(data.uniqueID).Split('/')[1].ToLower() + "_" + skins[0];

                Debug.LogError("skin name:" + s);

                // Resources.Load returns null when no asset has that name, so the skin image then
                // gets no sprite.
                icon = Resources.Load(s, typeof(Sprite)) as Sprite;

                skinImage.sprite = icon;
                skinNameText.text = data.unitName.ToUpper();
            }
            else
            {
                skinGo.SetActive(false);
                skinPlusGo.SetActive(false);
            }

                charNumText.text = "x" + info.charCount;

                // charType picks the two background colors, and unknown values fall back to the
                // case 0 pair. Only case 2 changes text colors, setting them to white; the other
                // cases leave text color as it was.
                switch (info.charType)
                {
                    case 0:
                        charBgImage1.color = new Color(199f / 255f, 227f / 255f, 208f / 255f);
                        charBgImage2.color = new Color(241f / 255f, 249f / 255f, 1f);
                        break;

                    case 1:
                        charBgImage1.color = new Color(254f / 255f, 192f / 255f, 14f / 255f);
                        charBgImage2.color = new Color(1f, 228f / 255f, 41f / 255f);
                        break;

                    case 2:
                        charText.color = Color.white;
                        charNumText.color = Color.white;
                        charBgImage1.color = new Color(240f / 255f, 158f / 255f, 193f / 255f);
                        charBgImage2.color = new Color(236f / 255f, 0f / 255f, 138f / 255f);
                        break;

                    default:
                        charBgImage1.color = new Color(199f / 255f, 227f / 255f, 208f / 255f);
                        charBgImage2.color = new Color(241f / 255f, 249f / 255f, 1f);
                        break;

                }

                gemText.text = "x" + info.gems;
        }
        else
        {
            seasonRewardGo.SetActive(false);
            weekRewardGo.SetActive(true);
        }
    }

    public string GetDuanWeiName(int level)
    {
        // For example, level 9 clamps to index 6, the last name, and level 0 clamps to index 0.
        int duanWeiNameIdx = Mathf.Clamp(level-1, 0, DuanWeiNames.Length-1);
        return DuanWeiNames[duanWeiNameIdx];       
    }

    public string GetDuanWeiNumSymbol(int level)
    {
        // For example, sub-level 7 clamps to index 4, "V".
        int idx = Mathf.Clamp(level - 1, 0, DuanWeiSmall.Length - 1);
        return DuanWeiSmall[idx];
    }
}
