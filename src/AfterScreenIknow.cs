/*
 * Shows the post-match card for both fighters: the player's unit, name and score, the opponent's
 * unit, name and score, and which side won. It then blurs the main camera. OnShow reads everything
 * from the GameSettings singleton. The opponent comes from one of four sources chosen by game
 * mode: online or simulated PvP state, the selected area's boss, the challenge opponent, or the
 * current tournament opponent. OnShow also sets two tutorial flags that btnIknowClick reads to
 * choose which tutorial event to log. Both buttons then move on to the PVP after-screen.
 */
using UnityEngine;
using System.Collections;
using UnityStandardAssets.ImageEffects;

using UnityEngine.UI;



public class AfterScreenIknow : MonoBehaviour {
    public Shader blurShader;


    [Header ("胜利、失败提示")]
    public GameObject goIconPlayerWin;

    public GameObject goIconOpponentWin;
    public GameObject goTitlePlayer;
    public GameObject goTitleOpponentWin;

    [Header ("玩家、对手信息")]
    public UnitMenuSettings unitMenuSettingPlayer;

    public UnitMenuSettings unitMenuSettingOpponent;
    public Text txtPlayerName;
    public Text txtOpponentName;

    public Text txtPlayerScore;
    public Text txtOpponenScore;


    [Header("Guide")]
    public GameObject goIknow;
    /// <summary>
    /// Set by OnShow from the main tutorial state (FreeChest for the first, FirstAD for the second)
    /// and read only by btnIknowClick; OnShow clears both first, so a later showing never keeps an
    /// earlier guide flag.
    /// </summary>
    private bool isFirstPKGuide = false;
    private bool isSecondPKGuide = false;



    public void OnShow () {
        isFirstPKGuide = false;
        isSecondPKGuide = false;
        // The win flag decides which icon and title pair is active and which event name,
        // "battle_success" or "battle_over", is logged with the selected PK unit ID.
        bool playerWin = Singleton<GameSettings>.Instance.lastPKResultsPlayerWin;


        txtPlayerScore.text = "" + Singleton<GameSettings>.Instance.lastPKResults.myEndWins;
        txtOpponenScore.text = "" + Singleton<GameSettings>.Instance.lastPKResults.opponentWins;
        if (playerWin) {
            goIconPlayerWin.SetActive (true);
            goIconOpponentWin.SetActive (false);
            goTitlePlayer.SetActive (true);
            goTitleOpponentWin.SetActive (false);
            IDSEventLogManager.instance.Multiplayer ("1", "battle_success", Singleton<GameSettings>.Instance.SelectedPKUniqueID.ToString());

        }
        else {
            goIconPlayerWin.SetActive (false);
            goIconOpponentWin.SetActive (true);
            goTitlePlayer.SetActive (false);
            goTitleOpponentWin.SetActive (true);
            IDSEventLogManager.instance.Multiplayer ("1", "battle_over", Singleton<GameSettings>.Instance.SelectedPKUniqueID.ToString());

        }

        // set player info
        int iUniqueID = 0;
        // Online and simulated PvP show the unit picked for PK; every other mode shows the unit
        // selected from the normal menu.
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate) {
            iUniqueID = Singleton<GameSettings>.Instance.SelectedPKUniqueID;
        }
        else {
            iUniqueID = Singleton<GameSettings>.Instance.selectedUnitUniqueID;
        }
        UnitData updata = Singleton<GameSettings>.Instance.GetUnitData (iUniqueID);


        unitMenuSettingPlayer.Init (updata, UnitMenuSettings.InitType.pvp, false, false);
        txtPlayerName.text = Singleton<GameSettings>.Instance.playerData.nickname;

        // set opponent info
        int charIndex = 0;
        int skinIndex = 0;
        int opponentlevel = 1;
        string opponentName = string.Empty;
        // The order of checks matters: online or simulated PvP wins first, then a non-tournament,
        // non-challenge game is treated as a boss fight, then a challenge, and anything left is a
        // tournament match. Outside PvP the opponent level stays at 1 and, for bosses, the skin
        // stays at 0.
        if (Singleton<GameSettings>.Instance.isOnlineMultiplayerGame || Singleton<GameSettings>.Instance.isOnlineMultiplayerGameSimulate) {
            charIndex = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charId;
            skinIndex = UIPKPlayerSelect.OtherPlayerPVPStateInfo.skinId;
            if (UIPKPlayerSelect.OtherPlayerPVPStateInfo.Status == PVPStateMatchState.MatchAI) {
                opponentlevel = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charLevel;
            }
            else {
                opponentlevel = UIPKPlayerSelect.OtherPlayerPVPStateInfo.charLevel;
            }
            opponentName = UIPKPlayerSelect.OtherPlayerPVPStateInfo.playerName;

        }
        else if (Singleton<GameSettings>.Instance.selectedTournament < 0 && !Singleton<GameSettings>.Instance.isChallengeGame) {
            // For a boss, the boss's uniqueID is used as the unit ID to look up, and the name is
            // shown upper-cased.
            BossData boss = Singleton<GameSettings>.Instance.GetBossData (Singleton<GameSettings>.Instance.selectedArea);
            opponentName = boss.bossName.ToUpper ();
            charIndex = boss.uniqueID;
        }
        else if (Singleton<GameSettings>.Instance.isChallengeGame) {
            ChallengePlayerData opp = Singleton<GameSettings>.Instance.challengeGameData.GetOpponentPlayerData ();
            opponentName = opp.playerName;
            // Shows only the opponent's first character, so charIDs must not be empty in a
            // challenge game.
            charIndex = opp.charIDs [0];
            skinIndex = opp.skin;
        }
        else {
            // Requires currentOpponentIndex to be within the tournament's opponents array,
            // otherwise indexing throws.
            OpponentSettings opp = Singleton<GameSettings>.Instance.Tournament.opponents [
                Singleton<GameSettings>.Instance.Tournament.currentOpponentIndex
                ];
            opponentName = opp.name.ToUpper ();
            charIndex = opp.charID;
            skinIndex = opp.skin;
        }

        // The opponent's card is built from the unit data for charIndex, with the chosen skin and
        // level applied before Init reads it.
        UnitData opdata = Singleton<GameSettings>.Instance.GetUnitData (charIndex);
        opdata.skinIndex = skinIndex;

        Debug.LogWarning ("opponentlevel:" + opponentlevel);
        // Levels of zero or below are raised to 1, so a PvP state reporting level 0 or -3 is shown
        // as level 1.
        if (opponentlevel <= 0) {
            opponentlevel = 1;
        }
        opdata.Level = opponentlevel;

        unitMenuSettingOpponent.Init (opdata, UnitMenuSettings.InitType.pvp, false, false);
        txtOpponentName.text = opponentName;

        // At the FreeChest tutorial step the guide highlights goIknow as a button; BeginGuide,
        // PrepareGuide and StartGuide are called in that order. At FirstAD only the flag is set
        // and no highlight is shown.
        if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FreeChest) {
            isFirstPKGuide = true;
            Singleton<NewGuideManagerCanvas>.Instance.BeginGuide ();
            Singleton<NewGuideManagerCanvas>.Instance.PrepareGuide (goIknow.transform, GuideOverType.Button, false);
            Singleton<NewGuideManagerCanvas>.Instance.StartGuide ();

        }
        else if (Singleton<NewTutorialManager>.Instance.MainTutorialState == NewTutorialState.FirstAD) {
            isSecondPKGuide = true;			
        }

        // Started last, so the blur begins after all text and cards are filled in.
        StartCoroutine (IE_BlurUpdate ());
    }

    /// <summary>
    /// Adds a fresh Blur component to the main camera and ramps its iterations from 0 to 6, one
    /// step per 0.04 s wait. That gives seven waits in all, about 0.28 s until the coroutine ends
    /// with iterations at 6.
    /// </summary>
    IEnumerator IE_BlurUpdate () {
        var blur = Camera.main.gameObject.AddComponent<Blur> ();
        blur.iterations = 0;
        blur.blurSpread = 0.5f;
        blur.blurShader = blurShader;
        blur.enabled = true;

        yield return new WaitForSeconds (0.04f, true);
        while (blur.iterations < 6) {

            blur.iterations++;
            yield return new WaitForSeconds (0.04f, true);
        }
    }


    /// <summary>
    /// Logs the tutorial event matching whichever guide flag OnShow set (first takes priority),
    /// then switches to the PVP after-screen; with neither flag set it only switches.
    /// </summary>
    public void btnIknowClick () {
        if (isFirstPKGuide) {
            IDSEventLogManager.instance.Tutorial ("MugameS_information_1", string.Empty, string.Empty);
        }
        else if (isSecondPKGuide) {
            IDSEventLogManager.instance.Tutorial ("MugameS_information_2", string.Empty, string.Empty);
        }
        Singleton<GameScreenController>.Instance.SwitchToScreen (GameScreenController.ScreenType.AfterscreenPVP);

    }
    /// <summary>
    /// Same screen switch as btnIknowClick but without any tutorial logging.
    /// </summary>
    public void btnCloseClick () {
        Singleton<GameScreenController>.Instance.SwitchToScreen (GameScreenController.ScreenType.AfterscreenPVP);
    }

}
