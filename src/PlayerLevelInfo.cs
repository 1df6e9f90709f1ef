/*
 * Exposes one player level's record: its level number, inclusive XP range, race fee, unlock item
 * ids and reward items, plus three per-position reward tables for coins, medals and trophies. Each
 * table is wrapped in a CurrencyPositionRewards on first access and cached. The Coins, Medals and
 * Trophies methods look up a position in their table and give 0 when the record lacks that table.
 */
using System.Collections;
using System.Collections.Generic;

using SimpleJson;

public class PlayerLevelInfo : BaseModel
{
  public PlayerLevelInfo(IDictionary<string, object> doc)
    : base(doc)
  {
  }

  public int Level
  {
    get { return GetInt("lv"); }
  }

  public int MinimumXP
  {
    get { return GetInt("xf"); }
  }

  public int MaximumXP
  {
    get { return GetInt("xt"); }
  }

  public int RaceFee
  {
    get { return GetInt("rf"); }
  }

  public int Coins(int position)
  {
    // For example, Coins(2) returns the table's second-position value, and a position outside the
    // table's range also gives 0.
    return this.CoinRewards != null ? this.CoinRewards.GetRewardValue(position) : 0;
  }

  private CurrencyPositionRewards _CoinRewards;
  public CurrencyPositionRewards CoinRewards
  {
    get
    {
      // When the key is absent the field stays null, so the key check repeats on every access and
      // callers get null.
      if (_CoinRewards == null && _Record.ContainsKey("coin"))
      {
        _CoinRewards = new CurrencyPositionRewards((IDictionary<string, object>)_Record["coin"]);
      }

      return _CoinRewards;
    }
  }

  public int Medals(int position)
  {
    return this.MedalRewards != null ? this.MedalRewards.GetRewardValue(position) : 0;
  }

  private CurrencyPositionRewards _MedalRewards;
  public CurrencyPositionRewards MedalRewards
  {
    get
    {
      if (_MedalRewards == null && _Record.ContainsKey("md"))
      {
        _MedalRewards = new CurrencyPositionRewards((IDictionary<string, object>)_Record["md"]);
      }

      return _MedalRewards;
    }
  }

  public int Trophies(int position)
  {
    return this.TrophyRewards != null ? this.TrophyRewards.GetRewardValue(position) : 0;
  }

  private CurrencyPositionRewards _TrophyRewards;
  public CurrencyPositionRewards TrophyRewards
  {
    get
    {
      if (_TrophyRewards == null && _Record.ContainsKey("tr"))
      {
        _TrophyRewards = new CurrencyPositionRewards((IDictionary<string, object>)_Record["tr"]);
      }

      return _TrophyRewards;
    }
  }

  public List<string> UnlockItems
  {
    get
    {
      return this.GetStringList("ui");
    }
  }

  private BaseCollection<PlayerLevelRewardItem> _RewardItems;
  public BaseCollection<PlayerLevelRewardItem> RewardItems
  {
    get
    {
      if (_RewardItems == null)
      {
        // The reward item collection is built once from the array, and the cached collection is
        // reused on later calls.
        _RewardItems = new BaseCollection<PlayerLevelRewardItem>((JsonArray)this["ri"], (IDictionary<string, object> doc) 
          => { return new PlayerLevelRewardItem(doc); });
      }

      return _RewardItems;
    }
  }
}
