/*
 * Runs the end-of-round screen. ShowAfterScreen moves the canvas onto the second camera and starts
 * IE_Afterscreen. IE_Afterscreen first grants exp for a won normal game, fills the unit card and
 * starts a blur on the main camera. It then plays one step for each reward that is present: coins,
 * gems, card exp, exp progress and challenge score. Each step first lowers the matching text by
 * the reward, then slides the container in, pops a "+N" label and plays a reward effect whose
 * callback counts the text back up to its total. Each step is held in actCoroutine so that
 * SkipActual can stop it. Afterwards the routine counts the game, may fade in a commercial break
 * and wait for the ad, disconnects online games, and returns to the menu.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using UnityStandardAssets.ImageEffects;

public class Afterscreen : MonoBehaviour
{
    // Is using 2nd camera.
    public Shader blurShader;
    /// <summary>
    /// Evaluated for t from 0 to 1 to move the container's x from -1000 to its target in
    /// IE_ContainerUpdate.
    /// </summary>
    public AnimationCurve xCurve;

    public float cardSpeed = 1.8f;
    [HeaderAttribute("GO references")]
    public RectTransform container;
    public GameObject coinsGo, gemsGo, cardsGo, progressBarGo, secondCamera;
    public Canvas canvas;

    [HeaderAttribute("Specific references")]
    public RewardEffectAfterscreen rewardEffect;
    public RewardEffectAfterscreen bonusRewardEffect;
    public Transform rewardEffectPlusContainer, bonusRewardEffectPlusContainer;
    public Text rewardEffectPlusText, bonusRewardEffectPlusText;
    public Image rewardEffectPlusImage, bonusRewardEffectPlusImage;
    public AnimationCurve rewardEffectPlusScale;
    public Color coinsColor, gemsColor;
    public Sprite expSprite;
    public Color expColor;
    public Image coinsIcon;
    public Text coinsText;
    public Image gemsIcon;
    public Text gemsText;
    public Image expIcon;
    public Text expText;
    public Transform expTarget, progressTarget;
    public Image expOkayImage;
    public RankBarAfterscreen rankBar;
    public UnitMenuSettings unitCard;

    public enum AddType
    {
        Card,
        Coins,
        Gems
    }

    [System.Serializable]
    public struct Shake
    {
        public SmoothShake shake;
        public ScalePulseUIObject scale;
    }

    /// <summary>
    /// Each pair is passed to rewardEffect.Play for the icon it targets. gemsShake is also used for
    /// the challenge step.
    /// </summary>
    public Shake coinsShake, gemsShake, expShake;
    [HeaderAttribute("Challenge refs")]
    public Text roundText;
    public Text totalScoreText;
    public GameObject challengeScoreGo;
    public Sprite challengeIconSprite;
    public Transform challengeParticleTarget;

    [HeaderAttribute("commercial break refs")]
    public UnityEngine.UI.Button commercialSkip;
    public GameObject commercialBreakGo;
    public CanvasGroup commercialBreakCanvasGroup;
    /// <summary>
    /// The reward step being awaited. SkipActual stops it and clears the field. The exp-progress
    /// step also sets a stop callback that finalizes the rank bar.
    /// </summary>
    private StoppableCoroutine actCoroutine;
    private bool canGoToMenu;

    public void ShowAfterScreen()
    {
        commercialBreakGo.SetActive(false);
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = secondCamera.GetComponent<Camera>();
        secondCamera.SetActive(true);

        // The skippable ad is requested before the reward sequence, and its readiness is checked
        // again once the sequence ends.
        if (GameSettings.Instance.ShouldShowCommercialBreak() && !AdsController.Instance.IsSkippableAdsReady())
        {
            AdsController.Instance.RequestSkippableVideo();
        }

        // StartCoroutine runs IE_Afterscreen up to its first yield right away. So the exp grant,
        // the unit card setup and prevExp all happen before ResetUnits on the next line.
        StartCoroutine(IE_Afterscreen());
        UnitManager.Instance.ResetUnits();
        ObstacleManager.Instance.StopSpawning();
    }

    IEnumerator IE_Afterscreen()
    {
        // A draw or a loss on wins, a challenge game or a boss fight grants no exp here.
        if (!GameSettings.Instance.isChallengeGame && !GameController.Instance.IsBossFight && GameSettings.Instance.lastBattleResults.myWins > GameSettings.Instance.lastBattleResults.opponentWins)
        {
            GameSettings.Instance.AddExp();
        }

        var gdcd = GameSettings.Instance.dropCollectedData;
        if (GameSettings.Instance.selectedUnitUniqueID > -1)
        {
            var unitData = GameSettings.Instance.GetPlayerSelectedUnitData();
            unitCard.Init(unitData, UnitMenuSettings.InitType.afterscreen);

            Functions.SetLayerRecursive(unitCard.transform, 5);

            unitCard.levelText.text = unitData.Level.ToString();

            if (unitCard.unitData.unitRarity == Rarity.Common)
            {
                unitCard.rarityText.text = ScriptLocalization.Get("rarityCommon");
            }
            else if (unitCard.unitData.unitRarity == Rarity.Rare)
            {
                unitCard.rarityText.text = ScriptLocalization.Get("rarityRare");
            }
            else
            {
                unitCard.rarityText.text = ScriptLocalization.Get("rarityEpic");
            }
        }

        // When DatabaseHandler.waitingForAddDropData is set, the current exp is used as it is.
        // Otherwise the round's collected and bonus exp are subtracted: exp 150 with 30 collected
        // and 10 bonus gives 110.
        int prevExp = DatabaseHandler.Instance.waitingForAddDropData ? unitCard.unitData.exp : (unitCard.unitData.exp - (gdcd.expCollected + gdcd.expBonus));

        StartCoroutine(IE_BlurUpdate());

        // The texts start at the current totals. InitRewardCountUp then lowers them by the reward
        // so that the count-up ends on the total. For example, 500 coins with 120 collected shows
        // 380 and counts up to 500.
        coinsText.text = Functions.FormatToCurrency(GameSettings.Instance.playerData.coins);
        gemsText.text = Functions.FormatToCurrency(GameSettings.Instance.playerData.gems);

        yield return null;

        if (gdcd.coinsCollected > 0)
        {
            InitRewardCountUp(coinsText, GameSettings.Instance.playerData.coins.ToString(), gdcd.coinsCollected);
            actCoroutine = Functions.StartCoroutineEx(this, IE_ContainerUpdate(RewardEffectType.coin, gdcd.coinsCollected));
            yield return actCoroutine.WaitFor();
        }

        if (gdcd.diamonsCollected > 0)
        {
            InitRewardCountUp(gemsText, GameSettings.Instance.playerData.gems.ToString(), gdcd.diamonsCollected);
            actCoroutine = Functions.StartCoroutineEx(this, IE_ContainerUpdate(RewardEffectType.gem, gdcd.diamonsCollected));
            yield return actCoroutine.WaitFor();
        }

        if (GameSettings.Instance.selectedUnitUniqueID > -1)
        {
            // The card-exp step runs only while prevExp is below the next level's required exp. It
            // receives expCollected only, because the bonus is read from dropCollectedData inside
            // the step.
            if ((gdcd.expCollected > 0 || gdcd.expBonus > 0) && prevExp < unitCard.unitData.GetNextLevelData().requiredExp)
            {
                // expText holds "current/required". Spaces are removed so that both parts parse as
                // integers.
                InitRewardCountUp(expText, expText.text.Replace(" ", string.Empty), (gdcd.expBonus + gdcd.expCollected), true);
                actCoroutine = Functions.StartCoroutineEx(this, IE_ContainerUpdate(RewardEffectType.exp, gdcd.expCollected));
                yield return actCoroutine.WaitFor();
            }
        }

        if ((gdcd.expCollected > 0 || gdcd.expBonus > 0))
        {
            InitRewardCountUp(expText, expText.text.Replace(" ", string.Empty), (gdcd.expBonus + gdcd.expCollected), true);
            actCoroutine = Functions.StartCoroutineEx(this, IE_ContainerUpdate(RewardEffectType.expProgress, gdcd.expCollected));
            // Runs if this step is stopped through SkipActual, so the rank bar still reaches its
            // final state.
            actCoroutine.OnStopCallback = () =>
            {
                rankBar.FinalizeAll();
            };
            yield return actCoroutine.WaitFor();
        }

        // && binds tighter than ||, so this reads as (challenge game with no players) or (no
        // challenge data). A null challengesData clears the flag in either case.
        if (GameSettings.Instance.isChallengeGame && GameSettings.Instance.challengeGameData.players == null || GameSettings.Instance.challengesData == null)
        {
            GameSettings.Instance.isChallengeGame = false;
        }

        if (GameSettings.Instance.isChallengeGame)
        {
            int roundScore = GameSettings.Instance.challengeGameData.ChallengeRoundResult;
            // The start score is the stored total plus this round, and the count-up first lowers
            // it by the round. A total of 40 with a round of 15 gives 55, which is shown as 40 and
            // counts up to 55.
            int startScore = GameSettings.Instance.GetChallengeData(GameSettings.Instance.challengeGameData.challengeType).GetMyPlayerData().GetTotalScore() + roundScore;

            InitRewardCountUp(totalScoreText, startScore.ToString(), roundScore);
            actCoroutine = Functions.StartCoroutineEx(this, IE_ContainerUpdate(RewardEffectType.challenge, roundScore));
            yield return actCoroutine.WaitFor();
        }
        yield return new WaitForSeconds(0.45f, false);

        GameSettings.Instance.saveData.gamesPlayed++;

        if (GameSettings.Instance.ShouldShowCommercialBreak() && AdsController.Instance.IsSkippableAdsReady())
        {
            // Fades in the break panel and shows the ad. The loop below then checks isAdShowing
            // once per frame and continues when it becomes false.
            yield return StartCoroutine(IE_ShowCommercialBreak());

            while (GameSettings.Instance.isAdShowing)
            {
                yield return new WaitForEndOfFrame();
            }

            commercialBreakGo.SetActive(false);
            commercialBreakCanvasGroup.alpha = 0;
        }

        if (GameSettings.Instance.isOnlineMultiplayerGame)
        {
            PhotonController.Instance.Disconnect();
        }

        // Invoked by name, so the string must match the GoToMenu method.
        Invoke("GoToMenu", 0.5f);
    }

    private void GoToMenu()
    {
        GameController.Instance.GoToMenu();
    }

    /// <summary>
    /// An inspector context-menu entry that clears isAdShowing by hand, which releases the wait
    /// loop in IE_Afterscreen.
    /// </summary>
    [UnityEngine.ContextMenu("SetISAdShowing FALSE")]
    private void SetIsAdShowingFalseDEBUG()
    {
        GameSettings.Instance.isAdShowing = false;
    }

    /// <summary>
    /// Alpha rises 1.3 per second, so the fade takes about 0.77 s. Alpha is then set to exactly 1,
    /// followed by a 1.2 s wait before the ad is shown. The skip button is enabled one frame after
    /// the ad call.
    /// </summary>
    private IEnumerator IE_ShowCommercialBreak()
    {
        commercialBreakGo.SetActive(true);
        commercialBreakCanvasGroup.alpha = 0;
        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime * 1.3f;
            commercialBreakCanvasGroup.alpha = t;
            yield return new WaitForEndOfFrame();
        }
        commercialBreakCanvasGroup.alpha = 1;

        yield return new WaitForSeconds(1.2f, true);

        AdsController.Instance.ShowCommercialBreakAd();

        yield return new WaitForEndOfFrame();
        commercialSkip.interactable = true;
    }

    /// <summary>
    /// The container slides from x = -1000 to -250, or to 0 for the challenge step. t advances by
    /// cardSpeed per second, so at 1.8 the slide lasts about 0.56 s. Only the panel for the given
    /// type is turned on. The "+count" label then pops, and the reward effect is awaited; its
    /// callback starts the count-up.
    /// </summary>
    private IEnumerator IE_ContainerUpdate(RewardEffectType type, int count)
    {
        RectTransform rt = container;
        Vector2 pos = rt.anchoredPosition;
        float fromX = -1000f;
        float toX = -250f;

        if (type == RewardEffectType.challenge)
        {
            toX = 0f;

            // The round number is the count of scores already stored plus one.
            roundText.text = string.Format(ScriptLocalization.Get("challengesRoundTitle"), (GameSettings.Instance.GetChallengeData(GameSettings.Instance.challengeGameData.challengeType).GetMyPlayerData().scores.Count + 1).ToString());
        }

        float t = 0f;
        pos.x = Functions.UnclampedLerp(fromX, toX, xCurve.Evaluate(t));
        rt.anchoredPosition = pos;

        if (type == RewardEffectType.coin)
        {
            coinsGo.SetActive(true);
            gemsGo.SetActive(false);
            cardsGo.SetActive(false);
            progressBarGo.SetActive(false);
        }
        else if (type == RewardEffectType.gem)
        {
            coinsGo.SetActive(false);
            gemsGo.SetActive(true);
            cardsGo.SetActive(false);
            progressBarGo.SetActive(false);
        }
        else if (type == RewardEffectType.exp)
        {
            coinsGo.SetActive(false);
            gemsGo.SetActive(false);
            cardsGo.SetActive(true);
            progressBarGo.SetActive(false);
            expOkayImage.transform.localScale = Vector3.zero;
        }
        else if (type == RewardEffectType.expProgress)
        {
            coinsGo.SetActive(false);
            gemsGo.SetActive(false);
            cardsGo.SetActive(false);
            progressBarGo.SetActive(true);
        }
        else if (type == RewardEffectType.challenge)
        {
            coinsGo.SetActive(false);
            gemsGo.SetActive(false);
            cardsGo.SetActive(false);
            progressBarGo.SetActive(false);
            challengeScoreGo.SetActive(true);
        }

        AudioManager.Instance.PlayEffect(AudioGame.Instance.afterscreenSwoosh);

        while (t <= 1f)
        {
            pos.x = Functions.UnclampedLerp(fromX, toX, xCurve.Evaluate(t));
            t += Time.deltaTime * cardSpeed;
            rt.anchoredPosition = pos;
            yield return null;
        }

        if (type == RewardEffectType.coin)
        {
            rewardEffect.transform.SetParent(coinsText.transform, true);
            yield return StartCoroutine(IE_UpdateCurrencyText(type, count));
            yield return rewardEffect.Play(type, coinsIcon.transform, coinsShake,
                delegate
                {
                    StartRewardCountUp(coinsText, coinsText.text.Replace(" ", string.Empty), count);
                });
        }
        else if (type == RewardEffectType.gem)
        {
            rewardEffect.transform.SetParent(gemsText.transform, true);
            yield return StartCoroutine(IE_UpdateCurrencyText(type, count));
            // The effect is parented to the gem text and its callback counts up gemsText.
            yield return rewardEffect.Play(type, coinsIcon.transform, gemsShake,
                delegate
                {
                    StartRewardCountUp(gemsText, gemsText.text.Replace(" ", string.Empty), count);
                });
        }
        else if (type == RewardEffectType.exp)
        {
            rewardEffect.transform.SetParent(expTarget, true);

            // With bonus exp, the bonus "+N" label is shown at full scale beside the main label.
            if (GameSettings.Instance.dropCollectedData.expBonus > 0)
            {
                bonusRewardEffectPlusContainer.localScale = Vector3.one;
                int bonus = GameSettings.Instance.dropCollectedData.expBonus;
                bonusRewardEffectPlusText.text = "+" + bonus;
            }

            yield return StartCoroutine(IE_UpdateCurrencyText(type, count));

            if (GameSettings.Instance.dropCollectedData.expBonus > 0)
            {
                // Not awaited, so the bonus effect plays alongside the main effect that follows.
                bonusRewardEffect.Play(type, expTarget, expShake, null);
            }

            yield return rewardEffect.Play(type, expTarget, expShake,
                delegate
                {
                    // Counts up by collected plus bonus, matching the amount InitRewardCountUp
                    // took off in IE_Afterscreen. It then checks whether the okay image should
                    // appear.
                    StartRewardCountUp(expText, expText.text.Replace(" ", string.Empty), count + GameSettings.Instance.dropCollectedData.expBonus, true);
                    StartCoroutine(StartCheckOkayImage(count));
                });
        }
        else if (type == RewardEffectType.expProgress)
        {
            rewardEffect.transform.SetParent(rankBar.transform, true);

            if (GameSettings.Instance.dropCollectedData.expBonus > 0)
            {
                bonusRewardEffectPlusContainer.localScale = Vector3.one;
                int bonus = GameSettings.Instance.dropCollectedData.expBonus;
                bonusRewardEffectPlusText.text = "+" + bonus;
            }

            yield return StartCoroutine(IE_UpdateCurrencyText(type, count));

            if (GameSettings.Instance.dropCollectedData.expBonus > 0)
            {
                bonusRewardEffect.Play(type, progressTarget, expShake, null);
            }

            yield return rewardEffect.Play(type, progressTarget, expShake,
                delegate
                {
                    // The rank bar's own progress animation starts only when the effect reaches
                    // progressTarget.
                    rankBar.StartProgressUpdate();
                    AudioManager.Instance.PlayEffect(AudioGame.Instance.coinLoop);
                });
        }
		else if (type == RewardEffectType.challenge)
		{
            rewardEffect.transform.SetParent(challengeScoreGo.transform, true);

            RectTransform reRT = rewardEffect.GetComponent<RectTransform>();
            Vector2 anchoredPos = reRT.anchoredPosition;
            // Fixed x offset of the effect within the challenge score object.
            anchoredPos.x = 80f;
            reRT.anchoredPosition = anchoredPos;
            yield return StartCoroutine(IE_UpdateCurrencyText(type, count));
            yield return rewardEffect.Play(type, challengeParticleTarget, gemsShake,
                delegate
                {
                    StartRewardCountUp(totalScoreText, totalScoreText.text.Replace(" ", string.Empty), count);
                });
        }
    }

    private IEnumerator StartCheckOkayImage(int count)
    {
        // The okay image pops in only when the card's cards plus count reach the next level's
        // requiredCards. For example, 8 cards plus 3 reaches a requirement of 10.
        if (unitCard.unitData.cards + count >= unitCard.unitData.GetNextLevelData().requiredCards)
        {
            float t = 0f;
            float dur = 0.5f;

            while (t < dur)
            {
                t += Time.deltaTime;
                // The clamp makes the final frame evaluate the curve at exactly t/dur = 1. The
                // result is then scaled to 1.2.
                t = Mathf.Clamp(t, 0f, dur);
                float s = rewardEffectPlusScale.Evaluate(t / dur) * 1.2f;
                expOkayImage.transform.localScale = new Vector3(s, s, s);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    private void StartRewardCountUp(Text text, string startValue, float countToAdd, bool isExp = false)
    {
        StartCoroutine(IE_RewardCountUp(text, startValue, countToAdd, isExp));
    }

    /// <summary>
    /// Lowers the shown value by the reward, floored at 0, so that IE_RewardCountUp can count back
    /// up. For exp the text is "current/required": "120/200" with 30 becomes "90/200". Otherwise
    /// "500" with 120 becomes "380".
    /// </summary>
    private void InitRewardCountUp(Text text, string startValue, float countToAdd, bool isExp = false)
    {
        float sv = 0;
        string rs = string.Empty;
        if (isExp)
        {
            string[] split = startValue.Split('/');
            sv = int.Parse(split[0]);
            rs = Functions.FormatToCurrency(int.Parse(split[1]));
        }
        else
        {
            sv = int.Parse(startValue);
        }

        sv = Mathf.Max(0, sv - countToAdd);

        if (isExp)
        {
            text.text = Functions.FormatToCurrency(sv) + "/" + rs;
        }
        else
        {
            text.text = Functions.FormatToCurrency(sv);
        }
    }

    /// <summary>
    /// Parses the text's current value, which has already been lowered by InitRewardCountUp, and
    /// lerps it to that value plus countToAdd. t rises 2 per second, so this takes about 0.5 s.
    /// When Functions.IsInRange(actualValue, newValue, 1) holds, the value jumps to the target and
    /// the loop ends. For example, 380 plus 120 counts up to 500.
    /// </summary>
    private IEnumerator IE_RewardCountUp(Text text, string startValue, float countToAdd, bool isExp = false)
    {
        float oldValue = 0f;
        string rightSide = string.Empty;
        float requiredValue = 0f;
        if (isExp)
        {
            string[] split = startValue.Split('/');
            oldValue = int.Parse(split[0]);
            rightSide = Functions.FormatToCurrency(int.Parse(split[1]));
            // Parses the unformatted right side to a number; requiredValue is not read
            // afterwards.
            requiredValue = int.Parse(split[1]);
        }
        else
        {
            oldValue = int.Parse(startValue);
        }

        float newValue = oldValue + countToAdd;
        float actualValue = oldValue;

        float t = 0f;
        float lerpSpeed = 2f;

        AudioManager.Instance.PlayEffect(AudioGame.Instance.coinLoop);

        while (t < 1f)
        {
            actualValue = Mathf.Lerp(oldValue, newValue, t);
            t += Time.deltaTime * lerpSpeed;
            if (Functions.IsInRange(actualValue, (int)newValue, 1))
            {
                actualValue = newValue;
                t = 1f;
            }

            if (isExp)
            {
                float m = 0.2f;
                // Min(t, m)/m goes from 0 to 1 while t runs from 0 to 0.2. The text therefore
                // grows to 1.15 scale in roughly the first 0.1 s, then holds.
                text.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.15f, Mathf.Min(t, m) / m);
                text.text = Functions.FormatToCurrency(actualValue) + "/" + rightSide;
            }
            else
            {
                text.text = Functions.FormatToCurrency(actualValue);
            }
            yield return null;
        }

        if (isExp)
        {
            // The exact target is written after the loop, and the exp text shrinks back from 1.15
            // to 1 over 0.2 s.
            text.text = Functions.FormatToCurrency(newValue) + "/" + rightSide;

            t = 0f;
            while (t < 0.2f)
            {
                text.transform.localScale = Vector3.one * Mathf.Lerp(1.15f, 1f, t / 0.2f);
                t += Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            text.text = Functions.FormatToCurrency(newValue);
        }
    }

    /// <summary>
    /// Sets the "+N" label's color and sprite for the type. Exp and exp progress both use the last
    /// branch, which also styles the bonus label. It then scales the label container along
    /// rewardEffectPlusScale over 0.4 s; the last frame can evaluate the curve slightly past 1.
    /// </summary>
    private IEnumerator IE_UpdateCurrencyText(RewardEffectType type, int count)
    {
        if (type == RewardEffectType.coin)
        {
            rewardEffectPlusText.color = coinsColor;
            rewardEffectPlusImage.sprite = rewardEffect.coinSprite;
        }
        else if (type == RewardEffectType.gem)
        {
            rewardEffectPlusText.color = gemsColor;
            rewardEffectPlusImage.sprite = rewardEffect.gemSprite;
        }
		else if (type == RewardEffectType.challenge)
		{
            rewardEffectPlusText.color = new Color(244f / 255f, 121f / 255f, 32f / 255f);
            rewardEffectPlusImage.sprite = challengeIconSprite;
        }
        else
        {
            rewardEffectPlusText.color = expColor;
            rewardEffectPlusImage.sprite = expSprite;
            bonusRewardEffectPlusText.color = expColor;
            bonusRewardEffectPlusImage.sprite = expSprite;
        }

        float duration =	 0.4f;
        float t = 0f;
        rewardEffectPlusText.text = "+" + count;
        while (t < duration)
        {
            t += Time.deltaTime;
            float scale = rewardEffectPlusScale.Evaluate(t / duration);
            rewardEffectPlusContainer.transform.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
    }

    /// <summary>
    /// Adds a Blur component to the main camera each time it runs. Iterations climb from 0 to 6
    /// with a 0.04 s wait between steps.
    /// </summary>
    private IEnumerator IE_BlurUpdate()
    {
        Blur blur = UnityEngine.Camera.main.gameObject.AddComponent<Blur>();
        blur.iterations = 0;
        blur.blurSpread = 0.5f;
        blur.blurShader = blurShader;
        blur.enabled = true;

        yield return new WaitForSeconds(0.04f, true);

        while (blur.iterations < 6)
        {
            blur.iterations++;
            yield return new WaitForSeconds(0.04f, true);
        }
    }

    /// <summary>
    /// Ends only the reward step currently awaited. For the exp-progress step, its stop callback
    /// finalizes the rank bar.
    /// </summary>
    public void SkipActual()
    {
        if (actCoroutine != null)
        {
            actCoroutine.Stop();
            actCoroutine = null;
        }
    }

    public void SkipCommercial()
    {
        // The skip button is disabled at once so that a second press cannot schedule GoToMenu
        // again.
        commercialSkip.interactable = false;
        commercialBreakGo.SetActive(false);
        commercialBreakCanvasGroup.alpha = 0;

        if (GameSettings.Instance.isOnlineMultiplayerGame)
        {
            PhotonController.Instance.Disconnect();
        }

        Invoke("GoToMenu", 0.5f);
    }
}
