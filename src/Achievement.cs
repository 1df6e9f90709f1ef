/*
 * Achievement is a Challenge read from a keyed document that adds an achievement id and level. Its
 * per-key progress is refreshed from a finished race through AchievementStats, which computes and
 * merges each condition property's value, and the status is then recomputed from those stored
 * values. Claiming sends a request through NinjumpAPI and adjusts IsRewarded from the reply.
 * SetDataAndStatus loads saved progress and flags from a document.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Facebook.MiniJSON;

public class Achievement : Challenge
{
	public Achievement(IDictionary<string, object> doc) : base(doc) {}
	
	public string AchievementId { get { return GetString("aid"); } }
	
	public int AchievementLevel { get { return GetInt("al"); } }
	
	/// <summary>
	/// True as soon as one condition property is outside AchievementStats.NOT_RACE_PROPERTIES, so
	/// at least one value comes from race results; an achievement with no conditions, or only
	/// non-race keys, gives false.
	/// </summary>
	public bool IsRaceAchievement
    {
        get
        {
            foreach (GenericChallengeCondition<Challenge> condition in Conditions)
            {
                foreach (string key in condition.Properties)
                {
                    if (!AchievementStats.NOT_RACE_PROPERTIES.Contains(key))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    public override void Claim()
    {
        Claim((Action<List<RewardItem>, string>)null);
    }
    public void Claim(Action<List<RewardItem>, string> callback)
    {
        // Marked as rewarded locally before the request is sent, and reverted in the callback
        // if no rewards come back, unless the server says it has already been claimed.
        IsRewarded = true;
        NinjumpAPI.RewardAchievement(this.Id, (List<RewardItem> rewards, string message) =>
        {
            if (rewards == null && (message == null || !message.Contains("already been claimed"))) IsRewarded = false;
            // The caller's callback runs after the flag is settled and receives the server's
            // rewards and message unchanged.
            if (callback != null) callback(rewards, message);
        });
    }

    /// <summary>
    /// Wraps the list overload and reports success as whether a reward list came back, so a null
    /// list gives false even when the message says it was already claimed.
    /// </summary>
    public void Claim(Action<bool, string> callback)
    {
        Claim((List<RewardItem> rewards, string message) => 
        {
            if (callback != null) callback(rewards != null, message);
        });
    }

    public override string ToString()
    {
        return String.Format("[Achievements] " + base.ToString());
    }
    public void SetDataAndStatus(string data, bool isCompleted, bool isRewarded, float completionPercentage)
    {
        DataStr = data;
        IsRewarded = isRewarded;
        // A rewarded achievement is always treated as complete, whatever the completed flag says.
        IsComplete = (isRewarded) ? true : isCompleted;
        IsRecentlyCompleted = false;
        // State loaded this way is marked clean and not recently completed.
        IsDirty = false;
        _CompletionPercentage = completionPercentage;

    }
    public void SetDataAndStatus(IDictionary<string, object> doc)
    {
        if (doc != null)
        {
            string data = string.Empty;
            bool isComplete = false;
            bool isRewarded = false;
            // Stays -1 when "cp" is absent; if "cp" is present but does not parse, float.TryParse
            // sets it to 0, so "0.5" gives 0.5 and "abc" gives 0.
            float percent = -1f;

            // A non-string "data" value is ignored and leaves an empty string, just as non-bool
            // "ic" or "ir" values leave false.
            if (doc.ContainsKey("data") && doc["data"] as string != null)
            {
                data = doc["data"].ToString();
            }

            if (doc.ContainsKey("ic") && doc["ic"] is bool)
            {
                isComplete = (bool)doc["ic"];
            }

            if (doc.ContainsKey("ir") && doc["ir"] is bool)
            {
                isRewarded = (bool)doc["ir"];
            }

			if (doc.ContainsKey("cp"))
			{
                float.TryParse(doc["cp"].ToString(), out percent);
			}

            SetDataAndStatus(data, isComplete, isRewarded, percent);
        }
    }
    public bool CalculateStatus(GameStats raceStats)
    {
        // Data must be updated first, because the status lambda reads the freshly stored values
        // through GetDataValue.
        UpdateData(raceStats);
        return UpdateStatus(key => 
         {
             return GetDataValue(key);
         });
    }

    public void UpdateData(GameStats raceStats)
    {
        foreach (GenericChallengeCondition<Challenge> condition in Conditions)
        {
            foreach (string key in condition.Properties)
            {
                object storedValue = GetDataValue(key);

                //Actually calculate new value from the race
                object calculatedValue = AchievementStats.GetValue(key, raceStats); 

                // Merges by the key's rule, e.g. a counting key with stored 4 and a race value of
                // 1 is stored back as 5f.
                object newValue = AchievementStats.UpdatedValue(key, calculatedValue, storedValue);
                SetDataValue(key, newValue);
            }
        }
    }

    /// <summary>
    /// Builds a template document for a new achievement with placeholder id, name and description,
    /// unset flags, empty data, level 1, one empty condition and one empty reward.
    /// </summary>
    public static IDictionary<string, object> CreateNewAchievement()
    {
        Dictionary<string, object> achievementDoc = new Dictionary<string, object>();
        achievementDoc.Add("id", "ACH-00X");
        achievementDoc.Add("nm", "NEW Achievement");
        achievementDoc.Add("dc", "NEW Achievement Description");
        achievementDoc.Add("ic", false);
        achievementDoc.Add("ir", false);
        achievementDoc.Add("data", string.Empty);
        achievementDoc.Add("aid", string.Empty);
        achievementDoc.Add("al", 1);
        achievementDoc.Add("cond", new SimpleJson.JsonArray { ChallengeCondition<Challenge>.GetEmptyChallengeDoc() });
        achievementDoc.Add("rwd", new SimpleJson.JsonArray { RewardItem.GetEmptyRewardItemDocument() });
        return achievementDoc;
    }
    
}
