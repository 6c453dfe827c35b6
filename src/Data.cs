/*
 * Serializable structs and enums that hold game data shared across the program: units and their
 * per-level stats, ranks, tournaments and opponents, news with mail rewards, leaderboard rows,
 * tutorial and guide stages, screen and popup kinds, and Photon event codes and player-property
 * keys. None of the types carry behaviour; each struct is a plain set of public fields, so a copy
 * is independent except where a field holds a reference, such as a list or a texture. Enum members
 * without explicit values number from zero in declaration order, so inserting a member renumbers
 * every later one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public enum PKChestState { NotActive, Active, Opened }


public enum Rarity
{
    Common, Rare, Epic
}


[System.Serializable]
public struct UnlockedUnitData
{
    public int unitID;
    public int unitLevel;
}

[System.Serializable]
public struct UnitSelectionData
{
    public int areaID;
    public int unitID;
}


[System.Serializable]
public struct UnitMenuData
{
    public string unitName;
    public Rarity rarity;
    public int unitID;
    public int exp;
    public int level;
    public float shieldDuration;
    public string prefab;
    public int area;
}

[System.Serializable]
public struct RankData
{
    public int rank;
    public int reqXP;
    public int gems;
    public bool refillKeys;
    public int rankStep;
}



[Serializable]
public struct UnitLevelData
{
    public int requiredExp;
    public float shieldDuration;
    public float damage;
    public float jump;
    public float health;
    public float speed;
    public float firerate;
    public float fling;
    public float armor;
    public float armorRegen;
    public float armorHitTimeout;
    public string specialUnlock;
    public float combo1Cooldown;
    public float combo2Cooldown;
    public float combo1Dmg;
    public float combo2Dmg;
    public int coinsPrice;
    public int gemPrice;
    public int upgradeTime;
    public int requiredCards;
}

[System.Serializable]
public struct UnitUpgradeData
{
    public int level;
    public int newLevel;
    public int upgradeTime;
}


/// <summary>
/// A default PictureCache has a null picture and isCached false.
/// </summary>
[Serializable]
public struct PictureCache
{
    public Texture2D picture;
    public bool isCached;
}


[Serializable]
public struct MaintenanceData
{
    public bool shouldWarn;
    public bool alreadyWarned;
    public int maintenanceIn;
    public bool maintenance;
}

/// <summary>
/// The two lists are references, so copying this struct leaves both copies editing the same lists,
/// and a default instance holds null lists.
/// </summary>
[Serializable]
public struct TournamentSettings
{
    public bool initialized;
    public string name;
    public int charID;
    public int charLvl;
    public int otherPlayerID;
    public int otherCharID;
    public int otherCharLvl;
    public int currentOpponentIndex;
    public int saveIndex;
    public bool defeated;
    public TournamentStatus tournamentStatus;
    public DateTime captureTime;

    public List<OpponentSettings> opponents;
    public List<OpponentSettings> attackers;
}

/// <summary>
/// default of this enum is 0, which is NotReady; Error sits below it at -1.
/// </summary>
public enum enumFriendBattlePVPStateinfo
{
    Error = -1,
    NotReady = 0,
    Ready = 1,
}

public enum enumFriendBattleInitState
{
    Play = 0,
    Replay = 1
}

/// <summary>
/// The values 1 and 2 sit on separate bits.
/// </summary>
public enum enumSaveFlags
{
    Challage5Person = 1,
    LocalBattle = 2
}

/// <summary>
/// Members number 0 to 9 in order, with Done at 9; inserting a stage shifts every later number and
/// so changes the meaning of any stored numeric value.
/// </summary>
[Serializable]
public enum TutorialState
{
    FirstGame,

    MenuNickname,

    MenuChest,

    MenuTourney1,

    MenuTourney2,

    MenuTourneyWon,

    MenuConsumables,

    MenuNextArea,

    MenuRewardArea,


    Done,
}

/// <summary>
/// The steps take 0 to 7 in order while Finished is fixed at 100, so steps added before it leave
/// Finished's number unchanged.
/// </summary>
public enum NewTutorialState
{
    FirstGame,

    PlayerNameChange,

    FirstRankPK,

    FreeChest,

    SecondRankPK,

    FirstAD,

    BuyChest,

    OpenZhanDao,

    Finished=100,
}

public enum NewZhanDaoState
{
    None,
    TapCell,
    BattleStart,
    ChooseOneRole,
    PopwinOrFail,
    PopZhanDaoTip,
    Finised
}

public enum enumFailGuideState
{
    None,
    UpgradeRole,
    ChangeRole,
    BuyNewRole
}

public enum NewUpgradeState
{
    None,
    UpgradeClick_UnitSelection,
    UpgradeClick_Role,
    Finished
}

public enum SecondRankPKState
{
    ClickRankPKbtn,
    ClickCharactor,
    ChooseNewRole,
    ClickBattleButton,
    Finished
}

[Serializable]
public struct OpponentSettings
{
    public string name;
    public int charID;
    public int charLvl;
    public int botLvl;
    public int playerID;
    public long fbID;
    public int consumables;
    public int skin;
    public string score;
    public int exp;
}

public enum TournamentStatus
{
    None,
    Won,
    Lost
}


/// <summary>
/// None is 0, so a default UIScreenType is None.
/// </summary>
public enum UIScreenType
{
    None,
    WorldMap,
    UnitSelection,
    UpgradeScreen,
    ControlsSelect,
    LevelSelect,
    Shop,
    Lobby,
    MultiplayerSelect,
    PKPlayerSelect,
    ShopBuy,
    Main,
    LocalMultiplayerAbout,
    Charaters
}

public enum ShopItemType
{
    chest, coin, gem, spec, character, skin
}


/// <summary>
/// rewards is a nested struct of value fields only, so copying a NewsData copies the rewards too,
/// including withdrawed; setting it on a copy leaves the original unchanged.
/// </summary>
[Serializable]
public struct NewsData    //struktura za novice
{
    public int id;
    public string title;
    public string text;
    public string imagePath;
    public string date;
    public long timestamp;
    public int imageSize;
    public int headerColor;
    public string youtube;

    public MailRewards rewards;
}


[Serializable]
public struct MailRewards
{
    public int id;
    public int rewardCoins;
    public int rewardGems;
    public int rewardKeys;
    public int rewardChest;
    public int rewardChestRarity;
    public bool withdrawed;
}



/// <summary>
/// isSelf is an int rather than a bool, and rate is kept as text while stars and rank are numbers.
/// </summary>
[Serializable]
public struct PVPLeaderboardRecord
{
    public string name;
    public string rate;
    public int stars;
    public int rank;
    public string badge;
    public int isSelf;
}

public enum PVPStateMatchState
{
    Matching,
    MatchPlayer,
    MatchAI
}

public enum MiniGame
{
    cage, freeze, tesla
}

public enum Team
{
    Player,
    Enemy
}

public enum OuchieType
{
    Argh,
    Bang,
    Critical,
    Fling,
    Fling2,
    Laugh,
    Ohhouch,
    Ouch,
    Paw,
    Rainbow,
    Scared,
    Sling,
    Smile
}

public enum RandomMoveCoordinates
{
    None,
    XY,
    XZ,
    YZ,
    XYZ
}

/// <summary>
/// Backed by byte so a member casts directly to a Photon event code, which is a byte.
/// </summary>
public enum PhotonEvent : byte
{
    LoadLevel = 0,
    PVPTimeMatch = 1
}

/// <summary>
/// Plain string constants; Prepared and PhotonPrepared hold different strings and so name different
/// keys.
/// </summary>
public static class PlayerProperties
{
    public const string CharacterID = "characterID";
    public const string CharacterLevel = "characterLevel";
    public const string AllocatedViewID = "allocatedViewID";
    public const string SceneReady = "sceneReady";
    public const string SkinID = "skinID";
    public const string ComboID = "comboID";
    public const string FacebookID = "facebookID";
    public const string Exp = "exp";
    public const string Prepared = "prepared";
    public const string PhotonPrepared = "PhotonPrepared";
}



public enum PopupGuideState
{
    None,
    Inited,
    Intro,
    Play,
}

public enum PopupType    //vrste pop up oken
{
    Simple,
    ChestUnlock,
    TournamentList,
    BattleResults,
    Boss,
    NameChange,
    ChestOpen,
    Options,
    Debug,
    Keys,
    FreeGems,
    HelpArea,
    Consumables,
    HelpUpgrade,
    Confirmation,
    Quit,
    Rate,
    Notifications,
    StartpackOffer,
    DoubleCoin,
    ChallengePopup,
    InviteChallenge,
    MaintenanceWarning,
    News,
    ScoreLeaderboard,
    DailyBonus,
    OneTimeOffer,
    Skin,
    FailBonus,
    StarterADPopup,
    LuckyturntablePopup,
    WinBonus,
    BuyCharacterPopup,
    PVPLeaderboardPopup,
    PVPSeasonRewardPopup,
    PVPSeasonStartPopup,
    TryCharacterPopup,
    PVPRewardsInfoPopup,
    FriendBattle,
    DailyRewardPopup,
    /// <summary>
    /// Count equals 40, the number of popup kinds above it; a new kind must go above Count to keep
    /// that true.
    /// </summary>
    Count
}

public enum RewardEffectType
{
    coin,
    gem,
    exp,
    consumable,
    expProgress,
    keys,
    challenge,
    /// <summary>
    /// Count equals 7, the number of reward effect kinds above it.
    /// </summary>
    Count
}
