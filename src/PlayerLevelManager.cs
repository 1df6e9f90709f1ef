/*
 * Holds the table of player levels read from a cached or bundled JSON document and answers level
 * questions from it. The static Levels property loads the shared instance on first use, and that
 * instance builds its level collection lazily with a comparer on Level. Every static lookup goes
 * through Levels and matches by level number, by XP range or by unlocked ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SimpleJson;

public class PlayerLevelManager : BaseModel
{
  public const string FILE_NAME = "PlayerLevel";
  public const string ROOT_FIELD_NAME = "PlayerLevel";

  private BaseCollectionSorted<PlayerLevelInfo> _PlayerLevels;

  public PlayerLevelManager(IDictionary<string, object> doc)
    : base(doc)
  {
  }

  public BaseCollectionSorted<PlayerLevelInfo> PlayerLevels
  {
    get
    {
      if (_PlayerLevels == null)
      {
        _PlayerLevels = new BaseCollectionSorted<PlayerLevelInfo>((JsonArray)this[ROOT_FIELD_NAME], (IDictionary<string, object> doc) => { return new PlayerLevelInfo(doc); }, (PlayerLevelInfo pl1, PlayerLevelInfo pl2) => { return pl1.Level.CompareTo(pl2.Level); });
      }

      return _PlayerLevels;
    }
  }

  private static PlayerLevelManager _Instance;
  public static BaseCollectionSorted<PlayerLevelInfo> Levels
  {
    get
    {
      if (_Instance == null)
      {
        Load();
      }

      return _Instance.PlayerLevels;
    }
  }

  public static PlayerLevelInfo CurrentPlayerLevel
  {
    get
    {
      return PlayerLevelManager.GetPlayerLevelInfoByXP(PlayerProfile.XP);
    }
  }

  public static void Load()
  {
    IDictionary<string, object> doc = Util.DeSerializeJsonDocFromCacheOrResource(FILE_NAME);
    if (doc != null)
    {
      _Instance = new PlayerLevelManager(doc);
    }
  }

  public static bool HasLeveledUp(int oldXP, int newXP)
  {
    int oldLevel = GetPlayerLevelInfoByXP(oldXP).Level;
    int newLevel = GetPlayerLevelInfoByXP(newXP).Level;
    // Levels are compared by number, so a jump of several levels counts once and logs only the new
    // level.
    bool hasLeveledUp = newLevel > oldLevel;

    //For event tracking reasons.. 
    if (hasLeveledUp)
    {
      // Levels up to 6 each get their own event name built from the number, so reaching level 3
      // passes "3" into "PlayerLevel{0}". Higher levels share one generic event.
      if (newLevel <= 6)
      {
        GameEvents.LogEvent("PlayerLevel{0}", newLevel.ToString(), new Dictionary<string, string>(), false);
      }
      else
      {
        GameEvents.LogEvent("PlayerLevelledUp", false);
      }
    }

    return hasLeveledUp;
  }

  public static PlayerLevelInfo GetPlayerLevelInfoByLevel(int level)
  {
    return Util.FirstOrDefault<PlayerLevelInfo>(PlayerLevelManager.Levels, (PlayerLevelInfo l) => { return l.Level == level; });
  }

  public static PlayerLevelInfo GetPlayerLevelInfoByXP(int xp)
  {
    // Both ends of the range are inclusive, and the first level in collection order whose range
    // contains xp wins.
    return Util.FirstOrDefault<PlayerLevelInfo>(PlayerLevelManager.Levels, (PlayerLevelInfo l) => { return l.MinimumXP <= xp && xp <= l.MaximumXP; });
  }

  public static float GetLevelCompletionPercentage(int xp)
  {
    var level = GetPlayerLevelInfoByXP(xp);

    if (level == null)
    {
      return 0;
    }

    // Gives the fraction of the way through the current level. With a range of 100 to 300 and xp
    // 150, (150 - 100) / (300 - 100) = 0.25.
    return (float)(xp - level.MinimumXP) / (float)(level.MaximumXP - level.MinimumXP);
  }

  public static int GetUnlockLevelForCard(string cardId)
  {
    int unlockLevel = 0;

    foreach (PlayerLevelInfo info in PlayerLevelManager.Levels)
    {
      if (info.UnlockItems.Contains(cardId))
      {
        unlockLevel = info.Level;
        break;
      }
    }

    return unlockLevel;
  }

  public static int GetUnlockLevelForFirstCard()
  {
    int unlockLevel = 0;

    foreach (var info in PlayerLevelManager.Levels)
    {
      foreach (var card in info.UnlockItems)
      {
        if (card.Contains("IGA"))
        {
          return info.Level;
        }
      }
    }

    return unlockLevel;
  }
}
