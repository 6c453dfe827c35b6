/*
 * Connects the game's shop to Unity IAP as the store listener and tracks the localized price data
 * of every purchasable item. Awake sets up the four deal keys and the receipt validator, then
 * InitializePurchasing registers the four gem packs and the four deals as consumables and starts
 * the asynchronous store initialization. OnInitialized (and later ReloadInApps) copies store
 * metadata into iapList and the deal structs, and nothing can be bought until it has stored the
 * controller. BuyProductID starts a purchase, and ProcessPurchase validates the receipt, reports
 * the item to the backend and analytics, and adds to the player's spend totals. Every failure path
 * calls ResetPurchaseGUI so the shop becomes usable again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class Purchaser : Singleton<Purchaser>, IStoreListener
{
    /// <summary>
    /// Both references are static and set only in OnInitialized, and IsInitialized treats the store
    /// as ready only when both are non-null.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    //==Deals
    [Serializable]
    public struct IAPProduct
    {
        /// <summary>
        /// Short product key. The full store id is iappKeyPrefix + "." + key, so "gems1" becomes
        /// the prefix followed by ".gems1".
        /// </summary>
        public string key;
        public string productName;
        public string currencyCode;
        public string description;
        public decimal priceDecimal;
        /// <summary>
        /// Whole-dollar amount that the purchase adds to the spend totals. It comes from this
        /// struct, not from store metadata.
        /// </summary>
        public int priceUSD;
        /// <summary>
        /// Localized price string filled from store metadata. It is hidden in the Inspector because
        /// it is overwritten at runtime.
        /// </summary>
        [HideInInspector]
        public string price;
        public ShopItemType type;
        /// <summary>
        /// Passed with the receipt to SendConsumeInAppRequest, so it identifies the item to the
        /// backend.
        /// </summary>
        public int id;
        public int imageRes;
        public int salePercent;
        public int rewardCoins;
        public int rewardGems;
        /// <summary>
        /// IsOfferActive counts an offer only when this is above zero and later than TimeManager's
        /// ServerTime.
        /// </summary>
        public int offerEndTime;
        public bool bestSeller;
        /// <summary>
        /// Set true by the initialization and reload passes when the store returns a product for a
        /// gem entry.
        /// </summary>
        public bool isValid;
    }

    /// <summary>
    /// Holds any Inspector entries plus the four gem packs appended in InitializePurchasing. Only
    /// entries of type gem are registered with the store.
    /// </summary>
    public List<IAPProduct> iapList;

    public IAPProduct starterPackIAP;
    public IAPProduct starterPackOriginalIAP;
    public IAPProduct oneTimeOfferIAP;
    public IAPProduct oneTimeOfferOriginalIAP;

    public const string iappKeyPrefix = "com.brarozo.flingfighters";

    private CrossPlatformValidator validator;

    private void Awake()
    {
        // The deal keys must be assigned before InitializePurchasing runs, because the product ids
        // are built from them.
        starterPackIAP = new IAPProduct();
        starterPackIAP.key = "starterpack";
        starterPackOriginalIAP = new IAPProduct();
        starterPackOriginalIAP.key = "starteroriginal";
        oneTimeOfferIAP = new IAPProduct();
        oneTimeOfferIAP.key = "onetimeoffer";
        oneTimeOfferOriginalIAP = new IAPProduct();
        oneTimeOfferOriginalIAP.key = "onetimeoriginal";

        // The validator checks receipts against the Google Play and Apple tangle data and this
        // app's bundle identifier. ProcessPurchase relies on it.
        validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        InitializePurchasing();
    }

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Appends the entries gems1 to gems4, all of type gem, after whatever iapList already
        // contains.
        for (int i = 0; i < 4; i++)
        {
            IAPProduct product = new IAPProduct();
            product.key = "gems" + (i + 1);
            product.type = ShopItemType.gem;
            iapList.Add(product);
        }

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Entries of any type other than gem fall through the switch and are not registered with
        // the store.
        foreach (IAPProduct iap in iapList)
        {
            switch (iap.type)
            {
                case ShopItemType.gem:
                    // The id is the same on both stores; it is mapped to Google Play on Android
                    // and to the Apple App Store everywhere else.
                    builder.AddProduct(iappKeyPrefix + "." + iap.key, ProductType.Consumable, new IDs() {
                        {iappKeyPrefix + "." + iap.key, Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name}
                    });
                    break;
                default:
                    break;
            }
        }

        // The four deal products are registered separately from iapList, using the keys set in
        // Awake.
        builder.AddProduct(iappKeyPrefix + "." + starterPackIAP.key, ProductType.Consumable, new IDs() {
                    { iappKeyPrefix + "." + starterPackIAP.key, Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name}
                });

        builder.AddProduct(iappKeyPrefix + "." + starterPackOriginalIAP.key, ProductType.Consumable, new IDs() {
                    { iappKeyPrefix + "." + starterPackOriginalIAP.key, Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name}
                });

        builder.AddProduct(iappKeyPrefix + "." + oneTimeOfferIAP.key, ProductType.Consumable, new IDs() {
                    { iappKeyPrefix + "." + oneTimeOfferIAP.key, Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name}
                });

        builder.AddProduct(iappKeyPrefix + "." + oneTimeOfferOriginalIAP.key, ProductType.Consumable, new IDs() {
                    { iappKeyPrefix + "." + oneTimeOfferOriginalIAP.key, Application.platform == RuntimePlatform.Android ? GooglePlay.Name : AppleAppStore.Name}
                });

        // Initialization is asynchronous: Unity IAP later calls OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Takes the short key without the prefix. Every path that does not start a purchase calls
    /// ResetPurchaseGUI so the shop is not left locked.
    /// </summary>
    public void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        try
        {
            if (IsInitialized())
            {
                // ... look up the Product reference with the general product identifier and the Purchasing 
                // system's products collection.
                Product product = m_StoreController.products.WithID(iappKeyPrefix + "." + productId);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    // The result arrives later through ProcessPurchase or OnPurchaseFailed, not
                    // from this call.
                    Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                    m_StoreController.InitiatePurchase(product);
                }
                // Otherwise ...
                else
                {
                    // The id is unknown to this device's store or the product cannot currently be
                    // sold.
                    ResetPurchaseGUI();
                    Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            // Otherwise ...
            else
            {
                ResetPurchaseGUI();
                // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
                // retrying initialization.
                Debug.Log("BuyProductID FAIL. Not initialized.");
            }
        }
        catch (Exception e)
        {
            // Any exception during lookup or purchase start is logged rather than rethrown, and
            // the shop is unlocked.
            ResetPurchaseGUI();
            // For informational level, since this is our fault
            Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
        }
    }

    /// <summary>
    /// Clears the GameSettings purchasing flag, then, if a UIScreenController exists, re-enables
    /// its raycaster, turns shop item buying back on and hides the shop's IAP fader.
    /// </summary>
    public void ResetPurchaseGUI()
    {
        Singleton<GameSettings>.Instance.isPurchasingIApp = false;
        if(Singleton<UIScreenController>.Instance != null)
        {
            Singleton<UIScreenController>.Instance.raycaster.enabled = true;
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).SetItemsBuyState(true);
            (Singleton<UIScreenController>.Instance.GetScreen(UIScreenType.Shop) as UIShop).iapFader.SetActive(false);
        }
    }

    /// <summary>
    /// Storing both references here is what makes IsInitialized return true and unlocks
    /// BuyProductID and ReloadInApps.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        for (int i = 0; i < iapList.Count; i++)
        {
            if(iapList[i].type == ShopItemType.gem)
            {
                Product product = m_StoreController.products.WithID(iappKeyPrefix + "." + iapList[i].key);
                if (product != null)
                {
                    // IAPProduct is a struct, so the list indexer returns a copy. The copy is
                    // changed and then written back at the end of the block.
                    IAPProduct iap = iapList[i];
                    iap.priceUSD = iapList[i].priceUSD;
                    iap.price = product.metadata.localizedPriceString;
                    iap.priceDecimal = product.metadata.localizedPrice;
                    iap.productName = product.metadata.localizedTitle;
                    iap.currencyCode = product.metadata.isoCurrencyCode;
                    iap.description = product.metadata.localizedDescription;
                    iap.isValid = true;
                    iapList[i] = iap;
                }
            }
        }

        // InitDealProduct takes the deals by ref so the fields themselves are updated. A deal the
        // store does not return keeps its previous values.
        InitDealProduct(ref starterPackIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + starterPackIAP.key));
        InitDealProduct(ref starterPackOriginalIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + starterPackOriginalIAP.key));
        InitDealProduct(ref oneTimeOfferIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + oneTimeOfferIAP.key));
        InitDealProduct(ref oneTimeOfferOriginalIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + oneTimeOfferOriginalIAP.key));
    }

    /// <summary>
    /// Refreshes the same metadata as OnInitialized and does nothing before initialization has
    /// completed.
    /// </summary>
    public void ReloadInApps()
    {
        if (!IsInitialized()) 
            return;

        Debug.Log("RELOADING INAPPS");
        for (int i = 0; i < iapList.Count; i++)
        {
            if (iapList[i].type == ShopItemType.gem)
            {
                Product product = m_StoreController.products.WithID(iappKeyPrefix + "." + iapList[i].key);
                if (product != null)
                {
                    IAPProduct iap = iapList[i];
                    iap.price = product.metadata.localizedPriceString;
                    iap.priceDecimal = product.metadata.localizedPrice;
                    iap.productName = product.metadata.localizedTitle;
                    iap.currencyCode = product.metadata.isoCurrencyCode;
                    iap.description = product.metadata.localizedDescription;
                    iap.isValid = true;
                    iapList[i] = iap;
                }
            }
        }

        InitDealProduct(ref starterPackIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + starterPackIAP.key));
        InitDealProduct(ref starterPackOriginalIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + starterPackOriginalIAP.key));
        InitDealProduct(ref oneTimeOfferIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + oneTimeOfferIAP.key));
        InitDealProduct(ref oneTimeOfferOriginalIAP, m_StoreController.products.WithID(iappKeyPrefix + "." + oneTimeOfferOriginalIAP.key));
    }

    /// <summary>
    /// Copies price, title, currency and description from the store product. It leaves isValid
    /// unchanged and does nothing when p is null.
    /// </summary>
    void InitDealProduct(ref IAPProduct iap, Product p)
    {
        if (p != null)
        {
            iap.price = p.metadata.localizedPriceString;
            iap.priceDecimal = p.metadata.localizedPrice;
            iap.productName = p.metadata.localizedTitle;
            iap.currencyCode = p.metadata.isoCurrencyCode;
            iap.description = p.metadata.localizedDescription;
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing has failed to initialize. Check InitializationFailureReason for more information.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Receipts are validated only on Android, iPhone and macOS players. On any other platform
    /// nothing is granted, and Complete is still returned.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ||
        Application.platform == RuntimePlatform.OSXPlayer)
        {
            try
            {
                // On Google Play, result has a single product ID.
                // On Apple stores, receipts contain multiple products.
                var result = validator.Validate(args.purchasedProduct.receipt);
                Debug.Log("Receipt is valid. Contents:");
                // Google Play results hold one receipt and Apple results can hold several; the
                // body runs once for each receipt entry.
                foreach (IPurchaseReceipt productReceipt in result)
                {
                    IAPProduct engineProduct;
                    for (int i = 0; i < iapList.Count; i++)
                    {
                        engineProduct = iapList[i];
                        // Matches on the full purchased product id, ignoring case. The first
                        // matching entry is processed and the loop breaks.
                        if (String.Equals(args.purchasedProduct.definition.id, iappKeyPrefix + "." + engineProduct.key, StringComparison.OrdinalIgnoreCase))
                        {
                            Debug.Log("ProcessPurchase: " + engineProduct.key);
                            // Sends the raw receipt with the item's id to the backend, then logs
                            // the store event and adds priceUSD to both the session and the saved
                            // spend totals.
                            Singleton<DatabaseHandler>.Instance.SendConsumeInAppRequest(args.purchasedProduct.receipt, engineProduct.id);
                            Analytics.Instance.logStoreEvent(engineProduct.key.ToString(), (int)engineProduct.priceUSD, engineProduct.currencyCode, engineProduct.priceDecimal.ToString());
                            Singleton<GameSettings>.Instance.playerData.usdSpent += engineProduct.priceUSD;
                            Singleton<GameSettings>.Instance.saveData.usdSpentSaved += engineProduct.priceUSD;
                            break;
                        }
                    }

                    // The starter pack is matched separately because it is not in iapList. It is
                    // processed the same way as a gem pack, but the analytics event gets a fixed
                    // amount of 1.
                    if (starterPackIAP.key.Length > 0 && String.Equals(args.purchasedProduct.definition.id, iappKeyPrefix + "." + starterPackIAP.key, StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.Log("ProcessPurchase: " + starterPackIAP.key);
                        Singleton<DatabaseHandler>.Instance.SendConsumeInAppRequest(args.purchasedProduct.receipt, starterPackIAP.id);
                        Analytics.Instance.logStoreEvent(starterPackIAP.key.ToString(), 1, starterPackIAP.currencyCode, starterPackIAP.priceDecimal.ToString());
                        Singleton<GameSettings>.Instance.playerData.usdSpent += starterPackIAP.priceUSD;
                        Singleton<GameSettings>.Instance.saveData.usdSpentSaved += starterPackIAP.priceUSD;
                    }

                    // The one-time offer follows the same steps as the starter pack.
                    if (oneTimeOfferIAP.key.Length > 0 && String.Equals(args.purchasedProduct.definition.id, iappKeyPrefix + "." + oneTimeOfferIAP.key, StringComparison.OrdinalIgnoreCase))
                    {
                        Debug.Log("ProcessPurchase: " + oneTimeOfferIAP.key);
                        Singleton<DatabaseHandler>.Instance.SendConsumeInAppRequest(args.purchasedProduct.receipt, oneTimeOfferIAP.id);
                        Analytics.Instance.logStoreEvent(oneTimeOfferIAP.key.ToString(), 1, oneTimeOfferIAP.currencyCode, oneTimeOfferIAP.priceDecimal.ToString());
                        Singleton<GameSettings>.Instance.playerData.usdSpent += oneTimeOfferIAP.priceUSD;
                        Singleton<GameSettings>.Instance.saveData.usdSpentSaved += oneTimeOfferIAP.priceUSD;
                    }
                }
            }
            catch (IAPSecurityException)
            {
                // The validator threw IAPSecurityException, so no reward is granted. The shop is
                // unlocked and the transaction is marked complete.
                Debug.Log("Invalid receipt, not unlocking content");
                ResetPurchaseGUI();
                return PurchaseProcessingResult.Complete;
            }
        }
        // Complete tells Unity IAP the transaction is finished, so it will not deliver this
        // purchase again.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Unlocks the shop first, then logs the store-specific id and the reason.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check PurchaseFailureReason for more information.
        ResetPurchaseGUI();
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }

    /// <summary>
    /// Returns true as soon as any valid entry has an offer end time later than the server time.
    /// For example, an end time of 1000 against a server time of 900 counts as active.
    /// </summary>
    public bool IsOfferActive()
    {
        for (int i = 0; i < iapList.Count; i++)
        {
            if(iapList[i].isValid)
            {
                if(iapList[i].offerEndTime > 0)
                {
                    if(iapList[i].offerEndTime > Singleton<TimeManager>.Instance.ServerTime)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
