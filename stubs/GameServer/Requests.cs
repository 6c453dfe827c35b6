// Stand-in for the game's HTTP server: requestHandler.php. Every request id the client sends
// (DatabaseHandler.AddRequiredData) is answered from the request and the player record, in the
// form that request's parser reads: "key:value;" pairs, or JSON / raw text for 203, 204, 212, 214.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GameServer
{
    public partial class Server
    {
        // Global settings (request 18 and the login).
        const int KeyToGems = 10, CoinsGenerateSeconds = 60, ChallengeMinutes = 30, ChallengeWaitMinutes = 30, FriendChallengeMinutes = 60, ChallengeSkipPrice = 100, CommercialBreakAfter = 3;
        const int FreeChestWait = 4 * 3600, RoomWait = 300, DailyKeyAds = 3;

        /// <summary>Deals of the login and request 29: product id, key prefix, chest rarity, coins, gems, discount %, seconds, store key.</summary>
        static readonly (int Id, string Prefix, int Rarity, int Coins, int Gems, int Discount, int Seconds, string Key)[] Deals =
        {
            (100, "sa", 2, 1000, 100, 50, 86400, "starterpack"),
            (101, "ot", 3, 3000, 300, 60, 3600, "onetimeoffer"),
        };

        /// <summary>The six slots of the lucky wheel (203/204): type, unit id, count, chance %.</summary>
        static readonly (string Type, int Id, int Count, int Chance)[] Wheel =
        {
            ("coins", 0, 100, 30), ("gems", 0, 5, 15), ("consumables", 0, 2, 20), ("common", 201, 3, 20), ("rare", 101, 2, 10), ("coins", 0, 500, 5),
        };

        /// <summary>Bonus grants of request 200 by IDSBonusID: coins, gems, a common card count.</summary>
        static readonly Dictionary<int, (int Coins, int Gems, int Common)> Bonuses = new Dictionary<int, (int, int, int)>
        {
            [1] = (50, 0, 2), [2] = (100, 0, 0), [3] = (300, 0, 0), [5] = (10, 0, 0), [6] = (0, 5, 0),
        };

        class Room
        {
            public int Id, Created, Results;
            public Dictionary<string, string> Host, Guest;
        }

        readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        int lastPid, lastRoom = 1000, lastChallenge;

        PlayerRecord P => Player;

        string Nick => P.Nickname.Length > 0 ? P.Nickname : "PLAYER" + P.Pid;

        string Handle(Form f)
        {
            int id = f.Int("requestID", -1);
            if (id == 0)
            {
                return Login(f);
            }
            Player ??= NewPlayer();
            NewDay();
            Reply r = new Reply();
            int a = f.Int("areaID", -1);
            switch (id)
            {
                case 1: Rename(f["playerName"], r); break;
                case 2: Tournament(a, f.Int("tournamentID", -1), r); break;
                case 3:
                    for (int i = 0; i < P.Attacks.Count; i++)
                    {
                        AttackRecord k = P.Attacks[i];
                        r.Add("result" + i, $"{k.Area},{k.Tournament},{k.MyScore}|{k.OpponentScore},{k.OpponentID},0,{k.CharID},{k.Level},{k.Name},{k.Time},{k.Consumables}");
                    }
                    P.Attacks.Clear();
                    break;
                case 4: BattleResult(f, r); break;
                case 5: Upgrade(f.Int("unitID"), f.Int("upgradeWithGems") == 1, r); break;
                case 6:
                    bool unlock = a > 0 && a < GameData.AreaCount && P.Areas[a - 1].Won;
                    if (unlock) P.Areas[a].Unlocked = true;
                    r.Add("unlockStatus", unlock ? "success" : "failed").Add("unlockArea", a);
                    break;
                case 7:
                    CharacterRecord c = P.Character(f.Int("unitID"));
                    Finish(c);
                    Characters(r);
                    r.Add("updateChar", c.UpgradeTime == 0 ? "ok" : "wait");
                    break;
                case 8: r.Add("maintenance", Maintenance ? 1 : 0).Add("warnMaintenance", WarnMaintenance); break;
                case 9: Chest(f, a, r); break;
                case 10: Claim(new[] { a }, f.Has("dc"), r); break;
                case 11: Areas(r); break;
                case 12: Characters(r); break;
                case 13: SaveTournament(a, f.Int("tournamentID", -1), f.Int("free") == 1, r); break;
                case 14: Claim(f.All("areaIDs[]").Select(x => int.Parse(x)), false, r); break;
                case 15: break; // pool cleanup: nothing pooled
                case 16: BossLeaderboard(a, r); break;
                case 17: BossRewards(r); break;
                case 18: Globals(r); break;
                case 19: Drops(f, r); break;
                case 20: P.TutorialState = f.Int("tutorialState"); r.Add("tutorialState", P.TutorialState); break;
                case 21:
                    for (int i = 0; i < Data.Products.Length; i++) r.Add("purchase" + i, Data.Products[i]);
                    break;
                case 22:
                    if (P.FreeKeyAds > 0)
                    {
                        P.FreeKeyAds--;
                        P.Keys++;
                    }
                    r.Add("keys", P.Keys).Add("ads", P.FreeKeyAds + "|" + DailyKeyAds);
                    break;
                case 23: P.Gems += f.Int("type") == 2 ? 2 : 5; r.Add("gems", P.Gems); break;
                case 24:
                    for (int i = 0; i < Data.Chests.Length; i++) r.Add("chest" + i, Data.Chests[i].Line);
                    break;
                case 25: Traps(a, 0, r); break;
                case 26: Traps(a, f.Int("consumables"), r); break;
                case 27: break; // traps the bot opponent used: bots have no stock to lower
                case 28: BuyCoins(f.Int("id"), r); break;
                case 29: InApp(f.Int("id"), r); break;
                case 30: Challenges(r); break;
                case 31: JoinChallenge(f.Int("type"), f.Int("id", -1), r); break;
                case 32: ChallengeScore(f, r); break;
                case 33: ChallengeReward(f.Int("type"), r); break;
                case 34: ChallengeTraps(f.Int("type"), f.Int("amount"), r); break;
                case 35:
                    bool waiting = P.Challenges[1] != null && !P.Challenges[1].Started && P.Challenges[1].Id == f.Int("id");
                    r.Add("lobby", waiting ? "ok" : "closed");
                    break;
                case 36: P.FaceID = f["id"] ?? string.Empty; PlayerData(r); break;
                case 37: P.FaceTheme = f.Int("type"); r.Add("faceTheme", "ok"); break;
                case 38: RankReward(f.Int("rank"), r); break;
                case 39: PlayerData(r); break;
                case 40: P.PendingChest = null; r.Add("collectChestRewardStatus", "success"); break;
                case 41: return P.PendingChest ?? string.Empty;
                case 42: ScoreLeaderboard(r); break;
                case 43:
                    if ((f["states"] ?? string.Empty).Length >= 21) P.SavedStates = f["states"];
                    break;
                case 44: ChallengeLeaderboard(r); break;
                case 45: P.PushID = f["gcmid"] ?? string.Empty; break;
                case 47: ChallengeTrapsUsed(f, r); break;
                case 48: ChallengeResults(r); break;
                case 49: DailyBonus(f.Int("use_ad") == 1, r); break;
                case 50: MailReward(f.Int("mailID"), r); break;
                case 51:
                    for (int i = 0; i < P.Mails.Count; i++)
                    {
                        Mail m = P.Mails[i];
                        r.Add("mail" + i, $"{m.Id},{m.Time},{m.Coins},{m.Gems},{m.Keys},{m.Chest}");
                    }
                    break;
                case 52:
                    CharacterRecord worn = P.Character(f.Int("charID"));
                    if (worn.Skins.Contains(f.Int("skin"))) worn.Skin = f.Int("skin");
                    break;
                case 53: BuySkin(f.Int("charID"), f.Int("skin"), r); break;
                case 54: r.Add("skinOffers", "3,5,8"); break;
                case 99:
                    r.Add("pktimeout", 5).Add("pktimeoutmax", 10).Add("pktimeoutmaxnew", 24).Add("pkai", 1).Add("pkaimax", 6)
                        .Add("endgame", 30).Add("video_ad_time", 60).Add("video_ad_cnt", 5);
                    break;
                case 200: BonusSetting(f.Int("gid"), r); break;
                case 201: GrantBonus(f, r); break;
                case 202: BuyCharacter(f, r); break;
                case 203: return WheelData(0);
                case 204: return Spin(f.Int("use_ad") == 1);
                case 205: RankedSummary(r); break;
                case 206:
                    P.Ranked.Searching = true;
                    P.Ranked.Polls = 0;
                    P.Ranked.CharLevel = f.Int("charLevel", 1);
                    r.Add("alloc", "success");
                    break;
                case 207: P.Ranked.Searching = false; r.Add("unAlloc", "success"); break;
                case 208: RankedStatus(r); break;
                case 209: RankedLeaderboard(r); break;
                case 210:
                    r.Add("level", Division(P.Ranked.Stars)).Add("myRank", RankedBoard().FindIndex(e => e.Pid == P.Pid) + 1)
                        .Add("lock5V", 0).Add("lockLocal", 0).Add("lock5VPlay", P.ShownFlags & 1).Add("lockLocalPlay", (P.ShownFlags & 2) >> 1)
                        .Add("flag", $"1-{P.FreeGemsTaken},2-{P.FreeCoinsTaken}");
                    break;
                case 211: P.ShownFlags |= f.Int("pos"); break;
                case 212: return RankedRewards();
                case 213: P.Guidance = f["guidance"] ?? string.Empty; break;
                case 214:
                    IEnumerable<string> lines = Regex.Matches(ReadFile("news"), "\"title\":\"([^\"]*)\"").Select(m => m.Groups[1].Value);
                    return "[" + string.Join(",", lines.Prepend("WELCOME " + Nick).Select(x => "\"" + x.Replace(",", " ") + "\"")) + "]";
                case 215:
                    Room room = new Room { Id = ++lastRoom, Created = Now, Host = Fighter(f) };
                    rooms[room.Id] = room;
                    r.Add("roomId", room.Id);
                    break;
                case 216:
                    if (rooms.TryGetValue(f.Int("roomID"), out Room joined))
                    {
                        joined.Guest = Fighter(f);
                        r.Add("roomID", joined.Id);
                    }
                    else r.Add("err", "room not found");
                    break;
                case 217: rooms.Remove(f.Int("roomID")); break;
                case 218:
                    if (rooms.TryGetValue(f.Int("roomID"), out Room played)) played.Results++;
                    break;
                case 219: RoomStatus(f.Int("roomID"), r); break;
                case 220:
                    if (f.Int("flagId") == 1) r.Add("val", P.FreeGemsTaken += f.Int("type") == 1 ? 1 : 0);
                    else r.Add("val", P.FreeCoinsTaken += f.Int("type") == 1 ? 1 : 0);
                    break;
            }
            return r.ToString();
        }

        PlayerRecord NewPlayer()
        {
            int now = Now;
            PlayerRecord p = new PlayerRecord { Pid = ++lastPid, Secret = Random.Next().ToString("x8") + Random.Next().ToString("x8"), FreeChestAt = now };
            p.Areas = Enumerable.Range(0, GameData.AreaCount).Select(a => new AreaRecord
            {
                Unlocked = a <= 1,
                Tournaments = Enumerable.Range(0, a == 0 ? 0 : GameData.Tournaments).Select(t => new TournamentRecord()).ToArray(),
            }).ToArray();
            // Island 0 is the home island: no tournaments, it generates coins and holds the free chest.
            p.Areas[0].Won = true;
            p.Areas[0].GenerateStart = now;
            p.Character(Data.Units[0].Id).Cards = 1;
            p.Mails.Add(new Mail { Id = 1, Time = now, Coins = 200, Gems = 20, Keys = 1, Chest = 1 });
            return p;
        }

        void NewDay()
        {
            int day = Now / 86400;
            if (P.Day != day)
            {
                P.Day = day;
                P.FreeKeyAds = DailyKeyAds;
                P.WheelFree = 1;
                P.WheelAds = 5;
                P.FreeGemsTaken = P.FreeCoinsTaken = 0;
                P.Ranked.WinsToday = 0;
                P.Ranked.ChestOpened = new bool[3];
            }
        }

        string Login(Form f)
        {
            Reply r = new Reply().Add("status", "success");
            if (Maintenance)
            {
                return r.Add("maintenance", 1).ToString();
            }
            if (Player == null || f.Int("pid", -1) != Player.Pid || f["secret"] != Player.Secret)
            {
                Player = NewPlayer();
            }
            NewDay();
            Season(r);
            r.Add("pid", P.Pid).Add("secret", P.Secret).Add("time", Now);
            PlayerData(r);
            Characters(r);
            for (int i = 0; i < Data.Units.Count; i++)
            {
                (int coins, int gems) = SkinPrice(Data.Units[i]);
                r.Add("skinsetting" + i, $"1,{Data.Units[i].Id},{coins},{gems}");
            }
            Globals(r);
            Areas(r);
            foreach (var d in Deals)
            {
                r.Add(d.Prefix + "Rarity", d.Rarity).Add(d.Prefix + "Coins", d.Coins).Add(d.Prefix + "Gems", d.Gems)
                    .Add(d.Prefix + "Dis", d.Discount).Add(d.Prefix + "Dur", d.Seconds).Add(d.Prefix + "Key", d.Key);
            }
            return r.Add("onlinePlayers", 100 + Random.Next(50))
                .Add("guidance", P.Guidance).Add("firstAd", P.FirstAdGift ? 1 : 0).ToString();
        }

        /// <summary>The ended season or week (season_* / week_*), once; a season's gems, cards and skin are given with it (before PD and CD).</summary>
        void Season(Reply r)
        {
            SeasonRecord s = P.Season;
            P.Season = null;
            r.Add("season_status", s != null && !s.Week ? 1 : 0).Add("week_status", s != null && s.Week ? 1 : 0);
            if (s == null)
            {
                return;
            }
            string k = s.Week ? "week_" : "season_";
            r.Add(k + "cnt", s.Matches).Add(k + "win", s.WinRate).Add(k + "level", s.Level).Add(k + "myRank", s.Rank).Add(k + "endDay", s.EndDay);
            if (s.Week)
            {
                r.Add("week_award_chest", s.Chest);
                return;
            }
            P.Gems += s.Gems;
            r.Add("season_cur_level", s.NewLevel).Add("season_award_gems", s.Gems);
            foreach ((string key, string cards) in new[] { ("common", s.Common), ("rare", s.Rare), ("epic", s.Epic), ("skin", s.Skin) })
            {
                string[] c = cards.Split('-');
                if (c.Length != 2) continue;
                if (key == "skin") P.Character(int.Parse(c[1])).Skins.Add(int.Parse(c[0]));
                else P.Character(int.Parse(c[0])).Cards += int.Parse(c[1]);
                r.Add("season_award_" + key, cards);
            }
        }

        // ---- blocks that many replies carry ----

        void PlayerData(Reply r)
        {
            r.Add("nickname", P.Nickname).Add("coins", P.Coins).Add("gems", P.Gems).Add("ads", P.FreeKeyAds + "|" + DailyKeyAds)
                .Add("keys", P.Keys).Add("consumables", P.Consumables).Add("tutorialState", P.TutorialState).Add("exp", P.Exp)
                .Add("faceThemeState", P.FaceTheme).Add("faceID", P.FaceID).Add("savedStates", P.SavedStates)
                .Add("dailyBonus", P.DailyIndex + "," + P.DailyLastDay).Add("playerExp", P.Exp)
                .Add("boughtInapp", P.BoughtInapp ? 1 : 0).Add("badge", RankOf(P.Exp));
        }

        void Characters(Reply r)
        {
            for (int i = 0; i < Data.Units.Count; i++)
            {
                CharacterRecord c = P.Character(Data.Units[i].Id);
                Finish(c);
                r.Add("char" + i, Data.Units[i].Id).Add("level" + i, c.Level).Add("newLevel" + i, c.NewLevel)
                    .Add("upgradeTime" + i, c.UpgradeTime).Add("cards" + i, c.Cards).Add("exp" + i, c.Exp)
                    .Add("skin" + i, c.Skin).Add("unlockedskins" + i, string.Join(",", c.Skins));
            }
        }

        /// <summary>The unlocked islands, in order: "area{i}" and "boss{i}" as ParseAreaData reads them.</summary>
        void Areas(Reply r)
        {
            int now = Now;
            for (int a = 0; a < GameData.AreaCount && P.Areas[a].Unlocked; a++)
            {
                AreaRecord ar = P.Areas[a];
                bool chest = a == 0 ? P.FreeChestAt <= now : ar.ChestAvailable;
                int unlocked = Math.Min(ar.Tournaments.Length, ar.Tournaments.Count(t => t.Status == 1) + 1);
                StringBuilder s = new StringBuilder(string.Join(",", a, a == 0 ? Math.Max(0, P.FreeChestAt - now) : 0, chest ? 1 : 0,
                    ar.ChestType, ar.KeysPrice, ar.GemsPrice, ar.GenerateStart, Generated(a), 0, GenerateMax(a), unlocked, 0,
                    ar.Won ? 1 : 0, ar.Consumables, -1));
                for (int t = 0; t < ar.Tournaments.Length; t++)
                {
                    s.Append(",tour").Append(t).Append('-').Append(ar.Tournaments[t].Status);
                }
                r.Add("area" + a, s).Add("boss" + a, "1440," + (now - now % 86400));
            }
        }

        void Globals(Reply r)
        {
            r.Add("keyToDiamonds", KeyToGems).Add("coinsGenerate", CoinsGenerateSeconds).Add("mainChallengeTime", ChallengeMinutes)
                .Add("mainChallengeWaiting", ChallengeWaitMinutes).Add("fbChallengeTime", FriendChallengeMinutes)
                .Add("mainChallengeSkipPrice", ChallengeSkipPrice).Add("commercialBreakAfter", CommercialBreakAfter);
        }

        // ---- helpers ----

        /// <summary>Takes the price if the player has it all.</summary>
        bool Pay(int coins, int gems)
        {
            if (P.Coins < coins || P.Gems < gems)
            {
                return false;
            }
            P.Coins -= coins;
            P.Gems -= gems;
            return true;
        }

        /// <summary>Currency -1: free (after an ad); 0: keys, or gems at keyToDiamonds when keys are short; 1: gems.</summary>
        bool PayChest(int currency, int keys, int gems)
        {
            if (currency == 0 && P.Keys >= keys)
            {
                P.Keys -= keys;
                return true;
            }
            return currency < 0 || Pay(0, currency == 0 ? keys * KeyToGems : gems);
        }

        int Roll(int min, int max) => Random.Next(min, Math.Max(min, max) + 1);

        int RankOf(int exp) => Math.Max(1, Data.Ranks.Count(row => row[1] <= exp));

        void Finish(CharacterRecord c)
        {
            if (c.UpgradeTime > 0 && c.UpgradeTime <= Now + 2)
            {
                c.Level = c.NewLevel;
                c.UpgradeTime = 0;
            }
        }

        /// <summary>Adds cards to a unit (given, or a random one of the rarity) and returns "id-count".</summary>
        string GiveCards(string rarity, int count, int unitId = 0)
        {
            List<UnitInfo> units = Data.OfRarity(rarity).ToList();
            UnitInfo unit = Data.Unit(unitId) ?? units[Random.Next(units.Count)];
            P.Character(unit.Id).Cards += count;
            return unit.Id + "-" + count;
        }

        static (int Coins, int Gems) SkinPrice(UnitInfo u) => u.Rarity == "Common" ? (500, 0) : (0, u.Rarity == "Rare" ? 50 : 100);

        int Generated(int a)
        {
            AreaRecord ar = P.Areas[a];
            return !ar.Won || ar.GenerateStart == 0 ? 0 : Math.Min(GenerateMax(a), (Now - ar.GenerateStart) / CoinsGenerateSeconds);
        }

        static int GenerateMax(int a) => 50 * (a + 1);

        /// <summary>Bots' pids on the boards: positive, as a '-' in a board's pid marks "pid-fbID".</summary>
        const int BotPid = 1000000;

        /// <summary>A bot-filled board with the player: (pid, name, score), best first.</summary>
        List<(int Pid, string Name, int Score)> Board(int seed, int step, int mine, bool withPlayer = true)
        {
            List<(int Pid, string Name, int Score)> list = Enumerable.Range(0, 6)
                .Select(i => (BotPid + seed * 10 + i, Data.Names[(seed + i) % Data.Names.Length], step * (6 - i))).ToList();
            if (withPlayer)
            {
                list.Add((P.Pid, Nick, mine));
            }
            return list.OrderByDescending(e => e.Item3).ToList();
        }

        // ---- requests ----

        void Rename(string name, Reply r)
        {
            name = (name ?? string.Empty).Trim();
            bool valid = name.Length >= 2 && name.Length <= 16 && name.IndexOfAny(":;,|\"".ToCharArray()) < 0;
            if (valid)
            {
                P.Nickname = name;
            }
            r.Add("updateNameStatus", valid ? "success" : "notvalid");
        }

        TournamentRecord Tour(int a, int t) =>
            a > 0 && a < GameData.AreaCount && P.Areas[a].Unlocked && t >= 0 && t < GameData.Tournaments ? P.Areas[a].Tournaments[t] : null;

        /// <summary>"tournamentData": area,tournament,charID,scores,saveIndex then 9 fields per bot opponent.</summary>
        void Tournament(int a, int t, Reply r)
        {
            TournamentRecord tr = Tour(a, t);
            if (tr != null)
            {
                StringBuilder s = new StringBuilder($"{a},{t},{tr.CharID},{string.Join("-", tr.Scores)},{tr.SaveIndex}");
                List<UnitInfo> units = Data.Units.Where(u => u.Area <= a).ToList();
                for (int o = 0; o < GameData.Opponents; o++)
                {
                    UnitInfo unit = units[(a + t * GameData.Opponents + o) % units.Count];
                    s.Append(',').Append(string.Join(",", -(a * 100 + t * 10 + o + 1), unit.Id, Math.Min(unit.Levels.Count, a + o / 2),
                        Math.Min(7, a + t), a >= 2 ? o : 0, 0, Data.Names[(a * 9 + t * 3 + o) % Data.Names.Length], string.Empty, 20 * a + 5 * o));
                }
                r.Add("tournamentData", s).Add("attackers", string.Empty);
            }
            Areas(r);
        }

        void BattleResult(Form f, Reply r)
        {
            int a = f.Int("areaID", -1), my = Math.Clamp(f.Int("myScore"), 0, 9), opp = Math.Clamp(f.Int("opponentScore"), 0, 9);
            bool win = my > opp && !f.Has("quit");
            TournamentRecord tr = Tour(a, f.Int("tournamentID", -1));
            if (f.Int("tournamentID", -1) < 0 && a >= 0 && a < GameData.AreaCount)
            {
                // A boss fight: the best score counts on the boss leaderboard, a win earns the boss chest.
                AreaRecord ar = P.Areas[a];
                ar.BossPlays++;
                ar.BossScore = Math.Max(ar.BossScore, my);
                if (win && ar.BossReward < 0)
                {
                    ar.BossReward = Math.Min(3, a);
                }
            }
            else if (tr != null)
            {
                if (tr.Defeated || tr.Scores.Count >= GameData.Opponents)
                {
                    tr.Scores.Clear(); // a new run
                }
                if (!win && my >= opp)
                {
                    my = Math.Min(my, 8);
                    opp = my + 1;
                }
                tr.CharID = f.Int("charID", -1);
                tr.Scores.Add(my + "|" + opp);
                if (!win && tr.Status != 1)
                {
                    tr.Status = 2;
                }
                else if (win && tr.Scores.Count == GameData.Opponents)
                {
                    TournamentWon(a, tr, r);
                }
            }
            PlayerData(r);
        }

        /// <summary>A won tournament puts a chest on its island; the last one wins the island and unlocks the next.</summary>
        void TournamentWon(int a, TournamentRecord tr, Reply r)
        {
            tr.Status = 1;
            AreaRecord ar = P.Areas[a];
            if (!ar.ChestAvailable)
            {
                double roll = Random.NextDouble() * Data.Chests.Sum(c => c.AreaRates[a]);
                ar.ChestType = Data.Chests.Length - 1;
                for (int i = 0; i < Data.Chests.Length && roll >= 0; i++)
                {
                    roll -= Data.Chests[i].AreaRates[a];
                    ar.ChestType = i;
                }
                ar.ChestAvailable = true;
                ar.KeysPrice = Data.Chests[ar.ChestType].Keys;
                ar.GemsPrice = ar.KeysPrice * KeyToGems;
            }
            if (!ar.Won && ar.Tournaments.All(x => x.Status == 1))
            {
                ar.Won = true;
                ar.GenerateStart = Now;
                if (a + 1 < GameData.AreaCount)
                {
                    P.Areas[a + 1].Unlocked = true;
                    r.Add("unlockStatus", "success").Add("unlockArea", a + 1);
                }
            }
        }

        void SaveTournament(int a, int t, bool free, Reply r)
        {
            TournamentRecord tr = Tour(a, t);
            string status = "failed";
            if (tr != null && tr.Defeated)
            {
                (string type, int cost) = Data.Saves.TryGetValue(a, out var price) ? price : ("video", 0);
                status = "nocurrency";
                if (free || type == "video" || Pay(type == "coins" ? cost : 0, type == "gems" ? cost : 0))
                {
                    tr.Scores.RemoveAt(tr.Scores.Count - 1);
                    tr.SaveIndex++;
                    tr.Status = tr.Status == 2 ? 0 : tr.Status;
                    status = "success";
                }
            }
            r.Add("saveStatus", status).Add("saveIndex", tr?.SaveIndex ?? 0).Add("coins", P.Coins).Add("gems", P.Gems);
        }

        void Upgrade(int unitId, bool withGems, Reply r)
        {
            UnitInfo unit = Data.Unit(unitId);
            CharacterRecord c = unit == null ? null : P.Character(unitId);
            string status = "failed";
            if (c != null && c.Owned && c.Level < unit.Levels.Count)
            {
                Finish(c);
                UnitLevel next = unit.Levels[c.Level]; // the price of the level after the current one
                if (c.UpgradeTime > 0)
                {
                    // Finishing a running upgrade costs its share of the gem price, as the upgrade screen shows.
                    int price = (int)(next.Gems * (float)(c.UpgradeTime - Now) / Math.Max(1, next.Seconds));
                    status = !withGems ? "upgradeInProgress" : Pay(0, price) ? "success" : "noGems";
                    if (status == "success")
                    {
                        c.Level = c.NewLevel;
                        c.UpgradeTime = 0;
                    }
                }
                else
                {
                    status = c.Cards < next.Cards ? "noCards" : Pay(withGems ? 0 : next.Coins, withGems ? next.Gems : 0) ? "success" : withGems ? "noGems" : "noMoney";
                    if (status == "success")
                    {
                        c.Cards -= next.Cards;
                        c.NewLevel = c.Level + 1;
                        if (withGems || next.Seconds == 0)
                        {
                            c.Level = c.NewLevel;
                        }
                        else
                        {
                            c.UpgradeTime = Now + next.Seconds;
                        }
                    }
                }
            }
            r.Add("requestUpgradeStatus", status);
            if (status == "success" && withGems)
            {
                r.Add("upgradedWithGems", 1);
            }
            Characters(r);
            PlayerData(r);
        }

        /// <summary>Request 9: pays for a chest of its kind, opens it and adds the random rewards.</summary>
        void Chest(Form f, int a, Reply r)
        {
            int currency = f.Int("currencyType"), type = f.Int("chestType"), asked = f.Int("chestRarity") - 1;
            AreaRecord ar = a >= 0 && a < GameData.AreaCount ? P.Areas[a] : null;
            int rarity = asked >= 0 && asked < Data.Chests.Length ? asked : 1;
            bool ok;
            switch (type)
            {
                case 0 when a == 0: // the free chest of the home island
                    ok = P.FreeChestAt <= Now || f.Has("first");
                    rarity = 0;
                    if (ok) P.FreeChestAt = Now + FreeChestWait;
                    break;
                case 0: // an island's reward chest
                    ok = ar != null && ar.ChestAvailable;
                    rarity = ar?.ChestType ?? 0;
                    if (ok && !PayChest(currency, ar.KeysPrice, ar.GemsPrice))
                    {
                        NoCurrency(type, r);
                        return;
                    }
                    if (ok) ar.ChestAvailable = false;
                    break;
                case 1: // the boss chest
                    ok = ar != null && ar.BossReward >= 0;
                    rarity = Math.Max(0, ar?.BossReward ?? 0);
                    if (ok && !PayChest(currency, Data.Chests[rarity].Keys, Data.Chests[rarity].Keys * KeyToGems))
                    {
                        NoCurrency(type, r);
                        return;
                    }
                    if (ok) ar.BossReward = -1;
                    break;
                case 2: // the shop: a chest product for gems (or free after an ad); other ids are ad reward chests
                    Product product = Data.Products.FirstOrDefault(p => p.Type == 0 && p.Id == asked);
                    ok = true;
                    rarity = product == null ? 0 : rarity;
                    if (product != null && !PayChest(currency < 0 ? -1 : 1, 0, product.Gems))
                    {
                        NoCurrency(type, r);
                        return;
                    }
                    break;
                case 6: // a ranked chest: one each at 5, 10 and 15 wins of the day
                    int slot = Math.Clamp(asked, 0, 2);
                    ok = P.Ranked.WinsToday >= 5 * (slot + 1) && !P.Ranked.ChestOpened[slot];
                    rarity = slot + 1;
                    if (ok) P.Ranked.ChestOpened[slot] = true;
                    break;
                case 4: // the chest of the last ended challenge's results, once, by the player's place
                    ChallengeRecord ch = P.Challenges[0];
                    ok = ch != null && ch.Started && !Active(ch) && !ch.ChestClaimed;
                    rarity = ok ? Math.Max(0, 4 - Place(ch)) : 0;
                    if (ok) ch.ChestClaimed = true;
                    break;
                default: // pack, mail and season chests come already paid
                    ok = true;
                    break;
            }
            if (!ok)
            {
                r.Add("chestStatus", "failed").Add("chestType", type);
                return;
            }
            OpenChest(type, rarity, Math.Max(0, a), f.Has("first"), r);
        }

        void NoCurrency(int type, Reply r) => r.Add("chestStatus", "nocurrency").Add("chestType", type);

        void OpenChest(int type, int rarity, int area, bool first, Reply r)
        {
            ChestInfo c = Data.Chests[rarity];
            int coins = Roll(c.CoinsMin, c.CoinsMax), gems = Roll(c.GemsMin, c.GemsMax), traps = Roll(c.ConsMin, c.ConsMax);
            P.Coins += coins;
            P.Gems += gems;
            P.Consumables += traps;
            // "consumables" is the chest's traps, as the chest popup reads it.
            r.Add("chestStatus", "success").Add("chestType", type).Add("chestRarity", rarity).Add("chestArea", area)
                .Add("coinsReward", coins).Add("gemsReward", gems).Add("consumables", traps);
            int common = Roll(c.CommonMin, c.CommonMax), rare = Roll(c.RareMin, c.RareMax), epic = Roll(c.EpicMin, c.EpicMax);
            if (common > 0) r.Add("common", GiveCards("Common", common));
            // The tutorial's first chest holds the rare fighter its tip presents.
            if (rare > 0 || first) r.Add("rare", first ? GiveCards("Rare", Math.Max(rare, 2), 101) : GiveCards("Rare", rare));
            if (epic > 0) r.Add("epic", GiveCards("Epic", epic));
            r.Add("coins", P.Coins).Add("gems", P.Gems).Add("keys", P.Keys);
            Characters(r);
            Areas(r);
            P.PendingChest = r.ToString();
        }

        void Claim(IEnumerable<int> areas, bool doubled, Reply r)
        {
            foreach (int a in areas.Where(x => x >= 0 && x < GameData.AreaCount && P.Areas[x].Won))
            {
                P.Coins += Generated(a) * (doubled ? (a == 0 ? 5 : 2) : 1);
                P.Areas[a].GenerateStart = Now;
            }
            r.Add("coins", P.Coins).Add("claimStatus", "success");
            Areas(r);
        }

        /// <summary>Moves traps between the player's stock and an island's defence (0 = just report both).</summary>
        void Traps(int a, int change, Reply r)
        {
            if (a < 0 || a >= GameData.AreaCount)
            {
                return;
            }
            AreaRecord ar = P.Areas[a];
            change = Math.Clamp(change, -ar.Consumables, P.Consumables);
            ar.Consumables += change;
            P.Consumables -= change;
            r.Add("consumables", P.Consumables).Add("consumables" + a, ar.Consumables);
        }

        void BossLeaderboard(int a, Reply r)
        {
            if (a < 0 || a >= GameData.AreaCount)
            {
                return;
            }
            List<(int Pid, string Name, int Score)> board = Board(a, 2, P.Areas[a].BossScore, P.Areas[a].BossScore > 0);
            int[] rewards = { 3, 2, 1 }, percents = { 15, 50, 100 };
            int[] counts = new int[3];
            r.Add("bossleaderboardid", a);
            for (int b = 0; b < 3; b++)
            {
                r.Add("b" + b + "reward", rewards[b]).Add("b" + b + "percentage", percents[b]);
            }
            for (int i = 0; i < board.Count; i++)
            {
                int b = Array.FindIndex(percents, p => (i + 1) * 100 <= p * board.Count);
                string key = "b" + b;
                int j = counts[b]++;
                r.Add(key + "name" + j, board[i].Name).Add(key + "playerid" + j, board[i].Pid).Add(key + "score" + j, board[i].Score).Add(key + "rank" + j, i + 1);
            }
        }

        void BossRewards(Reply r)
        {
            int i = 0;
            for (int a = 0; a < GameData.AreaCount; a++)
            {
                int reward = P.Areas[a].BossReward;
                if (reward >= 0)
                {
                    int rank = Board(a, 2, P.Areas[a].BossScore).FindIndex(e => e.Pid == P.Pid) + 1;
                    r.Add("bossleaderboardid" + i, a).Add("rewardwon" + i, reward).Add("rank" + i, rank)
                        .Add("keysprice" + i, Data.Chests[reward].Keys).Add("gemsprice" + i, Data.Chests[reward].Keys * KeyToGems);
                    i++;
                }
            }
        }

        /// <summary>Request 19: what the player picked up in a fight; a ranked fight ("scene") also moves the ranked stars.</summary>
        void Drops(Form f, Reply r)
        {
            int coins = Math.Max(0, f.Int("addCoins")), gems = Math.Max(0, f.Int("addDiamonds")), exp = Math.Max(0, f.Int("addExp"));
            P.Coins += coins;
            P.Gems += gems;
            P.Exp += exp;
            if (Data.Unit(f.Int("addForUnitID")) != null)
            {
                P.Character(f.Int("addForUnitID")).Exp += exp;
            }
            r.Add("addCoins", coins).Add("addDiamonds", gems).Add("addExp", exp);
            if (f.Has("scene"))
            {
                RankedRecord k = P.Ranked;
                bool win = f.Int("win") == 1;
                string old = Division(k.Stars);
                k.Matches++;
                if (win)
                {
                    k.Wins++;
                    k.WinsToday++;
                    k.Stars++;
                }
                else
                {
                    k.Stars = Math.Max(0, k.Stars - 1);
                }
                r.Add("dan_upgrade", win ? 1 : -1).Add("dan_old", old).Add("dan_new", Division(k.Stars));
            }
            PlayerData(r);
            Characters(r);
        }

        void BuyCoins(int id, Reply r)
        {
            Product product = Data.Products.FirstOrDefault(p => p.Type == 1 && p.Id == id);
            bool paid = product != null && Pay(0, product.Gems);
            if (paid)
            {
                P.Coins += product.Coins;
            }
            r.Add("buyMoney", paid ? "ok" : product == null ? "failed" : "nocurrency").Add("coins", P.Coins).Add("gems", P.Gems);
        }

        /// <summary>Request 29: a store purchase the client reports paid (gem packs, or a deal with its chest).</summary>
        void InApp(int id, Reply r)
        {
            Product product = Data.Products.FirstOrDefault(p => p.Type == 2 && p.Id == id);
            var deal = Deals.FirstOrDefault(d => d.Id == id);
            if (product == null && deal.Key == null)
            {
                return;
            }
            P.BoughtInapp = true;
            P.Gems += product?.Gems ?? deal.Gems;
            P.Coins += product == null ? deal.Coins : 0;
            if (product == null)
            {
                OpenChest(3, deal.Rarity, 0, false, r);
            }
            r.Add("coins", P.Coins).Add("gems", P.Gems);
        }

        void RankReward(int rank, Reply r)
        {
            int[] row = Data.Ranks.FirstOrDefault(x => x[0] == rank);
            bool ok = row != null && P.Exp >= row[1] && P.RankRewards.Add(rank);
            if (ok)
            {
                P.Gems += row[2];
                if (row[3] == 1)
                {
                    P.Keys = Math.Max(P.Keys, 5);
                }
            }
            r.Add("rankReward", ok ? "success" : "failed");
            PlayerData(r);
        }

        void ScoreLeaderboard(Reply r)
        {
            List<(int Pid, string Name, int Score)> board = Board(0, 40, P.Exp);
            r.Add("scoreLeaderboard", 1);
            for (int i = 0; i < board.Count; i++)
            {
                r.Add("sl" + i, $"{board[i].Pid},{board[i].Name},{board[i].Score},0,{RankOf(board[i].Score)},{i + 1}");
            }
        }

        /// <summary>Request 49: the five-day login bonus (card, coins, card, gems, card); an ad doubles it.</summary>
        void DailyBonus(bool doubled, Reply r)
        {
            int now = Now, times = doubled ? 2 : 1;
            if (P.DailyLastDay >= now - now % 86400)
            {
                r.Add("dailyBonusRequest", "failed");
                return;
            }
            r.Add("dailyBonusRequest", "success");
            switch (P.DailyIndex)
            {
                case 0: r.Add("dailyCommon", GiveCards("Common", 5 * times)); break;
                case 1: P.Coins += 1500 * times; r.Add("dailyCoins", 1500 * times); break;
                case 2: r.Add("dailyRare", GiveCards("Rare", 2 * times)); break;
                case 3: P.Gems += 50 * times; r.Add("dailyGems", 50 * times); break;
                default: r.Add("dailyEpic", GiveCards("Epic", times)); break;
            }
            P.DailyIndex = (P.DailyIndex + 1) % 5;
            P.DailyLastDay = now;
            r.Add("coins", P.Coins).Add("gems", P.Gems);
            Characters(r);
        }

        void MailReward(int id, Reply r)
        {
            Mail mail = P.Mails.FirstOrDefault(m => m.Id == id);
            r.Add("mailReward", mail == null ? "failed" : "success").Add("mailID", id);
            if (mail != null)
            {
                P.Mails.Remove(mail);
                P.Coins += mail.Coins;
                P.Gems += mail.Gems;
                P.Keys += mail.Keys;
                if (mail.Chest >= 0)
                {
                    OpenChest(5, Math.Min(mail.Chest, Data.Chests.Length - 1), 0, false, r);
                }
                else
                {
                    r.Add("coins", P.Coins).Add("gems", P.Gems).Add("keys", P.Keys);
                }
            }
        }

        void BuySkin(int charId, int skin, Reply r)
        {
            UnitInfo unit = Data.Unit(charId);
            CharacterRecord c = unit == null ? null : P.Character(charId);
            string status = "failed";
            if (c != null && skin == 1)
            {
                (int coins, int gems) = SkinPrice(unit);
                status = c.Skins.Contains(skin) || Pay(coins, gems) ? "ok" : "nocurrency";
                if (status == "ok" && !c.Skins.Contains(skin))
                {
                    c.Skins.Add(skin);
                }
            }
            r.Add("buySkinStatus", status);
            PlayerData(r);
        }

        // ---- bonuses, card purchases and the lucky wheel (200-204) ----

        void BonusSetting(int gid, Reply r)
        {
            if (!Bonuses.TryGetValue(gid, out var bonus))
            {
                return;
            }
            r.Add("gid", gid).Add("coins", bonus.Coins).Add("gems", bonus.Gems).Add("consumables", 0).Add("keys", 0).Add("exp", 0);
            if (bonus.Common > 0)
            {
                r.Add("common", Data.OfRarity("Common").First().Id + "-" + bonus.Common);
            }
        }

        /// <summary>Adds "id-n" card grants of the form and answers each kind as "id-total".</summary>
        void AddCards(Form f, Reply r)
        {
            foreach (string kind in new[] { "common", "rare", "epic" })
            {
                string[] card = (f[kind] ?? string.Empty).Split('-');
                if (card.Length == 2 && Data.Unit(int.Parse(card[0])) != null)
                {
                    CharacterRecord c = P.Character(int.Parse(card[0]));
                    c.Cards += Math.Max(0, int.Parse(card[1]));
                    r.Add(kind, card[0] + "-" + c.Cards);
                }
            }
        }

        void GrantBonus(Form f, Reply r)
        {
            P.Coins += Math.Max(0, f.Int("coins"));
            P.Gems += Math.Max(0, f.Int("gems"));
            P.Keys += Math.Max(0, f.Int("keys"));
            P.Consumables += Math.Max(0, f.Int("consumables"));
            string[] exp = (f["exp"] ?? string.Empty).Split('-');
            if (exp.Length == 2 && int.TryParse(exp[1], out int gained) && gained > 0)
            {
                P.Exp += gained;
                if (Data.Unit(int.Parse(exp[0])) != null) P.Character(int.Parse(exp[0])).Exp += gained;
            }
            P.FirstAdGift |= f.Int("gid") == 2;
            AddCards(f, r);
            PlayerData(r);
            Characters(r);
            r.Add("rev", "success");
        }

        void BuyCharacter(Form f, Reply r)
        {
            bool paid = Pay(Math.Max(0, f.Int("coins")), Math.Max(0, f.Int("gems")));
            if (paid)
            {
                AddCards(f, r);
                Characters(r);
            }
            r.Add("coins", P.Coins).Add("gems", P.Gems).Add("exchange", paid ? "success" : "nocurrency");
        }

        string WheelData(int code)
        {
            string items = string.Join(",", Wheel.Select(w => $"{{\"type\":\"{w.Type}\",\"id\":{w.Id},\"count\":{w.Count},\"probability\":{w.Chance}}}"));
            return $"{{\"code\":{code},\"cnt\":{P.WheelFree},\"ad_cnt\":{P.WheelAds},\"zpid\":1,\"data\":[{items}]}}";
        }

        string Spin(bool ad)
        {
            if (ad ? P.WheelAds <= 0 : P.WheelFree <= 0)
            {
                return WheelData(1);
            }
            if (ad) P.WheelAds--;
            else P.WheelFree--;
            int roll = Random.Next(Wheel.Sum(w => w.Chance)), pick = 0;
            while (roll >= Wheel[pick].Chance)
            {
                roll -= Wheel[pick++].Chance;
            }
            var slot = Wheel[pick];
            string value;
            switch (slot.Type)
            {
                case "coins": value = (P.Coins += slot.Count).ToString(); break;
                case "gems": value = (P.Gems += slot.Count).ToString(); break;
                case "consumables": value = (P.Consumables += slot.Count).ToString(); break;
                default: value = slot.Id + "-" + (P.Character(slot.Id).Cards += slot.Count); break;
            }
            return $"{{\"code\":0,\"cnt\":{P.WheelFree},\"ad_cnt\":{P.WheelAds},\"zpid\":1,\"select\":{pick},\"change\":{{\"type\":\"{slot.Type}\",\"val\":\"{value}\"}}}}";
        }

        // ---- ranked matches (205-212) ----

        /// <summary>Ranked stars as "tier-division-stars": tiers 1 to 6 have divisions 1 to 3 (a higher one ranks higher, as the result screens read it) of 3 stars; tier 7 counts stars.</summary>
        static string Division(int stars)
        {
            int tier = Math.Min(6, stars / 9), rest = stars - tier * 9;
            return tier == 6 ? "7-1-" + rest : $"{tier + 1}-{1 + rest / 3}-{rest % 3}";
        }

        string WinRate(int wins, int matches) => (matches == 0 ? 0 : 100 * wins / matches) + "%";

        List<(int Pid, string Name, int Score)> RankedBoard() => Board(3, 4, P.Ranked.Stars);

        void RankedSummary(Reply r)
        {
            RankedRecord k = P.Ranked;
            int tier = Math.Min(6, k.Stars / 9);
            DateTime now = DateTimeOffset.FromUnixTimeSeconds(Now).UtcDateTime;
            string end = now.Date.AddDays(7 - ((int)now.DayOfWeek + 6) % 7).ToString("yyyy-MM-dd");
            r.Add("b1", k.ChestOpened[0] ? 1 : 0).Add("b2", k.ChestOpened[1] ? 1 : 0).Add("b3", k.ChestOpened[2] ? 1 : 0)
                .Add("win_cnt", k.WinsToday).Add("cnt", k.Matches).Add("win", WinRate(k.Wins, k.Matches))
                .Add("award", $"{Math.Min(3, tier)}-{10 * (tier + 1)}").Add("endDay", end).Add("level", Division(k.Stars))
                .Add("myRank", RankedBoard().FindIndex(e => e.Pid == P.Pid) + 1);
        }

        /// <summary>Request 208: an AI opponent once the search has been polled twice.</summary>
        void RankedStatus(Reply r)
        {
            RankedRecord k = P.Ranked;
            if (!k.Searching || ++k.Polls < 2)
            {
                r.Add("status", 0);
                return;
            }
            k.Searching = false;
            UnitInfo unit = Data.Units[Random.Next(Data.Units.Count)];
            r.Add("status", 2).Add("charId", unit.Id).Add("charLevel", Math.Clamp(k.CharLevel + Random.Next(-1, 2), 1, unit.Levels.Count))
                .Add("skinId", 0).Add("ComboID", 0).Add("exp", P.Exp).Add("roomName", "ai" + Random.Next(100000))
                .Add("ai_level", Random.Next(1, 7)).Add("playerName", Data.Names[Random.Next(Data.Names.Length)]);
        }

        void RankedLeaderboard(Reply r)
        {
            List<(int Pid, string Name, int Score)> board = RankedBoard();
            r.Add("cnt", board.Count);
            for (int i = 0; i < board.Count; i++)
            {
                bool self = board[i].Pid == P.Pid;
                string rate = self ? WinRate(P.Ranked.Wins, P.Ranked.Matches) : 40 + 5 * i + "%";
                r.Add("idx" + (i + 1), $"{(self ? 1 : 0)},{board[i].Name},{board[i].Score},{rate},{Division(board[i].Score)}");
            }
            r.Add("myRank", board.FindIndex(e => e.Pid == P.Pid) + 1).Add("myWinRate", WinRate(P.Ranked.Wins, P.Ranked.Matches))
                .Add("myLevel", Division(P.Ranked.Stars)).Add("myCnt", P.Ranked.Stars);
        }

        static string RankedRewards()
        {
            string week = string.Join(",", Enumerable.Range(1, 3).Select(i => $"{{\"chestId\":{i},\"level\":\"{2 * i - 1}-3-0\"}}"));
            string season = string.Join(",", Enumerable.Range(1, 3).Select(i => $"{{\"level\":\"{2 * i}-3-0\",\"gems\":{50 * i},\"charType\":0,\"charCount\":{i - 1},\"charSkin\":\"\"}}"));
            return $"{{\"week\":[{week}],\"season\":[{season}]}}";
        }

        // ---- friend rooms (215-219) ----

        Dictionary<string, string> Fighter(Form f)
        {
            Dictionary<string, string> fighter = new[] { "charId", "charLevel", "skinId", "ComboID", "exp" }.ToDictionary(k => k, k => f.Int(k).ToString());
            fighter["playerName"] = Nick;
            return fighter;
        }

        void RoomStatus(int id, Reply r)
        {
            if (!rooms.TryGetValue(id, out Room room))
            {
                r.Add("status", -1).Add("err", "room closed");
                return;
            }
            int left = RoomWait - (Now - room.Created);
            if (room.Guest == null)
            {
                if (left <= 0)
                {
                    rooms.Remove(id);
                }
                r.Add("status", 0).Add("time", Math.Max(0, left));
                return;
            }
            r.Add("status", 1).Add("time", Math.Max(1, left)).Add("roomName", "room" + room.Id);
            foreach (var field in room.Guest)
            {
                r.Add(field.Key, field.Value);
            }
        }

        // ---- challenges (30-35, 44, 47, 48) ----

        /// <summary>The player's entry of a challenge (always the first).</summary>
        static Challenger Me(ChallengeRecord c) => c.Players[0];

        bool Active(ChallengeRecord c) => c.Started && Now < c.End && Me(c).Scores.Count < 3;

        void Challenges(Reply r)
        {
            r.Add("avgTime", 120);
            for (int type = 0; type < 2; type++)
            {
                ChallengeRecord c = P.Challenges[type];
                if (c == null)
                {
                    continue;
                }
                if (!c.Started && Math.Min(5, 1 + ++c.Polls) > c.Players.Count)
                {
                    // A bot joins at each poll; the fifth one starts the challenge.
                    int n = c.Players.Count;
                    Challenger bot = new Challenger { Pid = -(1000 + c.Id * 10 + n), Name = Data.Names[(c.Id + n) % Data.Names.Length], Exp = 30 * n };
                    for (int i = 0; i < 3; i++)
                    {
                        UnitInfo unit = Data.Units[Random.Next(Data.Units.Count)];
                        bot.CharIDs.Add(unit.Id);
                        bot.Levels.Add(1 + Random.Next(unit.Levels.Count));
                        bot.Scores.Add(Random.Next(4));
                    }
                    c.Players.Add(bot);
                    if (c.Players.Count == 5)
                    {
                        c.Start = Now;
                        c.End = Now + 60 * (type == 0 ? ChallengeMinutes : FriendChallengeMinutes);
                    }
                }
                string prefix = "ch" + type;
                if (!c.Started)
                {
                    r.Add("participants" + type, $"{c.Players.Count},{c.Created},{c.Id}");
                    for (int j = 0; j < c.Players.Count; j++)
                    {
                        r.Add(prefix + "challenger" + j, $"{c.Players[j].Pid},,{c.Players[j].Name}");
                    }
                    continue;
                }
                r.Add("challenge" + type, $"{c.Id},{type},{c.Area},{c.Start},{c.End},{(Active(c) ? 1 : 0)},{c.Created}");
                for (int j = 0; j < c.Players.Count; j++)
                {
                    Challenger p = c.Players[j];
                    // A player who has not played yet shows the unknown character (-1), as the client's leaderboard reads one.
                    string chars = p.CharIDs.Count == 0 ? "-1" : string.Join("-", p.CharIDs);
                    r.Add(prefix + "challenger" + j, $"{p.Pid},,{p.Name},{chars},{string.Join("-", p.Levels)},{string.Join("-", p.Scores)},{p.Consumables},{p.Claimed},{p.Exp},0");
                }
                for (int j = 0; j < 3; j++)
                {
                    r.Add(prefix + "reward" + j, $"{j + 1},{300 - 100 * j},{20 - 5 * j},{(j == 0 ? 2 : 1)},{30 - 10 * j}");
                }
            }
        }

        void JoinChallenge(int type, int lobby, Reply r)
        {
            ChallengeRecord c = type == 0 || type == 1 ? P.Challenges[type] : null;
            if (type < 0 || type > 1 || (c != null && Me(c).Claimed == 0) || lobby > 0)
            {
                r.Add("joinRequest", "failed");
                return;
            }
            // Joining again during the wait after a challenge costs its share of the skip price.
            int wait = c == null ? 0 : Math.Min(ChallengeWaitMinutes * 60, c.End + ChallengeWaitMinutes * 60 - Now);
            int price = wait <= 0 ? 0 : Math.Max(10, 10 * ((ChallengeSkipPrice * wait / (ChallengeWaitMinutes * 60) + 9) / 10));
            if (!Pay(price, 0))
            {
                r.Add("joinRequest", "nocurrency");
                return;
            }
            c = P.Challenges[type] = new ChallengeRecord { Id = ++lastChallenge, Type = type, Area = 1 + lastChallenge % 5, Created = Now };
            c.Players.Add(new Challenger { Pid = P.Pid, Name = Nick, Exp = P.Exp });
            r.Add("joinRequest", "ok");
            if (price > 0)
            {
                r.Add("challengeRebuy", "ok");
            }
            PlayerData(r);
            Challenges(r);
        }

        void ChallengeScore(Form f, Reply r)
        {
            ChallengeRecord c = P.Challenges[Math.Clamp(f.Int("type"), 0, 1)];
            if (c != null && Active(c))
            {
                Me(c).CharIDs.Add(f.Int("charId"));
                Me(c).Levels.Add(f.Int("charLevel"));
                Me(c).Scores.Add(f.Int("score"));
            }
        }

        /// <summary>The player's place in a challenge by total score (ties share the better place).</summary>
        static int Place(ChallengeRecord c) => 1 + c.Players.Count(x => x.Total > Me(c).Total);

        void ChallengeReward(int type, Reply r)
        {
            ChallengeRecord c = type == 0 || type == 1 ? P.Challenges[type] : null;
            int rank = c == null ? 0 : Place(c);
            bool ok = c != null && c.Started && !Active(c) && Me(c).Claimed == 0;
            int coins = 0, gems = 0, keys = 0, exp = 0;
            if (ok)
            {
                Me(c).Claimed = 1;
                if (rank <= 3)
                {
                    int j = rank - 1;
                    P.Coins += coins = 300 - 100 * j;
                    P.Gems += gems = 20 - 5 * j;
                    P.Keys += keys = j == 0 ? 2 : 1;
                    P.Exp += exp = 30 - 10 * j;
                }
            }
            r.Add("challengeRewardCoins", coins).Add("challengeRewardGems", gems).Add("challengeRewardKeys", keys).Add("challengeRewardExp", exp);
            PlayerData(r);
            Challenges(r);
        }

        void ChallengeTraps(int type, int amount, Reply r)
        {
            ChallengeRecord c = type == 0 || type == 1 ? P.Challenges[type] : null;
            bool ok = c != null && amount != 0 && (amount > 0 ? P.Consumables >= amount : Me(c).Consumables >= -amount);
            if (ok)
            {
                P.Consumables -= amount;
                Me(c).Consumables += amount;
            }
            r.Add("addChallengeConsumables", ok ? "ok" : "failed").Add("consumables", P.Consumables);
        }

        /// <summary>Request 47: the traps an opponent of the challenge used against the player.</summary>
        void ChallengeTrapsUsed(Form f, Reply r)
        {
            ChallengeRecord c = P.Challenges[Math.Clamp(f.Int("challengeType"), 0, 1)];
            Challenger opponent = c?.Players.FirstOrDefault(x => x.Pid == f.Int("opponentID"));
            if (opponent != null)
            {
                opponent.Consumables = Math.Max(0, opponent.Consumables - f.Int("usedConsumables"));
            }
        }

        void ChallengeLeaderboard(Reply r)
        {
            IEnumerable<ChallengeRecord> mine = P.Challenges.Where(c => c != null && c.Started);
            List<(int Pid, string Name, int Score)> board = Board(5, 3, mine.Sum(c => Me(c).Total));
            int now = Now, week = now - (now / 86400 + 3) % 7 * 86400 - now % 86400;
            r.Add("challengeLeaderboard", 1).Add("challengeSettings", $"{7 * 24 * 60},{week}");
            for (int i = 0; i < board.Count; i++)
            {
                bool self = board[i].Pid == P.Pid;
                r.Add("cl" + i, $"{board[i].Pid},{board[i].Name},{board[i].Score},0,{RankOf(self ? P.Exp : 0)},{i + 1},{(self ? mine.Count() : 1)},{(self ? P.Exp : 10 * (i + 1))}");
            }
        }

        void ChallengeResults(Reply r)
        {
            ChallengeRecord c = P.Challenges[0];
            if (c == null || !c.Started || Active(c))
            {
                return;
            }
            List<Challenger> order = c.Players.OrderByDescending(x => x.Total).ToList();
            for (int i = 0; i < order.Count; i++)
            {
                // The sixth field is 0 while the player's chest is still to be taken.
                r.Add("clr" + i, $"{order[i].Pid},,{order[i].Name},{i + 1},{order[i].Total},{(order[i] == Me(c) && c.ChestClaimed ? 1 : 0)},{c.Id}");
            }
        }
    }
}
