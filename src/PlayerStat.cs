using System.Collections.Generic;

/// <summary>
/// A player's stats as the server sends them: "nm" name, "coin", "jade", "xp", "md" medals, "tr"
/// trophies, "rt" races, "rw" races won, "ht" hits, "dt" deaths, "sh" league shield, "ch" and
/// "cl" the character and colour worn, "av" avatar URL, "dmc" daily missions completed.
/// </summary>
public class PlayerStat : BaseModel
{
    public PlayerStat(IDictionary<string, object> doc) : base(doc)
    {
    }

    public string Name { get { return GetString("nm"); } }

    public int Coins
    {
        get { return GetInt("coin"); }
        set { Set("coin", value); }
    }

    public int Jade
    {
        get { return GetInt("jade"); }
        set { Set("jade", value); }
    }

    public int XP { get { return GetInt("xp"); } }

    public int Medals { get { return GetInt("md"); } }

    public int Trophies { get { return GetInt("tr"); } }

    public int RacesTotal { get { return GetInt("rt"); } }

    public int RacesWon { get { return GetInt("rw"); } }

    public int Hits { get { return GetInt("ht"); } }

    public int Deaths { get { return GetInt("dt"); } }

    public string ShieldType { get { return GetString("sh"); } }

    public int DailyMissionCompleted { get { return GetInt("dmc"); } }

    public string AvatarURL { get { return GetString("av"); } }

    public string CurrentCharacter
    {
        get { return GetString("ch"); }
        set { Set("ch", value); }
    }

    public string CurrentCharacterColour
    {
        get { return GetString("cl"); }
        set { Set("cl", value); }
    }

    public string CurrentCharacterAtlas
    {
        get
        {
            Character character = CharacterManager.GetCharacterById(CurrentCharacter);
            return character != null ? character.CharacterAtlas : null;
        }
    }

    /// <summary>
    /// Every field of doc replaces the one held.
    /// </summary>
    public void UpdatePlayerStats(IDictionary<string, object> doc)
    {
        foreach (KeyValuePair<string, object> field in doc)
        {
            Set(field.Key, field.Value);
        }
    }

    public void UpdatePlayerStats(PlayerStat playerStat)
    {
        UpdatePlayerStats(playerStat._Record);
    }

    /// <summary>
    /// The stats of each player in a leaderboard, whose fields hold one player each.
    /// </summary>
    public static List<PlayerStat> GetPlayerStatsFromJSON(IDictionary<string, object> doc)
    {
        List<PlayerStat> stats = new List<PlayerStat>();
        foreach (object player in doc.Values)
        {
            stats.Add(new PlayerStat((IDictionary<string, object>)player));
        }
        return stats;
    }
}
