/*
 * Fills one news entry from a NewsData item and handles collecting its reward. Init sets texts and
 * colors, picks the normal or YouTube background, and shows each reward part present. It also
 * starts an image download into the plain or YouTube image slot. CollectReward blocks popup hiding
 * and starts a server request by id. CollectRewardSuccess or CollectRewardFailed then restores
 * hiding and plays currency effects or re-enables the button.
 */
using UnityEngine;

public class UINewsItem : MonoBehaviour
{
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Text date;
    public UnityEngine.UI.Text description;
    public UnityEngine.UI.Image image;
    public UnityEngine.UI.Image header;
    public GameObject imageParent;
    public UnityEngine.UI.HorizontalLayoutGroup descriptionGroup;
    public UnityEngine.UI.LayoutElement descriptionLayout;
    /// <summary>
    /// Minimum description height, applied only when a non-YouTube item has an image.
    /// </summary>
    public float minDescriptionHeightWithImage = 138f;
    public Color[] headerColors;
    public Color[] headerTextColors;
    public GameObject normalBG;
    public GameObject youtubeBG;
    public UnityEngine.UI.Image youtubeImage;

    bool isYoutubeNews = false;

    [Header("Rewards refs")]
    public GameObject rewardsBG;
    public GameObject rewardChest;
    public GameObject rewardCoins;
    public GameObject rewardGems;
    public GameObject rewardKeys;
    public UnityEngine.UI.Button collectRewards;
    public UnityEngine.UI.Image rewardChestImage;

    public UnityEngine.UI.Text coins;
    public UnityEngine.UI.Text gems;
    public UnityEngine.UI.Text keys;

    int id;
    NewsData myNewsData;


    /// <summary>
    /// The item is kept, so the YouTube link and the reward amounts can be read later.
    /// </summary>
    public void Init(NewsData item)
    {
        myNewsData = item;
        id = item.id;
        title.text = item.title;
        date.text = Functions.ConvertDateTimeToDate(item.date);
        description.text = item.text;

        // A non-empty youtube string marks the item as YouTube news, which switches the background
        // and the image target below.
        if (item.youtube != null && item.youtube.Length > 0)
        {
            isYoutubeNews = true;
        }

        if (isYoutubeNews)
        {
            normalBG.SetActive(false);
            youtubeBG.SetActive(true);
        }
        else
        {
            normalBG.SetActive(true);
            youtubeBG.SetActive(false);
        }

        // A reward id above 0 shows the reward block and replaces the date with the calendar date
        // of the Unix timestamp. Reward parts are only switched on here, never off.
        if (item.rewards.id > 0)
        {
            date.text = Functions.ConvertDateTimeToDate(Functions.UnixTimeStampToDateTime(item.timestamp).Date.ToString());
            rewardsBG.SetActive(true);
            if (item.rewards.rewardChest > -1)
            {
                rewardChest.SetActive(true);
                // The chest index is clamped to 0 to 3 before the sprite lookup. For example, 7
                // loads sprite index 3.
                rewardChestImage.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(Mathf.Clamp(item.rewards.rewardChest, 0, 3)), typeof(Sprite)) as Sprite;
            }
            if (item.rewards.rewardCoins > 0)
            {
                rewardCoins.SetActive(true);
                coins.text = Functions.FormatToCurrency(item.rewards.rewardCoins);
            }
            if (item.rewards.rewardGems > 0)
            {
                rewardGems.SetActive(true);
                gems.text = Functions.FormatToCurrency(item.rewards.rewardGems);
            }
            if (item.rewards.rewardKeys > 0)
            {
                rewardKeys.SetActive(true);
                keys.text = Functions.FormatToCurrency(item.rewards.rewardKeys);
            }
        }
        else
        {
            rewardsBG.SetActive(false);
        }

        // An invalid headerColor falls back to index 0. headerTextColors must have an entry at
        // every index that is valid in headerColors.
        if (Functions.IsIndexValid(headerColors, item.headerColor))
        {
            header.color = headerColors[item.headerColor];
            title.color = headerTextColors[item.headerColor];
            date.color = headerTextColors[item.headerColor];
        }
        else
        {
            header.color = headerColors[0];
            title.color = headerTextColors[0];
            date.color = headerTextColors[0];
        }

        // The image stays hidden until the download assigns it. An empty or null path hides the
        // whole image area instead.
        image.enabled = false;
        if (item.imagePath == null || item.imagePath.Length == 0)
        {
            imageParent.SetActive(false);
        }
        else
        {
            if (isYoutubeNews)
            {
                StartCoroutine(WebDataDownloader.AssignPicture(youtubeImage, item.imagePath, item.imageSize, item.imageSize, true));
            }
            else
            {
                descriptionLayout.minHeight = minDescriptionHeightWithImage;
                StartCoroutine(WebDataDownloader.AssignPicture(image, item.imagePath, item.imageSize, item.imageSize, false));
            }
        }
    }

    public void ShowYoutubeVideo()
    {
        if (isYoutubeNews)
        {
            Application.OpenURL(myNewsData.youtube);
        }
    }

    /// <summary>
    /// Popup hiding and the button stay blocked until CollectRewardSuccess or CollectRewardFailed
    /// runs. The request is identified by the item's id.
    /// </summary>
    public void CollectReward()
    {
        Singleton<PopupManager>.Instance.CanHide = false;
        collectRewards.interactable = false;
        StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestMailReward(id));
    }

    /// <summary>
    /// Each positive currency pauses its counter update for 1.2 seconds and plays a fly effect from
    /// its reward element. A chest reward also closes the current popup.
    /// </summary>
    public void CollectRewardSuccess()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        if (myNewsData.rewards.rewardCoins > 0)
        {
            Singleton<CurrencyBar>.Instance.PauseCoinsUpdate(1.2f);
            Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.coins, rewardCoins.transform.position, transform, gameObject.layer);
        }
        if (myNewsData.rewards.rewardGems > 0)
        {
            Singleton<CurrencyBar>.Instance.PauseGemsUpdate(1.2f);
            Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.gems, rewardGems.transform.position, transform, gameObject.layer);
        }
        if (myNewsData.rewards.rewardKeys > 0)
        {
            Singleton<CurrencyBar>.Instance.PauseKeysUpdate(1.2f);
            Singleton<CurrencyBar>.Instance.MakeCurrencyEffect(Currency.keys, rewardKeys.transform.position, transform, gameObject.layer);
        }
        if (myNewsData.rewards.rewardChest > -1)
        {
            Singleton<PopupManager>.Instance.CanHide = true;
            Singleton<PopupManager>.Instance.HideActualPopupByTappingElsewhere();
        }
    }

    /// <summary>
    /// Restores popup hiding and re-enables the button, so the player can try again.
    /// </summary>
    public void CollectRewardFailed()
    {
        Singleton<PopupManager>.Instance.CanHide = true;
        collectRewards.interactable = true;
    }

    public NewsData MyNewsData { get { return myNewsData; } }
}
