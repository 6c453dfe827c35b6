/*
 * Builds and drives a scrollable list of unit cards from which the player picks a fighter, for
 * single-player areas, challenge, role, PVP, online and two-player local games. Show resets
 * per-mode state and calls ShowForArea, which stops any running build; IE_ShowUnitsForArea then
 * destroys the old cards and waits on IE_PopulateScrollRectForArea, which creates one card per
 * frame, before ScrollToSelectedUnit activates them, scrolls and hands off to checkGuide.
 * SelectUnit writes the pick into the GameSettings singleton, GoToGame moves on to the next screen
 * or loads the level, and ExecuteBackButton drops the pick. The last unit picked in each area is
 * kept in unitSelectionData, saved to PlayerPrefs as a serialized string and read back on the next
 * Show so the list scrolls to it. In local multiplayer, choosingFirstPlayer splits the flow into
 * two passes, and the p1 and p2 marker clones show each player's choice on the cards.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections;
using System;
using System.Collections.Generic;

public class UnitSelectionScreen : UIScreen
{
    [Header("Prefabs")] public UnitMenuSettings cardPrefab;
    [Header("Other")] public Transform scrollItemsParent;
    public GameObject loadingIcon;
    public GameObject player1GO;
    public GameObject player2GO;
    public GameObject playerChooseGO;
    public Text playerChoose;
    public Text playerChoose2;
    public UI_TweenScale playerChooseScale;
    public ScrollRect scrollRect;
    [Header("Area Button Tweens")] public GameObject areaSelectionGo;
    /// <summary>
    /// Per-area buttons: index i belongs to area i + 1, since the tween, shake and challenge code
    /// all map an area to index area - 1.
    /// </summary>
    [SerializeField] private AreaButtonComponents[] areaButtons;
    /// <summary>
    /// Index of the button currently tweened forward. StartAreaButtonTween reverses it before
    /// moving on, and it becomes -2 after ShowForArea(-1), an index that IsIndexValid rejects.
    /// </summary>
    private int activeAreaButtonIndex;
    /// <summary>
    /// Set to the first card after each rebuild, or to null when the area produced no cards.
    /// </summary>
    public UnitMenuSettings AAFirstUnit;

    [Header("Guide")]
    public GameObject goGuideChooseOneRoleTip;
    public GameObject goGuideUpgrade;

    /// <summary>
    /// Marker clones placed on the cards picked by player one and player two in local multiplayer.
    /// They are destroyed and recreated whenever the pick or the list changes.
    /// </summary>
    private GameObject p1;
    private GameObject p2;

    /// <summary>
    /// Set by Show when the try-character ad offer applies. Cards of the selected area are then
    /// initialised with their try option on, and Show opens the try popup.
    /// </summary>
    private bool shouldShowTryCharacters;

    private bool canUpdateCounter;
    /// <summary>
    /// When true, the next Show only reactivates and re-initialises the existing cards instead of
    /// rebuilding the list. Show then clears the flag, so later Shows rebuild again.
    /// </summary>
    private bool shouldInitOnly = false;

    /// <summary>
    /// Card chosen for the upgrade tutorial by IE_ShowUnitsForArea. It is reset to null on every
    /// rebuild and read by checkGuide.
    /// </summary>
    public UnitMenuSettings upgradeableUnit;

    /// <summary>
    /// Card index that ScrollToSelectedUnit aimed at, shared with checkGuide, which points the
    /// tutorial at that card's select button.
    /// </summary>
    private int indexToScrollTo;

    public bool ShouldInitOnly
    {
        get
        {
            return shouldInitOnly;
        }

        set
        {
            shouldInitOnly = value;

        }
    }

    /// <summary>
    /// Cards currently under scrollItemsParent, in unitsData order. Each area build clears and
    /// refills the list, and the rest of the screen looks cards up in it by uniqueID.
    /// </summary>
    public List<UnitMenuSettings> instantiatedUnits = new List<UnitMenuSettings>();

    /// <summary>
    /// Initialises CharacterManager once, guarded by its isInited flag so that reopening the screen
    /// does not run Init again.
    /// </summary>
    void Start()
    {
        if (!CharacterManager.instance().isInited)
        {
            CharacterManager.instance().Init();
        }
    }

    public override void Show()
    {
        base.Show();

        scrollRect = GetComponentInChildren<ScrollRect>(true);
        scrollRect.enabled = true;

        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(ExecuteBackButton);

        areaSelectionGo.SetActive(true);
        player1GO.SetActive(false);
        player2GO.SetActive(false);

        // Fast path: keeps the cards already built and only refreshes their data and mode from
        // GameSettings.
        if (shouldInitOnly)
        {
            shouldInitOnly = false;
            bool isFirst = false;
            for (int i = 0; i < instantiatedUnits.Count; i++)
            {
                instantiatedUnits[i].gameObject.SetActive(true);
                // A unit counts as playable once it has cards or is above level 1.
                bool isPlayable = instantiatedUnits[i].unitData.cards > 0 || instantiatedUnits[i].unitData.Level > 1;
                // In challenge mode, the first card found that is not playable is set up in
                // challenge mode, and isFirst keeps any later card from getting it. Here role is
                // checked before PVP.
                if (!isFirst && !isPlayable && Singleton<GameSettings>.Instance.isChallengeGame)
                {
                    isFirst = true;
                    instantiatedUnits[i].Init(Singleton<GameSettings>.Instance.GetUnitData(instantiatedUnits[i].unitData.uniqueID), UnitMenuSettings.InitType.challenge, false, false);
                }
                else if (Singleton<GameSettings>.Instance.isInRole)
                {
                    instantiatedUnits[i].Init(Singleton<GameSettings>.Instance.GetUnitData(instantiatedUnits[i].unitData.uniqueID), UnitMenuSettings.InitType.role, false, false);
                }
                else if (Singleton<GameSettings>.Instance.isInPVP_RoleSelect)
                {
                    instantiatedUnits[i].Init(Singleton<GameSettings>.Instance.GetUnitData(instantiatedUnits[i].unitData.uniqueID), UnitMenuSettings.InitType.pvp, false, false);
                }
                else
                {
                    // The try option is passed only for cards of the currently selected area;
                    // cards from other areas always get false.
                    instantiatedUnits[i].Init(Singleton<GameSettings>.Instance.GetUnitData(instantiatedUnits[i].unitData.uniqueID), UnitMenuSettings.InitType.unitSelection, Singleton<GameSettings>.Instance.selectedArea == instantiatedUnits[i].unitData.area ? shouldShowTryCharacters : false, false);
                }
            }
        }
        else
        {
            // Full path: resets every area button tween and hides its exclamation mark before the
            // list is rebuilt.
            for (int i = 0; i < areaButtons.Length; i++)
            {
                areaButtons[i].tween.ResetToStart();
                areaButtons[i].exclamationMark.SetActive(false);
            }

            // The try-character offer applies only to single-player tournament play: none of role,
            // local, online or challenge mode, and a tournament index of 0 or more.
            if (!Singleton<GameSettings>.Instance.isInRole && !Singleton<GameSettings>.Instance.isLocalMultiplayerGame && !Singleton<GameSettings>.Instance.isOnlineMultiplayerGame && !Singleton<GameSettings>.Instance.isChallengeGame && Singleton<GameSettings>.Instance.selectedTournament > -1)
            {
                // The offer also needs an opponent after the current one. With 4 opponents it
                // shows for indices 0 to 2; at index 3 the check 3 < 3 fails. PVP role select is
                // excluded, and a rewarded ad must be ready.
                if (Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex < Singleton<GameSettings>.Instance.Tournament.opponents.Count - 1 && !Singleton<GameSettings>.Instance.isInPVP_RoleSelect && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.tryCharacter))
                {
                    shouldShowTryCharacters = true;

                    IDSEventLog.AdEvent("Ad_trial", AdStatus.start, 0, 0);
                }
            }

            // Old cards are hidden at once so they are not seen while the coroutine rebuilds the
            // list a frame later.
            for (int i = 0; i < instantiatedUnits.Count; i++)
            {
                instantiatedUnits[i].gameObject.SetActive(false);
            }

            // In challenge mode only the button of the selected area stays usable. With
            // selectedArea 2, index 1 keeps its look, and every other button is grayed and made
            // non-interactable.
            if (Singleton<GameSettings>.Instance.isChallengeGame)
            {
                for (int i = 0; i < areaButtons.Length; i++)
                {
                    if (Singleton<GameSettings>.Instance.selectedArea - 1 != i)
                    {
                        // changing button backround color
                        areaButtons[i].buttonImage.color = Color.gray;

                        // changing button text color
                        areaButtons[i].name.color = Color.white;

                        areaButtons[i].button.interactable = false;

                    }
                }
            }
            else
            {
                // Outside challenge mode every button gets its own colour back and is clickable
                // again; only the first button's label is reset to black.
                for (int i = 0; i < areaButtons.Length; i++)
                {
                    areaButtons[i].buttonImage.color = areaButtons[i].buttonColor;
                    areaButtons[i].button.interactable = true;
                    if (i == 0)
                    {
                        areaButtons[i].name.color = Color.black;
                    }
                }
            }

            // Returning from the controls-select or upgrade screen, or being in PVP role select,
            // keeps the current picks. Any other entry clears both players' selections to -1.
            if (!(Singleton<UIScreenController>.Instance.lastScreen is UIControlsSelect) && !(Singleton<UIScreenController>.Instance.lastScreen is UpgradeScreen)
                && !Singleton<GameSettings>.Instance.isInPVP_RoleSelect)
            {
                Singleton<GameSettings>.Instance.selectedUnitUniqueID = -1;
                Singleton<GameSettings>.Instance.selectedUnit2UniqueID = -1;
            }

            // Reloads the saved per-area picks written by SaveUnitSelectionData so that
            // ScrollToSelectedUnit can return to them.
            if (PlayerPrefs.HasKey("unitSelectionData"))
                unitSelectionData = Serializer.DeserializeObject<List<UnitSelectionData>>(PlayerPrefs.GetString("unitSelectionData"));

            if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
            {
                Singleton<GameSettings>.Instance.saveData.multiplayerTutorialShowed = true;
                // The player prompt is moved under the currency bar while it is shown; Hide puts
                // it back under this screen.
                playerChooseGO.transform.SetParent(Singleton<CurrencyBar>.Instance.transform);
                playerChooseGO.SetActive(true);

                if (choosingFirstPlayer)
                {
                    playerChoose.text = string.Format(ScriptLocalization.Get("playerChooseTitle"), "1");
                    playerChoose2.text = string.Format("现在选择玩家{0}使用的角色", "1");

                    // While player one chooses in a local-only game, the back button action is
                    // removed. GoToGame restores it when the turn passes to player two.
                    if (Singleton<GameSettings>.Instance.isLocalGameOnly)
                        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
                }
                else
                {
                    playerChoose.text = string.Format(ScriptLocalization.Get("playerChooseTitle"), "2");
                    playerChoose2.text = string.Format("现在选择玩家{0}使用的角色", "2");
                    // Player two starts each Show with no pick and with their old marker removed.
                    Singleton<GameSettings>.Instance.selectedUnit2UniqueID = -1;

                    if (p2)
                        Destroy(p2);
                }

                Singleton<CurrencyBar>.Instance.SetVisibility(false, true);
                playerChooseScale.ResetTween();

                // Area -1 builds the list of units the player has rather than one area's units;
                // see IE_PopulateScrollRectForArea.
                ShowForArea(-1);
            }
            else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
            {
                ShowForArea(-1);
            }
            else
            {
                playerChooseGO.SetActive(false);

                // lastArea starts at -2, so the first visit shows selectedArea and later visits
                // return to the area shown last.
                if (lastArea > 0)
                    ShowForArea(lastArea);
                else
                    ShowForArea(Singleton<GameSettings>.Instance.selectedArea);
            }

            if (shouldShowTryCharacters)
            {
                // The try popup calls actionAfterTryPopup with the chosen character id, which
                // picks it and starts the game in one step.
                TryCharacterManager.instance().checkTryCharacter(actionAfterTryPopup);
            }
        }
        
        if (Singleton<GameSettings>.Instance.isInRole)
        {
            IDSEventLog.OutGame("Role_Page");
        }
        else
        {
            IDSEventLog.OutGame("Choosing_roles");
        }

        // During the ChooseOneRole tutorial step the back button is hidden, so the player has to
        // pick a unit.
        if(Singleton<NewTutorialManager>.Instance.ZhaoDaoState == NewZhanDaoState.ChooseOneRole)
        {
            Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(false);
            Singleton<PopupManager>.Instance.ShowSimplePopup("选择任意一位勇士进行战斗！", null);
        }
    }

    /// <summary>
    /// Callback for the try popup: selects the unit as a normal pick and goes straight to GoToGame.
    /// </summary>
    void actionAfterTryPopup(int charId)
    {
        SelectUnit(charId);
        GoToGame();
    }

    /// <summary>
    /// Handles of the two build coroutines, kept so that a new ShowForArea can stop a build still
    /// in progress.
    /// </summary>
    Coroutine showForAreaCoroutine;
    Coroutine populateScrollRectCoroutine;

    /// <summary>
    /// Both coroutines are stopped because the populate coroutine is started on its own with
    /// StartCoroutine. Stopping only the outer one would leave it adding cards from the old area to
    /// instantiatedUnits.
    /// </summary>
    public void ShowForArea(int area)
    {
        if (showForAreaCoroutine != null)
        {
            StopCoroutine(showForAreaCoroutine);
            showForAreaCoroutine = null;
        }

        if (populateScrollRectCoroutine != null)
        {
            StopCoroutine(populateScrollRectCoroutine);
            populateScrollRectCoroutine = null;
        }

        StartAreaButtonTween(area);
        SetAreaButtonShake(area);

        showForAreaCoroutine = StartCoroutine(IE_ShowUnitsForArea(area));
    }

    /// <summary>
    /// Clicking the area already shown does nothing. lastArea only changes once a build finishes,
    /// so a click during a build of another area still restarts it.
    /// </summary>
    public void ShowAreaButtonClicked(int area)
    {
        if (lastArea == area)
            return;

        ShowForArea(area);
    }

    /// <summary>
    /// Rebuilds the area shown last, for example after card data changed.
    /// </summary>
    public void refreshArea()
    {
        ShowForArea(lastArea);
    }

    /// <summary>
    /// Only the button of selectedArea is touched: its pulse and shake run while another area is
    /// shown and stop while that area is displayed. With selectedArea 3, area 1 makes index 2
    /// shake, area 3 stops it, and area -1 leaves it shaking.
    /// </summary>
    void SetAreaButtonShake(int area)
    {
        for (int i = 0; i < areaButtons.Length; i++)
        {
            if (i == Singleton<GameSettings>.Instance.selectedArea - 1)
            {
                areaButtons[i].scalePulse.enabled = i != area - 1;
                areaButtons[i].smoothShake.enabled = i != area - 1;
            }
        }
    }

    void StartAreaButtonTween(int area)
    {
        // The area bar is hidden for area -1 or any other value below 1, which is how the
        // multiplayer lists are shown.
        areaSelectionGo.SetActive(area > 0);

        if (Functions.IsIndexValid(areaButtons, activeAreaButtonIndex))
        {
            areaButtons[activeAreaButtonIndex].tween.PlayReverse(true);
        }

        // Out-of-range areas such as -1 give an invalid index, so no button tweens forward.
        if (Functions.IsIndexValid(areaButtons, area - 1))
        {
            areaButtons[area - 1].tween.PlayForward(true);
        }

        activeAreaButtonIndex = area - 1;
    }

    public override void Hide()
    {
        base.Hide();

        playerChooseGO.transform.SetParent(transform);
        playerChooseGO.SetActive(false);
    }

    IEnumerator IE_ShowUnitsForArea(int area)
    {
        // Waits one frame so that the cards hidden by Show are settled before they are destroyed.
        yield return null;

        if (instantiatedUnits != null)
        {
            instantiatedUnits.ForEach(delegate (UnitMenuSettings x)
            {
                // DestroyImmediate removes the old cards from scrollItemsParent at once, so the
                // new cards never share the layout with them for a frame.
                if (x != null)
                    DestroyImmediate(x.gameObject);
            });

            instantiatedUnits.Clear();
        }

        populateScrollRectCoroutine = StartCoroutine(IE_PopulateScrollRectForArea(area));
        // Waits until every card of the new area has been created, one per frame.
        yield return populateScrollRectCoroutine;

        upgradeableUnit = null;
        // Picks the first card that is ready to level up and whose next level the player can
        // afford. With 500 coins, a unit whose next level costs 400 qualifies and one costing 600
        // is skipped.
        if (!Singleton<GameSettings>.Instance.saveData.upgradeTutorialShowed) // for new player
        {
            for (int i = 0; i < instantiatedUnits.Count; i++)
            {
                if (instantiatedUnits[i].IsReadyToLevelUp())
                {
                    if (instantiatedUnits[i].unitData.GetNextLevelData().coinsPrice <= Singleton<GameSettings>.Instance.playerData.coins)
                    {
                        upgradeableUnit = instantiatedUnits[i];
                        break;
                    }
                }
            }
        }

        ScrollToSelectedUnit();
        if(instantiatedUnits != null && instantiatedUnits.Count > 0) 
            AAFirstUnit = instantiatedUnits[0];
        else AAFirstUnit = null;
        // Recorded only after a full build; this is the value ShowAreaButtonClicked compares
        // against.
        lastArea = area;

        if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
        {
            playerChooseScale.Play();
            // Player one's pass shows only player one's marker; player two's pass shows both
            // markers.
            if (choosingFirstPlayer)
            {
                if (p1)
                    Destroy(p1);
                if (p2)
                    Destroy(p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID)
                    {
                        p1 = Instantiate(player1GO, instantiatedUnits[i].transform);
                        // The marker sits at a fixed local offset inside the card.
                        p1.transform.localPosition = new Vector3(146, 140);
                        p1.SetActive(true);
                    }
                }
            }
            else
            {
                if (p1)
                    Destroy(p1);
                if (p2)
                    Destroy(p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID)
                    {
                        p1 = Instantiate(player1GO, instantiatedUnits[i].transform);
                        p1.transform.localPosition = new Vector3(146, 140);
                        p1.SetActive(true);
                    }
                    if (instantiatedUnits[i].unitData.uniqueID == Singleton<GameSettings>.Instance.selectedUnit2UniqueID)
                    {
                        p2 = Instantiate(player2GO, instantiatedUnits[i].transform);
                        // When both players picked the same unit, player two's marker goes to y 64
                        // instead of 140, so it does not sit on top of player one's marker on that
                        // card.
                        p2.transform.localPosition = new Vector3(146, Singleton<GameSettings>.Instance.selectedUnit2UniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID ? 64 : 140);
                        p2.SetActive(true);
                    }
                }
            }
        }

        // Clearing the handle tells ShowForArea that there is nothing left to stop.
        showForAreaCoroutine = null;
    }

    /// <summary>
    /// Chooses which card to scroll to, activates and refreshes all cards, scrolls, then runs
    /// checkGuide.
    /// </summary>
    void ScrollToSelectedUnit()
    {
        // Local multiplayer ignores the saved per-area picks and uses the current player's
        // selection. Otherwise a saved pick exists only if the selected area has an entry; without
        // one, the id is 0.
        bool containsArea = Singleton<GameSettings>.Instance.isLocalMultiplayerGame ? true : UnitSelectionDataContains(Singleton<GameSettings>.Instance.selectedArea);
        int savedUnitID = containsArea ? GetUnitSelectionData(Singleton<GameSettings>.Instance.selectedArea).unitID : 0;

        if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
            savedUnitID = choosingFirstPlayer ? Singleton<GameSettings>.Instance.selectedUnitUniqueID : Singleton<GameSettings>.Instance.selectedUnit2UniqueID;

        // In the SecondRankPK tutorial state the list always targets unit 101 and counts as having
        // a saved pick.
        if(Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.SecondRankPK)
        {
            Debug.LogError("Scroll To Unit: 101");
            containsArea = true;
            savedUnitID = 101;
        }

        // indexToScrollTo defaults to 0, so a saved id that matches no card scrolls to the first
        // card.
        indexToScrollTo = 0;
        int indexToCheckForAnimation = -1;

        // If several cards match, the last one wins, both for the scroll target and for the
        // upgrade animation.
        for (int i = 0; i < instantiatedUnits.Count; i++)
        {
            if (instantiatedUnits[i].unitData.uniqueID == savedUnitID)
                indexToScrollTo = i;

            if (instantiatedUnits[i].unitData.playUpgradeAnim)
                indexToCheckForAnimation = i;

            instantiatedUnits[i].gameObject.SetActive(true);

            instantiatedUnits[i].RefreshData(UnitMenuSettings.InitType.unitSelection);
        }

        // A pending upgrade animation takes priority over the saved pick and is used even when no
        // pick is saved. With neither, the list is reset to its start position.
        if (containsArea && indexToCheckForAnimation == -1)
        {
            if (Functions.IsIndexValid(instantiatedUnits, indexToScrollTo))
            {
                // Layout is forced first because the cards were only just activated, and their
                // positions would otherwise be stale for ScrollTo.
                Canvas.ForceUpdateCanvases();
                Functions.ScrollTo(scrollRect, instantiatedUnits[indexToScrollTo].GetComponent<RectTransform>(), null, -1, -1);
            }
        }
        else if (indexToCheckForAnimation > -1)
        {
            if (Functions.IsIndexValid(instantiatedUnits, indexToCheckForAnimation))
            {
                Canvas.ForceUpdateCanvases();
                Functions.ScrollTo(scrollRect, instantiatedUnits[indexToCheckForAnimation].GetComponent<RectTransform>(), null, -1, -1);
                instantiatedUnits[indexToCheckForAnimation].PlayLevelUpAnimation(0.5f);
            }
        }
        else
        {
            scrollRect.normalizedPosition = new Vector2(0, 0);
        }

        checkGuide();
    }

    void checkGuide()
    {
        // Tutorial guide on the select button of the card that ScrollToSelectedUnit targeted,
        // which is unit 101 when it is in the list.
        if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.SecondRankPK)
        {
            var unit = instantiatedUnits[indexToScrollTo];
            Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
            Singleton<NewGuideManagerCanvas>.Instance.SetGuideOffset(new Vector3(1.4f, -0.5f));
            Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(unit.selectButton.transform, GuideOverType.Button, true);
            Singleton<NewGuideManagerCanvas>.Instance.StartGuide();
        }
        else if(!Singleton<NewTutorialManager>.Instance.IsRoleUpgradeGuided && !Singleton<NewTutorialManager>.Instance.IsInGuiding && upgradeableUnit != null)
        {
            Singleton<NewTutorialManager>.Instance.StartUpgradeGuide();
            Functions.ScrollTo(scrollRect, upgradeableUnit.GetComponent<RectTransform>(), null, -1, -1);
            goGuideUpgrade.SetActive(true);
            Singleton<NewGuideManagerCanvas>.Instance.BeginGuide();
            Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(upgradeableUnit.upgradeButton.gameObject, GuideOverType.Button, false);
            // One-shot handler: Instance_event_BtnClickAction hides the hint and unsubscribes
            // itself on the first guide button click.
            Singleton<NewGuideManagerCanvas>.Instance.event_BtnClickAction += Instance_event_BtnClickAction;
            Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide(goGuideUpgrade);
            Singleton<NewGuideManagerCanvas>.Instance.StartGuide();
        }
    }

    /// <summary>
    /// Re-initialises every card from fresh GameSettings data in role or unit-selection mode,
    /// without try options and without rebuilding the list.
    /// </summary>
    public void RefreshInstantiatedUnitsData()
    {
        for (int i = 0; i < instantiatedUnits.Count; i++)
        {
            UnitMenuSettings ums = instantiatedUnits[i];
            UnitData unit = Singleton<GameSettings>.Instance.GetUnitData(ums.unitData.uniqueID);
            if (Singleton<GameSettings>.Instance.isInRole)
            {
                instantiatedUnits[i].Init(unit, UnitMenuSettings.InitType.role, false, false);
            }
            else
            {
                instantiatedUnits[i].Init(unit, UnitMenuSettings.InitType.unitSelection, false, false);
            }
        }
    }

    private void Instance_event_BtnClickAction()
    {
        goGuideUpgrade.SetActive(false);
        Singleton<NewGuideManagerCanvas>.Instance.event_BtnClickAction -= Instance_event_BtnClickAction;
    }

    /// <summary>
    /// Creates cards for the unitsData entries of the given area, one per frame, each left inactive
    /// until ScrollToSelectedUnit shows them. Area -1 instead takes units with cards, units whose
    /// save entry at the same index is unlocked, and the entry at index 1; for example, an entry
    /// with 0 cards but an unlocked save entry is included.
    /// </summary>
    IEnumerator IE_PopulateScrollRectForArea(int areaID)
    {
        yield return null;

        loadingIcon.SetActive(true);

        Debug.Log("AREA: " + areaID);

        UnitData[] unitsData = Singleton<GameSettings>.Instance.unitsData;
        SL_Unit[] savedData = Singleton<GameSettings>.Instance.saveData.units;

        bool wasFirstChecked = false;
        for (int i = 0; i < unitsData.Length; i++)
        {
            // savedData is indexed in step with unitsData, and IsIndexValid guards against saves
            // shorter than the unit table.
            if (unitsData[i].area == areaID || (areaID == -1 && (unitsData[i].cards > 0 || (Functions.IsIndexValid(savedData, i) && savedData[i].unlocked) || i == 1)))
            {
                // An entry with uniqueID 100 never gets a card.
                if (unitsData[i].uniqueID != 100)
                {
                    UnitMenuSettings ums = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity) as UnitMenuSettings;
                    // Passing false for worldPositionStays keeps the prefab's local layout under
                    // the scroll content.
                    ums.transform.SetParent(scrollItemsParent, false);
                    ums.selectionScreen = this;
                    bool isPlayable = unitsData[i].cards > 0 || unitsData[i].Level > 1;
                    // wasFirstChecked becomes true after the first card is created. So in
                    // challenge mode only that first card can get challenge mode, and only if it
                    // is not playable.
                    if (!wasFirstChecked && !isPlayable && Singleton<GameSettings>.Instance.isChallengeGame)
                    {
                        ums.Init(unitsData[i], UnitMenuSettings.InitType.challenge, false, false);
                    }
                    else if (Singleton<GameSettings>.Instance.isInPVP_RoleSelect)
                    {
                        ums.Init(unitsData[i], UnitMenuSettings.InitType.pvp, false, true);
                    }
                    else if (Singleton<GameSettings>.Instance.isInRole)
                    {
                        ums.Init(unitsData[i], UnitMenuSettings.InitType.role, false, false);
                    }
                    else
                    {
                        ums.Init(unitsData[i], UnitMenuSettings.InitType.unitSelection, Singleton<GameSettings>.Instance.selectedArea == unitsData[i].area ? shouldShowTryCharacters : false, false);
                    }
                    ums.gameObject.SetActive(false);
                    instantiatedUnits.Add(ums);

                    wasFirstChecked = true;
                    // Yielding after each card spreads instantiation over frames, one card per
                    // frame.
                    yield return null;
                }
            }
        }
        loadingIcon.SetActive(false);
        populateScrollRectCoroutine = null;
    }

    /// <summary>
    /// True while player one picks in local multiplayer; GoToGame sets it to false and the back
    /// button sets it back to true.
    /// </summary>
    bool choosingFirstPlayer = true;

    /// <summary>
    /// Records the pick. In local multiplayer it updates the current player's id,
    /// activeUnitSelectionIndex (0 or 1) and marker. Other modes save the pick per area, lock
    /// scrolling, place a SelectedUnitOriginPoint object at the picked card and hide every card.
    /// </summary>
    public void SelectUnit(int unitID)
    {
        if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
        {
            if (choosingFirstPlayer)
            {
                Singleton<GameSettings>.Instance.selectedUnitUniqueID = unitID;
                Singleton<GameSettings>.Instance.activeUnitSelectionIndex = 0;

                if (p1)
                    Destroy(p1);
                // Player one's new pick clears both markers, since player two chooses again
                // afterwards.
                if (p2)
                    Destroy(p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == unitID)
                    {
                        p1 = Instantiate(player1GO, instantiatedUnits[i].transform);
                        p1.transform.localPosition = new Vector3(146, 140);
                        p1.SetActive(true);
                    }
                }
            }
            else
            {
                Singleton<GameSettings>.Instance.selectedUnit2UniqueID = unitID;
                Singleton<GameSettings>.Instance.activeUnitSelectionIndex = 1;

                if (p2)
                    Destroy(p2);

                for (int i = 0; i < instantiatedUnits.Count; i++)
                {
                    if (instantiatedUnits[i].unitData.uniqueID == unitID)
                    {
                        p2 = Instantiate(player2GO, instantiatedUnits[i].transform);
                        p2.transform.localPosition = new Vector3(146, Singleton<GameSettings>.Instance.selectedUnit2UniqueID == Singleton<GameSettings>.Instance.selectedUnitUniqueID ? 64 : 140);
                        p2.SetActive(true);
                    }
                }
            }
        }
        else
        {
            Singleton<GameSettings>.Instance.selectedUnitUniqueID = unitID;
            Singleton<GameSettings>.Instance.activeUnitSelectionIndex = 0;
            SaveUnitSelectionData(unitID);
            // Scrolling stays off until Show enables it again; TryVideoFailed brings the hidden
            // cards back.
            scrollRect.enabled = false;
            var op = new GameObject("SelectedUnitOriginPoint");
            if (instantiatedUnits != null)
            {
                instantiatedUnits.ForEach(delegate (UnitMenuSettings x)
                {
                    if (x != null)
                    {
                        if (x.unitData.uniqueID == unitID)
                        {
                            op.transform.position = x.transform.position;
                        }
                        x.gameObject.SetActive(false);
                    }
                });
            }
        }

    }

    /// <summary>
    /// Units with no cards are not remembered, so the area's saved pick stays on the last unit that
    /// had cards. The full list is then written under the key that Show reads from.
    /// </summary>
    void SaveUnitSelectionData(int unitID)
    {
        if (Singleton<GameSettings>.Instance.GetUnitData(unitID).cards == 0)
            return;
        
        int areaID = Singleton<GameSettings>.Instance.selectedArea;
        SetUnitSelectionData(areaID, unitID);
        
        PlayerPrefs.SetString("unitSelectionData", Serializer.SerializeObject(unitSelectionData));
    }

    /// <summary>
    /// Back action: during player two's local turn it returns to player one and removes both
    /// markers. Otherwise it leaves for the screen of the current mode and drops both picks.
    /// </summary>
    public void ExecuteBackButton()
    {

        if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame && !choosingFirstPlayer)
        {
            choosingFirstPlayer = true;
            playerChoose.text = string.Format(ScriptLocalization.Get("playerChooseTitle"), "1");
            playerChoose2.text = string.Format("现在选择玩家{0}使用的角色", "1");
            playerChooseScale.Play();
            if (p1)
                Destroy(p1);
            if (p2)
                Destroy(p2);

            if (Singleton<GameSettings>.Instance.isLocalGameOnly)
                Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        }
        else
        {
            // Besides local multiplayer, this also covers online and role mode; those modes clear
            // the mode flags below instead of reopening the tournament list.
            bool isInLocalMultiplayer = Singleton<GameSettings>.Instance.isLocalMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGame || Singleton<GameSettings>.Instance.isInRole;

            // isInRole has no branch of its own here, so role mode falls through to WorldMap or
            // Main.
            if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.LocalMultiplayerAbout);
            else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate)
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
            else if(Singleton<GameSettings>.Instance.isInZhanDao)
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.WorldMap);
            else
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Main);

            Singleton<GameSettings>.Instance.selectedUnitUniqueID = -1;
            Singleton<GameSettings>.Instance.selectedUnit2UniqueID = -1;

			// Single-player tournament play reopens the tournament list for the current area and
			// tournament.
			if (!isInLocalMultiplayer)
			{
				if (Singleton<GameSettings>.Instance.selectedTournament > -1)
					Singleton<PopupManager>.Instance.ShowTournamentListPopup(Singleton<GameSettings>.Instance.selectedArea, Singleton<GameSettings>.Instance.selectedTournament);
			}
			else
			{
				Singleton<CurrencyBar>.Instance.SetVisibility(true, false);

				Singleton<GameSettings>.Instance.isLocalMultiplayerGame = false;
				Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
				Singleton<GameSettings>.Instance.isChallengeGame = false;
			}
        }
    }

    /// <summary>
    /// Reactivates every card hidden by SelectUnit so the player can pick again.
    /// </summary>
    public void TryVideoFailed()
    {
        if (instantiatedUnits != null)
        {
            instantiatedUnits.ForEach(delegate (UnitMenuSettings x)
            {
                if (x != null)
                {
                    x.gameObject.SetActive(true);
                }
            });

        }
    }

    /// <summary>
    /// Advances after a pick. Local multiplayer passes to player two and then to the controls
    /// screen, online goes to the lobby, and single player loads the level unless debug levels are
    /// on.
    /// </summary>
    public void GoToGame()
    {
        if(Singleton<NewTutorialManager>.Instance.ZhaoDaoState == NewZhanDaoState.ChooseOneRole)
        {
            Singleton<NewTutorialManager>.Instance.ZhaoDaoGuideStateFinish(NewZhanDaoState.ChooseOneRole);
        }

        if (Singleton<GameSettings>.Instance.isLocalMultiplayerGame)
        {
            if (choosingFirstPlayer)
            {
                choosingFirstPlayer = false;
                playerChoose.text = string.Format(ScriptLocalization.Get("playerChooseTitle"), "2");
                playerChoose2.text = string.Format("现在选择玩家{0}使用的角色", "2");
                playerChooseScale.Play();

                if (Singleton<GameSettings>.Instance.isLocalGameOnly)
                    Singleton<CurrencyBar>.Instance.SetBackButtonAction(ExecuteBackButton);

                // Player two's pick defaults to player one's unit until player two selects
                // another.
                Singleton<GameSettings>.Instance.selectedUnit2UniqueID = Singleton<GameSettings>.Instance.selectedUnitUniqueID;
            }
            else
            {
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.ControlsSelect);
            }
        }
        else if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame)
        {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Lobby);
        }
        else
        {
			if (Singleton<GameSettings>.Instance.saveData.options.debugLevels)
			{
				Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.LevelSelect);
			}
			else
			{
				Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonPlay, false, 1f);
				Singleton<GameSettings>.Instance.LoadLevel(string.Empty);
				if (Singleton<GameSettings>.Instance.selectedTournament > -1)
				{
					// Logs the start with "area-tournament", the current opponent index, and
					// "coins,gems,unitID".
					IDSEventLogManager.instance.GameStart(Singleton<GameSettings>.Instance.selectedArea + "-" + Singleton<GameSettings>.Instance.selectedTournament, Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex.ToString(), Singleton<GameSettings>.Instance.playerData.coins + "," + Singleton<GameSettings>.Instance.playerData.gems + "," + Singleton<GameSettings>.Instance.selectedUnitUniqueID);
				}
			}
        }
    }

    /// <summary>
    /// Starts the try-character rewarded ad; the ads controller runs GoToGame once the video ends.
    /// </summary>
    public void ShowAdBeforeGame()
    {
        Singleton<AdsController>.Instance.SetAfterVideoAction(GoToGame);
        Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.tryCharacter);
    }

    // новые данные для выбора юнита в каждой зоне отдельно
    public List<UnitSelectionData> unitSelectionData = new List<UnitSelectionData>();
   
    /// <summary>
    /// Linear search over the saved picks for an entry with this area id.
    /// </summary>
    public bool UnitSelectionDataContains(int areaID)
    {
        for (int i = 0; i < unitSelectionData.Count; i++)
        {
            if (unitSelectionData[i].areaID == areaID)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first entry for the area, or a new UnitSelectionData when there is none.
    /// ScrollToSelectedUnit replaces the result in local multiplayer and otherwise uses it only
    /// when UnitSelectionDataContains found the area.
    /// </summary>
    public UnitSelectionData GetUnitSelectionData(int areaID)
    {
        for (int i = 0; i < unitSelectionData.Count; i++)
        {
            if (unitSelectionData[i].areaID == areaID)
                return unitSelectionData[i];
        }
        return new UnitSelectionData();
    }

    /// <summary>
    /// Updates the unit of the area's existing entry in place or appends a new entry, so this
    /// method never adds a second entry for the same area.
    /// </summary>
    public void SetUnitSelectionData(int areaID, int unitID)
    {
        for (int i = 0; i < unitSelectionData.Count; i++)
        {
            if (unitSelectionData[i].areaID == areaID)
            {
                UnitSelectionData data = new UnitSelectionData();
                data = unitSelectionData[i];
                data.unitID = unitID;
                unitSelectionData[i] = data;
                return;
            }
        }

        UnitSelectionData newSelectionData = new UnitSelectionData();
        newSelectionData.areaID = areaID;
        newSelectionData.unitID = unitID;
        unitSelectionData.Add(newSelectionData);
    }

    /// <summary>
    /// Returns the first card whose unit has this id, or null if the current list has none.
    /// </summary>
    public UnitMenuSettings GetUnitMenuSettings(int charID)
    {
        UnitMenuSettings result=null;
        for (int i = 0; i < instantiatedUnits.Count; i++)
        {
            if(instantiatedUnits[i].unitData.uniqueID== charID)
            {
                result = instantiatedUnits[i];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Inspector-set parts of one area button: the tween used for selection, the exclamation mark,
    /// shake and pulse for the hint, the label, the background and its normal colour, and the
    /// button itself.
    /// </summary>
    [Serializable]
    struct AreaButtonComponents
    {
        public Tween tween;
        public GameObject exclamationMark;
        public SmoothShake smoothShake;
        public ScalePulseUIObject scalePulse;
        public Text name;
        public Image buttonImage;
        public Color buttonColor;
        public Button button;
    }
    /// <summary>
    /// -2 means no area has been shown yet. It is set to the area of the last finished build,
    /// including -1 for the multiplayer lists.
    /// </summary>
    public int lastArea = -2;
}
