// Stands in for Prime31's Google In-App Billing plug-in (GoogleIAB, GoogleIABManager, GoogleSkuInfo,
// GooglePurchase). Billing answers unpaid: nothing is owned and a purchase fails. Answers come on
// the next frame.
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
	internal static void NotBought(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
}

public static class GoogleIAB
{
	public static void init(string publicKey)
	{
		Debug.Log("[GoogleIAB] init");
	}

	public static void queryInventory(string[] skus)
	{
		Debug.Log("[GoogleIAB] queryInventory " + string.Join(",", skus));
		var infos = new List<GoogleSkuInfo>();
		// Each SKU comes back with only its productId, so its price fields stay null and zero,
		// unlike Google Play, which fills in each listed product's price.
		foreach (string sku in skus) infos.Add(new GoogleSkuInfo { productId = sku });
		Prime31.AbstractManager.Later(() => GoogleIABManager.Inventory(new List<GooglePurchase>(), infos));
	}

	public static void purchaseProduct(string sku, string developerPayload = "")
	{
		Debug.Log("[GoogleIAB] purchaseProduct " + sku + ": refused, nothing is paid");
		Prime31.AbstractManager.Later(() => GoogleIABManager.NotBought("Purchase refused: no payment (billing stand-in)", 6));
	}

	public static void consumeProduct(string sku) { Debug.Log("[GoogleIAB] consumeProduct " + sku); }
}
