using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The record of one racer's race; missions, achievements and analytics read its fields by name.
/// </summary>
public class GameStats
{
	private const string TOTAL_RACES_KEY = "game_stats_total_races";
	private const string TOTAL_RACES_WON_KEY = "game_stats_total_races_won";
	private const string TOTAL_DEATHS_KEY = "game_stats_total_deaths";

	public string room_name;
	public long start_timestamp;
	public string level_name;
	public string level_map;
	public int player_level;
	public string player_name;
	public string player_avatar;
	public int starting_pos;
	public int ending_pos;
	public bool is_ai;
	public bool is_multiplayer;
	public bool is_friends_race;
	public string ai_level;
	public string[] other_player_names = new string[0];
	public string[] other_player_avatar = new string[0];
	public float player_time;
	public float time_p1;
	public float time_p2;
	public float time_p3;
	public float time_p4;
	/// <summary>
	/// Ids of the cards used, comma separated.
	/// </summary>
	public string cards_used_in_race;
	public int xp_earned_in_race;
	public int num_of_deaths;
	public int fall_into_water;
	public int total_hits;
	public int total_hit_by;
	public int total_powers_collected;
	public int total_powers_used;
	public int hit_by_punchbox;
	public int floating_punchbox_hit;
	public int hit_by_portal;
	public int hit_by_timefreeze;
	public int portal_hit;
	public float portal_total_distance;
	public float portal_min_distance = float.MaxValue;
	public float portal_max_distance;
	public int shield_deflections;

	public GameStats(string roomName)
	{
		room_name = roomName;
	}

	#region Device totals
	public static int TotalRaces
	{
		get { return LocalStorage.Instance.GetIntOrDefault(TOTAL_RACES_KEY); }
	}

	public static int TotalRacesWon
	{
		get { return LocalStorage.Instance.GetIntOrDefault(TOTAL_RACES_WON_KEY); }
	}

	public static int TotalDeaths
	{
		get { return LocalStorage.Instance.GetIntOrDefault(TOTAL_DEATHS_KEY); }
	}
	#endregion

	public int PositionInRace
	{
		get { return ending_pos; }
	}

	public int CountOfCardsUsedInRace
	{
		get { return string.IsNullOrEmpty(cards_used_in_race) ? 0 : cards_used_in_race.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length; }
	}

	/// <summary>
	/// The card ids joined by "-", or null when no card was used.
	/// </summary>
	public string CardUsedInRaceFormattedString
	{
		get { return CountOfCardsUsedInRace == 0 ? null : string.Join("-", cards_used_in_race.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); }
	}

	/// <summary>
	/// The field of that name (a list as comma separated text); any other key is an achievement
	/// property computed from this race (0 when unknown).
	/// </summary>
	public object GetFieldValue(string key)
	{
		FieldInfo field = typeof(GameStats).GetField(key, BindingFlags.Public | BindingFlags.Instance);
		if (field == null)
		{
			return AchievementStats.GetValue(key, this);
		}
		object value = field.GetValue(this);
		return value is string[] ? string.Join(",", (string[])value) : value;
	}

	/// <summary>
	/// Ends a race: the human racer's XP from the level's XP rates, the coins, medals and trophies
	/// of the player's level for the finishing position, the device totals, the first tutorial
	/// race's place and XP, then missions and achievements.
	/// </summary>
	public static void HandleGameOver(List<GameStats> raceStats)
	{
		GameStats stats = Util.FirstOrDefault(raceStats, s => !s.is_ai);
		if (stats == null)
		{
			return;
		}

		LevelInfo level = LevelManager.GetLevelByName(stats.level_name);
		if (level != null)
		{
			stats.xp_earned_in_race = stats.total_powers_collected * level.XPPerPowerCollected
				+ stats.total_hits * level.XPPerPowerHit
				+ stats.total_hit_by * level.XPPerPowerHitBy
				+ stats.num_of_deaths * level.XPPerDeath
				+ Mathf.RoundToInt(Mathf.Max(0, level.ParRaceTime - stats.player_time) * level.XPPerSecondsBelowPar);
		}

		PlayerLevelInfo playerLevel = PlayerLevelManager.CurrentPlayerLevel;
		GameManager.m_PlayerStats.m_iXPEarned = stats.xp_earned_in_race;
		GameManager.m_PlayerStats.m_iCoinsEarned = playerLevel != null ? playerLevel.Coins(stats.ending_pos) : 0;
		GameManager.m_PlayerStats.m_iMedalsEarned = playerLevel != null ? playerLevel.Medals(stats.ending_pos) : 0;
		GameManager.m_PlayerStats.m_iTrophiesEarned = playerLevel != null ? playerLevel.Trophies(stats.ending_pos) : 0;

		LocalStorage.Instance.Increment(TOTAL_RACES_KEY);
		if (stats.ending_pos == 1)
		{
			LocalStorage.Instance.Increment(TOTAL_RACES_WON_KEY);
		}
		LocalStorage.Instance.SetInt(TOTAL_DEATHS_KEY, TotalDeaths + stats.num_of_deaths);
		if (!Tutorial.IsComplete && TotalRaces == 1)
		{
			Tutorial.Race1Position = stats.ending_pos;
			Tutorial.Race1XP = stats.xp_earned_in_race;
		}

		Util.Log("[GameStats] Race over, position " + stats.ending_pos + " XP " + stats.xp_earned_in_race);
		MissionManager.UpdateStatus(stats);
	}
}
