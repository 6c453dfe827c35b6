/*
 * Drives the main menu's bottom bar. It shows or hides the bar with a position tween and enables
 * or disables its six buttons. The free-chest button is animated from a countdown, and the
 * challenge button is animated from challenge state. Clicks are routed to screens and popups
 * through singletons. CheckChallengeStatus only records a new challenge state and raises a flag.
 * Update then applies the matching tweens and title once no popup is showing, so status checks can
 * run at any time. Two coroutines play the unlock animation for the challenges and multiplayer
 * locks.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuBar : Singleton<UIMenuBar>
{
    public TweenPosition barTween;

    public Button freeChestButton;
    public Button challengesButton;
    public Button multiplayerButton;
    public Button leaderboardButton;
    public Button shopButton;
    public Button luckyturntableButton;

    public bool isShown;

    [Header("Free Chest")]
    public GameObject freeChestGO;
    public GameObject freeChestTimerGO;
    public SmoothShake freeChestShake;
    public ScalePulseUIObject freeChestPulse;
    public Text freeChestTime;
    public Text freeChestClaim;
    public TweenPosition freeChestHeaderTween;
    public TweenPosition freeChestArrowTween;
    public TweenAlpha freeChestClaimTween;
    public GameObject freeChestTutorialArrow;
    public CanvasGroup arrowGroup;

    [Header("Challenges")]
    public TweenPosition challengeIconTween;
    public SmoothShake challengeIconShake;
    public TweenScale challengeRewardIconTween;
    public TweenScale challengeJoinIconTween;
    public TweenScale challengeReadyIconTween;
    public Text challengeTitle;
    public UnityEngine.UI.Extensions.NicerOutline challengeTextOutline;
    public GameObject challengeGlareGO;
    public CanvasGroup lockGroup;
    public Image lockLoop;
    public Image lockBody;
    public Transform lockUpVector;
    public AnimationCurve lockCurve;

    [Header("MP")]
    public CanvasGroup lockGroupMP;
    public Image lockLoopMP;
    public Image lockBodyMP;
    public Transform lockUpVectorMP;

    [Header("News")]
    public GameObject newsNotification;

    [Header("Shop")]
    public GameObject shopNotification;
    public DealController dealController;
    public GameObject shopIconGO;

    /// <summary>
    /// Set by CheckChallengeStatus when lastChallengeState changes. Update clears it only when it
    /// applies the visuals, so a change that arrives while a popup is open waits until the popup
    /// closes.
    /// </summary>
    bool shouldUpdateChallengeGFX;
    /// <summary>
    /// Set by ShowFreeChestTutorial. While it is true, FreeChestTimerExpired leaves the tutorial
    /// arrow in place instead of swapping in the normal arrow.
    /// </summary>
    bool freeChestTutorial;

    void Start()
    {
    }

    /// <summary>
    /// -1 means no challenge needs attention. 0 means join, 1 means ready to play and 2 means
    /// claim. Starting at -1 lets the first check that finds something trigger a GFX update.
    /// </summary>
    int lastChallengeState = -1;

    /// <summary>
    /// Shake and pulse are switched off first, because FreeChestTimerExpired is the only place that
    /// switches them back on. A positive timeLeft starts a countdown. Zero or a negative value goes
    /// straight to the expired look.
    /// </summary>
    public void SetFreeChestTimer(int timeLeft)
    {
        freeChestShake.enabled = false;
        freeChestPulse.enabled = false;
        if (timeLeft > 0)
        {
            freeChestTimerGO.SetActive(true);

            // Forward plays here and below run only while IsEnded reports false, and reverse plays
            // only when it reports true, so repeated calls don't restart a tween that already
            // holds that state.
            if (!freeChestHeaderTween.IsEnded())
            {
                freeChestHeaderTween.PlayForward();
            }

            freeChestClaimTween.ResetToStart();

            // Reuses a Timer already on the chest object, so calling this again does not stack
            // extra Timer components.
            Timer timer = freeChestGO.GetComponent<Timer>() ? freeChestGO.GetComponent<Timer>() : freeChestGO.AddComponent<Timer>();
            // FreeChestTimerExpired is handed to the timer as its callback, and the remaining
            // seconds are shown in freeChestTime.
            timer.Init(timeLeft, freeChestTime, true, FreeChestTimerExpired, true);
        }
        else
        {
            FreeChestTimerExpired();
        }
    }

    private void FreeChestTimerExpired()
    {
        // Without a pending tutorial, the tutorial arrow is swapped for the normal animated arrow.
        // After ShowFreeChestTutorial, the tutorial arrow stays visible.
        if (!freeChestTutorial)
        {
            freeChestTutorialArrow.SetActive(false);
            freeChestArrowTween.gameObject.SetActive(true);
            freeChestTutorial = false;
        }

        freeChestTimerGO.SetActive(false);

        // Undoes the header slide that SetFreeChestTimer played forward while the countdown ran.
        if (freeChestHeaderTween.IsEnded())
        {
            freeChestHeaderTween.PlayReverse(false);
        }

        if (!freeChestArrowTween.IsEnded())
        {
            freeChestArrowTween.PlayForward();
        }

        if (!freeChestClaimTween.IsEnded())
        {
            freeChestClaimTween.PlayForward();
        }

        // Activate is called right after enabling, so the shake starts at once on expiry.
        freeChestShake.enabled = true; freeChestShake.Activate();
        freeChestPulse.enabled = true;

        // Up to and including the MenuChest tutorial step, the label uses the "buttonOpen" key.
        // After that step it uses "buttonClaim".
        if (Singleton<GameSettings>.Instance.saveData.tutorialState <= TutorialState.MenuChest)
        {
            freeChestClaim.text = I2.Loc.ScriptLocalization.Get("buttonOpen");
        }
        else
        {
            freeChestClaim.text = I2.Loc.ScriptLocalization.Get("buttonClaim");
        }
    }

    /// <summary>
    /// Only sets the flag and swaps the arrows. The flag keeps a later FreeChestTimerExpired call
    /// from swapping them back.
    /// </summary>
    public void ShowFreeChestTutorial()
    {
        freeChestTutorial = true;
        freeChestTutorialArrow.SetActive(true);
        freeChestArrowTween.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stop runs before PlayForward, so a hide tween still in progress does not fight the show. The
    /// duration is forced to 0.2 seconds each time.
    /// </summary>
    public void Show()
    {
        isShown = true;

        barTween.duration = 0.2f;
        barTween.Stop();
        barTween.PlayForward();

        arrowGroup.alpha = 1;
    }

    /// <summary>
    /// While the Main screen is current, the bar is not tweened away and isShown is left as it is.
    /// On any other screen it slides out, or snaps to its start pose when instant is true.
    /// </summary>
    public void Hide(bool instant = false)
    {
        if (UIScreenController.IsCurrentScreen(UIScreenType.Main))
        {
            if (barTween != null)
            {
                if (barTween.gameObject.activeSelf == false)
                {
                    barTween.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            isShown = false;

            barTween.duration = 0.2f;
            barTween.Stop();
            if (!instant)
            {
                barTween.PlayReverse();
            }
            else
            {
                // ResetToStart jumps to the hidden pose without animating. This is meant for cases
                // where no slide should be seen.
                barTween.ResetToStart();
            }

            arrowGroup.alpha = 0;
        }
    }

    /// <summary>
    /// Covers all six bar buttons together. SetButtonInteractable below handles a single button.
    /// </summary>
    public void SetButtonsInteractable(bool state)
    {
        freeChestButton.interactable = state;
        challengesButton.interactable = state;
        multiplayerButton.interactable = state;
        leaderboardButton.interactable = state;
        shopButton.interactable = state;
        luckyturntableButton.interactable = state;
    }

    public void SetButtonInteractable(Button b, bool state)
    {
        b.interactable = state;
    }

    public void OnMultiplayerClicked()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
    }

    public void OnShopClicked()
    {

        // A player who has not claimed the starter ad pack, and has a rewarded start ad ready,
        // gets the ad popup instead of the shop. Otherwise the shop opens.
        if (!Singleton<GameSettings>.Instance.saveData.starterADPackClaimed && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.startAd))
        {
            Singleton<PopupManager>.Instance.ShowStartAdPopup(0, 0);
            IDSEventLog.AdEvent("Ad_firsttime", AdStatus.start);
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
            Singleton<CurrencyBar>.Instance.gemsNotification.SetActive(false);
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetCategory(ShopItemType.chest);
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
        }
    }

    public void OnLuckyturntableClicked()
    {
        // Cached data with code 0 is reused and the popup opens at once. In any other case the
        // data is requested first, and the popup opens from the request's callback.
        if (LuckyturntablePopup.ltData != null && LuckyturntablePopup.ltData.code == 0)
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
            Singleton<PopupManager>.Instance.ShowLuckyturntablePopup(1, 1);
        }
        else
        {
            // The request runs as a coroutine on this component, so it stops if this object is
            // disabled before the callback fires.
            StartCoroutine(LuckyturntablePopup.RequestData(() =>
                {
                    Singleton<PopupManager>.Instance.ShowLuckyturntablePopup(1, 1);
                }
            ));
        }
    }

    public void OnDealClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
    }

    public void OnOneTimeOfferClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
        Singleton<PopupManager>.Instance.ShowOneTimeOfferPopup();
    }

    public void OnChallengesClicked()
    {
        // lastArea is set to -2 when the unit selection screen exists, then area 1 and tournament
        // 0 are selected before switching screens. OnLockedChallengesClicked repeats exactly these
        // steps.
        UnitSelectionScreen usc = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
        if (usc != null)
        {
            usc.lastArea = -2;
        }
        Singleton<GameSettings>.Instance.SelectArea(1);
        Singleton<GameSettings>.Instance.SelectTournament(0);
        Singleton<GameSettings>.Instance.isInRole = true;
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
        Singleton<PopupManager>.Instance.CanHide = true;
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
    }

    public void OnNewsClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
        Singleton<PopupManager>.Instance.ShowNewsPopup();
        Analytics.Instance.logOpenNewsEvent();
    }

    public void OnScoreLeaderboardClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
        Singleton<PopupManager>.Instance.ShowScoreLeaderboardPopup();
    }

    #region Shop
    /// <summary>
    /// Both badges are cleared first, so they stay off unless the conditions below hold. The gems
    /// badge also needs an active offer, on top of a zero or negative shieldTime on the first area.
    /// </summary>
    private void CheckShopNotification()
    {
        shopNotification.SetActive(false);
        Singleton<CurrencyBar>.Instance.gemsNotification.SetActive(false);

        if (Singleton<GameSettings>.Instance.areas[0].shieldTime <= 0)
        {
            shopNotification.SetActive(true);
            if (Singleton<Purchaser>.Instance.IsOfferActive())
            {
                Singleton<CurrencyBar>.Instance.gemsNotification.SetActive(true);
            }
        }
    }
    #endregion

    /// <summary>
    /// The badge shows only while saveData.newNewsViewed is false.
    /// </summary>
    public void CheckNewsNotification()
    {
        newsNotification.SetActive(false);
        if (!Singleton<GameSettings>.Instance.saveData.newNewsViewed)
        {
            newsNotification.SetActive(true);
        }
    }

    /// <summary>
    /// Until the challenge tutorial has been shown, only the title is set, and lastChallengeState
    /// stays as it was.
    /// </summary>
    public void CheckChallengeStatus()
    {
        if (!Singleton<GameSettings>.Instance.saveData.challengeTutorialShowed)
        {
            challengeTitle.text = I2.Loc.ScriptLocalization.Get("menuChallengesTitle");
            return;
        }

        // The loop checks challenge types 0 and 1, and the highest state found wins. Example: type
        // 0 is in Join (0) and type 1 has ended (2), so foundState ends at 2.
        int foundState = -1;

        for (int i = 0; i < 2; i++)
        {
            if (Singleton<GameSettings>.Instance.ContainsChallenge((ChallengeType)i))
            {
                ChallengeData data = Singleton<GameSettings>.Instance.GetChallengeData((ChallengeType)i);
                if (data.GetCurrentState() == ChallengeStateEnum.Join)
                {
                    if (foundState < 0)
                    {
                        foundState = 0;
                    }
                }
                else
                {
                    // An active challenge whose scores list is non-null and has fewer than 3
                    // entries counts as ready (1). That check comes before the Ended check, so an
                    // active challenge with under 3 scores never reaches it.
                    if (data.isActive && data.GetMyPlayerData().scores != null && data.GetMyPlayerData().scores.Count < 3)
                    {
                        if (foundState < 1)
                        {
                            foundState = 1;
                        }
                    }
                    else if (data.GetCurrentState() == ChallengeStateEnum.Ended)
                    {
                        if (foundState < 2)
                        {
                            foundState = 2;
                        }
                    }
                }
            }
        }

        // Only a change raises the GFX flag for Update. An unchanged -1 just resets the title
        // here.
        if (lastChallengeState != foundState)
        {
            lastChallengeState = foundState;

            shouldUpdateChallengeGFX = true;
        }
        else if (lastChallengeState == -1)
        {
            challengeTitle.text = I2.Loc.ScriptLocalization.Get("menuChallengesTitle");
        }
    }

    void Update()
    {
        // Visual changes wait while a popup is showing. The flag is cleared only once they are
        // applied.
        if (shouldUpdateChallengeGFX && !Singleton<PopupManager>.Instance.IsShowingPopUp)
        {
            shouldUpdateChallengeGFX = false;
            challengeTextOutline.enabled = false;
            // State -1 removes the glare and stops the shake, reverses every challenge tween that
            // has ended and restores the default title.
            if (lastChallengeState == -1)
            {
                challengeGlareGO.SetActive(false);
                challengeIconShake.enabled = false;
                if (challengeIconTween.IsEnded())
                {
                    challengeIconTween.PlayReverse();
                }

                if (challengeRewardIconTween.IsEnded())
                {
                    challengeRewardIconTween.PlayReverse();
                }

                if (challengeJoinIconTween.IsEnded())
                {
                    challengeJoinIconTween.PlayReverse();
                }

                if (challengeReadyIconTween.IsEnded())
                {
                    challengeReadyIconTween.PlayReverse();
                }
                challengeTitle.text = I2.Loc.ScriptLocalization.Get("menuChallengesTitle");
            }
            else
            {
                challengeIconShake.enabled = true;
                // Join state raises the main icon and the join icon, and lowers the reward and
                // ready icons.
                if (lastChallengeState == 0)
                {
                    challengeGlareGO.SetActive(true);
                    if (!challengeIconTween.IsEnded())
                    {
                        challengeIconTween.PlayForward();
                    }
                    if (!challengeJoinIconTween.IsEnded())
                    {
                        challengeJoinIconTween.PlayForward();
                    }
                    if (challengeRewardIconTween.IsEnded())
                    {
                        challengeRewardIconTween.PlayReverse();
                    }
                    if (challengeReadyIconTween.IsEnded())
                    {
                        challengeReadyIconTween.PlayReverse();
                    }

                    challengeTitle.text = I2.Loc.ScriptLocalization.Get("menuChallengesJoin");
                    Debug.Log(I2.Loc.LocalizationManager.CurrentLanguageCode);
                    // For the "ru" language code the title rect is given a height of 44. For every
                    // other language it is 74. Only the join state changes this height.
                    if (I2.Loc.LocalizationManager.CurrentLanguageCode.Equals("ru"))
                    {
                        var v = challengeTitle.rectTransform.sizeDelta;
                        v.y = 44;
                        challengeTitle.rectTransform.sizeDelta = v;
                    }
                    else
                    {
                        var v = challengeTitle.rectTransform.sizeDelta;
                        v.y = 74;
                        challengeTitle.rectTransform.sizeDelta = v;
                    }
                }
                else if (lastChallengeState == 1)
                {
                    challengeGlareGO.SetActive(true);
                    if (!challengeIconTween.IsEnded())
                    {
                        challengeIconTween.PlayForward();
                    }
                    if (challengeRewardIconTween.IsEnded())
                    {
                        challengeRewardIconTween.PlayReverse();
                    }
                    if (challengeJoinIconTween.IsEnded())
                    {
                        challengeJoinIconTween.PlayReverse();
                    }
                    if (!challengeReadyIconTween.IsEnded())
                    {
                        challengeReadyIconTween.PlayForward();
                    }
                    challengeTitle.text = I2.Loc.ScriptLocalization.Get("menuChallengesReady");
                }
                else if (lastChallengeState == 2)
                {
                    challengeGlareGO.SetActive(true);
                    challengeTitle.text = I2.Loc.ScriptLocalization.Get("buttonClaimReward");
                    if (!challengeRewardIconTween.IsEnded())
                    {
                        challengeRewardIconTween.PlayForward();
                    }
                    if (!challengeIconTween.IsEnded())
                    {
                        challengeIconTween.PlayForward();
                    }
                    if (challengeJoinIconTween.IsEnded())
                    {
                        challengeJoinIconTween.PlayReverse();
                    }
                    if (challengeReadyIconTween.IsEnded())
                    {
                        challengeReadyIconTween.PlayReverse();
                    }
                }
            }
        }
    }

    public void ShowStarterPack()
    {
        dealController.Show(DealController.DealType.StarterPack);
    }

    public void ShowOneTimeOffer()
    {
        dealController.Show(DealController.DealType.OneTimeOffer);
    }

    public void UnlockChallenges()
    {
        StartCoroutine(IE_UnlockChallenges());
    }

    /// <summary>
    /// Raycasts are turned off first, so the lock stops catching taps during the animation.
    /// </summary>
    IEnumerator IE_UnlockChallenges()
    {
        lockGroup.blocksRaycasts = false;

        float duration = 0.6f;
        float t = 0;
        Vector2 bp = lockLoop.rectTransform.anchoredPosition;
        float offset = 25f;
        // Over 0.6 seconds, lockLoop moves along lockUpVector's up direction by lockCurve times
        // 25. Example: at t = 0.3 the curve is sampled at 0.5. The loop's position is not restored
        // afterwards.
        while (t < duration)
        {

            lockLoop.rectTransform.anchoredPosition = new Vector2(bp.x + lockUpVector.up.x * lockCurve.Evaluate(t / duration) * offset,
                bp.y + lockUpVector.up.y * lockCurve.Evaluate(t / duration) * offset);

            t += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(0.2f, true);

        t = 0;
        duration = 0.5f;

        // Fades the group over 0.5 seconds, for example to alpha 0.5 at t = 0.25. Alpha is then
        // forced to 0 and the group is deactivated, because the loop exits before t equals the
        // duration.
        while (t < duration)
        {
            lockGroup.alpha = 1 - t / duration;

            t += Time.deltaTime;
            yield return null;
        }
        lockGroup.alpha = 0;
        lockGroup.gameObject.SetActive(false);
    }

    public void UnlockMultiplayer()
    {
        StartCoroutine(IE_UnlockMultiplayer());
    }

    /// <summary>
    /// Same sequence as IE_UnlockChallenges, applied to the multiplayer lock objects. It shares
    /// lockCurve with that method.
    /// </summary>
    IEnumerator IE_UnlockMultiplayer()
    {
        lockGroupMP.blocksRaycasts = false;

        float duration = 0.6f;
        float t = 0;
        Vector2 bp = lockLoopMP.rectTransform.anchoredPosition;
        float offset = 25f;
        while (t < duration)
        {

            lockLoopMP.rectTransform.anchoredPosition = new Vector2(bp.x + lockUpVectorMP.up.x * lockCurve.Evaluate(t / duration) * offset,
                bp.y + lockUpVectorMP.up.y * lockCurve.Evaluate(t / duration) * offset);

            t += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(0.2f, true);

        t = 0;
        duration = 0.5f;

        while (t < duration)
        {
            lockGroupMP.alpha = 1 - t / duration;

            t += Time.deltaTime;
            yield return null;
        }
        lockGroupMP.alpha = 0;
        lockGroupMP.gameObject.SetActive(false);
    }

    /// <summary>
    /// The locked challenges button behaves exactly like the unlocked one.
    /// </summary>
    public void OnLockedChallengesClicked()
    {
        UnitSelectionScreen usc = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
        if (usc != null)
        {
            usc.lastArea = -2;
        }
        Singleton<GameSettings>.Instance.SelectArea(1);
        Singleton<GameSettings>.Instance.SelectTournament(0);
        Singleton<GameSettings>.Instance.isInRole = true;
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
        Singleton<PopupManager>.Instance.CanHide = true;
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false);
    }

    /// <summary>
    /// Plays the noMoney sound and shows the localized locked-multiplayer hint. It does not
    /// navigate anywhere.
    /// </summary>
    public void OnLockedMultiplayerClicked()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney, false);
        Singleton<TextMessage>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("hintLockedMultiplayer"));
    }
}
