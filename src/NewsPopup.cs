/*
 * Shows news entries and mails in one scrolling list. Show clears the content, locks vertical
 * scrolling and starts RequestData, which merges the two lists by timestamp. It marks news as
 * viewed once, waits two frames, then scrolls to the top and unlocks scrolling. The instantiated
 * items are kept so reward collection results can find the item by its mail's reward id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class NewsPopup : PopupTemplate
{
	public ScrollRect newsScroll;
	public Transform newsContent;
	public Transform newsItemPrefab;
	public GameObject loading;

	private List<UINewsItem> instantiatedNews = new List<UINewsItem>();
	
	//=============================================================================================================================
	public override void Show()
	{
		base.Show();
		// Scrolling stays off until RequestData has built the list and set the position.
		Functions.RemoveAllChildren(newsContent, 2);
		newsScroll.vertical = false;

		StartCoroutine(RequestData());
	}
	//=============================================================================================================================
	private IEnumerator RequestData()
	{
		// Mails newer than each news entry are placed before it, so the combined list runs newest
		// first if both lists are sorted that way. Placed mails are removed from a local
		// copy of GameSettings.mails, so each mail is shown once.
		instantiatedNews.Clear();

		List<NewsData> mails = new List<NewsData>(Singleton<GameSettings>.Instance.mails);

		for(int i = 0; i < Singleton<GameSettings>.Instance.newsData.Count; i++)
		{
			for(int j = 0; j < mails.Count; j++)
			{
				if(mails[j].timestamp > Singleton<GameSettings>.Instance.newsData[i].timestamp)
				{
					InitNewsItem(mails[j]);
					mails.RemoveAt(j);
					// Steps back after a removal so the mail that moved into slot j is not
					// skipped. With mail timestamps 50 and 30 and one news entry at 40, 50 is
					// placed and removed, 30 stays, and the news follows.
					j--;
				}
			}

			InitNewsItem(Singleton<GameSettings>.Instance.newsData[i]);
		}

		// Leftover mails are not newer than any news entry, so they go at the end in their
		// existing order.
		for(int i = 0; i < mails.Count; i++)
		{
			InitNewsItem(mails[i]);
		}

		// The viewed flag, the save and the notification refresh happen only the first time this
		// list is opened after the flag is cleared.
		if(!Singleton<GameSettings>.Instance.saveData.newNewsViewed)
		{
			Singleton<GameSettings>.Instance.saveData.newNewsViewed = true;
			Singleton<GameSettings>.Instance.SaveAll();
			Singleton<CurrencyBar>.Instance.CheckNewsNotification();
		}

		
		// Waits two frames for the new items' layout before forcing a canvas update and moving the
		// scroll position.
		yield return null;
		yield return null;

		Canvas.ForceUpdateCanvases();

		// A normalized position of 1 is the top of a ScrollRect, where the newest items are.
		newsScroll.verticalNormalizedPosition = 1;
		newsScroll.verticalScrollbar.value = 1f;

		newsScroll.vertical = true;

		Canvas.ForceUpdateCanvases();
	}
	//=============================================================================================================================
	private void InitNewsItem(NewsData data)
	{
		Transform newsItem = Instantiate(newsItemPrefab);

		newsItem.SetParent(newsContent);
		// Scale is reset after reparenting, since keeping world position can change the local
		// scale under a scaled parent.
		newsItem.localScale = Vector3.one;

		
		UINewsItem newsItemClass = newsItem.GetComponent<UINewsItem>();
		newsItemClass.Init(data);
		
		instantiatedNews.Add(newsItemClass);
	}
	//=============================================================================================================================
	public void CollectMailReward(int mailID)
	{
		for(int i = 0; i < instantiatedNews.Count; i++)
		{
			NewsData data = instantiatedNews[i].MyNewsData;

			if(data.rewards.id == mailID)
			{
				Singleton<GameSettings>.Instance.mails.Remove(data);
				instantiatedNews[i].CollectRewardSuccess();
				break;
			}
		}
	}
	//=============================================================================================================================
	public void CollectFailed(int mailID)
	{
		for(int i = 0; i < instantiatedNews.Count; i++)
		{
			NewsData data = instantiatedNews[i].MyNewsData;

			if(data.rewards.id == mailID)
			{
				instantiatedNews[i].CollectRewardFailed();
				break;
			}
		}
	}
	//=============================================================================================================================
	public void ExecuteClose()
	{
		Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
		Hide();
	}
	//=============================================================================================================================
	public override void ShowAnimationComplete()
	{
		base.ShowAnimationComplete();
	}


}
