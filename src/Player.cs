using System.Collections.Generic;

/// <summary>
/// The server's player record: "un" username, "nm" name, "em" email, "fbid" Facebook id, "uc"
/// unlocked content ids, "cu" unlocked card ids, "fu" unlocked game features, "cd" cards held
/// ({ "id", "qt" }), "tn" the active taunt of each pack; its stats (PlayerStat) share the record.
/// </summary>
public class Player : BaseModel
{
    public Player(IDictionary<string, object> doc) : base(doc)
    {
        PlayerStat = new PlayerStat(doc);
    }

    public PlayerStat PlayerStat { get; private set; }

    public string Username
    {
        get { return GetString("un"); }
    }

    public string Name
    {
        get { return GetString("nm"); }
    }

    public string Email
    {
        get { return GetString("em"); }
    }

    public string FacebookId
    {
        get { return GetString("fbid"); }
    }

    public void SetEmail(string email)
    {
        Set("em", email);
    }

    private List<string> _UnlockedContent, _CardsUnlocked, _GameFeaturesUnlocked;

    public List<string> UnlockedContent
    {
        get { return _UnlockedContent ?? (_UnlockedContent = GetStringList("uc") ?? new List<string>()); }
    }

    public List<string> CardsUnlocked
    {
        get { return _CardsUnlocked ?? (_CardsUnlocked = GetStringList("cu") ?? new List<string>()); }
    }

    public List<string> GameFeaturesUnlocked
    {
        get { return _GameFeaturesUnlocked ?? (_GameFeaturesUnlocked = GetStringList("fu") ?? new List<string>()); }
    }

    public List<string> GetUnlockedContentStartingWith(string prefix)
    {
        return UnlockedContent.FindAll(id => id.StartsWith(prefix));
    }

    private PlayerCardItemCollection _Cards;
    public PlayerCardItemCollection Cards
    {
        get { return _Cards ?? (_Cards = new PlayerCardItemCollection(Get<IEnumerable<object>>("cd"))); }
    }

    private Dictionary<string, TauntInfo> _Taunts;
    /// <summary>
    /// The active taunt of each pack, keyed by pack name.
    /// </summary>
    public Dictionary<string, TauntInfo> Taunts
    {
        get
        {
            if (_Taunts == null)
            {
                _Taunts = new Dictionary<string, TauntInfo>();
                foreach (string id in GetStringList("tn") ?? new List<string>())
                {
                    UpdateActiveTaunt(id);
                }
            }
            return _Taunts;
        }
    }

    /// <summary>
    /// The text of the pack's active taunt, null when none is set.
    /// </summary>
    public string GetTauntByPackName(string packName)
    {
        TauntInfo taunt;
        return Taunts.TryGetValue(packName, out taunt) ? taunt.Taunt : null;
    }

    /// <summary>
    /// The taunt becomes the active one of its pack; an unknown id changes nothing.
    /// </summary>
    public void UpdateActiveTaunt(string tauntId)
    {
        TauntInfo taunt = TauntPackManager.GetTauntById(tauntId);
        if (taunt != null)
        {
            Taunts[taunt.PackInfo.Name] = taunt;
        }
    }

    /// <summary>
    /// The server time of the last hourly reward claimed.
    /// </summary>
    public void UpdateLastClaimedTimeStamp(long serverTimeStamp)
    {
        Set("hrc", serverTimeStamp);
    }
}
