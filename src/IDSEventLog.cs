/*
 * Static helpers that build analytics events from game state in GameSettings and pass them to
 * IDSEventLogManager. Each reporting method reads the current coins, gems, area or unit when it is
 * called, so the logged values are those at call time.
 */
using UnityEngine;
using System;

public class IDSEventLog
{
	public static DateTime AppStartTime;
	public static DateTime LoadingBeginTime;

	public IDSEventLog ()
	{
	}

	public static void FirstTimeEnterGame()
	{
	}

	public static void StartAppLaunchTimer()
	{
	}

	public static void StartLoadingTimer()
	{
	}

	public static void LoadingMainMenuScene()
	{
	}

	public static void LoadingGameScene()
	{
	}

	public static void OutGame(string scene)
	{
		IDSEventLogManager.instance.OutGame (scene, Singleton<GameSettings>.Instance.getCurrentUnlockArea().ToString(), string.Empty);
	}

	/// <summary>
	/// The extra info lists player coins, then player gems, then the reward. For 120 coins, 5 gems
	/// and a reward of 50 coins, it gives "120,5,coin-50,gem-0".
	/// </summary>
	public static void AdEvent (string position, int status, int coins = 0, int gems = 0)
	{
		string extraInfo = string.Empty;
		extraInfo += "coin-" + coins + ",";
		extraInfo += "gem-" + gems;
		IDSEventLogManager.instance.AdOpen (position, status.ToString(), Singleton<GameSettings>.Instance.playerData.coins + "," + Singleton<GameSettings>.Instance.playerData.gems + "," + extraInfo);
	}

	/// <summary>
	/// "win" reports success, "loss" reports failure, and any other string reports game over. The
	/// parameter is area and tournament joined by a dash, such as "1-0". The extra info is coins,
	/// gems and the selected unit id.
	/// </summary>
	public static void GameFinish (string gameStatus, int currentOpponentIndex)
	{
		if (gameStatus == "win")
		{
			IDSEventLogManager.instance.GameSuccess(Singleton<GameSettings>.Instance.selectedArea + "-" + Singleton<GameSettings>.Instance.selectedTournament, currentOpponentIndex.ToString (), Singleton<GameSettings>.Instance.playerData.coins + "," + Singleton<GameSettings>.Instance.playerData.gems + "," + Singleton<GameSettings>.Instance.selectedUnitUniqueID);
			// The first-pass tutorial result, 1 on a win and 0 on a loss, is sent only for area 1,
			// tournament 0, while the tutorial state is below 4.
			if (Singleton<GameSettings>.Instance.selectedArea == 1 && Singleton<GameSettings>.Instance.selectedTournament == 0 && (int)Singleton<GameSettings>.Instance.saveData.tutorialState <4)
			{
				IDSEventLogManager.instance.Tutorial("Island_1_First_Pass_Result", "1", string.Empty);
			}
		}
		else if (gameStatus == "loss")
		{
			IDSEventLogManager.instance.GameFail(Singleton<GameSettings>.Instance.selectedArea + "-" + Singleton<GameSettings>.Instance.selectedTournament, currentOpponentIndex.ToString (), Singleton<GameSettings>.Instance.playerData.coins + "," + Singleton<GameSettings>.Instance.playerData.gems + "," + Singleton<GameSettings>.Instance.selectedUnitUniqueID);
			if (Singleton<GameSettings>.Instance.selectedArea == 1 && Singleton<GameSettings>.Instance.selectedTournament == 0 && (int)Singleton<GameSettings>.Instance.saveData.tutorialState <4)
			{
				IDSEventLogManager.instance.Tutorial("Island_1_First_Pass_Result", "0", string.Empty);
			}
		}
		else
		{
			IDSEventLogManager.instance.GameOver(Singleton<GameSettings>.Instance.selectedArea + "-" + Singleton<GameSettings>.Instance.selectedTournament, currentOpponentIndex.ToString (), Singleton<GameSettings>.Instance.playerData.coins + "," + Singleton<GameSettings>.Instance.playerData.gems + "," + Singleton<GameSettings>.Instance.selectedUnitUniqueID);
		}
	}

	public static void PurchaseCoinPackageSuccess (string positionName, string packageId, string price)
	{
		if (!string.IsNullOrEmpty (positionName))
		{
			float fPrice = 0f;
			// TryParse leaves fPrice at 0 when price is not a number.
			float.TryParse(price, out fPrice);
		}
	}

	/// <summary>
	/// Box is tested before LifePack, so an id containing both counts as Box; an id containing
	/// neither gives an empty type.
	/// </summary>
	private static string _GetItemType(string produceId)
	{
		string itemType = string.Empty;
		
		if (produceId.Contains("Box"))
		{
			itemType = "Box";
		}
		else if (produceId.Contains("LifePack"))
		{
			itemType = "Life";
		}
		
		return itemType;
	}
}
