/*
 * Builds and sends gameplay analytics events. A caller names an event and may pass a dictionary of
 * short-code parameters. LogEvent looks the name up in EventParameters, fills in each listed code
 * the caller left out by reading live game state through GetParameterValue, and hands the result
 * to ProviderLogEvent, which writes a debug line and forwards the event to FlurryManager. The fill
 * is done in place in the caller's dictionary and never overwrites a value the caller supplied.
 * Purchase, race, achievement and level-up helpers all reduce to these calls, with a LocalStorage
 * marker linking LogInAppPurchase to a later LogInGameItemPurchaseSuccess, static race counters
 * running from SessionStarted to SessionEnded, and ViaScreen feeding the VIA parameter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Every member is static, so instances carry no state. The nested Events and Parameters classes
/// hold the string constants that serve both as the names and keys that are sent and as the lookup
/// keys in EventParameters and ParametersFullForms.
/// </summary>
public class GameEvents
{
    /// <summary>
    /// Raised by LogRaceInitEvent and LogRaceFinishEvent for race type "p", zeroed by
    /// SessionStarted, and read by SessionEnded when it builds the summary.
    /// </summary>
    private static int practiceRaceCount;              // for session end event
    /// <summary>
    /// Same lifecycle as practiceRaceCount, but for race type "f".
    /// </summary>
    private static int friendsRaceCount;               // for session end event
    /// <summary>
    /// Same lifecycle as practiceRaceCount, but for race type "q".
    /// </summary>
    private static int quickRaceCount;                 // for session end event

    /// <summary>
    /// Clears ViaScreen so a VIA value set for one screen is not reported on later events. After
    /// this call, VIA resolves to an empty string, which GetParameterValue turns into "NA".
    /// </summary>
    public static void ResetParams()
    {
        ViaScreen = string.Empty;
    }

    public static readonly string LOCALYTICS_ID = "YOUR_LOCALYTICS_APP_KEY";
    /// <summary>
    /// Read from GameConfig.FlurryId once, when the static fields of GameEvents are initialised, so
    /// later changes to GameConfig are not seen through this field.
    /// </summary>
    public static readonly string FLURRY_ID = GameConfig.FlurryId;
    /// <summary>
    /// Shared mutable state. Whatever a caller last assigned is reported as the VIA parameter by
    /// every event whose list includes VIA, until ResetParams or another assignment replaces it.
    /// Null and empty both end up as "NA".
    /// </summary>
    public static string ViaScreen = string.Empty;

    #region Parameter Value Generation
    /// <summary>
    /// Resolves one short parameter code to its current value as a string, read at call time from
    /// the player profile, spending totals, the game manager, network and API data. The same code
    /// can therefore differ between two events logged moments apart. Codes without a case here,
    /// such as MapName, Type_Custom or Cost_Custom, fall through with the starting value "0". A
    /// null or empty result from any case is replaced by "NA" at the end.
    /// </summary>
    private static string GetParameterValue(string parameter)
    {
        // The default for codes with no case and for cases that leave value untouched, such as
        // Times, or League and RankInLeague when no league is loaded.
        string value = "0";

        // Cases compare against the const codes in Parameters. A new code needs a case here, or
        // every event that lists it without supplying a value reports "0".
        switch (parameter)
        {
            case Parameters.DeviceId:
                value = Util.DeviceId;
                break;

            case Parameters.DeviceModel:
                value = Util.DeviceModel;
                break;

            case Parameters.DaysSinceInstalled:
                value = PlayerProfile.DaysSinceInstall.ToString();
                break;

            case Parameters.RacesPlayed:
                value = PlayerProfile.RacesTotal.ToString();
                break;

            case Parameters.CoinsCount:
                value = PlayerProfile.Coins.ToString();
                break;

            case Parameters.CardsEquippedForRace_Custom:
                // The manager and its stats object can both be missing. In that case, and when the
                // formatted string itself is null, the value is the literal "none" rather than
                // "NA".
                if (null != GameManager.Instance && null != GameManager.Instance.m_HumanStats)
                {
                    value = GameManager.Instance.m_HumanStats.CardUsedInRaceFormattedString ?? "none";
                }
                else
                {
                    value = "none";
                }
                break;

            case Parameters.CurrentEquippedPower:
                // Without an in-game human player the value stays "0". Note that
                // GameManager.Instance is dereferenced here without the null check used in the
                // previous case.
                if (null != GameManager.Instance.m_IngameHumanPlayer)
                {
                    value = GameManager.Instance.m_IngameHumanPlayer.m_CurrentPower.ToString();
                }
                break;

            case Parameters.CurrentPositionInRace_Custom:
                // Reports the live rank while a human player object exists; otherwise the value
                // stays "0".
                if (null != GameManager.Instance.m_IngameHumanPlayer)
                {
                    value = GameManager.Instance.m_IngameHumanPlayer.m_iPlayerCurrentRank.ToString();
                }
                break;

            case Parameters.PositionInRace_Custom:
                // Always "0" when filled here. Race finish events supply the real position in
                // their own dictionary, and the fill never overwrites a supplied value.
                value = "0";
                break;

            case Parameters.StartPositionInRace_Custom:
                // Falls back to "0" when no human stats exist. LogRaceInitEvent passes the start
                // position explicitly, so its events keep the caller's value.
                if (null != GameManager.Instance.m_HumanStats)
                {
                    value = GameManager.Instance.m_HumanStats.starting_pos.ToString();
                }
                break;

            case Parameters.TrophyCount:
                value = PlayerProfile.Trophies.ToString();
                break;

            case Parameters.BoosterCards:
                value = PlayerProfile.GetCardShortNamesWithCountsAsFormattedString();
                break;

            case Parameters.CardCount:
                value = PlayerProfile.TotalCardsOwnedCount.ToString();
                break;

            case Parameters.CoinsSpent:
                // These are running totals in PlayerInteractionEvents.
                // LogInGameItemPurchaseSuccess raises them before logging its purchase events, so
                // those events already include the current purchase.
                value = PlayerInteractionEvents.CoinsSpent.ToString();
                break;

            case Parameters.JadeCount:
                value = PlayerProfile.Jades.ToString();
                break;

            case Parameters.JadeSpent:
                value = PlayerInteractionEvents.JadeSpent.ToString();
                break;

            case Parameters.League:
                // With no league loaded the value stays "0". A loaded league with a null Type
                // reports "bronze".
                if (null != NinjumpAPI.League)
                {
                    value = NinjumpAPI.League.Type ?? "bronze";
                }
                break;

            case Parameters.RankInLeague:
                if (null != NinjumpAPI.League)
                {
                    // With no league loaded the rank stays "0".
                    value = NinjumpAPI.League.OwnerRank.ToString();
                }
                break;

            case Parameters.LevelNumber:
                value = PlayerProfile.Level.ToString();
                break;

            case Parameters.MedalCount:
                value = PlayerProfile.Medals.ToString();
                break;

            case Parameters.TotalDollarPurchasesMade:
                value = PlayerInteractionEvents.TotalDollarPurchasesCount.ToString();
                break;

            case Parameters.TotalDollarsSpent:
                value = PlayerInteractionEvents.TotalDollarsSpent.ToString();
                break;

            case Parameters.PlayerDeaths:
                value = PlayerProfile.DeathsTotal.ToString();
                break;

            case Parameters.PlayerProfile:
                // Returns the fixed text "PP", which is the code's own value, not any profile
                // data.
                value = "PP";
                break;

            case Parameters.RacesLost:
                // Derived rather than stored. For example, 10 races in total with 4 won gives "6".
                value = (PlayerProfile.RacesTotal - PlayerProfile.RacesWon).ToString();
                break;

            case Parameters.RacesWon:
                value = PlayerProfile.RacesWon.ToString();
                break;

            case Parameters.XPValue:
                // An empty value here is turned into "NA" by the check after the switch, so XP is
                // always reported as "NA" when filled.
                value = string.Empty;
                break;

            case Parameters.Times:
                // No assignment, so Times reports the default "0" unless the caller passes it.
                break;

            case Parameters.Username:
                // A null username falls through to "NA".
                value = PlayerProfile.Username;
                break;

            case Parameters.VIA:
                value = ViaScreen;
                break;

            case Parameters.GameServerPing:
                // The current round-trip time reported by PhotonNetwork, written as a whole
                // number.
                value = PhotonNetwork.GetPing().ToString();
                break;

            case Parameters.FriendsOnline:
                // A null friend list counts as "0" online. The offline case below uses the same
                // fallback.
                value = NinjumpAPI.Friends != null ? NinjumpAPI.Friends.OnlineCount.ToString() : "0";
                break;

            case Parameters.FriendsOffline:
                value = NinjumpAPI.Friends != null ? NinjumpAPI.Friends.OfflineCount.ToString() : "0";
                break;

            case Parameters.HasFriends:
                // A flag rather than a count: "1" when at least one friend is loaded, else "0".
                value = NinjumpAPI.Friends != null && NinjumpAPI.Friends.Count > 0 ? "1" : "0";
                break;

            case Parameters.IsResultMismatch:
                // bool.ToString gives "True" or "False". The fallback text matches that form when
                // no GameManager exists.
                value = null != GameManager.Instance ? GameManager.Instance.m_IsResultsMismatchedInLastRace.ToString() : "False"; 
                break;

            case Parameters.StreakDays:
                // The last claimed day of the daily-reward streak, or "0" when no daily-reward
                // data is loaded.
                value = NinjumpAPI.DailyRewards != null ? NinjumpAPI.DailyRewards.LastClaimedDay.ToString() : "0";
                break;

            case Parameters.DailyReward:
                // Reports the current reward's SmallIcon string. With no rewards data or no
                // current reward, the empty string becomes "NA".
                value = NinjumpAPI.DailyRewards != null && NinjumpAPI.DailyRewards.CurrentReward != null ? NinjumpAPI.DailyRewards.CurrentReward.SmallIcon : string.Empty;
                break;

            case Parameters.CostumesOwned:
                // A comma-joined list of purchased character ids; for example, ids a and b give
                // "a,b". A null list or an empty list both produce an empty string, which becomes
                // "NA".
                if (CharacterManager.PurchasedCharacters != null)
                {
                    value = string.Join(",", CharacterManager.PurchasedCharacters.ConvertAll(c => c.Id).ToArray());
                }
                else
                {
                    value = string.Empty;
                }
                break;

            case Parameters.HighestLeagueAchieved:
                // Without a player or stats object this reports "bronze". A stats object with a
                // null ShieldType ends as "NA".
                value = NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.ShieldType : "bronze";
                break;

            case Parameters.TotalMissionCompleted:
                value = NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.DailyMissionCompleted.ToString() : "0";
                break;

            case Parameters.TotalAchievementsCompleted:
                value = MissionManager.CompletedAchievements.ToString();
                break;

            case Parameters.LeagueCoins:
                value = PlayerProfile.LeagueCoinCount.ToString();
                break;

            case Parameters.LeagueJade:
                value = PlayerProfile.LeagueJadeCount.ToString();
                break;

            case Parameters.VideoAdsCount:
                value = PlayerProfile.VideoAdsWatched.ToString();
                break;

            case Parameters.Friends:
                // A null list and an empty list both give "0"; otherwise the count is reported,
                // for example "3".
                if (NinjumpAPI.Friends == null || NinjumpAPI.Friends.Count == 0)
                {
                    value = "0";
                }
                else
                {
                    value = NinjumpAPI.Friends.Count.ToString();
                }
                break;
        }

        // Normalises null and empty to "NA" so every filled parameter has visible text.
        // Caller-supplied empty values never pass through here, so they are sent as empty.
        if (string.IsNullOrEmpty(value))
        {
            value = "NA";
        }

        return value;
    }

    /// <summary>
    /// Adds each listed code that the dictionary lacks, in place, using GetParameterValue. A null
    /// list or null dictionary makes it do nothing. Because the caller's dictionary is changed,
    /// reusing one dictionary for two events carries the first event's filled values into the
    /// second, where they then count as caller-supplied.
    /// </summary>
    private static void AddMissingParameters(string[] parameterNames, Dictionary<string, string> parameters)
    {
        if (null != parameterNames && null != parameters)
        {
            foreach (var param in parameterNames)
            {
                // This check makes caller values win. It also makes codes listed twice in one
                // event, such as JadeCount in FacebookPandaPopupShown, harmless: the second pass
                // finds the key already present, and Dictionary.Add would otherwise throw on the
                // repeat.
                if (!parameters.ContainsKey(param))
                {
                    // Each missing code triggers a live read of game state. If a read throws, the
                    // codes added before it stay in the dictionary.
                    parameters.Add(param, GetParameterValue(param));
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Maps an exact event name to the short codes that LogEvent fills in when the caller leaves
    /// them out. Keys that contain {0} match only when the unexpanded pattern is looked up, as the
    /// public SendEventToKochava and LogLevelUpEvent do. Empty arrays add nothing. The literal
    /// "Exit" entry is looked up like any other code and, having no case, reports "0". Entries are
    /// added with Add when the class is first used, so a repeated event name would throw at that
    /// point.
    /// </summary>
    public static Dictionary<string, string[]> EventParameters = new Dictionary<string, string[]>()
        {
            // new events 
            { Events.FriendInviteSent, new string[]{Parameters.Friends, Parameters.RacesPlayed, Parameters.LevelNumber,Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent }},
            { Events.FriendRequstAccepted, new string[]{Parameters.Friends, Parameters.RacesPlayed, Parameters.LevelNumber,Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent }},
            { Events.FriendRequstDeclined, new string[]{Parameters.Friends, Parameters.RacesPlayed, Parameters.LevelNumber,Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent }},

            { Events.AppFirstStart, new string[]{Parameters.DeviceId }},
            { Events.AppGoesToBG, new string[]{Parameters.RacesPlayedInSession, Parameters.RacesPlayed, Parameters.BoosterCards, Parameters.Username, Parameters.LevelNumber }},

            { Events.FacebookConnectedSuccessful, new string[]{Parameters.VIA, Parameters.RacesPlayed, Parameters.League, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.DaysSinceInstalled, Parameters.LevelNumber , Parameters.Friends  } },
            { Events.FacebookPandaPopupShown, new string[]{Parameters.CostumesOwned ,Parameters.JadeCount, Parameters.CoinsCount ,Parameters.JadeSpent, Parameters.JadeCount, Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.Friends } },
            { Events.FacebookPandaPopupConnectTap, new string[]{Parameters.CostumesOwned , Parameters.JadeCount, Parameters.CoinsCount , Parameters.JadeSpent, Parameters.JadeCount , Parameters.DaysSinceInstalled , Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.Friends } },

            { Events.FirstPurchase, new string[]{Parameters.Type_Custom, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.Username, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.League } },
            { Events.FirstMonetaryPurchase, new string[]{Parameters.Type_Custom,Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.League, Parameters.PurchaseMadeFor_Custom, Parameters.Username,Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent } },
            { Events.HourlyBonusCollect, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.Username, Parameters.DaysSinceInstalled, Parameters.Times } },

            { Events.HomeMyCards, new string[]{Parameters.RacesPlayed, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.CardCount } },
            { Events.HomeRace, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber } },
            { Events.HomeStore, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.JadeSpent, Parameters.CoinsSpent, Parameters.BoosterCards, Parameters.LevelNumber} },
            { Events.HomeTutorial, new string[]{Parameters.LevelNumber, Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.Username} },

            { Events.HomeHUDStore, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber} },
            { Events.HomeSenseiTap, new string[]{Parameters.RacesPlayed, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount ,Parameters.CoinsSpent ,Parameters.LeagueJade ,Parameters.LeagueCoins, Parameters.TotalMissionCompleted, Parameters.TotalAchievementsCompleted } },
            { Events.AchievementsShown, new string[]{Parameters.RacesPlayed, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount ,Parameters.CoinsSpent ,Parameters.LeagueJade ,Parameters.LeagueCoins, Parameters.TotalMissionCompleted, Parameters.TotalAchievementsCompleted } },
            { Events.DailyMissionShown, new string[]{Parameters.RacesPlayed, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount ,Parameters.CoinsSpent ,Parameters.LeagueJade ,Parameters.LeagueCoins, Parameters.TotalMissionCompleted, Parameters.TotalAchievementsCompleted } },
            { Events.DailyMissionsCompleted, new string[]{Parameters.RacesPlayed, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount ,Parameters.CoinsSpent ,Parameters.LeagueJade ,Parameters.LeagueCoins, Parameters.TotalMissionCompleted, Parameters.TotalAchievementsCompleted } },
            { Events.DailyMissionsClaimed, new string[]{Parameters.RacesPlayed, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount ,Parameters.CoinsSpent ,Parameters.LeagueJade ,Parameters.LeagueCoins, Parameters.TotalMissionCompleted, Parameters.TotalAchievementsCompleted } },

            { Events.InRacePause, new string[]{Parameters.CurrentPositionInRace_Custom, Parameters.StartPositionInRace_Custom ,Parameters.CurrentEquippedPower , Parameters.CardsEquippedForRace_Custom, Parameters.BoosterCards, Parameters.LevelNumber} },
            { Events.InRacePauseHome, new string[]{Parameters.CurrentPositionInRace_Custom, Parameters.StartPositionInRace_Custom ,Parameters.CurrentEquippedPower , Parameters.CardsEquippedForRace_Custom, Parameters.BoosterCards, Parameters.LevelNumber} },
            { Events.LevelUpReward, new string[]{ Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LeagueCoins, Parameters.LeagueJade } },
            { Events.InRacePauseResume, new string[]{Parameters.CurrentPositionInRace_Custom, Parameters.StartPositionInRace_Custom ,Parameters.CurrentEquippedPower , Parameters.CardsEquippedForRace_Custom, Parameters.BoosterCards, Parameters.LevelNumber } },

            { Events.JoinLeaguePopUp, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent} },
            { Events.JoinLeagueSuccess, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.League} },

            { Events.LeagueAllTime, new string[]{Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.League, Parameters.RankInLeague, Parameters.BoosterCards, Parameters.CardCount, Parameters.LevelNumber, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.MedalCount} },
            { Events.LeagueFriends, new string[]{Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.League, Parameters.RankInLeague, Parameters.BoosterCards, Parameters.CardCount, Parameters.LevelNumber, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.MedalCount} },
            { Events.LeagueLost, new string[]{Parameters.League, Parameters.RankInLeague, Parameters.LevelNumber, Parameters.CardCount, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.DaysSinceInstalled, Parameters.MedalCount} },
            { Events.LeagueWon, new string[]{Parameters.League, Parameters.RankInLeague, Parameters.LevelNumber, Parameters.CardCount, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.DaysSinceInstalled, Parameters.MedalCount} },
            { Events.LeagueRetained, new string[]{ Parameters.League, Parameters.RankInLeague, Parameters.LevelNumber, Parameters.CardCount, Parameters.DaysSinceInstalled, Parameters.DaysSinceInstalled, Parameters.MedalCount, Parameters.Username, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent}},

            { Events.PodiumHome, new string[]{Parameters.PositionInRace_Custom, Parameters.CardCount, Parameters.CoinsCount, Parameters.LevelNumber} },
            { Events.PodiumRaceAgain, new string[]{Parameters.PositionInRace_Custom, Parameters.CardCount, Parameters.CoinsCount, Parameters.LevelNumber} },
            { Events.PodiumShop, new string[]{Parameters.PositionInRace_Custom, Parameters.CardCount, Parameters.CoinsCount, Parameters.LevelNumber, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent} },

            { Events.RaceTypeAvatarStore, new string[]{Parameters.CoinsCount, Parameters.LevelNumber, Parameters.CardCount, Parameters.BoosterCards, Parameters.JadeCount, Parameters.RacesPlayed, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.TotalDollarPurchasesMade} },
            { Events.PodiumAvatarStore, new string[]{Parameters.CoinsCount, Parameters.LevelNumber, Parameters.CardCount, Parameters.BoosterCards, Parameters.JadeCount, Parameters.RacesPlayed, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.TotalDollarPurchasesMade} },

            { Events.RaceTypeHUDStore, new string[]{Parameters.CoinsCount, Parameters.RacesPlayed, Parameters.BoosterCards, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.JadeCount, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.League } },
            
            { Events.RaceInit, new string[]{Parameters.MapName, Parameters.WeatherType, Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.HighestLeagueAchieved, Parameters.Type_Custom } },
            { Events.RaceInitWithFriends, new string[]{Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.GameServerPing, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.HighestLeagueAchieved, Parameters.Type_Custom} },
            { Events.RaceInitPractice, new string[]{Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.HighestLeagueAchieved, Parameters.Type_Custom } },
          
            { Events.RaceInitQuick, new string[]{Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.GameServerPing, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.HighestLeagueAchieved, Parameters.Type_Custom } },
          
            { Events.RaceLobby, new string[]{Parameters.CoinsCount, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.CardCount, Parameters.BoosterCards, Parameters.Type_Custom, Parameters.VIA } },
            { Events.RaceLobby3PackTap, new string[]{Parameters.CoinsCount, Parameters.RacesPlayed, Parameters.BoosterCards, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.JadeCount, Parameters.CardCount, Parameters.League } },
            { Events.RaceLobby3PackSuccess, new string[]{Parameters.CoinsCount, Parameters.RacesPlayed, Parameters.BoosterCards, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.JadeCount, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.League, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.TotalDollarPurchasesMade} },
            { Events.RaceLobbyExit, new string[]{Parameters.CoinsCount, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.CardCount, Parameters.BoosterCards, Parameters.Type_Custom, "Exit" } },
            { Events.RaceLobbyGo, new string[]{Parameters.Type_Custom, Parameters.LevelNumber } },
            { Events.RaceLobbyHUDStore, new string[]{Parameters.CoinsCount, Parameters.RacesPlayed, Parameters.BoosterCards, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.JadeCount, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.League, Parameters.Username, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },

            { Events.MapSelectionFriends, new string[]{Parameters.MapName, Parameters.WeatherType, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.LevelNumber } },
            { Events.MapSelectionPractice, new string[]{Parameters.MapName, Parameters.WeatherType, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.LevelNumber } }, 
            
            { Events.WeatherSelectionFriends, new string[]{Parameters.WeatherType, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.LevelNumber } },
            { Events.WeatherSelectionPractise, new string[]{Parameters.WeatherType, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.LevelNumber } },
              
            { Events.SettingsRemoveAds, new string[]{Parameters.DaysSinceInstalled, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LevelNumber, Parameters.Username, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.SettingsRestorePurchases, new string[]{Parameters.DaysSinceInstalled, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent} },
            { Events.SettingsRemoveAdsSuccess, new string[]{Parameters.DaysSinceInstalled, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LevelNumber, Parameters.Username, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.SettingsRestorePurchasesSuccess, new string[]{Parameters.DaysSinceInstalled, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent} },

            { Events.StoreShown, new string[]{Parameters.VIA} },
            { Events.StoreAvatar, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.DaysSinceInstalled, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreAvatarCharTap, new string[]{Parameters.Type_Custom, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.League, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.StoreAvatarColorSuccess, new string[]{Parameters.Type_Custom, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.League, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.AvatarColor_Custom, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreAvatarColorTap, new string[]{Parameters.Type_Custom, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.League, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.AvatarColor_Custom, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreAvatarEquipped, new string[]{Parameters.Type_Custom, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.League, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.StoreAvatarSuccess, new string[]{Parameters.Type_Custom, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.League, Parameters.DaysSinceInstalled, Parameters.CardCount, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreCards, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.StoreCardsPackSuccessFormat, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreCoins, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreCoinsSuccessFormat, new string[]{Parameters.LevelNumber, Parameters.DaysSinceInstalled, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreJade, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.StoreJadeSuccessFormat, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreSpecialOfferTap, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA} },
            { Events.StoreSpecificOfferTap, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_Custom, Parameters.Cost_Custom, Parameters.VIA} },
            { Events.StoreSpecificOfferPurchased, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_Custom, Parameters.Cost_Custom, Parameters.VIA} },  
            { Events.StoreSpecificOfferCanceled, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_Custom, Parameters.Cost_Custom, Parameters.VIA} },  
            { Events.StoreTaunts, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.League, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreTauntsSuccess, new string[]{Parameters.TauntId_Custom, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.LevelNumber, Parameters.JadeCount, Parameters.JadeSpent, Parameters.Cost_Custom, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            { Events.StoreTauntsTap, new string[]{Parameters.TauntId_Custom, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.LevelNumber, Parameters.JadeCount, Parameters.JadeSpent, Parameters.Cost_Custom, Parameters.VIA } },
            { Events.StorePurchaseFailed, new string[]{Parameters.Type_Custom, Parameters.CoinsCount, Parameters.JadeCount, Parameters.DaysSinceInstalled, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.VIA, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.PurchasesMadeSuccess, new string[]{Parameters.Type_Custom, Parameters.GameElementID, Parameters.VIA, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.HighestLeagueAchieved, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },
            
            // welcome screen events
            { Events.WelcomeScreenShown, new string[0] },
            { Events.WelcomeScreenExistingUserTap, new string[0] },
            { Events.WelcomeScreenExistingUserBackTap, new string[0] },
            { Events.WelcomeScreenExistingUserLoginTap, new string[0] },
            { Events.WelcomeScreenExistingUserFacebookTap, new string[0] },
            { Events.WelcomeScreenExistingUserGameCenterTap, new string[0] },
            { Events.WelcomeScreenExistingUserLoginPopup, new string[0] },
            { Events.WelcomeScreenNewUserTap, new string[0] },

            { Events.PlayerLevelFormat, new string[]{Parameters.DaysSinceInstalled, Parameters.RacesPlayed} },
            { Events.PlayerLevelledUp, new string[]{Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.CoinsCount, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.CardCount, Parameters.LevelNumber } },

            { Events.TutorialControlsPopUp, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialControlsPopUpClose, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialControlsPopUpNext, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA, Parameters.Times} },
            { Events.TutorialPowersPopUp, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialPowersPopUpClose, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialPowersPopUpNext, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA, Parameters.Times} },
            { Events.TutorialInit, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialPaused, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialPauseRetry, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialPauseQuit, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialPauseResume, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.TutorialCompleted, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },

            { Events.RegisterScreenShown, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.RegisterDoneTap, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA, Parameters.Times} },
            { Events.RegisterNameConfirmPopupShown, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.RegisterNamePopupOK, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
            { Events.RegisterNamePopupCancel, new string[]{Parameters.DaysSinceInstalled, Parameters.Username, Parameters.LevelNumber, Parameters.VIA , Parameters.Times} },
           
            { Events.MultiplayerUnlockedPopUp, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.Username} },
            { Events.MultiplayerUnlockedRaceNow, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.Username} },
            
            { Events.InsufficientCoinsPopupShown, new string[]{Parameters.Type_Custom,Parameters.VIA, Parameters.Cost_Custom, Parameters.LevelNumber}  },
            { Events.InsufficientCoinsPopupOkTapped, new string[]{Parameters.Type_Custom, Parameters.VIA, Parameters.Cost_Custom, Parameters.LevelNumber}  },
            { Events.InsufficientCoinsPopupCloseTapped, new string[]{Parameters.Type_Custom, Parameters.VIA, Parameters.Cost_Custom, Parameters.LevelNumber}  },
            
            { Events.InsufficientJadePopupShown, new string[]{Parameters.Type_Custom, Parameters.VIA, Parameters.Cost_Custom, Parameters.LevelNumber} },
            { Events.InsufficientJadePopupOkTapped, new string[]{Parameters.Type_Custom, Parameters.VIA, Parameters.Cost_Custom, Parameters.LevelNumber} },
            { Events.InsufficientJadePopupCancelTapped, new string[]{Parameters.Type_Custom, Parameters.VIA, Parameters.Cost_Custom, Parameters.LevelNumber} },

            { Events.NewStuffPopupShown, new string[0] },

            { Events.FirstTimeScreenShown, new string[]{Parameters.DaysSinceInstalled} },
            { Events.FirstTimeStartRaceTap, new string[]{Parameters.DaysSinceInstalled} },
            { Events.FirstTimeStartTrainingTap, new string[]{Parameters.DaysSinceInstalled} },
            { Events.FirstTimeStartTrainingLobbyBack, new string[]{Parameters.DaysSinceInstalled} },
            { Events.TutorialRaceOnlineTap, new string[]{Parameters.DaysSinceInstalled, Parameters.PositionInRace_Custom, Parameters.TimeInRace_Custom}},

            { Events.RegisterGetUnameTap, new string[]{Parameters.DaysSinceInstalled} },
            { Events.RegisterRegisterTap, new string[]{Parameters.DaysSinceInstalled, Parameters.Type_Custom, Parameters.Username, Parameters.Tries_Custom, Parameters.Reason_Custom} },
            
            { Events.HomeRateUsTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed} },
            { Events.HomeAddFriendsTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed} },

            { Events.RateUsFbTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.VIA} },
            { Events.RateUsTwitterTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.VIA} },
            { Events.RateUsSMSTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.VIA} },
            { Events.RateUsEmailTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.VIA} },
            { Events.RateUsLoveGameTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.VIA} },
            { Events.RateUsCloseTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.VIA} },

            { Events.HomeLeaguesTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.League } },

            { Events.FriendRaceLobbyShown, new string[]{Parameters.DaysSinceInstalled, Parameters.JadeCount, Parameters.CoinsCount, Parameters.LevelNumber, Parameters.RoomId_Custom, Parameters.FriendsOnline, Parameters.FriendsOffline, Parameters.HasFriends } },

            { Events.FriendRaceHostLeft, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.RoomId_Custom } },
            { Events.FriendRaceLobbyBackTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.RoomId_Custom, Parameters.FriendInviteOnline_Custom, Parameters.FriendInviteOffline_Custom, Parameters.FriendJoinedOnline_Custom, Parameters.FriendJoinedOffline_Custom } },
             { Events.FriendRaceLobbyRaceTap, new string[]{Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.Username, Parameters.TotalDollarsSpent, Parameters.JadeCount, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.BoosterCards, Parameters.LevelNumber, Parameters.RacesPlayed, Parameters.RoomId_Custom, Parameters.FriendInviteOnline_Custom, Parameters.FriendInviteOffline_Custom, Parameters.FriendJoinedOnline_Custom, Parameters.FriendJoinedOffline_Custom } },

            { Events.LobbyTauntGreet, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },
            { Events.LobbyTauntFarewell, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },
            { Events.LobbyTauntBrag, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },
            { Events.LobbyTauntInsult, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },

            { Events.PodiumTauntGreet, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },
            { Events.PodiumTauntFarewell, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },
            { Events.PodiumTauntBrag, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },
            { Events.PodiumTauntInsult, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.JadeCount, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.VIA } },
            { Events.PodiumLeagueMore, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.RacesPlayed, Parameters.PositionInRace_Custom } },

            { Events.RaceTypePracticeTap, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.RacesWon, Parameters.Username } },
            { Events.RaceTypeQuickTap, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.RacesWon, Parameters.Username } },
            { Events.RaceTypeFriendsTap, new string[]{Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.RacesWon, Parameters.Username } },

            { Events.RaceFinish, new string[]{Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.Type_Custom, Parameters.PositionInRace_Custom, Parameters.IsResultMismatch} },
            { Events.RaceFinishFriends, new string[]{Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.GameServerPing, Parameters.IsResultMismatch, Parameters.PositionInRace_Custom, Parameters.Type_Custom} },
            { Events.RaceFinishQuick, new string[]{Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.GameServerPing, Parameters.IsResultMismatch, Parameters.PositionInRace_Custom, Parameters.Type_Custom} },
            { Events.RaceFinishPractice, new string[]{Parameters.CoinsCount, Parameters.CardsEquippedForRace_Custom, Parameters.CardCount, Parameters.StartPositionInRace_Custom, Parameters.JadeCount, Parameters.CoinsSpent, Parameters.JadeSpent, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.Username, Parameters.PositionInRace_Custom, Parameters.Type_Custom} },

            { Events.HomeDailyRewardTap, new string[]{Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.StreakDays, Parameters.DailyReward}},
            { Events.DailyRewardCollectTap, new string[]{Parameters.DaysSinceInstalled, Parameters.DailyReward, Parameters.LevelNumber, Parameters.StreakDays}},

            { Events.DailyRewardsD20Tap, new string[]{Parameters.LevelNumber, Parameters.StreakDays }},
            { Events.DailyRewardsD20Claimed, new string[]{ Parameters.CostumesOwned, Parameters.LevelNumber }},
            { Events.DailyRewardsD20Purchased, new string[]{ Parameters.CostumesOwned, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent}},

            { Events.DailyRewardDoneTap, new string[]{Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.StreakDays, Parameters.RacesPlayed}},

            { Events.HomeWatchVideoTap, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.VideoAdsCount } },
            { Events.HomeWatchVideoShown, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.VideoAdsCount } },
            { Events.HomeWatchVideoBtnShown, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.VideoAdsCount } },

            { Events.HomeTimeLimitedOfferButtonShown, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_CustomFullName } },
            { Events.HomeTimeLimitedPopupShown, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_CustomFullName } },
            { Events.HomeTimeLimitedPopupCancelButtonTap, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_CustomFullName } },
            { Events.HomeTimeLimitedPopupBuyButtonTap, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_CustomFullName } },
            { Events.HomeTimeLimitedPopupBuySuccess, new string[]{Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.LevelNumber, Parameters.LeagueCoins, Parameters.LeagueJade, Parameters.DaysSinceInstalled, Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent, Parameters.OfferId_CustomFullName } },

            { Events.RateUsPopupShown, new string[] { Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.LevelNumber } },
            { Events.RateUsPopupRateBtnTap, new string[] { Parameters.DaysSinceInstalled, Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.VIA } },

            { Events.PodiumSpecialOffersTap, new string[] {Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom, Parameters.Size_Custom}},
            { Events.PodiumCardPack, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom}},
            { Events.PodiumCardPackBuySuccess, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom}},
            { Events.PodiumAddFriendTap, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.Size_Custom,Parameters.PositionInRace_Custom}},
            { Events.PodiumProfileEdit, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom}},
            { Events.PodiumSpecialOfferBtnShown, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom, Parameters.Size_Custom}},
            { Events.PodiumVideoAdBtnShown, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom, Parameters.Size_Custom, Parameters.VideoAdsCount, Parameters.LeagueCoins, Parameters.LeagueJade}},
            { Events.PodiumVideoAdBtnTap, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom, Parameters.Size_Custom, Parameters.VideoAdsCount, Parameters.LeagueCoins, Parameters.LeagueJade}},
            { Events.PodiumVideoAdShown, new string[]{Parameters.RacesPlayed, Parameters.LevelNumber, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.JadeCount, Parameters.JadeSpent, Parameters.PositionInRace_Custom, Parameters.Size_Custom, Parameters.VideoAdsCount, Parameters.LeagueCoins, Parameters.LeagueJade}},

            { Events.FriendAddTutorialSeen, new string[]{Parameters.Friends, Parameters.RacesPlayed, Parameters.DaysSinceInstalled} },
            { Events.FriendAddTutorialButtonTap, new string[]{Parameters.Friends, Parameters.RacesPlayed, Parameters.DaysSinceInstalled} },

            { Events.CardsPurchaseSuccess, new string[]{Parameters.VIA, Parameters.LevelNumber, Parameters.RacesPlayed,  Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.AvatarPurchaseSuccess, new string[]{Parameters.Type_Custom, Parameters.VIA, Parameters.DaysSinceInstalled, Parameters.LevelNumber, Parameters.RacesPlayed,  Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.CardsDollarPurchaseSuccess, new string[]{Parameters.VIA, Parameters.LevelNumber, Parameters.RacesPlayed,  Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.TauntsPurchaseSuccess, new string[]{Parameters.VIA, Parameters.LevelNumber, Parameters.RacesPlayed,  Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent} },
            { Events.OffersPurchaseSucces, new string[]{ Parameters.VIA, Parameters.LevelNumber, Parameters.RacesPlayed,  Parameters.TotalDollarPurchasesMade, Parameters.TotalDollarsSpent } },

            { Events.AchievementUnlockedLevel1, new string[]{ Parameters.AchievementCompleted, Parameters.RacesPlayed, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.LevelNumber, Parameters.StreakDays, Parameters.LeagueJade, Parameters.LeagueCoins, Parameters.RewardType_Custom, Parameters.RewardValue_Custom }},
            { Events.AchievementUnlockedLevel2, new string[]{ Parameters.AchievementCompleted, Parameters.RacesPlayed, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.LevelNumber, Parameters.StreakDays, Parameters.LeagueJade, Parameters.LeagueCoins, Parameters.RewardType_Custom, Parameters.RewardValue_Custom }},
            { Events.AchievementUnlockedLevel3, new string[]{ Parameters.AchievementCompleted, Parameters.RacesPlayed, Parameters.JadeCount, Parameters.JadeSpent, Parameters.CoinsCount, Parameters.CoinsSpent, Parameters.LevelNumber, Parameters.StreakDays, Parameters.LeagueJade, Parameters.LeagueCoins, Parameters.RewardType_Custom, Parameters.RewardValue_Custom }},

        };

    #region Analytic Specific

    /// <summary>
    /// Starts from a fresh empty dictionary, so every code listed for the event is filled from game
    /// state.
    /// </summary>
    public static void LogEvent(string eventName, bool sendToKochava = false)
    {
        LogEvent(eventName, new Dictionary<string, string>(), sendToKochava);
    }

    /// <summary>
    /// Logs a single caller-supplied pair. If the key is also in the event's list, this value is
    /// kept instead of the live one. A null key makes the dictionary initialiser throw
    /// ArgumentNullException.
    /// </summary>
    public static void LogEvent(string eventName, string key, string value, bool sendToKochava = false)
    {
        LogEvent(eventName, new Dictionary<string, string>() { { key, value } }, sendToKochava);
    }

    /// <summary>
    /// Expands a name pattern with one argument; for example, "Store-Coins{0}-Success" with "500"
    /// gives "Store-Coins500-Success". It then logs under the expanded name. The fill in the called
    /// overload looks up that expanded name, so the list stored under the pattern is used only if
    /// the expanded name is itself a key.
    /// </summary>
    public static void LogEvent(string eventFormat, string eventFormatParameter, Dictionary<string, string> parameterDictionary, bool sendToKochava = false)
    {
        var parameterNames = EventParameters.ContainsKey(eventFormat) ? EventParameters[eventFormat] : null;

        // A pattern without {0} comes back unchanged and the argument is dropped. A placeholder
        // index of 1 or higher throws FormatException here, outside any try.
        var eventName = string.Format(eventFormat, eventFormatParameter);

        LogEvent(eventName, parameterDictionary, sendToKochava);
    }

    /// <summary>
    /// The same flow as the one-argument version, but with two arguments; for example, "{0}-{1}"
    /// with "a" and "b" gives "a-b".
    /// </summary>
    public static void LogEvent(string eventFormat, string eventFormatParameter_01, string eventFormatParameter_02, Dictionary<string, string> parameterDictionary, bool sendToKochava = false)
    {
        var parameterNames = EventParameters.ContainsKey(eventFormat) ? EventParameters[eventFormat] : null;

        var eventName = string.Format(eventFormat, eventFormatParameter_01, eventFormatParameter_02);

        LogEvent(eventName, parameterDictionary, sendToKochava);
    }

    /// <summary>
    /// Every other LogEvent overload ends here. It looks up the event's code list by exact name,
    /// fills missing codes into the caller's dictionary, and then sends. Names with no entry are
    /// still sent, carrying only the caller's pairs. A null dictionary skips the fill and is passed
    /// on as null.
    /// </summary>
    public static void LogEvent(string eventName, Dictionary<string, string> parameterDictionary, bool sendToKochava = false)
    {
        var parameterNames = EventParameters.ContainsKey(eventName) ? EventParameters[eventName] : null;
        // Runs before ProviderLogEvent's try block, so an exception thrown while reading game
        // state here propagates to the caller.
        AddMissingParameters(parameterNames, parameterDictionary);
        ProviderLogEvent(eventName, parameterDictionary, sendToKochava);       
    }


    /// <summary>
    /// Sends one prepared event. It turns the parameters into "key:value;..." text for the debug
    /// log line and passes the dictionary itself to FlurryManager. Any exception from formatting,
    /// logging or sending is caught and logged as "EVENT ERROR", so a failure in this step does not
    /// reach the calling game code.
    /// </summary>
    private static void ProviderLogEvent(string eventName, Dictionary<string, string> parameters, bool sendToKochava)
    {
        try
        {
                // Null parameters are logged as an empty string; FlurryParamFromDict itself would
                // throw on null.
                var parametersJson = (parameters != null) ? FlurryParamFromDict(parameters) : string.Empty;
                var parms = new Dictionary<string, string> { { "PP", parametersJson } };

                // Produces a line such as "[Flurry Event]Home-Race - RP:12;LN:3".
                Util.Log("[Flurry Event]" + eventName + " - " + parametersJson);
                FlurryManager.Instance.LogEvent(eventName, parameters);
        }
        catch (Exception ex)
        {
            Util.Log("EVENT ERROR " + eventName + "\n" + ex);
        }
    }

    /// <summary>
    /// Returns at once when Unity reports no network reachability. Otherwise it fills the caller's
    /// dictionary from the list stored under the unexpanded pattern, expands the name, and builds
    /// the "key:value;..." text. Exceptions are caught and logged with a "[Kochava]" prefix.
    /// </summary>
    public static void SendEventToKochava(string eventFormat, string eventFormatParameter, Dictionary<string, string> parameterDictionary)
    {
        // This check comes before any other work, so offline calls also skip the in-place
        // parameter fill.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        try
        {
            // Looked up by the raw pattern, so an entry such as "Store-Jade{0}-Success" applies
            // here. For example, that pattern with "100" fills the store codes and gives the name
            // "Store-Jade100-Success".
            var parameterNames = EventParameters.ContainsKey(eventFormat) ? EventParameters[eventFormat] : null;
            AddMissingParameters(parameterNames, parameterDictionary);
            var eventName = string.Format(eventFormat, eventFormatParameter);
            string parametersJson = FlurryParamFromDict(parameterDictionary);

        }
        catch (Exception ex)
        {
            Util.Log("[Kochava] - Exception: " + ex.ToString());
        }
    }

    /// <summary>
    /// The same flow as the public overload, but for a name that needs no expansion.
    /// LogInAppPurchase calls it for special-offer purchases.
    /// </summary>
    private static void SendEventToKochava(string eventName, Dictionary<string, string> parameters)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        try
        {
            // The name is used exactly as given. For the offer event from LogInAppPurchase, this
            // finds the Store-SpecialOfferPurchased list and fills it into that call's own
            // dictionary.
            var parameterNames = EventParameters.ContainsKey(eventName) ? EventParameters[eventName] : null;
            AddMissingParameters(parameterNames, parameters);

            string parametersJson = FlurryParamFromDict(parameters);

        }
        catch (Exception ex)
        {
            Util.Log("[Kochava] - Exception: " + ex.ToString());
        }
    }

    /// <summary>
    /// Builds a copy of the parameters keyed by long names from Parameters.ParametersFullForms; for
    /// example, "CC" becomes "Coin-Count". Keys with no entry, such as HasFriends, keep their short
    /// form. The source dictionary is not changed.
    /// </summary>
    private static void LogLocalyticsEvent(string eventName, Dictionary<string, string> parameters) 
    {       
        Dictionary<string, string> localyticsParameters = new Dictionary<string, string>();
        foreach (var pair in parameters)
        {
            string key = pair.Key;
            if (GameEvents.Parameters.ParametersFullForms.ContainsKey(pair.Key)) 
            {
                key = GameEvents.Parameters.ParametersFullForms[pair.Key]; 
            }

            // The first key to reach a given long name wins. Later ones are dropped rather than
            // making Add throw.
            if (!localyticsParameters.ContainsKey(key))
            {
                localyticsParameters.Add(key, pair.Value); 
            }
        }

        if ("App-FirstStart" != eventName)
        {
        }
    }

    /// <summary>
    /// Joins the pairs as key:value, separated by ';'. For example, {CC:120, LN:5} gives
    /// "CC:120;LN:5". Pairs come out in the dictionary's enumeration order, which Dictionary does
    /// not guarantee. Nothing is escaped, so a ':' or ';' inside a key or value reads like a
    /// separator. An empty dictionary gives "" and a null one throws.
    /// </summary>
    public static string FlurryParamFromDict(Dictionary<string, string> d)
    {
        var stringBuilder = new StringBuilder();
        foreach (var pair in d)
        {
            stringBuilder.Append(pair.Key).Append(":").Append(pair.Value).Append(';');
        }
        var json = stringBuilder.ToString();
        // Drops the separator after the last pair. TrimEnd removes every trailing ';', so a last
        // value that itself ends in ';' loses that character too.
        json = json.TrimEnd(';');

        return json;
    }

    #endregion

    public static void Initialize()
    {
    }

    #region Cross Provider Events Logging

    /// <summary>
    /// Logs the analytics for a completed in-game purchase. Special offers log
    /// Store-SpecialOfferPurchased with the offer id and, when the offer is found, its cost. Other
    /// items raise the coin or jade spent total and log a success event for their type. If
    /// LogInAppPurchase left a first-dollar-purchase marker in LocalStorage, the method also logs
    /// FirstMonetaryPurchase and FirstPurchase once and clears the marker.
    /// </summary>
    public static void LogInGameItemPurchaseSuccess(Tuple<string, string, bool> itemTuple)
    {
        // 0 : item Id
        // 2 : True means Special offer tap

        bool isSpecialOffer = itemTuple.Third;
        if (isSpecialOffer)
        {
            // Special offer purchase
            string offerId = itemTuple.First;
            Offer offerInfo = null;
            // Offers may not be loaded. In that case the lookup is skipped and the event carries
            // only the offer id.
            if (NinjumpAPI.Offers != null)
            {
                offerInfo = Util.FirstOrDefault<Offer>(NinjumpAPI.Offers, o => o.Id == offerId);
            }

            if (offerInfo != null)
            {
                // The cost text is the cost followed by the currency with no separator; for
                // example, cost 100 with currency "C" gives "100C". Missing codes from the event's
                // list are filled as usual.
                LogEvent(Events.StoreSpecificOfferPurchased, new Dictionary<string, string>() {
                        {Parameters.OfferId_Custom, offerId }, 
                        {Parameters.Cost_Custom, string.Format("{0}{1}" , offerInfo.Cost, offerInfo.Currency) },                     
                    });
            }
            else
            {
                LogEvent(Events.StoreSpecificOfferPurchased, new Dictionary<string, string>() {
                        {Parameters.OfferId_Custom, offerId },                     
                    });
            }
        }
        else
        {
            // Expects a known element id whose element has at least one currency entry. Only that
            // first entry decides which spent total changes.
            GameElement itemInfo = GameElementManager.GetGameElementById(itemTuple.First);

            // This is non-empty only when LogInAppPurchase stored a marker for the first dollar
            // purchase. For the first purchase to be reported, that call must therefore happen
            // before this one.
            var firstDollarPurchaseType = LocalStorage.Instance.GetStringOrDefault("first_dollar_purchase_type");
            bool trackFirstPurchase = !string.IsNullOrEmpty(firstDollarPurchaseType);
            // Stays "-" when the item type matches no branch below, or when a colour purchase
            // cannot resolve its character. In either case it is reported as it stands.
            string forKeyPart = "-";

            // The total is raised before any event is logged, so the JadeSpent or CoinsSpent value
            // filled into the events below includes this purchase. Currency types other than
            // "jade" and "coin" change neither total.
            if (itemInfo.Currency[0].Type == "jade")
            {
                PlayerInteractionEvents.IncrementJadeSpent((int)itemInfo.Currency[0].Value);
            }
            else if (itemInfo.Currency[0].Type == "coin")
            {
                PlayerInteractionEvents.IncrementCoinsSpent((int)itemInfo.Currency[0].Value);
            }

            if (itemInfo.Type == "color")
            {
                GameElement character = itemInfo.Parent;
                if (null != character)
                {
                    // Colour elements sit under a character element. The parent's id finds the
                    // character, whose colour list then resolves this colour.
                    Character characterInfo = CharacterManager.GetCharacterById(itemInfo.Parent.Id);
                    if (null != characterInfo)
                    {
                        CharacterColor colorInfo = characterInfo.GetCharacterColourById(itemInfo.Id);
                        // Looks up the display name by the colour's ColorValue in
                        // CharacterColor.CharacterColorConstants. A null or empty name is reported
                        // as "NA".
                        string colorName = CharacterColor.CharacterColorConstants[colorInfo.ColorValue];
                        if (string.IsNullOrEmpty(colorName))
                        {
                            colorName = "NA";
                        }

                        LogEvent(Events.StoreAvatarColorSuccess, new Dictionary<string, string>() {
                        {Parameters.Type_Custom, characterInfo.ShortName }, 
                        {Parameters.AvatarColor_Custom,  colorName}
                    });

                        if (trackFirstPurchase)
                        {
                            // Uses the raw table entry, not the "NA" substitute. For example,
                            // ShortName "hero" with colour "red" gives "color_hero_red".
                            forKeyPart = string.Format("color_{0}_{1}", characterInfo.ShortName, CharacterColor.CharacterColorConstants[colorInfo.ColorValue]);
                        }
                    }
                }
            }
            else if (itemInfo.Type == "character")
            {
                Character characterInfo = CharacterManager.GetCharacterById(itemInfo.Id);

                // Avatar purchases are logged under Store-AvatarColorSuccess with only Type set.
                // The AC code is also in that event's list but has no case in GetParameterValue,
                // so it is filled as "0".
                LogEvent(Events.StoreAvatarColorSuccess, new Dictionary<string, string>() {
                        {Parameters.Type_Custom, characterInfo.ShortName }, 
                    });

                if (trackFirstPurchase)
                {
                    forKeyPart = string.Format("avatar_{0}", characterInfo.ShortName);
                }
            }
            else if (itemInfo.Type == "cardpacks")
            {
                // The name is expanded with the pack's Value; for example, 3 gives
                // "Store-Cards-3PackSuccess". The fill then looks up that expanded name.
                LogEvent(Events.StoreCardsPackSuccessFormat,
                                itemInfo.Value.ToString(),
                                new Dictionary<string, string>(), false);

                if (trackFirstPurchase)
                {
                    // The first-purchase key part is that same expanded event name.
                    forKeyPart = string.Format(Events.StoreCardsPackSuccessFormat, itemInfo.Value.ToString());
                }
            }

            else if(itemInfo.Type == "coin")
            {
                // For example, Value 500 gives "Store-Coins500-Success", which is also used as the
                // key part below.
                LogEvent(Events.StoreCoinsSuccessFormat,
                                itemInfo.Value.ToString(),
                                new Dictionary<string, string>(), false);

                if (trackFirstPurchase)
                {
                    forKeyPart = string.Format(Events.StoreCoinsSuccessFormat, itemInfo.Value.ToString());
                }
            }
            else if (itemInfo.Type == "jade")
            {
                // For example, Value 100 gives "Store-Jade100-Success". This is the same text
                // LogInAppPurchase stores as the first-purchase marker for a jade element of that
                // value.
                LogEvent(Events.StoreJadeSuccessFormat,
                                itemInfo.Value.ToString(),
                                new Dictionary<string, string>(), false);

                if (trackFirstPurchase)
                {
                    forKeyPart = string.Format(Events.StoreJadeSuccessFormat, itemInfo.Value.ToString());
                }
            }
            else if (itemInfo.Type == "taunt")
            {
                TauntInfo tauntInfo = TauntPackManager.GetTauntById(itemInfo.Id);

                // The cost label depends only on the taunt's CurrencyType: "coin" gives "50C", and
                // any other value gives "1J".
                LogEvent(Events.StoreTauntsSuccess, new Dictionary<string, string>()
                    {
                        { Parameters.TauntId_Custom, tauntInfo.Id },
                        { Parameters.Cost_Custom, (tauntInfo.CurrencyType == "coin") ? "50C" : "1J"}
                    });

                if (trackFirstPurchase)
                {
                    // For example, taunt id "t1" bought with coins gives "taunt_t1_50C".
                    forKeyPart = string.Format("taunt_{0}_{1}", tauntInfo.Id, (tauntInfo.CurrencyType == "coin") ? "50C" : "1J");
                }
            }

            if (trackFirstPurchase)
            {
                // Cleared before the events below are logged, so the first-purchase events are
                // logged once even if this method runs again for a later purchase.
                LocalStorage.Instance.SetString("first_dollar_purchase_type", string.Empty);

                // Type carries the marker written by LogInAppPurchase, for example
                // "Store-Jade100-Success", and FR carries the key part built above. FirstPurchase
                // reuses that key part as its Type.
                LogEvent(Events.FirstMonetaryPurchase, new Dictionary<string, string>() { {Parameters.Type_Custom, firstDollarPurchaseType}, { Parameters.PurchaseMadeFor_Custom, forKeyPart } });
                LogEvent(Events.FirstPurchase, new Dictionary<string, string>() { { Parameters.Type_Custom, forKeyPart } });
            }
        }
    }

    /// <summary>
    /// Handles a completed real-money store purchase, and ignores null or empty ids. Offers log
    /// "Store-SpecialOfferPurchased" with OF set to the id. This literal equals
    /// Events.StoreSpecificOfferPurchased and "OF" equals Parameters.OfferId_Custom, so renaming
    /// either constant is not followed here. Apart from offers, only jade elements are handled: a
    /// first purchase stores a marker instead of logging, and later purchases log the jade success
    /// event directly.
    /// </summary>
    public static void LogInAppPurchase(string inAppGameElementId, bool isOffer)
    {
        if(string.IsNullOrEmpty(inAppGameElementId))
        {
            return;
        }

        if (isOffer)
        {
            // Each call gets its own new dictionary, so the in-place fill done by LogEvent does
            // not carry over into SendEventToKochava's dictionary.
            LogEvent("Store-SpecialOfferPurchased", new Dictionary<string, string>() { { "OF", inAppGameElementId } });

            SendEventToKochava("Store-SpecialOfferPurchased",
                                    new Dictionary<string, string>() { { "OF", inAppGameElementId } });
        }
        else
        {
            GameElement gameElement = GameElementManager.GetGameElementById(inAppGameElementId);
            if (null != gameElement && gameElement.Type == "jade")
            {
                int previousDollarPurchases = PlayerInteractionEvents.TotalDollarPurchasesCount;
                // A running count of exactly 1 at this point marks the first dollar purchase. Any
                // other value, 0 included, takes the else branch.
                bool trackFirstPurchase = previousDollarPurchases == 1;
                if (trackFirstPurchase)
                {
                    // Stores the expanded event name, for example "Store-Jade100-Success" for
                    // Value 100, for LogInGameItemPurchaseSuccess to report as the first
                    // purchase's type. No success event is logged here in this case.
                    LocalStorage.Instance.SetString("first_dollar_purchase_type", string.Format(Events.StoreJadeSuccessFormat, gameElement.Value.ToString()));
                }
                else
                {
                    // Clears any earlier marker, so a later LogInGameItemPurchaseSuccess does not
                    // report a first purchase.
                    LocalStorage.Instance.SetString("first_dollar_purchase_type", string.Empty);

                    LogEvent(Events.StoreJadeSuccessFormat,
                                    gameElement.Value.ToString(),
                                    new Dictionary<string, string>(), false);

                    SendEventToKochava(Events.StoreJadeSuccessFormat,
                                    gameElement.Value.ToString(),
                                    new Dictionary<string, string>());
                }
            }
        }
    }

    /// <summary>
    /// Logs Store-Purchase-Failed with a Type text describing what failed. Offers give "Offer-"
    /// plus the id, for example "Offer-x1". Other purchases give the element's value, type and id;
    /// for example, Value 100, Type "jade" and Id "j1" give "100jade-j1". Expects the id to resolve
    /// to an element.
    /// </summary>
    public static void LogPurchaseFailed(string inAppGameElementId, bool isOffer)
    {
        if (isOffer)
        {
            string gameelementId = string.Format("Offer-{0}", inAppGameElementId);
            LogEvent(Events.StorePurchaseFailed, new Dictionary<string, string>() { { Parameters.Type_Custom, gameelementId } });
        }
        else
        {
            GameElement gameElement = GameElementManager.GetGameElementById(inAppGameElementId);
            string reason = string.Format("{0}{1}-{2}", gameElement.Value, gameElement.Type, gameElement.Id);
            LogEvent(Events.StorePurchaseFailed, new Dictionary<string, string>() { { Parameters.Type_Custom, reason } });
        }
    }

    /// <summary>
    /// Zeroes the three per-session race counters. They are static, so without this call, counts
    /// from earlier sessions carry into the next SessionEnded summary.
    /// </summary>
    public static void SessionStarted()
    {
        practiceRaceCount = 0;
        friendsRaceCount = 0;
        quickRaceCount = 0;
    }

    /// <summary>
    /// Logs App-GoesToBG with a race summary such as "prac(2);quick(1);friends(0)". Because the
    /// summary is supplied under the "Race" code, the fill keeps it and adds the rest of that
    /// event's list. The counters are not reset here.
    /// </summary>
    public static void SessionEnded()
    {
        LogEvent(Events.AppGoesToBG, new Dictionary<string, string> { { Parameters.RacesPlayedInSession, string.Format("prac({0});quick({1});friends({2})", practiceRaceCount, quickRaceCount, friendsRaceCount) } });
    }

    /// <summary>
    /// Logs the start of a race twice. The first is the type-specific event chosen by m_RaceType
    /// ("p", "f" or "q"), carrying the start position. The second is RaceInit, carrying the map,
    /// weather, full race type, player count and start position. Any other type code skips the
    /// specific event and the counter but still logs RaceInit. Reads the current level number from
    /// GameManager.Instance.
    /// </summary>
    public static void LogRaceInitEvent(string m_RaceType, int position)
    {
        var parameters = new Dictionary<string, string> { { Parameters.StartPositionInRace_Custom, position.ToString() } };
        // Each matching branch also raises the session counter that SessionEnded reports.
        if (m_RaceType == "p")
        {
            LogEvent(Events.RaceInitPractice, parameters, false);
            practiceRaceCount++;
        }
        else if (m_RaceType == "f")
        {
            LogEvent(Events.RaceInitWithFriends, parameters, false);
            friendsRaceCount++;
        }
        else if (m_RaceType == "q")
        {
            LogEvent(Events.RaceInitQuick, parameters, false);
            quickRaceCount++;
        }

        // Counts the other players whose custom property "ib" converts to true. Players without
        // that key count as non-bots.
        int botPlayersCount = 0;

        foreach (var player in PhotonNetwork.otherPlayers)
        {
            ExitGames.Client.Photon.Hashtable playerProperties = player.customProperties;

            if (playerProperties.ContainsKey("ib"))
            {
                // Convert.ToBoolean accepts bool values and strings such as "True". A value it
                // cannot convert throws here.
                bool isBot = System.Convert.ToBoolean(playerProperties["ib"]);
                if (isBot)
                {
                    botPlayersCount = botPlayersCount + 1;
                }
            }
        }

        // The level data for the current level number supplies the map name and the weather for
        // RaceInit.
        LevelInfo levelInfo = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);

        // The player count is 4 minus the bots found. For example, three other players of whom two
        // are bots give "2". The local player is not inspected.
        LogEvent(
            Events.RaceInit,
            new Dictionary<string, string> {{ Parameters.MapName, levelInfo.MapName },
                                            { Parameters.WeatherType, levelInfo.WeatherType.ToString() },
                                            { Parameters.Type_Custom, RaceType.RaceTypeFullStringWithType(m_RaceType) },
                                            { Parameters.NoOfPlayers_Custom, (4 - botPlayersCount).ToString() }, 
                                            { Parameters.StartPositionInRace_Custom, position.ToString() }
            }, false);
    }

    /// <summary>
    /// Mirrors LogRaceInitEvent for the end of a race. It logs the type-specific finish event with
    /// the raw type code and finishing position, raises the same session counter, and then logs
    /// RaceFinish with the full race-type text, player count and position.
    /// </summary>
    public static void LogRaceFinishEvent(string m_RaceType, int position)
    {
        // Type holds the short code, for example "q", for the specific event. RaceFinish below
        // gets the text from RaceType.RaceTypeFullStringWithType instead.
        var parameters = new Dictionary<string, string> { { Parameters.Type_Custom, m_RaceType },{ Parameters.PositionInRace_Custom, position.ToString() } };
        if (m_RaceType == "p")
        {
            LogEvent(Events.RaceFinishPractice, parameters, false);
            practiceRaceCount++;
        }
        else if (m_RaceType == "f")
        {
            LogEvent(Events.RaceFinishFriends, parameters, false);
            friendsRaceCount++;
        }
        else if (m_RaceType == "q")
        {
            LogEvent(Events.RaceFinishQuick, parameters, false);
            quickRaceCount++;
        }

        int botPlayersCount = 0;

        // The same bot count as in LogRaceInitEvent: other players whose "ib" property converts to
        // true.
        foreach (var player in PhotonNetwork.otherPlayers)
        {
            ExitGames.Client.Photon.Hashtable playerProperties = player.customProperties;

            if (playerProperties.ContainsKey("ib"))
            {
                bool isBot = System.Convert.ToBoolean(playerProperties["ib"]);
                if (isBot)
                {
                    botPlayersCount = botPlayersCount + 1;
                }
            }
        }

        // Supplying the position here stops the fill from replacing it with GetParameterValue's
        // fixed "0".
        LogEvent(Events.RaceFinish, new Dictionary<string, string> { { Parameters.Type_Custom, RaceType.RaceTypeFullStringWithType(m_RaceType) }, { Parameters.NoOfPlayers_Custom, (4 - botPlayersCount).ToString() }, { Parameters.PositionInRace_Custom, position.ToString() } }, false);
    }

    /// <summary>
    /// Logs nothing for a null achievement or for a level other than 1, 2 or 3. Otherwise it
    /// reports the description and the first reward's type and quantity. With no rewards, both are
    /// sent as empty strings, because caller-supplied values skip the "NA" substitution.
    /// </summary>
    public static void LogAchievementEvent(Achievement achievement)
    {
        if(null == achievement)
        {
            return;
        }

        string eventName = string.Empty;
        switch (achievement.AchievementLevel)
        {
            case 1:
                eventName = Events.AchievementUnlockedLevel1;
                break;

            case 2:
                eventName = Events.AchievementUnlockedLevel2;
                break;

            case 3:
                eventName = Events.AchievementUnlockedLevel3;
                break;
        }

        if(!string.IsNullOrEmpty(eventName))
        {
            string rewardType = string.Empty;
            string rewardValue = string.Empty;

            if(null != achievement.Rewards && achievement.Rewards.Count > 0)
            {
                // Only the first reward is reported, even when there are several.
                rewardType = achievement.Rewards[0].RewardType;
                rewardValue = achievement.Rewards[0].Quantity.ToString();
            }

            LogEvent(eventName, new Dictionary<string, string> { { Parameters.AchievementCompleted, achievement.Description }, { Parameters.RewardType_Custom, rewardType }, { Parameters.RewardValue_Custom, rewardValue } }, false);
        }
    }

    /// <summary>
    /// Picks the event name from the player's level. Levels up to 6 give names such as
    /// "Level3Rewarded", and higher levels give "LevelUpRewarded". The parameters are pre-filled
    /// from the list stored under the unexpanded "Level{0}Rewarded" key, because the expanded name
    /// is not itself a key, and LogEvent's own fill would add nothing.
    /// </summary>
    public static void LogLevelUpEvent()
    {
        string levelProp = string.Empty;
        // Every level of 6 or below keeps its own number, including 0 or negative values.
        if(PlayerProfile.Level <= 6)
        {
            levelProp = string.Format("Level{0}Rewarded", PlayerProfile.Level);
        }
        else
        {
            levelProp = string.Format("Level{0}Rewarded", "Up");
        }

        var commonParams = new Dictionary<string, string>();

        var parameterNames = EventParameters.ContainsKey(Events.LevelUpReward) ? EventParameters[Events.LevelUpReward] : null;
        AddMissingParameters(parameterNames, commonParams);

        LogEvent(levelProp, commonParams, false);
    }

    #endregion

    /// <summary>
    /// These are the event names as sent, and the same strings key EventParameters. Changing a
    /// value here changes both the name that is sent and the key that is looked up. Names
    /// containing {0} are patterns, expanded with string.Format by the overloads that take format
    /// arguments.
    /// </summary>
    public class Events
    {
        public const string AppFirstStart = "App-FirstStart";
        /// <summary>
        /// Logged by SessionEnded together with the per-session race summary.
        /// </summary>
        public const string AppGoesToBG = "App-GoesToBG";

        public const string FacebookConnectedSuccessful = "Facebook-Connected-Successfully";
        public const string FacebookPandaPopupShown = "FacebookPandaPopupShown";
        public const string FacebookPandaPopupConnectTap = "FacebookPandaPopupConnectTap";

        /// <summary>
        /// Logged by LogInGameItemPurchaseSuccess with the first-purchase key part as Type.
        /// </summary>
        public const string FirstPurchase = "FirstPurchase";
        /// <summary>
        /// Logged with Type set to the stored marker and FR set to the key part of the item bought.
        /// </summary>
        public const string FirstMonetaryPurchase = "FirstMonetaryPurchase";
        public const string HourlyBonusCollect = "HourlyBonus-Collect";

        // home scene
        public const string HomeMyCards = "Home-MyCards";
        public const string HomeRace = "Home-Race";
        public const string HomeStore = "Home-Store";
        public const string HomeTutorial = "Home-Tutorial";
        public const string HomeHUDStore = "Home-HUDStore";
        public const string HomeRateUsTap = "Home-RateUsTap";
        public const string HomeAddFriendsTap = "Home-AddFriendsTap";
        public const string HomeLeaguesTap = "Home-LeaguesTap";
        public const string HomeDailyRewardTap = "Home-DailyRewardTap";
        public const string HomeWatchVideoTap = "Home-WatchVideoTap";
        public const string HomeWatchVideoShown = "Home-WatchVideoShown";
        public const string HomeWatchVideoBtnShown = "Home-WatchVideoBtnShown";
        public const string HomeTimeLimitedOfferButtonShown = "HomeTimeLimitedOfferButtonShown";
        public const string HomeTimeLimitedPopupShown = "HomeTimeLimitedPopupShown";
        public const string HomeTimeLimitedPopupCancelButtonTap = "HomeTimeLimitedPopupCancelButtonTap";
        public const string HomeTimeLimitedPopupBuyButtonTap = "HomeTimeLimitedPopupBuyButtonTap";
        public const string HomeTimeLimitedPopupBuySuccess = "HomeTimeLimitedPopupBuySuccess";
        public const string HomeSenseiTap = "Home-SenseiTap";
        public const string AchievementsShown = "AchievementsShown";
        public const string DailyMissionShown = "DailyMissionsShown";
        public const string DailyMissionsCompleted = "DailyMissionsCompleted";
        public const string DailyMissionsClaimed = "DailyMissionsClaimed";

        // in race events
        public const string InRacePause = "InRacePause";
        public const string InRacePauseHome = "InRacePauseHome";
        public const string InRacePauseResume = "InRacePauseResume";

        public const string JoinLeaguePopUp = "JoinLeague-PopUp";
        public const string JoinLeagueSuccess = "JoinLeague-Success";
        public const string LeagueAllTime = "League-AllTime";
        public const string LeagueFriends = "League-Friends";
        public const string LeagueLost = "LeagueLost";
        public const string LeagueWon = "LeagueWon";
        public const string LeagueRetained = "LeagueRetained";

        // Podium related events
        public const string PodiumHome = "Podium-Home";
        public const string PodiumRaceAgain = "Podium-RaceAgain";
        public const string PodiumShop = "Podium-Shop";
        public const string PodiumCardPack = "Podium-CardPack";
        public const string PodiumCardPackBuy = "Podium-CardPack-Buy";
        public const string PodiumCardPackBuySuccess = "Podium-CardPack-Buy-Success";
        public const string PodiumProfileEdit = "Podium-ProfileEdit";
        public const string PodiumProfileEditConnect = "Podium-ProfileEditConnect";
        public const string PodiumProfileEditConnectSuccess = "Podium-ProfileEditConnect-Success";
        public const string PodiumRateUs = "Podium-RateUs";
        public const string PodiumAvatarStore = "Podium-AvatarStore";
        /// <summary>
        /// A pattern key. LogLevelUpEvent uses it to read the parameter list, while the names it
        /// actually sends are built separately as "Level{n}Rewarded" or "LevelUpRewarded".
        /// </summary>
        public const string LevelUpReward = "Level{0}Rewarded";
        public const string PodiumSpecialOffersTap = "Podium-SpecialOffersTap";
        public const string PodiumAddFriendTap = "Podium-AddFriendTap";
        public const string PodiumSpecialOfferBtnShown = "Podium-SpecialOfferBtnShown";
        public const string PodiumVideoAdBtnShown = "Podium-VideoAdBtnShown";
        public const string PodiumVideoAdBtnTap = "Podium-VideoAdBtnTap";
        public const string PodiumVideoAdShown = "Podium-VideoAdShown";

        public const string FriendAddTutorialSeen = "FriendAddTutorialSeen";
        public const string FriendAddTutorialButtonTap = "FriendAddTutorialButtonTap";

        // race events
        public const string RaceTypeAvatarStore = "RaceType-AvatarStore";
        public const string RaceTypeHUDStore = "RaceType-HUDStore";
        /// <summary>
        /// Logged by LogRaceInitEvent for every race start, alongside one of the three
        /// type-specific names below.
        /// </summary>
        public const string RaceInit = "RaceInit";
        public const string RaceInitWithFriends = "RaceInit-WithFriends";
        public const string RaceInitPractice = "RaceInit-Practice";
        public const string RaceInitQuick = "RaceInit-QuickRace";
        public const string RaceLobby = "Race-Lobby";
        public const string RaceLobby3PackTap = "Race-Lobby-3PackTap";
        public const string RaceLobby3PackSuccess = "Race-Lobby-3PackSuccess";
        public const string RaceLobbyExit = "Race-Lobby-Exit";
        public const string RaceLobbyGo = "Race-Lobby-Go";
        public const string RaceLobbyHUDStore = "Race-Lobby-HUDStore";
        public const string MapSelectionFriends = "MapSelectionFriends";
        public const string MapSelectionPractice = "MapSelectionPractice";
        public const string WeatherSelectionFriends = "WeatherSelectionFriends";
        public const string WeatherSelectionPractise = "WeatherSelectionPractise";

        // settings events
        public const string SettingsRemoveAds = "Settings-RemoveAds-Tap";
        public const string SettingsRestorePurchases = "Settings-RestorePurchases-Tap";
        public const string SettingsRemoveAdsSuccess = "SettingsRemoveAdsSuccess";
        public const string SettingsRestorePurchasesSuccess = "SettingsRestorePurchasesTap";

        // store events
        public const string StoreShown = "StoreShown";
        public const string StoreAvatar = "Store-Avatar";
        public const string StoreAvatarCharTap = "Store-AvatarCharTap";
        public const string StoreAvatarColorSuccess = "Store-AvatarColorSuccess";
        public const string StoreAvatarColorTap = "Store-AvatarColorTap";
        public const string StoreAvatarEquipped = "Store-AvatarEquipped";
        public const string StoreAvatarSuccess = "Store-AvatarSuccess";
        public const string StoreCards = "Store-Cards";
        /// <summary>
        /// Expanded with the pack's Value; for example, 3 gives "Store-Cards-3PackSuccess".
        /// LogInGameItemPurchaseSuccess also uses the expanded text as a first-purchase key part.
        /// </summary>
        public const string StoreCardsPackSuccessFormat = "Store-Cards-{0}PackSuccess";
        public const string StoreCoins = "Store-Coins";
        /// <summary>
        /// Expanded with the coin amount; for example, 500 gives "Store-Coins500-Success".
        /// </summary>
        public const string StoreCoinsSuccessFormat = "Store-Coins{0}-Success";
        public const string StoreJade = "Store-Jade";
        /// <summary>
        /// Expanded with the jade amount; for example, 100 gives "Store-Jade100-Success". The
        /// expanded text is also the first-purchase marker that LogInAppPurchase stores.
        /// </summary>
        public const string StoreJadeSuccessFormat = "Store-Jade{0}-Success";
        public const string StoreTaunts = "Store-Taunts";
        public const string StoreTauntsSuccess = "Store-Taunts-Success";
        public const string StoreTauntsTap = "Store-Taunts-Tap";
        public const string StorePurchaseFailed = "Store-Purchase-Failed";
        public const string StoreSpecialOfferTap = "Store-SpecialOfferTap";
        public const string StoreSpecificOfferTap = "Store-SpecificOfferTap";
        public const string StoreSpecificOfferCanceled = "Store-SpecialOfferCancelled";
        /// <summary>
        /// Has the same text as the literal LogInAppPurchase logs for offers. That literal does not
        /// follow a change to this value.
        /// </summary>
        public const string StoreSpecificOfferPurchased = "Store-SpecialOfferPurchased";

        // profile events
        public const string PlayerLevelFormat = "PlayerLevel{0}";
        public const string PlayerLevelledUp = "PlayerLevelledUp";

        public const string TutorialControlsPopUp = "Tutorial-Controls-PopUp";
        public const string TutorialControlsPopUpClose = "Tutorial-Controls-PopUp-Close";
        public const string TutorialControlsPopUpNext = "Tutorial-Controls-PopUp-Next";
        public const string TutorialPowersPopUp = "Tutorial-Powers-PopUp";
        public const string TutorialPowersPopUpClose = "Tutorial-Powers-PopUp-Close";
        public const string TutorialPowersPopUpNext = "Tutorial-Powers-PopUp-Next";
        public const string TutorialInit = "Tutorial-Init";
        public const string TutorialPaused = "Tutorial-Paused";
        public const string TutorialPauseRetry = "Tutorial-Pause-Retry";
        public const string TutorialPauseQuit = "Tutorial-Pause-Quit";
        public const string TutorialPauseResume = "Tutorial-Pause-Resume";
        public const string TutorialCompleted = "Tutorial-Completed";

        public const string MultiplayerUnlockedPopUp = "MultiplayerUnlockedPopUp";
        public const string MultiplayerUnlockedRaceNow = "MultiplayerUnlockedRaceNow";

        public const string WelcomeScreenShown = "WelcomeScreen-Shown";
        public const string WelcomeScreenExistingUserTap = "WelcomeScreen-ExistingUserTap";
        public const string WelcomeScreenExistingUserBackTap = "WelcomeScreen-ExistingUser-BackTap";
        public const string WelcomeScreenExistingUserLoginTap = "WelcomeScreen-ExistingUser-LoginTap";
        public const string WelcomeScreenExistingUserFacebookTap = "WelcomeScreen-ExistingUser-FBTap";
        public const string WelcomeScreenExistingUserGameCenterTap = "WelcomeScreen-ExistingUser-GCTap";
        public const string WelcomeScreenExistingUserLoginPopup = "WelcomeScreen-ExistingUser-LoginPopup";
        public const string WelcomeScreenNewUserTap = "WelcomeScreen-NewUserTap";

        public const string RegisterScreenShown = "Register-ScreenShown";
        public const string RegisterDoneTap = "Register-DoneTap";
        public const string RegisterNameConfirmPopupShown = "RegisterNameConfirmPopupShown";
        public const string RegisterNamePopupOK = "RegisterNamePopupOK";
        public const string RegisterNamePopupCancel = "RegisterNamePopupCancel";
        public const string RegisterGetUnameTap = "Register-GetUnameTap";
        public const string RegisterRegisterTap = "Register-RegisterTap";
        public const string RegisterSuccessfullyRegistered = "Register-Successful";

        public const string InsufficientCoinsPopupShown = "Insufficient-CoinsPopup-Shown";
        public const string InsufficientCoinsPopupOkTapped = "Insufficient-CoinsPopup-Ok-Tapped";
        public const string InsufficientCoinsPopupCloseTapped = "Insufficient-CoinsPopup-Cancel-Tapped";
        public const string InsufficientJadePopupShown = "Insufficient-JadePopup-Shown";
        public const string InsufficientJadePopupOkTapped = "Insufficient-JadePopup-Ok-Tapped";
        public const string InsufficientJadePopupCancelTapped = "Insufficient-JadePopup-Cancel-Tapped";

        public const string NewStuffPopupShown = "NewStuff-PopupShown";

        public const string FirstTimeScreenShown = "FirstTime-ScreenShown";
        public const string FirstTimeStartRaceTap = "FirstTime-StartRaceTap";
        public const string FirstTimeStartTrainingTap = "FirstTime-StartTrainingTap";
        public const string FirstTimeStartTrainingLobbyBack = "FirstTime-StartTraining-LobbyBack";
        public const string TutorialRaceOnlineTap = "Tutorial-RaceOnlineTap";

        public const string RateUsFbTap = "RateUs-FbTap";
        public const string RateUsTwitterTap = "RateUs-TwitterTap";
        public const string RateUsSMSTap = "RateUs-SMSTap";
        public const string RateUsEmailTap = "RateUs-EmailTap";
        public const string RateUsLoveGameTap = "RateUs-LoveGameTap";
        public const string RateUsCloseTap = "RateUs-CloseTap";

        // friend race events
        public const string FriendRaceLobbyShown = "FriendRace-LobbyShown";
        public const string FriendRaceHostLeft = "FriendRace-HostLeft";
        public const string FriendRaceLobbyBackTap = "FriendRace-LobbyBackTap";
        public const string FriendRaceLobbyRaceTap = "FriendRace-LobbyRaceTap";

        // lobby taunt events
        public const string LobbyTauntGreet = "Lobby-TauntGreet";
        public const string LobbyTauntFarewell = "Lobby-TauntFarewellt";
        public const string LobbyTauntBrag = "Lobby-TauntBrag";
        public const string LobbyTauntInsult = "Lobby-TauntInsult";

        // podium taunt events
        public const string PodiumTauntGreet = "Podium-TauntGreet";
        public const string PodiumTauntFarewell = "Podium-TauntFarewellt";
        public const string PodiumTauntBrag = "Podium-TauntBrag";
        public const string PodiumTauntInsult = "Podium-TauntInsult";
        public const string PodiumLeagueMore = "Podium-LeagueMore";

        // race screen

        public const string RaceTypePracticeTap = "RaceType-PracticeTap";
        public const string RaceTypeQuickTap = "RaceType-QuickTap";
        public const string RaceTypeFriendsTap = "RaceType-FriendsTap";

        //race events 
        public const string RaceFinish = "RaceFinish";
        public const string RaceFinishFriends = "RaceFinish-Friends";
        public const string RaceFinishQuick = "RaceFinish-Quick";
        public const string RaceFinishPractice = "RaceFinish-Practice";

        // daily rewards
        public const string DailyRewardCollectTap = "DailyReward-CollectTap";
        public const string DailyRewardsD20Tap = "DailyRewards-D20Tap";
        public const string DailyRewardsD20Claimed = "DailyRewards-D20Claimed";
        public const string DailyRewardsD20Purchased = "DailyRewards-D20Purchased";
        public const string DailyRewardDoneTap = "DailyReward-DoneTap";

        public const string RateUsPopupShown = "RateUsPopupShown";
        public const string RateUsPopupRateBtnTap = "RateUsPopup-RateBtnTap";  
        public const string CardsPurchaseSuccess = "CardsPurchaseSuccess";
        public const string AvatarPurchaseSuccess = "AvatarPurchaseSuccess";
        public const string CardsDollarPurchaseSuccess = "CardsDollarPurchaseSuccess";
        public const string TauntsPurchaseSuccess = "TauntsPurchaseSuccess";
        public const string OffersPurchaseSucces = "OffersPurchaseSucces";
        public const string PurchasesMadeSuccess = "PurchasesMadeSuccess";

        // Achievements 
        public const string AchievementUnlockedLevel1 = "AchievementUnlockedLevel1";
        public const string AchievementUnlockedLevel2 = "AchievementUnlockedLevel2";
        public const string AchievementUnlockedLevel3 = "AchievementUnlockedLevel3";

        // new events 
        public const string UpdateNotesShown = "UpdateNotesShown";

        public const string FriendInviteSent = "FriendInviteSent";
        public const string FriendRequstAccepted = "FriendRequstAccepted";
        public const string FriendRequstDeclined = "FriendRequstDeclined";

    }

    /// <summary>
    /// Short codes sent as parameter keys, several of them paired with a longer name on the same
    /// line. GetParameterValue switches on these codes, so the values used in its cases must stay
    /// distinct for the switch to compile.
    /// </summary>
    public class Parameters
    {
        #region Standard Parameters

        public const string BoosterCards = "BC", BoosterCardsFullName = "Booster-Cards";
        public const string CoinsCount = "CC", CoinsCountFullName = "Coin-Count";
        public const string CardCount = "BCC", CardCountFullName = "Card-Count";
        public const string CoinsSpent = "CS", CoinsSpentFullName = "Coins-Spent";
        public const string DeviceId = "DI", DeviceIdFullName = "Device-Id";
        public const string DaysSinceInstalled = "DS", DaysSinceInstalledFullName = "Days-Since";
        public const string CurrentEquippedPower = "Power", CurrentEquippedPowerFullName = "Power";
        public const string JadeCount = "JC", JadeCountFullName = "Jade-Count";
        public const string JadeSpent = "JS", JadeSpentFullName = "Jade-Spent";
        public const string League = "LE", LeagueFullName = "League";
        public const string RankInLeague = "LR", RankInLeagueFullName = "Rank-In-League";
        public const string LevelNumber = "LN", LevelNumberFullName = "Level-Number";
        public const string MedalCount = "MC", MedalCountFullName = "Medal-Count";
        public const string TotalDollarPurchasesMade = "IAP", TotalDollarPurchasesMadeFullName = "Total-Dollar-Purchase-Count";
        public const string TotalDollarsSpent = "IAV", TotalDollarsSpentFullName = "Total-Dollars-Spent";
        public const string PlayerDeaths = "PD", PlayerDeathsFullName = "Player-Deaths";
        /// <summary>
        /// Its value "PP" is also exactly what GetParameterValue returns for this code.
        /// </summary>
        public const string PlayerProfile = "PP", PlayerProfileFullName = "Player-Profile";
        public const string RacesLost = "RL", RacesLostFullName = "Races-Lost";
        public const string RacesPlayed = "RP", RacesPlayedFullName = "Races-Played";
        public const string RacesWon = "RW", RacesWonFullName = "Races-Won";
        public const string TrophyCount = "TC", TrophyCountFullName = "Trophy-Count";
        public const string XPValue = "XP", XPValueFullName = "Experience-Value";
        public const string Times = "Times", TimesFullName = "Times";
        public const string Username = "Uname", UsernameFullName = "UserName";
        public const string DeviceModel = "DM", DeviceModelFullName = "DeviceModel";
        public const string VIA = "VIA", VIAFullName = "VIA";
        /// <summary>
        /// The code "Race" carries the per-session summary built by SessionEnded. GetParameterValue
        /// has no case for it, so it would report "0" if left unsupplied.
        /// </summary>
        public const string RacesPlayedInSession = "Race", RacesPlayedInSessionFullName = "RacesPlayed";

        #endregion

        #region Custom Parameters

        public const string CardsEquippedForRace_Custom = "BCE", CardsEquippedForRace_CustomFullName = "Cards-Equipped-B4-Race";
        public const string AvatarColor_Custom = "AC", AvatarColor_CustomFullName = "Avatar-Color";
        public const string AvatarEquipped_Custom = "AE", AvatarEquipped_CustomFullName = "Avatar-Equipped";
        public const string AvatarPurchased_Custom = "AP", AvatarPurchased_CustomFullName = "Purchsed-Avatar";
        public const string PositionInRace_Custom = "Pos", PositionInRace_CustomFullName = "Position";
        public const string NoOfPlayers_Custom = "NP", NoOfPlayers_CustomFullName = "Number-of-Players";
        public const string TauntId_Custom = "Uid", TauntId_CustomFullName = "Taunt-Id";
        public const string PurchaseMadeFor_Custom = "FR", PurchaseMadeFor_CustomFullName = "For";
        public const string CurrentPositionInRace_Custom = "CurrPos", CurrentPositionInRace_CustomFullName = "Current-Position";
        public const string StartPositionInRace_Custom = "StartPos", StartPositionInRace_CustomFullName = "Start-Position";
        public const string Cost_Custom = "Cost", Cost_CustomFullName = "Cost";
        /// <summary>
        /// The value "Exit" matches the literal listed for Race-Lobby-Exit in EventParameters.
        /// </summary>
        public const string ExitFrom_Custom = "Exit", ExitFrom_CustomFullName = "Exit";
        /// <summary>
        /// The HomeTimeLimited lists in EventParameters use the long name "Offer-Id" itself as a
        /// key, so those events carry it separately from "OF".
        /// </summary>
        public const string OfferId_Custom = "OF", OfferId_CustomFullName = "Offer-Id";
        public const string Type_Custom = "Type", Type_CustomFullName = "Type";
        /// <summary>
        /// Most codes declared below without a long name are listed in ParametersFullForms mapped
        /// to themselves. HasFriends and MissionId_Custom are not listed, and LogLocalyticsEvent
        /// keeps their short keys.
        /// </summary>
        public const string TimeInRace_Custom = "Time";
        public const string Tries_Custom = "Tries";
        public const string Reason_Custom = "Reason";
        public const string RoomId_Custom = "RoomId";
        public const string FriendInviteOnline_Custom = "InvtOn";
        public const string FriendInviteOffline_Custom = "InvtOff";
        public const string FriendJoinedOnline_Custom = "JoinOn";
        public const string FriendJoinedOffline_Custom = "JoinOff";
        public const string GameServerPing = "pg";
        public const string FriendsOnline = "FrndsOn";
        public const string FriendsOffline = "FrndsOff";
        public const string HasFriends = "HasFriends";
        /// <summary>
        /// Filled by GetParameterValue as "True" or "False".
        /// </summary>
        public const string IsResultMismatch = "MM";
        public const string StreakDays = "SD", StreakDaysFullName = "StreakDays";
        public const string DailyReward = "DR", DailyRewardFullName = "DailyReward";
        public const string CostumesOwned = "COS";
        public const string Size_Custom = "SIZE";
        public const string HighestLeagueAchieved = "HLA", HighestLeagueAchievedFullName = "HigestLeague";
        public const string GameElementID = "GE";
        public const string TotalMissionCompleted = "TM";
        public const string TotalAchievementsCompleted = "TA";
        public const string LeagueCoins = "LC", LeagueCoinsFullName = "LeagueCoins";
        public const string LeagueJade = "LJ", LeagueJadeFullName = "LeagueJade";
        public const string VideoAdsCount = "AdC", VideoAdsCountFullName = "VideoAdCount";
        public const string MissionId_Custom = "Mission";
        public const string AchievementCompleted = "AID";
        public const string MapName = "MP";
        public const string WeatherType = "WT";
        public const string Friends = "Friends";
        public const string RewardType_Custom = "RewardType";
        public const string RewardValue_Custom = "RewardValue";

        #endregion

        /// <summary>
        /// Maps each short code to its long name for LogLocalyticsEvent to rename keys. Entries are
        /// added with Add when Parameters is first used, so listing the same code twice would throw
        /// at that point. Codes missing from this map are passed on under their short form.
        /// </summary>
        public static Dictionary<string, string> ParametersFullForms = new Dictionary<string, string>() {
                                {BoosterCards, BoosterCardsFullName},
                                {CoinsCount, CoinsCountFullName},
                                {CardCount, CardCountFullName},
                                {CoinsSpent, CoinsSpentFullName},
                                {DeviceId, DeviceIdFullName},
                                {DaysSinceInstalled, DaysSinceInstalledFullName},
                                {JadeCount, JadeCountFullName},
                                {JadeSpent, JadeSpentFullName},
                                {League, LeagueFullName},
                                {RankInLeague, RankInLeagueFullName},
                                {LevelNumber, LevelNumberFullName},
                                {MedalCount, MedalCountFullName},
                                {TotalDollarPurchasesMade, TotalDollarPurchasesMadeFullName},
                                {TotalDollarsSpent, TotalDollarsSpentFullName},
                                {PlayerDeaths, PlayerDeathsFullName},
                                {PlayerProfile, PlayerProfileFullName},
                                {RacesLost, RacesLostFullName},
                                {RacesPlayed, RacesPlayedFullName},
                                {RacesWon, RacesWonFullName},
                                {TrophyCount, TrophyCountFullName},
                                {XPValue, XPValueFullName},
                                {Times, TimesFullName},
                                {Username, UsernameFullName},
                                {DeviceModel, DeviceModelFullName},
                                {VIA, VIAFullName},
                                {RacesPlayedInSession, RacesPlayedInSessionFullName},
                                {CardsEquippedForRace_Custom, CardsEquippedForRace_CustomFullName},
                                {AvatarColor_Custom, AvatarColor_CustomFullName},
                                {AvatarEquipped_Custom, AvatarEquipped_CustomFullName},
                                {AvatarPurchased_Custom, AvatarPurchased_CustomFullName},
                                {PositionInRace_Custom, PositionInRace_CustomFullName},
                                {NoOfPlayers_Custom, NoOfPlayers_CustomFullName},
                                {TauntId_Custom, TauntId_CustomFullName},
                                {PurchaseMadeFor_Custom, PurchaseMadeFor_CustomFullName},
                                {CurrentPositionInRace_Custom, CurrentPositionInRace_CustomFullName},
                                {StartPositionInRace_Custom, StartPositionInRace_CustomFullName},       
                                {CurrentEquippedPower, CurrentEquippedPowerFullName},     
                                {Cost_Custom, Cost_CustomFullName}, 
                                {ExitFrom_Custom, ExitFrom_CustomFullName}, 
                                {OfferId_Custom, OfferId_CustomFullName}, 
                                {Type_Custom, Type_CustomFullName}, 
                                {TimeInRace_Custom, TimeInRace_Custom},
                                {Tries_Custom, Tries_Custom},      
                                {Reason_Custom, Reason_Custom},   
                                {GameServerPing, GameServerPing},     
                                {RoomId_Custom, RoomId_Custom},    
                                {FriendsOnline, FriendsOnline},
                                {FriendsOffline, FriendsOffline},
                                {FriendInviteOnline_Custom, FriendInviteOnline_Custom},
                                {FriendInviteOffline_Custom, FriendInviteOffline_Custom},
                                {FriendJoinedOnline_Custom, FriendJoinedOnline_Custom},
                                {FriendJoinedOffline_Custom, FriendJoinedOffline_Custom},
                                {IsResultMismatch, IsResultMismatch},
                                {StreakDays, StreakDaysFullName},
                                {DailyReward, DailyRewardFullName},     
                                {CostumesOwned, CostumesOwned},     
                                {Size_Custom, Size_Custom},
                                {HighestLeagueAchieved, HighestLeagueAchievedFullName},
                                {TotalMissionCompleted, TotalMissionCompleted},    
                                {TotalAchievementsCompleted, TotalAchievementsCompleted},
                                {LeagueCoins, LeagueCoinsFullName},
                                {LeagueJade, LeagueJadeFullName},
                                {VideoAdsCount, VideoAdsCountFullName},
                                {RewardType_Custom, RewardType_Custom},
                                {RewardValue_Custom, RewardValue_Custom},
                                {GameElementID, GameElementID},
                                {AchievementCompleted, AchievementCompleted},                          
                                {MapName, MapName},
                                {WeatherType, WeatherType},
                                {Friends, Friends}
                            };
    }
}
