using System;
using System.Collections.Generic;

/// <summary>
/// In-app purchases through Google billing: product details for the store items, and the
/// purchase of one product whose receipt (the purchase's JSON) the server then verifies.
/// Consumable products are consumed once bought so they can be bought again.
/// </summary>
public class PurchaseManager
{
    private const string PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
    private const int BILLING_RESPONSE_USER_CANCELED = 1;
    private const int IABHELPER_USER_CANCELLED = -1005;

    private static PurchaseManager _Instance;
    public static PurchaseManager Instance
    {
        get { return _Instance ?? (_Instance = new PurchaseManager()); }
    }

    private Action<PurchaseStatus, string> _Callback;

    private PurchaseManager()
    {
        GoogleIABManager.queryInventorySucceededEvent += OnInventory;
        GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
        GoogleIAB.init(PUBLIC_KEY);
    }

    /// <summary>
    /// How many products the app store described; 0 until the first answer.
    /// </summary>
    public int ProductFetchedCount { get; private set; }

    public void RequestProductData()
    {
        List<string> skus = Store.InAppItems.ConvertAll(i => i.ProductId).FindAll(s => !string.IsNullOrEmpty(s));
        GoogleIAB.queryInventory(skus.ToArray());
    }

    public void PurchaseProduct(string productId, Action<PurchaseStatus, string> callback)
    {
        PurchaseProduct(productId, null, callback);
    }

    /// <summary>
    /// The callback gets Success with the receipt, Cancelled, or Failure with no receipt. id, the
    /// store item's id, goes with the purchase as its payload.
    /// </summary>
    public void PurchaseProduct(string productId, string id, Action<PurchaseStatus, string> callback)
    {
        Util.Log("[PurchaseManager] PurchaseProduct: " + productId);
        _Callback = callback;
        GoogleIAB.purchaseProduct(productId, id ?? string.Empty);
    }

    /// <summary>
    /// A remove-ads purchase still owned is kept for restoring.
    /// </summary>
    private void OnInventory(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
    {
        ProductFetchedCount = products.Count;
        Store.UpdateStoreItems(products);
        StoreItem removeAds = Store.GetRemoveAdsItem();
        Store.RemoveAdRestoreItem = removeAds != null ? purchases.Find(p => p.productId == removeAds.ProductId) : null;
    }

    private void OnPurchaseSucceeded(GooglePurchase purchase)
    {
        StoreItem item = Store.GetStoreItemByIdentifier(purchase.productId);
        if (item == null || item.Type != StoreItemType.OneTime)
        {
            GoogleIAB.consumeProduct(purchase.productId);
        }
        Answer(PurchaseStatus.Success, purchase.originalJson);
    }

    private void OnPurchaseFailed(string error, int response)
    {
        Util.Log("[PurchaseManager] Purchase failed: " + error);
        bool cancelled = response == BILLING_RESPONSE_USER_CANCELED || response == IABHELPER_USER_CANCELLED;
        Answer(cancelled ? PurchaseStatus.Cancelled : PurchaseStatus.Failure, null);
    }

    private void Answer(PurchaseStatus status, string receipt)
    {
        Action<PurchaseStatus, string> callback = _Callback;
        _Callback = null;
        if (callback != null)
        {
            callback(status, receipt);
        }
    }
}
