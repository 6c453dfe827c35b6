/*
 * Keeps one screen from the screens list visible by hiding every screen and then showing the
 * requested one. A screen can be chosen directly or by its ScreenType, and Start shows
 * defaultScreen. Each shown screen's type name is logged to Analytics. The AfterScreen property
 * finds and caches the Afterscreen component of the first screen whose type is Afterscreen.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameScreenController : Singleton<GameScreenController>
{
    public enum ScreenType
    {
        Game,
        Afterscreen,
        AfterscreenIknow,
        AfterscreenPVP,
        AfterscreenPVPDuanShow,
        PVPWaitingExpireTime,
        FriendBattle
    }
    public List<GameScreen> screens;
    public GameScreen defaultScreen;

    private Afterscreen _afterScreen;
    public Afterscreen AfterScreen
    {
        get
        {
            // While nothing has been found the cache stays null, so the search repeats on every
            // access; a matching screen without an Afterscreen component also yields null.
            if (_afterScreen == null)
            {
                for (int i = 0; i < screens.Count; i++)
                {
                    if (screens[i].screenType == ScreenType.Afterscreen)
                    {
                        _afterScreen = screens[i].gameObject.GetComponent<Afterscreen>();
                        break;
                    }
                }
            }
            return _afterScreen;
        }
    }

    private GameScreen currentScreen;

    // Use this for initialization
    void Start()
    {
        SwitchToScreen(defaultScreen);
    }

    public void SwitchToScreen(ScreenType uiScreenType)
    {
        HideAllScreens();

        for (int i = 0; i < screens.Count; i++)
        {
            // Every screen with the matching type is shown, not only the first one; if none match,
            // all screens stay hidden and currentScreen keeps its old value.
            if (screens[i].screenType == uiScreenType)
            {
                ShowScreen(screens[i]);
            }
        }
    }

    /// <summary>
    /// Shows the given screen even if it is not in the screens list; only listed screens get hidden
    /// first.
    /// </summary>
    public void SwitchToScreen(GameScreen screen)
    {
        HideAllScreens();
        ShowScreen(screen);
    }

    void ShowScreen(GameScreen screen)
    {
        Analytics.Instance.logScreenEvent(screen.screenType.ToString());
        screen.Show();
        currentScreen = screen;
    }

    void HideAllScreens()
    {
        for (int i = 0; i < screens.Count; i++)
        {
            screens[i].Hide();
        }
    }
}
