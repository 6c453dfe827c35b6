using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public static class CSVReader
{
	/// <summary>
	/// Splits on a comma only when an even number of quote characters follows it to the end of the
	/// line, so commas inside a quoted field stay put: a,"b,c",d gives a, "b,c" and d.
	/// </summary>
	private static string SPLIT_RE = ",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))";

	/// <summary>
	/// Accepts CRLF, LFCR, LF or CR as a line break; the two-character forms come first so a CRLF
	/// pair is not taken as two breaks with an empty line between them.
	/// </summary>
	private static string LINE_SPLIT_RE = "\\r\\n|\\n\\r|\\n|\\r";

	/// <summary>
	/// TrimStart and TrimEnd with this set remove every leading and trailing quote, not just one.
	/// </summary>
	private static char[] TRIM_CHARS = new char[1]
	{
		'"'
	};

	/// <summary>
	/// Placeholder that replaces the quoted card comment in ReadUnitsData, so commas inside the
	/// comment do not split the row on the plain ',' split.
	/// </summary>
	private static string CARD_COMMENT_REPLACE_TEXT = "THEREISCARDTEXT";

	/// <summary>
	/// Reads unit definitions. A row with a non-empty first cell starts a unit and supplies its
	/// fixed fields. Each later row whose first cell is empty adds one UnitLevelData entry to that
	/// unit's levelData. Example: "Knight,common,..." followed by ",,,,,,,,100,..." gives one unit
	/// with one level. The first data row must start a unit, because continuation rows write
	/// through list[num].
	/// </summary>
	public static List<UnitData> ReadUnitsData(string data)
	{
		// Lines are split on '\n' only, so each one may keep a trailing '\r'; the header trims it
		// here, and cells drop it in the cleanup below.
		string[] array = data.Split('\n');
		string[] array2 = array[1].TrimEnd('\r').Split(',');
		List<UnitData> list = new List<UnitData>();
		UnitLevelData unitLevelData = new UnitLevelData();
		int num = 0;
		for (int i = 2; i < array.Length; i++)
		{
			string cardComment = string.Empty;
			// Only the first pair of quotes on a line counts as the card comment. That text,
			// quotes included, is kept in cardComment, and every copy of it in the line becomes
			// the placeholder before the comma split.
			if (array[i].Contains("\""))
			{
				int startIndex = array[i].IndexOf("\"");
				int num2 = array[i].IndexOf("\"", startIndex + 1);
				cardComment = array[i].Substring(startIndex, num2 - startIndex + 1);
				array[i] = array[i].Replace(cardComment, CARD_COMMENT_REPLACE_TEXT);
			}
			string[] array3 = array[i].Split(',');
			// flag ends true when every cell is empty or a bare "\r"; flag2 marks a continuation
			// row, one whose first cell is empty.
			bool flag = true;
			bool flag2 = false;
			for (int j = 0; j < array3.Length; j++)
			{
				if (j == 0 && array3[j] == string.Empty)
				{
					flag2 = true;
				}
				if (array3[j] != string.Empty && array3[j] != "\r")
				{
					flag = false;
					break;
				}
			}
			if (array3.Length == 0)
			{
				continue;
			}
			if (!flag2)
			{
				list.Add(default(UnitData));
				num = list.Count - 1;
				// The element is read, changed and stored back through the indexer, the same
				// pattern used for every field below, so the changes end up in the list.
				UnitData value = list[num];
				value.Level = 1;
				value.levelData = new List<UnitLevelData>();
				list[num] = value;
			}
			// A blank line is skipped here; its first cell is empty, so it has not started a unit
			// either.
			if (flag)
			{
				continue;
			}
			// Columns past the end of either the header or the row are ignored.
			for (int k = 0; k < array2.Length && k < array3.Length; k++)
			{
				string text = array3[k];
				text = text.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
				// Cleaning example: "\"12\"\r" becomes 12 and parses as int 12, and "2.5" fails
				// int parsing and becomes float 2.5f. Other text stays a string, which the
				// (string) casts below need for name, type and prefab.
				text = text.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
				object obj = text;
				int result;
				if (int.TryParse(text, out result))
				{
					obj = result;
				}
				else
				{
					float result2;
					if (float.TryParse(text, out result2))
					{
						obj = result2;
					}
				}
				// On a unit's first row, columns after index 6 are not read; only continuation
				// rows supply them.
				if (!flag2 && k > 6)
				{
					break;
				}
				// An empty cell leaves its field unchanged. unitLevelData is created once before
				// the row loop and never reset, so a blank stat cell in a level row keeps the
				// previous level row's value, even one from an earlier unit.
				if (array3[k].Length == 0)
				{
					continue;
				}
				UnitData value2 = list[num];
				if (array2[k].Equals("name"))
				{
					value2.unitName = (string)obj;
				}
				else if (array2[k].Equals("cardComment"))
				{
					// Stores the quoted text captured before the split, with its quotes and
					// backslashes still in it, not the cleaned cell, which only holds the
					// placeholder.
					value2.unitComment = cardComment;
				}
				else if (array2[k].Equals("type"))
				{
					// Case-insensitive, so "Common" and "common" map alike; a name not in Rarity
					// makes Enum.Parse throw.
					value2.unitRarity = (Rarity)Enum.Parse(typeof(Rarity), (string)obj, true);
				}
				else if (array2[k].Equals("area"))
				{
					value2.area = Convert.ToInt32(obj);
				}
				else if (array2[k].Equals("prefab"))
				{
					value2.prefab = (string)obj;
				}
				else if (array2[k].Equals("uniqueID"))
				{
					value2.uniqueID = Convert.ToInt32(obj);
				}
				else if (array2[k].Equals("numOfRounds"))
				{
					value2.numOfRounds = Convert.ToInt32(obj);
				}
				else if (array2[k].Equals("exp"))
				{
					// Per-level values from here down go into unitLevelData, not the unit, and are
					// stored only when a continuation row ends.
					unitLevelData.requiredExp = Convert.ToInt32(obj);
				}
				else if (array2[k].Equals("shieldDuration"))
				{
					unitLevelData.shieldDuration = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("damage"))
				{
					unitLevelData.damage = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("jump"))
				{
					unitLevelData.jump = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("health"))
				{
					unitLevelData.health = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("speed"))
				{
					unitLevelData.speed = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("firerate"))
				{
					unitLevelData.firerate = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("fling"))
				{
					unitLevelData.fling = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("armor"))
				{
					unitLevelData.armor = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("armorRegen"))
				{
					unitLevelData.armorRegen = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("armorHitTimeout"))
				{
					unitLevelData.armorHitTimeout = Convert.ToSingle(obj);
				}
				else if (array2[k].Equals("combo1Cooldown"))
				{
					if (obj != string.Empty)
					{
						unitLevelData.combo1Cooldown = Convert.ToSingle(obj);
					}
				}
				else if (array2[k].Equals("combo1Dmg"))
				{
					if (obj != string.Empty)
					{
						unitLevelData.combo1Dmg = Convert.ToSingle(obj);
					}
				}
				else if (array2[k].Equals("combo2Cooldown"))
				{
					if (obj != string.Empty)
					{
						unitLevelData.combo2Cooldown = Convert.ToSingle(obj);
					}
				}
				else if (array2[k].Equals("combo2Dmg"))
				{
					if (obj != string.Empty)
					{
						unitLevelData.combo2Dmg = Convert.ToSingle(obj);
					}
				}
				else if (array2[k].Equals("coinsprice"))
				{
					unitLevelData.coinsPrice = Convert.ToInt32(obj);
				}
				else if (array2[k].Equals("gemprice"))
				{
					unitLevelData.gemPrice = Convert.ToInt32(obj);
				}
				else if (array2[k].Equals("unlocktime"))
				{
					unitLevelData.upgradeTime = Convert.ToInt32(obj);
				}
				else if (array2[k].Equals("cards"))
				{
					unitLevelData.requiredCards = Convert.ToInt32(obj);
				}
				list[num] = value2;
			}
			// levelData is a list reference, so Add through list[num] reaches the stored unit
			// without a write-back.
			if (flag2)
			{
				list[num].levelData.Add(unitLevelData);
			}
		}
		return list;
	}

	/// <summary>
	/// Reads bosses with the same row grouping as ReadUnitsData, but with no quoted-comment
	/// handling and no seven-column limit. A boss's first row may therefore also fill
	/// bossLevelData; those values reach levelData only when a later continuation row adds the
	/// entry. Rows must not have more cells than the header, because array2 is indexed by the row's
	/// cell position.
	/// </summary>
	public static List<BossData> ReadBossesData(string data)
	{
		string[] array = data.Split('\n');
		string[] array2 = array[1].Split(',');
		List<BossData> list = new List<BossData>();
		BossLevelData bossLevelData = new BossLevelData();
		int num = 0;
		for (int i = 2; i < array.Length; i++)
		{
			string[] array3 = array[i].Split(',');
			bool flag = true;
			bool flag2 = false;
			for (int j = 0; j < array3.Length; j++)
			{
				if (j == 0 && array3[j] == string.Empty)
				{
					flag2 = true;
				}
				if (array3[j] != string.Empty && array3[j] != "\r")
				{
					flag = false;
					break;
				}
			}
			if (array3.Length == 0)
			{
				continue;
			}
			if (!flag2)
			{
				list.Add(default(BossData));
				num = list.Count - 1;
				BossData value = list[num];
				value.level = 1;
				value.levelData = new List<BossLevelData>();
				list[num] = value;
			}
			if (flag)
			{
				continue;
			}
			// Header cells still carry any '\r' from the '\n' split. Stripping them here (repeated
			// for every row, same result each time) lets the last column's name match.
			for (int k = 0; k < array2.Length; k++)
			{
				array2[k] = array2[k].Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
			}
			for (int l = 0; l < array3.Length; l++)
			{
				string text = array3[l];
				text = text.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
				text = text.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
				object obj = text;
				int result;
				if (int.TryParse(text, out result))
				{
					obj = result;
				}
				else
				{
					float result2;
					if (float.TryParse(text, out result2))
					{
						obj = result2;
					}
				}
				// Also skips cells that clean down to nothing, such as a lone "\r" or a pair of
				// quotes.
				if (array3[l].Length == 0 || obj.Equals(string.Empty))
				{
					continue;
				}
				BossData value2 = list[num];
				if (array2[l].Equals("name"))
				{
					value2.bossName = (string)obj;
				}
				else if (array2[l].Equals("area"))
				{
					value2.area = Convert.ToInt32(obj);
				}
				else if (array2[l].Equals("prefab"))
				{
					value2.prefab = (string)obj;
				}
				else if (array2[l].Equals("uniqueID"))
				{
					value2.uniqueID = Convert.ToInt32(obj);
				}
				else if (array2[l].Equals("damage"))
				{
					bossLevelData.damage = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("health"))
				{
					bossLevelData.health = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("armor"))
				{
					bossLevelData.armor = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("armorRegen"))
				{
					bossLevelData.armorRegen = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("armorHitTimeout"))
				{
					bossLevelData.armorHitTimeout = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("jump"))
				{
					bossLevelData.jump = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("fling"))
				{
					bossLevelData.fling = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("hitCount"))
				{
					bossLevelData.hitInjuryCount = Convert.ToInt32(obj);
				}
				else if (array2[l].Equals("hitDelay"))
				{
					bossLevelData.hitInjuryDelay = Convert.ToSingle(obj);
				}
				else if (array2[l].Equals("hitRoar"))
				{
					bossLevelData.hitRoar = Convert.ToInt32(obj);
				}
				else if (array2[l].Equals("attackSequence"))
				{
					// ToString keeps these as text even when the cell parsed as a number, but in
					// its parsed form: "007" becomes "7" and "1.50" becomes "1.5".
					bossLevelData.attackSequence = obj.ToString();
				}
				else if (array2[l].Equals("attackInterval"))
				{
					bossLevelData.attackInterval = obj.ToString();
				}
				else if (array2[l].Equals("injureLoop"))
				{
					bossLevelData.injureLoop = Convert.ToInt32(obj);
				}
				else if (array2[l].Equals("meleeDistance"))
				{
					bossLevelData.meleeDistance = Convert.ToSingle(obj);
				}
				list[num] = value2;
			}
			// bossLevelData is shared across rows and never reset, so blank cells keep the
			// previous row's values.
			if (flag2)
			{
				list[num].levelData.Add(bossLevelData);
			}
		}
		return list;
	}

	/// <summary>
	/// Reads consumables, one per row with a non-empty first cell. A later row with an empty first
	/// cell writes its non-empty cells into that same consumable, overwriting earlier values. Blank
	/// lines are skipped before any entry is made. Returns an empty list for text with fewer than
	/// two lines.
	/// </summary>
	public static List<ConsumableData> ReadConsumablesData(string data)
	{
		string[] array = Regex.Split(data, LINE_SPLIT_RE);
		List<ConsumableData> list = new List<ConsumableData>();
		if (array.Length < 2)
		{
			return list;
		}
		string[] array2 = Regex.Split(array[1], SPLIT_RE);
		int num = 0;
		for (int i = 2; i < array.Length; i++)
		{
			// Unlike the unit and boss readers, quoted fields here may contain commas, because
			// SPLIT_RE keeps them together.
			string[] array3 = Regex.Split(array[i], SPLIT_RE);
			bool flag = true;
			bool flag2 = false;
			for (int j = 0; j < array3.Length; j++)
			{
				if (j == 0 && array3[j] == string.Empty)
				{
					flag2 = true;
				}
				if (array3[j] != string.Empty)
				{
					flag = false;
					break;
				}
			}
			if (array3.Length == 0)
			{
				continue;
			}
			if (flag)
			{
				continue;
			}
			if (!flag2)
			{
				list.Add(default(ConsumableData));
				num = list.Count - 1;
			}
			for (int k = 0; k < array2.Length; k++)
			{
				array2[k] = array2[k].Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
			}
			for (int l = 0; l < array3.Length; l++)
			{
				string text = array3[l];
				text = text.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
				text = text.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
				object data2 = text;
				int result;
				if (int.TryParse(text, out result))
				{
					data2 = result;
				}
				else
				{
					float result2;
					if (float.TryParse(text, out result2))
					{
						data2 = result2;
					}
				}
				if (array3[l].Length == 0)
				{
					continue;
				}
				ConsumableData value = list[num];
				if (array2[l].Equals("area"))
				{
					value.area = Convert.ToInt32(data2);
				}
				else if (array2[l].Equals("consumable"))
				{
					// Case-sensitive, unlike the Rarity parse; text that is not exactly a
					// Consumables name makes Enum.Parse throw.
					value.type = (Consumables)Enum.Parse(typeof(Consumables), (string)data2);
				}
				else if (array2[l].Equals("spawn1"))
				{
					value.spawnStandart = Convert.ToSingle(data2);
				}
				else if (array2[l].Equals("spawn2"))
				{
					value.spawnConsumable = Convert.ToSingle(data2);
				}
				else if (array2[l].Equals("damage"))
				{
					value.damage = Convert.ToSingle(data2);
				}
				else if (array2[l].Equals("duration"))
				{
					value.duration = Convert.ToSingle(data2);
				}
				else if (array2[l].Equals("radius"))
				{
					value.radius = Convert.ToSingle(data2);
				}
				list[num] = value;
			}
		}
		return list;
	}

	/// <summary>
	/// Reads save prices grouped by area. A row whose first cell is an area number starts a new
	/// AreaSavesData when that number differs from the previous area. Each type and cost cell, on
	/// that row or on later rows with an empty first cell, is appended to the current area's
	/// saveType or saveCost list, so the two lists pair up by index only if every row fills both
	/// cells. Needs at least two lines, since array[1] is read without a check.
	/// </summary>
	public static List<AreaSavesData> ReadSavesData(string data)
	{
		string[] array = Regex.Split(data, LINE_SPLIT_RE);
		string[] array2 = Regex.Split(array[1], SPLIT_RE);
		List<AreaSavesData> list = new List<AreaSavesData>();
		int num = 0;
		// Last area number seen. Because it starts at 0, a first row with area 0 creates no entry,
		// and list[num] below then has nothing to index.
		int num2 = 0;
		for (int i = 2; i < array.Length; i++)
		{
			string[] array3 = Regex.Split(array[i], SPLIT_RE);
			bool flag = true;
			bool flag2 = false;
			for (int j = 0; j < array3.Length; j++)
			{
				if (j == 0 && array3[j] == string.Empty)
				{
					flag2 = true;
				}
				if (array3[j] != string.Empty)
				{
					flag = false;
					break;
				}
			}
			if (array3.Length == 0 || flag)
			{
				continue;
			}
			if (!flag2)
			{
				// int.Parse throws on a first cell that is not an integer.
				int num3 = int.Parse(array3[0]);
				// Only consecutive rows merge: areas 1,1,2,1 give three entries, with the last 1
				// kept apart from the first.
				if (num3 != num2)
				{
					AreaSavesData item = new AreaSavesData();
					item.area = num3;
					item.saveType = new List<Currency>();
					item.saveCost = new List<int>();
					list.Add(item);
					num = list.Count - 1;
					num2 = num3;
				}
			}
			for (int k = 0; k < array3.Length; k++)
			{
				string text = array3[k];
				text = text.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
				object obj = text;
				int result;
				if (int.TryParse(text, out result))
				{
					obj = result;
				}
				else
				{
					float result2;
					if (float.TryParse(text, out result2))
					{
						obj = result2;
					}
				}
				if (array3[k].Length == 0)
				{
					continue;
				}
				if (array2[k].Equals("type"))
				{
					// "coins" and "gems" map to their own values and "video" to Currency.free. Any
					// other text becomes Currency.none but is still appended, so the lists stay
					// aligned.
					Currency item2 = Currency.none;
					if (((string)obj).Equals("coins"))
					{
						item2 = Currency.coins;
					}
					else if (((string)obj).Equals("gems"))
					{
						item2 = Currency.gems;
					}
					else if (((string)obj).Equals("video"))
					{
						item2 = Currency.free;
					}
					list[num].saveType.Add(item2);
				}
				else if (array2[k].Equals("cost"))
				{
					list[num].saveCost.Add(Convert.ToInt32(obj));
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Reads one BotSettingsData per row and stops at the first row whose first cell is empty, so
	/// nothing after a gap is read. Within a row, the first empty cell ends the row and later
	/// columns keep their default values.
	/// </summary>
	public static List<BotSettingsData> ReadBotSettingsData(string data)
	{
		string[] array = Regex.Split(data, LINE_SPLIT_RE);
		string[] array2 = Regex.Split(array[1], SPLIT_RE);
		List<BotSettingsData> list = new List<BotSettingsData>();
		int num = 0;
		for (int i = 2; i < array.Length; i++)
		{
			string[] array3 = Regex.Split(array[i], SPLIT_RE);
			if (array3.Length == 0 || array3[0] == string.Empty)
			{
				break;
			}
			list.Add(default(BotSettingsData));
			num = list.Count - 1;
			for (int j = 0; j < array3.Length; j++)
			{
				string text = array3[j];
				text = text.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
				object obj = text;
				int result;
				if (int.TryParse(text, out result))
				{
					obj = result;
				}
				else
				{
					float result2;
					if (float.TryParse(text, out result2))
					{
						obj = result2;
					}
				}
				if (array3[j].Length == 0)
				{
					break;
				}
				BotSettingsData value = list[num];
				if (array2[j].Equals("botLevel"))
				{
					value.botLevel = Convert.ToInt32(obj);
				}
				else if (array2[j].Equals("fireDelay"))
				{
					// Range.Split gets the cleaned text, not the parsed number, so a
					// numeric-looking cell still reaches it as a string.
					value.fireDelay = Range.Split(text);
				}
				else if (array2[j].Equals("shouldShootEnemyReactTime"))
				{
					value.shouldShootEnemyReactTime = Range.Split(text);
				}
				else if (array2[j].Equals("shouldShootObstacleReactTime"))
				{
					value.shouldShootObstacleReactTime = Range.Split(text);
				}
				else if (array2[j].Equals("movementPause"))
				{
					value.movementPause = Range.Split(text);
				}
				else if (array2[j].Equals("movementDistance"))
				{
					value.movementDistance = Range.Split(text);
				}
				else if (array2[j].Equals("hitAvoidChance"))
				{
					value.avoidHitChance = Range.Split(text);
				}
				else if (array2[j].Equals("obstacleAvoidReactTime"))
				{
					value.avoidObstacleReactTime = Range.Split(text);
				}
				else if (array2[j].Equals("gapAvoidChance"))
				{
					value.gapAvoidChance = Convert.ToSingle(obj);
				}
				else if (array2[j].Equals("randomShootChance"))
				{
					value.randomShootChance = Convert.ToSingle(obj);
				}
				else if (array2[j].Equals("minDelayBetweenShots"))
				{
					value.minimalDelayBetweenShots = Convert.ToSingle(obj);
				}
				else if (array2[j].Equals("takenHitsToMoveAway"))
				{
					value.takenHitCountThreshold = Convert.ToInt32(obj);
				}
				else if (array2[j].Equals("missCountToMoveToward"))
				{
					value.missCountThreshold = Convert.ToInt32(obj);
				}
				else if (array2[j].Equals("ultiWaitTime"))
				{
					value.ultiWaitTime = Range.Split(text);
				}
				else if (array2[j].Equals("randomMovementChance"))
				{
					value.randomMovementChance = Range.Split(text);
				}
				else if (array2[j].Equals("randomMovementDistance"))
				{
					value.randomMovementDistance = Range.Split(text);
				}
				list[num] = value;
			}
		}
		return list;
	}

	/// <summary>
	/// Reads one RankData per row, with the same stopping rules as ReadBotSettingsData.
	/// </summary>
	public static List<RankData> ReadRankData(string data)
	{
		string[] array = Regex.Split(data, LINE_SPLIT_RE);
		string[] array2 = Regex.Split(array[1], SPLIT_RE);
		List<RankData> list = new List<RankData>();
		int num = 0;
		for (int i = 2; i < array.Length; i++)
		{
			string[] array3 = Regex.Split(array[i], SPLIT_RE);
			if (array3.Length == 0 || array3[0] == string.Empty)
			{
				break;
			}
			RankData item;
			item = new RankData();
			list.Add(item);
			num = list.Count - 1;
			for (int j = 0; j < array3.Length; j++)
			{
				string text = array3[j];
				text = text.TrimStart(TRIM_CHARS).TrimEnd(TRIM_CHARS).Replace("\\", string.Empty);
				object obj = text;
				int result;
				if (int.TryParse(text, out result))
				{
					obj = result;
				}
				else
				{
					float result2;
					if (float.TryParse(text, out result2))
					{
						obj = result2;
					}
				}
				if (array3[j].Length == 0)
				{
					break;
				}
				if (array2[j].Equals("rank"))
				{
					item.rank = Convert.ToInt32(obj);
				}
				else if (array2[j].Equals("reqXP"))
				{
					item.reqXP = Convert.ToInt32(obj);
				}
				else if (array2[j].Equals("gems"))
				{
					item.gems = Convert.ToInt32(obj);
				}
				else if (array2[j].Equals("refill"))
				{
					// Only the value 1 sets refillKeys; any other number leaves it false, and
					// non-numeric text makes Convert.ToInt32 throw.
					item.refillKeys = Convert.ToInt32(obj) == 1;
				}
				else if (array2[j].Equals("step"))
				{
					item.rankStep = Convert.ToInt32(obj);
				}
				list[num] = item;
			}
		}
		return list;
	}

	private static void AssertNullData(string unitName, string valueName, object valueToCheck)
	{
		if (valueToCheck == string.Empty)
		{
			UnityEngine.Debug.LogError("Unit " + unitName + " " + valueName + " value null; Check data document!");
		}
	}
}
