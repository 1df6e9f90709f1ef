/*
 * Schedules the game's local reminder notifications. SetupBasicNotifications clears everything
 * pending and asks the league object to set its own reminder. It then queues a daily-reward
 * message, a daily-missions message and a generic come-back message three days out, each text
 * picked at random from a fixed list. Delays are turned into an alert time and then back into a
 * seconds delay, which is handed to GCM under a fixed title.
 */
using Fun;
using UnityEngine;

public class LocalNotificationManager
{
    public const int SECOND = 1;

    public const int MINUTE = 60;

    public const int HOUR = 3600;

    public const int DAY = 86400;

    /// <summary>
    /// Two hours, used as the gap before or after a reward or mission deadline for its reminder.
    /// </summary>
    private const int REMINDER_SECONDS = 7200;

    private static string[] DAILY_REWARDS_CLAIM_MSGS = new string[2]
    {
        "Hey Ninja! Your reward is ready to be claimed.",
        "Ninja your gift awaits you. Collect it before time runs out."
    };

    private static string[] DAILY_MISSIONS_NOT_COMPLETE_MSGS = new string[2]
    {
        "Your missions are about to expire. Get back now.",
        "Complete your missions before they are gone forever"
    };

    private static string[] DAILY_MISSIONS_NEW_MSGS = new string[2]
    {
        "The Sensei has assigned you new missions.",
        "New missions have arrived. Put those racing skills to use now."
    };

    private static string[] GENERIC_MESSAGE = new string[3]
    {
        "Ninja, Join Us for some Epic Multiplayer Action",
        "Miss racing across the rooftops. Come back to the game now.",
        "Challengers await you. Show them what you've got."
    };

    private static string RandomMessage(params string[] messageList)
    {
        if (messageList != null && messageList.Length > 0)
        {
            // Unity's integer Random.Range excludes its upper bound, so every index from 0 to
            // Length-1 can be picked; a null or empty list yields an empty body.
            return messageList[Random.Range(0, messageList.Length)];
        }
        return string.Empty;
    }

    public static void SetupBasicNotifications()
    {
        // Clearing first makes a repeat call replace the schedule instead of adding duplicates.
        CancelAllNotification();
        if (NinjumpAPI.League != null)
        {
            NinjumpAPI.League.SetReminderFor(NinjumpAPI.LEAGUE_REMINDER_TIME_IN_MINUTES);
        }
        if ((NinjumpAPI.DailyRewards != null) && !NinjumpAPI.DailyRewards.CanClaimToday)
        {
            // Today's reward is not claimable here, so the reminder fires two hours after the time
            // left to claim runs out.
            ScheduleNotification(RandomMessage(DAILY_REWARDS_CLAIM_MSGS), (int)NinjumpAPI.DailyRewards.TimeLeftToClaim.TotalSeconds + REMINDER_SECONDS);
        }
        else if ((NinjumpAPI.DailyRewards != null) && NinjumpAPI.DailyRewards.CanClaimToday)
        {
            // Example: with 18000 s left the reminder fires in 10800 s; with 5400 s left the next
            // branch fires it in 1800 s; with an hour or less left, nothing is scheduled.
            if (NinjumpAPI.DailyRewards.TimeLeftToClaim.TotalSeconds > REMINDER_SECONDS)
            {
                ScheduleNotification(RandomMessage(DAILY_REWARDS_CLAIM_MSGS), (int)NinjumpAPI.DailyRewards.TimeLeftToClaim.TotalSeconds - REMINDER_SECONDS);
            }
            else if (NinjumpAPI.DailyRewards.TimeLeftToClaim.TotalSeconds > (double)HOUR)
            {
                ScheduleNotification(RandomMessage(DAILY_REWARDS_CLAIM_MSGS), (int)NinjumpAPI.DailyRewards.TimeLeftToClaim.TotalSeconds - HOUR);
            }
        }
        else
        {
            // Reached only when DailyRewards is null.
            ScheduleNotification(RandomMessage(DAILY_REWARDS_CLAIM_MSGS), DAY);
        }
        if (NinjumpAPI.DailyMissions != null && (MissionManager.RewardedDailyMissions == MissionManager.DailyMissions.Count))
        {
            // All daily missions are rewarded, so new ones are announced an hour after the current
            // set's time runs out.
            ScheduleNotification(RandomMessage(DAILY_MISSIONS_NEW_MSGS), (int)MissionManager.DailyMissionsMgr.TimeRemaining.TotalSeconds + HOUR);
        }
        else if (NinjumpAPI.DailyMissions != null && (MissionManager.RewardedDailyMissions != MissionManager.DailyMissions.Count))
        {
            ScheduleNotification(RandomMessage(DAILY_MISSIONS_NOT_COMPLETE_MSGS), (int)MissionManager.DailyMissionsMgr.TimeRemaining.TotalSeconds - REMINDER_SECONDS);
        }
        ScheduleNotification(RandomMessage(GENERIC_MESSAGE), DAY * 3);
    }

    public static void ScheduleNotification(string body, int delayInSeconds)
    {
        ScheduleNotification(body, System.DateTime.Now.AddSeconds(delayInSeconds));
    }

    public static void ScheduleNotification(string body, System.DateTime alertTime)
    {
        // Now is read again and the fraction is truncated, so this delay can come out a second
        // below the one passed in.
        int delay = (int)(alertTime - System.DateTime.Now).TotalSeconds;
        GCM.ScheduleLocalNotification(delay, "Ninja Fun Race", body);
        Fun.Util.Log(string.Format("[LocalNotificationManager] (ScheduleNotification) {0:yyyy-MMM-dd HH:mm:ss} - {1}", alertTime, body));
    }

    public static void CancelNotification(string body)
    {
        GCM.ClearAllNotifications();
        Fun.Util.Log("[LocalNotificationManager] (CancelNotification)");
    }

    public static void CancelAllNotification()
    {
        GCM.ClearAllNotifications();
        Fun.Util.Log("[LocalNotificationManager] (CancelAllNotification)");
    }
}
