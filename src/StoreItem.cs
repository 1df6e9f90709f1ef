using System;
using System.Globalization;
using System.Xml.Serialization;

/// <summary>
/// A pack of the "Store" resource (XML): an in-app product (Type Consumable, OneTime or Offer,
/// priced in dollars) or a Local pack of coins priced in jade. Prices come from the app store's
/// product details once fetched, else from Price.
/// </summary>
public class StoreItem
{
    public string Id;
    public string Name;
    public string ProductId;
    public string Type;
    public string Image;
    public int Quantity;

    [XmlElement("Price")]
    public float _DefaultPrice;

    [XmlIgnore]
    public GoogleSkuInfo GoogleSkuInfo;

    private bool HasStorePrice
    {
        get { return GoogleSkuInfo != null && !string.IsNullOrEmpty(GoogleSkuInfo.price); }
    }

    public double CurrentPrice
    {
        get { return HasStorePrice ? GoogleSkuInfo.priceAmountMicros / 1000000.0 : Math.Round(_DefaultPrice, 2); }
    }

    public string CurrentPriceStr
    {
        get { return HasStorePrice ? GoogleSkuInfo.price : "$" + _DefaultPrice.ToString("0.00", CultureInfo.InvariantCulture); }
    }

    public string CurrencyCode
    {
        get { return HasStorePrice ? GoogleSkuInfo.priceCurrencyCode : "USD"; }
    }
}
