/*
 * Wraps server records for gifts and for the reward items they carry, reading fields by key and
 * building lists of them from JSON arrays.
 */
using System.Collections.Generic;

using SimpleJson;
using Schema = NinjumpDash.APISchemas;

public class RewardItem : BaseModel
{
    public RewardItem(IDictionary<string, object> doc) : base(doc)
    {
    }

    public string RewardType
    {
        get { return GetString("tp"); }
    }

    public string GameElementId
    {
        get { return GetString("ge"); }
    }

    public int Quantity
    {
        get { return GetInt("qt"); }
    }

    /// <summary>
    /// Builds a template record with an empty type and id and zero quantity, using the same keys
    /// the properties read.
    /// </summary>
    public static IDictionary<string, object> GetEmptyRewardItemDocument()
    {
        return new Dictionary<string, object>() { { "tp", string.Empty }, { "ge", string.Empty }, { "qt", 0 } };
    }

    public static RewardItem GetRewardItemFromDoc(IDictionary<string, object> doc)
    {
        return new RewardItem(doc);
    }

    public static List<RewardItem> GetRewardItemFromDoc(JsonArray array)
    {
        // A null array gives null rather than an empty list, and elements that are null or not
        // objects are skipped.
        List<RewardItem> rewards = null;
        if (array != null)
        {
            rewards = new List<RewardItem>();
            foreach (var val in array)
            {
                if (val != null && val is IDictionary<string, object>)
                {
                    rewards.Add(GetRewardItemFromDoc((IDictionary<string, object>)val));
                }
            }
        }

        return rewards;
    }
}

public class ServerGift : BaseModel
{
    public ServerGift(IDictionary<string, object> doc) : base(doc)
    {
    }

    public string Id
    {
        // Gift fields use keys from the shared API schema, unlike the literal keys in RewardItem.
        get { return GetString(Schema.ServerGift.Id); }
    }
    public string Username
    {
        get { return GetString(Schema.ServerGift.Username); }
    }
    public string GiftType
    {
        get { return GetString(Schema.ServerGift.GiftType); }
    }
    public string GiftValue
    {
        get { return GetString(Schema.ServerGift.GiftValue); }
    }

    public long CreatedTimeStamp
    {
        get { return GetLong(Schema.ServerGift.CreatedTimeStamp); }
    }

    public static List<ServerGift> GetServerGiftsFromJsonArray(JsonArray array)
    {
        // Unlike the RewardItem version, a null or empty array gives an empty list. Every element
        // must be an object, because the loop casts each one and a non-object throws
        // InvalidCastException.
        List<ServerGift> serverGifts = new List<ServerGift>();

        if (array != null && array.Count > 0)
        {
            foreach (IDictionary<string, object> dict in array)
            {
                serverGifts.Add(new ServerGift(dict));
            }
        }

        return serverGifts;
    }
}
