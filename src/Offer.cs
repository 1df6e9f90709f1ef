using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// A special offer from the server: "id", "ge" the game element bought, "tt" title, "ds"
/// description, "c" cost in "cur" (usd, coin or jade), "pid" app store product, "img" and "th"
/// its pictures, "ch"/"cl" the character and colour it shows ("ac" animated), "st" show a
/// countdown of "du" seconds from when it is first seen, "et" its end time (server unix time),
/// "cmp" composed from "tpl" (list view) and "tpd" (detail view) instead of a picture.
/// </summary>
public class Offer : BaseModel
{
    private long _ServerTimeStamp;
    private DateTime _ReceivedTime = DateTime.UtcNow;

    public Offer(IDictionary<string, object> doc, long serverTimeStamp) : base(doc)
    {
        _ServerTimeStamp = serverTimeStamp;
    }

    public string GameElementId { get { return GetString("ge"); } }
    public string Title { get { return GetString("tt"); } }
    public string Description { get { return GetString("ds"); } }
    public float Cost { get { return GetFloat("c"); } }
    public string Currency { get { return GetString("cur"); } }
    public string ProductId { get { return GetString("pid"); } }
    public string ImageURL { get { return GetString("img"); } }
    public string ThumbnailImage { get { return GetString("th"); } }
    public bool IsAnimateCharacter { get { return GetBool("ac"); } }
    public bool IsShowTimer { get { return GetBool("st"); } }
    public bool IsComposable { get { return GetBool("cmp"); } }

    public bool IsInAppPurchase
    {
        get { return Currency == GameElementCurrencyType.USD; }
    }

    public bool IsTimeLimited
    {
        get { return GetLong("et") > 0; }
    }

    /// <summary>
    /// The time left until the offer ends, as "2d 5h" or "5h 3m".
    /// </summary>
    public string TimeString
    {
        get
        {
            TimeSpan left = TimeSpan.FromSeconds(GetLong("et") - _ServerTimeStamp) - (DateTime.UtcNow - _ReceivedTime);
            return left.Days > 0 ? string.Format("{0}d {1}h", left.Days, left.Hours) : string.Format("{0}h {1}m", left.Hours, left.Minutes);
        }
    }

    public Character OfferCharacter
    {
        get { return CharacterManager.GetCharacterById(GetString("ch")); }
    }

    public CharacterColor OfferCharacterColor
    {
        get { return OfferCharacter != null ? OfferCharacter.GetCharacterColourById(GetString("cl")) : null; }
    }

    public OfferTemplate Template
    {
        get { return new OfferTemplate(Get<IDictionary<string, object>>("tpl")); }
    }

    public OfferTemplateDetail TemplateDetail
    {
        get { return new OfferTemplateDetail(Get<IDictionary<string, object>>("tpd")); }
    }

    private static string TimestampKey(string id)
    {
        return "offer_seen_" + id;
    }

    /// <summary>
    /// When the offer was first seen and how long it runs from then; now while no stamp is stored
    /// (before it is first seen, or once logout has cleared the stamps).
    /// </summary>
    public OfferSeenTimestamp GetOfferTimestamp()
    {
        int shown = LocalStorage.Instance.GetIntOrDefault(TimestampKey(Id));
        return new OfferSeenTimestamp(shown == 0 ? DateTime.Now : new DateTime(1970, 1, 1).AddSeconds(shown), TimeSpan.FromSeconds(GetInt("du")));
    }

    /// <summary>
    /// Stamps the offer as seen now unless it was seen before.
    /// </summary>
    public void SetOfferTimestamp()
    {
        if (LocalStorage.Instance.GetIntOrDefault(TimestampKey(Id)) == 0)
        {
            SetOfferTimestamp(DateTime.Now);
        }
    }

    public void SetOfferTimestamp(DateTime shown)
    {
        SetHomeOfferTimestamp(Id, (int)(shown - new DateTime(1970, 1, 1)).TotalSeconds);
    }

    public static void SetHomeOfferTimestamp(string id, int unixTimestamp)
    {
        LocalStorage.Instance.SetInt(TimestampKey(id), unixTimestamp);
    }

    public static List<Offer> GetOffersFromArray(JsonArray array, long serverTimeStamp)
    {
        List<Offer> offers = new List<Offer>();
        foreach (object doc in array)
        {
            offers.Add(new Offer((IDictionary<string, object>)doc, serverTimeStamp));
        }
        return offers;
    }
}

/// <summary>
/// A composed offer in the list: "ds" its discount text, "cp" whether it holds a card pack.
/// </summary>
public class OfferTemplate : BaseModel
{
    public OfferTemplate(IDictionary<string, object> doc) : base(doc) { }
    public string Discount { get { return GetString("ds"); } }
    public bool IsCardPack { get { return GetBool("cp"); } }
}

/// <summary>
/// A composed offer in detail: "pd" its price, and up to three items "ch", "cd" and "tn".
/// </summary>
public class OfferTemplateDetail : BaseModel
{
    public OfferTemplateDetail(IDictionary<string, object> doc) : base(doc) { }
    public OfferPriceDetails PriceDetails { get { return new OfferPriceDetails(Get<IDictionary<string, object>>("pd")); } }
    public OfferTemplateItem CharacterItem { get { return new OfferTemplateItem(Get<IDictionary<string, object>>("ch")); } }
    public OfferTemplateItem CardItem { get { return new OfferTemplateItem(Get<IDictionary<string, object>>("cd")); } }
    public OfferTemplateItem TauntItem { get { return new OfferTemplateItem(Get<IDictionary<string, object>>("tn")); } }
}

/// <summary>
/// "ds" discount, "usd" the price in dollars, "v" and "cur" the in-game price: texts shown as
/// they come.
/// </summary>
public class OfferPriceDetails : BaseModel
{
    public OfferPriceDetails(IDictionary<string, object> doc) : base(doc) { }
    public string Discount { get { return GetString("ds"); } }
    public string PriceInDollar { get { return GetString("usd"); } }
    public string InGameValue { get { return GetString("v"); } }
    public string InGameCurrency { get { return GetString("cur"); } }
}

/// <summary>
/// One item of a composed offer: "vis" shown, "ic" icon, "it" icon text, "lb" label, "v" and
/// "cur" its own price.
/// </summary>
public class OfferTemplateItem : BaseModel
{
    public OfferTemplateItem(IDictionary<string, object> doc) : base(doc) { }
    public bool IsVisible { get { return GetBool("vis"); } }
    public string Icon { get { return GetString("ic"); } }
    public string IconText { get { return GetString("it"); } }
    public string Label { get { return GetString("lb"); } }
    public string Currency { get { return GetString("cur"); } }
    public string Value { get { return GetString("v"); } }
}
