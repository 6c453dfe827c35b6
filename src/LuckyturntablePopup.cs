/*
 * Runs a server-backed lucky-wheel draw. The static RequestData stores a callback and loads the
 * wheel data into the shared static ltData, which Show and InitData then read, so that data must
 * be loaded before the popup is shown. A click either requests a free draw, or plays a rewarded ad
 * and then requests an ad draw. The server's reply sets the remaining counts and the winning slot,
 * spins the wheel and, after a fixed delay, opens the award card. Card rewards are applied when
 * the award opens, and coins, gems and consumables when Get is pressed; the award can instead be
 * doubled through a second rewarded ad.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;

public class LuckyturntablePopup : PopupTemplate
{
	public GameObject selectObj;
	public GameObject flyPos;
	public TweenRotation tableRun;
	public LuckyturntableItem[] luckyItems;
	
	public GameObject btnGray;
	public Text txtGray;

	public GameObject btnNormal;
	public GameObject btnAD;
	public Button btn;
	
	public GameObject tipsObj;

	public GameObject awardObj;
	public Card awardCard;

	public GameObject objADBuy;

	public Text textObj;
	public Text probabilityObj;
	public Text textCount;
	
	/// <summary>
	/// Static and overwritten by each RequestData call, so only the latest caller's callback runs.
	/// </summary>
	private static Action requestDataOk;
	/// <summary>
	/// Shared by all instances; InitData and OnClickQuestion dereference it, and each entry of its
	/// data array needs a matching luckyItems slot.
	/// </summary>
	public static LtData ltData;
	private LtGetData ltGetData ;
	/// <summary>
	/// True from a successful draw reply until TableRunCallBack; while set, Hide and OnClickOk do
	/// nothing.
	/// </summary>
	private bool isTabRun = false;
	/// <summary>
	/// Set only by a free draw request and cleared by the reply handler or OnDisable, so a second
	/// tap cannot send a duplicate request.
	/// </summary>
	private bool isRequesting = false;

	
	public static IEnumerator RequestData(Action callback)
	{
		requestDataOk = callback;
		yield return Singleton<DatabaseHandler>.Instance.IE_RequestLuckyturntableData(callBackData);
	}

	/// <summary>
	/// An empty reply leaves ltData untouched and never calls the callback.
	/// </summary>
	public static void callBackData(string retString)
	{
		if (String.IsNullOrEmpty(retString))
		{
			return;
		}
		
		// ltData is replaced before code is checked, so a reply with a nonzero code still
		// overwrites the data but does not trigger the callback.
		ltData = JsonMapper.ToObject<LtData>(retString);
		if (ltData.code == 0)
		{
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
			if (requestDataOk != null)
			{
				requestDataOk();
			}
			
		}
	}
	
	
	public void Awake()
	{
		base.Awake();
		// Card animations are skipped up front so the award card shows its final state when it
		// opens.
		awardCard.SkipAnimation();
		awardCard.mrScript.Skip();
	}

	public override void Show()
	{
		base.Show();
		InitData();
		
		IDSEventLog.OutGame("Ad_draw_Page");
		IDSEventLog.AdEvent("Ad_draw", AdStatus.start, 0, 0);
	}
	

	
	public void InitData()
	{
		selectObj.SetActive(false);
		tipsObj.SetActive(false);
		awardObj.SetActive(false);
		for (int i = 0; i < ltData.data.Length; i++)
		{
			
			string type = ltData.data[i].type;
			// The three rarity types share one card-style display in the wheel item, while the
			// original type stays in ltData for AwardOpen and OnClickQuestion.
			if (type.Equals("rare") || type.Equals("common")  || type.Equals("epic"))
			{
				type = "card";
			}
			
			luckyItems[i].UpdateData(type, ltData.data[i].id, ltData.data[i].count);
		}

		UpdateBtnState();
	}


	/// <summary>
	/// Shows exactly one of the three buttons: normal while free draws remain, else ad when ad
	/// draws remain and an ad is loaded, else gray with the button disabled.
	/// </summary>
	public void UpdateBtnState()
	{
		btnGray.SetActive(false);
		btnNormal.SetActive(false);
		btnAD.SetActive(false);
		btn.enabled = true;
		if (ltData.cnt > 0)
		{
			btnNormal.SetActive(true);
		}else
		if (ltData.ad_cnt > 0 && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.luckyturntable))
		{
			btnAD.SetActive(true);
		}else
		{
			// The gray button gets the second label only when ad draws remain but no ad is ready,
			// so the player can tell an ad wait from having no draws left.
			txtGray.text = "明天\n再来";
			if (ltData.ad_cnt > 0){
				txtGray.text = "抽奖";
			}
			btn.enabled = false;
			btnGray.SetActive(true);
		}

		// The total includes both kinds of draws; for example cnt 1 and ad_cnt 3 reads 4/6.
		textCount.text = "今日可抽奖次数:" + (ltData.cnt + ltData.ad_cnt) + "/6";
	}

	public override void ShowAnimationComplete()
	{
		base.ShowAnimationComplete();
		Singleton<PopupManager>.Instance.CanHide = true;
	}
	
	public override void Hide()
	{
		// Closing is refused while the wheel spins, so TableRunCallBack and AwardOpen still find
		// the popup's objects active.
		if (isTabRun)
		{
			return;
		}
		base.Hide();
		
		// Refreshes the main screen's wheel indicator, since the draw counts may have changed.
		UIMain.Instance.UpdateLuckyturnTip();
	}
	
	public void ExcuseClose()
	{
		Hide();
	}

	/// <summary>
	/// A hidden popup ends its draw request unanswered, so the next showing may draw again.
	/// </summary>
	private void OnDisable()
	{
		isRequesting = false;
	}
	
	private void AddNewClickRecord()
	{
		PlayerPrefs.Save();
	}
	
	
	
	private void OnAdsFreeCoinCallbackFromServer(bool result)
	{
		Debug.LogError("OnAdsFreeCoinCallbackFromServer: " + result);


	}

	public void OnClickOk()
	{
		if (isTabRun || isRequesting)
		{
			return;
		}
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
		// The ad flag tells the server which pool to charge: 0 for a free draw, 1 after a watched
		// ad.
		Int32 ad = 0;
		
		if (ltData.cnt > 0)
		{
			ad = 0;
			isRequesting = true;
			selectObj.SetActive(false);
			StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestLuckyturntableGet(ltData.zpid,ad, callBackGetLottery));
		}else
		if (ltData.ad_cnt > 0 && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.luckyturntable))
		{
			
			// The request is deferred: OnVideoShowSucessCallback sends it with ad = 1 once the
			// video finishes.
			Singleton<AdsController>.Instance.SetAfterVideoAction(OnVideoShowSucessCallback);
			Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.luckyturntable);
			
		}
		else
		{
			return;
		}

		
	}

	public void OnVideoShowSucessCallback()
	{
		Int32 ad = 1;
		selectObj.SetActive(false);
		StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestLuckyturntableGet(ltData.zpid, ad,  callBackGetLottery));
		
		IDSEventLog.AdEvent("Ad_draw", AdStatus.finish, 0, 0);
	}

	
	public void callBackGetLottery(string retString)
	{
		// Cleared before any check, so an empty or failed reply still unlocks the draw button.
		isRequesting = false;
		if (String.IsNullOrEmpty(retString))
		{
			return;
		}
		
		Debug.Log("callBackGetLottery retString:" + retString);
		
		
		ltGetData = JsonMapper.ToObject<LtGetData>(retString);
		if (ltGetData.code == 0)
		{
			// Counts come from the server's reply rather than being decremented locally, so
			// UpdateBtnState in TableRunCallBack shows the server's view.
			ltData.cnt = ltGetData.cnt;
			ltData.ad_cnt = ltGetData.ad_cnt;

			isTabRun = true;
			// Three full turns plus 60 degrees per slot index, taken in the negative direction;
			// for example select 2 gives a target 1200 below the start value.
			tableRun.to = new Vector3(0, 0, tableRun.transform.localRotation.z - 1080 - ltGetData.select * 60);
			tableRun.PlayForward(false);

			// The award opens after a fixed 1.5 seconds, no matter how long the tween takes.
			Invoke("TableRunCallBack", 1.5f);
		}
		
	}

	public void TableRunCallBack()
	{
		isTabRun = false;
		selectObj.SetActive(true);
		UpdateBtnState();
		
		// AwardOpen reads ltGetData.select, so it has to run after a successful reply has set
		// ltGetData.
		AwardOpen();
	}

	
	
	/// <summary>
	/// Plain classes for JsonMapper; their field names have to match the keys in the server's JSON.
	/// </summary>
	public class LtItem
	{
		public string type;
		public Int32 id;
		public Int32 count;
		public Int32 probability;
	}

	public class LtData
	{
		/// <summary>
		/// Defaults to -1, so a reply without a code field is treated as a failure by the code == 0
		/// checks.
		/// </summary>
		public Int32 code = -1;
		
		public Int32 cnt;
		public Int32 ad_cnt;
		public Int32 zpid;
		public LtItem[] data;
	}

	public class LtGetItemData
	{
		public string type;
		public string val;
	}
	public class LtGetData
	{
		public Int32 code = -1;
		
		public Int32 cnt;
		public Int32 ad_cnt;
		public Int32 zpid;
		public Int32 select;
		/// <summary>
		/// The reward as the server applies it; its type picks whether AwardOpen or OnClickAwardGet
		/// passes it on to DatabaseHandler.
		/// </summary>
		public LtGetItemData change;
	}
	
	public void OnClickQuestion()
	{
		
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
		string text = string.Empty;
		string probability = string.Empty;
		
		// Builds two parallel columns, one line per slot: name with count, and probability. For
		// example a coins slot with count 100 and probability 20 adds the coins label followed by
		// x100, and 20%. An unknown type gives just " x" and the count.
		for (int i = 0; i < ltData.data.Length; i++)
		{
			string type = ltData.data[i].type;
			string temp = string.Empty;
			string temp2 = string.Empty;
			switch (type)
			{
			case "coins":
				temp = "金币";
				temp2 = ltData.data[i].probability.ToString() ;
				break;
			case "common":
			case "rare":
			case "epic":
				// Card slots show the unit's name, upper-cased, looked up by the slot id.
				temp = Singleton<GameSettings>.Instance.GetUnitData(ltData.data[i].id).unitName.ToUpper();
				break;
			case "gems":
				temp = "钻石";
				break;
			case "consumables":
				temp = "防御卡";
				break;
			}
			temp = temp + " x" + ltData.data[i].count;

			probability = probability + ltData.data[i].probability + "%\n";
			text = text + temp + "\n";
		}

		textObj.text = text;
		probabilityObj.text = probability;
		tipsObj.SetActive(true);
	}
	
	public void OnClickQuestionClose()
	{
		
		tipsObj.SetActive(false);
	}
	
	
	
	private ChestOpenPopup.CardData carddata;
	
	public void AwardOpen(){
		
		awardObj.SetActive(true);

		carddata = new ChestOpenPopup.CardData();
		// The award is rebuilt from the wheel slot at the winning index, not from the server's
		// change value; ltGetData.select must be a valid index into ltData.data.
		carddata.count = ltData.data[ltGetData.select].count;
		carddata.unitID = ltData.data[ltGetData.select].id;
		
		// A type that matches no case leaves cardType at the CardData default.
		switch (ltData.data[ltGetData.select].type)
		{
		case "coins":
			carddata.cardType = CardType.Coins;
			break;
		case "common":
			carddata.cardType = CardType.Common;
			break;
		case "rare":
			carddata.cardType = CardType.Rare;
			break;
		case "epic":
			carddata.cardType = CardType.Epic;
			break;
		case "gems":
			carddata.cardType = CardType.Gems;
			break;
		case "consumables":
			carddata.cardType = CardType.Consumable;
			break;
		}
		
		// Card rewards are pushed to DatabaseHandler as soon as the award opens; other types wait
		// for OnClickAwardGet.
		if (ltGetData.change.type == "common" || ltGetData.change.type == "rare" || ltGetData.change.type == "epic")
		{
			Dictionary<string,string> temp = new Dictionary<string,string>();
			temp.Add(ltGetData.change.type, ltGetData.change.val);
			Singleton<DatabaseHandler>.Instance.ProcessSimpleCardInfos(temp);
		}
		
		
		
		awardCard.SkipAnimation();
		awardCard.mrScript.Skip();
		awardCard.Init(carddata, false);
		
		// The double button is first reset to its active color and input, then grayed and disabled
		// when no double ad is loaded, so no state is carried over from an earlier award.
		Functions.SetColorRGB(objADBuy.GetComponent<Image>(), 0.819f, 0.29f, 0.149f);
		objADBuy.GetComponent<Button>().enabled = true;
		objADBuy.GetComponent<SimpleUIScale>().enabled = true;
		
		if (!Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.luckyturntableDouble))
		{
			Functions.SetColorRGB(objADBuy.GetComponent<Image>(), 0.5f, 0.5f, 0.5f);
			objADBuy.GetComponent<Button>().enabled = false;
			objADBuy.GetComponent<SimpleUIScale>().enabled = false;
		}
		else
		{
			IDSEventLog.AdEvent("Ad_drawreward_Double", AdStatus.start , 0, 0);
		}

	}
	public void OnClickAwardClose()
	{
	}
	
	public void OnClickAwardGet()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
		
		
		awardObj.SetActive(false);
		
		// Coins, gems and consumables are applied through ParsePlayerData here; cards were already
		// handled in AwardOpen.
		if (ltGetData.change.type == "coins" || ltGetData.change.type=="gems" || ltGetData.change.type=="consumables")
		{
			Dictionary<string,string> temp = new Dictionary<string,string>();
			temp.Add(ltGetData.change.type, ltGetData.change.val);
			Singleton<DatabaseHandler>.Instance.ParsePlayerData(temp);
			
			// Only coins and gems get the flying currency effect, which starts at flyPos.
			if (ltGetData.change.type == "coins")
			{
				Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.coins, flyPos.transform.position, Singleton<PopupManager>.Instance.transform, Singleton<PopupManager>.Instance.transform.gameObject.layer);
				
			}else
			if (ltGetData.change.type == "gems")
			{
				Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.gems, flyPos.transform.position, Singleton<PopupManager>.Instance.transform, Singleton<PopupManager>.Instance.transform.gameObject.layer);
				
			}
			
		}
			

	}

	public void OnClickAwardDouble()
	{
		// Does nothing when no double ad is loaded, matching the gray button state set by
		// AwardOpen.
		if (Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.luckyturntableDouble))
		{
			
			Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap, false, 1f);
			
			Singleton<AdsController>.Instance.SetAfterVideoAction(OnVideoShowSucessCallback_Double);
			Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.luckyturntableDouble);
		}
	}
	
	
	private void OnVideoShowSucessCallback_Double()
	{

		// Begin, prepare and commit run in that order to grant carddata once more through the
		// bonus manager.
		IDSBonusManager.Instance.BeginGetbonusTrans(IDSBonusID.ADSFreeCoin);
		
		
		List<ChestOpenPopup.CardData> award = new List<ChestOpenPopup.CardData>();
		award.Add(carddata);
		IDSBonusManager.Instance.PrepareBonus_ListCardData(award);
			
			
		IDSBonusManager.Instance.CommitGetBonusTrans(null);
		
		
		awardObj.SetActive(false);

		// The event's first number carries coins and its second carries gems; other rewards log
		// zeros.
		if (carddata.cardType == CardType.Coins)
		{
			IDSEventLog.AdEvent("Ad_drawreward_Double", AdStatus.finish , carddata.count, 0);
		}else
		if (carddata.cardType == CardType.Gems)
		{
			IDSEventLog.AdEvent("Ad_drawreward_Double", AdStatus.finish , 0, carddata.count);
		}else
		{
			IDSEventLog.AdEvent("Ad_drawreward_Double", AdStatus.finish , 0, 0);
		}
		
		
	}
	
}
