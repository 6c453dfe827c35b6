/*
 * Picks the first menu screen at startup from GameSettings flags, then switches screens by hiding
 * the others and showing the target, tracking lastScreen, nextScreen and currentScreen for the
 * static IsCurrentScreen and IsNextScreen queries. It also renders a one-shot camera blur handed
 * to BlurController, fades in a loading overlay, raises a maintenance warning once, and toggles
 * two debug flags.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class UIScreenController : Singleton<UIScreenController>
{
	public BlurOptimized blur;

	public GameObject vignette;

	public GameObject background;

	public GraphicRaycaster raycaster;

	public UIScreen defaultScreen;

	public UIScreen[] screens;

	[HideInInspector]
	public UIScreen currentScreen;

	[Space(20f)]
	public UIScreen lastScreen;

	public UIScreen nextScreen;

	public GameObject loadingScreen;

	public Image loadingBG;

	public Image loadingIcon;

	public Text loadingText;

	public Text dAloneText;

	public Text obstaclesText;

	private Coroutine blurCoroutine;

	private bool testBlurState;

	/// <summary>
	/// Branches are checked in order: a nonzero failGuideState wins, then online play (PK select
	/// only after the main tutorial is finished and when not replaying a friend battle), then
	/// isInZhanDao; isLocalGameOnly is applied last and overrides whichever screen was chosen.
	/// </summary>
	private void Start()
	{
		Singleton<GameSettings>.Instance.ResetDropData();
		Singleton<GameSettings>.Instance.ResetPVPGameDuanInfo();
		if (Singleton<GameSettings>.Instance.failGuideState != 0)
		{
			currentScreen = defaultScreen;
		}
		else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
		{
			Singleton<GameSettings>.Instance.ResetAIState();
            
			if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.Finished)
			{
				
				if (Singleton<GameSettings>.Instance.isFriendBattlePlayAgain)
				{
					if (Singleton<GameSettings>.Instance.isInZhanDao)
					{
                        currentScreen = GetScreen(UIScreenType.WorldMap);
					}
					else
					{
                        currentScreen = defaultScreen;
                    }
					
				}
				else
				{
					currentScreen = GetScreen(UIScreenType.PKPlayerSelect);
				}
			}
			else
			{
				currentScreen = defaultScreen;
			}
		}
		else if (Singleton<GameSettings>.Instance.isInZhanDao)
		{
			currentScreen = GetScreen(UIScreenType.WorldMap);
		}
		else
		{
			currentScreen = defaultScreen;
		}
		if (Singleton<GameSettings>.Instance.isLocalGameOnly)
		{
			currentScreen = GetScreen(UIScreenType.UnitSelection);
		}
		SwitchToScreen(currentScreen);
	}

	private void Update()
	{
		if (Singleton<GameSettings>.Instance.maintenanceData.shouldWarn && !Singleton<GameSettings>.Instance.maintenanceData.alreadyWarned)
		{
			// The flag is set before the popup opens so the warning fires once instead of every
			// frame.
			Singleton<GameSettings>.Instance.maintenanceData.alreadyWarned = true;
			Singleton<PopupManager>.Instance.ShowMaintenanceWarningPopup();
		}
	}

	public void SwitchToScreen(UIScreenType uiScreenType)
	{
		// Moving between the unit selection and upgrade screens, in either direction, keeps the
		// UnitSelection screen visible behind; any other switch passes None and hides every screen
		// not typed None.
		HideAllScreens((currentScreen is UnitSelectionScreen && uiScreenType == UIScreenType.UpgradeScreen) || (currentScreen is UpgradeScreen && uiScreenType == UIScreenType.UnitSelection) ? UIScreenType.UnitSelection : UIScreenType.None);
		lastScreen = currentScreen;
		// Leaving the world map hides the menu bar and entering it shows the bar.
		if (lastScreen != null && lastScreen.screenType == UIScreenType.WorldMap)
		{
			Singleton<UIMenuBar>.Instance.Hide(false);
		}
		if (uiScreenType == UIScreenType.WorldMap)
		{
			Singleton<UIMenuBar>.Instance.Show();
		}
		// Every screen with a matching type is shown; if none matches, all stay hidden and
		// currentScreen is left unchanged.
		for (int i = 0; i < screens.Length; i++)
		{
			if (screens[i].screenType == uiScreenType)
			{
				ShowScreen(screens[i]);
			}
		}
	}

	private void OnEnable()
	{
	}


	public void SwitchToScreen(UIScreen screen)
	{
		HideAllScreens((currentScreen is UnitSelectionScreen && screen is UpgradeScreen) || (currentScreen is UpgradeScreen && screen is UnitSelectionScreen) ? UIScreenType.UnitSelection : UIScreenType.None);
		lastScreen = currentScreen;
		nextScreen = screen;
		ShowScreen(screen);
	}

	private void ShowScreen(UIScreen screen)
	{
		Analytics.Instance.logScreenEvent(screen.screenType.ToString());
		// The back action is cleared on every switch, so a screen that needs one must set it again
		// when shown.
		if ((bool)Singleton<CurrencyBar>.Instance)
		{
			Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
		}
		// nextScreen is set before Show and currentScreen after it, so during Show IsNextScreen
		// already matches the new screen while IsCurrentScreen still reports the old one.
		nextScreen = screen;
		screen.Show();
		currentScreen = screen;
	}

	private void HideAllScreens(UIScreenType ignoredScreen = UIScreenType.None)
	{
		for (int i = 0; i < screens.Length; i++)
		{
			if (screens[i].screenType != ignoredScreen)
			{
				screens[i].Hide();
			}
		}
	}

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset, filling screens with
	/// every active UIScreen in the scene.
	/// </summary>
	private void Reset()
	{
		screens = Object.FindObjectsOfType<UIScreen>();
	}

	public void GoToGame()
	{
	}

	public void SetDebugAlone()
	{
		GameSettings.debugAlone = !GameSettings.debugAlone;
		dAloneText.text = "Alone = " + GameSettings.debugAlone;
	}

	public void SetObstacles()
	{
		GameSettings.obstacles = !GameSettings.obstacles;
		obstaclesText.text = "Obstacles " + GameSettings.obstacles;
	}

	public UIScreen GetScreen(UIScreenType screenType)
	{
		for (int i = 0; i < screens.Length; i++)
		{
			if (screens[i].screenType == screenType)
			{
				return screens[i];
			}
		}
		return null;
	}

	public T GetScreen<T>(UIScreenType screenType)
	{
		return (T)System.Convert.ChangeType(GetScreen(screenType), typeof(T));
	}

	public static bool IsCurrentScreen(UIScreenType screenType)
	{
		// The bool casts use Unity's object test, so a missing or destroyed controller or screen
		// gives false.
		if ((bool)Singleton<UIScreenController>.Instance)
		{
			if ((bool)Singleton<UIScreenController>.Instance.currentScreen && Singleton<UIScreenController>.Instance.currentScreen.screenType == screenType)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	public static bool IsNextScreen(UIScreenType screenType)
	{
		if ((bool)Singleton<UIScreenController>.Instance)
		{
			if ((bool)Singleton<UIScreenController>.Instance.nextScreen && Singleton<UIScreenController>.Instance.nextScreen.screenType == screenType)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	[ContextMenu("Test Blur")]
	public void TestBlur()
	{
		testBlurState = !testBlurState;
		SetBlur(testBlurState, Singleton<BlurController>.Instance.image, true);
	}

	/// <summary>
	/// Stops any stored coroutine, sets BlurController to the opposite final state, then renders
	/// one blurred frame synchronously through BlurUpdate.
	/// </summary>
	public void SetBlur(bool state, RawImage image = null, bool includeUI = false)
	{
		if (blurCoroutine != null)
		{
			StopCoroutine(blurCoroutine);
		}
		SetFinalBlurState(!state);
		BlurUpdate(state, image, includeUI);
	}

    /// <summary>
    /// Renders the blur camera once and switches the effect off again: with state true it renders
    /// at blurSize 10 and hands blur.rt to BlurController, hiding the vignette when includeUI is
    /// set; with state false it disables the blurred image, shows the vignette and renders at size
    /// 0.
    /// </summary>
    private void BlurUpdate(bool state, RawImage image = null, bool includeUI = false)
	{
		blur.enabled = true;
		blur.blurIterations = 2;
		blur.blurSize = 0f;
		blur.downsample = 2;
		float blurSize = (state ? 0 : 10);
		float num2 = (state ? 10 : 0);
		if (!state)
		{
			blur.blurSize = blurSize;
			Singleton<BlurController>.Instance.DisableBlurredImage(image);
			vignette.SetActive(true);
		}
		blur.blurSize = num2;
		blur.GetCamera.Render();
		blur.enabled = false;
		blur.blurIterations = 0;
		blur.blurSize = 0f;
		if (state)
		{
			Singleton<BlurController>.Instance.EnableBlurredImage(blur.rt, image);
			if (includeUI)
			{
				Singleton<BlurController>.Instance.c.cullingMask |= 32;
				vignette.SetActive(false);
			}
		}
		blurCoroutine = null;
	}

	private void SetFinalBlurState(bool state)
	{
		if (state)
		{
			Singleton<BlurController>.Instance.EnableBlurredImage(blur.rt);
		}
		else
		{
			Singleton<BlurController>.Instance.DisableBlurredImage();
		}
	}

	public void ShowLoadingScreen()
	{
		StartCoroutine(IE_ShowLoading());
	}

	private IEnumerator IE_ShowLoading()
	{
		loadingScreen.SetActive(true);
		Functions.SetColorAlpha(loadingIcon, 0.5f);
		Functions.SetColorAlpha(loadingBG, 0.5f);
		Functions.SetColorAlpha(loadingText, 0.5f);
		// Alpha starts at 0.5 and rises by 4 per second, so the fade takes about 0.125 s, roughly
		// 8 frames at 60 fps; the overlay is not hidden here.
		float t = 0.5f;
		while (t < 1f)
		{
			t += Time.deltaTime * 4f;
			Functions.SetColorAlpha(loadingIcon, t);
			Functions.SetColorAlpha(loadingBG, t);
			Functions.SetColorAlpha(loadingText, t);
			yield return null;
		}
	}
}
