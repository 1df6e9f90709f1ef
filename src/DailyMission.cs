/*
 * Models a daily mission on top of Challenge, reading its flags and completion percentage from the
 * mission document. CalculateStatus feeds one race's GameStats into UpdateStatus: single-race
 * missions read the race's values directly, while multi-race missions first add them into the
 * stored Data through UpdateData and UpdateValue and then read the running totals. Claim marks the
 * mission rewarded and asks the server for the rewards.
 */
using SimpleJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DailyMission : Challenge 
{
	public DailyMission(IDictionary<string, object> doc) : base(doc)
	{
		// A missing "cp" leaves the percentage untouched; an unparsable one becomes -1.
		if ((null != doc) && doc.ContainsKey("cp"))
		{
			if (!float.TryParse(doc["cp"].ToString(), out _CompletionPercentage))
			{
				_CompletionPercentage = -1f;
			}
		}
	}

	public bool IsMultiRace
	{
		get { return GetBool("im"); }
	}

	public bool IsRaceMission
	{
		get
		{
			if (null != Conditions)
			{
				foreach (GenericChallengeCondition<Challenge> condition in Conditions)
				{
					if (null != condition.Properties)
					{
						foreach (string prop in condition.Properties)
						{
							// True as soon as one non-empty condition property is not in
							// NOT_RACE_PROPERTIES.
							if (!string.IsNullOrEmpty(prop) && !AchievementStats.NOT_RACE_PROPERTIES.Contains(prop))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}
	}

	public override void Claim()
	{
		// The cast picks one of the two single-argument overloads, since a bare null would match
		// both.
		Claim((Action<List<RewardItem>, string>)null);
	}

	public void Claim(Action<List<RewardItem>, string> callback)
	{
		// Set locally before the server call, whatever that call later returns.
		IsRewarded = true;
		NinjumpAPI.RewardDailyMission(Id, delegate(List<RewardItem> rewards, string message)
		{
			if (null != callback)
			{
				callback(rewards, message);
			}
		});
	}

	public void Claim(Action<bool, string> callback)
	{
		Claim(delegate(List<RewardItem> rewards, string message)
		{
			if (null != callback)
			{
				// Success means the server returned a non-null reward list.
				callback(null != rewards, message);
			}
		});
	}

	public override string ToString()
	{
		return string.Format("[DailyMission] {0}", base.ToString());
	}

	public override object GetDataValue(string key)
	{
		// Single-race missions always read 0f, so stored Data counts only for multi-race ones; a
		// missing key also gives 0f, so the first race adds onto zero.
		return (IsMultiRace && (null != Data) && Data.ContainsKey(key)) ? Data[key] : 0f;
	}

    private GameStats _LastUsedGameStats;
	public bool CalculateStatus(GameStats raceStats)
	{
        _LastUsedGameStats = raceStats;
		Func<string, object> stats = delegate(string key)
		{
			object result = raceStats.GetFieldValue(key);
			Debug.Log("[DailyMission] GetDataValue key:" + key + " value:" + result);
			return result;
		};
		// Fold this race into Data first so the status reflects accumulated totals.
		if (IsMultiRace)
		{
			UpdateData(raceStats);
			stats = delegate (string key)
			{
				return GetDataValue(key);
			};
		}
		return UpdateStatus(stats);
	}

	public void UpdateData(GameStats raceStats)
	{
		foreach (GenericChallengeCondition<Challenge> condition in Conditions)
		{
			foreach (string prop in condition.Properties)
			{
				object previous = GetDataValue(prop);
				// With no race stats the value comes from AchievementStats instead.
				object calculated = (raceStats != null) ? raceStats.GetFieldValue(prop) : AchievementStats.GetValue(prop, raceStats);
				object updated = UpdateValue(prop, calculated, previous);
				Debug.Log("[DailyMission] MULTI UpdateData PROP:" + prop + " stored:" + previous + " calc:" + calculated + " new:" + updated);
				SetDataValue(prop, updated);
			}
		}
	}

	public void UpdateReward(RewardItem item)
	{
		// Creates an empty "rwd" array when missing, then rebuilds the reward collection over it
		// and appends the item.
		if (Get<JsonArray>("rwd") == null)
		{
			Set("rwd", new JsonArray());
		}
		if (Get<JsonArray>("rwd") != null)
		{
			_Rewards = new BaseCollection<RewardItem>(Get<JsonArray>("rwd"), delegate(IDictionary<string,object> doc)
			{
				return new RewardItem(doc);
			});
			_Rewards.Add(item);
		}
	}

	/// <summary>
	/// Achievement properties use AchievementStats' own merge; other numeric pairs are summed as
	/// float, e.g. stored 2 (int) plus calculated 3.5 (double) gives 5.5f. If either side is not
	/// numeric, stored comes back unchanged.
	/// </summary>
	public static object UpdateValue(string key, object calculated, object stored)
	{
		if (AchievementStats.IsAchievementProperty(key))
		{
			return AchievementStats.UpdatedValue(key, calculated, stored);
		}
		else
		{
			if (key == "video_ads")
			{
				Debug.Log("[VIDEO] StoredType:" + stored.GetType().FullName + " CalcType:" + calculated.GetType().FullName);
			}
			if (calculated is float || calculated is double || calculated is int || calculated is long)
			{
				if (stored is float || stored is double || stored is int || stored is long)
				{
					var updatedValue = Convert.ToSingle(calculated);
					updatedValue += Convert.ToSingle(stored);
					return updatedValue;
				}
			}
		}
		return stored;
	}

	/// <summary>
	/// Builds a blank template document with placeholder text, one empty condition and one empty
	/// reward.
	/// </summary>
	public static IDictionary<string,object> CreateNewDailyMission()
	{
		Dictionary<string, object> doc = new Dictionary<string, object>();
		doc.Add("id", "DMS-00X");
		doc.Add("nm", "NEW Daily Mission");
		doc.Add("dc", "NEW Daily Mission Description");
		doc.Add("ic", false);
		doc.Add("ir", false);
		doc.Add("data", string.Empty);
		doc.Add("im", false);

		doc.Add("cond", new JsonArray { ChallengeCondition<Challenge>.GetEmptyChallengeDoc() });
		doc.Add("rwd", new JsonArray { RewardItem.GetEmptyRewardItemDocument() });
		doc.Add("cp", 0f);

		return doc;
	}

	public static List<DailyMission> GetDailyMission(JsonArray array)
	{
		var list = new List<DailyMission>();
		if (null != array)
		{
			foreach (object o in array)
			{
				// Elements are cast directly, so each must be a dictionary.
				list.Add(new DailyMission((IDictionary<string,object>)o));
			}
		}
		return list;
	}
}
