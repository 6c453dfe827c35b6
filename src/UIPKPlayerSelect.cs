/*
 * Drives the ranked PK lobby screen: it shows the player's chosen unit, today's win progress and
 * three chest rewards, then runs matchmaking. StartGame asks the server for a match, and
 * requestPVPStateInfo polls once a second until pvpinfoCallback receives a non-Matching status or
 * the timeout passes. A human match joins the Photon room named by the server, and Update sets
 * player properties until both sides report PhotonPrepared. The master client then raises a
 * LoadLevel event that every client handles in OnEventCall. An AI match disconnects Photon, sets
 * up the AI opponent and loads a level itself after a short reveal. Close, focus change or timeout
 * go through cancelPKRequest, which restores the buttons and tells the server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPKPlayerSelect : UIScreen
{
    [Header("按钮")]
    public GameObject btnStartGameGO;
    public GameObject btnChangeRoleGO;
    public Button btnChangeRoleExtra;
    public GameObject btnClose;

    [Header("对手、自己的核心项目")]
    public UnitMenuSettings UnitItemSelf;
    public UnitMenuSettings OpponentItem;
    public GameObject OpponentItemBlack;
    public GameObject GOMatchedInfo;
    public Text txtSelfNameMatched;
    public Text txtOpponentNameMatched;

    [Header("对手的Canvas")]
    public CanvasGroup OpponentCanvas;

    [Header("寻找对手提示")]
    public GameObject StartGameTip;
    public GameObject StartGameWaiting;

    [Header("界面需要从服务器下发的数据")]
    public Text txtPVPTotalCount;
    public Text txtPVPWinPro;

    [Header("宝箱相关")]
    public Slider ProgressBar;
    public UIPKPlayerSelectChestCmp Chest1;
    public UIPKPlayerSelectChestCmp Chest2;
    public UIPKPlayerSelectChestCmp Chest3;

    [Header("总的信息管理器")]
    public UIPKPlayerSelectSummary SummaryCmp;

    [Header("提示窗口")]
    public GameObject GoTip;



    [Header("Guide")]
    public GameObject Guide_CharactorClickTip;

    /// <summary>
    /// Summary from the last server fetch; Show reuses it while non-null, and StartGame, ResetCache
    /// and chest opening clear it so the next Show fetches again.
    /// </summary>
    private PVPSummaryInfo cachedInfo = null;
    private float currentAITimeOutCount = 0f;
    /// <summary>
    /// Seconds spent waiting after a human match; it grows only while isMatchingPlayer is true, and
    /// the 10 s check in Update restores the lobby buttons.
    /// </summary>
    private float waitingTimeInRoomWhenMatchPlayer = 0f;

    /// <summary>
    /// True from a human match until both Photon clients are ready, or until cancelPKRequest runs.
    /// </summary>
    private bool isMatchingPlayer = false;
    /// <summary>
    /// Guards Update so the opponent reveal and IE_WaitForPlay start once per match even though the
    /// ready check keeps passing on later frames.
    /// </summary>
    private bool _goToGameEventSent = false;

    /// <summary>
    /// Set in StartGame when this match completes a tutorial step, so pvpinfoCallback can log the
    /// matching tutorial battle event.
    /// </summary>
    private bool isFirstRankPK = false;
    private bool isSecondRankPK = false;

    /// <summary>
    /// Static so other code can read the matched opponent; null means no opponent has been
    /// assigned, which also drives the focus-change cancel.
    /// </summary>
    public static PVPStateinfo OtherPlayerPVPStateInfo;
    //玩家状态信息申请时间
    private float requestPVPStateInfoTime = 0;
    //是否正在申请对战
    public bool isRequestingPVPInfo = false;

    private Coroutine waitForPlayCoroutine;

    /// <summary>
    /// Countdown between Photon property checks in Update; a human match sets it to 0.1 s so the
    /// first check comes soon after joining.
    /// </summary>
    float checkPropsTimeInOneCycle = 0.5f;

    /// <summary>
    /// One-shot flag read by Show: when set it is cleared and StartGame runs at once, so
    /// matchmaking begins without a tap.
    /// </summary>
    public static bool sAutoStarGame = false;
    public override void Show()
    {
        // Every matchmaking flag is reset here because the screen can be shown again after a
        // cancelled or finished match.
        base.Show();
        isFirstRankPK = false;
        isSecondRankPK = false;
        isRequestingPVPInfo = false;

        isMatchingPlayer = false;
        Guide_CharactorClickTip.SetActive(false);

        btnChangeRoleGO.SetActive(true);
        btnChangeRoleExtra.interactable = true;
        btnStartGameGO.SetActive(true);

        int selectedUnitUniqueID = GameSettings.Instance.SelectedPKUniqueID;
        Debug.LogError("selectedUnitUniqueID:" + selectedUnitUniqueID);
        UnitData selfUnitData = GameSettings.Instance.GetUnitData(selectedUnitUniqueID);

        // The self card always shows the unit stored as SelectedPKUniqueID, which the role select
        // screen can change before returning here.
        UnitItemSelf.Init(selfUnitData, UnitMenuSettings.InitType.pvp, false, false);

        // The opponent slot starts as the dark placeholder; IE_ShowOpponent swaps in the real card
        // once a match is found.
        OpponentItemBlack.SetActive(true);

        OpponentItem.gameObject.SetActive(false);

        GOMatchedInfo.SetActive(false);

        txtSelfNameMatched.text = GameSettings.Instance.playerData.nickname;

        StartGameTip.SetActive(false);
        StartGameWaiting.SetActive(false);

        CurrencyBar.Instance.SetBackButtonAction(() =>
        {
            OnBackSelected();
        });
        btnClose.SetActive(true);
        GoTip.SetActive(false);

        // With no cache the summary arrives asynchronously through PVPInfoCallBack; otherwise
        // ResetData fills the screen right away.
        if (cachedInfo == null)
        {
            StartCoroutine(DatabaseHandler.Instance.IE_RequestPVPSummaryInfo(PVPInfoCallBack));
        }
        else
        {
            ResetData(cachedInfo);
        }

        CurrencyBar.Instance.SetVisibility(false, false);

        // StartGame runs after the rest of Show, so it overrides the button and tip states set
        // above.
        if (sAutoStarGame)
        {
            sAutoStarGame = false;
            StartGame();
        }
    }

    public void PVPInfoCallBack(PVPSummaryInfo info)
    {
        Debug.LogError("PVPInfoCallBack");
        // Caching here lets the next Show skip the server request until something clears the
        // cache.
        cachedInfo = info;
        ResetData(cachedInfo);
    }

    /// <summary>
    /// Fills the summary header, the progress bar and the three chests from one summary, then
    /// starts the tutorial pointer if a PK tutorial step is pending.
    /// </summary>
    private void ResetData(PVPSummaryInfo info)
    {
        //最上边条目
        SummaryCmp.Init(info);

        //小箱子点击动画
        if (info.WinCountToday <= 15)
        {
            ProgressBar.value = (float)info.WinCountToday;
        }
        else
        {
            ProgressBar.value = 15;
        }

        // An opened chest stays Opened whatever the count; otherwise it is Active at its threshold
        // of 5, 10 or 15 wins. With 12 wins and no chest opened, chests one and two are Active and
        // chest three is NotActive.
        if (info.firstChestOpen)
        {
            Chest1.Init(this, PKChestState.Opened);
        }
        else
        {
            if (info.WinCountToday < 5)
            {
                Chest1.Init(this, PKChestState.NotActive);
            }
            else
            {
                Chest1.Init(this, PKChestState.Active);
            }
        }

        if (info.secondChestOpen)
        {
            Chest2.Init(this, PKChestState.Opened);
        }
        else
        {
            if (info.WinCountToday < 10)
            {
                Chest2.Init(this, PKChestState.NotActive);
            }
            else
            {
                Chest2.Init(this, PKChestState.Active);

            }
        }

        if (info.thirdChestOpen)
        {
            Chest3.Init(this, PKChestState.Opened);
        }
        else
        {
            if (info.WinCountToday < 15)
            {
                Chest3.Init(this, PKChestState.NotActive);
            }
            else
            {
                Chest3.Init(this, PKChestState.Active);
            }
        }

        // Each of the three tutorial cases starts the same coroutine, which checks the state again
        // and picks which control to point at.
        if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstRankPK)
        {
            StartCoroutine(checkGuide());
        }
        else if (NewTutorialManager.Instance.SecondRankPKState == SecondRankPKState.ClickCharactor)
        {
            StartCoroutine(checkGuide());
        }
        else if (NewTutorialManager.Instance.SecondRankPKState == SecondRankPKState.ClickBattleButton)
        {
            StartCoroutine(checkGuide());
        }

        Debug.LogError("NewTutorialManager.Instance.SecondRankPKState " + NewTutorialManager.Instance.SecondRankPKState);
    }

    /// <summary>
    /// Waits until the end of the frame so the freshly activated buttons exist before the guide
    /// canvas is aimed at them. The first PK tutorial points at the start button; the second points
    /// at the role button with its tip, then at the start button.
    /// </summary>
    IEnumerator checkGuide()
    {
        yield return new WaitForEndOfFrame();
        //第一次PK，点击开始PK按钮
        if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstRankPK)
        {
            NewGuideManagerCanvas.Instance.BeginGuide();
            NewGuideManagerCanvas.Instance.PrepareGuide(btnStartGameGO.transform, GuideOverType.Button);
            NewGuideManagerCanvas.Instance.StartGuide();
        }
        //第二次PK，点击角色
        else if (NewTutorialManager.Instance.SecondRankPKState == SecondRankPKState.ClickCharactor)
        {
            Guide_CharactorClickTip.SetActive(true);
            NewGuideManagerCanvas.Instance.BeginGuide();
            NewGuideManagerCanvas.Instance.PrepareGuide(btnChangeRoleGO, GuideOverType.Button);
            NewGuideManagerCanvas.Instance.PrepareGuide(Guide_CharactorClickTip, GuideOverType.None);
            NewGuideManagerCanvas.Instance.StartGuide();
        }
        //第二次PK，开始对战
        else if (NewTutorialManager.Instance.SecondRankPKState == SecondRankPKState.ClickBattleButton)
        {
            NewGuideManagerCanvas.Instance.BeginGuide();
            NewGuideManagerCanvas.Instance.PrepareGuide(btnStartGameGO, GuideOverType.Button);
            NewGuideManagerCanvas.Instance.StartGuide();
        }

        Debug.LogError("NewTutorialManager.Instance.SecondRankPKState " + NewTutorialManager.Instance.SecondRankPKState);
    }


    public void OnBackSelected()
    {
        OnCloseClick();
    }

    /// <summary>
    /// Opens the character screen in PVP role-select mode, and the currency bar back button returns
    /// to this screen instead of the main menu.
    /// </summary>
    public void OnChangeRoleButtonClick()
    {
        // In the second PK tutorial this tap moves the tutorial to choosing a new role.
        if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.SecondRankPK)
        {
            IDSEventLogManager.instance.Tutorial("MugameS_replace", string.Empty, string.Empty);
            NewTutorialManager.Instance.SecondRankPKState = SecondRankPKState.ChooseNewRole;
        }

        GameSettings.Instance.isFromMainUI = false;
        GameSettings.Instance.isInRole = false;
        GameSettings.Instance.isInPVP_RoleSelect = true;

        // The role screen treats the pick as simulated online play until a real Photon match
        // clears this flag in Update.
        GameSettings.Instance.isOnlineMultiplayerGameSimulate = true;

        PopupManager.Instance.CanHide = true;

        CharactersScreen.selectedCategory = 0;
        UIScreenController.Instance.SwitchToScreen(UIScreenType.Charaters);

        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap, false);

        CurrencyBar.Instance.SetBackButtonVisibility(true);

        CurrencyBar.Instance.SetBackButtonAction(() =>
        {
            UIScreenController.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
        });

        AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap, false);
    }


    /// <summary>
    /// Joins Photon directly without any server matchmaking request and subscribes to events up
    /// front; unlike StartGame it leaves the close button and back button as they are.
    /// </summary>
    public void StartGame_Old()
    {
        StartGameTip.SetActive(true);
        StartGameWaiting.SetActive(true);

        currentAITimeOutCount = 0f;
        PhotonNetwork.OnEventCall += OnEventCall;

        PhotonNetwork.player.NickName = GameSettings.Instance.playerData.nickname;
        PhotonController.Instance.Connect();

        GameSettings.Instance.ResetAIState();

        OpponentCanvas.alpha = 0f;

        btnChangeRoleGO.SetActive(false);
        btnChangeRoleExtra.interactable = false;
        btnStartGameGO.SetActive(false);

        GameSettings.Instance.BattleResultAddedCoinCount = 0;
        GameSettings.Instance.BattleResultAddedDiamodeCount = 0;
        GameSettings.Instance.BattleResultAddedExpCount = 0;

        cachedInfo = null;
        GameSettings.Instance.UIMainSummaryInfo = null;

    }

    /// <summary>
    /// Locks the lobby UI, clears battle reward counters and the cached summary, then asks the
    /// server for a match with the selected unit. The reply arrives through afterRequestPVP.
    /// </summary>
    public void StartGame()
    {
        // Starting a match ends the first PK tutorial or the second one's battle step; the flags
        // set here let pvpinfoCallback log the tutorial battle event later.
        if (NewTutorialManager.Instance.MainTutorialState == NewTutorialState.FirstRankPK)
        {
            isFirstRankPK = true;
            IDSEventLogManager.instance.Tutorial("MugameS_match_1", string.Empty, string.Empty);
            NewTutorialManager.Instance.MainGuideStateFinish(NewTutorialState.FirstRankPK);
        }
        else if (NewTutorialManager.Instance.SecondRankPKState == SecondRankPKState.ClickBattleButton)
        {
            isSecondRankPK = true;
            IDSEventLogManager.instance.Tutorial("MugameS_match_2", string.Empty, string.Empty);
            NewTutorialManager.Instance.SecondRankPKState = SecondRankPKState.Finished;
        }


        _goToGameEventSent = false;


        StartGameTip.SetActive(true);
        StartGameWaiting.SetActive(true);

        // AI and reward state are reset before the request so nothing from an earlier battle
        // carries into this match.
        currentAITimeOutCount = 0f;

        GameSettings.Instance.ResetAIState();

        OpponentCanvas.alpha = 0f;

        btnChangeRoleGO.SetActive(false);
        btnChangeRoleExtra.interactable = false;
        btnStartGameGO.SetActive(false);
        btnClose.SetActive(false);

        CurrencyBar.Instance.SetBackButtonVisibility(false);

        GameSettings.Instance.BattleResultAddedCoinCount = 0;
        GameSettings.Instance.BattleResultAddedDiamodeCount = 0;
        GameSettings.Instance.BattleResultAddedExpCount = 0;

        // Clearing the cache makes the next Show fetch fresh win counts after the battle.
        cachedInfo = null;
        GameSettings.Instance.UIMainSummaryInfo = null;

        UnitData selectedUnitData = GameSettings.Instance.GetUnitData(GameSettings.Instance.SelectedPKUniqueID);

        //申请对战
        StartCoroutine(DatabaseHandler.Instance.IE_RequestPVP(selectedUnitData, afterRequestPVP));
    }

    /// <summary>
    /// Polling starts whatever the outcome; on failure requestPVPStateInfo sends no state requests
    /// and only waits for the timeout to cancel.
    /// </summary>
    private void afterRequestPVP(bool sucess)
    {
        Debug.LogError("requestPVPStateInfo in afterRequestPVP");
        StartCoroutine(requestPVPStateInfo(sucess));
    }

    /// <summary>
    /// Polls the server once a second for the match state. The elapsed time is counted by Update
    /// while isRequestingPVPInfo is true, so the loop ends on a cancel, on an assigned opponent or
    /// once PKTimeOutNew seconds have passed.
    /// </summary>
    IEnumerator requestPVPStateInfo(bool sucess)
    {
        requestPVPStateInfoTime = 0;
        OtherPlayerPVPStateInfo = null;
        isRequestingPVPInfo = true;

        while (isRequestingPVPInfo && OtherPlayerPVPStateInfo == null && requestPVPStateInfoTime <= IDSSettingManager.Instance.PKTimeOutNew)
        {
            if (sucess)
            {
                // Each poll starts its own request coroutine without waiting for the last one, so
                // replies can overlap; pvpinfoCallback takes only the first matched reply.
                StartCoroutine(DatabaseHandler.Instance.IE_RequestPVPStateinfo(pvpinfoCallback));
            }
            yield return new WaitForSeconds(1f);
        }

        // A match resets the timer to zero in pvpinfoCallback, so leaving the loop because of a
        // match does not reach this timeout branch.
        if (requestPVPStateInfoTime >= IDSSettingManager.Instance.PKTimeOutNew)
        {
            //Server return match player state,but doesn't return OtherPlayerPVPStateInfo
            TextMessage.Instance.ShowMessage("网络连接超时！");
            cancelPKRequest();
        }
    }

    private void pvpinfoCallback(PVPStateinfo info)
    {
        // Only the first reply past Matching is taken. Later replies from overlapping requests are
        // ignored, so the room join or AI setup happens once.
        if (OtherPlayerPVPStateInfo == null && info != null && info.Status != PVPStateMatchState.Matching)
        {
            OtherPlayerPVPStateInfo = info;

            // Seconds spent waiting, truncated to an int for the matchmaking time log, for example
            // 7.8 s logs as 7.
            int requestTime = (int)requestPVPStateInfoTime;

            requestPVPStateInfoTime = 0f;
            if (isFirstRankPK)
            {
                IDSEventLogManager.instance.Tutorial("MugameS_Battle_1", string.Empty, string.Empty);
            }
            else if (isSecondRankPK)
            {
                IDSEventLogManager.instance.Tutorial("MugameS_Battle_2", string.Empty, string.Empty);
            }
            switch (info.Status)
            {
                // Human opponent: the handler is removed before it is added so repeated matches
                // never leave it subscribed twice, then the client joins the room named by the
                // server.
                case PVPStateMatchState.MatchPlayer://玩家，而非AI
                    waitingTimeInRoomWhenMatchPlayer = 0f;
                    PhotonNetwork.OnEventCall -= OnEventCall;
                    PhotonNetwork.OnEventCall += OnEventCall;
                    PhotonNetwork.player.NickName = GameSettings.Instance.playerData.nickname;
                    Debug.LogError("room name: " + OtherPlayerPVPStateInfo.roomName);
                    PhotonController.Instance.Connect(OtherPlayerPVPStateInfo.roomName);
                    // A short interval makes Update start setting room properties soon after
                    // joining.
                    checkPropsTimeInOneCycle = 0.1f;
                    isMatchingPlayer = true;
                    IDSEventLogManager.instance.MultiplayerTime(requestTime.ToString(), "1", GameSettings.Instance.SelectedPKUniqueID.ToString());
                    break;
                // AI opponent: Photon is dropped and the AI is built from the server's name,
                // character, AI level and skin, then startAIGame reveals it and loads a level.
                case PVPStateMatchState.MatchAI://机器人
                    Debug.LogError("PVPStateMatchState.MatchAI Disconnect()");
                    PhotonController.Instance.Disconnect();

                    GameSettings.Instance.isOnlineMultiplayerGame = false;
                    GameSettings.Instance.InitAI(OtherPlayerPVPStateInfo.playerName, OtherPlayerPVPStateInfo.charId, OtherPlayerPVPStateInfo.ai_level, OtherPlayerPVPStateInfo.skinId);

                    btnClose.SetActive(false);
                    CurrencyBar.Instance.SetBackButtonVisibility(false);
                    CurrencyBar.Instance.SetVisibility(false, false);
                    GameSettings.Instance.selectedTournament = 0;
                    StartCoroutine(startAIGame());

                    IDSEventLogManager.instance.MultiplayerTime(requestTime.ToString(), "0", GameSettings.Instance.SelectedPKUniqueID.ToString());
                    break;
            }
        }
    }

    void Update()
    {
        // Runs only inside a joined Photon room. When the countdown passes zero it checks both
        // players' properties, and it restarts the 0.1 s countdown unless the game is starting.
        if (PhotonNetwork.connectedAndReady && PhotonNetwork.room != null)
        {
            checkPropsTimeInOneCycle -= Time.deltaTime;
            if (checkPropsTimeInOneCycle < 0)
            {
                bool startGame = false;
                // With fewer than two players nothing is checked, and the countdown simply
                // restarts.
                if (PhotonNetwork.room.PlayerCount == 2)
                {
                    bool localReady = false;
                    bool remoteReady = false;
                    if (PhotonNetwork.player.CustomProperties.ContainsKey("PhotonPrepared"))
                    {
                        // Each PhotonPrepared value is read through its string form, so a missing
                        // key or a value that does not parse as a bool counts as not ready.
                        bool.TryParse(PhotonNetwork.player.CustomProperties["PhotonPrepared"].ToString(), out localReady);
                    }
                    if (PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("PhotonPrepared"))
                    {
                        bool.TryParse(PhotonNetwork.otherPlayers[0].CustomProperties["PhotonPrepared"].ToString(), out remoteReady);
                    }

                    //当前机器，和对手机器是否都准备好
                    if (localReady && remoteReady)
                    {
                        // Once both are ready the countdown is not restarted, so this branch runs
                        // again each frame; only the guarded block below starts coroutines.
                        startGame = true;
                        // The opponent card uses the character and skin from the server match
                        // info, not the remote player's room properties.
                        int charID = OtherPlayerPVPStateInfo.charId;
                        UnitData otherUnitData = GameSettings.Instance.GetUnitData(charID);
                        otherUnitData.skinIndex = OtherPlayerPVPStateInfo.skinId;
                        OpponentItem.Init(otherUnitData, UnitMenuSettings.InitType.pvp, false, false);
                        GameSettings.Instance.isOnlineMultiplayerGame = true;
                        GameSettings.Instance.isOnlineMultiplayerGameSimulate = false;
                        GameSettings.Instance.selectedTournament = 0;
                        btnClose.SetActive(false);
                        CurrencyBar.Instance.SetBackButtonVisibility(false);
                        CurrencyBar.Instance.SetVisibility(false, false);

                        if (!_goToGameEventSent)
                        {
                            Debug.LogError("Login Photon...");
                            _goToGameEventSent = true;
                            isMatchingPlayer = false;
                            StartCoroutine(IE_ShowOpponent());
                            if (waitForPlayCoroutine != null)
                            {
                                StopCoroutine(waitForPlayCoroutine);
                            }

                            waitForPlayCoroutine = StartCoroutine(IE_WaitForPlay());
                        }
                    }
                    else
                    {
                        //对手角色和皮肤数据ok
                        bool localCharPropExisted = PhotonNetwork.player.CustomProperties.ContainsKey("characterID");
                        bool remoteCharPropExisted = PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("characterID");


                        // Readiness is staged: first this client publishes its character props,
                        // then it marks itself prepared once both sides' props are present.
                        if (localCharPropExisted && remoteCharPropExisted && !localReady)
                        {
                            PhotonController.Instance.PhotonPrepared();
                        }
                        else if (!localCharPropExisted)
                        {
                            PhotonController.Instance.InitPlayerProps();
                        }
                    }
                }
                if (!startGame)
                {
                    checkPropsTimeInOneCycle = 0.1f;
                }
            }
        }

        // After 10 s in matching-player mode the start, role and close buttons come back, so the
        // player can cancel or retry.
        if (isMatchingPlayer)
        {
            waitingTimeInRoomWhenMatchPlayer += Time.deltaTime;
            if (waitingTimeInRoomWhenMatchPlayer > 10f)
            {
                StartGameTip.SetActive(false);
                StartGameWaiting.SetActive(false);
                GameSettings.Instance.ResetAIState();

                btnChangeRoleGO.SetActive(true);
                btnChangeRoleExtra.interactable = true;
                btnStartGameGO.SetActive(true);
                btnClose.SetActive(true);
            }
        }

        // The only place the request timer advances, which ties the timeout in requestPVPStateInfo
        // to frame time.
        if (isRequestingPVPInfo)
        {
            requestPVPStateInfoTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Reads the opponent's character and skin straight from room properties, and a master client
    /// starts IE_WaitForPlay. If one player stays alone past AITimeOut it switches to a default AI
    /// opponent.
    /// </summary>
    private void Update_Old()
    {
        if (PhotonNetwork.connectedAndReady && PhotonNetwork.room != null)//Try to enter PK battle game scene
        {
            currentAITimeOutCount += Time.deltaTime;
            if (PhotonNetwork.room.PlayerCount == 2)
            {
                if (PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("characterID"))//1V1 start PK battle
                {
                    string charIDString = PhotonNetwork.otherPlayers[0].CustomProperties["characterID"].ToString();
                    int charID = int.Parse(charIDString);
                    UnitData otherUnitData = GameSettings.Instance.GetUnitData(charID);
                    otherUnitData.skinIndex = int.Parse(PhotonNetwork.otherPlayers[0].CustomProperties["skinID"].ToString());

                    OpponentItem.Init(otherUnitData, UnitMenuSettings.InitType.pvp, false, false);

                    GameSettings.Instance.isOnlineMultiplayerGame = true;
                    GameSettings.Instance.isOnlineMultiplayerGameSimulate = false;
                    GameSettings.Instance.selectedTournament = 0;

                    btnClose.SetActive(false);
                    CurrencyBar.Instance.SetBackButtonVisibility(false);
                    CurrencyBar.Instance.SetVisibility(false, false);

                    StartCoroutine(IE_ShowOpponent());

                    if (PhotonNetwork.isMasterClient && !_goToGameEventSent)
                    {
                        _goToGameEventSent = true;
                        if (waitForPlayCoroutine != null)
                        {
                            StopCoroutine(waitForPlayCoroutine);
                        }

                        waitForPlayCoroutine = StartCoroutine(IE_WaitForPlay());
                    }

                }
            }
            else if (waitingTimeInRoomWhenMatchPlayer > 6f)//Fail to match a real player
            {
                StartGameTip.SetActive(false);
                StartGameWaiting.SetActive(false);
                GameSettings.Instance.ResetAIState();

                btnChangeRoleGO.SetActive(true);
                btnChangeRoleExtra.interactable = true;
                btnStartGameGO.SetActive(true);
                btnClose.SetActive(true);

                CurrencyBar.Instance.SetBackButtonVisibility(true);
            }
            else if (currentAITimeOutCount >= GameSettings.Instance.AITimeOut && PhotonNetwork.room.PlayerCount == 1)//Try to match AI player
            {
                PhotonController.Instance.Disconnect();

                GameSettings.Instance.isOnlineMultiplayerGame = false;
                GameSettings.Instance.InitAI(null, -1, -1, -1);

                btnClose.SetActive(false);
                CurrencyBar.Instance.SetBackButtonVisibility(false);
                CurrencyBar.Instance.SetVisibility(false, false);

                GameSettings.Instance.selectedTournament = 0;

                StartCoroutine(startAIGame());
            }
        }

        if (isRequestingPVPInfo)
        {
            requestPVPStateInfoTime += Time.deltaTime;
        }

    }

    /// <summary>
    /// A 2 s pause lets the opponent reveal play. Only the master client raises GoToGame, and since
    /// Receivers is All, both clients receive that one event.
    /// </summary>
    IEnumerator IE_WaitForPlay()
    {
        // The countdown runs on frame time and ends at the end of a frame, so the delay is at
        // least 2 s.
        float timer = 2f;
        while (timer > 0f)
        {
            timer = timer - Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        if (PhotonNetwork.isMasterClient)
        {
            // The room is closed before the load event so no third player can join during scene
            // load.
            PhotonNetwork.room.IsOpen = false;//Prevent other player trying to enter PK battle
            GoToGameEvent();
        }
        // Clearing the handle tells Update that no wait is running, so a later match can start a
        // new one.
        waitForPlayCoroutine = null;
    }

    void GoToGameEvent()
    {
        // The master picks the level once and sends the name as the event content, so both clients
        // load the same level through OnEventCall.
        PhotonNetwork.RaiseEvent((byte)PhotonEvent.LoadLevel, GameSettings.Instance.GetRandomLevel(), true, new RaiseEventOptions { Receivers = ReceiverGroup.All });
    }

    /// <summary>
    /// The AI path does its own 2 s reveal and loads the level locally, since no Photon event is
    /// involved.
    /// </summary>
    IEnumerator startAIGame()
    {
        OpponentItem.Init(GameSettings.Instance.AIOpponent, UnitMenuSettings.InitType.pvp, false, false);
        // Resetting the timer keeps Update_Old, if run, from choosing an AI again for this match.
        currentAITimeOutCount = 0f;
        StartCoroutine(IE_ShowOpponent());

        yield return new WaitForSeconds(2f);

        string level = GameSettings.Instance.GetRandomLevel();
        GameSettings.Instance.LoadLevel(level);

        IDSEventLogManager.instance.Multiplayer("1", string.Empty, GameSettings.Instance.SelectedPKUniqueID.ToString());
    }

    /// <summary>
    /// Hides the search tips and fills in the opponent's card and name, then fades the opponent
    /// canvas in. At 2 alpha per second the fade from 0 takes about half a second; it stops at 0.95
    /// and snaps to 1.
    /// </summary>
    IEnumerator IE_ShowOpponent()
    {
        StartGameTip.SetActive(false);
        StartGameWaiting.SetActive(false);
        OpponentItemBlack.SetActive(false);

        OpponentItem.gameObject.SetActive(true);

        GOMatchedInfo.SetActive(true);
        txtOpponentNameMatched.text = OtherPlayerPVPStateInfo.playerName;

        // A one-frame pause before the fade so the newly activated card is laid out first.
        yield return null;

        while (OpponentCanvas.alpha < 0.95f)
        {
            OpponentCanvas.alpha += Time.deltaTime * 2f;
            yield return null;
        }

        OpponentCanvas.alpha = 1f;

    }

    public override void Hide()
    {
        base.Hide();
        // Removing a handler that is not subscribed does nothing, so this is harmless when no
        // match was made.
        PhotonNetwork.OnEventCall -= OnEventCall;
    }

    void OnDestroy()
    {
        PhotonNetwork.OnEventCall -= OnEventCall;
    }

    /// <summary>
    /// Handles only LoadLevel, whose content is the level name raised by GoToGameEvent; other codes
    /// are ignored.
    /// </summary>
    void OnEventCall(byte eventCode, object content, int senderId)
    {
        PhotonEvent eventType = (PhotonEvent)eventCode;

        switch (eventType)
        {
            case PhotonEvent.LoadLevel:
                GameSettings.Instance.LoadLevel((string)content);
                IDSEventLogManager.instance.Multiplayer("1", string.Empty, GameSettings.Instance.SelectedPKUniqueID.ToString());
                break;

            default:
                break;
        }
    }

    public void OnCloseClick()
    {
        Debug.LogError("OnCloseClick Disconnect()");
        // Leaves any Photon room and drops the event handler first, so a LoadLevel from the other
        // client cannot pull this player into a battle after leaving.
        PhotonController.Instance.Disconnect();
        PhotonNetwork.OnEventCall -= OnEventCall;
        // Before the switch hides this screen, which could then start no coroutine for the cancel
        // request.
        cancelPKRequest();

        // Returns to the world map when reached from there, otherwise to the main screen.
        if (GameSettings.Instance.isInZhanDao)
        {
            UIScreenController.Instance.SwitchToScreen(UIScreenType.WorldMap);
        }
        else
        {
            UIScreenController.Instance.SwitchToScreen(UIScreenType.Main);
        }

        // Both online flags are cleared so later battles from other screens do not run as PVP.
        GameSettings.Instance.isOnlineMultiplayerGame = false;
        GameSettings.Instance.isOnlineMultiplayerGameSimulate = false;

        // Logs the exit with code "0", where a started battle logs "1".
        IDSEventLogManager.instance.Multiplayer("0", string.Empty, GameSettings.Instance.SelectedPKUniqueID.ToString());
    }

    /// <summary>
    /// Called by a chest after opening it, so the next Show fetches updated chest states.
    /// </summary>
    public void ResetCache()
    {
        cachedInfo = null;
        GameSettings.Instance.UIMainSummaryInfo = null;
    }

    /// <summary>
    /// Runs on any focus change, whether focus is gained or lost. It has an effect only while a
    /// match request is pending and no opponent is assigned yet.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (OtherPlayerPVPStateInfo == null)
        {
            cancelPKRequest();
        }
    }

    /// <summary>
    /// Does nothing unless a match request is pending. It restores the lobby buttons, stops the
    /// polling, and asks the server to cancel the request.
    /// </summary>
    private void cancelPKRequest()
    {
        if (isRequestingPVPInfo)
        {
            StartGameTip.SetActive(false);
            StartGameWaiting.SetActive(false);
            GameSettings.Instance.ResetAIState();

            btnChangeRoleGO.SetActive(true);
            btnChangeRoleExtra.interactable = true;
            btnStartGameGO.SetActive(true);
            btnClose.SetActive(true);
            CurrencyBar.Instance.SetBackButtonVisibility(true);

            isRequestingPVPInfo = false;
            requestPVPStateInfoTime = 0f;
            isMatchingPlayer = false;
            // This stops every coroutine on this screen, including the polling loop, the guide and
            // any AI start; the cancel request is started afterwards so it is not stopped too.
            StopAllCoroutines();
            StartCoroutine(DatabaseHandler.Instance.IE_RequestCancelPVP(null));
        }
    }

    /// <summary>
    /// Help, rank and bonus controls are ignored while a match request is pending.
    /// </summary>
    public void btnHelpClick()
    {
        if (!isRequestingPVPInfo)
        {
            // The back button is hidden while the help tip is open and shown again by
            // btnHelpInfoClick.
            CurrencyBar.Instance.SetBackButtonVisibility(false);
            GoTip.SetActive(true);
        }
    }

    public void btnHelpInfoClick()
    {
        if (!isRequestingPVPInfo)
        {
            CurrencyBar.Instance.SetBackButtonVisibility(true);
            GoTip.SetActive(false);
        }
    }

    public void btnRankClick()
    {
        if (!isRequestingPVPInfo)
        {
            AudioManager.Instance.PlayEffect(AudioMenu.Instance.buttonTap, false);
            PopupManager.Instance.ShowPVPLeaderboardPopup();
        }
    }

    /// <summary>
    /// The popup opens whether or not a request is pending; only the log line depends on the flag.
    /// </summary>
    public void btnMoreBonusInfo()
    {
        if (!isRequestingPVPInfo)
        {
            Debug.LogError("btnMoreBonusInfo");
        }
        PopupManager.Instance.ShowPVPRewardsInfoPopup();
    }
}
