/*
 * Shows the opponent ladder of one tournament, picked by popupData.areaIndex and tourneyIndex, and
 * runs the buttons, tutorial cues and win or loss effects around it. Show clears the old rows and
 * hides every button, then starts RequestData. RequestData waits for pending database work,
 * fetches the tournament and builds one row per opponent. It then chooses which of play, save or
 * okay to show. It compares the settings held before the fetch with the refreshed ones to pick the
 * won, lost or neutral path and the scroll position. ExecutePlay, ExecuteSave and ExecuteClose are
 * the button handlers, and the save helpers share saveIndex, currentOpponentIndex and the
 * turnOffSave switch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.SocialPlatforms;
public class TourneyListPopup : PopupTemplate
{
    //Singleton
    public static TourneyListPopup Instance;

    //Gameobjects
    public Text tourneyIndex;
    public Text free;
    public Image tourneyCell;
    public GameObject playGO;
    public GameObject saveGO;
    public GameObject okayGO;
    public GameObject AACloseGO;

    //Buttons
    public Button playButton;
    public Button saveButton;

    //Ui Elements
    public TweenPosition saveTween;
    public UISimpleFollow saveFollow;
    public GameObject saveCostContainer;
    public GameObject coinsCostGO;
    public GameObject gemsCostGO;
    public GameObject videoCostGO;

    [Header("Tutorial")]
    public GameObject saveStep;
    public GameObject saveTutorial;
    public TweenScale saveScale;

    //Animations

    public Animation saveClickAnimation;

    //Save
    private int saveIndex;
    /// <summary>
    /// Copied from the fetched tournament in RequestData. A value equal to the opponent count means
    /// every opponent is beaten, so okay is shown instead of play and save.
    /// </summary>
    private int currentOpponentIndex;

    //Opponents
    public List<UITourneyListItem> opponentsList = new List<UITourneyListItem>(); 

    public int OpponentsCount
    {
        get
        {
            return opponentsList.Count;
        }
    }

    /// <summary>
    /// Walks the whole list on each call and counts rows whose IsDefeated is set; an empty list
    /// gives 0.
    /// </summary>
    public int DefeatedOpponentCount
    {
        get
        {
            int defeatedCount = 0;

            for (int i = 0; i < opponentsList.Count; i++)
            {
                var opponent = opponentsList[i];
                if(opponent.IsDefeated)
                {
                    defeatedCount += 1;
                }
            }

            return defeatedCount;
        }
    }

    /// <summary>
    /// Intro guide state: None until InitPopupGuide, Intro during the fade and Play once the timer
    /// runs out. While it is Intro, ExecutePlay is ignored and RequestData leaves play and save
    /// hidden.
    /// </summary>
    public PopupGuideState AAPopupGuideState;
    public Image AAFadeBackground;
    public GameObject AATextTip;
    public GameObject AAGuideHand;
    public GameObject AATextTip_MoreOpponents;
    /// <summary>
    /// Set when a tournament win dips the music, so ExecuteClose knows to bring the volume back.
    /// </summary>
    private bool fadedMusic;
    void Awake()
    {
        // Runs the base setup first, then publishes this component as Instance; another instance
        // that wakes later would replace it.
        base.Awake();
        Instance = this;
    }

    /// <summary>
    /// Starts true. While it is true, UpdateSaveStatus and SetSavebuttonState return at once and
    /// ShowSaveTutorialText only marks the tutorial as seen.
    /// </summary>
    bool turnOffSave = true;

    /// <summary>
    /// Cached in Show; RequestData and ExecuteSave read through it, so Show has to run first.
    /// </summary>
    GameSettings gs;

    //Components
    public Text coinsCost;
    public Text gemsCost;

    public Transform loading;
    public ScrollRect scroll;
	public Transform scrollViewContent;
	public Transform listItemPrefab;

	//Particles
	public ParticleSystem fireworks;

    public override void Show()
    {
        base.Show();

        //The popup opens.
        if (Singleton<PopupManager>.Instance.CanHide)
        {
            // Runs only while the manager allows hiding. In the MenuTourney1 tutorial state hiding
            // is locked and nothing here releases it. Otherwise it is locked, wasDelayed is
            // flagged and IE_DelayCanHide is started; ExecuteClose unlocks only when wasDelayed is
            // set.
            if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourney1)
            {
                Singleton<PopupManager>.Instance.CanHide = false;
            }
            else
            {
                wasDelayed = true;
                Singleton<PopupManager>.Instance.CanHide = false;
                StartCoroutine(IE_DelayCanHide());
            }
        }

        // End-of-tournament tweens are reset so the end sequence from an earlier view is not left
        // showing while the new list loads.
        Singleton<AnimationSequenceController>.Instance.ResetTweens(AnimationSequenceType.TournamentEnd);

        gs = Singleton<GameSettings>.Instance;

        // Rows are rebuilt from scratch by RequestData, so both the list and the scroll content
        // are emptied; old entries would otherwise point at destroyed rows.
        opponentsList.Clear();

        int count = scrollViewContent.childCount;
		for(int i = count - 1; i >= 0; i--){
            //We do reverse because list changes while destroying
			Destroy(scrollViewContent.GetChild(i).gameObject);
		}

        // The save cost panel goes back to its hidden start position; SetSavebuttonState slides it
        // in again when saving is allowed.
        saveTween.ResetToStart();
        saveTutorial.SetActive(false);

        // All three action buttons start hidden. RequestData later shows play and save, or only
        // okay once every opponent is beaten.
        playGO.SetActive(false);
        saveGO.SetActive(false);
        okayGO.SetActive(false);
        // The cost icons are reset only when a cost container is assigned, the same check
        // RequestData uses before filling them.
        if (saveCostContainer)
        {
            coinsCostGO.SetActive(false);
            gemsCostGO.SetActive(false);
            videoCostGO.SetActive(false);
        }

        // The number shown is one-based: tourneyIndex 0 displays "1".
        tourneyIndex.text = (popupData.tourneyIndex + 1).ToString();

        // Area colours are read from the world map only when it is the current screen; otherwise
        // the cell and number keep their previous colours.
        if(UIScreenController.IsCurrentScreen(UIScreenType.WorldMap))
        {
            UIWorldMap worldMap = Singleton<UIScreenController>.Instance.currentScreen as UIWorldMap;
            tourneyCell.color = worldMap.areas[popupData.areaIndex].unlockedColor;
            tourneyIndex.color = worldMap.areas[popupData.areaIndex].textColor;
        }

        // A leftover next-area hint is hidden and its reference cleared, so it does not reappear
        // behind the popup.
        if(Singleton<GameSettings>.Instance.activeNextAreaHintGO)
        {
            Singleton<GameSettings>.Instance.activeNextAreaHintGO.SetActive(false);
            Singleton<GameSettings>.Instance.activeNextAreaHintGO = null;
        }

		// The coroutine runs at once up to its first yield, so the loading indicator is active
		// before the guide objects below are hidden.
		StartCoroutine(RequestData());

        AAGuideHand.SetActive(false);
        AAFadeBackground.gameObject.SetActive(false);
        AATextTip.SetActive(false);
        AATextTip_MoreOpponents.SetActive(false);

        // The close button is hidden during the MenuTourney2 tutorial state. The null checks keep
        // this line from failing when settings or save data are missing.
        if (Singleton<GameSettings>.Instance != null && Singleton<GameSettings>.Instance.saveData != null && Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourney2)
        {
            AACloseGO.SetActive(false);
        }
        else
        {
            AACloseGO.SetActive(true);
        }

        // During the BattleStart guide step the play button starts disabled; DoNewGuide enables it
        // about a second after that guide starts.
        if(NewTutorialManager.Instance.ZhaoDaoState == NewZhanDaoState.BattleStart)
        {
            Button btn = playGO.GetComponent<Button>();
            btn.enabled = false;
        }
        else
        {
            Button btn = playGO.GetComponent<Button>();
            btn.enabled = true;
        }
    }

    /// <summary>
    /// Started by RequestData once the rows exist. It waits one frame for layout and shows the tip,
    /// then after 0.3 s registers play as a Button target and the tip and scroll view as None
    /// targets. It then offsets the guide and starts it with the hand hidden. After another second
    /// it enables play and shows the hand, so play cannot be tapped before the pointer appears.
    /// </summary>
    IEnumerator DoNewGuide()
    {
        yield return new WaitForEndOfFrame();
        AATextTip.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.3f);
        NewGuideManagerCanvas.Instance.BeginGuide();
        NewGuideManagerCanvas.Instance.PrepareGuide(playGO, GuideOverType.Button);
        NewGuideManagerCanvas.Instance.PrepareGuide(AATextTip, GuideOverType.None);
        NewGuideManagerCanvas.Instance.PrepareGuide(scroll.gameObject, GuideOverType.None);
        NewGuideManagerCanvas.Instance.SetGuideOffset(new Vector3(1.5f, 0, 0));
        NewGuideManagerCanvas.Instance.StartGuide();
        NewGuideManagerCanvas.Instance.HideHand();

        yield return new WaitForSeconds(1f);

        Button btn = playGO.GetComponent<Button>();
        btn.enabled = true;

        NewGuideManagerCanvas.Instance.ShowHand();
        
    }

    /// <summary>
    /// First-run intro, only in MenuTourney1 with no guide state yet: turns on the dim background,
    /// tip and play button, moves the state to Intro and resets a 2-second timer and a transparent
    /// fade. The None check stops a second call from restarting the intro.
    /// </summary>
    public void InitPopupGuide()
    {
        //! 新手第一次跑游戏引导
        AAGuideHand.SetActive(false);
        if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourney1 && AAPopupGuideState == PopupGuideState.None)
        {
            AAFadeBackground.gameObject.SetActive(true);

            AATextTip.SetActive(true);
            playGO.SetActive(true);

            AAPopupGuideState = PopupGuideState.Intro;
            AAIntroTime = 2;
            AAFadebackgroundAlpha = 0f;
            SetImageAlpha(AAFadeBackground, AAFadebackgroundAlpha);
        }
    }

    /// <summary>
    /// Closes the tip and reports the BattleStart step finished, the same steps ExecutePlay takes
    /// in that state.
    /// </summary>
    private void NewGuideManagerCanvas_Instance_event_BtnClickAction()
    {
        AATextTip.SetActive(false);
        NewTutorialManager.Instance.ZhaoDaoGuideStateFinish(NewZhanDaoState.BattleStart);
    }

    /// <summary>
    /// Uses Time.deltaTime, so it keeps time only when called once per frame. The background alpha
    /// rises by deltaTime and is capped at 0.5, while the 2-second timer counts down. At 60 fps
    /// alpha reaches 0.5 after 30 frames and the timer ends near frame 120. At that point the state
    /// becomes Play, play and the hand appear, MenuTourney1 is reported complete and
    /// startGameTutorialShowed is set.
    /// </summary>
    public void DoPopupGuideIntro()
    {
        if (AAPopupGuideState == PopupGuideState.Intro)
        {
            AAFadebackgroundAlpha += Time.deltaTime;
            if (AAFadebackgroundAlpha > 0.5f)
            {
                AAFadebackgroundAlpha = 0.5f;
            }
            SetImageAlpha(AAFadeBackground, AAFadebackgroundAlpha);

            AAIntroTime -= Time.deltaTime;
            if (AAIntroTime <= 0)
            {
                Debug.LogError("this.AAIntroTime <= 0");
                AAPopupGuideState = PopupGuideState.Play;
                playGO.SetActive(true);
                AAGuideHand.SetActive(true);

                StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestCompleteTutorialState(TutorialState.MenuTourney1));
                Singleton<GameSettings>.Instance.saveData.startGameTutorialShowed = true;
            }
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Current intro fade alpha, from 0 up to the 0.5 cap.
    /// </summary>
    float AAFadebackgroundAlpha;

    /// <summary>
    /// Seconds left in the intro; InitPopupGuide resets it to 2.
    /// </summary>
    private float AAIntroTime = 2;

    /// <summary>
    /// Shows the more-opponents tip only if it has never been shown and the list holds exactly two
    /// rows. The flag is saved at once with SaveAll so the tip does not come back. With any other
    /// row count nothing changes.
    /// </summary>
    public void DoPopupGuide_MoreOpponents()
    {
        SaveData saveData = Singleton<GameSettings>.Instance.saveData;
        if (!saveData.startGameTutorialShowed_MoreOpponents)
        {
            if (opponentsList.Count == 2)
            {
                AATextTip_MoreOpponents.SetActive(true);
                Singleton<GameSettings>.Instance.saveData.startGameTutorialShowed_MoreOpponents = true;
                Singleton<GameSettings>.Instance.SaveAll();
            }
        }
    }

    /// <summary>
    /// Color is a struct, so it is copied, changed and assigned back; the alpha cannot be set on
    /// image.color in place.
    /// </summary>
    void SetImageAlpha(Image image, float alpha)
    {
        Color imageColor = image.color;
        imageColor.a = alpha;
        image.color = imageColor;
    }

    /// <summary>
    /// Coroutine that fills the list after Show, then picks the buttons, the animation path and the
    /// scroll position.
    /// </summary>
    IEnumerator RequestData()
    {
        loading.gameObject.SetActive(true);

        // Polls once per frame until battle results and area data are no longer pending, so the
        // tournament request runs after them.
        while(Singleton<DatabaseHandler>.Instance.waitingForSendBattleResults || Singleton<DatabaseHandler>.Instance.waitingForAreasData)
        {
            yield return null;
        }

		// Taken before the fetch so it can be compared with the refreshed entry below to detect
		// won or lost progress.
		TournamentSettings oldTS = gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex];

		yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestTournamentData(popupData.areaIndex, popupData.tourneyIndex));

        // If the fetch left the area or tournament index out of range, the popup closes instead of
        // drawing rows.
        if (!Functions.IsIndexValid(Singleton<GameSettings>.Instance.areas, popupData.areaIndex) || !Functions.IsIndexValid(Singleton<GameSettings>.Instance.areas[popupData.areaIndex].tournaments, popupData.tourneyIndex))
        {
            Hide();
            yield break;
        }

        var ts = gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex];

        // 如果没有网络链接
        // 没有Opponents数据
        if (ts.opponents == null)
        {
            // Stops with the loading indicator still on and every action button hidden.
            yield break;
        }


        loading.gameObject.SetActive(false);

        List<OpponentSettings> os = ts.opponents;
        for (int i = 0; i < os.Count; i++)
        {
            // SetParent keeps world position by default, which can change local scale under a
            // scaled canvas, so the scale is set back to one afterwards.
            Transform li = Instantiate(listItemPrefab);
            li.SetParent(scrollViewContent);
            li.localScale = Vector3.one;
            UITourneyListItem item = li.GetComponent<UITourneyListItem>();
            // The fifth argument counts down: with 5 opponents, row 0 gets 5 and row 4 gets 1. The
            // three index flags are i equal to, i below, and i below one less than
            // currentOpponentIndex. With index 2, row 2 gets the first flag, rows 0 and 1 get the
            // second and only row 0 gets the last.
            item.Init(ts.charID, os[i].fbID, os[i].charID, os[i].name,  os.Count - i, os[i].exp, os[i].score, i == ts.currentOpponentIndex ? true : false, i < ts.currentOpponentIndex ? true : false, false, i < ts.currentOpponentIndex - 1 ? true : false);
            opponentsList.Add(item);
        }

        currentOpponentIndex = ts.currentOpponentIndex;

        // An index below the count means a match remains, so play and save are shown unless the
        // intro is running; InitPopupGuide and DoPopupGuideIntro reveal play themselves.
        if(currentOpponentIndex < os.Count)
        {
            if (AAPopupGuideState != PopupGuideState.Intro)
            {
                playGO.SetActive(true);
                saveGO.SetActive(true);
            }

            // Save state and costs are shown only after the save tutorial has been seen.
            if (Singleton<GameSettings>.Instance.saveData.saveTutorialShowed)
            {
                UpdateSaveStatus(ts.saveIndex);

                //We only enable the container when we have a saveCostContainer
                if (saveCostContainer != null)
                {
                    // Costs appear only after at least one win. Only the first areaSavesData entry
                    // for this area is used: the break leaves the loop even when its saveType is
                    // beyond saveCost, and then every cost icon stays hidden.
                    if (currentOpponentIndex > 0)
                    {
                        for (int i = 0; i < gs.areaSavesData.Length; i++)
                        {
                            if (gs.areaSavesData[i].area == popupData.areaIndex)
                            {
                                if (gs.areas[popupData.areaIndex].saveType < gs.areaSavesData[i].saveCost.Count)
                                {
                                    var saveType = gs.areaSavesData[i].GetCurrency(gs.areas[popupData.areaIndex].saveType);
                                    var saveCost = gs.areaSavesData[i].GetCost(gs.areas[popupData.areaIndex].saveType);

                                    // A cost above the player's balance disables the save button
                                    // without moving the cost panel, but the price is still shown.
                                    // Any currency other than coins or gems shows the video icon.
                                    if (saveType == Currency.coins)
                                    {
                                        if (saveCost > gs.playerData.coins)
                                        {
                                            SetSavebuttonState(false, false);
                                        }
                                        coinsCostGO.SetActive(true);
                                        coinsCost.text = saveCost.ToString();
                                    }
                                    else if (saveType == Currency.gems)
                                    {
                                        if (saveCost > gs.playerData.gems)
                                        {
                                            SetSavebuttonState(false, false);
                                        }
                                        gemsCostGO.SetActive(true);
                                        gemsCost.text = saveCost.ToString();
                                    }
                                    else
                                    {
                                        videoCostGO.SetActive(true);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        else
        {
            okayGO.SetActive(true);
        }

        // The guide starts only after the rows and buttons exist, so it can highlight them.
        if (NewTutorialManager.Instance.ZhaoDaoState == NewZhanDaoState.BattleStart)
        {
            StartCoroutine(DoNewGuide());
        }

        // Starts scrolled to the bottom; the neutral path below may move it after a frame.
        scroll.normalizedPosition = Vector2.zero;

        bool other = false;

        // A higher opponent index than before plays the won sequence. If the tournament is now
        // won, it also plays the win sound and fireworks, dips the music and plays the end
        // sequence. A lower index plays the lost sequence. An equal index, or an old entry that
        // was never initialized, takes the neutral path.
        if (oldTS.initialized)
        {
            if(oldTS.currentOpponentIndex < ts.currentOpponentIndex)
            {
                Singleton<AnimationSequenceController>.Instance.PlayAnimationSequence(AnimationSequenceType.TourneyWon, null);
                if (ts.tournamentStatus == TournamentStatus.Won)
                {
                    Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.tourneyWin, false, 1);
                    fireworks.Play();

                    // Recorded so ExecuteClose can bring the music back to full volume.
                    Singleton<AudioManager>.Instance.FadeSource(AudioManager.SourceType.music, 0.2f, 0.1f);
                    fadedMusic = true;

                    Singleton<AnimationSequenceController>.Instance.ResetToStart(AnimationSequenceType.TournamentEnd);
                    Singleton<AnimationSequenceController>.Instance.PlayAnimationSequence(AnimationSequenceType.TournamentEnd, null);
                    Debug.Log("<color=red>PLAYING</color>");
                }
            }
            else if(oldTS.currentOpponentIndex > ts.currentOpponentIndex)
            {
                Singleton<AnimationSequenceController>.Instance.PlayAnimationSequence(AnimationSequenceType.TourneyLost, null);
            }
            else
            {
                other = true;
            }
        }
        else
        {
            other = true;
        }

        // The neutral path waits one frame for the layout to settle before scrolling. A won
        // tournament jumps the end sequence to its final state and scrolls to the top. Otherwise
        // the position is index/count, plus 1/(count-1) past the third opponent: index 2 of 8
        // gives 0.25, and index 5 of 8 gives 0.625 + 0.143 ≈ 0.768.
        if (other)
        {
            if(ts.tournamentStatus == TournamentStatus.Won)
            {
                Singleton<AnimationSequenceController>.Instance.ResetToEnd(AnimationSequenceType.TournamentEnd);
                yield return new WaitForEndOfFrame();
                scroll.normalizedPosition = new Vector2(0, 1);
            }
            else
            {
                yield return new WaitForEndOfFrame();
                scroll.verticalNormalizedPosition = (float)currentOpponentIndex / (os.Count) + (currentOpponentIndex > 3 ? 1 / ((float)os.Count - 1) : 0);
            }
        }

    }

    /// <summary>
    /// Returns at once while turnOffSave is set. Otherwise it clears every row's save icon, then
    /// treats 0 as no save: saving is enabled only after at least one win. A positive index marks
    /// that row if it is in range, and saving is disabled only when the save already sits at the
    /// current opponent. For example, save 2 with current 3 enables saving, while save 3 with
    /// current 3 disables it.
    /// </summary>
    public void UpdateSaveStatus(int sIndex)
    {
        if (turnOffSave)
        {
            return;
        }

        for (int i = 0; i < opponentsList.Count; i++)
        {
            UITourneyListItem item = opponentsList[i];
            item.SetSaveIcon(false);
        }

        // If the free-save tutorial label is visible, the status update also closes the tutorial.
        if (free.gameObject.activeInHierarchy)
        {
            HideSaveTutorial();
        }

        saveIndex = sIndex;

        if (saveIndex > 0)
        {
            if (saveIndex == currentOpponentIndex)
            {
                //If we are saved on same opponent
                SetSavebuttonState(false);
            }
            else
            {
                //If we are saved on a different opponent than current
                SetSavebuttonState(true);
            }

            if (saveIndex < opponentsList.Count)
            {
                UITourneyListItem item = opponentsList[saveIndex];
                item.SetSaveIcon(true);
            }
        }
        else
        {
            if (currentOpponentIndex > 0)
            {
                //If not saved but has passed opponents
                SetSavebuttonState(true);
            }
            else
            {
                //If not saved and has not passed opponents
                SetSavebuttonState(false);
            }
        }
    }

    /// <summary>
    /// Switches the button and its EventTrigger together, so pointer triggers stop along with
    /// clicks. When setContainer is set and a container exists, enabling slides the cost panel in
    /// and pins it to the current opponent's row. Disabling reverses the slide only once it has
    /// finished, then unpins the panel. The row lookup needs currentOpponentIndex within the built
    /// list.
    /// </summary>
    void SetSavebuttonState(bool state, bool setContainer = true)
    {
        if (turnOffSave)
        {
            return;
        }

        saveButton.interactable = state;
        saveButton.GetComponent<UnityEngine.EventSystems.EventTrigger>().enabled = state;

        if (setContainer && saveCostContainer != null)
        {
            if (state)
            {
                saveTween.PlayForward(true);
                saveFollow.objectToFollow = opponentsList[currentOpponentIndex].GetComponent<RectTransform>();
            }
            else
            {
                if (saveTween.IsEnded())
                    saveTween.PlayReverse(true);

                saveFollow.objectToFollow = null;
            }
        }
    }

    public void ExecutePlay()
    {
        //新手第一次跑游戏引导
        if (AAPopupGuideState == PopupGuideState.Intro)
        {
            // Play is ignored while the intro fade is running; DoPopupGuideIntro moves the state
            // to Play when its timer ends.
            return;
        }

        // 虚拟引导
        if (NewTutorialManager.Instance.ZhaoDaoState == NewZhanDaoState.BattleStart)
        {
            AATextTip.SetActive(false);
            NewTutorialManager.Instance.ZhaoDaoGuideStateFinish(NewZhanDaoState.BattleStart);
        }

        // UnitSelection总是从World Map进入
        var screen = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
        if (screen != null)
        {
            screen.lastArea = -2;
        }

        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.UnitSelection);
        // Hiding is allowed again before Hide below, since Show or the save tutorial may have
        // locked it.
        Singleton<PopupManager>.Instance.CanHide = true;

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay, false, 1);

        // Each tutorial step hides the currency bar and back button only once: its showed flag is
        // set and saved straight away so later plays skip it. Only the MenuTourney2 step also logs
        // a tutorial event.
        if (Singleton<GameSettings>.Instance != null && Singleton<GameSettings>.Instance.saveData != null)
        {
            // 同Area的Tourney第一次从Tourney1转到Tourney2
            if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourney2 && !Singleton<GameSettings>.Instance.saveData.tutorialStateMenuTourney2Showed)
            {
                Singleton<CurrencyBar>.Instance.SetVisibility(false);
                Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
                Singleton<GameSettings>.Instance.saveData.tutorialStateMenuTourney2Showed = true;
                Singleton<GameSettings>.Instance.SaveAll();

                IDSEventLogManager.instance.Tutorial("Island_1_Second_Pass_01start", "", "");
            }
            // 上一个Area的Tournament完成后，转到下一个Area
            else if (Singleton<GameSettings>.Instance.saveData.tutorialState == TutorialState.MenuTourneyWon && !Singleton<GameSettings>.Instance.saveData.tutorialStateMenuTourneyWonShowed)
            {
                Singleton<CurrencyBar>.Instance.SetVisibility(false);
                Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
                Singleton<GameSettings>.Instance.saveData.tutorialStateMenuTourneyWonShowed = true;
                Singleton<GameSettings>.Instance.SaveAll();
            }
        }

        Hide();

    }

    /// <summary>
    /// Marks the save in save data and calls SaveAll before any request or ad. It then handles
    /// every areaSavesData entry for this area. A free save type plays a rewarded ad unless the
    /// free tutorial label is visible; any other case sends the server request, with freeVideo true
    /// when that label shows. currencyType and cost from that step drive the analytics below.
    /// </summary>
    public void ExecuteSave()
    {
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1);

        // Tournament is one-based here while Opponent is the raw zero-based current index.
        var message = "Area: " + popupData.areaIndex.ToString() + " Tournament: " + (popupData.tourneyIndex + 1).ToString() + " Opponent: " + gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].currentOpponentIndex;
		Analytics.Instance.logSaveTournamentEvent (message);

        gs.saveData.savedTournament = true;
        gs.shouldUpdateSavedStates = true;
        Singleton<GameSettings>.Instance.SaveAll();

        string currencyType = string.Empty;
        int cost = 0;

        for (int i = 0; i < gs.areaSavesData.Length; i++)
        {
            if(gs.areaSavesData[i].area == popupData.areaIndex)
            {
                var saveType = gs.areaSavesData[i].GetCurrency(gs.areas[popupData.areaIndex].saveType);
                cost = gs.areaSavesData[i].GetCost(gs.areas[popupData.areaIndex].saveType);

                bool freeVideo = false;

                if(free.gameObject.activeInHierarchy)
                {
                    freeVideo = true;
                }

                if (saveType == Currency.free && !freeVideo)
                {
                    Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.save);
                    var analyticsEvent = new Dictionary<string, object>
                    {
                        { "source", "save"},
                        {"island_number", popupData.areaIndex },
                        {"tournament_number", popupData.tourneyIndex + 1 },
                        {"matches_won", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].currentOpponentIndex },
                        {"match_count", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].opponents.Count },
                        {"coins_earned", string.Empty },
                        {"gems_earned", string.Empty },
                    };
                    Analytics.Instance.VideoStart(analyticsEvent);
                    Analytics.Instance.logRewardedVideoEvent("SaveTourney");
                    currencyType = "video";
                    cost = 0;
                }
                else
                {
                    Singleton<DatabaseHandler>.Instance.SendRequestSaveTournament(popupData.areaIndex, popupData.tourneyIndex, freeVideo);
                    if (saveType == Currency.coins)
                        currencyType = "coins";
                    else if (saveType == Currency.gems)
                        currencyType = "gems";
                }
            }
        }
        //Log event if we dont have enough coins or gems
        //Cannot log the event in DatabaseHandler because we need currencyType variable
        bool doAnalyticsEvent = false;
        // A purchase is logged only when the balance is strictly above the cost, so a balance
        // equal to the cost logs neither event. A video save always logs, with cost 0. If no entry
        // matched the area, currencyType stays empty and nothing is logged.
        if (currencyType.Equals("coins"))
        {
            if(Singleton<GameSettings>.Instance.playerData.coins > cost)
            {
                Analytics.Instance.logPurchaseEvent("save progress", Currency.coins, cost, "save");
                doAnalyticsEvent = true;
            }
        }
        else if (currencyType.Equals("gems"))
        {
            if (Singleton<GameSettings>.Instance.playerData.gems > cost)
            {
                Analytics.Instance.logPurchaseEvent("save progress", Currency.gems, cost, "save");
                doAnalyticsEvent = true;
            }
        }
        else if(currencyType.Equals("video"))
        {
            doAnalyticsEvent = true;
        }

        if(doAnalyticsEvent)
        {
            // saved_before is true for a positive save index, the same rule UpdateSaveStatus uses,
            // where 0 means no save.
            var analyticsEvent = new Dictionary<string, object>
            {
                { "cost_type", currencyType},
                {"cost_amount", cost },
                {"island_number", popupData.areaIndex },
                {"tournament_number", popupData.tourneyIndex + 1 },
                {"matches_won", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].currentOpponentIndex },
                {"match_count", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].opponents.Count },
                {"saved_before", gs.areas[popupData.areaIndex].tournaments[popupData.tourneyIndex].saveIndex > 0 ? true : false},
            };
            Analytics.Instance.Save(analyticsEvent);
        }
    }

    /// <summary>
    /// Unlocks hiding only when Show took the delayed path, and fades the music back up if a win
    /// dipped it. It then plays the tap sound and hides.
    /// </summary>
    public void ExecuteClose()
    {
        if(wasDelayed)
        {
            Singleton<PopupManager>.Instance.CanHide = true;
        }

        if(fadedMusic)
        {
            Singleton<AudioManager>.Instance.FadeSource(AudioManager.SourceType.music, 1f, 0.5f);
            fadedMusic = false;
        }

        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1);
        Hide();

        // 引导展示完Tournament关闭弹窗
        // 跑道加教学高亮
        if (NewTutorialManager.Instance.ZhaoDaoState == NewZhanDaoState.PopwinOrFail && Singleton<UIScreenController>.Instance.currentScreen.screenType == UIScreenType.WorldMap)
        {
            // After hiding, in the PopwinOrFail guide step with the world map current, the map
            // re-runs its guide check.
            UIWorldMap worldMap = Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.WorldMap) as UIWorldMap;
            if (worldMap != null)
            {
                worldMap.CheckGuide();
            }
        }
    }

    /// <summary>
    /// While turnOffSave is set it only marks the tutorial seen, without SaveAll. Otherwise it
    /// locks hiding and clears wasDelayed so ExecuteClose will not unlock it, enables saving and
    /// plays the prompt. It also shows the free label in place of every price icon and disables
    /// play until HideSaveTutorial.
    /// </summary>
    public void ShowSaveTutorialText()
    {
        if (turnOffSave)
        {
            gs.saveData.saveTutorialShowed = true;
            return;
        }

        Singleton<PopupManager>.Instance.CanHide = false;
        wasDelayed = false;

        SetSavebuttonState(true);

		saveStep.SetActive(true);
        saveClickAnimation.Play();
        saveTutorial.SetActive(true);
        saveScale.PlayForward(true);
		free.gameObject.SetActive (true);
        coinsCostGO.SetActive(false);
        gemsCostGO.SetActive(false);
        videoCostGO.SetActive(false);

        playButton.interactable = false;
    }

    /// <summary>
    /// Undoes ShowSaveTutorialText; UpdateSaveStatus also calls it when the free label is visible.
    /// Hiding is allowed again whatever locked it.
    /// </summary>
    public void HideSaveTutorial()
    {
		saveStep.SetActive(false);
        saveScale.PlayReverse(true);
		free.gameObject.SetActive (false);
        Singleton<PopupManager>.Instance.CanHide = true;
        playButton.interactable = true;
    }
}
