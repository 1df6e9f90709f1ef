using System.Collections.Generic;

namespace ninjump.api
{
	/// <summary>
	/// One row of a league: "un" username, "md" medals won in this league, "rt"/"rv" the reward
	/// for the row's rank (a currency and its amount), "ps" the player's stats.
	/// </summary>
	public class LeaguePlayer : BaseModel
	{
		public LeaguePlayer(IDictionary<string, object> doc) : base(doc)
		{
			PlayerStat = new PlayerStat(Get<IDictionary<string, object>>("ps"));
		}

		public string Username { get { return GetString("un"); } }

		public int Medals
		{
			get { return GetInt("md"); }
			set { Set("md", value); }
		}

		public string RewardType { get { return GetString("rt"); } }

		public int RewardValue { get { return GetInt("rv"); } }

		public PlayerStat PlayerStat { get; private set; }

		public bool IsOwner
		{
			get { return string.Compare(Username, PlayerProfile.Username, true) == 0; }
		}
	}
}
