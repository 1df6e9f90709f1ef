/*
 * Loads level definitions from the "Levels" JSON resource into one lazily created LevelManager and
 * answers static lookups over them. It also picks the next level to play from the player's profile
 * level and a random roll, and records the last played level and its weather streak in
 * LocalStorage. LevelInfo wraps each level's dictionary: most fields are read on every access,
 * while parsed CSV lists and power distributions are cached per instance. LoadingTips deserializes
 * the tip lists from resources the first time they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SimpleJson;
using UnityEngine;

/// <summary>
/// One instance holds every level, and each element of the JSON array becomes a LevelInfo through
/// the converter passed to BaseCollection.
/// </summary>
public class LevelManager : BaseCollection<LevelInfo>
{
    /// <summary>
    /// Set only by LoadLevels, and only when the resource parses and contains a "Levels" key.
    /// </summary>
    private static LevelManager _Instance;
    public LevelManager(JsonArray levels)
        : base(levels, d => new LevelInfo(d))
    { }

    /// <summary>
    /// Loads on first access, and every lookup below goes through this property, so the first call
    /// to any of them triggers loading.
    /// </summary>
    public static IEnumerable<LevelInfo> AllLevels
    {
        get
        {
            if (_Instance == null)
                LoadLevels();

            return _Instance._Items.AsEnumerable();
        }
    }

    static void LoadLevels()
    {
        var doc = Util.DeSerializeJsonDocFromResource("Levels");
        if (doc != null && doc.ContainsKey("Levels"))
        {
            _Instance = new LevelManager((JsonArray)doc["Levels"]);
        }
    }

    /// <summary>
    /// Like the other lookups, returns null when nothing matches and the first match in collection
    /// order when values repeat.
    /// </summary>
    public static LevelInfo GetLevelInfoByLevelNumber(int levelNo)
    {
        return AllLevels.FirstOrDefault(l => l.LevelNumber == levelNo);
    }

    public static LevelInfo GetLevelByName(string name)
    {
        return AllLevels.FirstOrDefault(l => l.Name == name);
    }

    public static LevelInfo GetLevelByMapName(string mapName)
    {
        return AllLevels.FirstOrDefault(l => l.MapName == mapName);
    }

    /// <summary>
    /// Found by the literal name "Tutorial" and searched again on each read.
    /// </summary>
    public static LevelInfo TutorialLevel
    {
        get
        {
            return AllLevels.FirstOrDefault(l => l.Name == "Tutorial");
        }
    }

    /// <summary>
    /// A nonzero levelID must match a loaded level, because curLevel is used without a null check.
    /// </summary>
    public static LevelInfo GetNextLevelFrom(int levelID)
    {
        if(levelID == 0)
        {
            return AllLevels.FirstOrDefault(l => l.LevelNumber == 3);//Jump to snow track for 1st time
        }
        var curLevel = GetLevelInfoByLevelNumber(levelID);
        // Players at profile level 3 or below move to the current level's OtherLevel + 1. Example
        // with 12 levels: OtherLevel 4 gives 5. On a non-rainy level, OtherLevel 11 gives 12,
        // which is at least the count, so 10 is used. On a rainy level, a result equal to the
        // tutorial's number wraps to 1.
        if(PlayerProfile.Level <= 3 )
        {
            levelID = curLevel.OtherLevel + 1;

            if(curLevel.WeatherType == WeatherType.Rainy)
                levelID = levelID == TutorialLevel.LevelNumber ? 1 : levelID;
            else
                levelID = levelID >= AllLevels.Count() ? 10 : levelID; 
        }
        else
        {
            var lastPlayedWeather = (WeatherType)LocalStorage.Instance.GetIntOrDefault("Last_Played_Weather");
            // A stored Unknown weather is reported as Normal.
            lastPlayedWeather = lastPlayedWeather == WeatherType.Unknown ? WeatherType.Normal : lastPlayedWeather;
            var count = LocalStorage.Instance.GetIntOrDefault("Last_Played_Weather_Count");
            // Integer Random.Range excludes the maximum, so the roll is 1 to 9, and rolls 1 to 3
            // take the first branch.
            var probability = UnityEngine.Random.Range(1, 10); // 30% other track, 70% same track

            if(probability <= 3)
            {
                // On a low roll, a Normal-weather level advances to the next level number and any
                // other weather moves to OtherLevel + 1; a result equal to the tutorial's number
                // wraps to 1.
                if(curLevel.WeatherType == WeatherType.Normal)
                    levelID = curLevel.LevelNumber +1;
                else
                    levelID = curLevel.OtherLevel + 1;

                levelID = levelID == TutorialLevel.LevelNumber ? 1 : levelID;
            }
            else
            {
                // Otherwise the rule flips: a Rainy level advances by number, any other weather
                // goes to OtherLevel + 1, and a result at or beyond the level count becomes 10.
                // Example: level 7, Rainy, with 12 levels, gives 8.
                if(curLevel.WeatherType == WeatherType.Rainy)
                    levelID = curLevel.LevelNumber +1;
                else
                    levelID = curLevel.OtherLevel + 1;

                levelID = levelID >= AllLevels.Count() ? 10 : levelID;
            }
            Debug.Log(string.Format("Probability: {0} Old Weather: {1} Old Level: {2} Current Level: {3}",probability,lastPlayedWeather,curLevel.LevelNumber,levelID));
	    }
        // Returns null if no level carries the computed number.
        return AllLevels.FirstOrDefault( l => l.LevelNumber == levelID );
    }

    /// <summary>
    /// Tracks a weather streak. Playing Rainy twice in a row leaves the count at 2, and a following
    /// Normal level stores Normal with the count reset to 1. The level must exist, since its
    /// WeatherType is read without a check.
    /// </summary>
    public static void UpdateLastPlayedLevel(int levelID)
    {
        LocalStorage.Instance.SetInt("Last_Played_Level", levelID);
        var level = GetLevelInfoByLevelNumber(levelID);
        var lastPlayedWeather = (WeatherType) LocalStorage.Instance.GetIntOrDefault("Last_Played_Weather");
        if(level.WeatherType == lastPlayedWeather)
            LocalStorage.Instance.Increment("Last_Played_Weather_Count");
        else
        {
            LocalStorage.Instance.SetInt("Last_Played_Weather", (int)level.WeatherType);
            LocalStorage.Instance.SetInt("Last_Played_Weather_Count", 1);
        }
    }

    /// <summary>
    /// Read from and written to LocalStorage on every access, with no cached copy.
    /// </summary>
    public static bool IsRainSelected
    {
        get
        {
            return LocalStorage.Instance.GetBool("is_rain_selected");
        }
        set
        {
            LocalStorage.Instance.SetBool("is_rain_selected", value);
        }
    }
}

/// <summary>
/// Read-only view of one level's dictionary. Scalar properties query the dictionary on each read,
/// while the array-valued ones parse once and keep the result.
/// </summary>
public class LevelInfo : BaseModel
{
    /// <summary>
    /// XmlIgnore keeps XmlSerializer off this scene object; it is not filled from the level
    /// dictionary.
    /// </summary>
    [XmlIgnore]
    public GameObject CheckpointGameObject;

    public LevelInfo(IDictionary<string, object> doc)
        : base(doc)
    { }

    public int LevelNumber
    {
        get
        {
            return GetInt("LevelNumber");
        }
    }

    [XmlIgnore]
    public string LevelNumberStr
    {
        get
        {
            // Zero-pads to two digits: level 3 gives "Level_03", and level 12 gives "Level_12".
            return string.Format("Level_{0:00}", LevelNumber);
        }
    }

    public string Name
    {
        get
        {
            return GetString("Name");
        }
    }

    public string MapName
    {
        get
        {
            return GetString("MapName");
        }
    }

    public WeatherType WeatherType
    {
        get
        {
            // Enum.Parse is case-sensitive here and throws if the stored text names no WeatherType
            // member; the text is parsed again on every read.
            return (WeatherType)System.Enum.Parse(typeof(WeatherType), GetString("WeatherType"));
        }

    }

    /// <summary>
    /// LevelManager.GetNextLevelFrom moves to OtherLevel + 1.
    /// </summary>
    public int OtherLevel
    {
        get
        {
            return GetInt("OtherLevel");
        }
    }

    public string AILevelCSV
    {
        get
        {
            return GetString("AILevelCSV");
        }
    }

    string[] _AILevel;
    [XmlIgnore]
    public string[] AILevel
    {
        get
        {
            // Split on commas once and cached, so "2,3" yields two entries and an empty string
            // yields one empty entry.
            if (_AILevel == null)
                _AILevel = AILevelCSV.Split(',');

            return _AILevel;
        }
    }


    public string AICharacterCSV
    {
        get
        {
            return GetString("AICharacterCSV");
        }
    }

    string[] _AICharacters;
    [XmlIgnore]
    public string[] AICharacters
    {
        get
        {
            // Same split-once caching as AILevel.
            if (_AICharacters == null)
                _AICharacters = AICharacterCSV.Split(',');

            return _AICharacters;
        }
    }

    public string PowerDistributionResource
    {
        get
        {
            return GetString("PowerDistributionResource");
        }
    }

    List<PowerStruct> _PowerDistributionSP;
    List<PowerStruct> _PowerDistributionMP;
    [XmlIgnore]
    public List<PowerStruct> PowerDistribution
    {
        get
        {
            // The game mode is checked on each read. Single-player uses this level's own resource,
            // other modes load "PowerDistributionAll", and each mode keeps its own cache, so
            // switching modes does not discard the other.
            if(GameManager.Instance.m_GameMode == GameMode.Single)
            {
                if (_PowerDistributionSP == null)
                    _PowerDistributionSP = Util.DeSerializeFromResource<List<PowerStruct>>(PowerDistributionResource);

                return _PowerDistributionSP;
            }
            else
            {
                if (_PowerDistributionMP == null)
                    _PowerDistributionMP = Util.DeSerializeFromResource<List<PowerStruct>>("PowerDistributionAll");

                return _PowerDistributionMP;    
            }
        }
    }

    public string CoinsAwardedCSV
    {
        get
        {
            return GetString("CoinsAwardedCSV");
        }
    }

    int[] _CoinsAwarded;
    [XmlIgnore]
    public int[] CoinsAwarded
    {
        get
        {
            // "10,20,30" becomes {10, 20, 30}. Convert.ToInt32 throws FormatException on a
            // non-numeric entry, and the array is cached after the first successful parse.
            if (_CoinsAwarded == null)
                _CoinsAwarded = Array.ConvertAll<string, int>(CoinsAwardedCSV.Split(','), Convert.ToInt32);

            return _CoinsAwarded;
        }
    }

    public int Sequence
    {
        get
        {
            return GetInt("Sequence");
        }
    }

    public int EnergyRequired
    {
        get
        {
            return GetInt("EnergyRequired");
        }
    }

    public bool IsInitiallyUnlocked
    {
        get
        {
            return GetBool("IsInitiallyUnlocked");
        }
    }

    public bool IsMultiplayerLevel
    {
        get
        {
            return GetBool("IsMultiplayerLevel");
        }
    }

    public int MultiplayerSequence
    {
        get
        {
            return GetInt("MultiplayerSequence");
        }
    }

    public int MinimumPositionToUnlock
    {
        get
        {
            return GetInt("MinimumPositionToUnlock");
        }
    }

    public int XPPerPowerCollected
    {
        get
        {
            return GetInt("XPPerPowerCollected");
        }
    }

    public int XPPerSecondsBelowPar
    {
        get
        {
            return GetInt("XPPerSecondsBelowPar");
        }
    }

    public int XPPerPowerHit
    {
        get
        {
            return GetInt("XPPerPowerHit");
        }
    }

    public int XPPerPowerHitBy
    {
        get
        {
            return GetInt("XPPerPowerHitBy");
        }
    }

    public int XPPerDeath
    {
        get
        {
            return GetInt("XPPerDeath");
        }
    }

    /// <summary>
    /// Unlike the properties above, this is a plain field and is not read from the level
    /// dictionary.
    /// </summary>
    public float ParRaceTime;

    public string GetKey(string keyFormat)
	{
        // The {0} placeholder in keyFormat receives the level number, unpadded.
        return string.Format(keyFormat, LevelNumber);
    }

    #region Stats

    private void IncrementStat(string key, float value)
    {
        // Read-modify-write: a missing key reads through GetFloatOrDefault before value is added.
        LocalStorage.Instance.SetFloat(key, LocalStorage.Instance.GetFloatOrDefault(key) + value);
    }

    /// <summary>
    /// Appends field to LocalStorageKeys.LEVEL_FORMAT before formatting, so field must not contain
    /// unbalanced braces or string.Format throws. Missing stats come back through
    /// GetFloatOrDefault.
    /// </summary>
    public float this[string field]
    {
        get
        {
            var key = GetKey(LocalStorageKeys.LEVEL_FORMAT + field);

            return LocalStorage.Instance.GetFloatOrDefault(key);
        }
    }
    
    #endregion
}

/// <summary>
/// Each list is deserialized on first read, and if deserialization yields null the next read tries
/// again. LoadTips and LoadSubTips can also be called directly to reload.
/// </summary>
public class LoadingTips
{
    static List<Tip> _Tips;
    static List<SubTip> _SubTips;

    public static List<Tip> Tips
    {
        get
        {
            if (_Tips == null)
                LoadTips();

            return _Tips;
        }
    }
    public static List<SubTip> SubTips
    {
        get
        {
            if (_SubTips == null)
                LoadSubTips();

            return _SubTips;
        }
    }
    
    public static void LoadTips()
    {
        _Tips = Util.DeSerializeFromResource<List<Tip>>("Tips");
    }

    public static void LoadSubTips()
    {
        _SubTips = Util.DeSerializeFromResource<List<SubTip>>("SubTips");
    }
}

public class Tip
{
    public string Message;
}

public class SubTip
{
    public string Message;
}
