/*
 * Sets up one reward cell in the daily rewards list, either gems (type 0) or coins (any other
 * type), with its sprite and amount. The cell compares its own index with currentIndex: earlier
 * days show as collected, the current day gets an active yellow button wired to the given action,
 * and later days show a grey, disabled button.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardItem : MonoBehaviour {
	public Text gemText;
	public GameObject weekRewardGo;
	public Button gemButton;
	public Image buttonImage;
	/// <summary>
	/// The collected button.
	/// </summary>
	public GameObject collectedButton;
	public Image rewardSprite;
	public Sprite[] gemsSprite;
	public Sprite[] coinsSprite;
	public Text countText;

	// Use this for initialization
	void Start ()
	{
	
	}

	/// <summary>
	/// index picks the sprite from gemsSprite or coinsSprite and must be within that array; the
	/// reward text puts count inside a red rich-text colour tag.
	/// </summary>
	public void Init(int type, int index, int count, int currentIndex, UnityEngine.Events.UnityAction buttonAction)
	{
		collectedButton.SetActive (false);
		if (type == 0) {
			gemText.text = "观看广告可获得<color=#ff0000ff>" + count.ToString() + "</color>钻石奖励";
			rewardSprite.sprite = gemsSprite [index];
			countText.text = "X" + count.ToString();
			if (currentIndex > index)
			{
				collectedButton.SetActive(true);
				gemButton.gameObject.SetActive(false);
			}
			else if (currentIndex == index)
			{
				gemButton.interactable = true;
				// The current day's button transform is published on DailyRewardsPopup, separately
				// for gems and coins, so other code can find the active button.
				DailyRewardsPopup.pClickGOTrans_Gems = gemButton.transform;
				buttonImage.color = new Color(254f/255f, 217f/255f, 0f/255f);
				if (buttonAction != null)
				{
					// The listener is added only on the current day's cell, and only when an
					// action is given.
					gemButton.onClick.AddListener(buttonAction);
				}
			}
			else
			{
				buttonImage.color = new Color(145f/255f, 145f/255f, 145f/255f);
				gemButton.interactable = false;
			}
		} else {
			gemText.text = "观看广告可获得<color=#ff0000ff>" + count.ToString() + "</color>金币奖励";
			rewardSprite.sprite = coinsSprite [index];
			countText.text = "X" + count.ToString();
			if (currentIndex > index)
			{
				collectedButton.SetActive(true);
				gemButton.gameObject.SetActive(false);

			}
			else if (currentIndex == index)
			{
				gemButton.interactable = true;
				DailyRewardsPopup.pClickGOTrans_Coins = gemButton.transform;
				buttonImage.color = new Color(254f/255f, 217f/255f, 0f/255f);
				if (buttonAction != null)
				{
					gemButton.onClick.AddListener(buttonAction);
				}
			}
			else
			{
				buttonImage.color = new Color(145f/255f, 145f/255f, 145f/255f);
				gemButton.interactable = false;
			}
		}
	}

	public void onCollect()
	{

	}
}
