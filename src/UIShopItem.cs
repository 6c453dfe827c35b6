/*
 * Builds one shop card from a Purchaser.IAPProduct in one of three layouts: chests, which cost
 * gems or open free on a cooldown or after a rewarded video; coin packs, which cost gems except id
 * 100, which pays out after a rewarded ad and is capped per day; and gem packs, which are bought
 * with real money through Purchaser. Init must run first, because it sets the id, type, key, price
 * and the isFree and isFreeForVideo flags that OnBuyClicked branches on. In the free states the
 * buy button starts disabled, and a Timer component on the description text counts down. When the
 * Timer ends it calls FreeChestTimerExpired or FreeCoinTimerExpired, which enable the button
 * again. FreeChestCollected restarts the chest cooldown after a claim.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
 using I2.Loc;
using UnityEngine.Purchasing;

public class UIShopItem : MonoBehaviour
{
    /// <summary>
    /// Init overwrites this from item.type, and OnBuyClicked picks its purchase path and currency
    /// from it.
    /// </summary>
    public ShopItemType type = ShopItemType.chest;
    public Image product;
    public Image titleBG;
    
    //Ads
    public Image TitleBackBG;
    public GameObject AAImageGems;
    public GameObject AAImageCamera;
    public GameObject AAFreeCoinOverDescription;

    public RectTransform contentBG;

    public Text productTitle, price, priceSale, description;
    public Text coinsValue, gemsValue;
    public Text commonValue, rareValue, epicValue, consumablesValue;
    public Text timerValue;

    public GameObject saleGO;
    public GameObject contentCoinsGO, contentGemsGO, contentCommonGO, contentRareGO, contentEpicGO,contentConsumablesGO;
    public GameObject salePriceGO;
    public GameObject bestSellerGO;
    public GameObject specialOfferGO;
    public GameObject gemsIconGO;
    public GameObject timerGO;
    public GameObject cardsContentGO;
    public GameObject bgMidGO;
    public Transform currencyContent;

    public Image buyImage;
    public Button buy;
    public Text buyText;
    public SmoothShake buyShake;
    public ScalePulseUIObject buyPulse;

    public GameObject particlesCoins1, particlesCoins2, particlesCoins3, particlesCoins4;
    public GameObject particlesGems1, particlesGems2, particlesGems3, particlesGems4;
    /// <summary>
    /// Gray tint put on the buy button in every disabled state.
    /// </summary>
    private Color disabledButton = Color.gray;
    [Header("Resources")]
    public Color oldPrice;
    public Color diamondPrice, moneyPrice;
    public Color coinsHeaderColor, gemsHeaderColor, chestBuyColor, gemsBuyColor;
    public Sprite cameraIcon;

    /// <summary>
    /// id indexes chestData for chests and selects the pack for coins. priceValue is first parsed
    /// from item.price, and int.TryParse leaves it 0 on a non-integer string. Chest and coin cards
    /// then overwrite it with their gem cost, which OnBuyClicked compares with the player's gems
    /// and passes to the confirmation popup.
    /// </summary>
    private int id, priceValue;
    private string key;
    /// <summary>
    /// Init is the only place that sets this flag, and only to true. It marks a chest with
    /// gemsPrice 0 or the coin pack with id 100.
    /// </summary>
    private bool isFree;
    /// <summary>
    /// Set only for the chest whose id equals GameSettings.freeChestActiveType. OnBuyClicked then
    /// plays a rewarded video instead of charging gems.
    /// </summary>
    private bool isFreeForVideo;
    private Coroutine scrollRoutine;
    public Purchaser.IAPProduct Product;

    /// <summary>
    /// Two uses: the daily cap of free-coin ad claims, checked in checkFreeCoinButtonState, and the
    /// minutes of cooldown passed to DoNewTurn in OnBuyClicked.
    /// </summary>
    private const int const_MaxClickCount = 10;

    #region Properties

    public int Id
    {
        get { return id; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The defaults are cleared first, so each type branch only has to switch on the parts it uses.
    /// </summary>
    public void Init(Purchaser.IAPProduct item, ScrollRect parentSR)
    {
        Product = item;

        //Defaults
        saleGO.SetActive(false);
        contentCoinsGO.SetActive(false);
        contentGemsGO.SetActive(false);
        contentCommonGO.SetActive(false);
        contentRareGO.SetActive(false);
        contentEpicGO.SetActive(false);
        contentConsumablesGO.SetActive(false);

        bestSellerGO.SetActive(false);
        specialOfferGO.SetActive(false);
        gemsIconGO.SetActive(false);
        timerGO.SetActive(false);
        salePriceGO.SetActive(false);
        description.enabled = false;

        key = item.key;
        productTitle.text = item.productName.ToUpper();
        // Replace runs after ToUpper, so it only matches the uppercase suffix; "GEM PACK (FLING
        // FIGHTERS)" becomes "GEM PACK ".
        productTitle.text = productTitle.text.Replace("(FLING FIGHTERS)", string.Empty);

        // The uppercased title is used as a localization term. A non-empty translation replaces
        // it; otherwise the raw title stays.
        LocalizedString transTitle = productTitle.text;
        if (!string.IsNullOrEmpty(transTitle))
        {
            productTitle.text = transTitle;
        }

        description.text = item.description != null ? item.description.ToUpper() : string.Empty;

        price.text = item.price;
        int.TryParse(item.price, out priceValue);
        priceSale.text = item.price;

        if (item.bestSeller)
        {
            bestSellerGO.SetActive(true);
        }

        // A timed offer is shown only while its end time is still ahead of server time. The Timer
        // on timerGO is reused if present, so a second Init does not stack components. With
        // offerEndTime 1000 and ServerTime 400, it counts down 600.
        if (item.offerEndTime > TimeManager.Instance.ServerTime)
        {
            specialOfferGO.SetActive(true);
            timerGO.SetActive(true);
            Timer _timer = timerGO.GetComponent<Timer>() ? timerGO.GetComponent<Timer>() : timerGO.AddComponent<Timer>();
            _timer.Init(item.offerEndTime - TimeManager.Instance.ServerTime, timerValue, true, null, true);
        }

        id = item.id;
        type = item.type;

        if (item.type == ShopItemType.chest)
        {
            // The chest id must index chestData. Otherwise the card destroys itself, and the
            // return stops any further setup on it.
            if (GameSettings.Instance.chestData.Count <= 0 || id >= GameSettings.Instance.chestData.Count)
            {
                Destroy(gameObject);
                return;
            }

            ChestData data = GameSettings.Instance.chestData[id];

            // Free chests (gemsPrice 0) use sprite index 100, and the others use their id. A
            // non-negative item.imageRes overrides both.
            int imgResIndex = data.gemsPrice == 0 ? 100 : id;
            if (item.imageRes > -1)
            {
                imgResIndex = item.imageRes;
            }

            product.sprite = Resources.Load(Functions.GetRewardChestSpriteNameByIndex(imgResIndex), typeof(Sprite)) as Sprite;
            buyImage.color = chestBuyColor;

            int activeContentScreens = 0;
            if (data.coinsMin > 0)
            {
                contentCoinsGO.SetActive(true);
                // Coins are shown only when coinsMin is above 0. Gems, rare and epic are also
                // shown when only the max is set. A max of 0 shows the min alone; min 500 and max
                // 1000 give "500 - 1000" after currency formatting.
                coinsValue.text = Functions.FormatToCurrency(data.coinsMin) + (data.coinsMax > 0 ? " - " + Functions.FormatToCurrency(data.coinsMax) : string.Empty);
                activeContentScreens++;
            }

            if (data.gemsMin > 0 || data.gemsMax > 0)
            {
                contentGemsGO.SetActive(true);
                gemsValue.text = Functions.FormatToCurrency(data.gemsMin) + (data.gemsMax > 0 ? " - " + Functions.FormatToCurrency(data.gemsMax) : string.Empty);
                activeContentScreens++;
            }

            if (data.commonMin > 0)
            {
                contentCommonGO.SetActive(true);
                commonValue.text = data.commonMin + (data.commonMax > 0 ? " - " + data.commonMax : string.Empty);
                activeContentScreens++;
            }

            if (data.rareMin > 0 || data.rareMax > 0)
            {
                contentRareGO.SetActive(true);
                rareValue.text = data.rareMin + (data.rareMax > 0 ? " - " + data.rareMax : string.Empty);
                activeContentScreens++;
            }

            if (data.epicMin > 0 || data.epicMax > 0)
            {
                contentEpicGO.SetActive(true);
                epicValue.text = data.epicMin + (data.epicMax > 0 ? " - " + data.epicMax : string.Empty);
                activeContentScreens++;
            }
            
            // Chests are always priced in gems, so the store price set earlier is replaced with
            // data.gemsPrice.
            price.color = diamondPrice;
            price.text = Functions.FormatToCurrency(data.gemsPrice);
            priceValue = data.gemsPrice;

            gemsIconGO.SetActive(true);

            // The shake and pulse hint runs once, for chest data id 1, when the player has at
            // least 100 gems. Clearing ShakeShopFlag stops later cards from repeating it.
            if (data.id == 1 && GameSettings.Instance.ShakeShopFlag && GameSettings.Instance.playerData.gems >= 100)
            {
                buyShake.enabled = true;
                buyPulse.enabled = true;
                GameSettings.Instance.ShakeShopFlag = false;
            } else
            {
                buyShake.enabled = false;
                buyPulse.enabled = false;
            }

            // A zero gem price marks the free cooldown chest. The content lists are hidden, and
            // the description becomes the countdown and ready text.
            if (data.gemsPrice == 0) //free
            {
                isFree = true;

                price.text = ScriptLocalization.Get("freeTitle");
                price.color = Color.white;
                buyText.text = ScriptLocalization.Get("buttonOpen");

                description.gameObject.SetActive(true);
                description.enabled = true;
                description.fontSize = 70;
                description.resizeTextMaxSize = 70;
                description.rectTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x, 245);
                // The shift adds to the current position, so each Init call moves the description
                // up another 53 units.
                description.rectTransform.localPosition += new Vector3(0, 53, 0);

                bgMidGO.SetActive(false);
                cardsContentGO.SetActive(false);
                currencyContent.gameObject.SetActive(false);

                coinsValue.text = string.Empty;
                gemsValue.text = string.Empty;
                commonValue.text = string.Empty;
                rareValue.text = string.Empty;
                epicValue.text = string.Empty;

                int totalCooldownSeconds = GameSettings.Instance.areas[0].shieldTime;
                // Remaining cooldown equals updatedAtTime + shieldTime - ServerTime on areas[0].
                // With 1000 + 3600 - 2000, 2600 is left: the timer starts and the button stays
                // disabled until FreeChestTimerExpired. At 0 or below, or with no shieldTime, the
                // chest is ready at once.
                long remainingTime = GameSettings.Instance.areas[0].updatedAtTime + totalCooldownSeconds - TimeManager.Instance.ServerTime;

                if (totalCooldownSeconds > 0 && remainingTime > 0) //has cd -> Start countdown timer -> Expire -> going to FreeChestTimerExpired
                {
                    Timer _timer = description.GetComponent<Timer>() ? description.GetComponent<Timer>() : description.gameObject.AddComponent<Timer>();
                    _timer.Init((int)remainingTime, description, true, FreeChestTimerExpired);
                    buy.interactable = false;
                    buy.image.color = disabledButton;
                }
                else //out of cd
                {
                    FreeChestTimerExpired();
                }
            }
            else if (id == (int)GameSettings.Instance.freeChestActiveType && GameSettings.Instance.freeChestActiveType != ChestRarity.none) //free chest
            {
                isFreeForVideo = true;

                price.text = ScriptLocalization.Get("freeTitle");
                price.color = Color.white;
                buyText.text = ScriptLocalization.Get("buttonOpen");

                Color videoColor = new Color(0 / 255f, 138 / 255f, 255 / 255f);
                buyImage.color = videoColor;

                gemsIconGO.GetComponent<Image>().color = Color.white;
                // The gem image child is destroyed and replaced by a new 30x30 camera Image under
                // the same parent, so the price badge shows a video icon. TextTilt then tilts it.
                Destroy(gemsIconGO.transform.Find("Image_Gems").gameObject);

                GameObject cameraIconGo = new GameObject("cameraIconGo", typeof(Image));
                cameraIconGo.transform.SetParent(gemsIconGO.transform, false);
                Image cameraIconImage = cameraIconGo.GetComponent<Image>();
                cameraIconImage.color = new Color(5 / 255f, 155 / 255f, 156 / 255f);
                cameraIconImage.sprite = cameraIcon;
                cameraIconImage.SetNativeSize();
                RectTransform rt = cameraIconGo.GetComponent<RectTransform>();
                rt.sizeDelta = new Vector2(30, 30);
                cameraIconImage.preserveAspect = true;
                rt.anchoredPosition = new Vector2(2.2f, 5.5f);

                TextTilt tilt = cameraIconGo.AddComponent<TextTilt>();
                tilt.tiltAmount = -5.5f;
            }
        }
        else if (item.type == ShopItemType.coin)
        {
            // Coin and gem cards use a shorter content background of height 555.
            contentBG.sizeDelta = new Vector2(contentBG.sizeDelta.x, 555);

            int imgResIndex = item.id;
            if (item.imageRes > -1)
            {
                imgResIndex = item.imageRes;
            }

            product.sprite = Resources.Load("CoinsIAP_" + imgResIndex.ToString(), typeof(Sprite)) as Sprite;
            productTitle.color = coinsHeaderColor;
            buyImage.color = chestBuyColor;

            description.enabled = false;

            contentCoinsGO.SetActive(true);
            cardsContentGO.SetActive(false);
            // The scale is multiplied rather than set, so it grows by another 1.25 on each Init.
            currencyContent.localScale *= 1.25f;

            // The chained assignment puts the formatted coin reward in both texts. The description
            // stays disabled unless the id-100 branch below turns it on.
            coinsValue.text = description.text = Functions.FormatToCurrency(item.rewardCoins);

            price.color = diamondPrice;
            // Coin packs are paid for in gems, and item.rewardGems holds that cost here.
            // priceValue takes the same number for the affordability check in OnBuyClicked.
            price.text = Functions.FormatToCurrency(item.rewardGems);
            priceValue = item.rewardGems;
            gemsIconGO.SetActive(true);

            // Id 100 is the free ad-driven coin pack. Ids 0 and up scale the sprite and pick
            // a particle tier, with ids 3 and above sharing particlesCoins4.
            if (item.id == 100)
            {
                product.rectTransform.sizeDelta *= 0.7f;
                particlesCoins1.SetActive(true);
            }
            else if (item.id == 0)
            {
                product.rectTransform.sizeDelta *= 0.8f;
                particlesCoins1.SetActive(true);
            }
            else if (item.id == 1)
            {
                product.rectTransform.sizeDelta *= 1.1f;
                particlesCoins2.SetActive(true);
            }
            else if (item.id >= 2)
            {
                product.rectTransform.sizeDelta *= 1.1f;
                if (item.id == 2)
                {
                    particlesCoins3.SetActive(true);
                } else
                {
                    particlesCoins4.SetActive(true);
                }
            }

            // Id 100 is the ad-driven pack. checkFreeCoinButtonState settles the final button
            // state from the daily count, ad readiness and cooldown.
            if (item.id == 100)
            {
                isFree = true;

                price.text = ScriptLocalization.Get("freeTitle");
                price.color = Color.white;
                buyText.text = ScriptLocalization.Get("buttonOpen");

                //Ads
                description.gameObject.SetActive(true);
                description.enabled = true;
                description.fontSize = 60;
                description.resizeTextMaxSize = 70;
                description.rectTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x, 205);
                description.rectTransform.localPosition += new Vector3(0, 93, 0); 


                bgMidGO.SetActive(false);
                cardsContentGO.SetActive(false);
                currencyContent.gameObject.SetActive(true);

                // The plain number replaces the formatted value written above.
                coinsValue.text = item.rewardCoins.ToString();

                AAImageGems.SetActive(false);
                AAImageCamera.SetActive(true);
                gemsValue.text = string.Empty;
                commonValue.text = string.Empty;
                rareValue.text = string.Empty;
                epicValue.text = string.Empty;
                TitleBackBG.gameObject.SetActive(false);
                titleBG.gameObject.SetActive(false);

                checkFreeCoinButtonState();
            }
        }
        else if (item.type == ShopItemType.gem)
        {
            // Gem packs are real-money IAPs, so the price keeps the store string and uses
            // moneyPrice.
            contentBG.sizeDelta = new Vector2(contentBG.sizeDelta.x, 555);

            int imgResIndex = item.id;
            if (item.imageRes > -1)
            {
                imgResIndex = item.imageRes;
            }

            product.sprite = Resources.Load("GemsIAP_" + imgResIndex.ToString(), typeof(Sprite)) as Sprite;
            price.color = moneyPrice;

            // A bonus label appears only while a sale percent is set and the offer is still
            // running. The localized template gets the percent in place of {0}, and the card grows
            // to 600.
            if (item.salePercent > 0 && item.offerEndTime > TimeManager.Instance.ServerTime)
            {
                description.enabled = true;
                description.text = string.Format(ScriptLocalization.Get("shopIapBonus"), item.salePercent.ToString());
                contentBG.sizeDelta = new Vector2(contentBG.sizeDelta.x, 600);
            }

            // ColorBlock is a struct, so it is copied, changed and assigned back for the tint to
            // apply.
            ColorBlock buttColors = buy.colors;
            buttColors.normalColor = gemsBuyColor;
            buy.colors = buttColors;

            contentGemsGO.SetActive(true);
            cardsContentGO.SetActive(false);
            currencyContent.localScale *= 1.25f;

            gemsValue.text = Functions.FormatToCurrency(item.rewardGems);

            // Only ids 0 to 3 get particles. Ids 1 to 3 also enlarge the sprite; any other id
            // keeps its default size with no particles.
            if (item.id == 0)
            {
                particlesGems1.SetActive(true);
            }
            else if (item.id == 1)
            {
                product.rectTransform.sizeDelta *= 1.2f;
                particlesGems2.SetActive(true);
            }
            else if (item.id == 2)
            {
                product.rectTransform.sizeDelta *= 1.3f;
                particlesGems3.SetActive(true);
            }
            else if (item.id == 3)
            {
                product.rectTransform.sizeDelta *= 1.4f;
                particlesGems4.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The button has three outcomes. Under the daily cap with an ad ready, it is enabled once the
    /// cooldown reaches 0; while cooldown remains, it is disabled and a Timer calls
    /// FreeCoinTimerExpired, which runs this check again. With no ad ready, it is disabled and no
    /// timer is set. At the cap (10 or more clicks today), it is disabled and the over-limit note
    /// replaces the content.
    /// </summary>
    private void checkFreeCoinButtonState()
    {
        int currentCount = TodayCountManager.Instance.GetCurrentDateClickCount(IDSBonusID.ADSFreeCoin.ToString());
        Debug.LogError("clickCount:" + currentCount);

        if (currentCount < const_MaxClickCount)
        {
            currencyContent.gameObject.SetActive(true);

            if(Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.freeCoinInShop))
            {
                int remainSeconds = CountDownManager.Instance.GetLatestTriggerTimeTS(IDSBonusID.ADSFreeCoin.ToString());
                if (remainSeconds <= 0)
                {
                    //Collect Coin
                    description.gameObject.SetActive(false);
                    AAFreeCoinOverDescription.gameObject.SetActive(false);
                    buy.image.color = chestBuyColor;
                    buy.interactable = true;

                    // An ad start event is logged each time the button becomes collectable.
                    IDSEventLog.AdEvent("Ad_Shop_Coin", AdStatus.start, 0, 0);
                }
                else
                {
                    //Display countdown timer
                    description.gameObject.SetActive(true);
                    AAFreeCoinOverDescription.gameObject.SetActive(false);
                    buy.image.color = disabledButton;
                    buy.interactable = false;

                    Timer freeCoinTimer = description.GetComponent<Timer>() ? description.GetComponent<Timer>() : description.gameObject.AddComponent<Timer>();
                    freeCoinTimer.Init(remainSeconds, description, true, FreeCoinTimerExpired);
                }
            }
            else
            {
                description.gameObject.SetActive(false);
                currencyContent.gameObject.SetActive(true);
                AAFreeCoinOverDescription.gameObject.SetActive(false);
                Debug.LogError("AdsController.VideoReward.freeCoinInShop ads not avaible");
                buy.interactable = false;
                buy.image.color = disabledButton;
            }
        }
        else
        {
            buy.interactable = false;
            buy.image.color = disabledButton;
            description.gameObject.SetActive(false);
            currencyContent.gameObject.SetActive(false);
            AAFreeCoinOverDescription.gameObject.SetActive(true);
        }
    }

    private void FreeCoinTimerExpired()
    {
        checkFreeCoinButtonState();//recheck  as the count my be already change before countdown expired
    }
    /// <summary>
    /// Called directly from Init when there is no cooldown, or by the description Timer when it
    /// ends. It switches the text to the ready message and enables the button with shake and pulse.
    /// </summary>
    private void FreeChestTimerExpired()
    {
        description.text = ScriptLocalization.Get("freeChestReady");
        description.rectTransform.sizeDelta = new Vector2(description.rectTransform.sizeDelta.x, 245);
        description.fontSize = 60;
        description.resizeTextMaxSize = 60;

        buy.interactable = true;
        buy.image.color = chestBuyColor;
        buyShake.enabled = true;
        buyPulse.enabled = true;
    }

    /// <summary>
    /// On success, the cooldown is recomputed from areas[0] the same way Init does, and the button
    /// is disabled until FreeChestTimerExpired. On failure, the button is simply enabled again so
    /// the claim can be retried.
    /// </summary>
    public void FreeChestCollected(bool success)
    {
        if (success)
        {
            Timer _timer = description.GetComponent<Timer>() ? description.GetComponent<Timer>() : description.gameObject.AddComponent<Timer>();
            _timer.Init(GameSettings.Instance.areas[0].updatedAtTime + GameSettings.Instance.areas[0].shieldTime - TimeManager.Instance.ServerTime, description, true, FreeChestTimerExpired);

            buy.interactable = false;
            buy.image.color = disabledButton;
            buyShake.enabled = false; buyPulse.enabled = false;
            description.enabled = true;
            cardsContentGO.SetActive(false);
            currencyContent.gameObject.SetActive(false);
        }
        else
        {
            buy.interactable = true;
            buy.image.color = chestBuyColor;
        }
    }

    public void OnBuyClicked()
    {
        // Chests and coins are paid in gems, and gems in real money. iapType maps chest to 0, coin
        // to 1 and gem to 2 for the confirmation popup.
        Currency currency = (type == ShopItemType.chest || type == ShopItemType.coin) ? Currency.gems : Currency.euro; //euro is like gems real money currency
        int iapType = (type == ShopItemType.chest) ? 0 : type == ShopItemType.coin ? 1 : 2;

        if (type == ShopItemType.gem) //iap
        {
            // UI raycasts are switched off and the shop fader is shown before the store purchase
            // starts, so the shop takes no input during it.
            UIScreenController.Instance.raycaster.enabled = false;
            (UIScreenController.Instance.GetScreen(UIScreenType.Shop) as UIShop).iapFader.SetActive(true);

            GameSettings.Instance.isPurchasingIApp = true;
            Purchaser.Instance.BuyProductID(key);
        }
        else //gems
        {
            if (type == ShopItemType.coin)
            {
                // The click is counted and a 10-minute cooldown (TimeSpan of 0 hours, 10 minutes)
                // is started before the ad plays. The state refresh then disables the button at
                // once, and coins are requested only in the after-video callback.
                if (isFree && id == 100)
                {
                    Debug.LogError("Count + 1");
                    TodayCountManager.Instance.NewCurrentDateClick(IDSBonusID.ADSFreeCoin.ToString());
                    CountDownManager.Instance.DoNewTurn(IDSBonusID.ADSFreeCoin.ToString(), new TimeSpan(0, const_MaxClickCount, 0));
                    checkFreeCoinButtonState();//refresh inmediatly to diff with FreeCoinTimerExpired

                    Singleton<AdsController>.Instance.SetAfterVideoAction(OnFreeCoinVideoShowSucessCallback);
                    Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.freeCoinInShop);
                    return;
                }
                else if (priceValue > GameSettings.Instance.playerData.gems)
                {
                    AudioManager.Instance.PlayEffect(AudioMenu.Instance.noMoney);
                    (UIScreenController.Instance.GetScreen(UIScreenType.Shop) as UIShop).OnNavBarClicked(1);
                    TextMessage.Instance.ShowMessage(ScriptLocalization.Get("hintNoGems"));
                    return;
                }
            }
            // The free cooldown chest marks the shop's free-chest state and asks the server for
            // the reward. FreeChestCollected then handles the result.
            if (type == ShopItemType.chest && isFree) //chest free
            {
                (UIScreenController.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetFreeChestState(true);
                DatabaseHandler.Instance.SendChestRewardRequest(0, 0, 0, -1);
            }
            else if (type == ShopItemType.chest && isFreeForVideo) //on desiredScreen show video chest
            {
                Singleton<AdsController>.Instance.SetAfterVideoAction(FreeVideoChestCallback);
                Singleton<AdsController>.Instance.ShowRewardedAd(AdsController.VideoReward.freeChest);
                
                // The PlayerPrefs counter goes up when the ad is requested, not when it completes.
                int currentCount = PlayerPrefs.GetInt(FreeItemSpawner.Key_FreeChestCount, 0);
                ++currentCount;
                PlayerPrefs.SetInt(FreeItemSpawner.Key_FreeChestCount, currentCount);
                PlayerPrefs.Save();
            }
            else //on purchase dialog show ok
            {
                // The callback runs when the player confirms. It turns off buying on the shop's
                // items before sending the chest or coin request.
                PopupManager.Instance.ShowConfirmationPopup(productTitle.text, description.text, id, priceValue, currency, iapType, () =>
                {
                    (UIScreenController.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(false);
                    if (type == ShopItemType.chest)
                    {
                        if(NewTutorialManager.Instance.MainTutorialState==NewTutorialState.BuyChest && type == ShopItemType.chest)
                        NewTutorialManager.Instance.MainGuideStateFinish(NewTutorialState.BuyChest);
												
                        DatabaseHandler.Instance.SendChestRewardRequest(-1, 1, 2, id);
												
												IDSEventLogManager.instance.Shop("Box_buy", "3", id.ToString());
                    }
                    else if (type == ShopItemType.coin)
                    {
                        (UIScreenController.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetLastCoinsIDPurchase(id);
                        DatabaseHandler.Instance.SendBuyMoneyRequest(id);
                    }
                });
								// This event is logged when the popup opens, apart from the event
								// logged inside the confirm callback.
								IDSEventLogManager.instance.Shop("Box_buy", "2", id.ToString());
            }
        }
    }
    #endregion Methods

    #region AD-START
    /// <summary>
    /// The coin bonus is sent in begin, prepare and commit order as one transaction. The amount is
    /// the fixed 300 here, not the item's rewardCoins.
    /// </summary>
    private void OnFreeCoinVideoShowSucessCallback()
    {
        Debug.LogError("OnFreeCoinVideoShowSucessCallback, Request Add 300 Coin To Server");
        IDSBonusManager.Instance.BeginGetbonusTrans(IDSBonusID.ADSFreeCoin);
        IDSBonusManager.Instance.PrepareBonus_Coin(300);
        IDSBonusManager.Instance.CommitGetBonusTrans(OnAdsFreeCoinCallbackFromServer);

        IDSEventLog.AdEvent("Ad_Shop_Coin", AdStatus.finish, 300, 0);
    }

    /// <summary>
    /// The server result is only logged, and the button state is not changed here.
    /// </summary>
    private void OnAdsFreeCoinCallbackFromServer(bool result)
    {
        Debug.LogError("OnAdsFreeCoinCallbackFromServer: " + result);
    }
    #endregion AD-END

    #region AD-FreeVideoChest
    /// <summary>
    /// The chest is requested for this card's id. The screen then switches to the last screen and
    /// back to Shop.
    /// </summary>
    private void FreeVideoChestCallback()
    {
        DatabaseHandler.Instance.SendChestRewardRequest(-1, -1, 2, id);
        UIScreenController.Instance.SwitchToScreen(UIScreenController.Instance.lastScreen);
        UIScreenController.Instance.SwitchToScreen(UIScreenType.Shop);

        IDSEventLog.AdEvent("Ad_homepage_Box", AdStatus.finish, 0, 0);
    }
    #endregion
}
