/*
 * Holds the daily-reward calendar models built over server documents. DailyReward keeps the last
 * claimed day, the claim flag and a server countdown that it counts down locally from its
 * construction time, and lazily builds a Calendar of DailyRewardItem objects sorted by day that
 * point back to it so each item can tell whether it is claimed. DailyRewardClaimed totals claimed
 * quantities per reward type, and DailyRewardD20 lists character rewards sorted by the day they
 * unlock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;

public class DailyReward : BaseModel
{
    public DailyReward(IDictionary<string, object> doc) : base(doc)
    {
        // Construction time is the base that TimeLeftToClaim subtracts from.
        _LocalTime = DateTime.UtcNow;
    }

    public int LastClaimedDay
    {
        get { return GetInt("lc"); }
        private set { Set("lc", value); }
    }

    public bool CanClaimToday
    {
        get { return GetBool("cc"); }
        private set { Set("cc", value); }
    }

    public int TimeLeftFromServer
    {
        get { return GetInt("tl"); }
        private set { Set("tl", value); }
    }

    public TimeSpan TimeLeftToClaim
    {
        get
        {
            // Example: tl is 3600 and 600 seconds have passed since construction, giving 3000
            // seconds; the span turns negative once the countdown runs out.
            var seconds = Convert.ToInt32((DateTime.UtcNow - _LocalTime).TotalSeconds);
            return TimeSpan.FromSeconds((TimeLeftFromServer-seconds));
        }
    }

    public BaseCollectionSorted<DailyRewardItem> Calendar
    {
        get
        {
            if (_Calendar == null)
            {
                // Built on first access and reused afterwards.
                _Calendar = new BaseCollectionSorted<DailyRewardItem>(
                                Get<JsonArray>("cal"),
                                (doc) => new DailyRewardItem(this, doc),
                                Util.GetComparisonAscending<DailyRewardItem, int>(d => d.Day)
                            );
            }
            return _Calendar;
        }
    }

    public DailyRewardItem CurrentReward
    {
        get
        {
            var reward = default(DailyRewardItem);
            // The index is a position in the sorted calendar, not a Day value: with lc 2 the entry
            // at position 3 is returned, which needs at least four entries; otherwise, or when
            // claiming is not allowed, the result is null.
            if (CanClaimToday &&
                Calendar != null &&
                Calendar.Count > (LastClaimedDay + 1))
            {
                reward = Calendar[LastClaimedDay + 1];
            }
            return reward;
        }
    }

    public void UpdateCanClaimTodayStatus(bool status)
    {
        CanClaimToday = status;
    }

    /// <summary>
    /// Changes only the local record; _LocalTime is not reset, so TimeLeftToClaim still subtracts
    /// the time elapsed since construction.
    /// </summary>
    public void IncrementLastClaimedDayAndTime()
    {
        LastClaimedDay++;
        // reset the counter, user has claimed 20 days in a row.
        if (LastClaimedDay == 20)
        {
            LastClaimedDay = 0;
        }

        // continue the time from last assignment
        TimeLeftFromServer += 86400;
    }

    public override string ToString()
    {
        return string.Format("[DailyReward: LastClaimedDay={0}, CanClaimToday={1}, TimeLeftFromServer={2}, TimeLeftToClaim={3}, CurrentReward={4}, Calendar={5}]", LastClaimedDay, CanClaimToday, TimeLeftFromServer, TimeLeftToClaim, CurrentReward, Calendar);
    }


    private DateTime _LocalTime;
    private BaseCollectionSorted<DailyRewardItem> _Calendar;
}

public class DailyRewardItem : BaseModel
{
    public DailyRewardItem(DailyReward parent, IDictionary<string, object> doc) : base(doc)
    {
        _Parent = parent;
    }

    public int Day
    {
        get { return GetInt("day"); }
    }

    /// <summary>
    /// True when the parent's last claimed day is at or past this Day: with lc 3, days 3 and below
    /// count as claimed; without a parent it is false.
    /// </summary>
    public bool IsClaimed
    {
        get
        {
            bool result = false;
            if (_Parent != null)
            {
                if (_Parent.LastClaimedDay >= Day)
                {
                    result = true;
                }
            }
            return result;
        }
    }

    public string SmallIcon
    {
        get { return GetString("ic"); }
    }

    public string LargeIcon
    {
        get { return GetString("im"); }
    }

    public string Description
    {
        get { return GetString("ds"); }
    }

    public string Type
    {
        get { return GetString("tp"); }
    }

    public override string ToString()
    {
        return string.Format("[DailyRewardItem: Day={0}, IsClaimed={1}, SmallIcon={2}, LargeIcon={3}, Description={4}, Type={5}]", Day, IsClaimed, SmallIcon, LargeIcon, Description, Type);
    }

    /// <summary>
    /// Read only by IsClaimed.
    /// </summary>
    private DailyReward _Parent;
}

public class DailyRewardClaimed : BaseCollection<DailyRewardClaimedItem>
{
    /// <summary>
    /// Quantities are totalled once, at construction.
    /// </summary>
    public DailyRewardClaimed(JsonArray items) : base(items, (doc) => new DailyRewardClaimedItem(doc) )
    {
        CalculateUniqueRewardTypes();
    }

    private Dictionary<string, int> Rewards
    {
        get { return _Rewards; }
    }

    /// <summary>
    /// Sums Quantity per RewardType: two items of one type with 50 and 25 give a single entry of
    /// 75.
    /// </summary>
    private void CalculateUniqueRewardTypes()
    {
        _Rewards = new Dictionary<string,int>();
        foreach (DailyRewardClaimedItem item in _Items)
        {
            if (!_Rewards.ContainsKey(item.RewardType))
            {
                _Rewards.Add(item.RewardType, 0);
            }
            _Rewards[item.RewardType] += item.Quantity;
        }
    }

    private Dictionary<string, int> _Rewards;
}

public class DailyRewardClaimedItem : RewardItem
{
    public DailyRewardClaimedItem(IDictionary<string, object> doc) : base(doc)
    {
    }

    public override string ToString()
    {
        return string.Format("[DailyRewardClaimedItem: RewardType={0}, GameElementId={1}, Quantity={2}]", RewardType, GameElementId, Quantity);
    }
}

public class DailyRewardD20 : BaseModel
{
    public DailyRewardD20(IDictionary<string, object> doc) : base(doc)
    {
    }

    public int LastClaimedDay
    {
        get { return GetInt("lc"); }
    }

    /// <summary>
    /// Built on first access from "data", sorted ascending by UnlocksOnDay, and reused afterwards.
    /// </summary>
    public BaseCollectionSorted<DailyRewardD20Item> Rewards
    {
        get
        {
            if (_Rewards == null)
            {
                _Rewards = new BaseCollectionSorted<DailyRewardD20Item>(
                                Get<JsonArray>("data"),
                                (doc) => new DailyRewardD20Item(doc),
                                Util.GetComparisonAscending<DailyRewardD20Item, int>(d => d.UnlocksOnDay)
                            );
            }
            return _Rewards;
        }
    }

    public override string ToString()
    {
        return string.Format(
                    "[DailyRewardD20: LastClaimedDay={0}, Rewards={1}]", 
                    LastClaimedDay,
                    Rewards != null ? Rewards.ToString() : "<null>"
                );
    }

    private BaseCollectionSorted<DailyRewardD20Item> _Rewards;
}

public class DailyRewardD20Item : BaseModel
{
    public DailyRewardD20Item(IDictionary<string, object> doc) : base(doc)
    {
    }

    public int UnlocksOnDay
    {
        get { return GetInt("ua"); }
    }

    public string CharacterId
    {
        get { return GetString("ch"); }
    }

    public string CharacterColorId
    {
        get { return GetString("cl"); }
    }

    public string ClaimedState
    {
        get { return GetString("cs"); }
    }

    public override string ToString()
    {
        return string.Format("[DailyRewardD20Item: UnlocksOnDay={0}, CharacterId={1}, CharacterColorId={2}, ClaimedState={3}]", UnlocksOnDay, CharacterId, CharacterColorId, ClaimedState);
    }

}
