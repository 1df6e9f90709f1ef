// Stands in for Prime31's Google In-App Billing plug-in (GoogleIAB, GoogleIABManager, GoogleSkuInfo,
// GooglePurchase). Billing answers unpaid: a purchase fails unless a test's own call to
// GoogleIAB.SetPurchaseSucceedsForTest(true) made it succeed. Answers come on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleSkuInfo
{
	public string productId, price, priceCurrencyCode;
	public long priceAmountMicros;
}

public class GooglePurchase
{
	public string productId, originalJson;
}

public class GoogleIABManager : Prime31.AbstractManager
{
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;

	internal static void Inventory(List<GooglePurchase> p, List<GoogleSkuInfo> s) { queryInventorySucceededEvent?.Invoke(p, s); }
	internal static void Bought(GooglePurchase p) { purchaseSucceededEvent?.Invoke(p); }
	internal static void NotBought(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
}

public static class GoogleIAB
{
	static bool s_Succeed;
	static readonly List<GooglePurchase> s_Owned = new List<GooglePurchase>();

	/// <summary>For tests only: make the following purchases succeed (true) or fail again (false).</summary>
	public static void SetPurchaseSucceedsForTest(bool succeed) { s_Succeed = succeed; }

	public static void init(string publicKey)
	{
		Debug.Log("[GoogleIAB] init");
	}

	public static void queryInventory(string[] skus)
	{
		Debug.Log("[GoogleIAB] queryInventory " + string.Join(",", skus));
		var infos = new List<GoogleSkuInfo>();
		foreach (string sku in skus) infos.Add(new GoogleSkuInfo { productId = sku });
		var owned = new List<GooglePurchase>(s_Owned);
		Prime31.AbstractManager.Later(() => GoogleIABManager.Inventory(owned, infos));
	}

	public static void purchaseProduct(string sku, string developerPayload = "")
	{
		Debug.Log("[GoogleIAB] purchaseProduct " + sku + (s_Succeed ? " (test: succeeds)" : ": refused, nothing is paid"));
		if (!s_Succeed)
		{
			Prime31.AbstractManager.Later(() => GoogleIABManager.NotBought("Purchase refused: no payment (billing stand-in)", 6));
			return;
		}
		string order = "TEST." + Guid.NewGuid().ToString("N");
		var p = new GooglePurchase { productId = sku, originalJson = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object> { { "orderId", order }, { "productId", sku }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 }, { "developerPayload", developerPayload }, { "purchaseToken", order } }) };
		s_Owned.Add(p);
		Prime31.AbstractManager.Later(() => GoogleIABManager.Bought(p));
	}

	public static void consumeProduct(string sku)
	{
		Debug.Log("[GoogleIAB] consumeProduct " + sku);
		s_Owned.RemoveAll(o => o.productId == sku);
	}
}
