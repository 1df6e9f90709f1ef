/*
 * Routes mission progress for daily missions and achievements. MissionManager is a static front
 * over the DailyMissionManager and AchievementsManager singletons: it passes race stats or
 * non-race checks to each and pushes the results through NinjumpAPI. When a manager's check
 * reports a new completion, the item is added to that manager's RecentlyCompleted and reported
 * through MissionManager's Raise methods. Those methods fire the public events unless the static
 * suppression flags are set, and bulk data loads turn the flags on. Achievement groups are built
 * once from the achievement list and cached until ClearAll.
 */
using System.Collections.Generic;
using System;
using SimpleJson;
using System.Linq;


public class MissionManager
{
    /// <summary>
    /// Set around bulk updates to keep completion events from firing; the Raise methods read them
    /// at call time.
    /// </summary>
    public static bool IsDailyMissionEventsSuppressed = false;
    public static bool IsAchievementEventsSuppressed = false;

    public static event Action<Achievement> AchievementCompleted;
    public static event Action<DailyMission> DailyMissionCompleted;

    /// <summary>
    /// An achievement event fires when suppression is off, or when suppression is on but the
    /// achievement's AchievementId is in the allow list set by UpdateNonRaceMissionStatusFor.
    /// Nothing fires without subscribers.
    /// </summary>
    public static void RaiseAchievementCompleted(Achievement ach)
    {
        Util.Log("[MISSION-MANAGER] RAISED ACH EVENT: " + ach.Id + " " + ach.Name);

        if (AchievementCompleted != null && ach != null)
        {
            if (IsAchievementEventsSuppressed == false || (_AchievementGroupsToAllowEvents != null && _AchievementGroupsToAllowEvents.Contains(ach.AchievementId)))
                AchievementCompleted(ach);
        }
    }

    /// <summary>
    /// Unlike achievements, daily mission events have no allow list, so suppression blocks all of
    /// them.
    /// </summary>
    public static void RaiseDailyMissionCompleted(DailyMission dm)
    {
        Util.Log("[MISSION-MANAGER] RAISED DAILY EVENT: " + dm.Id + " " + dm.Name);

        if (DailyMissionCompleted != null && dm != null)
        {
            if (IsDailyMissionEventsSuppressed == false)
                DailyMissionCompleted(dm);
        }
    }

    /// <summary>
    /// Holds a value only while UpdateNonRaceMissionStatusFor runs.
    /// </summary>
    static string[] _AchievementGroupsToAllowEvents = null;

    #region DailyMissions

    public static DailyMissionManager DailyMissionsMgr
    {
        get
        {
            return DailyMissionManager.Instance;
        }
    }

    public static List<DailyMission> DailyMissions
    {
        get
        {
            return DailyMissionsMgr.Items;
        }
    }

    /// <summary>
    /// Counts a mission once it is complete or already rewarded, so claimed missions still count;
    /// RewardedDailyMissions counts only the claimed ones. Both return 0 when there is no mission
    /// list.
    /// </summary>
    public static int CompletedDailyMissions
    {
        get
        {
            if (DailyMissions != null)
            {
                return DailyMissions.Count((m) => { return m.IsComplete || m.IsRewarded; });
            }

            return 0;
        }
    }

    public static int RewardedDailyMissions
    {
        get
        {
            if (DailyMissions != null)
            {
                return DailyMissions.Count((m) => { return m.IsRewarded; });
            }

            return 0;
        }
    }

    #endregion

    #region Achievement

    public static AchievementsManager AchievementsMgr
    {
        get
        {
            return AchievementsManager.Instance;
        }
    }

    public static List<Achievement> AllAchievements
    {
        get
        {
            return AchievementsMgr.Items;
        }
    }

    private static List<AchievementGroup> _Achievements = null;

    /// <summary>
    /// Built from AllAchievements on first read and kept; ClearAll drops it so the next read
    /// regroups the refreshed list.
    /// </summary>
    public static List<AchievementGroup> Achievements
    {
        get
        {
            if (_Achievements == null)
                _Achievements = AchievementGroup.GetAchievementGroups(AllAchievements);

            return _Achievements;
        }
    }

    /// <summary>
    /// Counts individual achievements, whereas CompletedAchievementGroups counts groups whose
    /// IsAllComplete is true.
    /// </summary>
    public static int CompletedAchievements
    {
        get
        {
            if (AllAchievements != null)
            {
                return AllAchievements.Count((a) => { return a.IsComplete; });
            }

            return 0;
        }
    }

    public static int CompletedAchievementGroups
    {
        get
        {
            if (Achievements != null)
            {
                return Achievements.Count((a) => { return a.IsAllComplete; });
            }

            return 0;
        }
    }
    #endregion

    #region Generlalized
    /// <summary>
    /// Items that are complete but not yet rewarded, summed across both managers.
    /// </summary>
    public static int UnclaimedRewardsCount
    {
        get
        {
            return MissionManager.DailyMissionsMgr.UnclaimedRewardsCount + MissionManager.AchievementsMgr.UnclaimedRewardsCount;
        }
    }

    /// <summary>
    /// Daily missions are evaluated and sent first, then achievements. Each NinjumpAPI call is made
    /// right after its manager's update, and its callback only logs the response.
    /// </summary>
    public static void UpdateStatus(GameStats raceStats)
    {
        Util.Log("[MISSION-MANAGER] UPDATE STATUS, total hits: " + raceStats.total_hits + " total shots: " + raceStats.total_hit_by);

        DailyMissionsMgr.UpdateStatus(raceStats);

        NinjumpAPI.UpdateDailyMissions((s) => Util.Log("[MissionManager] DailyMissions Updated:" + s));

        AchievementsMgr.UpdateStatus(raceStats);

        NinjumpAPI.UpdateAchievementsData((s) => Util.Log("[MissionManager] Achievements Updated:" + s));
    }

    /// <summary>
    /// Achievements are evaluated only after server data has arrived through SetDataAndStatus.
    /// Daily missions are always attempted, and their API update is sent even when the manager has
    /// no items.
    /// </summary>
    public static void UpdateNonRaceMissionStatus()
    {
        if (AchievementsMgr.IsDataReceived)
        {
            AchievementsMgr.UpdateNonRaceStatus();
            NinjumpAPI.UpdateAchievementsData((s) => Util.Log("[MissionManager] Achievements Updated:" + s));
        }

        DailyMissionsMgr.UpdateNonRaceStatus();
        NinjumpAPI.UpdateDailyMissions((s) => Util.Log("[MissionManager] DailyMissions Updated:" + s));
    }

    /// <summary>
    /// Example: calling with "a" suppresses every achievement event except those whose
    /// AchievementId is "a", then restores firing. Daily mission events are not affected.
    /// Afterwards the flags are set to off, not back to their earlier values.
    /// </summary>
    public static void UpdateNonRaceMissionStatusFor(params string[] achievementGroups)
    {
        IsAchievementEventsSuppressed = true;
        _AchievementGroupsToAllowEvents = achievementGroups;

        UpdateNonRaceMissionStatus();

        _AchievementGroupsToAllowEvents = null;
        IsAchievementEventsSuppressed = false;
    }

    /// <summary>
    /// Refreshes both managers and clears the cached groups, so the next read of Achievements
    /// rebuilds them from the refreshed items.
    /// </summary>
    public static void ClearAll()
    {
        DailyMissionsMgr.Refresh();
        AchievementsMgr.Refresh();

        _Achievements = null;
    }
    #endregion
}

/// <summary>
/// Supplies BaseConfig with the "Achievements" resource name, the "achievements" root key and a
/// converter that wraps each dictionary in an Achievement.
/// </summary>
public class AchievementsManager : BaseConfig<AchievementsManager, Achievement>
{
    public override void Save()
    {
    }

    public override string ResourceName
    {
        get
        {
            return "Achievements";
        }
    }

    public override string RootKey
    {
        get
        {
            return "achievements";
        }
    }

    public override Func<IDictionary<string, object>, Achievement> ItemConverter
    {
        get
        {
            return doc =>
            {
                return new Achievement(doc);
            };
        }
    }

    /// <summary>
    /// Becomes true the first time SetDataAndStatus receives a non-null document and is not reset
    /// in this class. It gates achievement checks in MissionManager.UpdateNonRaceMissionStatus.
    /// </summary>
    public bool IsDataReceived
    {
        get;
        private set;
    }

    /// <summary>
    /// Sorting right after the base load keeps Items ordered by SortId, then AchievementLevel.
    /// </summary>
    protected override void LoadItems()
    {
        base.LoadItems();
        Sort();
    }

    protected override void PreLoad()
    {
    }

    public int UnclaimedRewardsCount
    {
        get
        {
            return Items.Count((i) => i.IsComplete && !i.IsRewarded);
        }
    }

    public List<Achievement> NonRaceAchievements
    {
        get
        {
            return Util.FilterList(Items, (a) => !a.IsRaceAchievement);
        }
    }

    public List<Achievement> RecentlyCompleted
    {
        get;
        protected set;
    }

    public List<Achievement> UpdatedAchievements
    {
        get
        {
            return Util.FilterList(Items, (a) => a.IsDirty);
        }
    }

    /// <summary>
    /// Picks the incomplete achievement with the largest gain since LastCompletionPercentage; gains
    /// of 10 and 25 pick the second. The running maximum starts at 0 and the test is strict, so
    /// zero or negative gains are never picked and null is returned. On ties the earlier item wins.
    /// </summary>
    public Achievement MaxProgressedAchievement
    {
        get
        {
            Achievement maxAch = null;
            float maxPer = 0;

            foreach (var ach in Items)
            {
                if (!ach.IsComplete && maxPer < (ach.CompletionPercentage - ach.LastCompletionPercentage))
                {
                    maxPer = ach.CompletionPercentage - ach.LastCompletionPercentage;
                    maxAch = ach;
                }
            }

            return maxAch;
        }
    }

    /// <summary>
    /// Collects one update document per dirty achievement, read from the singleton instance.
    /// </summary>
    public List<IDictionary<string, object>> GetUpdateDoc()
    {
        var updateDocs = new List<IDictionary<string, object>>();

        foreach (var ach in BaseConfig<AchievementsManager, Achievement>.Instance.UpdatedAchievements)
            updateDocs.Add(ach.GetUpdateDoc());

        return updateDocs;
    }

    /// <summary>
    /// Keys of updateDocs are achievement Ids; entries with unknown Ids or non-dictionary values
    /// are skipped. Events are suppressed while stored states are applied, then re-enabled before
    /// the non-race check, so only completions found by that check are announced.
    /// </summary>
    public void SetDataAndStatus(IDictionary<string, object> updateDocs)
    {
        MissionManager.IsAchievementEventsSuppressed = true;
        if (updateDocs != null)
        {
            foreach (var doc in updateDocs)
            {
                var item = Items.FirstOrDefault((a)=> a.Id == doc.Key);
                if (item != null && doc.Value is IDictionary<string, object>)
                    item.SetDataAndStatus(doc.Value as IDictionary<string, object>);
            }

            IsDataReceived = true;
        }
        MissionManager.IsAchievementEventsSuppressed = false;

        MissionManager.UpdateNonRaceMissionStatus();
    }
    /// <summary>
    /// Orders by SortId, then by AchievementLevel within equal SortIds, for example (1,2), (2,1),
    /// (2,3). List.Sort is not stable, so fully equal pairs may swap.
    /// </summary>
    public void Sort()
    {
        if (_Items != null)
        {
            _Items.Sort((a1, a2) =>
            {
                var sort = a1.SortId.CompareTo(a2.SortId);
                if (sort == 0)
                    sort = a1.AchievementLevel.CompareTo(a2.AchievementLevel);
                return sort;
            });
        }
    }

    #region UpdateStatus

    /// <summary>
    /// Only each group's active achievement is tested, and only if it is neither complete nor
    /// rewarded. A true result from CalculateStatus is recorded, announced and logged to
    /// GameEvents. RecentlyCompleted is cleared first so it holds only this call's completions; a
    /// null raceStats returns before that and leaves the previous list.
    /// </summary>
    public void UpdateStatus(GameStats raceStats)
    {
        if (raceStats == null)
            return;

        if (RecentlyCompleted == null)
            RecentlyCompleted = new List<Achievement>();
        else
            RecentlyCompleted.Clear();

        Util.Log("[AchievementsManager] UpdateStatus Starting");
        foreach (var ag in MissionManager.Achievements)
        {
            if (ag.ActiveAchievement != null && !ag.IsActiveAchievementComplete && !ag.IsActiveAchievementRewarded && ag.ActiveAchievement.CalculateStatus(raceStats))
            {
                RecentlyCompleted.Add(ag.ActiveAchievement);
                MissionManager.RaiseAchievementCompleted(ag.ActiveAchievement);

                GameEvents.LogAchievementEvent(ag.ActiveAchievement);
            }
        }
        Util.Log("[AchievementsManager] UpdateStatus Completed:" + RecentlyCompleted.Count);
    }

    /// <summary>
    /// Tests every non-race achievement, not just each group's active one, and passes null because
    /// there are no race stats.
    /// </summary>
    public void UpdateNonRaceStatus()
    {
        if (RecentlyCompleted == null)
            RecentlyCompleted = new List<Achievement>();
        else
            RecentlyCompleted.Clear();
 
        Util.Log("[AchievementsManager] UpdateNonRaceStatus Starting");

        foreach (var ach in NonRaceAchievements)
        {
            if (!ach.IsComplete && !ach.IsRewarded && ach.CalculateStatus(null))
            {
                RecentlyCompleted.Add(ach);
                MissionManager.RaiseAchievementCompleted(ach);
            }
        }

        Util.Log("[AchievementsManager] UpdateNonRaceStatus Completed:" + RecentlyCompleted.Count);
    }

    #endregion

    /// <summary>
    /// Appends a fresh achievement from Achievement.CreateNewAchievement through the inherited Add.
    /// </summary>
    public void Add()
    {
        Add(Achievement.CreateNewAchievement());
    }
}

/// <summary>
/// LoadItems and the parameterless Load are overridden to do nothing, so the items come from the
/// Load overloads that take a mission list and server times.
/// </summary>
public class DailyMissionManager : BaseConfig<DailyMissionManager, DailyMission>
{
    /// <summary>
    /// Server time at load, device UTC time at load and the mission end time. MinValue in the
    /// server stamp means nothing has been loaded.
    /// </summary>
    private DateTime _ServerTimeStamp = DateTime.MinValue;
    private DateTime _DeviceTimeStamp = DateTime.MinValue;
    private DateTime _EndTimeStamp = DateTime.MinValue;

    public override void Save()
    {
    }

    public override string ResourceName
    {
        get
        {
            return "DailyMissions";
        }
    }

    public override string RootKey
    {
        get
        {
            return "missions";
        }
    }

    public override Func<IDictionary<string, object>, DailyMission> ItemConverter
    {
        get
        {
            return doc =>
            {
                return new DailyMission(doc);
            };
        }
    }

    /// <summary>
    /// Corrects for the device clock by the offset seen at load. Example: server 12:00 and device
    /// 12:05 at load give a drift of 5 minutes; at device time 12:35 the server-equivalent time is
    /// 12:30, so an end of 13:00 leaves 30 minutes. Before any load or after the end,
    /// TimeSpan.MinValue is returned as a sentinel.
    /// </summary>
    public TimeSpan TimeRemaining
    {
        get
        {
            if (_ServerTimeStamp != DateTime.MinValue)
            {
                var drift = this._DeviceTimeStamp - this._ServerTimeStamp;

                var rem = _EndTimeStamp - DateTime.UtcNow.Subtract(drift);

                if (rem.TotalSeconds >= 0)
                    return rem;
            }

            return TimeSpan.MinValue;
        }
    }

    protected override void LoadItems()
    {
    }

    protected override void Load()
    {
    }

    public void Load(List<DailyMission> missions, long serverTimeStamp, long endTimeStamp)
    {
        Load(missions, Util.FromUnixTimestamp(serverTimeStamp), Util.FromUnixTimestamp(endTimeStamp));
    }

    /// <summary>
    /// Stores the caller's list itself as Items, so later changes to it show here. The device stamp
    /// is taken at this moment, so the drift is only as accurate as the gap between the server
    /// reply and this call.
    /// </summary>
    public void Load( List<DailyMission> missions, DateTime serverTimeStamp, DateTime endTimeStamp)
    {
        MissionManager.IsDailyMissionEventsSuppressed = true;

        this._Items = missions;
        this._ServerTimeStamp = serverTimeStamp;
        this._DeviceTimeStamp = System.DateTime.UtcNow;
        this._EndTimeStamp = endTimeStamp;

        MissionManager.IsDailyMissionEventsSuppressed = false;
    }

    protected override void PreLoad()
    {
    }

    public int UnclaimedRewardsCount
    {
        get
        {
            return Items.Count((i) => i.IsComplete && !i.IsRewarded);
        }
    }

    public List<DailyMission> RecentlyCompleted
    {
        get;
        protected set;
    }

    public List<DailyMission> UpdatedDailyMissions
    {
        get
        {
            return Util.FilterList(Items,(dm) => dm.IsDirty);
        }
    }

    public int CompletedCount 
    {
        get
        {
            if (Items == null)
                return 0;
            return Items.Count((i) => i.IsComplete);
        }
    }

    /// <summary>
    /// An empty list counts as all completed, since 0 equals 0, and a null list gives false.
    /// </summary>
    public bool IsAllCompleted
    {
        get
        {
            if (Items == null)
                return false;
            return CompletedCount == Items.Count;
        }
    }

    #region Sort

    public void Sort()
    {
        if (_Items != null)
        {
            _Items.Sort((dm1, dm2) => dm1.SortId.CompareTo(dm2.SortId));
        }
    }
    #endregion

    public List<IDictionary<string, object>> GetUpdateDoc()
    {
        var updateDocs = new List<IDictionary<string, object>>();

        foreach (var dm in BaseConfig<DailyMissionManager, DailyMission>.Instance.UpdatedDailyMissions)
            updateDocs.Add(dm.GetUpdateDoc());

        return updateDocs;
    }

    /// <summary>
    /// Unknown Ids are ignored; the lookup uses the singleton's items.
    /// </summary>
    public void UpdateReward(string id, RewardItem reward)
    {
        var mission = BaseConfig<DailyMissionManager, DailyMission>.Instance.Items.FirstOrDefault(dm => dm.Id == id);
        if (mission != null)
        {
            mission.UpdateReward(reward);
        }
    }

    /// <summary>
    /// A null list is ignored, and rewards are applied one by one in list order.
    /// </summary>
    public void UpdateReward(string id, List<RewardItem> rewards)
    {
        if (rewards != null)
        {
            foreach (var reward in rewards)
                UpdateReward(id, reward);
        }
    }

    #region UpdateStatus

    /// <summary>
    /// Tests race and non-race missions alike, as long as they are neither complete nor rewarded.
    /// The early returns for null stats or null Items leave RecentlyCompleted from the previous
    /// call untouched.
    /// </summary>
    public void UpdateStatus(GameStats raceStats)
    {
        if (raceStats == null)
            return;

        if (Items == null)
            return;

        if (RecentlyCompleted == null)
            RecentlyCompleted = new List<DailyMission>();
        else
            RecentlyCompleted.Clear();

        Util.Log("[DailyMissionManager] UpdateStatus Starting");
        foreach (var mission in Items)
        {
            if (!mission.IsComplete && !mission.IsRewarded && mission.CalculateStatus(raceStats))
            {
                RecentlyCompleted.Add(mission);
                MissionManager.RaiseDailyMissionCompleted(mission);
            }
        }
        Util.Log("[DailyMissionManager] UpdateStatus Compelted:" + RecentlyCompleted.Count);
    }

    /// <summary>
    /// Skips race missions and passes null stats. Each completion is also logged to GameEvents as a
    /// "DailyMissionsCompleted" event carrying the mission Id.
    /// </summary>
    public void UpdateNonRaceStatus()
    {
        if (Items == null)
            return;

        if (RecentlyCompleted == null)
            RecentlyCompleted = new List<DailyMission>();
        else
            RecentlyCompleted.Clear();

        Util.Log("[DailyMissionManager] UpdateNonRaceStatus Starting");

        foreach (var mission in Items)
        {
            if (!mission.IsComplete && !mission.IsRewarded && !mission.IsRaceMission && mission.CalculateStatus(null))
            {
                RecentlyCompleted.Add(mission);
                MissionManager.RaiseDailyMissionCompleted(mission);
                GameEvents.LogEvent("DailyMissionsCompleted", new Dictionary<string, string> { { "Mission", mission.Id } }, false);
            }
        }

        Util.Log("[DailyMissionManager] UpdateNonRaceStatus Compelted:" + RecentlyCompleted.Count);
    }

    #endregion

    public void Add()
    {
        Add(DailyMission.CreateNewDailyMission());
    }
}
