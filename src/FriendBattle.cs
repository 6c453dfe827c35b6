/*
 * Runs the friend-battle popup, where the player either creates a room on the game's backend
 * through DatabaseHandler or joins one by its number, and then waits for an opponent. A room
 * callback starts requestPVPStateInfo, which polls the backend once a second. The first Ready
 * reply stores the opponent's info and connects to Photon. From then on, Update checks both
 * players' custom properties until both are prepared, then starts the opponent reveal and
 * IE_WaitForPlay. The master raises LoadLevel, and every client's OnEventCall closes the popup and
 * loads that level. roomId, pvpFriendBattleStateInfo, isMatchingPlayer and _goToGameEventSent are
 * shared across these steps, and several exits fall back to the Play layout through InitStates.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FriendBattle : PopupTemplate {

    [Header("Self")]
    public RectTransform RectTransUnitSelf;  //选择
    public UnitMenuSettings UnitItemSelf;

    public Text txtPlayerName;              //玩家名字
    
    /// <summary>
    /// selfUnitToPrepare slides RectTransUnitSelf from here toward SelfPreparePos, and InitStates
    /// puts it back here.
    /// </summary>
    public Vector2 SelfOriginalPos;   //玩家解决的位置
    public Vector2 SelfPreparePos;    //准备的位置

    [Header("Opponent")]
    public UnitMenuSettings UnitItemOpponent;
    public Text txtOpponentName;           //被匹配到的，对方的名字

    public GameObject GOOpponentBlack;  //对方的影子

    public CanvasGroup OpponentCanvas;  //对方的UI

    [Header("Other")]
    public GameObject GOWaiting;   //等待对方
    public GameObject GOMatchInfo;  //匹配的UI 

    public GameObject GOClose;     //左上角关闭界面的按钮

    public GameObject GODaoJiShi;  //倒计时


    [Header("VS")]
    public Text txtVSPlayerName;   //匹配的时候，自己的名字
    public Text txtVSOpponentName;  //匹配到对方的时候，对方的名字

    [Header("ErrorInfo")]
    public GameObject GOErrorInfo; //错误信息UI

    public Text txtErrorInfo;   //错误信息

    [Header("Room")]
    public GameObject GOActionButtons;  //创建房间和加入房间的按钮

    public Button btnCharactorExtra;  //选择人物的UI

    public GameObject GOJoinRoomRoot; //加入房间的UI

    public GameObject GOCreateRoomTip;  //创建房间成功后的操作

    public Text txtCreateRoomTip;  //创建或者加入房间的提示

    public InputField txtRoomInput; //房间号码输入框

    public Text txtDaoJiShi; //倒计时文本

    public Text txtJoinRoomErrorTip;  //进入房间的错误信息提示

    /// <summary>
    /// Show sets this to Replay when GameSettings.isFriendBattlePlayAgain is set, and clears that
    /// flag; otherwise it sets Play. Failure paths reset it to Play.
    /// </summary>
    [HideInInspector]
    public enumFriendBattleInitState initState; //当前状态

    /// <summary>
    /// Stops Update from starting the reveal and IE_WaitForPlay more than once per match. Show,
    /// btnCreateRoomClick and btnJoinRoomClick reset it.
    /// </summary>
    private bool _goToGameEventSent;  //是否发送了进入游戏事件

    private int _roomId = 0;   //房间的id

    /// <summary>
    /// Every write also goes to GameSettings.friendPreviousBattleRoomID. The Replay branch of
    /// InitStates rejoins whatever value this instance holds.
    /// </summary>
    private int roomId      //简化设置房间id，同时设置在GameSettings中
    {
        get
        {
            return _roomId;
        }
        set
        {
            _roomId = value;
            Singleton<GameSettings>.Instance.friendPreviousBattleRoomID = value;
        }
    }

    /// <summary>
    /// Countdown used by Update between Photon property checks. It starts at 0.5 s after
    /// connecting, then becomes 0.1 s between checks until both players are ready.
    /// </summary>
    private float checkPropsTimeInOneCycle = 0.5f;

    /// <summary>
    /// Counts seconds while isMatchingPlayer is true. Update calls expiredWhenWaitingPlayer once it
    /// passes 10.
    /// </summary>
    private float waitingTimeInRoomWhenMatchPlayer = 0;  //在房间中等待匹配的时间

    private bool isMatchingPlayer = false;  //是否在等待匹配

    public override void Show()
    {
        base.Show();
        isMatchingPlayer = false;
        waitingTimeInRoomWhenMatchPlayer = 0f;
        GOClose.SetActive(true);             //左上角退出按钮显示
        // Keeps PopupManager from hiding the popup during matching. btnClose, btnCharactorClick
        // and the LoadLevel event set it back to true.
        Singleton<PopupManager>.Instance.CanHide = false;
        _goToGameEventSent = false;

        //获取当前选中的英雄，并在界面上初始化
        int uniqueID = Singleton<GameSettings>.Instance.SelectedPKUniqueID;
        UnitData stats = Singleton<GameSettings>.Instance.GetUnitData(uniqueID);
        UnitItemSelf.Init(stats, UnitMenuSettings.InitType.pvp);
        ////End

        Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = true;  //设置为联机游戏
        txtPlayerName.text = Singleton<GameSettings>.Instance.playerData.nickname;   //玩家昵称
        txtVSPlayerName.text = Singleton<GameSettings>.Instance.playerData.nickname;   //匹配对方的时候，匹配到对方的UI，上面有玩家自己的昵称
        txtPlayerName.gameObject.SetActive(true);
        txtOpponentName.gameObject.SetActive(true);

        //判断是第一次打，还是再来一次
        if (Singleton<GameSettings>.Instance.isFriendBattlePlayAgain)
        {
            Singleton<GameSettings>.Instance.isFriendBattlePlayAgain = false;
            initState = enumFriendBattleInitState.Replay;
        }
        else
        {
            initState = enumFriendBattleInitState.Play;
        }
        //End
        InitStates();     //根据获取到的状态初始化UI

        IDSEventLog.OutGame("FriendBattle");
    }

    private void InitStates()
    {
        // Resets the opponent's name and the error panel for both states, so a reinit after a
        // failure starts from a blank opponent.
        txtOpponentName.text = "???";   //对方昵称
        GOErrorInfo.SetActive(false);  //错误信息UI

        if(initState == enumFriendBattleInitState.Play)          //状态为玩
        {
            RectTransUnitSelf.anchoredPosition = SelfOriginalPos;   //玩家UI位置初始化
            UnitItemOpponent.gameObject.SetActive(false); //敌人初始UI初始化

            txtOpponentName.gameObject.SetActive(false);

            GOOpponentBlack.gameObject.SetActive(false);
            GOActionButtons.SetActive(true);
            btnCharactorExtra.interactable = true;
            txtCreateRoomTip.gameObject.SetActive(false);
            GODaoJiShi.SetActive(false);
            GOJoinRoomRoot.SetActive(false);
            GOWaiting.SetActive(false);
            GOMatchInfo.SetActive(false);
            GOClose.SetActive(true);
        }
        else if(initState == enumFriendBattleInitState.Replay)    //状态为重玩
        {
            RectTransUnitSelf.anchoredPosition = SelfOriginalPos;   //玩家UI位置设置
            UnitItemOpponent.gameObject.SetActive(false);
            txtOpponentName.gameObject.SetActive(false);

            GOOpponentBlack.gameObject.SetActive(true);
            GOActionButtons.SetActive(false);
            btnCharactorExtra.interactable = false;
            txtCreateRoomTip.gameObject.SetActive(false);
            GODaoJiShi.SetActive(true);
            GOJoinRoomRoot.SetActive(false);

            // Replay skips the create/join buttons and joins the stored room directly. Success
            // flows through joinRoomCallback like a manual join.
            int roomid = roomId;  //获取房间id
            UnitData stats = Singleton<GameSettings>.Instance.GetUnitData(Singleton<GameSettings>.Instance.SelectedPKUniqueID); //获取选中的人物

            StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestFriendBattleJoinRoom(stats, roomid, joinRoomCallback)); //重玩状态下，直接加入房间，因为在房间中只有一个人，能直接匹配到那个人

            GOWaiting.SetActive(true);
            GOMatchInfo.SetActive(false);
        }
    }

    //创建房间按钮的回调函数
    public void btnCreateRoomClick()
    {
        // Starts the room-creation flow: it locks character choice, starts the slide, shows the
        // waiting placeholders, and asks the backend for a room. The result arrives in
        // CreateRoomCallback.
        _goToGameEventSent = false;
        GOActionButtons.SetActive(false);
        btnCharactorExtra.interactable = false;
        GODaoJiShi.SetActive(true);
        // Placeholder until the first state poll returns a remaining time.
        txtDaoJiShi.text = "-";
        StartCoroutine(selfUnitToPrepare());   //自己的UI开始运动
        GOWaiting.SetActive(true);
        GOOpponentBlack.SetActive(true);
        txtOpponentName.text = "???";
        txtOpponentName.gameObject.SetActive(true);

        //向服务器发送请求，创建房间
        UnitData stats = Singleton<GameSettings>.Instance.GetUnitData(Singleton<GameSettings>.Instance.SelectedPKUniqueID);
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestFriendBattlePVP(stats, CreateRoomCallback));
        //end
    }

    //玩家头像运动
    private IEnumerator selfUnitToPrepare()
    {
        float totalTime = 0.5f;
        // Speed is the x distance over 0.5 s. For example, original x -200 and prepare x 0 give
        // 400 units/s. The motion starts from the current anchoredPosition, and only x changes
        // during the loop.
        float moveSpeed = (SelfPreparePos.x - SelfOriginalPos.x) / totalTime;

        UnitItemSelf.modelParent.gameObject.SetActive(true);
        while(totalTime > 0)
        {
            totalTime -= Time.deltaTime;
            Vector2 currentPos = RectTransUnitSelf.anchoredPosition;
            float currentX = currentPos.x;
            currentX += Time.deltaTime * moveSpeed;
            currentPos.x = currentX;
            RectTransUnitSelf.anchoredPosition = currentPos;
            yield return new WaitForEndOfFrame();
        }

        // The last frame can overshoot, because totalTime may drop below zero mid-step. This snap
        // lands exactly on SelfPreparePos, y included.
        RectTransUnitSelf.anchoredPosition = SelfPreparePos;
    }

    //创建房间返回后
    private void CreateRoomCallback(int roomId, string errorInfo)
    {
        // A roomId of 0 means creation failed, and errorInfo carries the reason. The parameter
        // hides the property, so the property is written as this.roomId.
        if(roomId != 0)
        {
            string format = "房间<color=#ff00ff>{0}</color>创建成功，快去邀请好友加入吧~";
            string s = string.Format(format, roomId.ToString());
            txtCreateRoomTip.text = s;
            txtCreateRoomTip.gameObject.SetActive(true);
            GOCreateRoomTip.SetActive(true);

            this.roomId = roomId;

            requestPVPStateInfoCoroutine = StartCoroutine(requestPVPStateInfo());   //开始向服务器请求房间的状态
        }
        else
        {
            // Stops the slide started in btnCreateRoomClick before InitStates moves the player
            // back to SelfOriginalPos.
            StopAllCoroutines();

            //房间创建失败
            initState = enumFriendBattleInitState.Play;
            InitStates();
            // Must come after InitStates, which hides GOErrorInfo.
            showErrMsg(errorInfo);
        }
    }

    //加入房间的回调
    private void joinRoomCallback(int roomId, string errorInfo)
    {
        // Failure is decided by a non-empty errorInfo only, not by roomId. On failure the rest of
        // the UI is left as it was.
        if(errorInfo != null && errorInfo != string.Empty)
        {
            showErrMsg(errorInfo);
        }
        else
        {
            string format = "成功进入房间<color=#ff00ff>{0}</color>，等待好友中...";
            string s = string.Format(format, roomId.ToString());
            txtCreateRoomTip.text = s;
            txtCreateRoomTip.gameObject.SetActive(true);
            GOCreateRoomTip.SetActive(true);
            GOActionButtons.SetActive(false);
            btnCharactorExtra.interactable = false;
            this.roomId = roomId;

            GOJoinRoomRoot.SetActive(false);
            UnitItemSelf.modelParent.gameObject.SetActive(true);
            StartCoroutine(selfUnitToPrepare());   //玩家UI开始运动
            requestPVPStateInfoCoroutine = StartCoroutine(requestPVPStateInfo());
        }
    }

    private Coroutine requestPVPStateInfoCoroutine = null;
    private bool isRequestingPVPInfo = false;
    private FriendBattlePVPStateinfo pvpFriendBattleStateInfo = null;

    /// <summary>
    /// Each pass starts a separate backend request and waits about a second without waiting for the
    /// reply, so replies can overlap. The loop ends when the coroutine is stopped, either through
    /// requestPVPStateInfoCoroutine or StopAllCoroutines.
    /// </summary>
    private IEnumerator requestPVPStateInfo()
    {
        //--1--请求服务器的房间情况
        isRequestingPVPInfo = true;
        // Clearing the stored info lets the next Ready reply start the Photon connection.
        pvpFriendBattleStateInfo = null;
        while (isRequestingPVPInfo)
        {
            StartCoroutine(
            Singleton<DatabaseHandler>.Instance.IE_RequestFriendBattleStateinfo(FriendBattlePVPStateinfoCallback, roomId)
            );
            yield return new WaitForSeconds(1f, true);
        }
    }

    private void FriendBattlePVPStateinfoCallback(FriendBattlePVPStateinfo info)
    {
        // The null check means only the first Ready reply connects. Later replies from requests
        // still in flight fall through to the branches below.
        if (pvpFriendBattleStateInfo == null && info.Status == enumFriendBattlePVPStateinfo.Ready)
        {
            //1  取消向服务器请求房间的情况
            if (requestPVPStateInfoCoroutine != null)
            {
                StopCoroutine(requestPVPStateInfoCoroutine);
                requestPVPStateInfoCoroutine = null;
            }
            //2  保存房间的情况
            pvpFriendBattleStateInfo = info;
            updateToOtherPlayerPVPStateInfo();
            if (Singleton<PopupManager>.Instance != null)
            {
                Singleton<PopupManager>.Instance.ClearPools();
            }
            //3   连接房间
            PhotonNetwork.OnEventCall -= this.OnEventCall;
            PhotonNetwork.OnEventCall += this.OnEventCall;
            PhotonNetwork.player.NickName = Singleton<GameSettings>.Instance.playerData.nickname;

            // Gives the connection 0.5 s before Update starts checking properties.
            checkPropsTimeInOneCycle = 0.5f;

            waitingTimeInRoomWhenMatchPlayer = 0;
            // Starts the 10-second timeout that Update enforces until both players are prepared.
            isMatchingPlayer = true;
            //3  连接服务器
            PhotonController.Instance.Connect(pvpFriendBattleStateInfo.roomName);
        }
        else if (info.remainTime > 0) //服务器上的房间，没有人加入
        {
            // For example, remainTime 125 gives min 2 and sec 5, shown as "00:02:05". The hours
            // part is always "00".
            int min = info.remainTime / 60;
            int sec = info.remainTime % 60;
            //显示剩余的时间
            txtDaoJiShi.text = string.Format("00:{0:00}:{1:00}", min, sec);
        }
        else
        {
            //如果时间到了，则从服务器上退出房间，并删除服务器上的房间
            expiredWhenWaitingPlayer();
            // Shown after expiredWhenWaitingPlayer because its InitStates call hides the error
            // panel.
            showErrMsg("由于长时间未开启对战，房间自动解散……");
        }
    }

    //等待的过程中，没有匹配到人，时间到，则向服务器发送退出房间的请求
    private void expiredWhenWaitingPlayer()
    {
        // Shared timeout path. It drops the Photon connection and stops polls, the slide and the
        // reveal on this component, then tells the backend to leave the room and shows the Play
        // layout. StopAllCoroutines runs before the exit request starts, so that request is not
        // stopped with the others.
        PhotonController.Instance.Disconnect();
        StopAllCoroutines();
        requestPVPStateInfoCoroutine = null;
        waitForPlayCoroutine = null;
        isMatchingPlayer = false;
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestFriendBattleExitRoom());

        initState = enumFriendBattleInitState.Play;
        InitStates();
    }

    void Update()
    {
        // Property checks run only once Photon is connected and inside a room. Before that, only
        // the timeout below advances.
        if (PhotonNetwork.connectedAndReady && PhotonNetwork.room != null)
        {
            checkPropsTimeInOneCycle -= Time.deltaTime;
            if (checkPropsTimeInOneCycle < 0)
            {
                bool isReady = false;
                // Checks run only with exactly two players, so otherPlayers[0] is the opponent.
                if (PhotonNetwork.room.PlayerCount == 2)
                {
                    bool isPrepared = false;
                    if (PhotonNetwork.player.CustomProperties.ContainsKey("PhotonPrepared"))
                    {
                        // Property values are objects, so they are read through ToString and
                        // TryParse. A missing key or an unparsable value counts as not prepared.
                        bool.TryParse(PhotonNetwork.player.CustomProperties["PhotonPrepared"].ToString(), out isPrepared);
                    }

                    bool opponentPrepared = false;
                    if (PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("PhotonPrepared"))
                    {
                        bool.TryParse(PhotonNetwork.otherPlayers[0].CustomProperties["PhotonPrepared"].ToString(), out opponentPrepared);
                    }

                    // The opponent's unit comes from the backend state info (charId plus skinId),
                    // not from Photon properties. The check timer is not reset once ready, so this
                    // block repeats every frame while in the room; _goToGameEventSent limits the
                    // reveal and IE_WaitForPlay to one start.
                    if (isPrepared && opponentPrepared)
                    {
                        isReady = true;
                        int charId = pvpFriendBattleStateInfo.charId;
                        UnitData data = Singleton<GameSettings>.Instance.GetUnitData(charId);
                        data.skinIndex = pvpFriendBattleStateInfo.skinId;
                        UnitItemOpponent.Init(data, UnitMenuSettings.InitType.pvp);
                        Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = true;
                        Singleton<GameSettings>.Instance.isFriendBattle = true;
                        Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate = false;
                        Singleton<GameSettings>.Instance.selectedTournament = 0;

                        GOClose.SetActive(false);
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
                        // Own properties lacking "characterID" trigger InitPlayerProps. Once both
                        // players have it, PhotonPrepared is called if this player is not yet
                        // prepared.
                        if (PhotonNetwork.player.CustomProperties.ContainsKey("characterID") && PhotonNetwork.otherPlayers[0].CustomProperties.ContainsKey("characterID"))
                        {
                            if (!isPrepared)
                            {
                                PhotonController.Instance.PhotonPrepared();
                            }
                        }
                        else
                        {
                            if (!PhotonNetwork.player.CustomProperties.ContainsKey("characterID"))
                            {
                                PhotonController.Instance.InitPlayerProps();
                            }
                        }
                    }
                    if (!isReady)
                    {
                        // Until both are prepared, the check repeats every 0.1 s.
                        checkPropsTimeInOneCycle = 0.1f;
                    }
                }
            }
        }

        // Stops once both players are prepared, so the start countdown is not cut off here.
        if(isMatchingPlayer == true)
        {
            waitingTimeInRoomWhenMatchPlayer += Time.deltaTime;
            if(waitingTimeInRoomWhenMatchPlayer > 10)
            {
                expiredWhenWaitingPlayer();
                showErrMsg("等待玩家超时……");
            }
        }
    }

    private Coroutine waitForPlayCoroutine = null;
    /// <summary>
    /// Waits about 3 s so the opponent reveal can play. Then the master closes the room to new
    /// joins and raises the start event.
    /// </summary>
    private IEnumerator IE_WaitForPlay()
    {
        float timer = 3f;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // A non-master client just clears its handle and waits for the master's LoadLevel event.
        if (PhotonNetwork.isMasterClient)
        {
            // Closing the room keeps a third player from joining once the match is starting.
            PhotonNetwork.room.IsOpen = false;
            GoToGameEvent();
        }
        waitForPlayCoroutine = null;
    }

    /// <summary>
    /// ReceiverGroup.All includes the sender, so the master also loads through its own OnEventCall.
    /// The true argument requests reliable delivery.
    /// </summary>
    private void GoToGameEvent()
    {
        // Only the master reaches this point, so every client gets one LoginPhoton with the
        // master's level choice.
        PhotonNetwork.RaiseEvent((byte)PhotonEvent.LoadLevel, Singleton<GameSettings>.Instance.GetRandomLevel(), true, new RaiseEventOptions
        {
            Receivers = ReceiverGroup.All
        });
    }

    /// <summary>
    /// Swaps the silhouette for the opponent's unit and names, then fades OpponentCanvas in at 2
    /// alpha per second. From 0 it passes 0.95 after about 0.48 s and is then set to 1.
    /// </summary>
    private IEnumerator IE_ShowOpponent()
    {
        txtCreateRoomTip.text = "匹配成功，正在进入游戏...";

        GOWaiting.SetActive(false);        

        GOOpponentBlack.SetActive(false);
        UnitItemOpponent.gameObject.SetActive(true);

        GOMatchInfo.SetActive(true);

        txtOpponentName.gameObject.SetActive(true);
        txtOpponentName.text = pvpFriendBattleStateInfo.playerName;
        txtVSOpponentName.text = pvpFriendBattleStateInfo.playerName;
        
        // Waits one frame before the fade begins.
        yield return 0;

        while (OpponentCanvas.alpha < 0.95f)
        {
            OpponentCanvas.alpha += Time.deltaTime * 2;
            yield return null;
        }
        OpponentCanvas.alpha = 1;
    }

    /// <summary>
    /// The panel stays open until btnErrorInfoOK hides it. InitStates also hides it, which is why
    /// callers show messages after resetting.
    /// </summary>
    private void showErrMsg(string errorInfo)
    {
        Debug.LogError("Friend Battle Error: " + errorInfo);
        GOErrorInfo.SetActive(true);
        txtErrorInfo.text = errorInfo;
    }

    /// <summary>
    /// Only opens the room-number panel. The join request is sent from btnOKInJoinRoom.
    /// </summary>
    public void btnJoinRoomClick()
    {
        _goToGameEventSent = false;
        UnitItemSelf.modelParent.gameObject.SetActive(false);  //隐藏玩家头像
        GOJoinRoomRoot.SetActive(true);  //加入房间的UI展示
        txtJoinRoomErrorTip.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves the popup for character selection. It marks the game as not online and sets the flags
    /// that make the character screen return to friend battle, then hides with CanHide restored.
    /// </summary>
    public void btnCharactorClick()
    {
        Debug.LogError("btnCharactorClick");
        Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
        UnitSelectionScreen selectionScreen = Singleton<UIScreenController>.Instance.GetScreen<UnitSelectionScreen>(UIScreenType.UnitSelection);
        if (selectionScreen != null)
        {
            selectionScreen.lastArea = -2;  //UnitSelectionScreen类型，lastArea为-2，表示是从好友对战中进
        }
        int id = Singleton<GameSettings>.Instance.SelectedPKUniqueID;
        UnitData stats = Singleton<GameSettings>.Instance.GetUnitData(id);
        Singleton<GameSettings>.Instance.SelectArea(stats.area);
        Singleton<GameSettings>.Instance.SelectTournament(0);
        Singleton<GameSettings>.Instance.isInRole = false;  //不在角色中
        Singleton<GameSettings>.Instance.isInPVP_RoleSelect = true;  //在PVP_RoleSelect中
        Singleton<GameSettings>.Instance.isFromMainUI = true;  //isFromMainUI设置为true
        Singleton<GameSettings>.Instance.selectedTournament = -1;  //选择的比赛id为-1，表示是好友对战，并非比赛
        CharactersScreen.CurFromType = CharactersScreen.FromType.FriendBattle;  //好友对战中，人物选择的时候，现实关于来自好友对战的作用
        CharactersScreen.selectedCategory = 0;
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Charaters);   //界面切换到角色选择界面
        Singleton<PopupManager>.Instance.CanHide = true;
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
        Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        Hide();
    }

    public void btnOKInJoinRoom()
    {
        string roomidStr = txtRoomInput.text;
        int roomid = -1;
        // Non-numeric or out-of-range input shows the tip. Any integer that parses, including 0 or
        // a negative number, goes to the backend, which answers through joinRoomCallback.
        if (int.TryParse(roomidStr, out roomid))
        {
            txtJoinRoomErrorTip.gameObject.SetActive(false);
            UnitData stats = Singleton<GameSettings>.Instance.GetUnitData(Singleton<GameSettings>.Instance.SelectedPKUniqueID);
            StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestFriendBattleJoinRoom(stats, roomid, joinRoomCallback));
        }
        else
        {
            txtJoinRoomErrorTip.gameObject.SetActive(true);
            txtJoinRoomErrorTip.text = "房间号码错误,请重新输入";
        }
    }

    public void btnErrorInfoOK()
    {
        GOErrorInfo.SetActive(false);
    }

    //从加入房间界面退出
    public void btnCloseInJoinRoom()
    {
        UnitItemSelf.modelParent.gameObject.SetActive(true);
        GOJoinRoomRoot.SetActive(false);
    }

    //退出
    public void btnClose()
    {        
        Singleton<GameSettings>.Instance.isOnlineMultiplayerGame = false;
        // Coroutines are stopped before the exit request starts, so that request survives.
        StopAllCoroutines();
        requestPVPStateInfoCoroutine = null;
        waitForPlayCoroutine = null;
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestFriendBattleExitRoom());
        isMatchingPlayer = false;
        Singleton<PopupManager>.Instance.CanHide = true;
        Hide();
    }

    public override void Hide()
    {
        base.Hide();
        // Unsubscribing here stops later Photon events from reaching a closed popup. OnDestroy
        // repeats it for a popup destroyed without Hide.
        PhotonNetwork.OnEventCall -= OnEventCall;
    }

    void OnDestroy()
    {
        PhotonNetwork.OnEventCall -= OnEventCall;
    }

    private void OnEventCall(byte eventCode, object content, int senderId)
    {
        // Only LoadLevel is handled. Its content is the string that the master's GetRandomLevel
        // produced.
        PhotonEvent eventType = (PhotonEvent)eventCode;
        switch (eventType)
        {
            case PhotonEvent.LoadLevel:
                Singleton<PopupManager>.Instance.CanHide = true;
                // Hide also removes this handler, so a repeated event has no effect on this popup.
                Hide();
                Singleton<GameSettings>.Instance.LoadLevel((string)content);

                IDSEventLogManager.instance.Multiplayer("1", string.Empty, string.Empty);

                break;

            default:
                break;
        }
    }

    private void updateToOtherPlayerPVPStateInfo()
    {
        // Publishes the opponent's backend info into the static
        // UIPKPlayerSelect.OtherPlayerPVPStateInfo, with status MatchPlayer.
        UIPKPlayerSelect.OtherPlayerPVPStateInfo = new PVPStateinfo();
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.charId = pvpFriendBattleStateInfo.charId;
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.charLevel = pvpFriendBattleStateInfo.charLevel;
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.comboId = pvpFriendBattleStateInfo.comboId;
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.exp = pvpFriendBattleStateInfo.exp;
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.playerName = pvpFriendBattleStateInfo.playerName;
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.roomName = pvpFriendBattleStateInfo.roomName;
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.skinId = pvpFriendBattleStateInfo.skinId;
        UIPKPlayerSelect.OtherPlayerPVPStateInfo.Status = PVPStateMatchState.MatchPlayer;
    }

    /// <summary>
    /// Replaces the currency bar's back action with one that switches to the Main screen, and makes
    /// the back button visible.
    /// </summary>
    public static void SetBackAction()
    {
        Singleton<CurrencyBar>.Instance.ClearBackButtonAction();
        Singleton<CurrencyBar>.Instance.SetBackButtonAction(delegate
        {
            Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Main);
        });
        Singleton<CurrencyBar>.Instance.SetBackButtonVisibility(true);
    }
}
