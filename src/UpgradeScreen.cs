/*
 * Shows one selected unit's card on the upgrade screen, fills it with the unit's current stats and
 * next-level gains, and handles coin and gem upgrades. Show calls Init, which creates the card,
 * tweens it in from an origin point found in the scene, and then calls SetUpgradeData. Hide calls
 * Cleanup, which destroys the card and that origin point. SetUpgradeData reads the unit from
 * GameSettings again on each call and rewires every button, so it can run again after an upgrade
 * or a combo change. An upgrade runs as a single coroutine guarded by requestUpgradeCoroutine. The
 * combo-unlock and stat animations call SetUpgradeData with waitForAnim so the animated attack and
 * health texts are not overwritten.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeScreen : UIScreen
{
    [Header("References")]
    public RawImage blurImage;
    public RectTransform unitParent;
    public UnitMenuSettings cardPrefab;
    public TextMessageNotSingleton textMessage;
    public Button backButton;

    [Header("Guide")]
    public GameObject goTip;

    /// <summary>
    /// Card created in Init and destroyed in Cleanup; the animation helpers test it before use
    /// because it may already be gone.
    /// </summary>
    private UnitMenuSettings instantiatedUnitCard;
    /// <summary>
    /// Read again from GameSettings in Init, SetUpgradeData and IE_PlayStatsUpgrade;
    /// UpdateGemsPriceText and IE_UpdateGems use whatever instance was stored last.
    /// </summary>
    private UnitData unitData;
    /// <summary>
    /// Set by Show and cleared by Cleanup, so Cleanup destroys originPoint at most once per
    /// showing.
    /// </summary>
    private bool shouldCleanGO;
    /// <summary>
    /// Scene object found by name in Init and reparented under this screen; it is destroyed by
    /// Cleanup or ButtonBack.
    /// </summary>
    private GameObject originPoint;
    /// <summary>
    /// Non-null while an upgrade request is running; Upgrade ignores new clicks until
    /// IE_CheckRequestUpgrade finishes or ResetUpgradeCoroutine clears it.
    /// </summary>
    private Coroutine requestUpgradeCoroutine;

    public UnitMenuSettings InstantiatedUnitCard { get { return instantiatedUnitCard; } }

    public override void Show()
    {
        base.Show();
        // The tip starts hidden; CheckGuide, which SetUpgradeData starts, shows it again only
        // during the guided upgrade step.
        goTip.SetActive(false);
        shouldCleanGO = true;
        Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).areaSelectionGo.SetActive(false);
        Init();
    }

    public override void Hide()
    {
        base.Hide();
        Cleanup();
    }

    private void Init()
    {
        // The unit comes from the slot at activeUnitSelectionIndex; SetUpgradeData reads it again,
        // so both reads see the same selection.
        unitData = Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(Singleton<GameSettings>.Instance.activeUnitSelectionIndex);
        instantiatedUnitCard = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
        // worldPositionStays is false, so the card takes its place from unitParent's local space
        // and not from the Vector3.zero world position it was created at.
        instantiatedUnitCard.transform.SetParent(unitParent, false);
        instantiatedUnitCard.transform.localScale = Vector3.one;
        // The tween moves the card from the origin point to unitParent; the tween's from, to and
        // target must all be set before PlayForward.
        TweenTransform tt = instantiatedUnitCard.GetComponent<TweenTransform>();
        tt.to = unitParent.transform;
        tt.currentObject = instantiatedUnitCard.gameObject;
        tt.currentTransform = instantiatedUnitCard.transform;

        originPoint = GameObject.Find("SelectedUnitOriginPoint");
        // If the origin object is missing, from equals to, so the tween starts and ends at
        // unitParent and the card simply appears in place.
        if (originPoint)
        {
            // The object is reparented with its world position kept, so it stays where it was on
            // screen but now goes away with this screen's cleanup.
            originPoint.transform.SetParent(transform, true);
            tt.from = originPoint.transform;
        }
        else
        {
            tt.from = tt.to;
        }
        tt.PlayForward(true);

        SetUpgradeData();
    }

    /// <summary>
    /// Rebuilds the card's stat texts, combo badges, prices and buttons. When waitForAnim is true,
    /// the attack and health texts are left unchanged so a running IE_PlayStatsUpgrade count is not
    /// overwritten.
    /// </summary>
    public void SetUpgradeData(bool waitForAnim = false)
    {
        unitData = Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(Singleton<GameSettings>.Instance.activeUnitSelectionIndex);
        instantiatedUnitCard.Init(unitData, UnitMenuSettings.InitType.upgradeScreen, false, false);

        // A positive newLevel together with a positive upgradeCompleteTime marks a timed upgrade
        // in progress: Play is hidden and its listeners are left untouched.
        if (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
        {
            instantiatedUnitCard.playButton.gameObject.SetActive(false);
        }
        else
        {
            // Play shows only outside local multiplayer and role mode, and only when no area is
            // selected (selectedArea 0 or below) or the unit belongs to the selected area.
            if ((Singleton<GameSettings>.Instance.selectedArea > 0 && unitData.area != Singleton<GameSettings>.Instance.selectedArea)
                || Singleton<GameSettings>.Instance.isLocalMultiplayerGame || Singleton<GameSettings>.Instance.isInRole)
            {
                instantiatedUnitCard.playButton.gameObject.SetActive(false);
            }
            else
            {
                instantiatedUnitCard.playButton.gameObject.SetActive(true);
            }
            // SetUpgradeData runs many times; clearing first keeps one click from selecting the
            // unit and starting the game once for each earlier call. Listeners run in order:
            // select, start game, sound.
            instantiatedUnitCard.playButton.onClick.RemoveAllListeners();
            UnitSelectionScreen selectionScreen = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
            instantiatedUnitCard.playButton.onClick.AddListener(() => { selectionScreen.SelectUnit(unitData.uniqueID); });
            instantiatedUnitCard.playButton.onClick.AddListener(() => { selectionScreen.GoToGame(); });
            instantiatedUnitCard.playButton.onClick.AddListener(() => { Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay); });
        }

        // Level is 1-based and levelData is 0-based: at Level 3 the current row is levelData[2]
        // and the next row is levelData[3].
        int level = unitData.Level;
        level--;
        UnitLevelData levelData = unitData.levelData[level];
        UnitLevelData nextLevelData;

        // On the last row the next row is the current one, so every difference is zero and no
        // green gain is shown.
        if (level + 1 >= unitData.levelData.Count)
        {
            nextLevelData = levelData;
        }
        else
        {
            nextLevelData = unitData.levelData[level + 1];
        }

        // Stats are shown multiplied by 10 with at most one decimal: damage 1.25 shows as "12.5",
        // and a next-row damage of 1.55 adds a green "+3".
        string stringFormat = "0.#";
        string hex = Functions.ColorToHexString(Color.green);

        if (!waitForAnim)
        {
            // The green rich-text "+gain" is added only when the next row's value is higher;
            // otherwise nothing is appended.
            instantiatedUnitCard.usAttackValue.text = (levelData.damage * 10).ToString(stringFormat)
                + (((nextLevelData.damage - levelData.damage) * 10) > 0 ? ("<color=" + hex + ">+" + ((nextLevelData.damage - levelData.damage) * 10).ToString(stringFormat) + "</color>") : string.Empty);
            instantiatedUnitCard.usHealthValue.text = (levelData.health * 10).ToString(stringFormat)
                + (((nextLevelData.health - levelData.health) * 10) > 0 ? ("<color=" + hex + ">+" + ((nextLevelData.health - levelData.health) * 10).ToString(stringFormat) + "</color>") : string.Empty);
        }

        // Combo damage uses whole numbers ("0"): combo1Dmg 4.6 shows as "46". With no increase, a
        // space and the localized damage label are appended in place of the gain.
        instantiatedUnitCard.usCombo1AttackText.text = (levelData.combo1Dmg * 10).ToString("0")
            + (((nextLevelData.combo1Dmg - levelData.combo1Dmg) * 10) > 0 ? ("<color=" + hex + ">+" + ((nextLevelData.combo1Dmg - levelData.combo1Dmg) * 10).ToString("0") + "</color>") : (" " + ScriptLocalization.Get("statsDmg")));
        instantiatedUnitCard.usCombo2AttackText.text = (levelData.combo2Dmg * 10).ToString("0")
            + (((nextLevelData.combo2Dmg - levelData.combo2Dmg) * 10) > 0 ? ("<color=" + hex + ">+" + ((nextLevelData.combo2Dmg - levelData.combo2Dmg) * 10).ToString("0") + "</color>") : (" " + ScriptLocalization.Get("statsDmg")));
        // Cooldowns are not scaled by 10. The "s" unit comes first in both branches, then either
        // the green gain or the localized cooldown label; a gain shows whenever the next cooldown
        // is larger.
        instantiatedUnitCard.usCombo1CooldownText.text = levelData.combo1Cooldown.ToString(stringFormat)
            + (((nextLevelData.combo1Cooldown - levelData.combo1Cooldown)) > 0 ? ("s<color=" + hex + ">+" + ((nextLevelData.combo1Cooldown - levelData.combo1Cooldown)).ToString(stringFormat) + "</color>") : ("s " + ScriptLocalization.Get("statsSecondsCooldown")));
        instantiatedUnitCard.usCombo2CooldownText.text = levelData.combo2Cooldown.ToString(stringFormat)
            + (((nextLevelData.combo2Cooldown - levelData.combo2Cooldown)) > 0 ? ("s<color=" + hex + ">+" + ((nextLevelData.combo2Cooldown - levelData.combo2Cooldown)).ToString(stringFormat) + "</color>") : ("s " + ScriptLocalization.Get("statsSecondsCooldown")));

        instantiatedUnitCard.usUpgradeWithCoins.onClick.RemoveAllListeners();
        instantiatedUnitCard.usUpgradeWithGems.onClick.RemoveAllListeners();
        instantiatedUnitCard.usUpgradeWithGemsInstant.onClick.RemoveAllListeners();
        // Both gem buttons, the normal one and the instant one, lead to the same UpgradeWithGems
        // path.
        instantiatedUnitCard.usUpgradeWithCoins.onClick.AddListener(() => { UpgradeWithCoins(); });
        instantiatedUnitCard.usUpgradeWithGems.onClick.AddListener(() => { UpgradeWithGems(); });
        instantiatedUnitCard.usUpgradeWithGemsInstant.onClick.AddListener(() => { UpgradeWithGems(); });

        instantiatedUnitCard.usCombo1.onClick.RemoveAllListeners();
        instantiatedUnitCard.usCombo2.onClick.RemoveAllListeners();
        // These use the one-argument overload, which redraws the card after changing the
        // selection.
        instantiatedUnitCard.usCombo1.onClick.AddListener(() => { ButtonSelectUltimate(0); });
        instantiatedUnitCard.usCombo2.onClick.AddListener(() => { ButtonSelectUltimate(1); });

        // A combo with zero or negative damage at the current level is locked: the lock shows, the
        // stats hide, and later rows are searched for the first one that gives it damage.
        if (levelData.combo1Dmg <= 0)
        {
            instantiatedUnitCard.usCombo1Image.color = new Color(0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f);
            instantiatedUnitCard.usCombo1BadgeBGImage.color = new Color(95f / 255f, 95f / 255f, 95f / 255f);
            instantiatedUnitCard.usCombo1BadgeImage.color = Color.white;
            instantiatedUnitCard.usCombo1LockGO.SetActive(true);
            instantiatedUnitCard.usCombo1StatsGO.SetActive(false);
            int nextWeaponUnlock = 0;
            // The search starts past the current row, so a result of 0 can only mean no later row
            // unlocks it. Example: current index 1, first positive row index 4, label
            // "levelShortTitle 5".
            for (int i = level + 1; i < unitData.levelData.Count; i++)
            {
                if (unitData.levelData[i].combo1Dmg > 0)
                {
                    nextWeaponUnlock = i;
                    break;
                }
            }
            // When nothing later unlocks the combo, the lock text is left as it was.
            if (nextWeaponUnlock > 0)
            {
                instantiatedUnitCard.usCombo1LockText.text = ScriptLocalization.Get("levelShortTitle") + " " + (nextWeaponUnlock + 1);
            }
        }
        else
        {
            // An unlocked combo gets the highlight colors only while it is the selected combo;
            // otherwise it takes the same colors as the locked case, without the lock.
            if ((unitData.SelectedCombo == 0 && unitData.levelData[level].combo1Dmg > 0))
            {
                instantiatedUnitCard.usCombo1Image.color = instantiatedUnitCard.usCombo1BadgeImage.color = new Color(5f / 255f, 155f / 255f, 156f / 255f);
                instantiatedUnitCard.usCombo1BadgeBGImage.color = Color.white;
            }
            else
            {
                instantiatedUnitCard.usCombo1Image.color = new Color(0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f);
                instantiatedUnitCard.usCombo1BadgeBGImage.color = new Color(95f / 255f, 95f / 255f, 95f / 255f);
                instantiatedUnitCard.usCombo1BadgeImage.color = Color.white;
            }
            instantiatedUnitCard.usCombo1StatsGO.SetActive(true);
            instantiatedUnitCard.usCombo1LockGO.SetActive(false);
        }

        // Same rules as the first combo, with SelectedCombo 1 marking the second combo as
        // selected.
        if (levelData.combo2Dmg <= 0)
        {
            instantiatedUnitCard.usCombo2Image.color = new Color(0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f);
            instantiatedUnitCard.usCombo2BadgeBGImage.color = new Color(95f / 255f, 95f / 255f, 95f / 255f);
            instantiatedUnitCard.usCombo2BadgeImage.color = Color.white;
            instantiatedUnitCard.usCombo2LockGO.SetActive(true);
            instantiatedUnitCard.usCombo2StatsGO.SetActive(false);
            int nextWeaponUnlock = 0;
            for (int i = level + 1; i < unitData.levelData.Count; i++)
            {
                if (unitData.levelData[i].combo2Dmg > 0)
                {
                    nextWeaponUnlock = i;
                    break;
                }
            }
            if (nextWeaponUnlock > 0)
            {
                instantiatedUnitCard.usCombo2LockText.text = ScriptLocalization.Get("levelShortTitle") + " " + (nextWeaponUnlock + 1);
            }
        }
        else
        {
            if ((unitData.SelectedCombo == 1 && unitData.levelData[level].combo2Dmg > 0))
            {
                instantiatedUnitCard.usCombo2Image.color = instantiatedUnitCard.usCombo2BadgeImage.color = new Color(5f / 255f, 155f / 255f, 156f / 255f);
                instantiatedUnitCard.usCombo2BadgeBGImage.color = Color.white;
            }
            else
            {
                instantiatedUnitCard.usCombo2Image.color = new Color(0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f, 0.45098039215686274509803921568627f);
                instantiatedUnitCard.usCombo2BadgeBGImage.color = new Color(95f / 255f, 95f / 255f, 95f / 255f);
                instantiatedUnitCard.usCombo2BadgeImage.color = Color.white;
            }
            instantiatedUnitCard.usCombo2StatsGO.SetActive(true);
            instantiatedUnitCard.usCombo2LockGO.SetActive(false);
        }

        // Coin price, gem price and timer all come from the next row, which is the cost of
        // reaching it; at max level they show the current row's values.
        instantiatedUnitCard.usBuyWithCoinsValue.text = nextLevelData.coinsPrice.ToString();
        // During a timed upgrade this gem text is replaced by the price for the remaining time.
        UpdateGemsPriceText(nextLevelData.gemPrice.ToString());
        instantiatedUnitCard.usBuyWithCoinsTimerValue.text = Functions.FormatToTime(nextLevelData.upgradeTime, true, true, false);

        // Defaults to the coin purchase view; the branches below switch it to not-enough-cards,
        // upgrading or max-level.
        instantiatedUnitCard.usBuyWithCoinsGO.SetActive(true);
        instantiatedUnitCard.usBuyWithGemsGO.SetActive(false);
        instantiatedUnitCard.usNotEnoughCardsGO.SetActive(false);
        instantiatedUnitCard.usUpgradingGO.SetActive(false);

        if (unitData.Level < unitData.MaxLevel)
        {
            // Shows owned cards against the cards the next level needs, e.g. "30/50".
            instantiatedUnitCard.usNotEnoughCardsValue.text = unitData.cards.ToString() + "/" + nextLevelData.requiredCards.ToString();
            // The ratio is clamped to 0..1. The bar width is 24 + 130·ratio, so 30/50 gives 24 +
            // 78 = 102 and a full bar is 154.
            float loadPercentage = Mathf.Clamp((float)unitData.cards / (float)nextLevelData.requiredCards, 0f, 1f);
            if (loadPercentage > 1f)
            {
                loadPercentage = 1;
            }
            Vector2 sizeDelta = instantiatedUnitCard.usNotEnoughCardsProgress.sizeDelta;
            sizeDelta.x = 24 + 130 * loadPercentage;
            instantiatedUnitCard.usNotEnoughCardsProgress.sizeDelta = sizeDelta;

            // A ratio of 0.999 or more counts as full and switches the bar and button to the ready
            // colors.
            if (loadPercentage >= 0.999)
            {
                instantiatedUnitCard.usNoCardsButtonImage.color = new Color(108f / 255f, 180f / 255f, 42f / 255f);
                instantiatedUnitCard.usNoCardsProgressImage.color = new Color(0f, 163 / 255f, 56 / 255f);
                instantiatedUnitCard.usNoCardsIconImage.color = Color.white;
            }
            else
            {
                instantiatedUnitCard.usNoCardsIconImage.color = new Color(0f, 155f / 255f, 161f / 255f);
                instantiatedUnitCard.usNoCardsProgressImage.color = new Color(0f, 147f / 255f, 216f / 255f);
                instantiatedUnitCard.usNoCardsButtonImage.color = Color.white;
            }

            // Too few cards hides both purchase groups and shows the progress view.
            if (unitData.cards < nextLevelData.requiredCards)
            {
                instantiatedUnitCard.usBuyWithCoinsGO.SetActive(false);
                instantiatedUnitCard.usBuyWithGemsGO.SetActive(false);
                instantiatedUnitCard.usNotEnoughCardsGO.SetActive(true);
            }

            // While a timed upgrade runs, the coin purchase view is hidden as well.
            if (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
            {
                instantiatedUnitCard.usBuyWithCoinsGO.SetActive(false);
                instantiatedUnitCard.usUpgradingGO.SetActive(false);
            }

        }
        else
        {
            // At max level both purchase groups hide and playUpgradeGroup is shown.
            instantiatedUnitCard.usBuyWithCoinsGO.SetActive(false);
            instantiatedUnitCard.usBuyWithGemsGO.SetActive(false);
            instantiatedUnitCard.playUpgradeGroup.gameObject.SetActive(true);
        }

        // Each call starts its own guide check.
        StartCoroutine(CheckGuide());
    }

    /// <summary>
    /// After 0.3 s, if the role-upgrade guide is not finished and the tutorial is waiting for the
    /// upgrade click, the guide is pointed at the coin upgrade button with goTip beside it. The
    /// prepare calls sit between BeginGuide and StartGuide.
    /// </summary>
    IEnumerator CheckGuide()
    {
        yield return new WaitForSeconds(0.3f, true);
        if (!Singleton<NewTutorialManager>.Instance.IsRoleUpgradeGuided && Singleton<NewTutorialManager>.Instance.UpgradeState == NewUpgradeState.UpgradeClick_Role)
        {
            goTip.SetActive(true);
            Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
            Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(instantiatedUnitCard.usUpgradeWithCoins.transform, GuideOverType.Button, false);
            Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(goTip);
            Singleton<NewGuideManagerCanvas>.Instance.StartGuide();
        }
    }

    /// <summary>
    /// Outside a timed upgrade, the given text is shown as is. During one, the price is scaled by
    /// the fraction of time left. Example: price 100, upgradeTime 3600, 900 s left gives 0.25, so
    /// 25. The int cast truncates, and the result never drops below 1.
    /// </summary>
    private void UpdateGemsPriceText(string text)
    {
        if (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
        {
            float timeRemainPercentage = ((float)(unitData.upgradeCompleteTime - Singleton<TimeManager>.Instance.ServerTime) / (float)unitData.GetNextLevelData().upgradeTime);
            int newPrice = (int)(unitData.GetNextLevelData().gemPrice * timeRemainPercentage);
            if (newPrice < 1)
            {
                newPrice = 1;
            }
            text = newPrice.ToString();
        }
        // Both gem price labels, buy and speed-up, always show the same value.
        instantiatedUnitCard.usBuyWithGemsValue.text = text;
        instantiatedUnitCard.usBuyWithGemsSpeedValue.text = text;
    }

    private void Cleanup()
    {
        if (instantiatedUnitCard != null)
        {
            // Destroying the card's GameObject makes the later instantiatedUnitCard checks fail.
            Destroy(instantiatedUnitCard.gameObject);
        }
        if (shouldCleanGO)
        {
            shouldCleanGO = false;
            // originPoint is the origin point moved under this screen when the card was shown.
            if (originPoint)
            {
                Destroy(originPoint.gameObject);
            }
        }
    }

    public void UpgradeWithCoins()
    {
        // During the guided step, the tutorial step is closed and the tip hidden before the
        // request, so the guide does not stay over the button.
        if (!Singleton<NewTutorialManager>.Instance.IsRoleUpgradeGuided && Singleton<NewTutorialManager>.Instance.UpgradeState == NewUpgradeState.UpgradeClick_Role)
        {
            Singleton<NewTutorialManager>.Instance.UpgradeGuideStateFinish(NewUpgradeState.UpgradeClick_Role);
            goTip.SetActive(false);
        }
        Upgrade(false);
    }

    public void UpgradeWithGems()
    {
        // The celebration plays on every click, even when Upgrade ignores it because a request is
        // already running.
        instantiatedUnitCard.MyIdleManager.PlayCelebrationAnimation();
        Upgrade(true);
    }

    public void Upgrade(bool upgradeWithGems)
    {
        // Only one upgrade request can run at a time; extra clicks are dropped, not queued.
        if (requestUpgradeCoroutine == null)
        {
            requestUpgradeCoroutine = StartCoroutine(IE_CheckRequestUpgrade(upgradeWithGems));
        }
    }

    /// <summary>
    /// Stops the pending request coroutine and clears the guard, so another upgrade can start; the
    /// refresh and analytics at the end of IE_CheckRequestUpgrade then do not run.
    /// </summary>
    public void ResetUpgradeCoroutine()
    {
        if (requestUpgradeCoroutine == null)
        {
            return;
        }
        StopCoroutine(requestUpgradeCoroutine);
        requestUpgradeCoroutine = null;
    }

    public void CelebrateUnitAnimation()
    {
        if (instantiatedUnitCard)
        {
            instantiatedUnitCard.MyIdleManager.PlayCelebrationAnimation();
        }
    }

    /// <summary>
    /// Puts comboClips[0] or comboClips[1] into the "Combo1" override slot and fires the "Combo"
    /// trigger. Any index other than 0 picks the second clip.
    /// </summary>
    public void ComboUnitAnimation(int comboIndex)
    {
        if (instantiatedUnitCard)
        {
            AnimationClip animClip = comboIndex == 0 ? instantiatedUnitCard.comboClips[0] : instantiatedUnitCard.comboClips[1];
            Animator animator = instantiatedUnitCard.MyIdleManager.MyAnimator;
            AnimatorOverrideController animationController = animator.runtimeAnimatorController as AnimatorOverrideController;

            // If the animator does not hold an override controller yet, the current controller is
            // wrapped first so there is always one to replace.
            if (animationController == null)
            {
                OverrideAnimationController();
                animationController = animator.runtimeAnimatorController as AnimatorOverrideController;
            }

            // The base controller is taken out of the old override and put in a new one, so every
            // call starts from the base controller. The trigger is set on the new controller, then
            // the old override is destroyed.
            RuntimeAnimatorController toDelete = animationController.runtimeAnimatorController;

            animationController.runtimeAnimatorController = null;
            AnimatorOverrideController newController = new AnimatorOverrideController();
            newController.runtimeAnimatorController = toDelete;
            newController["Combo1"] = animClip;
            animator.runtimeAnimatorController = newController;

            animator.SetTrigger("Combo");
            Destroy(animationController);
        }
    }

    /// <summary>
    /// Wraps the animator's current controller in an override with no clips changed, so
    /// ComboUnitAnimation can swap clips.
    /// </summary>
    private void OverrideAnimationController()
    {
        if (instantiatedUnitCard)
        {
            Animator animator = instantiatedUnitCard.MyIdleManager.MyAnimator;
            RuntimeAnimatorController anim = animator.runtimeAnimatorController;
            AnimatorOverrideController aoc = new AnimatorOverrideController();
            aoc.runtimeAnimatorController = anim;
            animator.runtimeAnimatorController = aoc;
        }
    }

    IEnumerator IE_CheckRequestUpgrade(bool upgradeWithGems)
    {
        // levelIndex is the pre-upgrade row (Level − 1); the analytics below compare that row with
        // the row after it.
        int levelIndex = unitData.Level - 1;
        if (levelIndex >= unitData.levelData.Count)
        {
            levelIndex = unitData.levelData.Count;
        }

        // The logged price is read from the row at levelIndex.
        var upgradePrice = upgradeWithGems ? instantiatedUnitCard.unitData.levelData[levelIndex].gemPrice : instantiatedUnitCard.unitData.levelData[levelIndex].coinsPrice;
        // Both analytics events are sent before the server request starts.
        Analytics.Instance.logUpgradeEvent(instantiatedUnitCard.unitData.unitName + ": " + levelIndex.ToString(), upgradeWithGems ? Currency.gems : Currency.coins, upgradePrice);
        Analytics.Instance.logPurchaseEvent("upgrade_" + instantiatedUnitCard.unitData.unitName, upgradeWithGems ? Currency.gems : Currency.coins, upgradePrice, "upgrade");

        // Waits for the database upgrade request to complete before anything is refreshed.
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpgradeUnit(instantiatedUnitCard.unitData.uniqueID, upgradeWithGems));

        Debug.Log("Refreshing data");
        // If the last upgrade unlocked a combo, the refresh is skipped here;
        // IE_PlayComboUnlockAnim, reached through CheckComboUnlock, refreshes the card after its
        // badge animation. This check reads slot 0.
        if (!Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(0).WasComboUnlockedByLastUpgrade())
        {
            instantiatedUnitCard.RefreshData(UnitMenuSettings.InitType.upgradeScreen);
            // upgradeWithGems is passed as waitForAnim: after a gem upgrade the attack and health
            // texts are kept for the stats animation; after a coin upgrade they are rewritten at
            // once.
            SetUpgradeData(upgradeWithGems);
        }

        // Starts the per-second gem price refresh, which keeps going only while a timed upgrade is
        // in progress.
        StartCoroutine(IE_UpdateGems());

        Debug.Log("levelIndex:" + levelIndex);
        var current = instantiatedUnitCard.unitData.GetLevelData(levelIndex);
        var next = instantiatedUnitCard.unitData.GetLevelData(levelIndex + 1);

        bool wasNewComboUnlocked = false;
        // A combo counts as newly unlocked when its damage goes from exactly zero on the old row
        // to positive on the next row, for either combo.
        if (current.combo1Dmg == 0 && next.combo1Dmg > 0 || current.combo2Dmg == 0 && next.combo2Dmg > 0)
        {
            wasNewComboUnlocked = true;
        }
        // The "old" values read the pre-upgrade row and the "new" values read the row after it.
        // The costs are those of the row reached, the same row as the "new" values.
        var dict = new Dictionary<string, object>
        {
            {"name", instantiatedUnitCard.unitData.unitName},
            {"char_level_new", levelIndex + 1},
            {"char_damage_old", instantiatedUnitCard.unitData.levelData[levelIndex].damage * 10},
            {"char_damage_new", instantiatedUnitCard.unitData.levelData[levelIndex + 1].damage * 10},
            {"char_health_old", instantiatedUnitCard.unitData.levelData[levelIndex].health * 10},
            {"char_health_new", instantiatedUnitCard.unitData.levelData[levelIndex + 1].health * 10},
            {"new_combo_unlock", wasNewComboUnlocked},
            {"cost_card", instantiatedUnitCard.unitData.levelData[levelIndex + 1].requiredCards},
            {"cost_xp", instantiatedUnitCard.unitData.levelData[levelIndex + 1].requiredExp},
            {"cost_money", upgradeWithGems ? 0 : upgradePrice},
            {"cost_diamonds", upgradeWithGems ? upgradePrice : 0},
            {"upgrade_type", upgradeWithGems ? "gems" : "coins"}
        };
        Analytics.Instance.UpgradeCharacter(dict);

        // The guard is cleared only after every step, so clicks made during the request and the
        // analytics are ignored.
        requestUpgradeCoroutine = null;
    }

    public void ButtonBack()
    {
        // Turns off the blur and removes the origin point before switching; ShouldInitOnly is set
        // on the selection screen before the switch.
        blurImage.enabled = false;
        if (originPoint)
        {
            Destroy(originPoint.gameObject);
        }
        Singleton<UIScreenController>.Instance.SetBlur(false, null);
        Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection).ShouldInitOnly = true;
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
    }

    /// <summary>
    /// Does nothing when no unit is selected (index −1). A combo with exactly zero damage at the
    /// current level shows the unlock hint and the noMoney sound, and still plays the combo
    /// animation, but the selection stays the same.
    /// </summary>
    public void ButtonSelectUltimate(int ultIndex, bool updateGraphics)
    {
        int index = Singleton<GameSettings>.Instance.GetPlayerSelectedUnitIndex(Singleton<GameSettings>.Instance.activeUnitSelectionIndex);
        if (index > -1)
        {
            if ((ultIndex == 0 && Singleton<GameSettings>.Instance.unitsData[index].GetCurrentLevelData().combo1Dmg == 0)
                || (ultIndex != 0 && Singleton<GameSettings>.Instance.unitsData[index].GetCurrentLevelData().combo2Dmg == 0))
            {
                Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintUnlockCombo"));
                Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
                ComboUnitAnimation(ultIndex);
                return;
            }
            // The selection is written to the unit in GameSettings; the redraw then reads it
            // through SelectedCombo to pick the highlighted badge.
            Singleton<GameSettings>.Instance.unitsData[index].SelectedCombo = ultIndex;
            if (updateGraphics)
            {
                SetUpgradeData();
            }
            ComboUnitAnimation(ultIndex);
        }
    }

    public void ButtonSelectUltimate(int ultIndex)
    {
        ButtonSelectUltimate(ultIndex, true);
    }

    public void ButtonShop(bool hideBlur = false)
    {
        // The blur image is hidden only when asked, but the controller's blur is turned off in
        // both cases.
        if (hideBlur)
        {
            blurImage.enabled = false;
        }
        Singleton<UIScreenController>.Instance.SetBlur(false, null);

        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
    }

    public void OnMultiplayerClicked()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
    }

    private IEnumerator IE_UpdateGems()
    {
        // Ticks once a second while a timed upgrade is in progress. Empty text is passed because
        // UpdateGemsPriceText computes the price itself in that state. The loop ends once newLevel
        // or upgradeCompleteTime is no longer positive.
        WaitForSeconds wfs = new WaitForSeconds(1f, true);
        while (unitData.newLevel > 0 && unitData.upgradeCompleteTime > 0)
        {
            UpdateGemsPriceText(string.Empty);
            yield return wfs;
        }
    }

    public void OnHelpUpgradesClicked()
    {
        Singleton<PopupManager>.Instance.ShowHelpPopup(PopupType.HelpUpgrade);
    }

    public void PlayBuyClickSound()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buy);
    }

    /// <summary>
    /// Checks the unit in slot 0 for a combo unlocked by the last upgrade. When one is found, it
    /// plays the unlock animation and returns true. On the first unlock ever, it also saves that
    /// fact and may start the combo tutorial.
    /// </summary>
    public bool CheckComboUnlock()
    {
        bool comboUnlocked = false;
        UnitData unitData = Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(0);
        int comboIndex = -1;
        if (unitData.WasComboUnlockedByLastUpgrade(out comboIndex))
        {
            comboUnlocked = true;
            //Play new combo tutorial
            if (!Singleton<GameSettings>.Instance.saveData.firstComboUnlocked)
            {
                // The flag is set and saved before the tutorial check, so later unlocks skip this
                // whole block.
                Singleton<GameSettings>.Instance.saveData.firstComboUnlocked = true;
                Singleton<GameSettings>.Instance.shouldUpdateSavedStates = true;
                Singleton<GameSettings>.Instance.SaveAll();
                if (!Singleton<GameSettings>.Instance.saveData.comboTutorialShowed)
                {
                    // The combo tutorial starts only if it has not been shown and a
                    // TutorialManager exists in the scene.
                    TutorialManager tm = FindObjectOfType<TutorialManager>();
                    if (tm)
                    {
                        tm.ActivateComboTutorial(comboIndex);
                    }
                }
            }
            PlayComboUnlockAnim(comboIndex);
        }

        return comboUnlocked;
    }

    public void PlayStatsUgrade()
    {
        StartCoroutine(IE_PlayStatsUpgrade());
    }

    /// <summary>
    /// After an upgrade, counts attack and health from the previous row (level − 1) up to the
    /// current row, then writes the final texts the way SetUpgradeData does. Because it reads the
    /// previous row, it expects a unit at Level 2 or above.
    /// </summary>
    private IEnumerator IE_PlayStatsUpgrade()
    {
        unitData = Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(Singleton<GameSettings>.Instance.activeUnitSelectionIndex);
        int level = unitData.Level;
        level -= 1;
        // The clamp keeps the current row index within levelData.
        level = Mathf.Clamp(level, 0, unitData.levelData.Count - 1);
        UnitLevelData levelData = unitData.levelData[level];
        UnitLevelData nextLevelData;

        if (level + 1 >= unitData.levelData.Count)
        {
            nextLevelData = levelData;
        }
        else
        {
            nextLevelData = unitData.levelData[level + 1];
        }

        string stringFormat = "0.#";
        string hex = Functions.ColorToHexString(Color.green);

        // Waits 0.65 s before the count starts.
        yield return new WaitForSeconds(0.65f, true);

        float currentDmg = unitData.levelData[level - 1].damage;
        float currentHealth = unitData.levelData[level - 1].health;

        // The green gain stays fixed at the previous-to-current difference while the main number
        // counts up.
        float currentNextDmg = Mathf.Abs(levelData.damage - unitData.levelData[level - 1].damage);
        float currentNextHealth = levelData.health - unitData.levelData[level - 1].health;

        float t = 0f;
        string value = string.Empty;

        // Each stat animates only if it changed between the two rows.
        if (currentDmg != levelData.damage)
        {
            instantiatedUnitCard.usAttackScale.PlayForward(true);
            Singleton<AudioManager>.Instance.PlayEffectSeparate(Singleton<AudioMenu>.Instance.coinCollect);

            // t advances by frame time and is clamped, so each count takes about one second.
            // Example: damage 1.0 to 1.5 counts from "10" to "15" with "+5" beside it.
            while (t < 1f)
            {
                t += Time.deltaTime;
                t = Mathf.Clamp(t, 0f, 1f);

                instantiatedUnitCard.usAttackValue.text = (Mathf.Lerp(currentDmg, levelData.damage, t) * 10).ToString("F0") + "<color=" + hex + ">+" + (currentNextDmg * 10).ToString("F0") + "</color>";

                yield return null;
            }
            yield return new WaitForSeconds(0.25f, true);
        }

        if (currentHealth != levelData.health)
        {
            instantiatedUnitCard.usHealthScale.PlayForward(true);
            Singleton<AudioManager>.Instance.PlayEffectSeparate(Singleton<AudioMenu>.Instance.coinCollect);

            t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime;
                t = Mathf.Clamp(t, 0f, 1f);

                instantiatedUnitCard.usHealthValue.text = (Mathf.Lerp(currentHealth, levelData.health, t) * 10).ToString("F0") + "<color=" + hex + ">+" + (currentNextHealth * 10).ToString("F0") + "</color>";

                yield return null;
            }
            yield return new WaitForSeconds(0.25f, true);
        }

        // Puts both scale tweens back at their start state before the final texts are written.
        instantiatedUnitCard.usAttackScale.ResetToStart();
        instantiatedUnitCard.usHealthScale.ResetToStart();

        yield return new WaitForSeconds(1f, true);

        // The final texts show the current value and the gain toward the next row, as in
        // SetUpgradeData.
        instantiatedUnitCard.usAttackValue.text = (levelData.damage * 10).ToString(stringFormat)
                + (nextLevelData.damage - levelData.damage > 0 ? ("<color=" + hex + ">+" + ((nextLevelData.damage - levelData.damage) * 10).ToString(stringFormat) + "</color>") : string.Empty);
        instantiatedUnitCard.usHealthValue.text = (levelData.health * 10).ToString(stringFormat)
            + (nextLevelData.health - levelData.health > 0 ? ("<color=" + hex + ">+" + ((nextLevelData.health - levelData.health) * 10).ToString(stringFormat) + "</color>") : string.Empty);
    }

    private void PlayComboUnlockAnim(int comboIndex)
    {
        StartCoroutine(IE_PlayComboUnlockAnim(comboIndex));
    }

    /// <summary>
    /// Plays the badge scale of the unlocked combo (0 is the first combo, anything else the
    /// second), then after 0.5 s refreshes the card with waitForAnim and starts the stats count.
    /// </summary>
    private IEnumerator IE_PlayComboUnlockAnim(int comboIndex)
    {
        if (comboIndex == 0)
        {
            instantiatedUnitCard.usCombo1Scale.PlayForward(true);
        }
        else
        {
            instantiatedUnitCard.usCombo2Scale.PlayForward(true);
        }

        yield return new WaitForSeconds(0.5f, true);

        instantiatedUnitCard.RefreshData(UnitMenuSettings.InitType.upgradeScreen);
        SetUpgradeData(true);
        PlayStatsUgrade();
    }

    /// <summary>
    /// Reacts only when the current level has zero armor, with the unlock hint and the noMoney
    /// sound; otherwise the click does nothing.
    /// </summary>
    public void OnArmorClicked()
    {
        int index = Singleton<GameSettings>.Instance.GetPlayerSelectedUnitIndex(Singleton<GameSettings>.Instance.activeUnitSelectionIndex);
        if (index > -1)
        {
            if (Singleton<GameSettings>.Instance.unitsData[index].GetCurrentLevelData().armor == 0)
            {
                Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintUnlockArmor"));
                Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney);
            }
        }
    }
}
