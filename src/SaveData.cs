using System;

/// <summary>
/// The local save: GameSettings.SaveAll writes it with Serializer, encrypted under the "savedata"
/// key, and LoadAll reads it back. A new save has the options on, no islands or characters yet
/// (GameSettings fills them), empty analytics lists, the first tutorial step and every flag off.
/// The flags from savedTournament to multiplayerTutorialShowed are also kept on the server as the
/// savedStates string, one '1' or '0' each in that order.
/// </summary>
[Serializable]
public class SaveData
{
    public SL_Options               options = new SL_Options();
    public SL_Area[]                areas = new SL_Area[0];
    public SL_Unit[]                units = new SL_Unit[0];
    public AnalyticsData            analyticsData = new AnalyticsData();

    public string                   fbID = string.Empty;
    public TutorialState            tutorialState;
    /// <summary>
    /// Comma-separated area and character ids whose achievements were reported.
    /// </summary>
    public string                   unlockedAreas = string.Empty;
    public string                   unlockedHeroes = string.Empty;

    // Kept on the server too (savedStates).
    public bool                     savedTournament;
    public bool                     saveTutorialShowed;
    public bool                     cageTutorialShowed;
    public bool                     teslaTutorialShowed;
    public bool                     freezeTutorialShowed;
    public bool                     upgradeTutorialShowed;
    public bool                     comboTutorialShowed;
    public bool                     firstComboUnlocked;
    public bool                     playPressedAtLeastOnce;
    public bool                     chestUnlockPopupShowed;
    public bool                     rateUsAfterBossShowed;
    public bool                     rateUsArea4Showed;
    public bool                     areaDefeatedTutorialShowed;
    public bool                     bossTutorialHandShowed;
    public bool                     leaderboardTutorialHandShowed;
    public bool                     leaderboardPopupShowed;
    public bool                     playedBossFight;
    public bool                     hasLinkedFacebook;
    public bool                     notificationsShowedAfterUpgrade;
    public bool                     starterPackClaimed;
    public bool                     showedBossTutorial;
    public bool                     challengeTutorialShowed;
    public bool                     multiplayerTutorialShowed;

    // Local only.
    public bool                     startGameTutorialShowed;
    public bool                     startGameTutorialShowed_MoreOpponents;
    public bool                     tutorialStateMenuTourney2Showed;
    public bool                     tutorialStateMenuTourneyWonShowed;
    public bool                     tutorialTourneyListPopupHandTip;
    public bool                     tutorialWorldmapHandSecondTimeInSecondArea;
    public bool                     playInCharactorTutorialShowed;
    public bool                     playInCharactorTutorialShowed_SecondTime;
    public bool                     tourney3HandShowed;
    public bool                     rateUsAfterMain;
    public bool                     challengeShowedAfterJoin;
    public bool                     showedChallengeResults;
    public int                      lastChallengeRound;
    public bool                     newNewsViewed;
    public bool                     gpgsSignedOut;
    public bool                     isFacebookConnected;
    public bool                     doubleClaimed;
    public bool                     oneTimeOfferClaimed;
    public int                      oneTimeOfferTime;
    public int                      starterPackOfferTime;
    public bool                     starterADPackShowed;
    public bool                     starterADPackClaimed;

    /// <summary>
    /// Day index reached in the login bonus and the server day (seconds, at midnight) it was last
    /// given.
    /// </summary>
    public int                      dailyBonusCurrentIndex;
    public int                      dailyBonusLastDay;
    public int                      dailyCommonID;
    public int                      dailyCommonCount;
    public int                      dailyRareID;
    public int                      dailyRareCount;
    public int                      dailyEpicID;
    public int                      dailyEpicCount;

    public int                      skinOfferCount;
    public int                      skinOfferIndex;
    public int                      gamesPlayed;
    public int                      lastActualExp;
    public float                    sessionTimeCum;
    public int                      usdSpentSaved;
}
