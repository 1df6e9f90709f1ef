/*
 * Groups achievements sharing an AchievementId into tiers and shows each group through its active
 * tier, the first one in array order not yet rewarded. Once every tier is rewarded, the display
 * properties fall back to the last tier. GetAchievementGroups builds the groups from a flat list
 * and orders them by that displayed SortId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AchievementGroup
{
    public Achievement[] Achievements { get; protected set; }
    /// <summary>
    /// Recomputed on every access by scanning the array, and null once all tiers are rewarded.
    /// </summary>
    public Achievement ActiveAchievement { get { return Achievements.FirstOrDefault(a => { return !a.IsRewarded; }); } }

    public string Name { get { return ActiveAchievement != null ? ActiveAchievement.Name : Achievements.Last().Name; } }
    public string Description { get { return ActiveAchievement != null ? ActiveAchievement.Description : Achievements.Last().Description; } }
    public string Image { get { return ActiveAchievement != null ? ActiveAchievement.Image : Achievements.Last().Image; } }
    public int SortId { get { return ActiveAchievement != null ? ActiveAchievement.SortId : Achievements.Last().SortId; } }
    public int AchievementLevel { get { return ActiveAchievement != null ? ActiveAchievement.AchievementLevel : Achievements.Last().AchievementLevel; } }

    /// <summary>
    /// Gives 0 when every tier is rewarded instead of falling back to the last tier.
    /// </summary>
    public float CompletionPercentage { get { return ActiveAchievement != null ? ActiveAchievement.CompletionPercentage : 0f; } }
    public int CompletedCount {
        get
        {
            // A null or empty array counts as 0.
            return Achievements != null && Achievements.Count() > 0
                ? Achievements.Count(a => { return a.IsComplete; })
                : 0;
        }
    }
    public int RewardedCount
    {
        get
        {
            return Achievements != null && Achievements.Length > 0
                ? Achievements.Count(a => { return a.IsRewarded; })
                : 0;
        }
    }
    public bool IsActiveAchievementComplete { get { return ActiveAchievement != null ? ActiveAchievement.IsComplete : Achievements.Last().IsComplete; } }
    public bool IsActiveAchievementRewarded { get { return ActiveAchievement != null ? ActiveAchievement.IsRewarded : Achievements.Last().IsRewarded; } }

    /// <summary>
    /// All returns true on an empty array.
    /// </summary>
    public bool IsAllComplete { get { return Achievements.All(a => a.IsComplete); } }
    public bool IsAllRewarded { get { return Achievements.All(a => a.IsRewarded); } }

    protected AchievementGroup(Achievement[] achievements)
    {
        Achievements = achievements;
    }

    public static List<AchievementGroup> GetAchievementGroups(List<Achievement> achievements)
    {
        // GroupBy keeps each group's members in source order and never yields an empty group, so
        // the Last() fallbacks always find a tier.
        IEnumerable<IGrouping<string, Achievement>> groupedAchievements = achievements.GroupBy(a => { return a.AchievementId; });
        List<AchievementGroup> groups = new List<AchievementGroup>();
        foreach (IGrouping<string, Achievement> achievementGroup in groupedAchievements)
        {
            groups.Add(new AchievementGroup(achievementGroup.ToArray()));
        }
        // List.Sort is not stable, so groups with equal SortId may come out in either order; each
        // SortId comes from the group's current active tier.
        groups.Sort((a1, a2) => { return a1.SortId.CompareTo(a2.SortId); });
        return groups;
    }
}
