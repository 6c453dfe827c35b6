/*
 * Builds a shop card for a character or for one of its skins and wires its buy buttons. Init
 * records the unit and skin index, looks up the price, picks the full-size icon and colours the
 * background by rarity. setPrice then chooses which purchase path each button opens: the skin
 * popup, or the character popup plus a switch to the ShopBuy screen. Both purchase paths check the
 * player's balance, build the models on demand through CheckModel, and show a popup. The character
 * purchase sends an exchange request, and its server callback refreshes the shop. Currency type 1
 * means coins and type 2 means gems throughout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using I2.Loc;

public class Card_Shop : MonoBehaviour
{
    [Header("GOs")]
    public Image imgeSkin;
    public Image imgCard;
    public Image imgBg1;
    public Image imgBg2;
    public RarityIcon rarityIcon;
    [Header("Shared Refs")]
    public Text nameText;
    [Header("Buy refs")]
    public Text LockGoText;
    public GameObject lockGOCoin;
    public GameObject lockGOGem;
    public Button lockBuyButton;
    public Button upgradeButton;

    [System.Serializable]
    public struct ColorSettings
    {
        public Color nameColor;
        public Color countColor;
    }

    [HideInInspector]
    public ChestOpenPopup.CardData cd;

    private UnitData unitData;
    private int curSkinIndex;
    /// <summary>
    /// Holds one Transform per skin, indexed by skin index. It is filled by CheckModel, or replaced
    /// by a list passed to Init.
    /// </summary>
    List<Transform> models = new List<Transform>();

    /// <summary>
    /// A skinIndex of 0 or less means the base character. A null list keeps the current models.
    /// </summary>
    public void Init(UnitData data, int skinIndex = 0, List<Transform> list = null)
    {
        // This must be set before setPrice runs, because setPrice reads it to choose which
        // purchase path to wire.
        curSkinIndex = skinIndex;
        unitData = data;
        if (list != null)
        {
            models = list;
        }

        if (CharacterManager.instance().isInited == false)
        {
            CharacterManager.instance().Init();
        }

        // isInited is checked again, so pricing is skipped if the Init call did not set the flag.
        if (CharacterManager.instance().isInited && skinIndex <= 0)
        {
            CharacterManager.CharData _charData = null;
            // If the unit has no entry, setPrice is never called, so the price text and buy
            // buttons are left unset.
            CharacterManager.charDataList.TryGetValue(unitData.uniqueID, out _charData);
            if (_charData != null)
            {
                setPrice(_charData.currencyType , _charData.price);
            }
        }
        else if (skinIndex > 0)
        {
            CharacterSkin skinInfo = Singleton<GameSettings>.Instance.GetCharacterSkinInfo(skinIndex, data.uniqueID);
            // A gem price takes precedence. For example, gems 50 and coins 1000 give setPrice(2,
            // 50), which shows "x50" with the gem icon.
            if (skinInfo.gems > 0)
            {
                setPrice(2, skinInfo.gems);
            }
            else
            {
                setPrice(1, skinInfo.coins);
            }
        }

        if (skinIndex > 0)
        {
            imgeSkin.gameObject.SetActive(true);
            imgCard.gameObject.SetActive(false);
            // The skin index is appended to the icon name, for example prefab "Medium/Jordan" with
            // skin 2 loads "icon_full_jordan_2".
            Sprite cardSprite = Resources.Load("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(unitData.uniqueID).Split('/')[1].ToLower() + "_" + curSkinIndex, typeof(Sprite)) as Sprite;
            imgeSkin.sprite = cardSprite;
        }
        else
        {
            imgeSkin.gameObject.SetActive(false);
            imgCard.gameObject.SetActive(true);
            Sprite cardSprite = Resources.Load("icon_full_" + Singleton<GameSettings>.Instance.GetUnitPrefab(unitData.uniqueID).Split('/')[1].ToLower(), typeof(Sprite)) as Sprite;
            imgCard.sprite = cardSprite;
        }


        switch (unitData.unitRarity)
        {
            case Rarity.Common:
                nameText.text = unitData.unitName.ToUpper();
                // Colours are written as 0–255 channel values divided by 255, because Unity's
                // Color uses the 0–1 range.
                imgBg1.color = new Color(199f / 255f, 227f / 255f, 208f / 255f);
                imgBg2.color = new Color(241f / 255f, 249f / 255f, 1f);
                rarityIcon.SetRarityIcon((int)Rarity.Common, true);
                break;
            case Rarity.Rare:
                nameText.text = unitData.unitName.ToUpper();
                imgBg1.color = new Color(254f / 255f, 192f / 255f, 14f / 255f);
                imgBg2.color = new Color(1, 228f / 255f, 41f / 255f);
                rarityIcon.SetRarityIcon((int)Rarity.Rare, true);
                break;
            case Rarity.Epic:
                nameText.text = unitData.unitName.ToUpper();
                nameText.color = Color.white;
                imgBg1.color = new Color(240f / 255f, 158f / 255f, 193f / 255f);
                imgBg2.color = new Color(236f / 255f, 0, 138f / 255f);
                rarityIcon.SetRarityIcon((int)Rarity.Epic, true);
                break;
            default: throw new System.ArgumentOutOfRangeException();
        }
    }

    IEnumerator SetSkinImage()
    {
        string path = Application.persistentDataPath + "/ScreenShort/";
        string pngName = unitData.unitName + "_" + curSkinIndex.ToString() + ".png";
        if (!File.Exists(path + pngName))
        {
            yield return RenderToTexture.Instance.Render(models[curSkinIndex], path, pngName,(int)unitData.unitRarity);         
        }

        WWW www = new WWW(path + pngName);
        yield return www;
        if (www.error == null)
        {
        }
    }

    void setPrice(int type , int price)
    {
        // Any type other than 1 is shown with the gem icon.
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

        LockGoText.text = "x" + price.ToString();

        // The tap-sound listener is added first, so it plays before the purchase action added
        // below, because listeners run in the order they were added.
        upgradeButton.onClick.RemoveAllListeners();
        upgradeButton.onClick.AddListener(() => 
        {
            Singleton<AudioManager>.Instance.PlayEffect(Singleton<AudioMenu>.Instance.buttonTap);
        });
        if (curSkinIndex > 0)
        {
            lockBuyButton.onClick.AddListener(() => 
            {
                ShowUnlockSkin(price, type);
            });
            upgradeButton.onClick.AddListener(() =>
            {
                ShowUnlockSkin(price, type);
            });
        }
        else
        {
            lockBuyButton.onClick.AddListener(() => ShowUnlockFromChestText(price , type));
            upgradeButton.onClick.AddListener(() =>
            {
                // The unit is handed over through a static field on ShopBuyScreen before the
                // screen switch.
                ShopBuyScreen.unitData = unitData;
                Singleton<UIScreenController>.Instance.SwitchToScreen(UIScreenType.ShopBuy);
            });
        }
    }

    void CheckModel()
    {
        // Models are built only once. If Init was given a list, nothing is loaded here.
        if(models.Count == 0)
        {
            Transform preModel = Resources.Load("Units/" + unitData.prefab, typeof(Transform)) as Transform;
            if (preModel == null)
            {
                preModel = Resources.Load("Units/" + "Medium/Jordan", typeof(Transform)) as Transform;
                Debug.LogError(unitData.prefab + " model cannot be loaded. Please check if it exists. (Using Jordan instead)");
            }
            Transform temp = Instantiate(preModel, Vector3.zero, Quaternion.identity) as Transform;
            BaseUnit tempModel = temp.GetComponent<BaseUnit>();

            // Each skin root is moved under this card without keeping its world position. It gets
            // the components the popup preview uses and is put on layer 5, Unity's UI layer.
            for( int i = 0; i< tempModel.skinParents.Length; i++)
            {
                Transform instance = tempModel.skinParents[i].transform;
                instance.SetParent(transform, false);
                instance.gameObject.AddComponent<Animator>();
                instance.gameObject.AddComponent<DummyComboReceiver>();
                instance.gameObject.AddComponent<CharacterIdleManager>();
                // Change layer
                Functions.SetLayerRecursive(instance, 5);
                models.Add(instance);
            }
            // The temporary unit instance is destroyed only after its skin roots have been moved
            // out of it, so they survive.
            Destroy(tempModel.gameObject);
        }
    }

    void ShowUnlockSkin(int price, int currencyType)
    {
        Currency currency = Currency.coins;
        if (currencyType == 1)
        {
            currency = Currency.coins;
            // When the player is short, a free-gems popup is offered only if today's failure count
            // is below the limit and a rewarded ad is ready. The hint message is always shown, and
            // the method returns without opening the purchase popup.
            if (Singleton<GameSettings>.Instance.playerData.coins < price)
            {
                Debug.LogError("not enought currency ");
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailCoinsCount) < FreeItemSpawner.maxFailCoinsCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(4);
                }
                else
                {
                }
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
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(3);                   
                }
                Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintNoGems"));
                return;
            }
        }

        CheckModel();
        // models must have more entries than curSkinIndex. For example, skin 2 needs at least
        // three skin roots.
        Singleton<PopupManager>.Instance.ShowSkinPopup(curSkinIndex, unitData.uniqueID, models[curSkinIndex], delegate
        {

            Dictionary<string, string> parmDic = new Dictionary<string, string>();
            parmDic.Add("eid", "1");
            if (currencyType == 1)
            {
                parmDic.Add("coins" , price.ToString());
                parmDic.Add("gems" , "0");
            }
            else
            {
                parmDic.Add("coins" , "0");
                parmDic.Add("gems" , price.ToString());
            }
            
        });
        // Status "2" is logged when the popup is shown, not when the skin is actually bought.
        IDSEventLogManager.instance.Shop("Skin_buy", "2", unitData.uniqueID.ToString());
    }

    void ShowUnlockFromChestText(int price , int currencyType)
    {
        Currency currency = Currency.coins;
        if (currencyType == 1)
        {
            currency = Currency.coins;
            if (Singleton<GameSettings>.Instance.playerData.coins < price)
            {
                Debug.LogError("not enought currency ");
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailCoinsCount) < FreeItemSpawner.maxFailCoinsCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(4);
                }
                else
                {
                }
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
                if (FreeItemSpawner.GetCurrentDateClickCount(FreeItemSpawner.Key_FailDiamondCount) < FreeItemSpawner.maxFailDiamondCount && Singleton<AdsController>.Instance.IsRewardedAdsReady(AdsController.VideoReward.diamondMulti))
                {
                    Singleton<PopupManager>.Instance.ShowFreeGemsPopup(3);
                }
                Singleton<TextMessage>.Instance.ShowMessage(ScriptLocalization.Get("hintNoGems"));
                return;
            }
        }
        CheckModel();
        // The base model at index 0 is used for the preview, whatever the skin index.
        Singleton<PopupManager>.Instance.ShowBuyCharacterPopup(string.Empty, string.Empty, unitData.uniqueID, price, models[0],currencyType, delegate
        {
            
            Dictionary<string, string> parmDic = new Dictionary<string, string>();
            parmDic.Add("eid" , "1");
            if (currencyType == 1)
            {
                parmDic.Add("coins" , price.ToString());
                parmDic.Add("gems" , "0");
            }
            else
            {
                parmDic.Add("coins" , "0");
                parmDic.Add("gems" , price.ToString());
            }
            
            // Adds the card entry to the request. For example, a Rare unit with id 12 adds "rare"
            // with the value "12-1".
            PrepareBonus_Cards(unitData.unitRarity, unitData.uniqueID, 1, parmDic);
            // The request is sent only from the popup callback, and its result comes back through
            // OnExchangeCallbackFromServer.
            Singleton<DatabaseHandler>.Instance.RequestExchangeCard(parmDic, OnExchangeCallbackFromServer);


        });
        IDSEventLogManager.instance.Shop("Role_buy", "2", unitData.uniqueID.ToString());
        
    }

    private void OnExchangeCallbackFromServer(bool result)
    {
        Debug.LogError("OnAdsFreeCoinCallbackFromServer: " + result);

        if (result == true)
        {
            // On success the shop switches to tab 4 and logs status "3", which completes the "2"
            // logged when the popup opened.
            Singleton<UIScreenController>.Instance.GetScreen<UIShop>(UIScreenType.Shop).OnNavBarClicked(4);
            IDSEventLogManager.instance.Shop("Role_buy", "3", unitData.uniqueID.ToString());
        }
        else
        {
        }
    }
    /// <summary>
    /// Adds one entry that maps the lowercase rarity name to "id-count". Dictionary.Add throws if
    /// the key is already in the dictionary.
    /// </summary>
    public void PrepareBonus_Cards(Rarity rarity, int cardId, int cardCount, Dictionary<string, string> param)
    {
        string rs = string.Empty;

        switch (rarity)
        {
            case Rarity.Common:
                rs = "common";
                break;
            case Rarity.Epic:
                rs = "epic";
                break;
            case Rarity.Rare:
                rs = "rare";
                break;
            default:
                break;
        }

        {
            string type = cardId + "-" + cardCount;
            param.Add(rs, type);
        }
    }
}
