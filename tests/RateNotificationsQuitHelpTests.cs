/*
 * Drives the menu's PopupManager through a queue of popups and through the quit path. Every Unity
 * log message is copied into a list, so side effects seen only as log lines (the store page,
 * notification registration, the logout report) can be asserted. BuildMenu must open each test.
 * Frames advances the engine and finishes each popup's show or hide itself, so queued popups move
 * on within the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The rate, notifications, quit and help popups, shown one at a time by the menu's PopupManager.</summary>
public class RateNotificationsQuitHelpTests : EngineTest
{
    readonly List<string> log = new List<string>();
    PopupManager popups;

    public RateNotificationsQuitHelpTests()
    {
        // Subscribed per test instance, and xUnit builds a new instance for each test, so each
        // test starts with an empty list.
        Application.logMessageReceived += Log;
    }

    void Log(string condition, string stackTrace, LogType type)
    {
        log.Add(condition);
    }

    public override void Dispose()
    {
        // Removed before the base teardown, because the static event would otherwise keep adding
        // later messages to this instance's list.
        Application.logMessageReceived -= Log;
        base.Dispose();
    }

    /// <summary>Boots and gives the PopupManager the menu scene's popups, its fader and the menu's sound.</summary>
    void BuildMenu()
    {
        Boot();
        popups = Singleton<PopupManager>.Instance;
        popups.faderAlpha = Build<TweenAlpha>();
        popups.faderState = Build<TweenState>();
        popups.ratePopup = Popup<RatePopup>();
        popups.notificationsPopup = Popup<NotificationsPopup>();
        popups.quitPopup = Popup<QuitPopup>();
        popups.helpPopup = Popup<HelpPopup>();
        Build<AudioManager>();
        Build<AudioMenu>();
        // Two frames let the new components start before a test shows any popup.
        Frames(2);
    }

    /// <summary>
    /// The object stays inactive while the component is added and passed to Wire, so the
    /// component's Awake and OnEnable only run when the object is activated afterwards.
    /// </summary>
    static T Popup<T>() where T : PopupTemplate
    {
        GameObject go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Animator));
        go.SetActive(false);
        T popup = go.AddComponent<T>();
        Wire(popup);
        go.SetActive(true);
        return popup;
    }

    /// <summary>Runs frames; a popup's fade animation ends in its event (FadeIn: ShowAnimationComplete, FadeOut: DeactivateGameObject).</summary>
    void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            EngineLoop.Frame();
            // A set flag is cleared before its method is called, so each show or hide completes
            // once rather than on every later frame.
            foreach (PopupTemplate p in UnityEngine.Object.FindObjectsOfType<PopupTemplate>())
            {
                if (p.MyAnimator.GetBool("FadeIn")) { p.MyAnimator.SetBool("FadeIn", false); p.ShowAnimationComplete(); }
                if (p.MyAnimator.GetBool("FadeOut")) { p.MyAnimator.SetBool("FadeOut", false); p.DeactivateGameObject(); }
            }
        }
    }

    [Fact]
    public void RateUsOpensTheStorePageThenNotificationsAndHelpShowInTurn()
    {
        BuildMenu();
        // Three requests arrive in one frame. Rate shows first, and the other two wait and appear
        // in request order as each earlier one closes.
        popups.ShowRateUsPopup();
        popups.ShowNotificationsPopup();
        popups.ShowHelpPopup(PopupType.HelpArea);
        EngineLoop.Frame();
        Assert.Same(popups.ratePopup, popups.GetActualPopup);
        // A tap elsewhere does not close it before its show animation has ended.
        popups.HideActualPopupByTappingElsewhere();
        Frames(2);
        Assert.Same(popups.ratePopup, popups.GetActualPopup);

        popups.ratePopup.ExecuteContinue();
        // The store link can be observed only as a log line, so it is matched in the captured
        // list.
        Assert.Contains("Application.OpenURL: market://details?id=" + Application.identifier, log);
        Frames(2);
        Assert.False(popups.ratePopup.gameObject.activeSelf);
        Assert.Same(popups.notificationsPopup, popups.GetActualPopup);

        popups.notificationsPopup.ExecuteContinue();
        Assert.Contains("Notifications: registered", log);
        Frames(2);
        Assert.Same(popups.helpPopup, popups.GetActualPopup);
        popups.helpPopup.ExecuteContinue();
        Frames(2);
        Assert.Null(popups.GetActualPopup);
        Assert.False(popups.popupBackground.gameObject.activeSelf);
    }

    [Fact]
    public void QuitSavesTheGameBeforeQuittingAndReportsTheLogout()
    {
        BuildMenu();
        bool savedWhenQuitting = false;
        // Reloads the saved settings at the moment the app quits. Music reading false there shows
        // that the change made while the quit popup was open was saved before quitting.
        Action quitting = () =>
        {
            Singleton<GameSettings>.Instance.LoadAll();
            savedWhenQuitting = !Singleton<GameSettings>.Instance.saveData.options.music;
        };
        popups.ShowQuitPopup();
        Frames(2);
        Singleton<GameSettings>.Instance.saveData.options.music = false;
        // Subscribed only around ExecuteContinue, so no later quit in the run reaches this
        // handler.
        Application.quitting += quitting;
        popups.quitPopup.ExecuteContinue();
        Application.quitting -= quitting;
        Assert.True(savedWhenQuitting);
        // The comma after the pid stops a longer id that begins with the same digits from
        // matching.
        Assert.Contains(log, line => line.Contains("ReportLogout(" + Server.Player.Pid + ","));
    }
}
