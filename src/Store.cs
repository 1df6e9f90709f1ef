/*
 * Keeps the catalogue of store items, which is deserialized once from the "Store" resource and
 * reloaded lazily if still null. The list views filter that catalogue by item type and sort the
 * result by ascending Quantity. Purchases of catalogue items go to PurchaseManager.
 * UpdateStoreItems attaches Google SKU details to items whose ProductId matches. Card pack prices
 * come from a fixed table keyed by pack id and currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;

public class Store
{
    public const string FakeReceipt = "SKIP_INAPP_VERIFICATION_PUHLEESE!!!";
    /// <summary>
    /// These pack ids are the same strings GetPriceForCardPack switches on, so changing one here
    /// without changing it there makes that method return 0.
    /// </summary>
    public static string PackOf3Cards = "IGD-001";
    public static string PackOf6Cards = "IGD-002";
    public static string PackOf9Cards = "IGD-003";
    public static string PileOfCoins = "IGC-001";

    /// <summary>
    /// Catalogue backing list, which stays null until a Load call deserializes something.
    /// </summary>
    private static List<StoreItem> _Items;

    static Store()
    {
        Load();
    }

    public static List<StoreItem> Items
    {
        get
        {
            // If the static constructor's Load left the list null, each access tries the load
            // again.
            if (_Items == null)
                Load();

            return _Items;
        }
    }

    public static List<StoreItem> LocalItems
    {
        get
        {
            List<StoreItem> _localItems = Items.FilterList(i => i.Type == StoreItemType.Local);
            // The filtered list is sorted ascending by Quantity, so quantities 10, 5 and 20 come
            // out as 5, 10, 20.
            _localItems.Sort(Util.GetComparisonAscending<StoreItem, int>(i => i.Quantity));
            return _localItems;
        }
    }

    public static List<StoreItem> InAppItems
    {
        get
        {
            // In-app items are the three platform-purchased types, and Local items are left out.
            List<StoreItem> _inAppItems =
                      Items.FilterList(i => i.Type == StoreItemType.Consumable || i.Type == StoreItemType.OneTime || i.Type == StoreItemType.Offer);
            _inAppItems.Sort(Util.GetComparisonAscending<StoreItem, int>(i => i.Quantity));
            return _inAppItems;
        }
    }

    public static List<StoreItem> ConsumableInAppItems
    {
        get
        {
            List<StoreItem> _inAppItems = Items.FilterList(i => i.Type == StoreItemType.Consumable);
            _inAppItems.Sort(Util.GetComparisonAscending<StoreItem, int>(i => i.Quantity));
            return _inAppItems;
        }

    }

    public static GooglePurchase RemoveAdRestoreItem;

    /// <summary>
    /// Gets or sets the gems purchase cancel count.
    /// </summary>
    /// <value>The gems purchase cancel count.</value>
    public static int GemsPurchaseCancelCount
    {
        // The count is persisted under the key "gems_purchase_cancel", and the setter writes that
        // same key.
        get { return LocalStorage.Instance.GetIntOrDefault("gems_purchase_cancel"); }
        set { LocalStorage.Instance.SetInt("gems_purchase_cancel", value); }
    }

    public static void Purchase(StoreItem item, Action<PurchaseStatus,string> callback)
    {
        // The call passes both the item's ProductId and its catalogue Id, and the callback
        // receives the purchase status and a string.
        PurchaseManager.Instance.PurchaseProduct(item.ProductId, item.Id, callback);
    }

    public static bool Purchase(Character character)
    {

        bool status = false;
        if (character.CanPurchase)
        {
            if (character.CurrencyType == Character.CharacterCurrencyType.Coin)
            {
            }
            if (character.CurrencyType == Character.CharacterCurrencyType.Jade)
            {
            }
        }
        return status;
    }

    public static bool PurchaseCharacterColor(CharacterColor characterColor)
    {


        bool status = false;
        if (characterColor.CanPurchase)
        {
            if (characterColor.CurrencyType == CharacterColor.CharacterColorCurrencyType.Coin)
            {
            }
            if (characterColor.CurrencyType == CharacterColor.CharacterColorCurrencyType.Jade)
            {
            }
            Debug.Log("Purchase Color status: " + status);
        }
        return status;
    }





    private static void Load()
    {
        // This guard keeps an already loaded catalogue from being replaced.
        if (_Items == null)
            _Items = Util.DeSerializeFromResource<List<StoreItem>>("Store");
    }

    public static StoreItem GetStoreItemByIdentifier(string identifier)
    {
        // Matching is on ProductId, not Id. With duplicates the first match wins, and null is
        // returned if nothing matches.
        return Store.Items.FirstOrDefault(i => i.ProductId == identifier);
    }

    public static StoreItem GetStoreItemById(string id)
    {
        StoreItem storeItem = Store.Items.FirstOrDefault(i => i.Id == id);
        return storeItem;
    }

    public static StoreItem GetRemoveAdsItem()
    {
        // Null or empty ProductIds are skipped before Contains is called.
        StoreItem removeAdsItem = Store.Items.FirstOrDefault(i => !String.IsNullOrEmpty(i.ProductId) && i.ProductId.Contains("removeads"));
        return removeAdsItem;
    }

    public static List<GoogleSkuInfo> _Products;

    /// <summary>
    /// Updates the store items with display info from each application store (Google Play, Apple App Store, etc).
    /// </summary>
    /// <param name="products">Products.</param>
    public static void UpdateStoreItems(List<GoogleSkuInfo> products)
    {
        // The whole product list is kept, including products that match no catalogue item.
        _Products = products;
        foreach (GoogleSkuInfo product in products)
        {
            StoreItem storeItem = GetStoreItemByIdentifier(product.productId);
            if (storeItem != null)
                storeItem.GoogleSkuInfo = product;
        }
    }

    public static int GetPriceForCardPack(string id, string currencyType)
    {
        // Any currency other than "coin" in any letter case uses the second table. For example,
        // ("IGD-002", "Coin") gives 250 and ("IGD-002", "jade") gives 2. An unknown id gives 0.
        if ("coin" == currencyType.ToLower())
        {
            switch (id)
            {
                case "IGD-001": return 150;
                case "IGD-002": return 250;
                case "IGD-003": return 350;
            }
        }
        else
        {
            switch (id)
            {
                case "IGD-001": return 1;
                case "IGD-002": return 2;
                case "IGD-003": return 3;
            }
        }
        return 0;
    }
}

/// <summary>
/// These are string constants that are compared against StoreItem.Type in the Store list views.
/// </summary>
public class StoreItemType
{
    public const string Consumable = "Consumable";
    public const string OneTime = "OneTime";
    public const string Local = "Local";
    public const string Offer = "Offer";
}
