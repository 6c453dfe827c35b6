/*
 * Animates the rank bar on the after-battle screen from the last saved displayed exp toward that
 * value plus the battle's collected and bonus exp, capped at the next rank's threshold. Awake
 * reads lastActualExp and Start draws the bar at rest. StartProgressUpdate runs IE_Update, which
 * first calls CalculateStep to fix the target and step and to save the new lastActualExp.
 * FinalizeAll does that calculation and save alone if it has not run yet.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class RankBarAfterscreen : MonoBehaviour {
    public RankBadge rank;
    public Image progressImage;        
    public Text rankExpText;
    public RectTransform rankUpTextTransform;
    public AnimationCurve rankUpTextCurve;
    public HorizontalLayoutGroup horizontalGroup;

    float actualExp;
    float finalExp;
    float step = 1f;
    float duration = 1f;
    /// <summary>
    /// Lets FinalizeAll skip CalculateStep once it has already run.
    /// </summary>
    bool stepCalculated = false;

    public void FinalizeAll()
    {
        if (!stepCalculated)
            CalculateStep();
    }
    void Awake() {
        actualExp = GameSettings.Instance.saveData.lastActualExp;
    }
    void Start()
    {
        RefreshRankExpText();
        UpdatePercent();
        rank.SetBadge(actualExp);
    }
    void CalculateStep()
    {
        stepCalculated = true;
        RankData nextRank = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        finalExp = actualExp + GameSettings.Instance.dropCollectedData.expCollected + GameSettings.Instance.dropCollectedData.expBonus;        
        // E.g. actualExp 140, collected 30, bonus 10, next reqXP 150: 180 is capped to 150.
        finalExp = Mathf.Min(finalExp, nextRank.reqXP);
        
        step = (Mathf.Min(finalExp, nextRank.reqXP) - actualExp) / duration * Time.deltaTime;
        // At the threshold the saved value is one less, e.g. 149, so RankBar, which starts from
        // lastActualExp, stays below the boundary; the last battle results are also turned off.
        GameSettings.Instance.saveData.lastActualExp = finalExp == nextRank.reqXP ? Mathf.FloorToInt(finalExp-1) : Mathf.FloorToInt(finalExp);
        if (finalExp == nextRank.reqXP)
            GameSettings.Instance.showLastBattleResults = false;
    }
    public Coroutine StartProgressUpdate()
    {
        return StartCoroutine(IE_Update());
    }
    IEnumerator IE_Update()
    {
        CalculateStep();

        float oldExp = actualExp;
        RankData oldRank = GameSettings.Instance.GetRankDataFromExp(actualExp);
        RankData oldNextRank = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        while (true)
        {            
            actualExp += step;
            UpdatePercent();          
            RefreshRankExpText();
            // Once past the target, the value is clamped; reaching the old next threshold shows a
            // full bar and the rank-up title at 0.8 scale instead of the counter.
            if (actualExp > finalExp)
            {
                actualExp = finalExp;
                if(finalExp == oldNextRank.reqXP) {
                    progressImage.fillAmount = 1;
                    rankExpText.text = I2.Loc.ScriptLocalization.Get("rankUpTitle");
                    rankExpText.transform.localScale = Vector3.one * 0.8f;
                }
                else
                {
                    RefreshRankExpText();
                }
                yield break;
            }
            yield return null;
        }       
    }
    /// <summary>
    /// Grows the rank-up text along rankUpTextCurve over 0.5 s, then snaps it to full size.
    /// </summary>
    IEnumerator IE_UpdateRankUpText()
    {        
        float duration = 0.5f;
        float t = 0f;
        while (t < duration)
        {
            rankUpTextTransform.localScale = Vector3.one * rankUpTextCurve.Evaluate(t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        rankUpTextTransform.localScale = Vector3.one;
    }
    void UpdatePercent()
    {                
        float percent = GetExpPercent();
        progressImage.fillAmount = percent ;               
    }    
    float GetExpPercent()
    {
        RankData nextRank = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        RankData rankData = GameSettings.Instance.GetRankDataFromExp(actualExp);        
        return (actualExp - rankData.reqXP) / nextRank.rankStep;
    }   
    /// <summary>
    /// The override shows a rank's step over itself, e.g. rankStep 50 gives "50/50"; otherwise it
    /// shows exp gained in the current rank over the next step.
    /// </summary>
    void RefreshRankExpText(System.Nullable<RankData> overrideRank = null)
    {
        if(overrideRank == null)
        {
            int actualD = (int)actualExp;
            RankData rankData = GameSettings.Instance.GetRankDataFromExp(actualExp);
            RankData nextRankData = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
            rankExpText.text = Functions.FormatToCurrency(actualD - rankData.reqXP) + "/" + Functions.FormatToCurrency(nextRankData.rankStep);            
        }
        else
        {
            RankData orRank = (RankData)overrideRank;
            rankExpText.text = Functions.FormatToCurrency(orRank.rankStep) + "/" + Functions.FormatToCurrency(orRank.rankStep);
        }
    }    
}
