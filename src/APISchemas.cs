/*
 * Holds the string keys and values the game uses for its server API: fields of a response's result
 * object, device setting entries, league types, gift fields and keys of rewards per finishing
 * position. Two enums name data kinds and friend states. The only logic is LeagueIndex, which
 * grades a league type string. None of these classes keeps state, so the order of calls does not
 * matter.
 */
using System;

namespace NinjumpDash
{
	/// <summary>
	/// Field names and values of the game's server API, read as Schema.X.Y.
	/// </summary>
	public static class APISchemas
	{
		public static class APIResponse
		{
			/// <summary>
			/// Keys of the "result" object of a response.
			/// </summary>
			public static class ResultFields
			{
				/// <summary>
				/// The quoted strings are the JSON key names, not the C# names: a constant can be
				/// renamed freely, but changing its text changes the key that is looked up.
				/// </summary>
				public const string Accepted = "accepted";
				public const string AlreadyExists = "already_exists";
				public const string AmountValue = "amount_value";
				public const string AppVersion = "app_version";
				public const string AutoLogin = "auto_login";
				public const string Character = "character";
				public const string CharacterTrialOffers = "character_trial_offers";
				public const string Claimed = "claimed";
				public const string Created = "created";
				public const string CurrencyType = "currency_type";
				public const string CurrencyValue = "currency_value";
				public const string DailyMission = "daily_mission";
				public const string Data = "data";
				public const string EndTime = "end_time";
				public const string Exists = "exists";
				public const string Facebook = "facebook";
				public const string FriendRequests = "friend_requests";
				public const string Friends = "friends";
				public const string GameCenter = "game_center";
				public const string GameElementId = "game_element_id";
				public const string Gift = "gift";
				public const string Gifts = "gifts";
				public const string GooglePlay = "google_play";
				public const string InApp = "in_app";
				public const string InGame = "in_game";
				public const string Invited = "invited";
				public const string Killed = "killed";
				public const string LeaderBoard = "leaderboard";
				public const string NotFound = "not_found";
				public const string Offer = "offer";
				public const string Offers = "offers";
				public const string Player = "player";
				public const string PlayerStats = "player_stats";
				public const string RaceRequests = "race_requests";
				public const string Removed = "removed";
				public const string Requests = "requests";
				public const string Rewards = "rewards";
				public const string ServerTimeStamp = "server_time_stamp";
				public const string SessionId = "session_id";
				public const string StartTime = "start_time";
				public const string TimeStamp = "time_stamp";
				public const string Unlocked = "unlocked";
				public const string Updated = "updated";
				public const string Updates = "updates";
				public const string Username = "username";
				public const string Valid = "valid";

				/// <summary>
				/// Keys inside the "in_app" object of a purchase result.
				/// </summary>
				public static class InAppFields
				{
					/// <summary>
					/// Success has the same text here and in InGameFields; each is read inside its
					/// own object, so the two do not clash.
					/// </summary>
					public const string Success = "success";
					public const string Fraud = "fraud";
				}

				/// <summary>
				/// Keys inside the "in_game" object of a purchase result.
				/// </summary>
				public static class InGameFields
				{
					public const string Success = "success";
					public const string Cards = "cards";
				}
			}
		}

		public static class Data
		{
			/// <summary>
			/// By default numbering PlayerLevels is 0 and GameElements is 1; inserting a member
			/// ahead of one changes its number.
			/// </summary>
			public enum DataType { PlayerLevels, GameElements }
		}

		public static class DeviceSetting
		{
			/// <summary>
			/// Names of the two fields of one setting entry: which setting it is and its value.
			/// </summary>
			public const string Key = "key";
			public const string Value = "value";

			/// <summary>
			/// Setting keys as the server sends them; each is also kept as "DevSetting_" + key.
			/// </summary>
			public static class SettingKeys
			{
				public const string MatchMakingStatus = "MatchMakingStatus";
				public const string MatchMakingRangeMin = "MatchMakingRangeMin";
				public const string MatchMakingRangeMax = "MatchMakingRangeMax";
				public const string MatchMakingLevel = "MatchMakingLevel";
				public const string BotsWaitTime = "BotsWaitTime";
				public const string GameElementVersion = "GameElementVersion";
				public const string PlayerLevelVersion = "PlayerLevelVersion";
				public const string AdColonyAppId = "AdColonyAppId";
				public const string AdColonyZoneId = "AdColonyZoneId";
				public const string DefaultCharacterTrialTime = "DefaultCharacterTrialTime";
			}
		}

		public static class LeagueType
		{
			/// <summary>
			/// These are lowercase because LeagueIndex lowercases its input before matching.
			/// </summary>
			public const string Bronze = "bronze";
			public const string Silver = "silver";
			public const string Gold = "gold";
			public const string Platinum = "platinum";

			/// <summary>
			/// Grade of a league type, ignoring case: bronze 1 up to platinum 4; 0 for none or an unknown type.
			/// </summary>
			public static int LeagueIndex(string type)
			{
				// The order of the array sets the grade, as position plus one. For example, "Gold"
				// becomes "gold", found at index 2, giving 3. Null or "diamond" is not found, so
				// IndexOf gives -1 and the result is 0.
				return Array.IndexOf(new string[] { Bronze, Silver, Gold, Platinum }, type == null ? null : type.ToLower()) + 1;
			}
		}

		/// <summary>
		/// By default numbering, Offline is 0, Online is 1 and Racing is 2.
		/// </summary>
		public enum PlayerFriendStatus { Offline, Online, Racing }

		public static class ServerGift
		{
			/// <summary>
			/// Keys of one gift document.
			/// </summary>
			public const string Id = "id";
			public const string Username = "username";
			public const string GiftType = "gift_type";
			public const string GiftValue = "gift_value";
			public const string CreatedTimeStamp = "created_time_stamp";
		}

		/// <summary>
		/// Keys of a reward per finishing position, position 1 first.
		/// </summary>
		public static class _1234
		{
			/// <summary>
			/// The entry at index i is the key for finishing position i + 1, so _All[0] is "1" for
			/// first place.
			/// </summary>
			public static readonly string[] _All = { "1", "2", "3", "4" };
		}
	}
}
