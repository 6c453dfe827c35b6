/*
 * Collects reward items into a key/value transaction, sends it to DatabaseHandler, and turns
 * server bonus settings back into card lists. A grant starts with BeginGetbonusTrans, which clears
 * the shared dicGetBonus and stores the bonus id. Any PrepareBonus calls follow, and
 * CommitGetBonusTrans then starts the request coroutine with that dictionary. RequestBonusSetting
 * keeps one callback per bonus id and asks for the settings. The reply reaches
 * onRequestBonusSettingCallback, which parses it with GetCardsData, then invokes and clears the
 * matching callback; the component is one persistent object created on demand by Instance.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class IDSBonusManager : MonoBehaviour 
{
	
	private static IDSBonusManager _instance = null;
	private const string const_Key_Gid = "gid";
	private const string const_Key_Coin = "coins";
	private const string const_Key_Exp = "exp";
	private const string const_Key_Gems = "gems";
	private const string const_Key_Keys = "keys";
	private const string const_Key_Consumables = "consumables";
	private const string const_Key_CardCommon = "common";
	private const string const_Key_CardRare = "rare";
	private const string const_Key_CardEpic = "epic";

	/// <summary>
	/// Pending key/value pairs for the current grant; each key holds one value, so a later write
	/// under the same key replaces the earlier one.
	/// </summary>
	private Dictionary<string, string> dicGetBonus = new Dictionary<string, string>();

	
	/// <summary>
	/// Lazily creates a GameObject carrying this component when none exists. Unity runs Awake
	/// inside AddComponent while _instance is still null, so that Awake keeps the new component and
	/// marks it DontDestroyOnLoad.
	/// </summary>
	public static IDSBonusManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("IDSBonusManager");
				_instance = go.AddComponent<IDSBonusManager>();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// A second instance, such as one placed in a newly loaded scene, destroys its own GameObject
	/// so only the first one survives.
	/// </summary>
	void Awake()
	{
		if (_instance != null)
		{
			Destroy(this.gameObject);
		}
		else
		{
			_instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
	}

	/// <summary>
	/// Must come first in a transaction: clearing drops pairs left from the previous grant, and the
	/// gid is stored as the enum's integer, so an id with value 3 becomes "3".
	/// </summary>
	public void BeginGetbonusTrans (IDSBonusID bonusId)
	{
		dicGetBonus.Clear();
		SaveBonusKV(const_Key_Gid, ((int)bonusId).ToString());
	}

	public void PrepareBonus_Coin(int coinCount)
	{
		SaveBonusKV(const_Key_Coin, coinCount.ToString());
	}

	public void PrepareBonus_Exp(int expCount)
	{
		SaveBonusKV(const_Key_Exp, expCount.ToString());
	}

	public void PrepareBonus_Gems (int gemsCount)
	{
		SaveBonusKV(const_Key_Gems, gemsCount.ToString());
	}

	public void PrepareBonus_Keys (int keysCount)
	{
		SaveBonusKV(const_Key_Keys, keysCount.ToString());
	}

	public void PrepareBonus_Consumables (int conCount)
	{
		SaveBonusKV(const_Key_Consumables, conCount.ToString());
	}

	/// <summary>
	/// Maps each card to the matching PrepareBonus call by its card type; a null list adds nothing,
	/// and types without a case are ignored.
	/// </summary>
	public void PrepareBonus_ListCardData (List<ChestOpenPopup.CardData> datas)
	{
		if (datas != null)
		{
			for (int i = 0; i < datas.Count; ++i)
			{
				ChestOpenPopup.CardData cardData = datas[i];
				switch (cardData.cardType)
				{
				case CardType.Coins:
					PrepareBonus_Coin (cardData.count);
					break;
				case CardType.Gems:
					PrepareBonus_Gems (cardData.count);
					break;
				case CardType.Consumable:
					PrepareBonus_Consumables(cardData.count);
					break;
				case CardType.Common:
					PrepareBonus_Cards (Rarity.Common, cardData.unitID, cardData.count);
					break;
				case CardType.Rare:
					PrepareBonus_Cards (Rarity.Rare, cardData.unitID, cardData.count);
					break;
				case CardType.Epic:
					PrepareBonus_Cards (Rarity.Epic, cardData.unitID, cardData.count);
					break;
				case CardType.Keys:
					PrepareBonus_Keys(cardData.count);
					break;
				default:
					break;
				}
			}
		}
	}
	/// <summary>
	/// Prepares the bonus key value.(you can use it to set it by yourself.)
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	public void PrepareBonus_KeyValue (string key, string value)
	{
		// Goes through the same SaveBonusKV path, so a key given here can replace one set by the
		// typed helpers, such as "coins".
		SaveBonusKV(key, value);
	}

	public void PrepareBonus_Cards (Rarity rarity, int cardId, int cardCount)
	{
		string cardKey = string.Empty;

		switch (rarity)
		{
		case Rarity.Common:
			cardKey = const_Key_CardCommon;
			break;
		case Rarity.Epic:
			cardKey = const_Key_CardEpic;
			break;
		case Rarity.Rare:
			cardKey = const_Key_CardRare;
			break;
		}

		// Joins the card id and count with a dash, so card 12 with count 3 gives "12-3", the same
		// form GetCardsData splits.
		string value = cardId + "-" + cardCount;
		SaveBonusKV(cardKey, value);
	}

	public void CommitGetBonusTrans (Action<bool> callBack)
	{
		// Sends whatever dicGetBonus holds at this moment; the coroutine runs on this component,
		// so destroying this GameObject stops it.
		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestGetBonus(dicGetBonus, callBack));
	}

	/// <summary>
	/// Saves the bonus KV.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="value">Value.</param>
	private void SaveBonusKV (string key, string value)
	{
		// Uses the indexer when the key exists and Add otherwise, so a repeated key overwrites its
		// value instead of making Add throw.
		if (dicGetBonus.ContainsKey(key))
		{
			dicGetBonus[key] = value;
		}
		else
		{
			dicGetBonus.Add(key, value);
		}
	}

	#region - Bonus Setting
	/// <summary>
	/// Requests the bonus setting by ID..
	/// Return collection about Card data and data's type ,unitID
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="callBack">Call back.</param>
	private Dictionary<IDSBonusID, Action<List<ChestOpenPopup.CardData>>> bonusSettingCallBacks = new Dictionary<IDSBonusID, Action<List<ChestOpenPopup.CardData>>>();

	public void RequestBonusSetting(IDSBonusID id, Action<List<ChestOpenPopup.CardData>> callBack)
	{
		// Only one callback is kept per id: a second request for the same id before its reply
		// replaces the first callback.
		if (bonusSettingCallBacks.ContainsKey(id))
		{
			bonusSettingCallBacks[id] = callBack;
		}
		else
		{
			bonusSettingCallBacks.Add(id, callBack);
		}

		// Every call starts a new request, even when a request for the same id is already pending.
		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestGetBonusSetting(id, onRequestBonusSettingCallback));
	}


	void onRequestBonusSettingCallback (Dictionary<string, string> data)
	{
		// gid = 1
		// coins = 100
		// common = 1-2000
		// rare =1-3000
		// exp = 0
		if (data.ContainsKey(const_Key_Gid))
		{
			int intID = -1;
			string bonusID = data[const_Key_Gid].ToString();
			// If the gid text does not parse as an integer, the reply is logged as an error and no
			// callback runs.
			if(int.TryParse(bonusID, out intID) != false)
			{
				IDSBonusID gid = (IDSBonusID)intID;
				// The callback is invoked once and then set to null, so a later reply for the same
				// id runs nothing unless RequestBonusSetting is called again.
				if (bonusSettingCallBacks[gid] != null)
				{
					List<ChestOpenPopup.CardData> cardDatas = GetCardsData(data);
					bonusSettingCallBacks[gid](cardDatas);
					bonusSettingCallBacks[gid] = null;
				}
			}
			else
			{
				Debug.LogError("IDSBonusID error id~~~");
			}
		}
		else
		{
			Debug.LogError("IDSBonusID is NULL~~~~~");
		}
	}

	/// <summary>
	/// Builds CardData entries from the settings reply. Coins, gems and consumables are added only
	/// when their count is above zero. int.Parse throws if any value that is present is not an
	/// integer.
	/// </summary>
	List<ChestOpenPopup.CardData> GetCardsData (Dictionary<string, string> data)
	{
		List<ChestOpenPopup.CardData> listCardDatas = new List<ChestOpenPopup.CardData>();
		if (data.ContainsKey(const_Key_Coin))
		{
			int count = int.Parse(data[const_Key_Coin]);
			if (count > 0)
			{
				ChestOpenPopup.CardData cardData = new ChestOpenPopup.CardData ();
				cardData.unitID = 0;
				cardData.cardType = CardType.Coins;
				cardData.count = count;
				listCardDatas.Add(cardData);
			}
		}
		if (data.ContainsKey(const_Key_Gems))
		{
			int count = int.Parse(data[const_Key_Gems]);
			if (count > 0)
			{
				ChestOpenPopup.CardData cardData = new ChestOpenPopup.CardData ();
				cardData.unitID = 0;
				cardData.cardType = CardType.Gems;
				cardData.count = count;
				listCardDatas.Add(cardData);
			}
		}
		if (data.ContainsKey(const_Key_Consumables))
		{
			int count = int.Parse(data[const_Key_Consumables]);
			if (count > 0)
			{
				ChestOpenPopup.CardData cardData = new ChestOpenPopup.CardData ();
				// Random.Range with int bounds excludes the upper bound, so the unit id is 0 to 7.
				cardData.unitID = UnityEngine.Random.Range(0, 8);
				cardData.cardType = CardType.Consumable;
				cardData.count = count;
				listCardDatas.Add(cardData);
			}
		}
		if (data.ContainsKey(const_Key_Keys))
		{
			int count = int.Parse(data[const_Key_Keys]);
			if (count > 0)
			{
				ChestOpenPopup.CardData cardData = new ChestOpenPopup.CardData ();
				cardData.unitID = 0;
				cardData.cardType = CardType.Keys;
				cardData.count = count;
			}
		}
		// Card lists are comma-separated id-count pairs, so "1-2000,4-5" yields Common cards with
		// unitID 1 and count 2000, and unitID 4 and count 5. Empty segments, such as one after a
		// trailing comma, are skipped. A segment without a dash throws when subData[1] is read.
		if (data.ContainsKey(const_Key_CardCommon))
		{
			string cardCommonData = data[const_Key_CardCommon];
			string[] datas = cardCommonData.Split(new char[]{','});
			for (int i = 0; i < datas.Length; ++i)
			{
				if (!datas[i].Equals(string.Empty))
				{
					ChestOpenPopup.CardData cardData = new ChestOpenPopup.CardData ();
					string[] subData = datas[i].Split(new char[]{'-'});
					cardData.unitID = int.Parse(subData[0]);
					cardData.count = int.Parse(subData[1]);
					cardData.cardType = CardType.Common;
					listCardDatas.Add(cardData);
				}
			}
		}
		// Parsed the same way as the common list, with each entry tagged Rare.
		if (data.ContainsKey(const_Key_CardRare))
		{
			string cardRareData = data[const_Key_CardRare];
			string[] datas = cardRareData.Split(new char[]{','});
			for (int i = 0; i < datas.Length; ++i)
			{
				if (!datas[i].Equals(string.Empty))
				{
					ChestOpenPopup.CardData cardData = new ChestOpenPopup.CardData ();
					string[] subData = datas[i].Split(new char[]{'-'});
					cardData.unitID = int.Parse(subData[0]);
					cardData.count = int.Parse(subData[1]);
					cardData.cardType = CardType.Rare;
					listCardDatas.Add(cardData);
				}
			}
		}
		// Parsed the same way as the common list, with each entry tagged Epic.
		if (data.ContainsKey(const_Key_CardEpic))
		{
			string cardEpicData = data[const_Key_CardEpic];
			string[] datas = cardEpicData.Split(new char[]{','});
			for (int i = 0; i < datas.Length; ++i)
			{
				if (!datas[i].Equals(string.Empty))
				{
					ChestOpenPopup.CardData cardData = new ChestOpenPopup.CardData ();
					string[] subData = datas[i].Split(new char[]{'-'});
					cardData.unitID = int.Parse(subData[0]);
					cardData.count = int.Parse(subData[1]);
					cardData.cardType = CardType.Epic;
					listCardDatas.Add(cardData);
				}
			}
		}
		return listCardDatas;
	}

	#endregion

	#region - Request Chest Bonus
	public void RequestChestBonus (ChestType chestType, int chestRarity)
	{
		// Takes no callback and returns nothing; the chest type is sent as its enum integer.
		Singleton<DatabaseHandler>.Instance.SendChestRewardRequest(-1 /* treasureID*/, 1 /* takeType */, (int)chestType, chestRarity);
	}
	#endregion
}
