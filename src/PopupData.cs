/*
 * PopupData is a value type that carries everything a popup needs: its type, title and text, chest
 * category and rarity, reward amounts, area and tourney indexes, OK and cancel callbacks, and an
 * untyped payload. Each constructor assigns all fourteen fields, so a new field must be added to
 * every one of them. The purchase constructors reuse fields under other meanings, so readers must
 * know which constructor built the value before reading coins, areaIndex, tourneyIndex or
 * customData.
 */
using UnityEngine;
using System;

public struct PopupData {

	// If the popup can be hide or enforces an action
	public bool			canHideOnShow;

	public PopupType 	popupType;
	public string 		title;
	public string		text;

	// Chest Necesitites
	public ChestType	chestCategory;
	/// <summary>
	/// Note the crossed naming: chestCategory holds a ChestType, while chestType holds a
	/// ChestRarity.
	/// </summary>
	public ChestRarity	chestType;

	// Rewards for Chests and Level UP
	public int			coins;
	public int			keys;
	public int			diamonds;
	/// <summary>
	/// Besides area and tourney numbers, these two fields carry the product ID and the image or
	/// currency type when a purchase constructor is used.
	/// </summary>
	public int			areaIndex;
	public int			tourneyIndex;

	// Functionality for the popup buttons
	public Action 	afterOk;
	public Action 	afterCancel;

	// Custom data needed for data we don't know at compile...
	public object		customData;

	/// <summary>
	/// Plain text popup: hideable, all reward amounts and indexes zero, chest category and rarity
	/// none.
	/// </summary>
	public PopupData(PopupType _popupType, string _title, string _text, Action afterOk = null)
	{
		canHideOnShow = true;

		popupType = _popupType;
		title = _title;
		text = _text;
		chestCategory = ChestType.none;
		chestType = ChestRarity.none;

		coins = 0;
		keys = 0;
		diamonds = 0;
		areaIndex = 0;
		tourneyIndex = 0;

		this.afterOk = afterOk;
		this.afterCancel = null;
		this.customData = null;
	}

	// Contructor with no necesity of title,text and chest necesities
	public PopupData(PopupType _popupType, bool canHideOnShow = true, Action afterOk = null, Action afterCancel = null, object customData = null)
	{
		popupType = _popupType;
		title = string.Empty;
		text = string.Empty;

		this.canHideOnShow = canHideOnShow;

		chestCategory = ChestType.none;
		chestType = ChestRarity.none;

		coins = 0;
		keys = 0;
		diamonds = 0;
		areaIndex = 0;
		tourneyIndex = 0;

		this.afterOk = afterOk;
		this.afterCancel = afterCancel;
		this.customData = customData;
	}

	// Contructor with no necesity of title,text and chest necesities
	public PopupData(PopupType _popupType, int areaID, int tournamentID, Action afterOk = null)
	{
		canHideOnShow = true;

		popupType = _popupType;
		title = string.Empty;
		text = string.Empty;

		chestCategory = ChestType.none;
		chestType = ChestRarity.none;

		coins = 0;
		keys = 0;
		diamonds = 0;
		areaIndex = areaID;
		tourneyIndex = tournamentID;

		this.afterOk = afterOk;
		this.afterCancel = null;
		this.customData = null;
	}

	/// <summary>
	/// Chest reward tied to an area; tourneyIndex is fixed at 0 here.
	/// </summary>
	public PopupData(PopupType _popupType, ChestType category, ChestRarity chestType,int area, int coins, int keys, int diamonds)
	{
		canHideOnShow = true;

		popupType = _popupType;
		title = string.Empty;
		text = string.Empty;

		chestCategory = category;
		this.chestType = chestType;

		this.coins = coins;
		this.keys = keys;
		this.diamonds = diamonds;
		this.areaIndex = area;
		this.tourneyIndex = 0;

		afterOk = null;
		afterCancel = null;
		customData = null;
	}

	public PopupData(PopupType _popupType, ChestType category, ChestRarity chestType,int tourneyIndex)
	{
		canHideOnShow = true;

		popupType = _popupType;
		title = string.Empty;
		text = string.Empty;

		chestCategory = category;
		this.chestType = chestType;

		this.coins = 0;
		this.keys = 0;
		this.diamonds = 0;
		this.areaIndex = 0;
		this.tourneyIndex = tourneyIndex;

		afterOk = null;
		afterCancel = null;
		customData = null;
	}

	public PopupData(PopupType _popupType, ChestType category, ChestRarity chestType,object customData)
	{
		canHideOnShow = true;

		popupType = _popupType;
		title = string.Empty;
		text = string.Empty;

		chestCategory = category;
		this.chestType = chestType;

		this.coins = 0;
		this.keys = 0;
		this.diamonds = 0;
		this.areaIndex = 0;
		this.tourneyIndex = 0;

		afterOk = null;
		afterCancel = null;
		this.customData = customData;
	}

	/// <summary>
	/// Purchase layout: price goes to coins, productID to areaIndex, imageType to tourneyIndex, and
	/// callback to afterOk. For example, price 50 and productID 3 give coins = 50 and areaIndex =
	/// 3, with productType boxed into customData.
	/// </summary>
	public PopupData(PopupType _popupType,string productTitle, string rewardText, int productID, int price, Currency productType,int imageType, Action callback)
	{
		canHideOnShow = true;

		popupType = _popupType;
		title = productTitle;
		text = rewardText;
		
		chestCategory = ChestType.none;
		chestType = ChestRarity.none;
		
		this.coins = price;
		this.keys = 0;
		this.diamonds = 0;
		this.areaIndex = productID;
		this.tourneyIndex = imageType;
		
		afterOk = callback;
		afterCancel = null;
		customData = productType;
	}

	/// <summary>
	/// Same purchase layout, but tourneyIndex holds currencyType and customData holds the model
	/// Transform.
	/// </summary>
	public PopupData(PopupType _popupType,string productTitle, string rewardText, int productID, int price, Transform model,int currencyType, Action callback)
	{
		canHideOnShow = true;

		popupType = _popupType;
		title = productTitle;
		text = rewardText;
		
		chestCategory = ChestType.none;
		chestType = ChestRarity.none;
		
		this.coins = price;
		this.keys = 0;
		this.diamonds = 0;
		this.areaIndex = productID;
		this.tourneyIndex = currencyType;
		
		afterOk = callback;
		afterCancel = null;
		customData = model;
	}

	// Universal Popup Data
	public PopupData(PopupType _popupType, string productTitle = "", string rewardText = "", 
	                 int coins = 0, int gems = 0, int keys = 0, ChestType chestCategory = ChestType.none, ChestRarity chestType = ChestRarity.none,
	                 bool canHide = true, int areaIndex = -1, int tourneyIndex = -1,
	                 Action afterOk = null, Action afterCancel = null, object customData = null)
	{
		// Unlike the other constructors, areaIndex and tourneyIndex default to -1 here, so 0 and
		// "not given" can be told apart.
		canHideOnShow = canHide;

		popupType = _popupType;
		title = productTitle;
		text = rewardText;
		
		this.chestCategory = chestCategory;
		this.chestType = chestType;
		
		this.coins = coins;
		this.keys = keys;
		// The gems argument is stored in diamonds.
		this.diamonds = gems;
		this.areaIndex = areaIndex;
		this.tourneyIndex = tourneyIndex;
		
		this.afterOk = afterOk;
		this.afterCancel = afterCancel;
		this.customData = customData;
	}
}
