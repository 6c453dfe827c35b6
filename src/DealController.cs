/*
 * Shows one limited-time deal banner at a time, either a one-time offer or a starter pack, and
 * counts down its remaining server time every frame. Banners are indexed in deals by enum value,
 * so OneTimeOffer uses slot 0 and StarterPack slot 1; None is never used as an index. A deal
 * closes when its time runs out or it is claimed, which also restores the menu bar's shop icon.
 */
using System;
using UnityEngine;

public class DealController : MonoBehaviour
{
	public DealRefs[] deals;
	
	private DealType activeDeal = DealType.None;
	
	public DealType ActiveDeal
	{
		get { return activeDeal; }
	}
	
	private void Awake()
	{
		for (int i = 0; i < deals.Length; ++i)
		{
			deals[i].SetContentActive(false);
			deals[i].showTween.ResetToStart();
		}
	}

	public void Show(DealType dealType)
	{
		// An active starter pack cannot be replaced, and repeating the active deal does nothing.
		if (activeDeal == DealType.StarterPack ||
		    dealType == activeDeal)
		{
			return;
		}

		switch (dealType)
		{
			case DealType.OneTimeOffer:
				// The offer popup opens only while its GameSettings flag is unset, and the flag is
				// set here. The banner below is shown either way.
				if(!Singleton<GameSettings>.Instance.showedOneTimeOfferAfterStart)
				{
					Singleton<GameSettings>.Instance.showedOneTimeOfferAfterStart = true;
					Singleton<PopupManager>.Instance.ShowOneTimeOfferPopup();
				}
				break;
		
			case DealType.StarterPack:
				if(!Singleton<GameSettings>.Instance.showedStarterPackAfterStart)
				{
					Singleton<GameSettings>.Instance.showedStarterPackAfterStart = true;
					Singleton<PopupManager>.Instance.ShowStarterpackOffer();
				}
				break;
		}

		if (activeDeal != DealType.None)
		{
			deals[(int)activeDeal].SetContentActive(false);
		}

		DealRefs dealRefs = deals[(int)dealType];
		
		dealRefs.SetContentActive(true);
		dealRefs.showTween.PlayForward(true);

		Singleton<Purchaser>.Instance.ReloadInApps();

		DealSaleData saleData = Singleton<GameSettings>.Instance.starterPackSaleData;
		int percent = 0;
		if(dealType == DealType.OneTimeOffer){
			percent = 50;
		} else {
			// The discount is the starter price's cut from the original, rounded up: 4.99 against
			// 9.99 gives 50.05, shown as 51%.
			percent = Mathf.CeilToInt((1f - ((float)Singleton<Purchaser>.Instance.starterPackIAP.priceDecimal / (float)Singleton<Purchaser>.Instance.starterPackOriginalIAP.priceDecimal)) * 100);
		}
		dealRefs.dealPercent.text = percent.ToString () + "%";

		activeDeal = dealType;
		Singleton<UIMenuBar>.Instance.shopIconGO.SetActive(false);
	}

	private void Update()
	{
		if (activeDeal == DealType.None)
		{
			return;
		}

		//update timer
		int time = GetRemainingTime(activeDeal);
		deals[(int)activeDeal].dealTimerText.text = Functions.FormatToTime(time, true, false, true);

		int timeSP = GetRemainingTime(DealType.StarterPack);

		if (activeDeal == DealType.StarterPack)
		{
			if (timeSP <= 0 || Singleton<GameSettings>.Instance.saveData.starterPackClaimed)
			{
				deals[(int)activeDeal].SetContentActive(false);
				activeDeal = DealType.None;

				Singleton<UIMenuBar>.Instance.shopIconGO.SetActive(true);
			}
		}

		int timeO = GetRemainingTime (DealType.OneTimeOffer);
		if (activeDeal == DealType.OneTimeOffer) {
			if (timeO <= 0 || Singleton<GameSettings>.Instance.saveData.oneTimeOfferClaimed) {
				deals [(int)activeDeal].SetContentActive (false);
				activeDeal = DealType.None;
				
				Singleton<UIMenuBar>.Instance.shopIconGO.SetActive(true);
			}
		}

		// While a deal is active, the shop notification is hidden every frame.
		if (Singleton<UIMenuBar>.Instance.shopNotification.activeSelf)
		{
			Singleton<UIMenuBar>.Instance.shopNotification.SetActive(false);
		}
	}

	public int GetRemainingTime(DealType dealType)
	{
		switch (dealType)
		{
			case DealType.StarterPack:
				// Remaining time is the offer start plus duration minus server time: an offer
				// started at 1000 with duration 3600 returns 2600 at 2000. Other types return -1.
				return Singleton<GameSettings>.Instance.saveData.starterPackOfferTime + Singleton<GameSettings>.Instance.starterPackSaleData.duration - Singleton<TimeManager>.Instance.ServerTime;
			case DealType.OneTimeOffer:
				return Singleton<GameSettings>.Instance.saveData.oneTimeOfferTime + Singleton<GameSettings>.Instance.oneTimeOfferData.duration - Singleton<TimeManager>.Instance.ServerTime;
		}

		return -1;
	}

	public enum DealType
	{
		OneTimeOffer,
		StarterPack,
		None
	}

	[Serializable]
	public struct DealRefs
	{
		public GameObject content;
		public TweenPosition showTween;
		public UnityEngine.UI.Text dealTimerText;
		public UnityEngine.UI.Text dealPercent;

		public void SetContentActive(bool active)
		{
			content.SetActive(active);
		}
	}
}
