/*
 * Animates the player's rank bar so that a displayed value, actualExp, moves toward the stored
 * player exp, finalExp, a little each frame, updating the fill image, the "gained/step" text and a
 * summary panel. Update starts IE_Progress whenever the two differ. That coroutine either fills
 * within the current rank or, when the target lies in another rank, runs IE_RankUp; IE_RankUp
 * fills through IE_RankUpProgress, which requests the reward and plays IE_BadgeScale at each rank
 * boundary. Every step writes the displayed value to saveData.lastActualExp, so the bar resumes
 * from there later. When canUpdate is false, any running progress effect is stopped and the
 * visuals are reset.
 */
using System.Collections;
using static Afterscreen;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
public class RankBar : MonoBehaviour
{
    /// <summary>
    /// Target exp, refreshed from playerData.exp; actualExp below is the animated displayed value
    /// that chases it.
    /// </summary>
    public int finalExp;
    public float actualExp;
    [SerializeField] private RankBadge rankBadge;
    [Header("Progress")]
    [SerializeField] private HorizontalLayoutGroup[] horizontalGroups;   
    [SerializeField] private Image progressImage;
    [SerializeField] private ParticleSystem rankUpParticles;
    [SerializeField] private Image dimmBG;
    [SerializeField] private Transform rankUpTextTransform;
    [SerializeField] private AnimationCurve rankUpTextScaleCurve;
    [SerializeField] private Text rankExpText;
    [SerializeField] private TweenTransform moveTween;
    [Header("Currency effect")]
    [SerializeField] private RewardEffectAfterscreen rewardEffect;
    [SerializeField] private Transform gemsTarget;
    [SerializeField] private Transform keysTarget;
    [SerializeField] private Sprite[] rewardSprites;
    [SerializeField] private Image rewardIconImage;
    [SerializeField] private Text rewardText;
    [SerializeField] private Transform rewardIconContainer;
    [SerializeField] private Image rewardIconBG;
    [SerializeField] private Color gemsColor;
    [SerializeField] private Color keysColor;
    private Coroutine progressEffect;
    private Coroutine badgeEffect;
    [SpaceAttribute]
    public int actualRank = 1;
    /// <summary>
    /// Seconds a fill takes; CalculateStep divides by it to get the per-frame step.
    /// </summary>
    float duration = 0.5f;
    float step = 1f;
    /// <summary>
    /// Cleared during a rank-up so ShowHideSummary cannot open the panel over the animation.
    /// </summary>
    bool canShowSummary = true;
    /// <summary>
    /// While false, Update stops the progress effect and animates nothing; IE_AddXPEffect sets it
    /// back to true when it ends.
    /// </summary>
    public bool canUpdate = true;

    public RankBadge GetRankBadge { get { 
            return rankBadge; 
        } 
    }
    Vector3 origPos = Vector3.zero;
    [Header("Summary")]
    public bool summaryShowing = false;
    public TweenScale summaryScale;
    public CanvasGroup summaryGroup;
    public Text summaryRankText;
    public Button summaryRankHideButton;
    public Text summaryExpRange;
    public Text summaryNextRankExp;
    public GameObject[] summaryRewards;
    public Text summaryGemsText;
    /// <summary>
    /// Seconds the summary stays open before Update closes it.
    /// </summary>
    float summaryTimeout = 7f;
    Vector2 origAnchoredPos;
    TutorialManager tutorialManager;
    private void Awake()
    {
        tutorialManager = FindObjectOfType<TutorialManager>();
        // The summary starts hidden at zero scale until its tween plays forward.
        summaryGroup.transform.localScale = Vector3.zero;
    }
    private void Start()
    {
        origAnchoredPos = GetComponent<RectTransform>().anchoredPosition;
        finalExp = GameSettings.Instance.playerData.exp;
        // Starting from the last saved displayed value, not from the stored exp, lets Update
        // animate the difference on the first frames.
        actualExp = GameSettings.Instance.saveData.lastActualExp;
        actualRank = GetRankFromExp().rank;
        UpdatePercent();
        ActualizeBadge();
        RefreshRankExpText();
        RefreshSummaryUI();
        RankData nextRank = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        if (finalExp >= nextRank.reqXP) //means we start unlocked at max, so we update progress bar UI
        {
            rankExpText.transform.localScale = Vector3.one * 0.85f;
            // Shows the localized rank-up title at 0.85 scale instead of the counter;
            // RefreshRankExpText puts the scale back to one.
            rankExpText.text = ScriptLocalization.Get("rankUpTitle");
        }
        else
        {
            rankExpText.transform.localScale = Vector3.one;
        }
        // Started on GameSettings.Instance, so StopAllCoroutines on this component does not stop
        // it.
        GameSettings.Instance.StartCoroutine(IE_FixWidth());
    }
    IEnumerator IE_FixWidth()
    {
        yield return null;
        for(int i=0; i< horizontalGroups.Length; i++)
        {
        }
    }
    /// <summary>
    /// Shows exp gained inside the current rank over that rank's step, e.g. reqXP 100, actualExp
    /// 137.6, next rankStep 50 gives "37/50" after FormatToCurrency.
    /// </summary>
    void RefreshRankExpText()
    {
        int actualD = Mathf.FloorToInt(actualExp);
        RankData rankData = GameSettings.Instance.GetRankDataFromExp(actualExp);
        RankData nextRankData = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        rankExpText.text = Functions.FormatToCurrency(actualD - rankData.reqXP) + "/" + Functions.FormatToCurrency(nextRankData.rankStep);
        rankExpText.transform.localScale = Vector3.one;
    }
    /// <summary>
    /// Fills the summary panel from the displayed value, but the "remaining" figure subtracts the
    /// stored playerData.exp from the next rank's reqXP.
    /// </summary>
    void RefreshSummaryUI()
    {
        RankData rank = GetRankFromExp();
        summaryRankText.text = rank.rank.ToString();
        int finalD = GameSettings.Instance.playerData.exp;
        int nextDataReq = GameSettings.Instance.GetNextRankDataFromExp(actualExp).reqXP;
        summaryExpRange.text = Functions.FormatToCurrency(Mathf.FloorToInt(actualExp)) ;
        summaryNextRankExp.text = Functions.FormatToCurrency(nextDataReq - GameSettings.Instance.playerData.exp);

        RankData rankGained = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        // The gem row appears only when the next-rank lookup returns a different rank that grants
        // gems.
        if (rankGained.gems > 0 && rank.rank != rankGained.rank)
        {
            summaryRewards[0].SetActive(true); //gems
            summaryGemsText.text = rankGained.gems.ToString();
        }
        else
        {
            summaryRewards[0].SetActive(false); //gems
        }
        // The third row appears when the next rank grants neither gems nor a key refill, or when
        // the lookup returns the same rank.
        if ((rankGained.gems == 0 && rankGained.refillKeys == false) || rank.rank == rankGained.rank)
        {
            summaryRewards[2].SetActive(true);
        }else
        {
            summaryRewards[2].SetActive(false);
        }
    }
    void Update()
    {
        if (!canUpdate)
        {
            // Reset runs only once, while a progress effect is still held; after that the handle
            // is null and Update just returns.
            if (progressEffect != null)
            {
                StopAllCoroutines();
                progressEffect = null;
                ResetRankScalePos();
            }
            return;
        }
        // A new animation starts only when the floored displayed value differs from the target and
        // no effect is running.
        if(Mathf.FloorToInt(actualExp) != finalExp && progressEffect == null)
        {
            finalExp = GameSettings.Instance.playerData.exp;
            // Large gaps snap instead of animating, e.g. displayed rank 3 and target rank 6 differ
            // by 3, so the bar jumps, saves lastActualExp and refreshes, with no rank-up animation
            // or reward request.
            if((actualExp == 0 && GameSettings.Instance.GetRankDataFromExp(finalExp).rank >  2) || (Mathf.Abs(GameSettings.Instance.GetRankDataFromExp(finalExp).rank - GameSettings.Instance.GetRankDataFromExp(actualExp).rank) > 2))
            {
                actualExp = finalExp;
                actualRank = GetRankFromExp().rank;
                GameSettings.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                UpdatePercent();
                ActualizeBadge();
                RefreshRankExpText();
                RefreshSummaryUI();
                return;
            }
            else
            {
                ExpChanged(); //normal case
            }
        }
        if (summaryShowing)
        {
            // Counts down the auto-close timer while the summary is open.
            summaryT -= Time.deltaTime;
            if(summaryT <= 0f)
            {
                summaryT = 0f;
                summaryShowing = false;
                // Reverses only when the tween is heading forward or stopped, so a close already
                // in progress is not restarted.
                if(summaryScale.isMovingForward || !summaryScale.isRunning)
                    summaryScale.PlayReverse(true);
            }
        }        
    }
    //Debug ranks
    [ContextMenu("AddExp")]
    void AddExp() {
        // Starts the progress coroutine directly, skipping Update's snap check.
        GameSettings.Instance.playerData.exp += 2;
        ExpChanged();
    }
    void CalculateStep() {
        RankData nextRank = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        // Fills toward the nearer of the target and the next rank's reqXP, e.g. actualExp 100,
        // finalExp 180, reqXP 150, duration 0.5, deltaTime 0.02 gives (150-100)/0.5*0.02 = 2 per
        // frame, 25 frames; the step is fixed per frame, so lower frame rates take longer.
        step = (Mathf.Min(finalExp, nextRank.reqXP) - actualExp) / duration * Time.deltaTime;
    }
    public void ExpChanged() {
        finalExp = GameSettings.Instance.playerData.exp;
        CalculateStep();
        // Keeping the handle stops Update from starting another progress effect while this one
        // runs.
        progressEffect = StartCoroutine(IE_Progress());
    }
    private void OnEnable()
    {
        // Hides the rank-up particles until IE_BadgeScale turns them on.
        rankUpParticles.gameObject.SetActive(false);
    }
    private void OnDisable()
    {
        if(progressEffect != null)
            StopCoroutine(progressEffect);
        // Clearing the handle lets Update start the progress again after re-enabling.
        progressEffect = null;
        ResetRankScalePos();
    }
    IEnumerator IE_Progress()
    {
        for (int i = 0; i < 5; i++) //5 frame delay
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f, true);
        // By operator precedence, the three screen checks join with AND, then OR with the popup
        // and tutorial checks; aborting clears the handle, so Update retries on later frames
        // because the exp still differs.
        if (UIScreenController.Instance != null && UIScreenController.Instance.currentScreen != null && UIScreenController.Instance.currentScreen.screenType != UIScreenType.WorldMap && UIScreenController.Instance.currentScreen.screenType != UIScreenType.UnitSelection && UIScreenController.Instance.currentScreen.screenType != UIScreenType.Main || PopupManager.Instance.GetActualPopup != null || PopupManager.Instance.IsShowingPopUp || (tutorialManager != null && tutorialManager.isActive))
        {
            progressEffect = null;
            yield break;
        }
        // Compares the target's rank with the displayed value's rank to choose the rank-up path.
        if (GameSettings.Instance.GetRankDataFromExp(finalExp).rank != GetRankFromExp().rank)
        {
            //rank up
            yield return StartCoroutine(IE_RankUp());
        }
        else
        {
            while (true) {
                actualExp += step;
                // Saved every frame so an interrupted fill resumes from the last shown value.
                GameSettings.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                bool shouldStop = false;
                if (actualExp > finalExp) {
                    actualExp = finalExp;
                    GameSettings.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                    shouldStop = true;
                }
                UpdatePercent();
                RefreshRankExpText();
                RefreshSummaryUI();
                yield return null;

                // Breaking after the yield shows the clamped final value for one frame.
                if(shouldStop)
                {
                    break;
                
                }

            }
        }
        // Clearing the handle lets Update react to exp that changed during the effect.
        progressEffect = null;
    }
    IEnumerator IE_RankUp() {
        canShowSummary = false;
        if (summaryShowing)
        {
            ShowHideSummary();
        }
        // Rank-up sequence: close the summary, play the move tween, fade the dim background in,
        // fill across boundaries, then reverse everything.
        moveTween.PlayForward(true);
        float startAlpha = 0f;
        // Dim background reaches 165 of 255 alpha over 0.05 s.
        float targetAlpha = 165f/255f;

        Vector3 wholeFromScale = Vector3.one;
        Vector3 wholeToScale = Vector3.one;
        float duration = 0.05f;
        float t = 0f;
        while(t < duration)
        {
            Color bgColor = dimmBG.color;
            bgColor.a = Mathf.Lerp(startAlpha, targetAlpha, t / duration);
            dimmBG.color = bgColor;
            transform.localScale = Vector3.Lerp(wholeFromScale, wholeToScale, t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        //finish expbar
        yield return StartCoroutine(IE_RankUpProgress());

        yield return new WaitForSeconds(0.01f, true);
        moveTween.PlayReverse(true);
        rankUpTextTransform.localScale = Vector3.zero;
        duration = 0.05f;
        // Counting t down from duration fades the alpha back toward zero; the image is then
        // disabled in case the last frame left some alpha.
        t = duration;
        while (t > 0f)
        {
            Color bgColor = dimmBG.color;
            bgColor.a = Mathf.Lerp(startAlpha, targetAlpha, t / duration);
            dimmBG.color = bgColor;

            transform.localScale = Vector3.Lerp(wholeFromScale, wholeToScale, t / duration);
            t -= Time.deltaTime;
            yield return null;
        }
        transform.localScale = wholeFromScale;
        dimmBG.enabled = false;
        // Persists the saved displayed value and other data once the whole rank-up has played.
        GameSettings.Instance.SaveAll();
        canShowSummary = true;
    }

    void ResetRankScalePos()
    {
        // Brings the visuals back to rest when effects are cut short by OnDisable or by Update
        // while canUpdate is false; canShowSummary is restored because the IE_RankUp that would
        // restore it was stopped.
        rankUpTextTransform.localScale = Vector3.zero;
        FinalizePosition();
        moveTween.ResetToStart();
        Functions.SetColorAlpha(dimmBG, 0f);
        dimmBG.enabled = false;
        transform.localScale = Vector3.one;
        canShowSummary = true;
    }
    /// <summary>
    /// Unlike IE_Progress, this keeps filling across rank boundaries; because CalculateStep caps at
    /// the next reqXP, the step is recomputed after each crossing, e.g. from 140 to 230 with
    /// thresholds 150 and 200 the targets are 150, then 200, then 230.
    /// </summary>
    IEnumerator IE_RankUpProgress()
    {
        while (true)
        {
            actualExp += step;
            GameSettings.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
            bool shouldStop = false;
            if (actualExp >= finalExp)
            {
                actualExp = finalExp;
                GameSettings.Instance.saveData.lastActualExp = Mathf.FloorToInt(actualExp);
                shouldStop = true;
            }
            UpdatePercent();
            RefreshRankExpText();
            RefreshSummaryUI();
            int nextRank = GetRankFromExp().rank;
            if (actualRank != nextRank)
            {
                // The reward request runs on GameSettings alongside the badge animation;
                // IE_BadgeScale waits for its waitingForRankReward flag.
                GameSettings.Instance.StartCoroutine(DatabaseHandler.Instance.IE_RequestRankUpReward(nextRank));
                actualRank = nextRank;
                yield return StartCoroutine(IE_BadgeScale());
                CalculateStep();
            }
            if (shouldStop)
                yield break;
            yield return null;
        }
        
    }
    IEnumerator IE_BadgeScale()
    {
        // Swaps the badge from the previous to the new rank object, pops the rank-up text along
        // its curve, plays particles and sound, waits for the reward request, then shows any gem
        // reward.
        Rank oldRank = rankBadge.GetPrevLocalRank();
        Rank newRank = rankBadge.GetLocalRank();
        float duration = 0.05f;
        float t = 0f;
        Vector3 badgeFromScale = Vector3.one;
        Vector3 badgeToScale = Vector3.one;
        while (t <= duration)
        {
            newRank.transform.localScale = Vector3.Lerp(badgeFromScale, badgeToScale, t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        yield return new WaitForSeconds(0.01f, true);
        duration = 0.05f;
        t = 0f;
        while (t < duration) {
            rankUpTextTransform.localScale = Vector3.one * rankUpTextScaleCurve.Evaluate(t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        rankUpTextTransform.localScale = Vector3.one;

        oldRank.gameObject.SetActive(false);
        newRank.gameObject.SetActive(true);

        newRank.SetRankText(GetRankFromExp().rank);

        rankUpParticles.gameObject.SetActive(true);
        rankUpParticles.Play();
        // The sound plays only when both audio singletons exist.
        if (AudioManager.Instance != null)
        {
            if (AudioMenu.Instance != null)
            {
                AudioManager.Instance.PlayEffectDelayed(AudioMenu.Instance.championshipWin, 0.4f);
            }
        }
        //Wait for get reward popup dismiss
        yield return new WaitForSeconds(0.15f, true);
        // Polls every frame until DatabaseHandler clears its flag.
        while (DatabaseHandler.Instance.waitingForRankReward)
        {
            yield return null;
        }
        // Gems come from the rank record GetPrevRankDataFromExp returns for the current value; the
        // gem counter pauses 1.2 s while the icon pops and particles fly to gemsTarget.
        if(GameSettings.Instance.GetPrevRankDataFromExp(actualExp).gems > 0)
        {
            CurrencyBar.Instance.PauseGemsUpdate(1.2f);
            yield return GameSettings.Instance.StartCoroutine(IE_ShowRewardContainerEffect(rewardSprites[1], gemsColor, GameSettings.Instance.GetPrevRankDataFromExp(actualExp).gems));
            yield return rewardEffect.Play(RewardEffectType.gem, gemsTarget, new Afterscreen.Shake(), ()=>AudioManager.Instance.PlayEffect(AudioMenu.Instance.coinCollect), new ParticleSystem.MinMaxCurve(45f, 50f));
            rewardIconContainer.localScale = Vector3.zero;
        }
        yield return new WaitForSeconds(0.1f, true);
        t = duration;
        while (t > 0f)
        {
            newRank.transform.localScale = Vector3.Lerp(badgeFromScale, badgeToScale, t / duration);
            t -= Time.deltaTime;
            yield return null;
        }
    }
    /// <summary>
    /// Sets icon, colour and "+amount" text, then grows the shared reward container along
    /// rankUpTextScaleCurve for 0.35 s; both the gem reward and the XP effect use this same
    /// container.
    /// </summary>
    IEnumerator IE_ShowRewardContainerEffect(Sprite currencyIcon, Color textColor, int rewardAmount)
    {
        float duration = 0.35f;
        float t = 0f;
        rewardIconImage.sprite = currencyIcon;
        rewardText.color = textColor;
        rewardText.text = "+" + rewardAmount;
        while (t < duration)
        {
            rewardIconContainer.localScale = Vector3.one * rankUpTextScaleCurve.Evaluate(t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        rewardIconContainer.localScale = Vector3.one;
    }
    public void AddXPEffect(int xpGain)
    {
        // Runs on GameSettings.Instance, so stopping this component's coroutines does not stop it.
        GameSettings.Instance.StartCoroutine(IE_AddXPEffect(xpGain)); 
    }
    IEnumerator IE_AddXPEffect(int xpGain)
    {
        Vector3 originalPosition = rewardEffect.transform.position;
        Vector3 originalScale = rewardEffect.transform.localScale;
        // Centres the effect in world space at the screen middle with z forced to 0.
        Vector3 pos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f));
        pos.z = 0;
        rewardEffect.transform.position = pos;
        rewardEffect.transform.localScale = Vector3.one;
        rewardIconBG.enabled = true;
        yield return GameSettings.Instance.StartCoroutine(IE_ShowRewardContainerEffect(rewardSprites[3], Color.white, xpGain));
        yield return rewardEffect.Play(RewardEffectType.exp, rankBadge.transform, new Afterscreen.Shake(), () => AudioManager.Instance.PlayEffect(AudioMenu.Instance.coinCollect), new ParticleSystem.MinMaxCurve(45f, 50f));
        float duration = 0.35f;
        // Plays the curve backwards, t going from 1 to 0 at 1/0.35 per second, to shrink the
        // container.
        float t = 1f;
        while (t > 0f)
        {
            rewardIconContainer.localScale = Vector3.one * rankUpTextScaleCurve.Evaluate(t);
            t -= Time.deltaTime / duration;
            if (t <= 0)
                break;
            yield return null;
        }
        rewardIconBG.enabled = false;
        rewardEffect.transform.position = originalPosition;
        rewardEffect.transform.localScale = originalScale;
        rewardIconContainer.localScale = Vector3.zero;
        // Restores the effect's original position and scale, then lets Update resume animating
        // toward the new exp.
        canUpdate = true;
    }
    void FinalizePosition()
    {
    }
    public void ActualizeBadge()
    {
        // Jumps the badge to the displayed value's rank without animation.
        rankBadge.InstantUpdateBadgeUI(actualExp);
        rankBadge.GetLocalRank().transform.localScale = Vector3.one;
    }
    public void UpdatePercent()
    {
        float percent = GetExpPercent();
        progressImage.fillAmount = percent;
    }
    /// <summary>
    /// Fraction of the current rank's step that has been filled, e.g. reqXP 100, next rankStep 50,
    /// actualExp 125 gives 0.5.
    /// </summary>
    float GetExpPercent()
    {
        RankData nextRank = GameSettings.Instance.GetNextRankDataFromExp(actualExp);
        RankData rankData = GameSettings.Instance.GetRankDataFromExp(actualExp);
        return (actualExp - rankData.reqXP) / nextRank.rankStep;
    }
    RankData GetRankFromExp()
    {
        return GameSettings.Instance.GetRankDataFromExp(actualExp);
    }
    /// <summary>
    /// Seconds left before Update closes the summary.
    /// </summary>
    float summaryT = 0f;
    public void ShowHideSummary()
    {
        // While blocked, only the flag is cleared; no tween plays.
        if (!canShowSummary)
        {
            summaryShowing = false;
            return;
        }
        summaryShowing = !summaryShowing;
        if (summaryShowing)
        {
            // Each opening restarts the full timeout and enables the hide button.
            summaryT = summaryTimeout;
            summaryScale.PlayForward(false);
            summaryRankHideButton.interactable = true;
        }
        else
        {
            summaryScale.PlayReverse(false);
            summaryRankHideButton.interactable = false;
        }
    }
}
