// Stand-in for the game's HTTP server: the one player it keeps, in memory. Requests read and change
// it; tests read it through Server.Player.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public class CharacterRecord
    {
        /// <summary>Level, the level an upgrade in progress leads to, and when that upgrade ends (0 = none).</summary>
        public int Level = 1, NewLevel = 1, UpgradeTime, Cards, Exp, Skin;
        public List<int> Skins = new List<int> { 0 };
        public bool Owned => Cards > 0 || Level > 1;
    }

    public class TournamentRecord
    {
        /// <summary>Matches of the current run, "myWins|opponentWins".</summary>
        public List<string> Scores = new List<string>();
        /// <summary>0 none, 1 won, 2 lost (the "tour{k}-{status}" of the area data).</summary>
        public int Status, SaveIndex, CharID = -1;

        /// <summary>The last match of the run was lost.</summary>
        public bool Defeated
        {
            get
            {
                if (Scores.Count == 0) return false;
                string[] s = Scores[Scores.Count - 1].Split('|');
                return int.Parse(s[0]) < int.Parse(s[1]);
            }
        }
    }

    public class AreaRecord
    {
        public bool Unlocked, Won, ChestAvailable;
        /// <summary>When coin generation started (0 = not generating).</summary>
        public int GenerateStart, ChestType, KeysPrice, GemsPrice, Consumables;
        public int BossScore, BossPlays, BossReward = -1;
        public TournamentRecord[] Tournaments;
    }

    public class Mail
    {
        public int Id, Time, Coins, Gems, Keys, Chest = -1;
    }

    /// <summary>A player in a challenge: the player or a bot. Scores, CharIDs and Levels hold one entry per round.</summary>
    public class Challenger
    {
        public int Pid, Exp, Consumables, Claimed;
        public string Name;
        public List<int> CharIDs = new List<int>(), Levels = new List<int>(), Scores = new List<int>();
        public int Total => Scores.Sum();
    }

    public class ChallengeRecord
    {
        public int Id, Type, Area, Created, Start, End, Polls;
        /// <summary>The results' chest (request 9, chest type 4) was taken.</summary>
        public bool ChestClaimed;
        public List<Challenger> Players = new List<Challenger>();
        public bool Started => Start > 0;
    }

    /// <summary>An attack on one of the player's tournaments while away (request 3, reported once); scores are the player's and the attacker's.</summary>
    public class AttackRecord
    {
        public int Area, Tournament, MyScore, OpponentScore, OpponentID, CharID, Level = 1, Time, Consumables;
        public string Name = "";
    }

    /// <summary>A ranked season (or week) that ended, sent once with the next login; the season's gems and cards are given then.</summary>
    public class SeasonRecord
    {
        public bool Week;
        public int Matches, Rank = 1, Gems, Chest;
        /// <summary>Divisions as "tier-division-stars": the one reached, and where the new season starts.</summary>
        public string WinRate = "0%", Level = "1-3-0", NewLevel = "1-3-0", EndDay = "";
        /// <summary>Cards as "unitId-count", the skin as "skin-unitId"; empty for none.</summary>
        public string Common = "", Rare = "", Epic = "", Skin = "";
    }

    public class RankedRecord
    {
        /// <summary>Stars won in all: tier, division and stars ("id-num-stars") follow from it.</summary>
        public int Stars, Matches, Wins, WinsToday;
        public bool[] ChestOpened = new bool[3];
        /// <summary>Set by request 206 (looking for an opponent), cleared when one is given or by 207.</summary>
        public bool Searching;
        public int Polls, CharID, CharLevel;
    }

    public class PlayerRecord
    {
        public int Pid;
        public string Secret, Nickname = "", FaceID = "", PushID = "", Guidance = "";
        public string SavedStates = new string('0', 23);
        public int Coins = 500, Gems = 50, Exp, Consumables = 5, TutorialState, FaceTheme, Badge;
        public float Keys = 3;
        public bool BoughtInapp, FirstAdGift;
        public int DailyIndex, DailyLastDay, FreeChestAt, Day;
        /// <summary>Counters of the day: free key ads left, lucky wheel spins left, free gems and coins taken (220).</summary>
        public int FreeKeyAds, WheelFree, WheelAds, FreeGemsTaken, FreeCoinsTaken;
        /// <summary>Flags of request 211 (1: five-player challenge shown, 2: local battle shown).</summary>
        public int ShownFlags;
        public Dictionary<int, CharacterRecord> Characters = new Dictionary<int, CharacterRecord>();
        public AreaRecord[] Areas;
        public List<Mail> Mails = new List<Mail>();
        public HashSet<int> RankRewards = new HashSet<int>();
        public ChallengeRecord[] Challenges = new ChallengeRecord[2];
        public RankedRecord Ranked = new RankedRecord();
        public List<AttackRecord> Attacks = new List<AttackRecord>();
        public SeasonRecord Season;
        /// <summary>The reply of the last chest opened and not yet collected (requests 40 and 41).</summary>
        public string PendingChest;

        public CharacterRecord Character(int id)
        {
            if (!Characters.TryGetValue(id, out CharacterRecord c))
            {
                Characters[id] = c = new CharacterRecord();
            }
            return c;
        }
    }
}
