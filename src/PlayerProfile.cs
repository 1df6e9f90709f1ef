/*
 * Gathers the player's profile into static properties. Most of them read the server-side player
 * held by NinjumpAPI when it and its stats are loaded, and otherwise fall back to LocalStorage
 * keys or GameStats counters. Preference and tutorial flags live only in LocalStorage. Four
 * first-time and rated flags go through GenericGet and GenericSet, which cache an int in a static
 * field and mark the profile dirty on each write. MarkAsDirty and MarkAsClean share a lock and a
 * change timestamp, so a save can clear the dirty flag only if nothing changed since it started.
 * Initialize writes first-run defaults, LogoutAndClearAll wipes storage and signs out, and Refresh
 * drops the cached flags and player prefabs so they are rebuilt on next use.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;
using System.Linq;

public class PlayerProfile
{

    #region Properties

    /// <summary>
    /// Returns the flag set by MarkAsDirty and cleared by MarkAsClean; the getter reads it without
    /// taking _IsDirtyLock.
    /// </summary>
    public static bool IsDirty
    {
        get
        {
            return PlayerProfile._IsDirty;
        }
    }

    /// <summary>
    /// Auto-property held only in memory; unlike most counters here it is not written to
    /// LocalStorage, so it starts at zero on each run.
    /// </summary>
    public static int VideoAdsWatched { get; set; }

    /// <summary>
    /// Time of the most recent MarkAsDirty in UTC; MarkAsClean clears the dirty flag only when it
    /// is handed exactly this value.
    /// </summary>
    public static System.DateTime LastChangeTimestamp
    {
        get
        {
            return PlayerProfile._LastChangeTimestamp;
        }
    }

    /// <summary>
    /// Guards _IsDirty and _LastChangeTimestamp together so a mark and a clean cannot interleave.
    /// </summary>
    static object _IsDirtyLock;

    static bool _IsDirty;

    static DateTime _LastChangeTimestamp;

    static string _Name;

    static GameObject _SinglePlayerPrefab;

    static GameObject _MultiPlayerPrefab;

    /// <summary>
    /// Cached raw ints for the flag properties; 0 doubles as "not loaded yet", so GenericGet
    /// re-reads storage whenever the cached value is 0 or below.
    /// </summary>
    private static int _IsFirstTime;

    private static int _IsAddFriendsFirstTime;

    private static int _IsFriendsFirstTime;

    private static int _IsAppRated;


    /// <summary>
    /// Stored locally only; it does not consult the server friends list.
    /// </summary>
    public static int TotalFriends
    {
        get
        {
            int result = LocalStorage.Instance.GetIntOrDefault("TOTAL_FRIEND_COUNT");
            return result;
        }
        set
        {
            LocalStorage.Instance.SetInt("TOTAL_FRIEND_COUNT", value);
        }
    }

    /// <summary>
    /// Starts clean, with the timestamp taken at type initialisation and with empty prefab and flag
    /// caches, so the first read of each lazy value goes to storage or builds a prefab.
    /// </summary>
    static PlayerProfile()
    {
        PlayerProfile._IsDirtyLock = new object();
        PlayerProfile._IsDirty = false;
        PlayerProfile._LastChangeTimestamp = DateTime.UtcNow;
        PlayerProfile._SinglePlayerPrefab = null;
        PlayerProfile._MultiPlayerPrefab = null;
        PlayerProfile._IsFirstTime = 0;
        PlayerProfile._IsAddFriendsFirstTime = 0;
        PlayerProfile._IsFriendsFirstTime = 0;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the flag and stamps the change time under the lock; each call replaces the timestamp,
    /// so only the latest change counts for MarkAsClean.
    /// </summary>
    public static void MarkAsDirty()
    {
        lock (PlayerProfile._IsDirtyLock)
        {
            PlayerProfile._IsDirty = true;
            PlayerProfile._LastChangeTimestamp = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Clears the flag only when the caller's timestamp equals the latest change time. Example: a
    /// save starts holding T1, MarkAsDirty runs mid-save and stamps T2, and MarkAsClean(T1) then
    /// leaves the profile dirty so the newer change is still pending.
    /// </summary>
    public static void MarkAsClean(System.DateTime timestamp)
    {
        lock (PlayerProfile._IsDirtyLock)
        {
            if (timestamp == PlayerProfile._LastChangeTimestamp)
            {
                PlayerProfile._IsDirty = false;
            }
        }
    }

    public static bool ShowLeagueFirstRaceMessage
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("show_league_first_race_message");
        }
        set
        {
            LocalStorage.Instance.SetBool("show_league_first_race_message", value);
        }
    }

    public static bool LeagueFirstRaceTutorialShown
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("first_time_league_tutorial_shown");
        }
        set
        {
            LocalStorage.Instance.SetBool("first_time_league_tutorial_shown", value);
        }
    }

    public static int PodiumLeaguePopupShownCount
    {
        get
        {
            return LocalStorage.Instance.GetIntOrDefault("podium_league_popup_shown_count");
        }
        set
        {
            LocalStorage.Instance.SetInt("podium_league_popup_shown_count", value);
        }
    }

    /// <summary>
    /// Read-only here; the only writer in this class is Initialize, which stores
    /// Util.CurrentUTCTimestamp under the same installed_date key.
    /// </summary>
    public static DateTime InstalledDate
    {
        get
        {
            return Util.FromUnixTimestamp(LocalStorage.Instance.GetIntOrDefault("installed_date"));
        }

    }

    /// <summary>
    /// Convert.ToInt32 rounds the fractional day count to the nearest whole number with ties to
    /// even, so 1.4 days gives 1, 1.6 gives 2 and 2.5 gives 2.
    /// </summary>
    public static int DaysSinceInstall
    {
        get
        {
            TimeSpan deltaT = DateTime.UtcNow - PlayerProfile.InstalledDate;
            return System.Convert.ToInt32(deltaT.TotalDays);
        }
    }

    public static int FriendsCenterOpened
    {
        get
        {
            return LocalStorage.Instance.GetIntOrDefault("friends_center_opened");
        }
        set
        {
            LocalStorage.Instance.SetInt("friends_center_opened", value);
        }
    }

    public static bool ShowRateUs
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("show_rate_us_popup");
        }
        set
        {
            LocalStorage.Instance.SetBool("show_rate_us_popup", value);
        }
    }

    public static bool HasRatedTheApp
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("has_rated_app");
        }
        set
        {
            LocalStorage.Instance.SetBool("has_rated_app", value);
        }
    }

    /// <summary>
    /// The key embeds the current player level, so each level has its own flag; at level 5 the key
    /// is rate_us_popup_shown_for_5, and after levelling up the getter reads the new level's flag.
    /// </summary>
    public static bool HasShownRateUsPopUpForCurrentLevel
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault(string.Format("rate_us_popup_shown_for_{0}", PlayerLevelManager.CurrentPlayerLevel.Level));
        }
        set
        {
            LocalStorage.Instance.SetBool(string.Format("rate_us_popup_shown_for_{0}", PlayerLevelManager.CurrentPlayerLevel.Level), value);
        }
    }
    public static bool ShowMultiplayerUnlocked
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("is_multiplayer_unlock_shown");
        }
        set
        {
            LocalStorage.Instance.SetBool("is_multiplayer_unlock_shown", value);
        }
    }

    public static bool IsFacebookMismatchAvailable
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("is_fb_mismatch");
        }
        set
        {
            LocalStorage.Instance.SetBool("is_fb_mismatch", value);
        }
    }


    public static bool IsGameCenterMismatchAvailable
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("is_gc_mismatch");
        }
        set
        {
            LocalStorage.Instance.SetBool("is_gc_mismatch", value);
        }
    }

    public static string MismatchName
    {
        get
        {
            return LocalStorage.Instance.GetStringOrDefault("mismatch_name");
        }
        set
        {
            LocalStorage.Instance.SetString("mismatch_name", value);
        }
    }

    public static float LastAppVersion
    {
        get
        {
            return LocalStorage.Instance.GetFloatOrDefault("last_app_version");
        }
        set
        {
            LocalStorage.Instance.SetFloat("last_app_version", value);
        }
    }

    public static bool UpdateNotesShown
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("update_notes_shown");
        }
        set
        {
            LocalStorage.Instance.SetBool("update_notes_shown", value);
        }
    }

    /// <summary>
    /// Prefers the server-side name when the player is loaded and has a non-empty name, otherwise
    /// the name saved in the keychain; unlike Username it neither caches nor lowercases.
    /// </summary>
    public static string PlayerName
    {
        get
        {
            if (NinjumpAPI.Player != null && !string.IsNullOrEmpty(NinjumpAPI.Player.Name))
            {
                return NinjumpAPI.Player.Name;
            }
            else
            {
                return GameHubManager.UsernameInKeyChain;
            }
        }
    }

    /// <summary>
    /// Caches the keychain name in _Name once it is non-empty, so later keychain changes are not
    /// seen until Initialize clears _Name. An empty keychain yields the literal Ninja without
    /// caching it, and a stored name is returned lowercased.
    /// </summary>
    public static string Username
    {
        get
        {
            if (string.IsNullOrEmpty(PlayerProfile._Name))
            {
                PlayerProfile._Name = GameHubManager.UsernameInKeyChain;
            }

            if (string.IsNullOrEmpty(PlayerProfile._Name))
                return "Ninja";

            return !string.IsNullOrEmpty(PlayerProfile._Name) ? PlayerProfile._Name.ToLower() : PlayerProfile._Name;
        }
    }

    public static bool StartSessionConflictCheck
    {
        get
        {
            return LocalStorage.Instance.GetBoolOrDefault("start_session_conflict_check");
        }
        set
        {
            LocalStorage.Instance.SetBool("start_session_conflict_check", value);
        }
    }

    /// <summary>
    /// Returns false and changes nothing for a null or empty name. Otherwise it stores the name in
    /// the keychain, pushes each signed-in Google Play and Facebook identity to the server,
    /// registers for push notifications and returns true at once, before either server callback has
    /// run.
    /// </summary>
    public static bool SetUserDetails(string username)
    {
        if (string.IsNullOrEmpty(username))
        {
            return false;
        }

        GameHubManager.SetUsernameInKeyChain(username);

        if (GameHubManager.GooglePlay.IsLoggedIn)
        {
            // Google Play is marked successful immediately, without waiting for the server to
            // accept its id and alias.
            GameHubManager.GooglePlay.UpdateState(GameHubState.Success);
            NinjumpAPI.UpdateGooglePlayId(GameHubManager.GooglePlay.Id, GameHubManager.GooglePlay.Alias,
                (bool status) =>
                {
                    if (status)
                    {
                        GameHubManager.GooglePlay.UpdateState(GameHubState.Success);
                    }
                });
        }

        if (GameHubManager.Facebook.IsLoggedIn)
        {
            // Facebook, by contrast, moves to Success only once the server reports the update
            // succeeded; the error text is not consulted.
            NinjumpAPI.UpdateFacebook((bool status, string error) =>
                                      {
                if (status)
                {
                    GameHubManager.Facebook.UpdateState(GameHubState.Success);
                }
            });
        }

        PushNotificationManager.Register();

        return true;

    }

    /// <summary>
    /// Id retrieved from Apple's Game Center.
    /// </summary>
    public static string GameCenterId
    {
        get
        {
            return LocalStorage.Instance.GetStringOrDefault("game_center_id");
        }
        set
        {
            LocalStorage.Instance.SetString("game_center_id", value);
        }
    }

    /// <summary>
    /// Id retrieved from Google's Play
    /// </summary>
    public static string GooglePlayId
    {
        get
        {
            return LocalStorage.Instance.GetStringOrDefault(LocalStorageKeys.GOOGLE_PLAY_ID);
        }
        set
        {
            LocalStorage.Instance.SetString(LocalStorageKeys.GOOGLE_PLAY_ID, value);
        }
    }

    /// <summary>
    /// Id retrieved from Amazon's Game Circle
    /// </summary>
    public static string GameCircleUserId
    {
        get
        {
            return LocalStorage.Instance.GetStringOrDefault("Amazon_userId");
        }
        set
        {
            LocalStorage.Instance.SetString("Amazon_userId", value);
        }
    }

    /// <summary>
    /// Id from Facebook
    /// </summary>
    public static string FacebookId
    {
        get
        {
            return LocalStorage.Instance.GetStringOrDefault("facebook_user_id");
        }
    }

    /// <summary>
    /// Returns an empty string rather than null when the player, its stats or the URL are missing.
    /// </summary>
    public static string AvatarPictureURL
    {
        get
        {
            if (NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null)
            {
                if (!string.IsNullOrEmpty(NinjumpAPI.Player.PlayerStat.AvatarURL))
                {
                    return NinjumpAPI.Player.PlayerStat.AvatarURL;
                }
            }
            return string.Empty;
        }
    }


    public static string CurrentCharacterName
    {
        get
        {
            return PlayerProfile.CurrentCharacter.Name;
        }
    }
    /// <summary>
    /// Server stats win over local storage; offline it returns the id last written under
    /// current_character, which Initialize seeds with the starting character id.
    /// </summary>
    public static string CurrentCharacterId
    {
        get
        {
            /*
             * if logged in, user profile details override locally saved details
             * if not logged in, get last opened character from local storage
             */

            if (NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null)
            {
                return NinjumpAPI.Player.PlayerStat.CurrentCharacter;
            }
            else
            {
                return LocalStorage.Instance.GetString("current_character");
            }
        }
    }

    public static string CurrentCharacterAtlas
    {
        get
        {
            if (NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null)
            {
                return NinjumpAPI.Player.PlayerStat.CurrentCharacterAtlas;
            }
            else
            {
                // Offline, the atlas comes from the character definition looked up by the locally
                // stored id.
                return CharacterManager.GetCharacterById(PlayerProfile.CurrentCharacterId).CharacterAtlas;
            }
        }
    }


    /// <summary>
    /// Falls back in three steps: first the colour matching the current colour id, then the current
    /// character's default colour, then the default colour value of the first character in
    /// CharacterManager. CurrentCharacter itself must resolve, since it is dereferenced before any
    /// fallback.
    /// </summary>
    public static string CurrentCharacterColor
    {
        get
        {
            CharacterColor color = PlayerProfile.CurrentCharacter.GetCharacterColourById(PlayerProfile.CurrentCharacterColourId) ?? PlayerProfile.CurrentCharacter.DefaultCharacterColor;

            return color != null ? color.ColorValue : CharacterManager.AllCharacters[0].DefaultCharacterColorValue;
        }
    }

    /// <summary>
    /// Same server-first rule as CurrentCharacterId, with current_character_color as the local key.
    /// </summary>
    public static string CurrentCharacterColourId
    {
        get
        {
            if (NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null)
            {

                return NinjumpAPI.Player.PlayerStat.CurrentCharacterColour;
            }
            else
            {
                return LocalStorage.Instance.GetString("current_character_color");
            }
        }
    }

    public static string CurrentCharacterHeadIcon
    {
        get
        {
            return PlayerProfile.CurrentCharacter.GetHeadIconForColorValue(PlayerProfile.CurrentCharacterColor);
        }
    }

    /// <summary>
    /// Resolved on every access from CurrentCharacterId, so it follows the server stats as soon as
    /// they are loaded.
    /// </summary>
    public static Character CurrentCharacter
    {
        get
        {
            return CharacterManager.GetCharacterById(PlayerProfile.CurrentCharacterId);
        }
    }

    /// <summary>
    /// Returns all the colours of the current character owned by the player.
    /// </summary>
    public static string[] CurrentCharacterColoursOwned
    {
        get
        {
            // Owned colours are unlocked content ids prefixed by the character name and a hyphen;
            // for a character named Blue the prefix is Blue-. Returns null, not an empty array,
            // when no player is loaded.
            string prefix = PlayerProfile.CurrentCharacterName + "-";
            List<string> colours = NinjumpAPI.Player != null ? NinjumpAPI.Player.GetUnlockedContentStartingWith(prefix) : null;
            return colours != null ? colours.ToArray() : null;
        }
    }
    /// <summary>
    /// Built once from the current character and player name and then cached; later character or
    /// name changes are not reflected until Refresh clears the cache.
    /// </summary>
    public static UnityEngine.GameObject SinglePlayerPrefab
    {
        get
        {
            if (PlayerProfile._SinglePlayerPrefab == null)
            {
                PlayerInfo p = new PlayerInfo
                {
                    isAIPlayer = false,
                    m_sCharacterName = PlayerProfile.CurrentCharacterName,
                    m_sCharacterAtlas = PlayerProfile.CurrentCharacterAtlas,
                    m_sUserName = PlayerProfile.PlayerName
                };
                PlayerProfile._SinglePlayerPrefab = GameManager.Instance.GetPlayerPrefab(p, GameMode.SinglePlayer, false);
            }
            return PlayerProfile._SinglePlayerPrefab;
        }
    }
    /// <summary>
    /// Same lazy caching as SinglePlayerPrefab, built for multiplayer mode and cleared by the same
    /// Refresh.
    /// </summary>
    public static UnityEngine.GameObject MultiPlayerPrefab
    {
        get
        {
            if (PlayerProfile._MultiPlayerPrefab == null)
            {
                PlayerInfo p = new PlayerInfo
                {
                    isAIPlayer = false,
                    m_sCharacterAtlas = PlayerProfile.CurrentCharacterAtlas,
                    m_sCharacterName = PlayerProfile.CurrentCharacterName,
                    m_sUserName = PlayerProfile.PlayerName
                };
                PlayerProfile._MultiPlayerPrefab = GameManager.Instance.GetPlayerPrefab(p, GameMode.Multiplayer, false);
            }
            return PlayerProfile._MultiPlayerPrefab;
        }
    }
    /// <summary>
    /// Server balance when stats are loaded, otherwise the locally stored jades value; Coins
    /// follows the same rule.
    /// </summary>
    public static int Jades
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.Jade : LocalStorage.Instance.GetIntOrDefault("jades");
        }
    }

    public static int Coins
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.Coins : LocalStorage.Instance.GetIntOrDefault("coins");
        }
    }

    public static int LeagueJadeCount
    {
        get
        {
            return LocalStorage.Instance.GetIntOrDefault("LJ");
        }
    }

    public static int LeagueCoinCount
    {
        get
        {
            return LocalStorage.Instance.GetIntOrDefault("LC");
        }
    }


    /// <summary>
    /// Inverted encoding: a stored 0 means first time, and the setter writes 0 for true and 1 for
    /// false. Since 0 is also the cache's unloaded marker, a true value is re-read from storage on
    /// every get.
    /// </summary>
    public static bool IsFirstTime
    {
        get
        {
            return PlayerProfile.GenericGet("is_first_time", ref _IsFirstTime) == 0;
        }
        set
        {
            PlayerProfile.GenericSet<int>("is_first_time", value ? 0 : 1, ref _IsFirstTime, LocalStorage.Instance.SetInt);
        }
    }

    /// <summary>
    /// Same inverted 0-means-true encoding and caching as IsFirstTime, under its own key.
    /// </summary>
    public static bool IsAddFriendsFirstTime
    {
        get
        {
            return PlayerProfile.GenericGet("is_add_friends_first_time", ref _IsAddFriendsFirstTime) == 0;
        }
        set
        {
            PlayerProfile.GenericSet<int>("is_add_friends_first_time", value ? 0 : 1, ref _IsAddFriendsFirstTime, LocalStorage.Instance.SetInt);
        }
    }

    public static bool IsFriendsFirstTime
    {
        get
        {
            return PlayerProfile.GenericGet("is_friends_first_time", ref _IsFriendsFirstTime) == 0;
        }
        set
        {
            PlayerProfile.GenericSet<int>("is_friends_first_time", value ? 0 : 1, ref _IsFriendsFirstTime, LocalStorage.Instance.SetInt);
        }
    }


    /// <summary>
    /// Unlike the first-time flags, this one is stored directly: 1 for rated and 0 for not. It uses
    /// a different key from HasRatedTheApp, and this class does not keep the two in step.
    /// </summary>
    public static bool IsAppRated
    {
        get
        {
            return PlayerProfile.GenericGet("is_rated_app", ref _IsAppRated) == 1;
        }
        set
        {
            PlayerProfile.GenericSet<int>("is_rated_app", value ? 1 : 0, ref _IsAppRated, LocalStorage.Instance.SetInt);
        }
    }

    public static string LeagueNotificationId
    {
        get
        {
            return LocalStorage.Instance.GetStringOrDefault("league_notif");
        }
        set
        {
            LocalStorage.Instance.SetString("league_notif", value);
        }
    }

    public static int XP
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.XP : LocalStorage.Instance.GetIntOrDefault("current_xp");
        }
    }

    /// <summary>
    /// Maps XP to a level through PlayerLevelManager and reports level 1 when no level matches.
    /// </summary>
    public static int Level
    {
        get
        {
            PlayerLevelInfo playerLevel = PlayerLevelManager.GetPlayerLevelInfoByXP(PlayerProfile.XP);
            return playerLevel != null ? playerLevel.Level : 1;
        }
    }

    public static float LevelCompletionPercentage
    {
        get { return PlayerLevelManager.GetLevelCompletionPercentage(PlayerProfile.XP); }
    }

    public static int Medals
    {
        get
        {
            int medals = NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.Medals : 0;
            return medals;
        }
    }

    public static int Trophies
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.Trophies : 0;
        }
    }

    public static bool IsRegistered
    {
        get
        {
            return GameHubManager.IsUsernamePresentInKeyChain;
        }
    }

    /// <summary>
    /// Takes the larger of the server and local counts, so offline play, where the online count is
    /// 0, still shows the local total; 12 local races and no server stats gives 12.
    /// </summary>
    public static int RacesTotal
    {
        get
        {
            return Mathf.Max(OnLineRacesTotal, LocalRacesTotal);
        }
    }

    public static int LocalRacesTotal
    {
        get
        {
            return GameStats.TotalRaces;
        }
    }

    public static int SwimTutorialShownCount
    {
        get { return LocalStorage.Instance.GetInt("swim_tutorial_shown"); }
        set { LocalStorage.Instance.SetInt("swim_tutorial_shown", value); }
    }

    public static int OnLineRacesTotal
    {
        get
        {
            if (NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null)
            {
                return NinjumpAPI.Player.PlayerStat.RacesTotal;
            }
            else
            {
                return 0;
            }
        }
    }

    public static int RacesWon
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.RacesWon : GameStats.TotalRacesWon;
        }
    }

    public static int HitsTotal
    {
        get
        {
            if (NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null)
            {
                return NinjumpAPI.Player.PlayerStat.Hits;
            }
            return 0;
        }
    }

    public static int DeathsTotal
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.Deaths : GameStats.TotalDeaths;
        }
    }

    /// <summary>
    /// Null when offline, so callers such as GetCardShortNamesWithCountsAsFormattedString check it
    /// before enumerating.
    /// </summary>
    public static PlayerCardItemCollection CardsOwned
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.Cards : null;
        }
    }

    public static int TotalCardsOwnedCount
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.Cards.TotalCardCount : 0;
        }

    }

    /// <summary>
    /// Returns an empty array instead of null when no player or no unlocked-card list is present.
    /// </summary>
    public static string[] CardsUnlocked
    {
        get
        {
                return NinjumpAPI.Player != null && NinjumpAPI.Player.CardsUnlocked != null ? NinjumpAPI.Player.CardsUnlocked.ToArray() : new string[0];
            }
    }

    public static string[] UnlockedItems
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.UnlockedContent.ToArray() : new string[0];
        }
    }

    /// <summary>
    /// League access is a feature flag: the player's unlocked features must contain GFL-001.
    /// </summary>
    public static bool IsLeagueUnlocked
    {
        get
        {
            return NinjumpAPI.Player != null && NinjumpAPI.Player.GameFeaturesUnlocked != null && NinjumpAPI.Player.GameFeaturesUnlocked.Contains("GFL-001") ? true : false;
        }
    }

    /// <summary>
    /// Each taunt slot is looked up by its display name in the player's Taunts collection. Offline,
    /// only the Power Hit and Getting Hit slots have defaults; the other slots return null.
    /// </summary>
    public static TauntInfo TauntLobby
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Lobby"];
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Falls back to DefaultPowerHitTaunt when no player is loaded.
    /// </summary>
    public static TauntInfo TauntPowerHit
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Power Hit"];
            }
            else
            {
                return PlayerProfile.DefaultPowerHitTaunt;
            }
        }
    }

    public static TauntInfo TauntGettingHit
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Getting Hit"];
            }
            else
            {
                return PlayerProfile.DefaultGettingHitTaunt;
            }
        }
    }

    public static TauntInfo TauntWin
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Win"];
            }
            else
            {
                return null;
            }
        }
    }

    public static TauntInfo TauntLoss
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Loss"];
            }
            else
            {
                return null;
            }
        }
    }

    public static TauntInfo TauntGreet
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Greet"];
            }
            else
            {
                return null;
            }
        }
    }

    public static TauntInfo TauntBrag
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Brag"];
            }
            else
            {
                return null;
            }
        }
    }

    public static TauntInfo TauntInsult
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Insult"];
            }
            else
            {
                return null;
            }
        }
    }

    public static TauntInfo TauntFarewell
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Farewell"];
            }
            else
            {
                return null;
            }
        }
    }

    public static TauntInfo TauntSaveFace
    {
        get
        {
            if (NinjumpAPI.Player != null)
            {
                return NinjumpAPI.Player.Taunts["Save Face"];
            }
            else
            {
                return null;
            }
        }
    }


    public static Tuple<string, int> GetCardByName(string cardName)
    {
        return NinjumpAPI.Player != null && NinjumpAPI.Player.Cards != null ? NinjumpAPI.Player.Cards.GetCardNameAndQuantityByName(cardName) : null;
    }

    /// <summary>
    /// Joins each owned card as its short name and quantity, separated by hyphens; cards A with 2
    /// and B with 1 give A(2)-B(1). Returns the word none when offline or when no cards are owned.
    /// </summary>
    public static string GetCardShortNamesWithCountsAsFormattedString()
    {
        string result = "none";
        if (CardsOwned != null && CardsOwned.Count > 0)
        {
            result = string.Join("-", Util.Select(CardsOwned, c => string.Format("{0}({1})", c.CardInfo.ShortName, c.Quantity)).ToArray());
        }
        return result;
    }

    /// <summary>
    /// The tuple's Second holds the quantity; an unknown card or a missing player gives 0.
    /// </summary>
    public static int GetCardCount(string cardName)
    {
        Tuple<string, int> card = PlayerProfile.GetCardByName(cardName);
        return card != null ? card.Second : 0;
    }

    public static TauntInfo DefaultPowerHitTaunt
    {
        get
        {
            return TauntPackManager.GetTauntById("IGT-APH-001");
        }
    }

    public static TauntInfo DefaultGettingHitTaunt
    {
        get
        {
            return TauntPackManager.GetTauntById("IGT-AGH-001");
        }
    }

    /// <summary>
    /// False when no player or no unlocked-content list is loaded, so purchases are recognised only
    /// from server data.
    /// </summary>
    public static bool IsPurchased(string id)
    {
        return NinjumpAPI.Player != null && NinjumpAPI.Player.UnlockedContent != null ? NinjumpAPI.Player.UnlockedContent.Contains(id) : false;
    }

    public static void RestoreProfile(Player player)
    {
        if (player != null)
        {
            if (player.PlayerStat != null)
            {
            }
        }
    }
    #endregion

    /// <summary>
    /// Writes first-run defaults: flags, install timestamp, zeroed race counters, starting
    /// character and colour, and ad and audio settings. It then logs the first-start event and
    /// saves. Setting IsFirstTime to false stores 1, so IsFirstTime reads false afterwards.
    /// </summary>
    public static void Initialize()
    {
        Util.Log("*** WARNING *** [PlayerProfile] Initialize Values to Defaults");

        IsFirstTime = false;

        IsAppRated = false;

        // Clearing the cached name makes the next Username read go back to the keychain.
        _Name = null;

        LocalStorage.Instance.SetBool("detailed_stats", false);

        LocalStorage.Instance.SetInt("ad_frequency", 1);

        LocalStorage.Instance.SetInt("installed_date", Util.CurrentUTCTimestamp);

        // Race Stats Reset
        LocalStorage.Instance.SetInt("total_races", 0);

        LocalStorage.Instance.SetInt("total_races_won", 0);

        LocalStorage.Instance.SetString("current_character", "IGR-001");//start up default character


        LocalStorage.Instance.SetString("current_character_color", "IGL-001-001");

        Settings.IsAdDisabled = false;

        Settings.IsBackgroundMusicOn = true;
        Settings.IsSoundFxOn = true;
        GameEvents.LogEvent("App-FirstStart", false);

        // Persists everything written above in one LocalStorage save.
        PlayerProfile.Save();
    }
    public static void Save()
    {
        Save(null);
    }
    public static void Save(Action<bool> callback)
    {
        LocalStorage.Instance.Save();
    }

    /// <summary>
    /// Signs out of the server and each logged-in hub and wipes local storage. Only the store-badge
    /// preference is kept, and the in-app prompt is marked as shown.
    /// </summary>
    public static void LogoutAndClearAll()
    {
        // Read before DeleteAll so it can be written back afterwards; reading it after the wipe
        // would lose it.
        bool shown = LocalStorage.Instance.GetBoolOrDefault("dont_show_store_badge");

        NinjumpAPI.Logout();
        GameHubManager.ClearKeyChain();
        LocalStorage.Instance.DeleteAll();

        if (GameHubManager.Facebook.IsLoggedIn)
        {
            GameHubManager.Facebook.Logout();
        }

        if (GameHubManager.GooglePlay.IsLoggedIn)
        {
            GameHubManager.GooglePlay.Logout();
        }
        // These writes come after DeleteAll so they survive the wipe.
        LocalStorage.Instance.SetBool("has_shown_inapp", true);
        LocalStorage.Instance.SetBool("dont_show_store_badge", shown);
    }

    public static void ApplicationOnSuspending()
    {

    }

    /// <summary>
    /// Clears the rated and first-time caches and both prefab caches, so the next reads go back to
    /// storage and the prefabs are rebuilt from the current character.
    /// </summary>
    public static void Refresh()
    {
        PlayerProfile._IsAppRated = 0;
        PlayerProfile._IsFirstTime = 0;
        PlayerProfile._MultiPlayerPrefab = null;
        PlayerProfile._SinglePlayerPrefab = null;
    }

    /// <summary>
    /// Reloads from storage whenever the cache is 0 or negative, so only positive values stay
    /// cached between calls.
    /// </summary>
    static int GenericGet(string key, ref int currentValue)
    {
        if (0 >= currentValue)
        {
            currentValue = LocalStorage.Instance.GetInt(key);
        }
        return currentValue;
    }

    /// <summary>
    /// Float variant with the same rule, reloading while the cache is exactly 0.
    /// </summary>
    static float GenericGet(string key, ref float currentValue)
    {
        if (currentValue == 0)
        {
            currentValue = LocalStorage.Instance.GetFloat(key);
        }
        return currentValue;
    }

    /// <summary>
    /// Reference-type variant that loads through the supplied getter only while the cache is null.
    /// </summary>
    static T GenericGet<T>(string key, ref T currentValue, Func<string, T> getMethod) where T : class
    {
        if (currentValue == null)
        {
            currentValue = getMethod(key);
        }
        return currentValue;
    }

    /// <summary>
    /// Updates the cache first, writes through the supplied setter, then marks the profile dirty.
    /// Of the setters in this class only the four flag properties pass through here, so plain
    /// LocalStorage properties do not mark the profile dirty.
    /// </summary>
    static void GenericSet<T>(string key, T newValue, ref T currentValue, Action<string, T> setMethod)
    {
        currentValue = newValue;
        setMethod(key, newValue);
        MarkAsDirty();
    }
}
