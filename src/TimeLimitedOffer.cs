/*
 * Stores the home special offer in local storage as serialized JSON and keeps a static cached
 * copy. Save writes the record, stamps when the offer was seen and marks the cache dirty, so the
 * next CurrentOffer read reloads it from storage. Load also assigns the new offer to
 * NinjumpAPI.HomeSpecialOffer. The purchase and popup-shown flags are stored separately and saved
 * on every set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SimpleJson;


public class TimeLimitedOffer : Offer
{

  #region Constructor

  public TimeLimitedOffer(IDictionary<string, object> doc, long serverTimeStamp) : base(doc, serverTimeStamp)
  {
  }

  #endregion Constructor

  #region Public Properties

  private OfferSeenTimestamp _OfferTimestamp;
  public OfferSeenTimestamp OfferTimestamp
  {
    get
    {
      if (_OfferTimestamp == null)
      {
        _OfferTimestamp = GetOfferTimestamp();
      }

      return _OfferTimestamp;
    }
  }

  public TimeSpan OfferTimeRemaining
  {
    // Both this property and LastOfferShownTime return MinValue when there is no seen timestamp.
    get { return OfferTimestamp == null ? TimeSpan.MinValue : OfferTimestamp.RemainingTime; }
  }

  public DateTime LastOfferShownTime
  {
    get { return OfferTimestamp == null ? DateTime.MinValue : OfferTimestamp.ShownTimestamp; }
  }

  /// <summary>
  /// Starts as true so that the first CurrentOffer read loads from storage, and a null cache also
  /// forces a reload.
  /// </summary>
  private static bool IsDirty = true;
  private static TimeLimitedOffer _CurrentOffer;
  public static TimeLimitedOffer CurrentOffer
  {
    get
    {
      if (IsDirty || _CurrentOffer == null)
      {
        _CurrentOffer = Load();
        IsDirty = false;
      }

      return _CurrentOffer;
    }
  }

  public static bool IsPurchased
  {
    get { return LocalStorage.Instance.GetBoolOrDefault("home_offer_purchased"); }
    set { LocalStorage.Instance.SetBool("home_offer_purchased", value); LocalStorage.Instance.Save(); }
  }

  public static bool IsFullPopupShown
  {
    get { return LocalStorage.Instance.GetBoolOrDefault("home_offer_popup_shown"); }
    set { LocalStorage.Instance.SetBool("home_offer_popup_shown", value); LocalStorage.Instance.Save(); }
  }
  #endregion Public Properties

  #region Save/Load

  public void Save()
  {
    string json = SimpleJson.SimpleJson.SerializeObject(this._Record);
    LocalStorage.Instance.SetString("home_offer", json);
    LocalStorage.Instance.Save();
    SetOfferTimestamp();
    IsDirty = true;
  }

  public static TimeLimitedOffer Load()
  {
    string json = LocalStorage.Instance.GetString("home_offer");

    if (string.IsNullOrEmpty(json))
    {
      return null;
    }

    IDictionary<string, object> doc = (IDictionary<string, object>)SimpleJson.SimpleJson.DeserializeObject(json);
    // The server timestamp passed in is the device's current UTC time as a Unix timestamp.
    return NinjumpAPI.HomeSpecialOffer = new TimeLimitedOffer(doc, Util.ToUnixTimestamp(DateTime.UtcNow));
  }

  public static void ClearCurrentOffer()
  {
    // Only the cache is cleared. Storage still holds the offer, so the next CurrentOffer read
    // reloads it.
    _CurrentOffer = null;
  }
  #endregion Save/Load
}
