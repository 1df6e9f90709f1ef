/*
 * Wraps a remote game server behind static methods. Each public call usually checks the stored
 * session with CheckSession, sends a request through NinjumpDashAPIClient, validates the reply
 * with CheckAPIResponseStatus or the CheckAPIResponseAndGet helpers, turns result fields into
 * model objects and hands them to a callback. Successful replies also refresh shared static state
 * (SessionId, Player, Friends, League, Offers, rewards, missions) and mirror player numbers into
 * LocalStorage. Init runs VersionCheck and Status, then tries StartSession up to three times
 * before fetching friends, offers, missions, achievements, the home offer and device settings.
 * Static events tell listeners about session, friend, version and server changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Schema = NinjumpDash.APISchemas;

/// <summary>
/// Every member shown is static, so the session, the cached player and the other cached fields are
/// shared by all callers for the life of the process; Logout resets most of them.
/// </summary>
public class NinjumpAPI
{
/// <summary>
/// Reads server-controlled settings in two tiers. It first uses the dictionary from the latest
/// GetDeviceSettings reply when that holds the key, then the raw string last saved to LocalStorage,
/// and finally default(T). Each property passes two converters: one for the in-memory DeviceSetting
/// and one for the stored string.
/// </summary>
public class DeviceSettings {
    /// <summary>
    /// Stays null until UpdateDeviceSettings gets a non-empty dictionary. It is then replaced as a
    /// whole, not merged, so a key missing from the newest reply is only found in LocalStorage.
    /// </summary>
    private static Dictionary<string, DeviceSetting> _DeviceSettings = null;

    public static bool MatchMakingEnabled {
        get {
            // The stored-string fallback goes through Convert.ToBoolean, which accepts "True" or
            // "false" in any case and throws FormatException on other text; with nothing stored
            // the result is false.
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.MatchMakingStatus, (d) => d.ValueAsBool, Convert.ToBoolean);
        }
    }

    public static int MatchMakingRangeMin {
        get {
            // Integer settings parse the stored string with Convert.ToInt32: "30" gives 30, a
            // missing or empty value gives 0, and non-numeric text throws FormatException.
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.MatchMakingRangeMin, (d) => d.ValueAsInt, Convert.ToInt32);
        }
    }

    public static int MatchMakingRangeMax {
        get {
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.MatchMakingRangeMax, (d) => d.ValueAsInt, Convert.ToInt32);
        }
    }


    public static int MatchMakingLevel {
        get {
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.MatchMakingLevel, (d) => d.ValueAsInt, Convert.ToInt32);
        }
    }

    public static int BotsWaitTime {
        get {
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.BotsWaitTime, (d) => d.ValueAsInt, Convert.ToInt32);
        }
    }

    public static int GameElementVersion
    {
        get
        {
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.GameElementVersion, (d) => d.ValueAsInt, Convert.ToInt32);
        }
    }

    public static int PlayerLevelVersion
    {
        get
        {
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.PlayerLevelVersion, (d) => d.ValueAsInt, Convert.ToInt32);
        }
    }

    public static string AdColonyAppId {
        get {
            // String settings use an identity converter, so with no cached or stored value the
            // result is null rather than an empty string.
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.AdColonyAppId, (d) => d.Value, (c) => c);
        }
    }

    public static string AdColonyZoneId {
        get {
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.AdColonyZoneId, (d) => d.Value, (c) => c);
        }
    }

    public static int DefaulyCharacterTrialTime {
        get {
            return GetDeviceSettingValue(Schema.DeviceSetting.SettingKeys.DefaultCharacterTrialTime, (d) => d.ValueAsInt, Convert.ToInt32);
        }
    }

    /// <summary>
    /// A null or empty dictionary is ignored, keeping the previous cache and stored strings.
    /// Otherwise the cache is swapped and every entry's raw Value is written under its prefixed
    /// key, so the next launch can answer reads before any reply arrives. Stored entries for keys
    /// absent from the new dictionary are not removed and keep being returned by the fallback.
    /// </summary>
    public static void UpdateDeviceSettings(Dictionary<string, DeviceSetting> settings) {
        if(null != settings && settings.Count > 0) {
            DeviceSettings._DeviceSettings = settings;
			foreach(KeyValuePair<string, DeviceSetting> item in settings)
				LocalStorage.Instance.SetString(GetLocalStorageKey(item.Key), item.Value.Value);
        }
    }
        
    /// <summary>
    /// Checks the in-memory cache first so a fresh server value wins over the stored copy. The
    /// selector gets an already-typed DeviceSetting, while the stored path must parse text.
    /// </summary>
    private static T GetDeviceSettingValue<T>(string key, Func<DeviceSetting, T> selector, Func<string, T> localStorageConverter) {
        if(null != _DeviceSettings && _DeviceSettings.ContainsKey(key)) {
            return (selector(_DeviceSettings[key]));
        }
        return GetDeviceSettingFromLocalStorage(key, localStorageConverter);
    }

    /// <summary>
    /// Public so a value can be read straight from storage. An empty stored string counts as
    /// missing and yields default(T) without calling the converter.
    /// </summary>
    public static T GetDeviceSettingFromLocalStorage<T>(string key, Func<string, T> localStorageConverter) {
        string localStorageKey = GetLocalStorageKey(key);
        string localStorageValue = LocalStorage.Instance.GetStringOrDefault(localStorageKey);
        return !string.IsNullOrEmpty(localStorageValue) ? localStorageConverter(localStorageValue) : default(T);
    }

    /// <summary>
    /// Both the writer in UpdateDeviceSettings and the reader go through this prefix, so changing
    /// it leaves values stored under the old prefix unreachable.
    /// </summary>
    private static string GetLocalStorageKey(string key) {
        return string.Format("DevSetting_{0}", key);
    }
}

#region Constants
/// <summary>
/// Passed as the device type argument on most requests below.
/// </summary>
public const string DEVICE_TYPE = "android";
public const string PUBLISHER = "evvotia";

/// <summary>
/// Fallback versions used when LocalStorage holds 0 for the matching key. DATA_VERSION feeds
/// GetUpdates, and the player-level version is compared against the server's device settings.
/// </summary>
public const int _DATA_VERSION = 1;
private const int _DATA_VERSION_GAME_ELEMENTS = 1;
private const int _DATA_VERSION_PLAYER_LEVELS = 1;
/// <summary>
/// Two hours expressed in minutes, handed to League.SetReminderFor when a league with a new id is
/// seen.
/// </summary>
public const double LEAGUE_REMINDER_TIME_IN_MINUTES = 2 * 60;
#endregion

/// <summary>
/// Backing field for MedalsCount, refreshed from PlayerStat.Medals by UpdatePlayerValues and reset
/// to 0 by Logout.
/// </summary>
private static int _MedalsCount = 0;
private static FriendsCollection _Friends = null;

/// <summary>
/// Parses the fixed text "1.0" on every read; temp stays 0 if parsing fails. VersionCheck compares
/// the server's version against this value, and several requests send it.
/// </summary>
public static float APP_VERSION {
	get {
		float temp = 0;
		string appVersionString = "1.0";
		float.TryParse(appVersionString, out temp);
		return temp;
	}
}

/// <summary>
/// A stored 0 is treated as unset and replaced by the constant, so a stored version can never read
/// back as 0. Only GetUpdates reads it.
/// </summary>
private static int DATA_VERSION {
	get {
		int localDataVersion = LocalStorage.Instance.GetInt(LocalStorageKeys.DATA_VERSION);
		return (localDataVersion == 0) ? _DATA_VERSION : localDataVersion;
	}
}

public static int CURRENT_DATA_VERSION_GAME_ELEMENTS {
	get {
		// Same fallback rule as DATA_VERSION; SetCurrentDataVersionForGameElements stores the
		// value this returns from then on.
		int localDataVersion = LocalStorage.Instance.GetInt(LocalStorageKeys.DATA_VERSION_GAME_ELEMENT);
		return (localDataVersion == 0) ? _DATA_VERSION_GAME_ELEMENTS : localDataVersion;
	}
}

public static void SetCurrentDataVersionForGameElements(int version) {
	// Passing 0 makes later reads fall back to the compile-time constant again.
	LocalStorage.Instance.SetInt(LocalStorageKeys.DATA_VERSION_GAME_ELEMENT, version);
}

public static int CURRENT_DATA_VERSION_PLAYER_LEVELS {
	get {
		// GetDeviceSettings compares this against the server's PlayerLevelVersion. While the
		// server's number is larger, each settings fetch triggers a level data download.
		int localDataVersion = LocalStorage.Instance.GetInt(LocalStorageKeys.DATA_VERSION_PLAYER_LEVEL);
		return (localDataVersion == 0) ? _DATA_VERSION_PLAYER_LEVELS : localDataVersion;
	}
}

/// <summary>
/// Storing a version at least as high as the server's PlayerLevelVersion keeps GetDeviceSettings
/// from requesting level data again; passing 0 restores the constant.
/// </summary>
public static void SetCurrentDataVersionForPlayerLevels(int version) {
	LocalStorage.Instance.SetInt(LocalStorageKeys.DATA_VERSION_PLAYER_LEVEL, version);
}

public static int UPDATE_NO {
	get {
		// Read from the "update_no" key and sent with GetUpdates.
		return LocalStorage.Instance.GetIntOrDefault("update_no");
	}
}

#region Events
/// <summary>
/// Private backing delegate. The public add accessor below adds a handler only when Util.Contains
/// does not find it already in the invocation list, so subscribing the same handler twice still
/// fires it once. The other guarded events follow the same pattern.
/// </summary>
private static event Action _OnSessionReceived = null;
public static event Action OnSessionReceived {
	add {
		if(null == _OnSessionReceived || (Util.Contains<Delegate>(_OnSessionReceived.GetInvocationList(), value) == false)) {
			_OnSessionReceived += value;
		}
	}
	remove {
		_OnSessionReceived -= value;
	}
}

/// <summary>
/// Raised by StartSession once a session is held and by Login after a valid login; the null check
/// avoids invoking an empty delegate.
/// </summary>
private static void RaiseSessionReceivedEvent() {
	if(null != _OnSessionReceived) {
		_OnSessionReceived();
	}
}

private static event Action _OnSessionExpired = null;
public static event Action OnSessionExpired {
	add {
		if(null == _OnSessionExpired || (Util.Contains<Delegate>(_OnSessionExpired.GetInvocationList(), value) == false)) {
			_OnSessionExpired += value;
		}
	}
	remove {
		_OnSessionExpired -= value;
	}
}

/// <summary>
/// Clears _SessionId before notifying, so IsSessionValid is already false inside handlers and every
/// CheckSession-guarded call fails fast until a new session arrives. Writing the field directly
/// skips the SessionId setter, leaving ServerUnavailableMessage and the conflict flag as they were.
/// </summary>
public static void RaiseSessionExpiredEvent() {
	_SessionId = null;
	if(null != _OnSessionExpired) {
		_OnSessionExpired();
	}
}

/// <summary>
/// Latch for conflict notifications: it is set on the first raise and cleared only when the
/// SessionId setter receives a non-empty value. It is public, so other code can read or reset it.
/// </summary>
public static bool IsSessionConflicted = false;
private static event Action _OnSessionConflict = null;
public static event Action OnSessionConflict {
	add {
    	if(null == _OnSessionConflict || (Util.Contains<Delegate>(_OnSessionConflict.GetInvocationList(), value) == false)) {
			_OnSessionConflict += value;
		}
    }
	remove {
		_OnSessionConflict -= value;
	}
}

/// <summary>
/// Clears the session every time but notifies at most once per latch. With no subscribers the flag
/// is not set, so a later subscriber still gets the next conflict.
/// </summary>
public static void RaiseOnSessionConflict() {
	_SessionId = null;
	if(null != _OnSessionConflict && (IsSessionConflicted == false)) {
		IsSessionConflicted = true;
		_OnSessionConflict();
	}
}
	
private static event Action<FriendsCollection> _OnFriendsUpdated = null;
public static event Action<FriendsCollection> OnFriendsUpdated {
	add {
		if(null == _OnFriendsUpdated || (Util.Contains<Delegate>(_OnFriendsUpdated.GetInvocationList(), value) == false)) {
			_OnFriendsUpdated += value;
		}
	}
	remove {
		_OnFriendsUpdated -= value;
	}
}

/// <summary>
/// Sends the current Friends cache. GetPlayerFriends calls this right after storing a non-null
/// collection, but other callers may raise it while the cache is null.
/// </summary>
public static void RaiseFriendsCollectionUpdated() {
	if(null != _OnFriendsUpdated) {
       	_OnFriendsUpdated(Friends);
	}
}

public static event Action OnNewVersionAvailable;
public static void RaiseNewVersionAvailable() {
	// IsNewVersionAvailable is set even when nobody is subscribed, so screens created later can
	// poll it instead of waiting for the event.
	IsNewVersionAvailable = true;	
	if(null != OnNewVersionAvailable) {
		OnNewVersionAvailable();
	}
}

public static event Action<string> OnServerUnavailable;
/// <summary>
/// Raised by Status with either the server's message or the default connection text.
/// </summary>
public static void RaiseServerUnavailable(string message) {
	if(null != OnServerUnavailable) {
		OnServerUnavailable(message);
	}
}

/// <summary>
/// Raised by StartSession after the server flags the player as not found and the local profile has
/// been cleared.
/// </summary>
public static event Action OnPlayerNotFound;
// Fires when a change in status to a friend happens i.e. if a friend logouts or logsin/in-app
// Params: FriendUserName
public static event Action<string> OnFriendsStatusUpdated;
public static void RaiseOnFriendsStatusUpdated(string username)
{
    if (OnFriendsStatusUpdated != null)
    {
        OnFriendsStatusUpdated(username);
    }
}
#endregion

/// <summary>
/// Current session token; null or empty means no session. ClearSession, Logout and the expiry and
/// conflict raisers clear this field directly.
/// </summary>
private static string _SessionId = null;
/// <summary>
/// Number of the newest StartSession request. A reply carrying a lower number is ignored, so a slow
/// earlier reply cannot overwrite a newer session.
/// </summary>
private static int _LastSessionRequestNumber = 0;
public static string SessionId {
	get {
		return _SessionId;
	}
	// Every assignment, null included, clears ServerUnavailableMessage and so makes
	// IsServerAvailable true. A non-empty token also reopens the conflict latch and stamps
	// _SessionReceivedTime with local time.
	private set {
		_SessionId = value;
		ServerUnavailableMessage = null;
		if(false == string.IsNullOrEmpty(_SessionId)) {
			IsSessionConflicted = false;	
			Util.Log("[SESSION RECEIVED]");
			_SessionReceivedTime = System.DateTime.Now;
		}
	}
}

/// <summary>
/// Local time when the last non-empty session was stored; MinValue while there is none.
/// </summary>
private static DateTime _SessionReceivedTime = System.DateTime.MinValue;

/// <summary>
/// Only tests that a token is present; expiry comes from the server, through VerifySession or
/// RaiseSessionExpiredEvent.
/// </summary>
public static bool IsSessionValid {
	get {
		return !string.IsNullOrEmpty(_SessionId);
	}
}

/// <summary>
/// Forgets the token without touching Player, so Player keeps its last value until it is replaced
/// or Logout runs.
/// </summary>
public static void ClearSession() {
	_SessionId = null;
	_SessionReceivedTime = System.DateTime.MinValue;
}

/// <summary>
/// Gets the time the player object was last fetched from the server.
/// UTC
/// </summary>
/// <value>The last sync time.</value>
public static DateTime LastPlayerSyncTime {
	// Set to UTC now by the Player setter on every assignment and reset to MinValue by Logout.
	get;
	private set;
}

/// <summary>
/// Backing field. Logout writes it directly, so clearing the player does not stamp
/// LastPlayerSyncTime or touch LocalStorage.
/// </summary>
private static Player _Player = null;
public static Player Player {
	get {
		return _Player;
	}
	// Only a player with a PlayerStat pushes values into LocalStorage, the League and the
	// purchased flags; any assignment, even null, still refreshes LastPlayerSyncTime.
	private set {
		_Player = value;
		if(null != _Player && null != _Player.PlayerStat) {
			UpdatePlayerValues(_Player.PlayerStat);
			UpdatePlayerCharacterValues(_Player);
		}
		LastPlayerSyncTime = System.DateTime.UtcNow;
	}
}

/// <summary>
/// Builds a local player document with the same short keys as server player documents and assigns
/// it without a network call. Assigning Player runs its setter, so if the Player built from this
/// map carries a PlayerStat, the cached LocalStorage values are overwritten. The ch and cl entries
/// name ids that also appear in uc, and every tn entry is also in uc.
/// </summary>
public static void InitPlayerForTutorial() {
    var player = new Dictionary<string, object>();
    player.Add("un", "ninja");
    player.Add("pw", null);
    player.Add("em", string.Empty);
    player.Add("fbid", null);
    player.Add("fbtk", null);
    player.Add("gcid", null);
    player.Add("nm", "Ninja");
    player.Add("gen", null);
    player.Add("tz", 0d);
    player.Add("uc", new List<object> { 
        "IGR-001",
        "IGL-001-001", 
        "IGR-002", 
        "IGL-002-001",
        "IGT-MGR-001", 
        "IGT-MBR-001", 
        "IGT-MIN-001",
        "IGT-MTH-001", 
        "IGT-MSF-001", 
        "IGT-APH-001", 
        "IGT-AGH-001", 
        "IGT-ALB-001", 
        "IGT-AWN-001", 
        "IGT-ALO-001" 
	});
    player.Add("cd", new List<object> { });
    player.Add("cu", new List<object> { });
    player.Add("fu", new List<object> { });
    player.Add("tn", new List<object> { 
        "IGT-MGR-001", 
        "IGT-MBR-001",
        "IGT-MIN-001",
        "IGT-MTH-001", 
        "IGT-MSF-001",
        "IGT-APH-001", 
        "IGT-AGH-001", 
        "IGT-ALB-001", 
        "IGT-AWN-001",
        "IGT-ALO-001" 
	});
    player.Add("id", "ninja");
    player.Add("jade", 15);
    player.Add("coin", 500);
    player.Add("md", 0);  
    player.Add("tr", 0);
    player.Add("dt", 0);
    player.Add("ht", 0);
    player.Add("rt", 0);
    player.Add("rw", 0);
    player.Add("sh", "bronze");
    player.Add("xp", 0);
    player.Add("ch", "IGR-001");
    player.Add("cl", "IGL-001-001");
												
// Assigned last so the setter sees the complete map.
Player = new Player( player );
}

private static void UpdatePlayerValues(PlayerStat playerStat) {
	// Shortcut used after stat updates: the league owner stats are refreshed and the coin and jade
	// deltas are not logged.
	UpdatePlayerValues(playerStat, true, false);
}

/// <summary>
/// Set only by UpdatePlayerValues and Logout. RaceGetCallToAction adds the race's medals to it
/// before sending the total.
/// </summary>
public static int MedalsCount {
	get {
		return _MedalsCount;
	}
	private set {
		_MedalsCount = value;
	}
}

/// <summary>
/// Set by RaceGetCallToAction before its request goes out, so it holds the latest race's medals
/// even if that request fails.
/// </summary>
public static int LastRaceMedalsWon {
	get;
	private set;
}

/// <summary>
/// Copies PlayerStat into LocalStorage keys that other code reads; a null stat does nothing. The
/// league's owner stats are refreshed only when updateLeague is true and the cached League exists,
/// has not expired and still has time remaining.
/// </summary>
private static void UpdatePlayerValues(PlayerStat playerStat, bool updateLeague, bool logLeagueData = false) {
	if(null == playerStat) return;
	
	LocalStorage.Instance.SetString("current_character", playerStat.CurrentCharacter);
	LocalStorage.Instance.SetString("current_character_color", playerStat.CurrentCharacterColour);
	LocalStorage.Instance.SetInt("current_medals", playerStat.Medals);
	MedalsCount = playerStat.Medals;	
    if (logLeagueData)
    {
        // The deltas must be computed before coins and jades are overwritten below. For example,
        // with 100 coins stored and 130 in the new stat, LC becomes 30.
        LocalStorage.Instance.SetInt("LC", playerStat.Coins - LocalStorage.Instance.GetIntOrDefault("coins"));
        LocalStorage.Instance.SetInt("LJ", playerStat.Jade - LocalStorage.Instance.GetIntOrDefault("jades"));
    }
	LocalStorage.Instance.SetInt("coins", playerStat.Coins);
	LocalStorage.Instance.SetInt("jades", playerStat.Jade);
	LocalStorage.Instance.SetInt("current_xp", playerStat.XP);
	LocalStorage.Instance.SetInt("total_races", playerStat.RacesTotal);
	LocalStorage.Instance.SetInt("total_races_won", playerStat.RacesWon);

	if(true == updateLeague && null != League && false == League.HasExpired) {
		if(League.TimeRemaining.TotalSeconds > 0) {
			League.UpdateOwnerStats(playerStat);
		}		
	}
}

/// <summary>
/// Sets ownership flags from player.UnlockedContent. An id that GameElementManager knows as type
/// "character" gets purchased_{id} set true. If the id is also a Character with colours, each
/// colour's flag is written from IsPurchased, which can write false, and a new character sets
/// dont_show_store_badge. Unknown ids are skipped, and flags for content no longer unlocked stay as
/// they were.
/// </summary>
private static void UpdatePlayerCharacterValues(Player player) {
	if(null == player) {
		return;
	}
	foreach(string item in player.UnlockedContent) {
		GameElement elem = GameElementManager.GetGameElementById(item);
		if(null != elem) {
			if(elem.Type == "character") {
				LocalStorage.Instance.SetBool(string.Format("purchased_{0}", elem.Id), true);
			}
			Character character = CharacterManager.GetCharacterById(item);
			if(null != character && null != character.Colors) {
				foreach(CharacterColor color in character.Colors) {
					LocalStorage.Instance.SetBool(string.Format("purchased_color_{0}", color.Id), color.IsPurchased);
				}
				if(true == character.IsNew) {
					LocalStorage.Instance.SetBool("dont_show_store_badge", true);
				}
			}
		}
	}
}

/// <summary>
/// Resets in-memory session and cached server data only; LocalStorage values, the DeviceSettings
/// cache, IsSessionConflicted and event subscriptions remain. Backing fields are written directly,
/// so the Player and Friends setters and their side effects do not run.
/// </summary>
public static void Logout() {
	_SessionId = null;
	_SessionReceivedTime = System.DateTime.MinValue;
	LastPlayerSyncTime = System.DateTime.MinValue;
	_Player = null;
	MedalsCount = 0;
	LastRaceMedalsWon = 0;
	_Friends = null;
	HourlyReward = null;
	League = null;
	Offers = null;
	HomeSpecialOffer = null;
    DailyRewards = null;
    DailyMissions = null;
}

public static FriendsCollection Friends {
	get {
		return _Friends;
	}
	private set {
		// A non-null collection also updates PlayerProfile.TotalFriends; a null value leaves the
		// count unchanged.
		_Friends = value;
		if(null != _Friends) {
			PlayerProfile.TotalFriends = _Friends.Count;
		}
	}
}

#region General
public static bool IsNewVersionAvailable {
	// Set by RaiseNewVersionAvailable and never cleared within this class.
	get;
	private set;
}

public static bool IsServerAvailable {
	// True whenever ServerUnavailableMessage is null or empty, which includes the time before
	// Status has answered.
	get {
		return (string.IsNullOrEmpty(ServerUnavailableMessage) == true);
	}
}

public static string ServerUnavailableMessage {
	// Written by Status (empty after an OK ping, text otherwise) and cleared by the SessionId
	// setter.
	get;
	private set;
}

public static HourlyReward HourlyReward {
	// Cached by GetHourlyReward when a reply parses; set to null by a successful claim and by
	// Logout.
	get;
	private set;
}
#endregion



#region League
public static League League {
	// Replaced only by GetActiveLeague or CreateLeague with a non-null league; UpdatePlayerValues
	// pushes owner stats into it.
	get;
	private set;
}
#endregion

#region Offers
public static List<Offer> Offers {
	// Cached by GetOffers and GetAllOffers when a reply parses; a failed fetch keeps the previous
	// list.
	get;
	private set;
}

public static TimeLimitedOffer HomeSpecialOffer {
	get;
	// Unlike the other cached values this setter is public. GetOfferForHome assigns it when it
	// accepts a new home offer.
	set;
}
#endregion

#region DailyReward
public static DailyReward DailyRewards {
	// Set by GetDailyRewardsCalendar. ClaimDailyRewards dereferences it after a successful claim,
	// so the calendar must be fetched first.
	get;
	private set;
}
#endregion

#region DailyMissions
public static List<DailyMission> DailyMissions {
	// Set by GetDailyMissions when the reply parses; Logout clears it.
	get;
	private set;
}
#endregion

#region Network check

/// <summary>
/// Checks the API response's validity and whether the expected columns are found returns true if valid else returns false
/// </summary>
/// <returns><c>true</c>, if API response status was checked, <c>false</c> otherwise.</returns>
/// <param name="response">Response.</param>
/// <param name="columnsToCheck">Columns to check.</param>
private static bool CheckAPIResponseStatus(APIResponse response, params string[] columnsToCheck) {
	bool returnValue = false;
	// A reply passes only when it exists, is not an error and every requested key is in Result.
	// With no keys, or a null Result, the key checks are skipped. For example, keys ("a", "b")
	// against a Result holding only "a" give false, and the loop stops at "b".
	if(null != response && false == response.IsError) {
		returnValue = true;
		if(null != columnsToCheck && null != response.Result) {
			foreach(string item in columnsToCheck) {
				returnValue &= response.Result.ContainsKey(item);
				if(false == returnValue) {
					break;
				}
			}
		}
	}
	return returnValue;
}

/// <summary>
/// Checks whether the API response's object of CheckAPIResponseStatus is or is not null.
/// </summary>
/// <returns>The API response and get.</returns>
/// <param name="response">Response.</param>
/// <param name="key">Key.</param>
/// <typeparam name="J">The 1st type parameter.</typeparam>
private static J CheckAPIResponseAndGet<J>(APIResponse response, string key) {
	return CheckAPIResponseAndGet<J> (response, key, default(J));
}
	
private static J CheckAPIResponseAndGet<J>(APIResponse response, string key, J defaultValue) {
	J returnValue = defaultValue;
	// The is test needs the exact boxed type. A value stored as a boxed long does not match J =
	// int, and the default is then returned, just as for a missing key or a failed reply.
	if(CheckAPIResponseStatus(response, key) && response.Result[key] is J) {
		returnValue = (J)response.Result[key];
	}
	return returnValue;
}

/// <summary>
/// Checks the API response error and whether it's instance is of given type. 
/// If it's validation check is sucessful then it returns its value in the callback
/// </summary>
/// <param name="response">Response.</param>
/// <param name="key">Key.</param>
/// <param name="callback">Callback.</param>
/// <typeparam name="J">The 1st type parameter.</typeparam>
private static void CheckAPIResponseGetObjAndCallback<J>(APIResponse response, string key, Action<J> callback) {
	// The callback runs whenever it is non-null, even on failure, and then receives default(J),
	// such as false for bool. Callers therefore cannot tell a failed reply from a genuine false.
	if(null != callback) {
		J result = CheckAPIResponseAndGet<J>(response, key);
		callback(result);
	}
}

/// <summary>
/// Checks the API response error and whether it's instance is of given type. 
/// If the CheckApiResponseStatus is true and the instance is of give type then return an object of T type
/// from the datastructure J
/// </summary>
/// <param name="response">Response.</param>
/// <param name="key">Key.</param>
/// <param name="objConstructor">Object constructor.</param>
/// <typeparam name="T">The 1st type parameter.</typeparam>
/// <typeparam name="J">The 2nd type parameter.</typeparam>
private static T CheckAPIResponseAndGet<T, J>(APIResponse response, string key, Func<J, T> objConstructor) where T : class where J : class {
	T returnObj = null;
	J jsonObj = CheckAPIResponseAndGet<J>(response, key);
	// objConstructor runs only on a value of type J; anything it throws surfaces inside the
	// response handler.
	if(null != jsonObj) {
		returnObj = objConstructor(jsonObj);
	}
	return returnObj;
}

/// <summary>
/// Checks the API response error and whether it's instance is of given type. 
/// If the CheckApiResponseStatus is true and the instance is of give type then return an object of T type
/// from the datastructure J
/// then it returns its value in the callback
/// </summary>
/// <param name="response">Response.</param>
/// <param name="key">Key.</param>
/// <param name="objConstructor">Object constructor.</param>
/// <param name="callback">Callback.</param>
/// <typeparam name="T">The 1st type parameter.</typeparam>
/// <typeparam name="J">The 2nd type parameter.</typeparam>
private static void CheckAPIResponseGetObjAndCallback<T, J>(APIResponse response, string key, Func<J, T> objConstructor, Action<T> callback) where T : class where J : class {
	if(null != callback) {
		// Same as the single-type version: a failed lookup still calls back, with null.
		T result = CheckAPIResponseAndGet<T, J>(response, key, objConstructor);
		callback(result);
	}
}

/// <summary>
/// Checks the session when ever an API call is made. If session is valid, it'll execute the method call in the callback.
/// Else the process will stop and a debug log will be printed.
/// </summary>
/// <returns><c>true</c>, if session was checked, <c>false</c> otherwise.</returns>
/// <param name="callback">Callback.</param>
/// <param name="defaultValue">Default value.</param>
/// <typeparam name="T">The 1st type parameter.</typeparam>
private static bool CheckSession<T>(Action<T> callback, T defaultValue = default(T)) {
	// Requires both a registered profile and a session token. On failure the callback is invoked
	// synchronously with the supplied defaults before the method returns, so callers must skip the
	// request. On success it returns true and leaves the callback to the later response.
	if(false == PlayerProfile.IsRegistered || false == IsSessionValid) {
		Util.Log("[NinjumpAPI] CheckSession Failed, skipping call to end-point.");
		if(null != callback) {
			callback(defaultValue);
		}
		return false;
	}
	return true;
}

/// <summary>
/// Two-value variant: the callback gets value1 and value2, which default to default(T) and
/// default(U).
/// </summary>
private static bool CheckSession<T, U>(Action<T, U> callback, T value1 = default(T), U value2 = default(U)) {
	if(false == PlayerProfile.IsRegistered || false == IsSessionValid) {
		Util.Log("[NinjumpAPI] CheckSession Failed, skipping call to end-point.");
		if(null != callback) {
			callback(value1, value2);
		}
		return false;
	}
	return true;
}

/// <summary>
/// Three-value variant with the same rules.
/// </summary>
private static bool CheckSession<T, U, V>(Action<T, U, V> callback, T value1 = default(T), U value2 = default(U), V value3 = default(V)) {
	if(false == PlayerProfile.IsRegistered || false == IsSessionValid) {
		Util.Log("[NinjumpAPI] CheckSession Failed, skipping call to end-point.");
		if(null != callback) {
			callback(value1, value2, value3);
		}
		return false;
	}
	return true;
}

/// <summary>
/// Runs method up to count times. Each attempt gets the number of attempts still left and a
/// completion callback; passing false starts the next attempt and passing true stops. With count 3,
/// attempts receive 2, 1, then 0, and a false after 0 ends the chain with no further notice. An
/// attempt that never calls its completion also ends the chain.
/// </summary>
public static void TryApiCall(int count, Action<int, Action<bool>> method) {
	TryApiCall(false, count, method);
}

private static void TryApiCall(bool status, int count, Action<int, Action<bool>> method) {
	if(false == status && count > 0) {
		Util.Log("[TryApiCall] " + status + " c:" + count);
		// Decrements before calling, so the last attempt sees 0. The recursion runs inside the
		// completion, so the next attempt starts synchronously when false is reported.
		count -= 1;
		method(count, (s) => {
			TryApiCall(s, count, method);
		});
	}
}


#endregion

#region Init

/// <summary>
/// Kills running jobs, then starts VersionCheck and Status without waiting for them. Only
/// registered players start a session, so initCallback is not called at all for unregistered ones.
/// Otherwise it is called once, after the first successful StartSession or after the last attempt
/// fails, and gets true only when both a session and a player came back.
/// </summary>
public static void Init(Action<bool> initCallback) {
	Util.Log("[INIT API] - Called Init");
	JobManager.KillAllJobs();
	VersionCheck();
	Status(null);
	if(PlayerProfile.IsRegistered) {
	    TryApiCall(3, (index, callback) => {
			Util.Log("[INIT API] - Calling StartSession, Index-" + index);
			StartSession((sessionId, player) => {
				Util.Log("[INIT API] - Calling Callback With " + (null != sessionId));
				// Reporting the outcome first matters: a false immediately starts the next
				// StartSession inside this call, before the lines below run.
				callback(null!=sessionId);
				// Follow-up work runs only on success or on the final attempt (index 0), so a
				// failing middle attempt does nothing but retry.
				if(null != sessionId || index == 0)
				{
					// Treats a session as proof of connectivity; a failed last attempt marks the
					// internet unreachable.
					Util.IsInternetReachable = (null != sessionId);
					
		            if (IsSessionValid)
		            {
						GetPlayerFriends(null);
		                // Once offers arrive, each offer's thumbnail is prefetched as a Job;
		                // offers without a thumbnail URL are skipped.
		                GetAllOffers(
		                    (offers) =>
		                    {
		                        if (offers != null)
		                        {
		                            foreach (Offer offer in offers)
		                            {
		                                if (offer != null && !string.IsNullOrEmpty(offer.ThumbnailImage))
		                                {
		                                    IEnumerator imageDownloader = ImageDownloader.DownloadOrGetCachedImage(offer.ThumbnailImage);
		                                    if (imageDownloader != null)
		                                    {
		                                        Job.Create(imageDownloader);
		                                    }
		                                }
		                            }
		                        }
		                    }
		                );
						GetDailyMissions(null);
						GetAchievementsData(null);
						GetOfferForHome(null);
						GetDeviceSettings(null);
		            }
					
					if(null != initCallback) {
						initCallback(null != sessionId && null != player);
					}
		        }
			});
		});
	}
}

/// <summary>
/// Pings the server. Status "OK" marks it available with an empty message, "MM" marks it
/// unavailable with the server's message, and any other status keeps the default text and counts as
/// unavailable. The cached message and the event change only when the reply passes the check. A
/// failed ping only reports false and the default text to the callback.
/// </summary>
public static void Status(Action<bool, string> callback) {
	NinjumpDashAPIClient.StatusPing((response) => {
		bool isServerAvailable = false;
		string message = "We could not connect to the server. Please check your connection.";
		if(CheckAPIResponseStatus(response, "status")) {
			string status = (string)response.Result["status"];
			if (false == string.IsNullOrEmpty(status) && "MM" == status) {
				isServerAvailable = false;
				message = response.Message;				
			} else if (false == string.IsNullOrEmpty(status) && "OK" == status) {
				isServerAvailable = true;	
				message = string.Empty;
			}
			ServerUnavailableMessage = message;
			if(false == isServerAvailable) {
				RaiseServerUnavailable(message);
			}
			
		}
		
		if(null != callback) {
			callback(isServerAvailable, message);
		}
	});
}

public static void VersionCheck() {
	NinjumpDashAPIClient.StatusVersion((response) => {
		// The vr value is parsed as a float and compared with APP_VERSION. A higher server value
		// raises the new-version event, and text that does not parse is ignored.
		if(CheckAPIResponseStatus(response, "vr")) {
	    	Util.LogError("[VERSION CHECK]******************** "  + response.Result["vr"].ToString());
			Util.LogError(" NinjumpAPI.APP_VERSIO******************** " + APP_VERSION);
			float newVersion = APP_VERSION;
			if(float.TryParse(response.Result["vr"].ToString(), out newVersion))
			{
				Util.LogError("[newVersion]******************** " + newVersion);
				if(newVersion > APP_VERSION) {
				   RaiseNewVersionAvailable();
				}
			}
		}
	});
}
#endregion

#region Session
/// <summary>
/// Clears the old session first, so IsSessionValid is false while the request is pending. Each call
/// takes a new request number. A reply is accepted only when it carries both session id and player
/// and no newer StartSession has begun. For example, with requests 5 and 6 in flight, reply 5 fails
/// 6 &lt;= 5 and is discarded.
/// </summary>
public static Job StartSession(Action<string, Player> callback) {
	ClearSession();	
    int sessionRequestNo = Util.GetRequestNumber();
    _LastSessionRequestNumber = sessionRequestNo;
    Util.Log(string.Format("[SESSION] Request {0} LastSessionRequestNo {1}", sessionRequestNo, _LastSessionRequestNumber));
	// Sends the device's unique identifier and the fixed version text "1.0". The returned Job lets
	// callers track or kill the request.
	return NinjumpDashAPIClient.SessionCreate(PlayerProfile.Username, SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, "1.0", (response) => {
        Util.Log(string.Format("[SESSION] Response {0} LastSessionRequestNo {1}", sessionRequestNo, _LastSessionRequestNumber));
        if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.SessionId, Schema.APIResponse.ResultFields.Player) && _LastSessionRequestNumber <= sessionRequestNo) {
            if(response.Result[Schema.APIResponse.ResultFields.SessionId] is string) {
				SessionId = response.Result[Schema.APIResponse.ResultFields.SessionId] as string;
            }
            if(response.Result[Schema.APIResponse.ResultFields.Player] is IDictionary<string, object>) {
                Player = new Player(response.Result[Schema.APIResponse.ResultFields.Player] as IDictionary<string, object>);
            }
		}
		
		// A NotFound flag wipes the local profile and raises OnPlayerNotFound. The value is cast
		// to bool, so a non-bool under that key throws.
		if(null != response && null != response.Result && response.Result.ContainsKey(Schema.APIResponse.ResultFields.NotFound) && (bool)response.Result[Schema.APIResponse.ResultFields.NotFound]) {
			Util.Log("[SESSION] DELETING USER");
			PlayerProfile.LogoutAndClearAll();
			if(null != OnPlayerNotFound) {
				OnPlayerNotFound();
			}
		}
		
		// The callback gets whatever SessionId and Player hold now. After a discarded or failed
		// reply SessionId is null, while Player may still be the previously cached one.
		if(null != callback) {
			callback(SessionId, Player);
		}
		// With no session, Status is pinged again so a server message can reach listeners.
		if(IsSessionValid) {
			RaiseSessionReceivedEvent();
		} else {
			Status(null);	
		}
	});
}

public static void VerifySession(Action<bool> callback) {
    // Answers false without a request when no token is held. Otherwise it reports the server's
    // Valid flag, which is false on a failed reply.
    if(false == IsSessionValid) {
        callback(false);
        return;
    }
	NinjumpDashAPIClient.SessionCheck(PlayerProfile.Username, SessionId, (response) => {
		CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Valid, callback);
	});
}

public static void KillSession(Action<bool> callback) {
	// No session guard runs here, and the local SessionId is left unchanged whatever the server
	// answers.
	NinjumpDashAPIClient.SessionKill(PlayerProfile.Username, (response) => {
		CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Killed, callback);
	});
}
#endregion

#region Player
public static void CheckLogins(string username, Action<bool, bool, bool> callback) {
    NinjumpDashAPIClient.PlayerCheckLogins(username, (response) => {
        // Each flag stays false unless its key is present with a bool value; the reply's error
        // flag is not checked.
        bool facebook = false;
        bool gameCenter = false;
        bool googlePlay = false;
        if(null != response && null != response.Result) {
            if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.Facebook) && response.Result[Schema.APIResponse.ResultFields.Facebook] is bool) {
                facebook = (bool)response.Result[Schema.APIResponse.ResultFields.Facebook];
            }
            if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.GameCenter) && response.Result[Schema.APIResponse.ResultFields.GameCenter] is bool) {
                gameCenter = (bool)response.Result[Schema.APIResponse.ResultFields.GameCenter];
            }
            if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.GooglePlay) && response.Result[Schema.APIResponse.ResultFields.GooglePlay] is bool) {
                googlePlay = (bool)response.Result[Schema.APIResponse.ResultFields.GooglePlay];
            }
        }
        if(null != callback) {
            callback(facebook, gameCenter, googlePlay);
        }
    });
}

public static void CheckIfUsernameExists(string username, Action<bool> callback) {
    // Usernames are lowercased before sending. A failed reply reports false, the same value as a
    // free name.
    NinjumpDashAPIClient.PlayerCheckForUsername(username.ToLower(), (response) => {
        CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Exists, callback);
    });
}

public static void CheckIfUsernameAndDeviceExists(string username, Action<bool, bool> callback) {
    NinjumpDashAPIClient.PlayerCheckForUsernameAndDevice(username.ToLower(), SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, (response) => {
        // On a failed or invalid reply usernameExists stays true and deviceExists false. Present
        // values are cast to bool and throw if they are not bools.
        bool usernameExists = true;
        bool deviceExists = false;
        if(null != response && false == response.IsError && response.IsResultValid) {
            if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.Exists)) {
                usernameExists = (bool)response.Result[Schema.APIResponse.ResultFields.Exists];
            }
            if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.AutoLogin)) {
                deviceExists = (bool)response.Result[Schema.APIResponse.ResultFields.AutoLogin];
            }
		}
		
		if(null != callback) {
			callback(usernameExists, deviceExists);
		}
	});
}

public static void Login(string username, string password, Action<bool, Player, string> callback) {
	// All three keys must be present. On a valid login the session is stored and OnSessionReceived
	// fires before Player is replaced, so handlers still see the previous Player. The callback
	// receives the Player property, which is the old cached one on failure, plus the server
	// message when there is a reply.
	NinjumpDashAPIClient.PlayerVerifyCredentials(username.ToLower(), password, SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, (response) => {
		bool isValid = false;
		if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.Valid, Schema.APIResponse.ResultFields.SessionId, 	Schema.APIResponse.ResultFields.Player)) {
			isValid = (bool)response.Result[Schema.APIResponse.ResultFields.Valid];
			if(isValid && response.Result[Schema.APIResponse.ResultFields.SessionId] is string) {
				SessionId = response.Result[Schema.APIResponse.ResultFields.SessionId] as string;
				RaiseSessionReceivedEvent();
			}
			if(isValid && response.Result[Schema.APIResponse.ResultFields.Player] is IDictionary<string, object>) {
				Player = new Player(response.Result[Schema.APIResponse.ResultFields.Player] as IDictionary<string, object>);
			}
		}
		if(null != callback) {
			callback(isValid, Player, null != response ? response.Message : null);
		}
	});
}

public static void ForgotPassword(string username, Action<bool> callback) {
    NinjumpDashAPIClient.PlayerForgotPassword(username.ToLower(), (response) => {
        // Reports the Updated flag; false on failure.
        CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, callback);
    });
}

public static void Register(string username, string name, int race1Pos, int race1XP, int race2Pos, int race2XP, int racesTotal, Action<bool> callback) {
	// Needs Created and SessionId in the reply. A created user is saved to PlayerProfile before
	// the session is stored, and a player document replaces Player when present. Unlike Login, no
	// OnSessionReceived event is raised here.
	NinjumpDashAPIClient.PlayerRegister(username.ToLower(), name, DEVICE_TYPE, SystemInfo.deviceUniqueIdentifier, race1Pos, race1XP, race2Pos, race2XP, racesTotal, (response) => {
		bool createdUser = false;
		if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.Created, Schema.APIResponse.ResultFields.SessionId)) {
			createdUser = (bool)response.Result[Schema.APIResponse.ResultFields.Created];
            if(createdUser) {
                PlayerProfile.SetUserDetails(username);
            }
            if(createdUser) {
                PlayerProfile.SetUserDetails(username);
            }
			if(createdUser && response.Result[Schema.APIResponse.ResultFields.SessionId] is string) {
				SessionId = response.Result[Schema.APIResponse.ResultFields.SessionId] as string;
			}
            if(createdUser && response.Result[Schema.APIResponse.ResultFields.Player] is IDictionary<string, object>) {
                Player = new Player(response.Result[Schema.APIResponse.ResultFields.Player] as IDictionary<string, object>);
            }
		}
		if(null != callback) {
			callback(createdUser);
		}
	});
}

public static void GetPlayer(Action<Player> callback) {
	// Unregistered players get null at once, without a request.
	if(PlayerProfile.IsRegistered) {
        GetPlayerByUsername(PlayerProfile.Username, callback);
	} else if(null != callback) {
        callback(null);
    }
}

public static void GetPlayerByUsername(string username, Action<Player> callback) {
    if(CheckSession(callback)) {
        NinjumpDashAPIClient.PlayerGetPlayer(username.ToLower(), SessionId, (response) => {
            CheckAPIResponseGetObjAndCallback<Player, IDictionary<string, object>>(response, "player", (doc) => new Player(doc), (player) =>
            {
                // The cached Player is replaced only when the fetched username equals
                // PlayerProfile.Username exactly (case-sensitive), so looking up someone else
                // leaves it alone. The callback gets the fetched player, or null on failure.
                if(player != null && player.Username == PlayerProfile.Username)
                {
                    Player = player;
                }

                if(null != callback) {
                    callback(player);
                }
            });
        });
    }
}
	
public static void UpdatePlayerCredentials(string password, string email, Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.PlayerUpdatePassword(PlayerProfile.Username, email, password, SessionId, (response) => {
            CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, (status) => {
                // The local email changes only after the server confirms the update.
                if(status && null != Player) {
                    Player.SetEmail(email);
                }

                if(null != callback) {
                    callback(status);
                }
            });
		});
	}

}

/// <summary>
/// Callbacks waiting on a pending Facebook update; _FB_Pad_Lock guards both the adds and the flush.
/// </summary>
private static List<Action<bool, string>> _FBCallbacks = new List<Action<bool, string>>();
private static object _FB_Pad_Lock = new object();

public static void UpdateFacebook(Action<bool, string> callback) {
    if(FacebookSDK.Instance.IsLoggedIn) {
        UpdateFacebook(FacebookSDK.Instance.UserId, FacebookSDK.Instance.AccessToken, true, callback);
    } else {
        callback(false, string.Empty);
    }
}

/// <summary>
/// Coalesces concurrent updates. Each caller's callback joins _FBCallbacks, and only a caller that
/// then finds at most one entry sends the request. Later callers wait while it is pending, and
/// every queued callback gets the same status and message when the reply arrives. A null callback
/// adds nothing, so its count reflects only other waiters.
/// </summary>
public static void UpdateFacebook(string facebookId, string facebookToken, bool giveReward, Action<bool, string> callback) {
    if(CheckSession(callback)) {
	    int count = 0;
	    if(null != _FBCallbacks) {
			lock(_FB_Pad_Lock) {
			    if(null != callback) {
			    	_FBCallbacks.Add(callback);
			    }
				count = _FBCallbacks.Count;
			}
	    }
	    if(count <= 1) {
		    NinjumpDashAPIClient.PlayerUpdateFacebook(PlayerProfile.Username, facebookId, facebookToken, SessionId, SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, giveReward, (response) => {
				bool status = false;
				string message = "Could not update facebook details.";
		
				// Captures status and message by reference, so it reports the values assigned
				// below even though it is defined first. It flushes and clears the queue inside
				// the lock, so a caller arriving after the flush starts a fresh request.
				Action callbackAction = () => {
					if(null != _FBCallbacks && _FBCallbacks.Count > 0) {
						lock(_FB_Pad_Lock) {
							if(null != _FBCallbacks && _FBCallbacks.Count > 0) {
								foreach(Action<bool, string> item in _FBCallbacks) {
									if(null != item) {
										item(status, message);
									}
								}
								_FBCallbacks.Clear();
							}
						}
					}
				};	
						
				if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.Updated)) {
					status = (bool)response.Result[Schema.APIResponse.ResultFields.Updated];
					message = response.Message;
					if(status) {
						
						// On success the player is refetched before flushing, so waiting callbacks
						// see the updated profile. GetPlayer also calls back when it fails fast,
						// so the queue is still flushed then.
						GetPlayer((player) => {
							callbackAction();
						});
					} else {
						callbackAction();
					}
				} else {
					callbackAction();
				}
				
			});
		}	        
    }
}

public static void UpdatePushToken(string token, Action<bool> callback) {
	if(CheckSession(callback)) {
        // Sends the push token with the device id and Util.GetTimeZone(), and reports the Updated
        // flag.
        NinjumpDashAPIClient.PlayerUpdatePushToken(PlayerProfile.Username, DEVICE_TYPE, SystemInfo.deviceUniqueIdentifier, token, SessionId, Util.GetTimeZone(), (response) => {
            CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, callback);
        });
	}
}

public static void UpdateCharacter(string characterId, string characterColourId, Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.PlayerUpdateCostume(PlayerProfile.Username, characterId, characterColourId, SessionId, (response) => {
            CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, (status) => {
				// On success the cached PlayerStat gets the new character and colour, and
				// last_colour_{characterId} remembers the colour chosen for that character.
				if(status && null != Player && null != Player.PlayerStat) {
					Player.PlayerStat.CurrentCharacter = characterId;
					Player.PlayerStat.CurrentCharacterColour = characterColourId;
					LocalStorage.Instance.SetString(string.Format("last_colour_{0}", characterId), characterColourId);
				}
				if(null != callback) {
					callback(status);
				}
			});
		});
	}
}

public static void UpdateTaunt(string tauntId, Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.PlayerUpdateTaunt(PlayerProfile.Username, tauntId, SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, (status) => {
				// The cached player's active taunt changes only after the server confirms.
				if(status && null != Player) {
					Player.UpdateActiveTaunt(tauntId);
				}
				if(null != callback) {
					callback(status);
				}
			});
		});
	}
}

public static void GetPlayerByFacebookId(string facebookId, Action<Player> callback) {
	// Lookups by external id need no session. The reply's "player" object becomes a Player, or
	// null.
	NinjumpDashAPIClient.PlayerGetPlayerByFacebookId(facebookId, (response) => {
		CheckAPIResponseGetObjAndCallback<Player, IDictionary<string, object>>(response, "player", (obj) => new Player(obj), callback);
	});
}

public static void UpdateGameCenterId(string gameCenterId, string gameCenterAlias, Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.PlayerUpdateGameCenterId(PlayerProfile.Username, SessionId, gameCenterId, gameCenterAlias, SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, (response) => {
            CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, (status) => {
				// The Game Center id is stored in PlayerProfile only after the server confirms.
				if(status) {
					PlayerProfile.GameCenterId = gameCenterId;
				}
				if(null != callback) {
					callback(status);
				}
			});
		});
	}
}

public static void GetPlayerByGameCenterId(string gameCenterId, Action<Player> callback) {
	NinjumpDashAPIClient.PlayerGetPlayerByGameCenterId(gameCenterId, (response) => {
        CheckAPIResponseGetObjAndCallback<Player, IDictionary<string, object>>(response, Schema.APIResponse.ResultFields.Player, (jsonObj) => new Player(jsonObj), callback);
	});
}

public static void UpdateGooglePlayId(string googlePlayId, string googlePlayAlias, Action<bool> callback) {
	// Same flow: session guard, Updated flag, and the profile field written only on success.
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.PlayerUpdateGooglePlayId(PlayerProfile.Username, SessionId, googlePlayId, googlePlayAlias, SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, (response) => {
            CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, (status) => {
				if(status) {
					PlayerProfile.GooglePlayId = googlePlayId;
				}
				if(null != callback) {
					callback(status);
				}
			});
		});
	}
}

public static void UpdateGameCircleUserId(string gameCircleId, string gameCircleAlias, Action<bool> callback) {
    // Follows the same flow as UpdateGooglePlayId.
    if(CheckSession(callback)) {
        NinjumpDashAPIClient.PlayerUpdateGameCircleId(PlayerProfile.Username, SessionId, gameCircleId, gameCircleAlias, SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, (response) => {
            CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, (status) => {
                if(status) {
                    PlayerProfile.GooglePlayId = gameCircleId;
                }
                if(null != callback) {
                    callback(status);
                }
            });
        });
    }
}

public static void GetPlayerByGooglePlayId(string googlePlayId, Action<Player> callback) {
	NinjumpDashAPIClient.PlayerGetPlayerByGooglePlayId(googlePlayId, (response) => {
        CheckAPIResponseGetObjAndCallback<Player, IDictionary<string, object>>(response, Schema.APIResponse.ResultFields.Player, (jsonObj) => new Player(jsonObj), callback);
	});
}

public static void GetPlayerByGameCircleUserId(string gameCircleUserId, Action<Player> callback) {
	NinjumpDashAPIClient.PlayerGetPlayerByGameCircleUserId(gameCircleUserId, (response) => {
        CheckAPIResponseGetObjAndCallback<Player, IDictionary<string, object>>(response, Schema.APIResponse.ResultFields.Player, (jsonObj) => new Player(jsonObj), callback);
	});
}

/// <summary>
/// Last name from GetRandomUsername; overwritten on every reply, with null on failure.
/// </summary>
public static string RandomUserName = string.Empty;
/// <summary>
/// A plain public delegate field, not an event, so assigning it replaces earlier listeners.
/// </summary>
public static Action<string> OnRandomUserNameFetched;

public static void GetRandomUsername(Action<string> callback = null) {
	NinjumpDashAPIClient.PlayerGetRandomUsername(DEVICE_TYPE, SystemInfo.deviceUniqueIdentifier, (response) => {
		// Both the shared listener and the optional callback receive the name, or null when the
		// reply fails.
		CheckAPIResponseGetObjAndCallback<string>(response, Schema.APIResponse.ResultFields.Username, (tempUser) => { 
														RandomUserName = tempUser;
														if (null != OnRandomUserNameFetched) { 
															OnRandomUserNameFetched(tempUser); 
														} 
														if (null != callback) 
															callback(tempUser);
													});
	});
}

/// <summary>
/// Builds a candidate from the signed-in Google Play alias. Non-alphanumeric characters are
/// stripped from alias and id, then the alias is cut to 10 characters or padded to 10 with the
/// start of the id. Alias "ab_12" becomes "ab12" plus the id's first 6 characters, and an alias of
/// only symbols becomes the id's first 10. A missing hub, an empty alias or a taken name falls back
/// to a server-generated name.
/// </summary>
public static void GetRandomUsernameUsingGameHub(Action<string> callback) {
    string nickname = string.Empty;
	// Padding source used when the hub reports no id.
	string id = "0000000000";

    GameHub.IGameHub gameHub = null;

    gameHub = GameHubManager.GooglePlay;
    if(null != gameHub && gameHub.IsLoggedIn) {
        if(false == string.IsNullOrEmpty(gameHub.Alias)) {
            nickname = gameHub.Alias;
        }
        if(false == string.IsNullOrEmpty(gameHub.Id)) {
            id = gameHub.Id;
        }
        if(false == string.IsNullOrEmpty(nickname)) {
            nickname = System.Text.RegularExpressions.Regex.Replace(nickname, "[^A-Za-z0-9]+", string.Empty);
			id = System.Text.RegularExpressions.Regex.Replace(id, "[^A-Za-z0-9]+", string.Empty);
            if(nickname.Length > 10) {
                nickname = nickname.Substring(0, 10);
            } else {
				nickname = nickname + id.Substring(0, 10 - nickname.Length);
			}
        }
    }
    if(false == string.IsNullOrEmpty(nickname)) {
        // A failed existence check also yields false, so the candidate is returned in that case
        // too.
        CheckIfUsernameExists(nickname, (status) => {
            // A free name (status false) is returned; otherwise a server-generated name is
            // fetched.
            if(false == status && null != callback) {
                callback(nickname);
            } else if(true == status && null != callback) {
				GetRandomUsername(callback);
			}
        });
    } else {
        GetRandomUsername(callback);
    }
}

public static void GetLeaderBoard(Action<List<PlayerStat>> callback) {
	if(CheckSession(callback)) {
		// The global and friends leaderboards pass the fixed arguments 1 and 50 and convert the
		// leaderboard object into a list of PlayerStat.
		NinjumpDashAPIClient.LeaderboardGlobal(PlayerProfile.Username, SessionId, 1, 50, (response) => {
			CheckAPIResponseGetObjAndCallback<List<PlayerStat>, IDictionary<string, object>>(response, Schema.APIResponse.ResultFields.LeaderBoard, (doc) => PlayerStat.GetPlayerStatsFromJSON(doc), callback);
		});
	}
}

public static void GetFriendsLeaderboard(Action<List<PlayerStat>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.LeaderboardFriends(PlayerProfile.Username, SessionId, 1, 50, (response) => {
			CheckAPIResponseGetObjAndCallback<List<PlayerStat>, IDictionary<string, object>>(response, Schema.APIResponse.ResultFields.LeaderBoard, (doc) => PlayerStat.GetPlayerStatsFromJSON(doc), callback);
		});
	}
}
#endregion

#region Friends
public static void AddFriendRequest(string receiverUsername, Action<bool, string> callback) {
    // Adding yourself (compared ignoring case) or an existing friend is rejected before any
    // session check or request.
    if(string.Compare(PlayerProfile.Username, receiverUsername, true) == 0) {
		if(null != callback) {
			callback(false, "Cannot add yourself to your friends list.");
		}
		return;
	}
    if(null != Friends && Friends.IsFriendsWith(receiverUsername)) {
		if(null != callback) {
			callback(false, "This user is already your friend.");
		}
		return;
	}
	if(CheckSession(callback)) {
		// The same GUID goes to the server request and, once the server reports an invite, to the
		// chat request. FriendInviteSent is logged for any reply that passes the check, even when
		// invited is false.
		string signature = Guid.NewGuid().ToString();
		NinjumpDashAPIClient.RequestAddFriendRequest(PlayerProfile.Username, PlayerProfile.PlayerName, PlayerProfile.CurrentCharacterId, PlayerProfile.CurrentCharacterColourId, receiverUsername.ToLower(), SessionId, signature, (response) => {
			bool status = false;
			string message = string.Empty;
			if(CheckAPIResponseStatus(response, "invited")) {
				status = (bool)response.Result["invited"];	
				message = response["msg"].ToString();
				if(true == status) {
					PhotonChatManager.SendRequest("friend", PlayerProfile.Username, PlayerProfile.PlayerName, PlayerProfile.CurrentCharacterId, 
				            PlayerProfile.CurrentCharacterColourId, receiverUsername.ToLower(), string.Empty, string.Empty, signature, PlayerProfile.AvatarPictureURL);
				}
				GameEvents.LogEvent("FriendInviteSent");
			} else {
				message = "There was an error, please try again.";
			}
			if(null != callback) {
				callback(status, message);
			}
		});
	}
}

	
public static void GetPendingFriendsRequests(Action<List<Request>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.RequestFriendRequests(PlayerProfile.Username, SessionId, (response) => {
			    // Converts the "requests" array into friend-type Request objects.
			    CheckAPIResponseGetObjAndCallback<List<Request>, SimpleJson.JsonArray>(response, "requests", (reqs) => Request.GetRequestsFromJsonArray(reqs, "friend"), callback);
		});
	}
}

public static void GetPendingRequests(Action<List<Request>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.RequestAllPendingRequests(PlayerProfile.Username, SessionId, (response) => {	
            // Needs both request arrays; on failure the callback still receives an empty list, not
            // null.
            var requestsList = new List<Request>();
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.FriendRequests, Schema.APIResponse.ResultFields.RaceRequests)) {
                   
			    var friendRequests = response.Result[Schema.APIResponse.ResultFields.FriendRequests] as SimpleJson.JsonArray;
                if (null != friendRequests && friendRequests.Count > 0) {
                    requestsList.AddRange(Request.GetRequestsFromJsonArray(friendRequests, "friend"));
                }	

                friendRequests = response.Result[Schema.APIResponse.ResultFields.RaceRequests] as SimpleJson.JsonArray;

                if(null != friendRequests && friendRequests.Count > 0) {
                    requestsList.AddRange(Request.GetRequestsFromJsonArray(friendRequests, "race"));
                }				
			}

            if (null != callback) {
                callback(requestsList);
            }
		});
	}
}

/// <summary>
/// Sends the chat invite first. If it went out, the callback gets true right away and the server's
/// answer is ignored; otherwise the callback waits for the server's Invited flag. Both sends share
/// one GUID.
/// </summary>
public static void InviteFriendToRace(string usernameToInvite, string room, string zone, Action<bool> callback) {
    if (CheckSession(callback))
    {
		string pushNotificationId = Guid.NewGuid().ToString();
        bool pushSent = PhotonChatManager.SendRequest("race", PlayerProfile.Username, PlayerProfile.PlayerName, PlayerProfile.CurrentCharacterId,
                PlayerProfile.CurrentCharacterColourId, usernameToInvite.ToLower(), room, zone, pushNotificationId, PlayerProfile.AvatarPictureURL);
        
        NinjumpDashAPIClient.RequestAddRaceRequest(PlayerProfile.Username, SessionId, PlayerProfile.PlayerName, PlayerProfile.CurrentCharacterId, PlayerProfile.CurrentCharacterColourId, 
								                   usernameToInvite.ToLower(), room, zone, pushNotificationId, (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Invited, (status) => {
                                     if (null != callback && !pushSent) { callback(status); }
                                                                                      }); });	
         if (null != callback && pushSent) { callback(true); }
    }
}

public static void GetRaceRequests(Action<List<Request>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.RequestRaceRequests(PlayerProfile.Username, SessionId, (response) => {
			// Race requests are read from the Requests key and tagged "race".
			CheckAPIResponseGetObjAndCallback<List<Request>, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Requests, (reqs) => Request.GetRequestsFromJsonArray(reqs, "race"), callback);
		});
	}
}

/// <summary>
/// Reports the Accepted flag together with the app version the server returns, or an empty string.
/// Confirmed answers are relayed to the sender over chat with the fixed version text "1.0".
/// </summary>
public static void UpdateFriendRequest(string senderUsername, bool isAccepted, Action<bool, string> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.RequestUpdateFriendRequest(PlayerProfile.Username, senderUsername, isAccepted, SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Accepted, (status) => {
                string version = string.Empty;
                if(response.IsResultValid && response.Result.ContainsKey(Schema.APIResponse.ResultFields.AppVersion)) {
                version = response.Result[Schema.APIResponse.ResultFields.AppVersion].ToString();
                }					
				if(status) {
					PhotonChatManager.FriendRequestResponse(senderUsername, PlayerProfile.PlayerName, isAccepted, PlayerProfile.CurrentCharacterId, PlayerProfile.CurrentCharacterColourId, "1.0");
				}
				if(null != callback) {
					callback(status, version);
				}
			});
		});
	}
}

public static void UpdateRaceRequest(string senderUsername, bool isAccepted, Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.RequestUpdateRaceRequest(PlayerProfile.Username, senderUsername, isAccepted, SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Accepted, (status) => {
				if(null != callback) {
					callback(status);
				}
			});
		});
	}
}

/// <summary>
/// Runs the same self and existing-friend checks as AddFriendRequest, then reports whether the
/// lowercased name exists. No session is needed.
/// </summary>
public static void CheckUsernameForFriendRequest(string username, Action<bool, string> callback) {
	username = username.ToLower();
	if(string.Compare(PlayerProfile.Username, username, true) == 0) {
		if(null != callback) {
			callback(false, "Cannot add yourself to your friends list.");
		}
		return;
	}
	if(null != Friends && Friends.IsFriendsWith(username)) {
		if(null != callback) {
			callback(false, "This user is already your friend.");
		}
		return;
	}
	CheckIfUsernameExists(username, (status) => {
		if(null != callback) {
			callback(status, string.Empty);
		}
	});
}

/// <summary>
/// Copies status from the old collection into the new one before replacing it, so online state
/// survives a refresh. Three or more friends unlock an achievement. The friend mission is
/// re-evaluated even when the fetch fails.
/// </summary>
public static void GetPlayerFriends(Action<FriendsCollection> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.FriendGetAll(PlayerProfile.Username, SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<FriendsCollection, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Friends, (doc) => new FriendsCollection(doc), (friends) => {
				if(null != friends) {
					if(null != Friends) {
						FriendsCollection.CopyFriendStatus(Friends, friends);
					}
					Friends = friends;
					if(friends.Count >= 3) {
						GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FRIENDS");
					}
					RaiseFriendsCollectionUpdated();
				}
				MissionManager.UpdateNonRaceMissionStatusFor(new string[] { "ACH-FRIEND" });
				if(null != callback) {
					callback(friends);
				}
			});
		});
	}
}

public static void GetFriendsStatus(Action<SimpleJson.JsonArray> callback) {
	// Polls the server only while the chat connection is down. With chat connected and a valid
	// session, nothing is sent and the callback is not called.
	if(CheckSession(callback) && false == PhotonChatManager.IsConnected) {
		NinjumpDashAPIClient.FriendGetStatus(PlayerProfile.Username, SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Friends, (friendsStatus) => {
				PhotonChatManager.CheckFriendsStatusFromServer(friendsStatus);
				if(null != callback) {
					callback(friendsStatus);
				}
			});
		});
	}
}

public static void RemoveFriend(string friendsUsername, Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.FriendRemoveFriend(PlayerProfile.Username, friendsUsername.ToLower(), SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Removed, (status) => {
				// The friend is removed locally and through chat only after the server confirms.
				if(status) {
					if(null != Friends) {
						Friends.RemoveFriend(friendsUsername);
					}
					PhotonChatManager.RemoveFriendMessage(friendsUsername.ToLower());
				}
				if(null != callback) {
					callback(status);
				}
			});
		});
	}
}
#endregion

#region Race
public static void RaceStart(string mapId, string raceType, string roomId, string[] cardsUsed, string multiplierUsed, Action<bool> callback) {
	if(CheckSession(callback)) {
		// Race type "t" is sent as "q"; other types pass through unchanged. Cards are consumed
		// from the local player only when the server creates the race.
		NinjumpDashAPIClient.RaceStart(PlayerProfile.Username, SessionId, mapId, ("t".Equals(raceType) ? "q" : raceType), roomId, cardsUsed, multiplierUsed, APP_VERSION, false, (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Created, (status) => {
                if(status && null != cardsUsed && cardsUsed.Length > 0 && null != Player && null != Player.Cards) {
                    Player.Cards.ConsumeCards(cardsUsed);
                }				
				if(null != callback) {
					callback(status);
				}
			});
		});
	}
}

/// <summary>
/// Method for ending a race, this method will also ensure that the call is successful in x number of tries or until it times out.
/// </summary>
/// <param name="roomId">Room identifier.</param>
/// <param name="position">Position.</param>
/// <param name="xp">Xp.</param>
/// <param name="time">Time.</param>
/// <param name="deaths">Deaths.</param>
/// <param name="hits">Hits.</param>
/// <param name="multiplierCardUsed">Multiplier card used.</param>
/// <param name="callback">Callback.</param>
public static void RaceEndWithRetry(string roomId, int position, int xp, float time, int deaths, int hits, string multiplierCardUsed, 
                               Action<bool, List<string>, List<KeyValuePair<string, int>>> callback) {
    // Retry budget, decremented once per invocation of methodToExecute, including the first.
    int retries = 3;
    float timeout = 4f;
    Action<bool> methodToExecute = null;
    // Called once to start, then each time an attempt's job completes. The start drops retries
    // from 3 to 2 and sends attempt one; a completion reporting true drops it to 1 and sends
    // attempt two; a second true reaches 0 and reports failure. At most two requests are sent, and
    // a completion with false ends the chain, leaving the result to RaceEnd's own callback.
    methodToExecute = ((isJobKilled) => {
		retries -= 1;
        if (retries == 0 && isJobKilled == true)
        {
            callback(false, null, null);
            return;
        }
		if(true == isJobKilled) {
				RaceEndWithTimeout(roomId, position, xp, time, deaths, hits, multiplierCardUsed, callback, timeout, methodToExecute);
		} 
	});
    methodToExecute(true);
} 

/// <summary>
/// Method for ending a race, this method will also ensure that the call is successful or until it times out.
/// </summary>
/// <param name="roomId">Room identifier.</param>
/// <param name="position">Position.</param>
/// <param name="xp">Xp.</param>
/// <param name="time">Time.</param>
/// <param name="deaths">Deaths.</param>
/// <param name="hits">Hits.</param>
/// <param name="multiplierCardUsed">Multiplier card used.</param>
/// <param name="callback">Callback.</param>
/// <param name="timeout">Timeout.</param>
/// <param name="onComplete">On complete.</param>
public static void RaceEndWithTimeout(string roomId, int position, int xp, float time, int deaths, int hits, string multiplierCardUsed, 
	   Action<bool, List<string>, List<KeyValuePair<string, int>>> callback, float timeout, Action<bool> onComplete) {
	// onComplete is attached before Kill(5f) is called on the job.
	Job raceEndAPICall = RaceEnd(roomId, position, xp, time, deaths, hits, multiplierCardUsed, callback);
	raceEndAPICall.OnJobComplete += onComplete;
	raceEndAPICall.Kill(5f);
}

/// <summary>
/// Needs Updated and PlayerStats. Unlocked ids and gifts are applied to GameElementManager as they
/// are read. An AlreadyExists flag triggers a player refresh. The callback gets empty lists, never
/// null, when the reply fails.
/// </summary>
public static Job RaceEnd(string roomId, int position, int xp, float time, int deaths, int hits, string multiplierCardUsed, 
                               Action<bool, List<string>, List<KeyValuePair<string, int>>> callback) {
	return NinjumpDashAPIClient.RaceEnd(PlayerProfile.Username, SessionId, roomId, xp, position, time, deaths, hits, multiplierCardUsed ?? string.Empty, (response) => {
		bool status = false;
		List<string> unlocked = new List<string>();
		List<KeyValuePair<string, int>> gifts = new List<KeyValuePair<string, int>>();
		if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.Updated, Schema.APIResponse.ResultFields.PlayerStats)) 
		{
			status = (bool)response.Result[Schema.APIResponse.ResultFields.Updated];	
			if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.AlreadyExists) && (bool)response.Result[Schema.APIResponse.ResultFields.AlreadyExists]) {
				GetPlayer(null);
			}
			if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.Unlocked)) {
				SimpleJson.JsonArray unlockedJson = (SimpleJson.JsonArray)response.Result[Schema.APIResponse.ResultFields.Unlocked];
				if(null != unlockedJson) {
					foreach(object item in unlockedJson) {
						unlocked.Add((string)item);
						GameElementManager.AddToUnlockedContent((string)item);
					}
				}
			}
			if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.Gifts)) {
				SimpleJson.JsonArray giftsJson = (SimpleJson.JsonArray)response.Result[Schema.APIResponse.ResultFields.Gifts];
				if(null != giftsJson) {
					foreach(object item in giftsJson) {
						IDictionary<string, object> giftObj = item as IDictionary<string, object>;
						// Quantities go through Int32.Parse, so a qt that is not an integer
						// throws.
						KeyValuePair<string, int> gift = new KeyValuePair<string, int>(giftObj["id"].ToString(), Int32.Parse(giftObj["qt"].ToString()));
						gifts.Add(gift);
						GameElementManager.AcceptGift(gift.Key, gift.Value);
					}
				}
			}
			
			IDictionary<string, object> playerStatsJson = (IDictionary<string, object>)response.Result[Schema.APIResponse.ResultFields.PlayerStats];
			if(null != playerStatsJson && null != Player && null != Player.PlayerStat) {
				Player.PlayerStat.UpdatePlayerStats(playerStatsJson);
				UpdatePlayerValues(Player.PlayerStat);
			}

		}
		// A confirmed update at position 1 unlocks the first-win achievement and calls
		// UpdateAchievement with 1f for the ten-wins one.
		if(status == true && position == 1) {
			GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_FIRST_WIN");
			GameHubManager.GooglePlay.UpdateAchievement("YOUR_ACHIEVEMENT_ID_TEN_WINS", 1f);
		}
		if(null != callback) {
			callback(status, unlocked, gifts);		
		}
	});
}

public static void RaceGetCallToAction(int xpEarnedInRace, int medalsEarnedInRace, Action<RaceCallToAction> callback) {
	if(CheckSession(callback)) {
		LastRaceMedalsWon = medalsEarnedInRace;
		// Sends projected totals: XP is PlayerProfile.XP plus this race's XP, and medals are
		// MedalsCount plus this race's medals. With 40 medals held and 3 earned, 43 is sent. Any
		// non-error reply becomes a RaceCallToAction.
		int totalMedalsForPlayer = MedalsCount + medalsEarnedInRace;
		NinjumpDashAPIClient.RaceCallToActionForPodium(PlayerProfile.Username, SessionId, (PlayerProfile.XP + xpEarnedInRace), totalMedalsForPlayer, (response) => {
			RaceCallToAction returnObj = null;
			if(CheckAPIResponseStatus(response)) {
				returnObj = new RaceCallToAction(response.Result);
			}
			if(null != callback) {
				callback(returnObj);
			}
		});
	}
}
#endregion

#region League
/// <summary>
/// League.GetLeagueFromJSON needs global:: because inside this class League names the property. A
/// non-null league replaces the cache, and a reminder is set when no notification id is stored or
/// the stored one differs, ignoring case, from the league id.
/// </summary>
private static void GetActiveLeagueByUsername(string username, Action<League> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.LeagueGetLeague(username.ToLower(), SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<League, IDictionary<string, object>>(response, "league", global::League.GetLeagueFromJSON, (league) => {
				string prevNotificationId = PlayerProfile.LeagueNotificationId;
				if(null != league) {
					League = league;
				}
				Util.Log("[NinjumpAPI] Local notification id - " + prevNotificationId);
				if(null != league) {
					if(string.IsNullOrEmpty(prevNotificationId) || string.Compare(league.Id, prevNotificationId, true) != 0) {
						league.SetReminderFor(LEAGUE_REMINDER_TIME_IN_MINUTES);
					}
				}				
				if(AchievementsManager.Instance.IsDataReceived) {
					MissionManager.UpdateNonRaceMissionStatus();
				}
				if(null != league) {
					// Achievements unlock cumulatively: gold also unlocks silver, and platinum
					// unlocks all three.
					switch(league.Type) {
						case "silver": {
							GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LEAGUE_SILVER");
							break;
						}
						case "gold": {
							GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LEAGUE_SILVER");
							GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LEAGUE_GOLD");
							break;
						}
						case "platinum": {
							GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LEAGUE_SILVER");
							GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LEAGUE_GOLD");
							GameHubManager.GooglePlay.UnlockAchievement("YOUR_ACHIEVEMENT_ID_LEAGUE_PLATINUM");
							break;
						}
					}
				}
				if(null != callback) {
					callback(league);
				}
			});
		});
	}
}

public static void GetActiveLeague(Action<League> callback) {
	GetActiveLeagueByUsername(PlayerProfile.Username, callback);
}

/// <summary>
/// Compares the tier index of the previous and the new league to log retained, won or lost, then
/// replaces the cache and copies the owner's stats into the cached player. updateLeague is false,
/// so those stats are not pushed back into the league just stored. A player refresh follows.
/// </summary>
private static void CreateLeagueForUsername(string username, Action<League> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.LeagueCreate(username.ToLower(), SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<League, IDictionary<string, object>>(response, "league", global::League.GetLeagueFromJSON, (league) => {
				string prevNotificationId = PlayerProfile.LeagueNotificationId;
				if(null != league) {
                    if(null != League) {
			            // Track league result
			            int prevGrade = Schema.LeagueType.LeagueIndex(League.Type);
			            int curGrade = Schema.LeagueType.LeagueIndex(league.Type);
			            if(curGrade == prevGrade)
			            {
			            	GameEvents.LogEvent("LeagueRetained");
			            } else if(curGrade > prevGrade)
			            {
			            	GameEvents.LogEvent("LeagueWon");
			            } else {
			            	GameEvents.LogEvent("LeagueLost");
			            }
                    }
					League = league;
					if(null != league && null != league.Owner && null != league.Owner.PlayerStat) {
						Player.PlayerStat.UpdatePlayerStats(league.Owner.PlayerStat);
						UpdatePlayerValues(league.Owner.PlayerStat, false);
					}

		            GetPlayer(null);
                    
                    GameEvents.LogEvent("JoinLeague-Success");
				}
				Util.Log("[NinjumpAPI] Local notification id - " + prevNotificationId);
				if(null != league) {
					if(string.IsNullOrEmpty(prevNotificationId) || string.Compare(league.Id, prevNotificationId, true) != 0) {
						league.SetReminderFor(LEAGUE_REMINDER_TIME_IN_MINUTES);
					}
				}
				if(null != callback) {
					callback(league);
				}
			});
		});
	}
}

public static void CreateLeague(Action<League> callback) {
	CreateLeagueForUsername(PlayerProfile.Username, callback);
}
#endregion

#region Purchase/Gifts
/// <summary>
/// In-app jade purchase only. Full success reports (true, null) and total failure reports the
/// server message. A partial result reports true only when elementIds holds exactly the jade
/// element id.
/// </summary>
public static void PurchaseJade(string inAppJadeElementId, string inAppJadeProductId, string inAppCurrency, float inAppCost, string inAppReceipt, Action<bool, string> callback) {
	Purchase(
		inAppJadeElementId, inAppJadeProductId, inAppCurrency, inAppCost, inAppReceipt, false, null, 
		(elements, cards) => {
			if(null != callback) {
				callback(true, null);
			}
		}, 
		(errMsg) => {
			if(null != callback) {
				callback(false, errMsg);
			}
		}, 
		(elementIds) => {
			bool status = (null != elementIds && elementIds.Length == 1 && elementIds[0] == inAppJadeElementId);
			if(null != callback) {
				callback(status, "Could not purchase jade, please try again.");
			}
		}
	);
}

/// <summary>
/// Buys one in-game card pack; the tuple's third item false marks it as not an offer. Success
/// passes on the card ids the reply listed.
/// </summary>
public static void PurchaseCards(string inGameCardPackId, string inGameCurrency, Action<bool, string[], string> callback) {
	string inAppProductId = null;
	float inAppCost = 0;
	bool inAppIsOffer = false;
	List<Tuple<string, string, bool>> inGameElements = new List<Tuple<string, string, bool>>();
	inGameElements.Add(new Tuple<string, string, bool>(inGameCardPackId, inGameCurrency, false));
	Purchase(
		null, inAppProductId, null, inAppCost, null, inAppIsOffer, inGameElements, 
		(elements, cards) => {
			if(null != callback) {
				callback(true, cards, null);
			}
		}, 
		(errMsg) => {
			if(null != callback) {
				callback(false, null, errMsg);
			}
		}, 
		(elementIds) => {
			if(null != callback) {
				callback(false, null, "Could not fetch cards, please try again.");
			}
		}
	);
}
	
/// <summary>
/// Same shape as PurchaseCards for a single item, but no card list is returned.
/// </summary>
public static void PurchaseItem(string inGameItemId, string inGameCurrency, Action<bool, string> callback) {
	string inAppProductId = null;
	float inAppCost = 0;
	bool inAppIsOffer = false;
	List<Tuple<string, string, bool>> inGameElements = new List<Tuple<string, string, bool>>();
	inGameElements.Add(new Tuple<string, string, bool>(inGameItemId, inGameCurrency, false));
	Purchase(
		null, inAppProductId, null, inAppCost, null, inAppIsOffer, inGameElements, 
		(elements, cards) => {
			if(null != callback) {
				callback(true, null);
			}
		}, 
		(errMsg) => {
			if(null != callback) {
				callback(false, errMsg);
			}
		}, 
		(elementIds) => {
			if(null != callback) {
				callback(false, "Could not purchase item, please try again.");
			}
		}
	);
}

public static void Purchase(string inAppGameElementId, string inAppProductId, string inAppCurrency, float inAppCost, string inAppReceipt, bool inAppIsOffer, List<Tuple<string, string, bool>> inGameElements, Action<string[], string[]> onSuccess, Action<string> onError, Action<string[]> onPartialSuccess) {
	// Counts expected items as the in-game entries plus one in-app item when both of its ids are
	// set. The purchase counts as an offer if the in-app flag or any tuple's third item is set.
	// Null text arguments are sent as empty strings and a null list as an empty one.
	int itemsToPurchase = ((null != inGameElements ? inGameElements.Count : 0) + (!string.IsNullOrEmpty(inAppGameElementId) && !string.IsNullOrEmpty(inAppProductId) ? 1 : 0));
	bool isAnOfferPurchase = inAppIsOffer || Util.Any(inGameElements, (ge) => ge.Third);
	NinjumpDashAPIClient.PurchaseMake(PlayerProfile.Username, SessionId, SystemInfo.deviceUniqueIdentifier, DEVICE_TYPE, APP_VERSION.ToString(), (inAppGameElementId ?? string.Empty), (inAppProductId ?? string.Empty), (inAppCurrency ?? string.Empty), inAppCost, (inAppReceipt ?? string.Empty), inAppIsOffer, (inGameElements ?? new List<Tuple<string, string, bool>>()), (response) => {
		int successfullPurchases = 0;
		List<string> elementIds = new List<string>();
		List<string> cards = new List<string>();
		if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.InApp, Schema.APIResponse.ResultFields.InGame, Schema.APIResponse.ResultFields.PlayerStats)) {
			// status is ANDed across entries, so after the first failure every later in-game entry
			// counts as failed even if the server marked it successful. With a success map {"1":
			// true, "2": false, "3": true}, only item 1 is counted.
			bool status = true;
            bool inAppFraud = false;
			IDictionary<string, object> inAppObj = (IDictionary<string, object>)response.Result[Schema.APIResponse.ResultFields.InApp];
			if(null != inAppObj) {
                inAppFraud = (bool)inAppObj[Schema.APIResponse.ResultFields.InAppFields.Fraud];
				status &= (bool)inAppObj[Schema.APIResponse.ResultFields.InAppFields.Success];
				if(true == status) {
					PlayerInteractionEvents.IncrementTotalDollarPurchasesCount();
					PlayerInteractionEvents.IncrementTotalDollarsSpent(inAppCost);
					GameElementManager.AddToUnlockedContent(inAppGameElementId);
					successfullPurchases += 1;
                    GameEvents.LogInAppPurchase(inAppGameElementId, inAppIsOffer);
				} else {
					GameEvents.LogPurchaseFailed(inAppGameElementId, inAppIsOffer);
				}
			}
			IDictionary<string, object> inGameObj = (IDictionary<string, object>)response.Result[Schema.APIResponse.ResultFields.InGame];
			// In-game results are read only when the in-app part was neither flagged as fraud nor
			// failed. Keys "1" to "n" map to inGameElements[key - 1], and the loop runs up to the
			// number of entries in the map.
			if(!inAppFraud && status && null != inGameObj) {
				IDictionary<string, object> inGameSuccessObj = (IDictionary<string, object>)inGameObj[Schema.APIResponse.ResultFields.InGameFields.Success];
				if(null != inGameSuccessObj) {
					for(int i = 1; i <= inGameSuccessObj.Count; i++) {
						string key = i.ToString();
						if(inGameSuccessObj.ContainsKey(key)) {
							status &= (bool)inGameSuccessObj[key];
							Tuple<string, string, bool> geTuple = inGameElements[i - 1];
							if(true == status) {
								GameElementManager.AddToUnlockedContent(geTuple.First);
								successfullPurchases += 1;
								GameEvents.LogInGameItemPurchaseSuccess(geTuple);
							} else {
								GameEvents.LogPurchaseFailed(geTuple.First, geTuple.Third);
							}
						}	
					}	
				}	
			}
			// Granted cards are added to the local player's card counts one at a time.
			if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.InGameFields.Cards)) {
				SimpleJson.JsonArray cardsJson = (SimpleJson.JsonArray)response.Result[Schema.APIResponse.ResultFields.InGameFields.Cards];
				if(null != cardsJson && cardsJson.Count > 0) {
					foreach(object item in cardsJson) {
						string cardId = (string)item;
						cards.Add(cardId);
						if(null != Player && null != Player.Cards) {
							Player.Cards.AddCard(cardId, 1);
						}
					}
				}
			}
			IDictionary<string, object> playerStatsJson = (IDictionary<string, object>)response.Result[Schema.APIResponse.ResultFields.PlayerStats];
			if(null != playerStatsJson && null != Player && null != Player.PlayerStat) {
				Player.PlayerStat.UpdatePlayerStats(playerStatsJson);
				UpdatePlayerValues(Player.PlayerStat);
			}
		}
		// If every expected item succeeded, onSuccess runs; if none did, onError gets the server
		// message, which is skipped when there is no reply; otherwise onPartialSuccess runs, for
		// example 1 success out of 2 items. Offer purchases refetch the player before deciding, so
		// the callbacks see fresh data.
		if(isAnOfferPurchase) {
			GetPlayer((player) => {
				if(itemsToPurchase == successfullPurchases) {
                    MissionManager.UpdateNonRaceMissionStatus();
					if(null != onSuccess) {
						onSuccess(elementIds.ToArray(), cards.ToArray());
                        MissionManager.UpdateNonRaceMissionStatus();
					}
				} else if(successfullPurchases == 0) {
					if(null != onError && null != response) {
						onError(response.Message);
					}
				} else if (null != onPartialSuccess) {
					onPartialSuccess(elementIds.ToArray());
				}
			});
		} else {
			if(itemsToPurchase == successfullPurchases) {
                MissionManager.UpdateNonRaceMissionStatus();
				if(null != onSuccess) {
					onSuccess(elementIds.ToArray(), cards.ToArray());
                    MissionManager.UpdateNonRaceMissionStatus();
				}
			} else if(successfullPurchases == 0) {
				if(null != onError && null != response) {
					onError(response.Message);
				}
			} else if(null != onPartialSuccess) {
				onPartialSuccess(elementIds.ToArray());
			}
		}
	});
}

public static void GetServerGifts(Action<List<ServerGift>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.ServerGiftGetGifts(PlayerProfile.Username, SessionId, (response) => {
            // Converts the Gift array into ServerGift objects; no cache is kept.
            CheckAPIResponseGetObjAndCallback<List<ServerGift>, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Gift, ServerGift.GetServerGiftsFromJsonArray, callback);
		});
	}
}

public static void AcceptServerGift(string giftId, Action<bool, string, int> callback/*bool success, gameElementId, giftQuantity*/) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.ServerGiftAccept(PlayerProfile.Username, giftId, SessionId, (response) => {
			bool status = false;
			string gameElementId = null;
			int giftQuantity = 0;
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.Gift)) {
				// Reads ac, gt and gv from the gift object. The gift is applied locally only when
				// accepted with a non-empty element id. The callback gets the three values read,
				// or their defaults.
				IDictionary<string, object> giftJson = response.Result[Schema.APIResponse.ResultFields.Gift] as IDictionary<string, object>;
				// A missing "gv" leaves the quantity at 0.
				if(giftJson.ContainsKey("ac")) {
					status = (bool)giftJson["ac"];
				}
				if(giftJson.ContainsKey("gt")) {
					gameElementId = (string)giftJson["gt"];
				}
				if(giftJson.ContainsKey("gv")) {
					giftQuantity = Convert.ToInt32(giftJson["gv"]);
				}

				if(status && !string.IsNullOrEmpty(gameElementId)) {
					GameElementManager.AcceptGift(gameElementId, giftQuantity);
				}
			}
			if(null != callback) {
				callback(status, gameElementId, giftQuantity);
			}
		});
	}
}
#endregion

#region Offers
public static void GetOffers(Action<List<Offer>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.OfferGetOffers(PlayerProfile.Username, SessionId, DEVICE_TYPE, (response) => {
			// Reads the server timestamp first, which is 0 when absent or not a boxed long, then
			// builds the offers with it. The cached Offers changes only when the list parses, and
			// the callback still runs with null on failure.
			CheckAPIResponseGetObjAndCallback<long>(response, Schema.APIResponse.ResultFields.TimeStamp, (timeStamp) => {
                CheckAPIResponseGetObjAndCallback<List<Offer>, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Offers, (array) => 
                    { 
                        return Offer.GetOffersFromArray(array,timeStamp); 
                    }, (offers) => {
				    if(null != offers) {
    					Offers = offers;
    				}
    				if(null != callback) {
    					callback(offers);
    				}
                });		
			});
		});
	}
}

public static void GetAllOffers(Action<List<Offer>> callback)
{
    if (CheckSession(callback))
    {
        NinjumpDashAPIClient.OfferGetAllOffers(PlayerProfile.Username, SessionId, DEVICE_TYPE, (response) =>
        {
            // Works like GetOffers, but first stamps each timer offer through SetOfferTimestamp
            // and then caches the list.
            CheckAPIResponseGetObjAndCallback<long>(response, Schema.APIResponse.ResultFields.TimeStamp, (timeStamp) =>
            {
                CheckAPIResponseGetObjAndCallback<List<Offer>, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Offers, (array) =>
                {
                    return Offer.GetOffersFromArray(array, timeStamp);
                }, (offers) =>
                {
                    if (null != offers)
                    {
                        foreach (Offer offer in offers)
                        {
                            if (offer.IsShowTimer)
                            {
                                offer.SetOfferTimestamp();
                            }
                        }

                        Offers = offers;
                    }
                    if (null != callback)
                    {
                        callback(offers);
                    }
                });
            });
        });
    }
}

public static void GetOfferForHome(Action<TimeLimitedOffer> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.OfferGetOfferForHome(PlayerProfile.Username, SessionId, DEVICE_TYPE, (response) => {
			// If the reply's offer is the current one and its window is still open, it is returned
			// untouched; an offer shown 10 minutes ago with 30 minutes remaining is still open.
			// Otherwise the offer is saved, stamped with the current local time and made
			// HomeSpecialOffer, and its purchased and full-popup flags are reset. The early-return
			// branch does not assign HomeSpecialOffer.
			CheckAPIResponseGetObjAndCallback<long>(response, Schema.APIResponse.ResultFields.TimeStamp, (timeStamp) => {
				CheckAPIResponseGetObjAndCallback<TimeLimitedOffer, SimpleJson.JsonObject>(response, Schema.APIResponse.ResultFields.Offer, (doc) => new TimeLimitedOffer(doc, timeStamp), (offer) => {
					if (null != offer) {
                        OfferSeenTimestamp offerTimestamp = offer.GetOfferTimestamp();
                        if (TimeLimitedOffer.CurrentOffer !=null && offer.Id == TimeLimitedOffer.CurrentOffer.Id && offerTimestamp != null && DateTime.Now < offerTimestamp.ShownTimestamp.Add(offerTimestamp.RemainingTime))
                        {
                            if (null != callback)
                            {
                                callback(offer);
                            }
                            return;
                        }
                        else
                        {
                            offer.Save();
                            
                            DateTime offerDate = DateTime.Now;
                            Offer.SetHomeOfferTimestamp(offer.Id, System.Convert.ToInt32(offerDate.ToUnixTimestamp()));
                            offer.SetOfferTimestamp(offerDate);

                            TimeLimitedOffer.IsPurchased = false;
                            HomeSpecialOffer = offer;
                            TimeLimitedOffer.IsFullPopupShown = false;
                        }
					}

					if(null != callback) {
						callback(offer);
					}
				});
			});
		});
	}
}
#endregion

#region Hourly Reward
public static void GetHourlyReward(Action<HourlyReward> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.HourlyRewardDetails(PlayerProfile.Username, SessionId, (response) => {
			HourlyReward reward = null;
			// Needs the currency value, server timestamp and currency type; the cache is replaced
			// only when a reward parses.
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.CurrencyValue, Schema.APIResponse.ResultFields.ServerTimeStamp, Schema.APIResponse.ResultFields.CurrencyType)) {
				reward = new HourlyReward(response.Result);
			}
			if(null != reward) {
				HourlyReward = reward;
			}
			if(null != callback) {
				callback(reward);
			}
		});
	}
}

public static void ClaimHourlyReward(Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.HourlyRewardClaim(PlayerProfile.Username, SessionId, (response) => {
			bool status = false;
			// A successful claim records the server timestamp on the player and clears the cached
			// reward, so the next GetHourlyReward fetches fresh details. Stats from the reply are
			// applied whether or not the claim succeeded.
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.PlayerStats, Schema.APIResponse.ResultFields.Claimed, Schema.APIResponse.ResultFields.ServerTimeStamp)) {
				status = (bool)response.Result[Schema.APIResponse.ResultFields.Claimed];
				if(status == true) {
					long serverTimeStamp = long.Parse(response.Result[Schema.APIResponse.ResultFields.ServerTimeStamp].ToString());
					if(null != Player) {
						Player.UpdateLastClaimedTimeStamp(serverTimeStamp);
					}
					HourlyReward = null;
				}
				IDictionary<string, object> playerStatsJson = (IDictionary<string, object>)response.Result[Schema.APIResponse.ResultFields.PlayerStats];
				if(null != playerStatsJson && null != Player && null != Player.PlayerStat) {
					Player.PlayerStat.UpdatePlayerStats(playerStatsJson);
					UpdatePlayerValues(Player.PlayerStat);
				}
			}
			if(null != callback) {
				callback(status);
			}
		});
	}
}
#endregion

#region Updates
public static void GetUpdates(Action<List<FileUpdate>> callback) {
	// Runs without a session check and sends UPDATE_NO and DATA_VERSION.
	NinjumpDashAPIClient.FileUpdateGetUpdates(PlayerProfile.Username, UPDATE_NO, DATA_VERSION, DEVICE_TYPE, (response) => {
		CheckAPIResponseGetObjAndCallback<List<FileUpdate>, SimpleJson.JsonArray> (response, Schema.APIResponse.ResultFields.Updates, FileUpdate.GetFileUpdatesFromArray,  callback);		
	});
}
#endregion

#region DeviceSettings
public static void GetDeviceSettings(Action<Dictionary<string, DeviceSetting>> callback)
{
	if(CheckSession(callback)) {
		Util.Log("FETCHING DEVICE SETTINGS");
		NinjumpDashAPIClient.DeviceSettingsFetch(PlayerProfile.Username, DEVICE_TYPE, SessionId, 
			(response) => { 
			CheckAPIResponseGetObjAndCallback<Dictionary<string, DeviceSetting>, SimpleJson.JsonArray>(response, "data", DeviceSetting.GetDeviceSettingsFromJson, 
			    (settings) => { 
					Util.Log("RECEIVED DEVICE SETTINGS"); 
					// Non-empty settings are stored first. When the server's PlayerLevelVersion
					// then exceeds CURRENT_DATA_VERSION_PLAYER_LEVELS, level data is downloaded
					// and handed to Data.Persist.
					if(null != settings && settings.Count > 0) {
						DeviceSettings.UpdateDeviceSettings(settings); 
						if(DeviceSettings.PlayerLevelVersion > CURRENT_DATA_VERSION_PLAYER_LEVELS) {
							CheckPlayerLevelDataUpdates((data) => Data.Persist(data));
						}
					} 
					if(null != callback) { callback(settings); } 
				});
		});
	}
}
#endregion

#region Data Level & Game Elements

public static void CheckPlayerLevelDataUpdates(Action<Data> callback) {
    if (CheckSession(callback))
    {
        NinjumpDashAPIClient.DataLevels(PlayerProfile.Username, SessionId, 
			(response) => {
            // Both data checks convert the Data array with the matching Data factory; the callback
            // gets null on failure.
            CheckAPIResponseGetObjAndCallback<Data, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Data, (json) => Data.GetDataFromPlayerLevelResponse(json), callback);
        });
    }
}

public static void CheckGameElementsDataUpdates(Action<Data> callback) {
    if (CheckSession(callback))
    {
        NinjumpDashAPIClient.DataGameElements(PlayerProfile.Username, SessionId, 
			(response) => {
            CheckAPIResponseGetObjAndCallback<Data, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Data, (json) => Data.GetDataFromGameElementResponse(json), callback);
        });
    }
}

#endregion

#region DailyReward
public static void GetDailyRewardsCalendar(Action<DailyReward> callback) {
	if(CheckSession(callback)) {
        NinjumpDashAPIClient.DailyRewardGetCalendar(PlayerProfile.Username, SessionId, DEVICE_TYPE,
            (response) => {
                DailyReward reward = null;
                // Requires four keys in the reply; DailyRewards is replaced only on success.
                if (CheckAPIResponseStatus(response, "lc", "cc", "tl", "cal"))
                {
                    reward = new DailyReward(response.Result);
                    DailyRewards = reward;
                }
                if(null != callback)
                {
                    callback(reward);
                }
            }
        );
	}
}

public static void GetDailyRewardD20Details(Action<DailyRewardD20> callback)
{
    if (CheckSession(callback))
    {
        NinjumpDashAPIClient.DailyRewardD20Details(PlayerProfile.Username, SessionId, DEVICE_TYPE,
            (response) =>
            {
                DailyRewardD20 reward = null;
                if (CheckAPIResponseStatus(response, "lc", "data"))
                {
                    reward = new DailyRewardD20(response.Result);
                }
                if (null != callback)
                {
                    callback(reward);
                }
            }
        );
    }
}

public static void ClaimDailyRewards(Action<DailyRewardClaimed, string> callback) {
    // Claims without choosing a character.
    ClaimDailyRewards(null, callback);
}

public static void ClaimDailyRewards(string selectedCharacterId, Action<DailyRewardClaimed, string> callback) {
    if(CheckSession(callback)) {
        NinjumpDashAPIClient.DailyRewardClaim(PlayerProfile.Username, SessionId, DEVICE_TYPE, selectedCharacterId, (response) => {
            DailyRewardClaimed rewards = null;
			string message = null;
			// On success the reward list is built, and the cached calendar is marked as claimed
			// today and advanced one day, so DailyRewards must already be set. Each reward is
			// applied locally. On failure the callback gets null rewards and the server message.
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.Rewards)) {
				var rewardsJson = CheckAPIResponseAndGet<SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Rewards);
				rewards = new DailyRewardClaimed(rewardsJson);
                DailyRewards.UpdateCanClaimTodayStatus(false);
                DailyRewards.IncrementLastClaimedDayAndTime();
			} else {
				message = response.Message;
			}
			if(null != rewards && rewards.Count > 0) {
				foreach(DailyRewardClaimedItem item in rewards) {
					GameElementManager.AcceptGift(item.GameElementId, item.Quantity);
				}
			}
			if(null != callback) {
				callback(rewards, message);
			}
		});
	}
}
#endregion

#region VideoAd
public static void VideoAdWatched(int racePosition, Action<string, int> callback) {
	if(CheckSession(callback)) {
		// Sends the current Unix time in seconds.
		long time = (long)System.DateTime.UtcNow.Subtract( new System.DateTime( 1970, 1, 1 ) ).TotalSeconds;	
		NinjumpDashAPIClient.VideoAdWatched(PlayerProfile.Username, SessionId, racePosition, time, (response) => {
			string currencyType = string.Empty;
			int purchaseValue = 0;
			if(null != response && null != response.Result) {
				if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.CurrencyType)) {
					currencyType = response.Result[Schema.APIResponse.ResultFields.CurrencyType].ToString();
				}
				if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.AmountValue)) {
					// Convert.ToInt16 throws OverflowException for amounts outside -32768 to
					// 32767.
					purchaseValue = System.Convert.ToInt16( response.Result[Schema.APIResponse.ResultFields.AmountValue] );
				}
				// Coin or jade amounts, matched ignoring case, are added to the PlayerProfile
				// totals and written to both the cached stat and LocalStorage; other currency
				// types change nothing locally.
				if(string.Compare(currencyType, "coin", true) == 0) {
					int totalCoin = PlayerProfile.Coins + purchaseValue;
					if(null != Player && null != Player.PlayerStat) {
						Player.PlayerStat.Coins = totalCoin;
					}
					LocalStorage.Instance.SetInt("coins", totalCoin);
				} else if(string.Compare(currencyType, "jade", true) == 0) {
					int totalJade = PlayerProfile.Jades + purchaseValue;
					if(null != Player && null != Player.PlayerStat) {
						Player.PlayerStat.Jade = totalJade;
					}
					LocalStorage.Instance.SetInt("jades", totalJade);
				}
			}			
			if(null != callback) {
				callback(currencyType, purchaseValue);
			}
		});
	}
}
#endregion

#region Rewarded actions
public static void RewardAction(string actionKey, Action<string, int> callback) {
    if(CheckSession(callback)) {
        long time = (long)System.DateTime.UtcNow.Subtract( new System.DateTime( 1970, 1, 1 ) ).TotalSeconds;
		// The Unix time in seconds is sent after passing through Util.ROT47Str.
		NinjumpDashAPIClient.RewardAction(PlayerProfile.Username, SessionId, actionKey, DEVICE_TYPE, APP_VERSION, Util.ROT47Str(time.ToString()), (response) => {
            string gameElementId = string.Empty;
            int quantity = 0;
            if(null != response && null != response.Result) {
                if(response.Result.ContainsKey(Schema.APIResponse.ResultFields.GameElementId)) {
                    gameElementId = response.Result[Schema.APIResponse.ResultFields.GameElementId].ToString();
                }
                if(response.Result.ContainsKey("qty")) {
                    quantity = System.Convert.ToInt32( response.Result["qty"] );
                }
                // The returned element and quantity are applied through GameElementManager
                // whenever a player is cached, even when the id is empty or the quantity is 0.
                if(null != Player) {
					GameElementManager.AcceptGift(gameElementId, quantity);
				}
            }   
            if(null != callback) {
                callback(gameElementId, quantity);
            }
        });
    }
}
#endregion

#region Character Trials
/// <summary>
/// Starts three independent requests; their replies can arrive in any order.
/// </summary>
public static void GetCharacterTrialInfo() {
	GetCharacterTrialData(null);
	GetCharacterTrialOffers(null);
    GetCharacterTrialPurchaseOffers(null);
}

public static void GetCharacterTrialData(Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.CharacterTrialsPlayerData(PlayerProfile.Username, SessionId, (response) => {
			bool status = false;
			// Trial data and trial updates both need ServerTimeStamp and Character, and report
			// what CharacterTrial.UpdateCharacterTrialTimes returns.
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.ServerTimeStamp, Schema.APIResponse.ResultFields.Character)) {
				status = CharacterTrial.UpdateCharacterTrialTimes(response.Result);
			}
			if(null != callback) {
				callback(status);
			}
		});
	}
}

public static void UpdateTrialCharacter(string characterId, Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.CharacterTrialsUpdate(PlayerProfile.Username, SessionId, characterId, (response) => {
			bool status = false;
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.ServerTimeStamp, Schema.APIResponse.ResultFields.Character)) {
				status = CharacterTrial.UpdateCharacterTrialTimes(response.Result);
			}
			if(null != callback) {
				callback(status);
			}
		});
	}
}

public static void GetCharacterTrialOffers(Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.CharacterTrialsTrialOffers(PlayerProfile.Username, SessionId, (response) => {
			bool status = false;
			// Reports what CharacterTrial.UpdateCharacterTrialOffers returns for the reply.
			if(CheckAPIResponseStatus(response, Schema.APIResponse.ResultFields.ServerTimeStamp, Schema.APIResponse.ResultFields.CharacterTrialOffers)) {
				status = CharacterTrial.UpdateCharacterTrialOffers(response.Result);
			}
			if(null != callback) {
				callback(status);
			}
		});
	}
}

public static void GetCharacterTrialPurchaseOffers(Action<bool> callback)
{
    if (CheckSession(callback))
    {
        NinjumpDashAPIClient.CharacterTrialsPurchaseOffers(PlayerProfile.Username, SessionId, (response) =>
        {
            bool status = false;
            if (CheckAPIResponseStatus(response))
            {
                // Any non-error reply passes. The "result" value is read as a JsonArray, which is
                // null when it is some other type, and is passed on as is.
                SimpleJson.JsonArray offerArray = response["result"] as SimpleJson.JsonArray;
                status = CharacterTrial.UpdateCharacterPurchaseOffers(offerArray);
            }
            if (null != callback)
            {
                callback(status);
            }
        });
    }
}
#endregion

#region Missions
public static void GetDailyMissions(Action<List<DailyMission>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.DailyMissionGet(PlayerProfile.Username, SessionId, (response) => {
			CheckAPIResponseGetObjAndCallback<List<DailyMission>, SimpleJson.JsonArray> (response, Schema.APIResponse.ResultFields.DailyMission, DailyMission.GetDailyMission, 
				(dailyMissions) => { 
					if(null != dailyMissions) { 
						// Server timestamp and end time default to 0 when absent or unparsable.
						// The missions manager is loaded before its non-race status is updated.
						long timeStamp = 0;
						if(null != response.Result && response.Result.ContainsKey(Schema.APIResponse.ResultFields.ServerTimeStamp)) {
							long.TryParse(response.Result[Schema.APIResponse.ResultFields.ServerTimeStamp].ToString(), out timeStamp);
						}
						long endTime = 0;
						if(null != response.Result && response.Result.ContainsKey(Schema.APIResponse.ResultFields.EndTime)) {
							long.TryParse(response.Result[Schema.APIResponse.ResultFields.EndTime].ToString(), out endTime);
						}
                        DailyMissions = dailyMissions;
						MissionManager.DailyMissionsMgr.Load(dailyMissions, timeStamp, endTime);
						MissionManager.DailyMissionsMgr.UpdateNonRaceStatus();
					}
					if(null != callback) {
						callback(dailyMissions);
					}
			    });
		});
	}
}

public static void UpdateDailyMissions(Action<bool> callback) {
	if(CheckSession(callback)) {
		// Sends the daily missions manager's update document and reports the Updated flag.
		NinjumpDashAPIClient.DailyMissionUpdate(PlayerProfile.Username, SessionId, MissionManager.DailyMissionsMgr.GetUpdateDoc(), (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, callback);
		});
	}
}

public static void RewardDailyMission(string dailyMissionId, Action<List<RewardItem>, string> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.DailyMissionReward(PlayerProfile.Username, SessionId, dailyMissionId, (response) => {
			// Rewards under "reward" are applied locally and recorded on the mission; the callback
			// also gets the server message.
			CheckAPIResponseGetObjAndCallback<List<RewardItem>, SimpleJson.JsonArray>(response, "reward", RewardItem.GetRewardItemFromDoc, (rewards) => {
                if(rewards != null && rewards.Count > 0) {
					foreach(RewardItem item in rewards) {
						GameElementManager.AcceptGift(item.GameElementId, item.Quantity);
					}
                    MissionManager.DailyMissionsMgr.UpdateReward(dailyMissionId, rewards);
                }
                if(null != callback) {
					callback(rewards, response.Message);
				}				
			});
		});
	}
}
#endregion

#region Achievements
public static void GetAchievementsData(Action<IDictionary<string, object>> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.AchievementsGetUserData(PlayerProfile.Username, SessionId, (response) => {
			IDictionary<string, object> achievements = null;
            // The whole Result is handed to the achievements manager, then non-race missions are
            // re-evaluated; the callback gets null on failure.
            if (CheckAPIResponseStatus(response) && null != response.Result)
            {			
			  achievements = response.Result;
			  MissionManager.AchievementsMgr.SetDataAndStatus(achievements);
			  MissionManager.UpdateNonRaceMissionStatus();
            }
            if(null != callback) {
				callback(achievements);
			}
		});
	}
}

public static void UpdateAchievementsData(Action<bool> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.AchievementsUpdate(PlayerProfile.Username, SessionId, MissionManager.AchievementsMgr.GetUpdateDoc(), (response) => {
			CheckAPIResponseGetObjAndCallback<bool>(response, Schema.APIResponse.ResultFields.Updated, callback);
		});
	}
}

public static void RewardAchievement(string achievementId, Action<List<RewardItem>, string> callback) {
	if(CheckSession(callback)) {
		NinjumpDashAPIClient.AchievementsReward(PlayerProfile.Username, SessionId, achievementId, (response) => {
			// Uses the Rewards key, unlike RewardDailyMission. Rewards are applied locally before
			// the callback.
			CheckAPIResponseGetObjAndCallback<List<RewardItem>, SimpleJson.JsonArray>(response, Schema.APIResponse.ResultFields.Rewards, RewardItem.GetRewardItemFromDoc, (rewards) => {
				if(null != rewards && rewards.Count > 0) {
					foreach(RewardItem item in rewards) {
						GameElementManager.AcceptGift(item.GameElementId, item.Quantity);
					}
				}
                if(null != callback) {
					callback(rewards, response.Message);
				}				
			});
		});
	}
}
#endregion
}
