// Stand-in for the game's HTTP server: the game data it answers from. Units, save prices and ranks
// are read from the data files it serves (DataFiles/), the rest (chests, shop, names) is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameServer
{
    public class UnitLevel
    {
        public int Exp, Coins, Gems, Seconds, Cards;
    }

    public class UnitInfo
    {
        public int Id, Area;
        public string Name, Rarity;
        public List<UnitLevel> Levels = new List<UnitLevel>();
    }

    public class ChestInfo
    {
        public int Keys, Gems, CoinsMin, CoinsMax, GemsMin, GemsMax, ConsMin, ConsMax;
        public int CommonMin, CommonMax, RareMin, RareMax, EpicMin, EpicMax;
        public float[] AreaRates;
        /// <summary>The line as request 24 sends it.</summary>
        public readonly string Line;

        public ChestInfo(string line)
        {
            Line = line;
            string[] s = line.Split(',');
            int[] n = s.Take(16).Select(int.Parse).ToArray();
            Keys = n[0]; Gems = n[1]; CoinsMin = n[2]; CoinsMax = n[3]; GemsMin = n[4]; GemsMax = n[5];
            ConsMin = n[6]; ConsMax = n[7]; CommonMin = n[8]; CommonMax = n[9]; RareMin = n[10]; RareMax = n[11];
            EpicMin = n[12]; EpicMax = n[13];
            AreaRates = s.Skip(16).Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }
    }

    /// <summary>A shop line of request 21: name, type (0 chest, 1 coins, 2 gems), id, coins, gems, key, US cents.</summary>
    public class Product
    {
        public string Name, Key;
        public int Type, Id, Coins, Gems, Cents, Sale, BestSeller;
        public override string ToString() => $"{Name},{Type},{Id},-1,{Sale},{Coins},{Gems},{Key},{Cents},0,{BestSeller}";
    }

    public class GameData
    {
        public const int AreaCount = 6, Tournaments = 3, Opponents = 3;
        public readonly List<UnitInfo> Units = new List<UnitInfo>();
        /// <summary>Save price per area: (currency "coins"/"gems"/"video", cost).</summary>
        public readonly Dictionary<int, (string Type, int Cost)> Saves = new Dictionary<int, (string, int)>();
        /// <summary>Rows of ranks.dat: rank, reqXP, gems, refill.</summary>
        public readonly List<int[]> Ranks = new List<int[]>();

        /// <summary>Chest kinds by ChestRarity (small, medium, big, epic): the 22 fields of request 24.</summary>
        public readonly ChestInfo[] Chests =
        {
            new ChestInfo("1,0,20,50,0,0,0,1,2,4,0,1,0,0,0,0,0.6,0.5,0.4,0.3,0.2,0.1"),
            new ChestInfo("2,30,50,120,0,2,1,2,4,8,1,2,0,0,0,0,0.3,0.3,0.3,0.3,0.3,0.3"),
            new ChestInfo("3,80,120,300,2,5,1,3,8,14,2,4,0,1,0,0,0.1,0.15,0.2,0.25,0.3,0.35"),
            new ChestInfo("5,200,300,600,5,10,2,4,14,24,4,8,1,2,0,0,0,0.05,0.1,0.15,0.2,0.25"),
        };

        public readonly Product[] Products =
        {
            new Product { Name = "Medium Chest", Type = 0, Id = 1, Gems = 30, Key = "chest1" },
            new Product { Name = "Big Chest", Type = 0, Id = 2, Gems = 80, Key = "chest2", BestSeller = 1 },
            new Product { Name = "Epic Chest", Type = 0, Id = 3, Gems = 200, Key = "chest3" },
            new Product { Name = "Pile of Coins", Type = 1, Id = 1, Coins = 500, Gems = 50, Key = "coins1" },
            new Product { Name = "Sack of Coins", Type = 1, Id = 2, Coins = 1200, Gems = 100, Key = "coins2", Sale = 10, BestSeller = 1 },
            new Product { Name = "Handful of Gems", Type = 2, Id = 1, Gems = 100, Key = "gems1", Cents = 199 },
            new Product { Name = "Chest of Gems", Type = 2, Id = 2, Gems = 550, Key = "gems2", Cents = 999 },
        };

        /// <summary>Names of the bots that fill tournaments, leaderboards, challenges and ranked matches.</summary>
        public readonly string[] Names =
        {
            "BLAZE", "ROCKY", "VIPER", "NOVA", "TITAN", "SHADOW", "COMET", "RAVEN", "BOLT", "FANG", "STORM", "ECHO",
        };

        public GameData(string folder)
        {
            string[] lines = File.ReadAllLines(Path.Combine(folder, "units.dat"));
            string[] head = lines[1].Split(',');
            int Col(string name) => Array.IndexOf(head, name);
            foreach (string line in lines.Skip(2).Where(l => l.Trim().Length > 0))
            {
                string[] c = line.Split(',');
                if (c[0].Length > 0)
                {
                    Units.Add(new UnitInfo { Name = c[0], Rarity = c[Col("type")], Area = int.Parse(c[Col("area")]), Id = int.Parse(c[Col("uniqueID")]) });
                    continue;
                }
                Units[Units.Count - 1].Levels.Add(new UnitLevel
                {
                    Exp = int.Parse(c[Col("exp")]), Coins = int.Parse(c[Col("coinsprice")]), Gems = int.Parse(c[Col("gemprice")]),
                    Seconds = int.Parse(c[Col("unlocktime")]), Cards = int.Parse(c[Col("cards")]),
                });
            }
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "saves.dat")).Skip(2).Where(l => l.Length > 0))
            {
                string[] c = line.Split(',');
                Saves[int.Parse(c[0])] = (c[1], int.Parse(c[2]));
            }
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "ranks.dat")).Skip(2).Where(l => l.Length > 0))
            {
                Ranks.Add(line.Split(',').Take(4).Select(int.Parse).ToArray());
            }
        }

        public UnitInfo Unit(int id) => Units.FirstOrDefault(u => u.Id == id);

        public IEnumerable<UnitInfo> OfRarity(string rarity) => Units.Where(u => u.Rarity == rarity);
    }
}
