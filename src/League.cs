using System;
using System.Collections.Generic;
using SimpleJson;
using ninjump.api;

/// <summary>
/// The league the player races in: "id", "tp" its type (bronze, silver, ...), "tl" seconds left
/// when received, "pl" its players in the server's rank order.
/// </summary>
public class League : BaseModel
{
	private DateTime _ReceivedTime;

	public League(IDictionary<string, object> doc) : base(doc)
	{
		_ReceivedTime = DateTime.UtcNow;
		Players = new List<LeaguePlayer>();
		JsonArray players = Get<JsonArray>("pl");
		if (null != players)
		{
			foreach (object item in players)
			{
				Players.Add(new LeaguePlayer((IDictionary<string, object>)item));
			}
		}
	}

	public string Id { get { return GetString("id"); } }

	public string Type { get { return GetString("tp"); } }

	public List<LeaguePlayer> Players { get; private set; }

	public LeaguePlayer Owner
	{
		get { return Players.Find((p) => p.IsOwner); }
	}

	/// <summary>
	/// The owner's 1-based place in the server's order.
	/// </summary>
	public int OwnerRank
	{
		get { return Players.FindIndex((p) => p.IsOwner) + 1; }
	}

	/// <summary>
	/// Counted down from "tl" against the time the league arrived; zero once it has ended.
	/// </summary>
	public TimeSpan TimeRemaining
	{
		get
		{
			double seconds = GetLong("tl") - (DateTime.UtcNow - _ReceivedTime).TotalSeconds;
			return TimeSpan.FromSeconds(Math.Max(0, Math.Floor(seconds)));
		}
	}

	public bool HasExpired
	{
		get { return TimeRemaining.TotalSeconds <= 0; }
	}

	/// <summary>
	/// Schedules a notification the given minutes before the league ends and records this league
	/// as the one reminded of.
	/// </summary>
	public void SetReminderFor(double minutes)
	{
		int seconds = (int)(TimeRemaining.TotalSeconds - minutes * 60);
		if (seconds > 0)
		{
			LocalNotificationManager.ScheduleNotification("Your league ends soon. Only the top 3 make it to the next.", seconds);
		}
		PlayerProfile.LeagueNotificationId = Id;
	}

	/// <summary>
	/// The medals the owner won since the last stats go to the owner's row.
	/// </summary>
	public void UpdateOwnerStats(PlayerStat playerStat)
	{
		LeaguePlayer owner = Owner;
		if (null != owner && null != playerStat)
		{
			owner.Medals += Math.Max(0, playerStat.Medals - owner.PlayerStat.Medals);
			owner.PlayerStat.UpdatePlayerStats(playerStat);
		}
	}

	/// <summary>
	/// Adds the medals of this race's places (playerNames in finishing order) to the other racers
	/// of the league, and returns the owner's 1-based rank by medals. Players keeps its order.
	/// </summary>
	public int UpdatedMedalsAndGetRank(IList<string> playerNames)
	{
		LeaguePlayer owner = Owner;
		if (null == owner)
		{
			return 0;
		}
		for (int i = 0; null != playerNames && i < playerNames.Count; i++)
		{
			LeaguePlayer racer = Players.Find((p) => string.Compare(p.Username, playerNames[i], true) == 0);
			if (null != racer && racer != owner)
			{
				racer.Medals += PlayerLevelManager.CurrentPlayerLevel.Medals(i + 1);
			}
		}
		return Players.FindAll((p) => p.Medals > owner.Medals).Count + 1;
	}

	public static League GetLeagueFromJSON(IDictionary<string, object> doc)
	{
		return new League(doc);
	}
}
