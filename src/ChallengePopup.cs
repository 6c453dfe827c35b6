/*
 * Runs the challenges popup, which has tabs and a loading state. Show opens the tab whose index is
 * held in popupData.customData, shows the loading container until the challenge data request calls
 * back, and logs a page event. RefreshChallengesData initializes each challenge reference from the
 * server entry of the same type. GoToTab activates one tab and animates the selector when the
 * index changes. Hide unlocks popup hiding unless a Facebook login is running, updates the menu
 * bar challenge status and, on the main screen, reruns the guide check.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class ChallengePopup : PopupTemplate
{
	#region Public Members
	public Transform				allContent;

	[Header("Tabs")]
	public BaseTab[]				tabs;
	public TweenScale[]				tabsScale;
	public UIFollow					tabSelectorFollow;
	public TweenRectT				tabSelectorTween;

	[Header("Challenges")]
	public List <BaseChallenge>		challengeRefs;

	[Header("Containers")]
	public GameObject				loadingContainer;
	public GameObject				challengesContainer;

	[Header("Other")]
	public CurrencyEffect			rewardEffect;
	#endregion

	#region Private Members
	private BaseTab					activeTab;
	private int						lastTabIndex;
	#endregion

	public override void Show() 
	{
		base.Show();
		Singleton<PopupManager>.Instance.CanHide = true;
		Init();

	    IDSEventLog.OutGame("Battle_5_person_Page");
    }

	public void RequestChallengesData() 
	{
		// No callback is passed here, so the loading container is left as it is.
		Singleton<DatabaseHandler>.Instance.RequestChallengesData(null);
	}

	#region Tabs & Challenges
	// Gets the challenges status from the server and fills in all the data
	private void Init() 
	{
		ShowLoading(true);
		 // customData must be an int index that is valid for both tabs and tabsScale.
		 GoToTab((int)popupData.customData);

		Singleton<DatabaseHandler>.Instance.RequestChallengesData(delegate {
			ShowLoading(false);
		});
	}

	private void ShowLoading(bool show)
	{
		loadingContainer.SetActive(show);
		challengesContainer.SetActive(!show);
	}
	
	public void RefreshChallengesData() 
	{
		for(int r = 0; r < challengeRefs.Count; r++) 
		{
			for (int d = 0; d < Singleton<GameSettings>.Instance.challengesData.Count; d++)
			{
				// Every matching data entry calls Init, so if several entries share a type the
				// last one wins.
				if(challengeRefs[r].predefinedType == Singleton<GameSettings>.Instance.challengesData[d].type)
				{
					challengeRefs[r].Init(Singleton<GameSettings>.Instance.challengesData[d]);
				}
			}
		}
	}

	public override void ShowAnimationComplete () 
	{
		base.ShowAnimationComplete ();
		tabSelectorFollow.isActive = true;
	}

	public override void Hide()
	{
		if (!Singleton<GameSettings>.Instance.isLoggingFB) 
		{
			Singleton<PopupManager>.Instance.CanHide = true;
		}

		base.Hide();
		tabSelectorFollow.isActive = false;
		Singleton<UIMenuBar>.Instance.CheckChallengeStatus();

		if(Singleton<UIScreenController>.Instance.currentScreen != null && Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.Main)
		{
			UIMain uiMain = Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Main) as UIMain;
			uiMain.CheckGuide();
		}
	}

	public void GoToTab(int tab)
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i].Deactivate();
		}

		tabs[tab].Activate();
		activeTab = tabs[tab];

		// lastTabIndex starts at 0, so an initial GoToTab(0) skips the selector and scale
		// animation.
		if(lastTabIndex != tab)
		{
			tabSelectorFollow.objectToFollow = tabs[tab].transform.Find("TabTarget");

			if(tab == 0)
			{
				// Tab indices above 2 keep the previous tween target but still play the tweens.
				tabSelectorTween.to = new Vector3(453, 160);
			}
			else if(tab == 1)
			{
				tabSelectorTween.to = new Vector3(370, 160);
			}
			else if(tab == 2)
			{
				tabSelectorTween.to = new Vector3(440, 160);
			}

			tabSelectorTween.PlayForward();
			tabsScale[tab].PlayForward();
			// The old tab scales back down while the new one scales up; when the tab is unchanged,
			// this whole block is skipped.
			tabsScale[lastTabIndex].PlayReverse();
			
			lastTabIndex = tab;
		}
	}
	#endregion
}
