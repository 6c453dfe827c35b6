/*
 * Drives one character's detail panel. Init fills the stat labels, the progress bars, the
 * next-level preview and the card progress from a UnitData. It then calls UpdateCombo and
 * UpdateBuyOrUpgradeState to draw the two combo slots and to choose between the upgrade panel and
 * the buy panel. Buying goes through a confirmation popup whose callback sends an exchange
 * request, and a successful reply refreshes the parent screen. Upgrading runs a coroutine that
 * waits for the server, may re-run Init with fresh data, and sends analytics. A stored coroutine
 * handle blocks a new upgrade request while one is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Serialization;

using UnityEngine.Events;
using UnityStandardAssets.ImageEffects;
using I2.Loc;


public class CharacterProperty : MonoBehaviour {
    [Header("BaseProperty")]
    public Text textLevel;
    public Text usShieldText;
    public Text usHealthValue;
    public Text usAttackValue;
    public Text usSpeedValue;
    public Text usToLevelValue;
    public Text usToLevelCoins;
    public Text textSpeedValue;
    public GameObject updatObj;
    public GameObject fullLevel;
    public GameObject notEnoughContainer;
    public GameObject updateBtn;
    /// <summary>
    /// Stat bars whose widths Init sets from the current level's stats.
    /// </summary>
    public RectTransform usHealthProgress;
    public RectTransform usAttackProgress;
    public RectTransform usSpeedProgress;

    [Header("Update")]
    public Text ussCardsValue;
    public RectTransform ussCardsProgress;
    public Image ussCardsProgressImage;
    public Image ussCardsButtonImage;
    public Image ussCardsButtonInnerImage;
    public Image ussUpdateBtnImage;
    public Button ussUpdateBtn;
    public GameObject ussNoCard;
    public GameObject ussNoCardText;

    [Header("Combo")]
    public GameObject usCombo1LockGO;
    public GameObject usCombo2LockGO;
    public Button usCombo1;
    public Button usCombo2;
    public Button usCombo1Select;
    public Button usCombo2Select;
    public Image usCombo1SelectObj;
    public Image usCombo2SelectObj;
    public Image usCombo1Bg;
    public Image usCombo2Bg;
    public Text usCombo1NameText;
    public Text usCombo2NameText;
    public Image usCombo1BadgeBGImage;
    public Image usCombo1BadgeImage;
    public Text usCombo1StateText;
    public Text usCombo1LockText;
    public Image usCombo2BadgeBGImage;
    public Image usCombo2BadgeImage;
    public Text usCombo2StateText;
    public Text usCombo2LockText;

    [Header("Buy")]
    public GameObject BuyObj;
    public Button CoinBuyObj;
    public Button ADTryObj;
    public GameObject lockGOCoin;
    public GameObject lockGOGem;
    public Text LockGoText;

    [Header("Data")]
    public UnitData unitData;

    public CharactersScreen parentScreen;
    public GameObject GOTips;
    /// <summary>
    /// Holds the running upgrade coroutine. Upgrade starts a new one only while this is null, and
    /// IE_CheckRequestUpgrade clears it at its end, so repeated taps don't send overlapping
    /// requests.
    /// </summary>
    private Coroutine requestUpgradeCoroutine;


    /// <summary>
    /// Must run before the other members, since they all read unitData and parentScreen. Re-running
    /// it redraws the panel, which is how IE_CheckRequestUpgrade refreshes it after a server
    /// upgrade.
    /// </summary>
    public void Init(UnitData data, CharactersScreen screen) {
        parentScreen = screen;
        unitData = data;

        int itemsCount = unitData.levelData.Count;

        // Shows Level against the number of level rows, e.g. 3/10.
        textLevel.text = unitData.Level.ToString() + "/" + itemsCount.ToString();
        UnitLevelData currentLevel = unitData.GetLevelData(unitData.levelData.Count);
        // The shield duration in seconds is shown as minutes:seconds with two digits each, e.g. 95
        // s gives 01:35. TimeSpan.Minutes drops whole hours, so 3700 s shows 01:40.
        usShieldText.text = TimeSpan.FromSeconds(unitData.GetCurrentLevelData().shieldDuration).Minutes.ToString("00") + ":" + 
                            TimeSpan.FromSeconds(unitData.GetCurrentLevelData().shieldDuration).Seconds.ToString("00");
        // Damage and health are shown ×10. These first values carry no next-level suffix; below
        // max level the else branch overwrites them with the suffixed form.
        usAttackValue.text = (unitData.GetCurrentLevelData().damage * 10).ToString();
        usHealthValue.text = (unitData.GetCurrentLevelData().health * 10).ToString();
        usSpeedValue.text = unitData.GetCurrentLevelData().firerate.ToString();

        // Each bar's width runs from 24 when empty to 450 when full: 24 plus 426 times the stat's
        // fraction of its cap, clamped at 1 from above only. Health is measured against 2000 and
        // damage against 1000, after the same ×10 scaling as the labels.
        Vector2 size = usHealthProgress.sizeDelta;
        float size_progress = unitData.GetCurrentLevelData().health * 10 / 2000;
        if (size_progress > 1) size_progress = 1;
        size.x = 24 + 426 * size_progress;
        usHealthProgress.sizeDelta = size;

        size_progress = unitData.GetCurrentLevelData().damage * 10 / 1000;
        if (size_progress > 1) size_progress = 1;
        size.x = 24 + 426 * size_progress;
        usAttackProgress.sizeDelta = size;

        // Fire rate is compared with 4, e.g. 2.0 gives 0.5 and a width of 24 + 213 = 237.
        size_progress = unitData.GetCurrentLevelData().firerate / 4.0f ;
        if (size_progress > 1) size_progress = 1;
        size.x = 24 + 426 * size_progress ;
        usSpeedProgress.sizeDelta = size;

        // Level is 1-based and itemsCount is the number of level rows, so reaching the count means
        // no next row exists and the upgrade controls are hidden.
        if (unitData.Level >= itemsCount) {
            fullLevel.SetActive(true);
            notEnoughContainer.SetActive(false);
            updateBtn.SetActive(false);
        }
        else {
            fullLevel.SetActive(false);
            notEnoughContainer.SetActive(true);
            updateBtn.SetActive(true);
            UnitLevelData nextLevel = unitData.GetNextLevelData();
            {
                UnitLevelData currentLevelData = unitData.GetCurrentLevelData();
                string format = "0.#";
                string hexClrForZpositiveValue = Functions.ColorToHexString(Color.green);
                {
                    // Each label shows the current value and, only when the next level raises it,
                    // a green rich-text "+delta". For example, damage going from 5 to 6 shows 50
                    // followed by a green +10; a drop or no change leaves the bare value.
                    usAttackValue.text = (currentLevelData.damage * 10).ToString(format) + ((nextLevel.damage - currentLevelData.damage) > 0 ? "<color=" + hexClrForZpositiveValue + ">+" + ((nextLevel.damage - currentLevelData.damage) * 10).ToString(format) + "</color>" : string.Empty);
                    usHealthValue.text = (currentLevelData.health * 10).ToString(format) + ((nextLevel.health - currentLevelData.health) > 0 ? "<color=" + hexClrForZpositiveValue + ">+" + ((nextLevel.health - currentLevelData.health) * 10).ToString(format) + "</color>" : string.Empty);
                    usSpeedValue.text = currentLevelData.firerate.ToString("0.##") + ((nextLevel.firerate - currentLevelData.firerate) > 0 ? "<color=" + hexClrForZpositiveValue + ">+" + (nextLevel.firerate - currentLevelData.firerate).ToString("0.##") + "</color>" : string.Empty);
                }

                // Label for the level reached by upgrading (Level + 1), followed by the next
                // level's coin price.
                usToLevelValue.text = "升至" + (unitData.Level + 1).ToString() + "级";
                usToLevelCoins.text = "x" + nextLevel.coinsPrice.ToString();


                ussCardsValue.text = unitData.cards + "/" + nextLevel.requiredCards.ToString();
                // Card fraction clamped to 0..1, e.g. 7 of 10 cards gives 0.7 while 12 of 10 gives
                // 1, so a full bar means there are enough cards.
                float progress = Mathf.Clamp(unitData.cards / ((float)nextLevel.requiredCards), 0, 1);
                UpdateCardsProgress(progress);

                ussNoCard.SetActive(false);
                // Only a bar at or near full enables the upgrade button and colors it; otherwise
                // the button is greyed and disabled and the no-card markers show.
                if (progress > 0.999f) {
                    ussUpdateBtnImage.color = new Color(236 / 255.0f, 16 / 255.0f, 130 / 255.0f);
                    ussUpdateBtn.enabled = true;
                }
                else {
                    if (progress < 0.999f) {
                        ussNoCard.SetActive(true);
                        ussNoCardText.SetActive(true);
                    }
                    ussUpdateBtnImage.color = new Color(0.5f, 0.5f, 0.5f);
                    ussUpdateBtn.enabled = false;
                }
            }
        }
        // Order matters: UpdateBuyOrUpgradeState runs after the card section and hides
        // ussNoCardText for units the player doesn't own, overriding what was set above.
        UpdateCombo();
        UpdateBuyOrUpgradeState();


        // The tip marker shows when the owned cards meet the next level's requirement; this check
        // sits outside the max-level branch.
        if (unitData.cards >= unitData.GetNextLevelData().requiredCards) {
            GOTips.SetActive(true);
        }
        else {
            GOTips.SetActive(false);
        }
    }

    /// <summary>
    /// Chooses the upgrade panel for owned units and the buy panel otherwise. For the buy panel it
    /// looks up the price in CharacterManager.charDataList by uniqueID.
    /// </summary>
    private void UpdateBuyOrUpgradeState()
    {
        UnitData[] unitDatas = Singleton<GameSettings>.Instance.unitsData;
        SL_Unit[] sL_Unit = Singleton<GameSettings>.Instance.saveData.units;

        bool trueHaveData = Singleton<GameSettings>.Instance.HadUnitybyID(unitData.uniqueID);
        if (trueHaveData)
        {
            updatObj.SetActive(true);
            BuyObj.SetActive(false);
        }
        else
        {
            ussNoCardText.SetActive(false);
            updatObj.SetActive(false);
            BuyObj.SetActive(true);
            ADTryObj.gameObject.SetActive(false);

            // CharacterManager is initialized lazily; if it is still not initialized afterwards,
            // no price is set.
            if (!CharacterManager.instance().isInited)
            {
                CharacterManager.instance().Init();
            }


            if (CharacterManager.instance().isInited)
            {
                CharacterManager.CharData charD;
                CharacterManager.charDataList.TryGetValue(unitData.uniqueID, out charD);

                // With no entry for this unit, setPrice is skipped and the price label and buy
                // button keep whatever an earlier call set.
                if (charD != null)
                {
                    setPrice(charD.currencyType, charD.price);
                }

            }
        }

    }

    /// <summary>
    /// Type 1 shows the coin icon and any other value shows the gem icon. Listeners are cleared
    /// before adding, so repeated Init calls leave a single handler, which captures this price and
    /// type.
    /// </summary>
    private void setPrice(int type,int price)
    {
        if (type == 1)
        {
            lockGOCoin.SetActive(true);
            lockGOGem.SetActive(false);
        }
        else
        {
            lockGOCoin.SetActive(false);
            lockGOGem.SetActive(true);
        }
        LockGoText.text = "x" + price;

        CoinBuyObj.onClick.RemoveAllListeners();
        CoinBuyObj.onClick.AddListener(() => {
            ShowUnlockBuy(price, type);
        });

    }

    /// <summary>
    /// Checks the balance for currency type 1 (coins) or 2 (gems); any other type skips the check
    /// and goes straight to the popup. The purchase itself happens only in the popup's confirm
    /// callback.
    /// </summary>
    private void ShowUnlockBuy(int price, int currencyType)
    {
        Currency currency = Currency.coins;

        if (currencyType == 1)
        {
            currency = Currency.coins;
            if (Singleton<GameSettings>.Instance.playerData.coins < price)
            {
                Debug.LogError("not enought currency ");
                // When short of currency, a free-gems popup is offered only if today's failure
                // count is under its cap and a rewarded ad is ready. The no-currency message and
                // the return happen either way.
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailCoinsCount) < FreeItemSpawner.maxFailCoinsCount
                    &&   Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(4);
                }
                //No Coins
                Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintNoCoins"));
                return;
            }
        }
        else if (currencyType == 2)
        {
            currency = Currency.gems;
            if (Singleton<GameSettings>.Instance.playerData.gems < price)
            {
                Debug.LogError("not enought currency ");
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount
                    && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(3);
                }
                //No Gems
                Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintNoGems"));
                return;
            }
        }

        // The callback builds the exchange request: eid, the price placed under coins or gems with
        // the other set to 0, and one card of this unit keyed by rarity. The reply arrives in
        // OnExchangeCallbackFromServer.
        Singleton<PopupManager>.Instance.ShowBuyCharacterPopup(string.Empty, string.Empty, unitData.uniqueID, price, parentScreen.models[0], currencyType, () => {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("eid", "1");

            if (currencyType == 1)
            {
                dict.Add("coins", price.ToString());
                dict.Add("gems", "0");
            }
            else
            {
                dict.Add("coins", "0");
                dict.Add("gems", price.ToString());
            }


            PrepareBonus_Cards(unitData.unitRarity, unitData.uniqueID, 1, dict);

            Singleton<DatabaseHandler>.Instance.RequestExchangeCard(dict, OnExchangeCallbackFromServer);
        });
        // This shop event is logged when the popup opens, before the player confirms.
        IDSEventLogManager.instance.Shop("Role_buy", "2", unitData.uniqueID.ToString());
    }

    /// <summary>
    /// On success the parent screen reloads its cards and character info; a failure changes nothing
    /// here.
    /// </summary>
    void OnExchangeCallbackFromServer(bool result)
    {
        if (result)
        {
            parentScreen.ShowCards(false);
            parentScreen.UpdateCharacterInfo();
        }
        else
        {
        }
    }


    /// <summary>
    /// Adds one entry keyed by rarity name, with the value "id-count", e.g. card 12 with count 1
    /// gives "12-1". Rarities other than these three leave the key as string.Empty. Dictionary.Add
    /// throws if the key already exists, so each key can appear only once per request.
    /// </summary>
    public void PrepareBonus_Cards(Rarity rarity, int cardId, int cardCount, Dictionary<string, string> param)
    {
        string key = string.Empty;
        switch (rarity)
        {
            case Rarity.Common: key = "common"; break;
            case Rarity.Epic: key = "epic"; break;
            case Rarity.Rare: key = "rare"; break;
        }
        string v = cardId + "-" + cardCount;
        param.Add(key, v);
    }

    /// <summary>
    /// Rewires both combo buttons and their select buttons to ButtonSelectUltimate and highlights
    /// the selected slot. It also writes each combo's stats with a next-level preview, and greys
    /// out and labels combos that are still locked at the current level.
    /// </summary>
    public void UpdateCombo() {
        usCombo1.onClick.RemoveAllListeners();
        usCombo2.onClick.RemoveAllListeners();
        usCombo1.onClick.AddListener(()=> { ButtonSelectUltimate(0); });
        usCombo2.onClick.AddListener(()=> { ButtonSelectUltimate(1); });


        usCombo1Select.onClick.RemoveAllListeners();
        usCombo2Select.onClick.RemoveAllListeners();
        usCombo1Select.onClick.AddListener(() => { ButtonSelectUltimate(0); });
        usCombo2Select.onClick.AddListener(() => { ButtonSelectUltimate(1); });


        // Both markers are hidden first. A SelectedCombo other than 0 or 1 leaves both hidden and
        // the colors as they were.
        usCombo1SelectObj.gameObject.SetActive(false);
        usCombo2SelectObj.gameObject.SetActive(false);

        if (unitData.SelectedCombo == 0) {
            usCombo1SelectObj.gameObject.SetActive(true);

            usCombo1Bg.color = new Color(177 / 255.0f, 206/255.0f, 196 / 255.0f);
            usCombo2Bg.color = new Color(81/255.0f, 108 / 255.0f, 93 / 255.0f);

            usCombo1StateText.color = new Color(98 / 255.0f, 98 / 255.0f, 98 / 255.0f);
            usCombo2StateText.color = new Color(240 / 255.0f, 1, 240 / 255.0f);

            usCombo1NameText.color = new Color(74 / 255.0f, 119 / 255.0f, 113 / 255.0f);
            usCombo2NameText.color = Color.white;
        }
        if (unitData.SelectedCombo == 1) {
            usCombo2SelectObj.gameObject.SetActive(true);

            usCombo2Bg.color = new Color(177 / 255.0f, 206 / 255.0f, 196 / 255.0f);
            usCombo1Bg.color = new Color(81 / 255.0f, 108 / 255.0f, 93 / 255.0f);

            usCombo2StateText.color = new Color(98 / 255.0f, 98 / 255.0f, 98 / 255.0f);
            usCombo1StateText.color = new Color(240 / 255.0f,240/255.0f, 240 / 255.0f);

            usCombo2NameText.color = new Color(74 / 255.0f, 119 / 255.0f, 113 / 255.0f);
            usCombo1NameText .color = Color.white;
        }

        // Level is 1-based, so the row index is Level - 1, and Level must be at least 1. At the
        // last row nextLevel equals currentLevel, which gives zero deltas and no green suffix.
        int levelIndex = unitData.Level;
        levelIndex--;
        UnitLevelData currentLevel = unitData.levelData[levelIndex];
        UnitLevelData nextLevel;
        if (levelIndex + 1 >= unitData.levelData.Count)
        {
            nextLevel = currentLevel;
        }
        else
        {
            nextLevel = unitData.levelData[levelIndex + 1];
        }

        {
            string format = "0.#";
            string hexClrForZpositiveValue = Functions.ColorToHexString(Color.green);
            // Damage is ×10 and rounded to whole numbers, while cooldown uses one decimal. A
            // positive delta adds a green "+delta", as in Init.
            string combo1Text = "伤害值" + (currentLevel.combo1Dmg * 10).ToString("0") + ((nextLevel.combo1Dmg - currentLevel.combo1Dmg) > 0 ? "<color=" + hexClrForZpositiveValue + ">+" + ((nextLevel.combo1Dmg - currentLevel.combo1Dmg) * 10).ToString("0") + "</color>;" : "；");
            string combo2Text = "伤害值" + (currentLevel.combo2Dmg * 10).ToString("0") + ((nextLevel.combo2Dmg - currentLevel.combo2Dmg) > 0 ? "<color=" + hexClrForZpositiveValue + ">+" + ((nextLevel.combo2Dmg - currentLevel.combo2Dmg) * 10).ToString("0") + "</color>;" : "；");
            combo1Text += "冷却时间" + currentLevel.combo1Cooldown.ToString(format) + ((nextLevel.combo1Cooldown - currentLevel.combo1Cooldown) > 0 ? "秒<color=" + hexClrForZpositiveValue + ">+" + (nextLevel.combo1Cooldown - currentLevel.combo1Cooldown).ToString(format) + "</color>" : "秒");
            combo2Text += "冷却时间" + currentLevel.combo2Cooldown.ToString(format) + ((nextLevel.combo2Cooldown - currentLevel.combo2Cooldown) > 0 ? "秒<color=" + hexClrForZpositiveValue + ">+" + (nextLevel.combo2Cooldown - currentLevel.combo2Cooldown).ToString(format) + "</color>" : "秒");
            usCombo1StateText.text = combo1Text;
            usCombo2StateText.text = combo2Text;
        }
        // A combo with no positive damage at this level counts as locked.
        if (currentLevel.combo1Dmg <= 0) {
            usCombo1BadgeBGImage.color = new Color(95 / 255.0f, 95 / 255.0f, 95 / 255.0f);
            usCombo1BadgeImage.color = Color.white;
            usCombo1LockGO.SetActive(true);
            usCombo1StateText.gameObject.SetActive(false);

            // Scans forward from the next row for the first level where the combo gains damage and
            // shows that level 1-based. For example, at Level 2 with the first positive row at
            // index 4, the text names level 5. The scan starts at index 1 or later, so 0 means
            // none was found, and the lock text is then left unchanged.
            int lockedItemIndex = 0;
            for (int i = levelIndex + 1; i < unitData.levelData.Count; i++) {
                if (unitData.levelData[i].combo1Dmg > 0) {
                    lockedItemIndex = i;
                    break;
                }
            }
            if (lockedItemIndex > 0) {
                usCombo1LockText.text = "(等级" + (lockedItemIndex + 1).ToString() + "解锁)";
            }
        }
        else {
            // An unlocked combo's badge is lit only when it is the selected one.
            if (unitData.SelectedCombo == 0 && unitData.levelData[levelIndex].combo1Dmg > 0) {
                usCombo1BadgeBGImage.color = Color.white;
                usCombo1BadgeImage.color = new Color(5 / 255.0f, 155 / 255.0f, 156 / 255.0f);
            }
            else {
                usCombo1BadgeBGImage.color = new Color(95 / 255.0f, 95 / 255.0f, 95 / 255.0f);
                usCombo1BadgeImage.color = Color.white;
            }
            usCombo1LockGO.SetActive(false);
            usCombo1StateText.gameObject.SetActive(true);
        }
        if (currentLevel.combo2Dmg <= 0) {
            usCombo2BadgeBGImage.color = new Color(95 / 255.0f, 95 / 255.0f, 95 / 255.0f); ;
            usCombo2BadgeImage.color = Color.white;
            usCombo2LockGO.SetActive(true);
            usCombo2StateText.gameObject.SetActive(false);

            int lockedItemIndex = 0;
            for (int i = levelIndex + 1; i < unitData.levelData.Count; i++) {
                if (unitData.levelData[i].combo2Dmg > 0) {
                    lockedItemIndex = i;
                    break;
                }
            }
            if (lockedItemIndex > 0) {
                usCombo2LockText.text = "(等级" + (lockedItemIndex + 1).ToString() + "解锁)";
            }
        }
        else {
            if (unitData.SelectedCombo == 1 && unitData.levelData[levelIndex].combo2Dmg > 0) {
                usCombo2BadgeBGImage.color = Color.white;
                usCombo2BadgeImage.color = new Color(5 / 255.0f, 155 / 255.0f, 156 / 255.0f);
            }
            else {
                usCombo2BadgeBGImage.color = new Color(95 / 255.0f, 95 / 255.0f, 95 / 255.0f);
                usCombo2BadgeImage.color = Color.white;
            }
            usCombo2LockGO.SetActive(false);
            usCombo2StateText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Refuses a combo with zero damage at the current level: it plays a hint, a sound and an
    /// animation and leaves the selection unchanged. Otherwise it stores the index on the first
    /// GameSettings.unitsData entry with this uniqueID and on unitData, then redraws through
    /// UpdateCombo.
    /// </summary>
    public void ButtonSelectUltimate(int ultIndex, bool updateGraphics)
    {
        if ( (ultIndex == 0 && unitData.GetCurrentLevelData().combo1Dmg == 0) ||
             (ultIndex != 0 && unitData.GetCurrentLevelData().combo2Dmg == 0) )
        {            
            Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintUnlockCombo"));
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.noMoney, false, 1);
            parentScreen.ComboUnitAnimation(ultIndex);
            return;
        }

        for (int i = 0; i < Singleton<GameSettings>.Instance.unitsData.Length; i++)
        {
            if (Singleton<GameSettings>.Instance.unitsData[i].uniqueID == unitData.uniqueID)
            {
                Singleton<GameSettings>.Instance.unitsData[i].SelectedCombo = ultIndex;
                break;
            }
        }
        unitData.SelectedCombo = ultIndex;

        UpdateCombo();
        parentScreen.ComboUnitAnimation(ultIndex);
    }
    /// <summary>
    /// One-argument form, used by the listeners that UpdateCombo attaches.
    /// </summary>
    public void ButtonSelectUltimate(int ultIndex)
    {
        ButtonSelectUltimate(ultIndex, true);
    }
    public void OnMultiplayerClicked()
    {
        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.PKPlayerSelect);
    }
    /// <summary>
    /// Turns off the upgrade screen's blur image and the global blur before switching to the shop.
    /// </summary>
    public void ButtonShop() {
        Singleton<UIScreenController>.Instance.GetScreen<UpgradeScreen>(UIScreenType.UpgradeScreen).blurImage.enabled = false;
        Singleton<UIScreenController>.Instance.SetBlur(false);

        Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.Shop);
    }
    public void OnUpgradeWithCoins()
    {
        Upgrade(false);
    }
    /// <summary>
    /// Does nothing while a previous upgrade coroutine is still running.
    /// </summary>
    public void Upgrade(bool upgradeWithGems)
    {
        if (requestUpgradeCoroutine == null)
        {
            requestUpgradeCoroutine = StartCoroutine(IE_CheckRequestUpgrade(upgradeWithGems));

        }
    }

    IEnumerator IE_CheckRequestUpgrade(bool upgradeWithGems)
    {
        int levelIndex = unitData.Level - 1;
        if (levelIndex >= unitData.levelData.Count)
        {
            levelIndex = unitData.levelData.Count;
        }
        // The price comes from the current row (levelIndex = Level - 1): its gemPrice or its
        // coinsPrice.
        int upgradePrice = upgradeWithGems == true ? unitData.levelData[levelIndex].gemPrice : unitData.levelData[levelIndex].coinsPrice;
        // Both analytics events fire before the server request, so they are sent whatever the
        // upgrade's outcome.
        Analytics.Instance.logUpgradeEvent(unitData.unitName + ": " + levelIndex.ToString(), upgradeWithGems == true ? Currency.gems : Currency.coins, upgradePrice);
        Analytics.Instance.logPurchaseEvent("upgrade_" + unitData.unitName, upgradeWithGems == true ? Currency.gems : Currency.coins, upgradePrice, "upgrade");

        // Waits for the server upgrade to finish before refreshing anything.
        yield return StartCoroutine(Singleton<DatabaseHandler>.Instance.IE_RequestUpgradeUnit(unitData.uniqueID, upgradeWithGems));

        Debug.Log("Refreshing data");

        // The check reads the player's selected unit at slot 0, not this panel's unitData; when
        // that reports a combo unlock, Init is skipped here. Otherwise the panel is rebuilt from
        // the fresh copy in GameSettings, and unitData below then refers to that copy.
        if (!Singleton<GameSettings>.Instance.GetPlayerSelectedUnitData(0).WasComboUnlockedByLastUpgrade())
        { 
            UnitData updatedUnitData = Singleton<GameSettings>.Instance.GetUnitData(this.unitData.uniqueID);
            Init(updatedUnitData, parentScreen);
        }

        Debug.Log("levelIndex:" + levelIndex);
        UnitLevelData current = unitData.GetLevelData(levelIndex);
        UnitLevelData next = unitData.GetLevelData(levelIndex + 1);
        // A combo counts as newly unlocked when it had zero damage in the old row and positive
        // damage in the new one.
        bool wasNewComboUnlocked = false;
        if ((current.combo1Dmg == 0 && next.combo1Dmg > 0) ||
            (current.combo2Dmg == 0 && next.combo2Dmg > 0))
        {
            wasNewComboUnlocked = true;
        }
        
        // The old and new stats come from levelIndex and levelIndex + 1. The card and XP costs are
        // those of the row reached, the same row as the new stats.
        Dictionary<string, object> dict =
                new Dictionary<string, object>()
            {
                { "name", unitData.unitName },
                { "char_level_new", levelIndex +1 },
                { "char_damage_old", unitData.levelData[levelIndex].damage * 10 },
                { "char_damage_new", unitData.levelData[levelIndex + 1].damage * 10 },
                { "char_health_old", unitData.levelData[levelIndex].health * 10 },
                { "char_health_new", unitData.levelData[levelIndex + 1].health * 10 },
                { "new_combo_unlock", wasNewComboUnlocked },
                { "cost_card", unitData.levelData[levelIndex + 1].requiredCards },
                { "cost_xp", unitData.levelData[levelIndex + 1].requiredExp },
                { "cost_money", upgradeWithGems ? 0 : upgradePrice },
                { "cost_diamonds", upgradeWithGems ? upgradePrice : 0 },
                { "upgrade_type", upgradeWithGems ? "gems" : "coins" }
            };

        Analytics.Instance.UpgradeCharacter(dict);

        // Clearing the handle lets Upgrade start another request.
        requestUpgradeCoroutine = null;
    }

    /// <summary>
    /// Bar width is 24 plus 136 times progress, so 0 gives 24, 0.5 gives 92 and 1 gives 160. The
    /// green theme appears only at exactly 1, which Init's clamp produces once the cards reach the
    /// requirement.
    /// </summary>
    public void UpdateCardsProgress(float progress) {
        Vector2 size = ussCardsProgress.sizeDelta;
        size.x = 24 + 136 * progress;
        ussCardsProgress.sizeDelta = size;
        if (progress == 1) {            
            Color color =  new Color(42 / 255.0f, 170 / 255.0f, 71 / 255.0f);
            ussCardsProgressImage.color = color;
            ussCardsButtonImage.color = color;
            ussCardsButtonInnerImage.color = Color.white;            
        }
        else
        {
            ussCardsProgressImage.color = new Color(0, 147 / 255.0f, 216 / 255.0f);
            ussCardsButtonImage.color = Color.white;
            ussCardsButtonInnerImage.color = new Color(0, 154 / 255.0f, 156 / 255.0f);
        }
    }
}
