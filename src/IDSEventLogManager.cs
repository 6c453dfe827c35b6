using UnityEngine;
using System;


#if UNITY_ANDROID
public class IDSEventLogManager
{

	private static IDSEventLogManager _instance;

	private AndroidJavaObject _nativeLogManager;

	public IDSEventLogManager()
	{
		if (_instance != null)
		{
			UnityEngine.Debug.LogError("Please Call instance to get IDSEventLogManager");
			return;
		}
		using (AndroidJavaClass cls = new AndroidJavaClass("com.velnovan.bridge.IDSEventLogManager"))
		{
			_nativeLogManager = cls.CallStatic<AndroidJavaObject>("GetInstance");
		}
	}


	
	public static IDSEventLogManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new IDSEventLogManager();
			}
			return _instance;
		}
	}

	public void ReportLogin (string playerid, int level)
	{
		this._nativeLogManager.Call("ReportLogin", playerid, level);
	}
	
	public void ReportLogout (string playerid, int level)
	{
		this._nativeLogManager.Call("ReportLogout", playerid, level);
	}

	public void Tutorial (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "newGuide", EventParam, EventParamValue, extraInfo);
	}

	public void TutorialIsland1 (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Island1_guide", EventParam, EventParamValue, extraInfo);
	}

	public void OutGame (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Out_game", EventParam, EventParamValue, extraInfo);
	}

	//Android接口：EventId="Ad_open"
	//   EventParam=Browse:SplashPage/MainMenu/Garage
	//   EventParamValue=Status of viewed:0,1,2(0 is failed,1 is market,2 is video)
	//   extraInfo=UserMoney:coins,gems
	public void AdOpen (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Ad_open", EventParam, EventParamValue, extraInfo);
	}



	public void GameStart (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "lvb", EventParam, EventParamValue, extraInfo);
	}
	
	public void GameSuccess (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "lvs", EventParam, EventParamValue, extraInfo);
	}
	
	public void GameFail (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "lvf", EventParam, EventParamValue, extraInfo);
	}
	
	public void GameOver (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "lvr", EventParam, EventParamValue, extraInfo);
	}

	//g:GameStart MaxRandomTime
	public void Multiplayer (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "MugameS", EventParam, EventParamValue, extraInfo);
	}

	//g:S_SHOW
	public void MultiplayerTime (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "MugameS_time", EventParam, EventParamValue, extraInfo);
	}

	//g:title next maxlevel avatarId  coin
	public void Challenge (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Battle_5_person", EventParam, EventParamValue, extraInfo);
	}
	
	public void Shop (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Shop", EventParam, EventParamValue, extraInfo);
	}

	//g:shop_open Roster/Shop
	public void Character (string EventParam, string EventParamValue, string extraInfo)
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Shop", EventParam, EventParamValue, extraInfo);
	}

	public void MainMenuShare()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "MainUI", "Share", string.Empty, string.Empty);
	}

	public void ShareWechat ()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Share", "wechat", string.Empty, string.Empty);
	}
	
	public void ShareTimeLine ()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Share", "timeline", string.Empty, string.Empty);
	}
	
	public void ShareQQ ()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Share", "qq", string.Empty, string.Empty);
	}
	
	public void ShareQZone ()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Share", "qzone", string.Empty, string.Empty);
	}

	public void ShareSuccess ()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Share", "success", string.Empty, string.Empty);
	}

	public void ShareFail ()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "Share", "fail", string.Empty, string.Empty);
	}
	
	//menu camera
	public void FirstTimeEnterGame()
	{
		this._nativeLogManager.Call("ReportCustomEvent", "MainUI", "MainUI", string.Empty, string.Empty);
	}

	//将ReportItemFlow和ReportCoinFlow、ReportGemFlow合并 执行一次请求
	public void ReportItemMoneyFlow(string productId, int count, int money, int moneyType, int level)
	{
		int productType = GetProductType(productId);

		int productID = GetProductId(productType, productId);


		this._nativeLogManager.Call("ReportItemMoneyFlow", productID, count, productType, money, moneyType, level);

	}

	public void ReportLoadingCompleted ()
	{
		this._nativeLogManager.Call("LoadingComplete");
	}

	private enum ProductType
	{
		None,
		Life,
		Box,
		Coin,
		Gift
	}

	private static int GetProductType(string productId)
	{
		int productType = (int)ProductType.None;
		if (productId.Contains("LifePack"))
		{
			productType = (int)ProductType.Life;
		}
		else if (productId.Contains("Box"))
		{
			productType = (int)ProductType.Box;
		}
		else if (productId.Contains("coinpack"))
		{
			productType = (int)ProductType.Coin;
		}
		else if (productId.Contains("Gift"))
		{
			productType = (int)ProductType.Gift;
		}

		return productType;
	}

	private static int GetProductId (int productType, string productId)
	{
		int productID = 0;

		if (productType == (int)ProductType.Life)
		{
			switch (productId)
			{
			case "smallLifePack":
				productID = 1;
				break;
			case "mediumLifePack":
				productID = 2;
				break;
			case "hugeLifePack":
				productID = 3;
				break;
			}
		}
		else if (productType == (int)ProductType.Box)
		{
			switch (productId)
			{
			case "bigRewardBox":
				productID = 1;
				break;
			case "giantRewardBox":
				productID = 2;
				break;
			case "ultraRewardBox":
				productID = 3;
				break;
			}
		}
		else if (productType == (int)ProductType.Coin)
		{
			switch(productId)
			{
			case "coinpack_small":
				productID = 1;
				break;
			case "coinpack_medium":
				productID = 2;
				break;
			case "coinpack_huge":
				productID = 3;
				break;
			case "coinpack_mega":
				productID = 4;
				break;
			case "coinpack_supermega":
				productID = 5;
				break;
			case "coinpack_extreme":
				productID = 6;
				break;
			}
		}
		else if (productType == (int)ProductType.Gift)
		{
			switch (productId)
			{
			case "NewUserGift":
				productID = 1;
				break;
			case "FirstChargeGift":
				productID = 2;
				break;
			case "BestValueGift":
				productID = 3;
				break;
			case "LimitedGift":
				productID = 4;
				break;
			}
		}

		return productID;
	}
}
#endif
