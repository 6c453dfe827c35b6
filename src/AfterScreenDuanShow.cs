/*
 * Shows the ranked result after a PvP match, based on the PVPGameDuanInfo entries in GameSettings.
 * OnShow is the entry point. With no "dan_upgrade" entry, it only shows the win or lose text.
 * Otherwise it parses the "dan_new" and "dan_old" strings into PVPSummaryInfo values, shows the
 * new one in SummaryCmp, and plays one particle effect chosen from dan_upgrade and the two values.
 * Every path schedules btnOKClick five seconds later, which switches to the AfterscreenPVP screen.
 */
using UnityEngine;
public class AfterScreenDuanShow : MonoBehaviour {
    string dan_old;
    string dan_new;
    /// <summary>
    /// -2 is the value used when no entry is present. Only 1 and -1 start an effect in OnShow; any
    /// other value shows the summary without one.
    /// </summary>
    private int dan_upgrade = -2;
    public GameObject winText;
    public GameObject loseText;
    public UIPKPlayerSelectSummary SummaryCmp;
    public GameObject addStarEffect;
    public GameObject loseStarEffect;
    public GameObject upgradeEffect;

    public void OnShow()
    {
        Debug.LogError("AfterScreenDuanShow Show~~~~");
        bool isWin = GameSettings.Instance.lastPKResultsPlayerWin;
        if (GameSettings.Instance.PVPGameDuanInfo.ContainsKey("dan_upgrade"))
        {
            // If the text does not parse, TryParse writes 0 here, so no effect is played.
            int.TryParse(GameSettings.Instance.PVPGameDuanInfo["dan_upgrade"], out dan_upgrade);
            dan_old = GameSettings.Instance.PVPGameDuanInfo["dan_old"];
            dan_new = GameSettings.Instance.PVPGameDuanInfo["dan_new"];

        }
        else
        {
            dan_upgrade = -2;
            SummaryCmp.gameObject.SetActive(false);
            winText.SetActive(isWin);
            loseText.SetActive(!isWin);
            Invoke("btnOKClick", 5);
            return;
        }
        PVPSummaryInfo newDuanWei = new PVPSummaryInfo();
        // Each value is expected as three integer parts joined by '-', in the order ID, Num, star
        // count. For example, "3-2-1" gives ID 3, Num 2 and one star.
        string[] new_ss = dan_new.Split('-');
        newDuanWei.DuanWeiID = int.Parse(new_ss[0]);
        newDuanWei.DuanWeiNum = int.Parse(new_ss[1]);
        newDuanWei.DuanWeiStarCount = int.Parse(new_ss[2]);

        SummaryCmp.gameObject.SetActive(true);
        SummaryCmp.Init(newDuanWei);
        PVPSummaryInfo oldDuanWei = new PVPSummaryInfo();
        string[] old_ss = dan_old.Split('-');
        oldDuanWei.DuanWeiID = int.Parse(old_ss[0]);
        oldDuanWei.DuanWeiNum = int.Parse(old_ss[1]);
        oldDuanWei.DuanWeiStarCount = int.Parse(old_ss[2]);
        if (isWin)
        {
            winText.SetActive(true);
            loseText.SetActive(false);
        }
        else
        {
            winText.SetActive(false);
            loseText.SetActive(true);
        }
        if (dan_upgrade == 1)
        {
            // A rise in ID or Num plays the upgrade effect. For example, old "2-3-3" and new
            // "2-4-0" plays it. Old "2-3-1" and new "2-3-2" instead plays the star effect on the
            // new count of 2, which is image index 1.
            if (newDuanWei.DuanWeiID > oldDuanWei.DuanWeiID || newDuanWei.DuanWeiNum > oldDuanWei.DuanWeiNum)
            {
                playUpgradeAnimation();
            }
            else { 
                playAddStarAnimation(newDuanWei.DuanWeiStarCount);
            }
        }
        else if(dan_upgrade == -1)
        {
            // A loss places the effect on the star that was held before, so the old count is used.
            playLoseStarAnimation(oldDuanWei.DuanWeiStarCount);
        }
        Invoke("btnOKClick", 5);
    }
    void playLoseStarAnimation(int starPostion)
    {
        if (loseStarEffect)
        {
            // The star count is turned into an index from 0 and clamped to 0..2, the three star
            // images.
            starPostion--;
            if (starPostion > 2)
                starPostion = 2;
            if (starPostion < 0)
                starPostion = 0;
            // Parenting the effect under the star image and zeroing its local position puts it on
            // that star. Calling Stop before Play restarts the particles even if they are still
            // running.
            loseStarEffect.transform.SetParent(SummaryCmp.duanWeiStarImages[starPostion].gameObject.transform);
            loseStarEffect.transform.localPosition = new Vector3(0,0,0);
            loseStarEffect.GetComponent<ParticleSystem>().Stop();
            loseStarEffect.GetComponent<ParticleSystem>().Play();
        }
    }
    void playAddStarAnimation(int starPostion)
    {
        if (addStarEffect)
        {
            // Same clamp as the lose path: a count of 3 gives index 2, and a count of 0 becomes -1
            // and then 0.
            starPostion--;
            if (starPostion > 2)
                starPostion = 2;
            if (starPostion < 0)
                starPostion = 0;
            addStarEffect.transform.SetParent(SummaryCmp.duanWeiStarImages[starPostion].gameObject.transform);
            addStarEffect.transform.localPosition = new Vector3(0, 0, 0);
            addStarEffect.GetComponent<ParticleSystem>().Stop();
            addStarEffect.GetComponent<ParticleSystem>().Play();
        }
    }
    void playUpgradeAnimation()
    {
        if (upgradeEffect)
        {
            upgradeEffect.GetComponent<ParticleSystem>().Stop();
            upgradeEffect.GetComponent<ParticleSystem>().Play();
        }
    }
    void playDowngradeAnimation()
    {

    }
    /// <summary>
    /// Called by name through Invoke in OnShow, so renaming this method breaks the automatic
    /// switch.
    /// </summary>
    public void btnOKClick()
    {
        Singleton<GameScreenController>.Instance.SwitchToScreen(GameScreenController.ScreenType.AfterscreenPVP);
    }
}
