/*
 * Maps achievement property keys to numeric progress values and decides how a new value merges
 * with a stored one. GetValue reads a key's value from a finished race's GameStats or from global
 * player state. UpdatedValue then combines it with the stored value: keys in PropertyUpdateHandler
 * use their own rule, and other keys add the two numbers. Achievement.UpdateData calls GetValue
 * and then UpdatedValue for each condition property and stores the result.
 */
using UnityEngine;
using Schema = NinjumpDash.APISchemas;
using System.Linq;
using System.Collections.Generic;
using System;

public class AchievementStats
{
    #region consts
    public const string TotalDeaths = "total_deaths";
    public const string TotalQuickRaces = "total_quick_races";
    public const string TotalWonRaces = "total_won_races";
    public const string TotalWonFriendsRaces = "total_won_friends_races";
    public const string TotalWonQuickRaces = "total_won_quick_races";
    public const string TotalFriendsRaces = "total_friends_races";
    public const string TotalFriends = "total_friends";
    public const string TotalWonStreak = "total_won_streak";
    public const string TotalWonQuickStreak = "total_won_quick_streak";
    public const string TotalPowerUpsCollected = "total_powerup_collected";
    public const string TotalPowerUpsUsed = "total_powerup_used";
    public const string TotalCardsUsed = "total_cards_used";
    public const string TotalRacesWithCards = "total_races_cards";
    public const string TotalRacesWith3Cards = "total_races_3cards";
    public const string TotalTauntPurchased = "total_taunts_purchased";
    public const string TotalCostumesPurchased = "total_constumes_purchased";
    public const string FacebookConnected = "facebook_connected";
    public const string RaceWinAgainstDinosaur = "race_win_dinosaur";
    public const string RaceWinAgainstSamuraiTron = "race_win_samurai_tron";
    public const string PurchaseAllColorOfCharacter = "purchase_colors_character";
    public const string PurchaseAllNinjaColours = "purchased_all_ninja_colors";
    public const string ReachLevel = "level";
    public const string ReachLeague = "league";
    public const string TotalWaterFall = "total_water_fall";
    public const string TotalTrophies = "trophies";
    public const string VideoAds = "video_ads";


    /// <summary>
    /// Holds the same strings as the key constants; IsAchievementProperty checks membership here,
    /// so a new key is recognised only once listed here too.
    /// </summary>
    public static readonly string[] PROPERTIES = new string[] { "total_deaths", "total_quick_races", "total_won_races","total_won_friends_races","total_won_quick_races", "total_friends_races", "total_friends", "total_won_streak", "total_won_quick_streak", "total_powerup_collected", "total_powerup_used",  "total_cards_used", "total_races_cards", "total_races_3cards", "total_taunts_purchased", "total_constumes_purchased", "facebook_connected", "race_win_dinosaur", "race_win_samurai_tron", "purchase_colors_character", "purchased_all_ninja_colors","level","league","total_water_fall","trophies","video_ads" };
    /// <summary>
    /// Keys whose values do not come from race results; Achievement.IsRaceAchievement treats any
    /// key outside this list as race-driven.
    /// </summary>
    public static readonly string[] NOT_RACE_PROPERTIES = new string[] { "facebook_connected", "total_taunts_purchased", "total_constumes_purchased", "total_friends", "purchase_colors_character", "purchased_all_ninja_colors","video_ads","league" };

    #endregion

    #region Value Updaters
    /// <summary>
    /// A calculated 1 extends the stored streak by one, -1 leaves it unchanged, and any other value
    /// or a non-numeric input resets it to 0. For example, stored 3 becomes 4 after a win, stays 3
    /// for a race marked -1, and drops to 0 after a 0.
    /// </summary>
    private static object StreakCalculation(object calculated, object stored)
    {
        Debug.Log("[ACHIEVEMENTS] Streak Calculation,  calc:" + calculated + " stored:" + stored);
        if (calculated is float || calculated is double || calculated is int || calculated is long)
        {
            if (stored is float || stored is double || stored is int || stored is long)
            {
                // Both values are converted to float, so the streak comes back as a float even if
                // it was stored as an int.
                float currentValue = System.Convert.ToSingle(stored);
                float calc = System.Convert.ToSingle(calculated);
                if (calc == -1f) return currentValue; // do not reset, just keep the same value
                if (calc == 1f) return currentValue + 1;
            }
        }
        return 0f;

    }
    /// <summary>
    /// Used for absolute stats such as friend count, level or trophies, where the freshly computed
    /// value replaces the stored one.
    /// </summary>
    private static object UseCalculated(object calculated, object stored)
    {
        return calculated;
    }

    /// <summary>
    /// Keys listed here override the default additive merge; any key not listed is summed.
    /// </summary>
    public static Dictionary<string, Func<object, object, object>> PropertyUpdateHandler = new Dictionary<string, Func<object, object, object>>
    {
        { TotalWonStreak, StreakCalculation },
        { TotalWonQuickStreak, StreakCalculation },
        { FacebookConnected, UseCalculated },
        { TotalFriends, UseCalculated },
        { TotalTauntPurchased, UseCalculated },
        { TotalCostumesPurchased, UseCalculated },
        { PurchaseAllColorOfCharacter, UseCalculated },
        { PurchaseAllNinjaColours, UseCalculated },
        { AchievementStats.ReachLevel, UseCalculated },
        { AchievementStats.ReachLeague, UseCalculated },
        { AchievementStats.TotalTrophies, UseCalculated },
        { AchievementStats.VideoAds, UseCalculated }
    };

    public static bool IsAchievementProperty(string key)
    {
        return PROPERTIES.Contains(key);
    }

    /// <summary>
    /// Uses the handler registered for the key, if any. Otherwise, when both values are numeric, it
    /// returns their sum as a float, e.g. calculated 2 and stored 5 give 7f. If either value is
    /// non-numeric, such as null, the stored value is returned unchanged.
    /// </summary>
    public static object UpdatedValue(string key, object calculated, object stored)
    {
        if (PropertyUpdateHandler.ContainsKey(key) && PropertyUpdateHandler[key] != null)
        {
            return PropertyUpdateHandler[key](calculated, stored);
        }
        // default behaviour is to add the calculated to the old   
        if (calculated is long || calculated is int || calculated is float || calculated is double)
        {
            if (stored is long || stored is int || stored is float || stored is double)
            {
                float current = System.Convert.ToSingle(calculated);
                current += System.Convert.ToSingle(stored);
                return current;
            }
        }
        return stored;
    }

    /// <summary>
    /// Returns the key's value as a boxed float, and keys outside the switch give 0. Race keys give
    /// this race's contribution (1 or 0, or a count), while the other keys read current totals from
    /// player, friend, character, league or profile state.
    /// </summary>
    public static object GetValue(string key, GameStats raceStats)
    {
        float result = 0;
        // Keys are lowercased before matching, and all the constants are lowercase, so matching
        // ignores case.
        switch( key.ToLower() )
        {
            case TotalDeaths:
                result = raceStats.num_of_deaths;
                break;
            case TotalQuickRaces:
                result = (raceStats.is_multiplayer && !raceStats.is_friends_race) ? 1 : 0;
                break;
            case TotalWonRaces:
            // Shares the win test with TotalWonRaces; for the streak, a non-winning race gives 0,
            // which resets it.
            case TotalWonStreak:
                result = (raceStats.ending_pos == 1) ? 1 : 0;
                break;
            case TotalWonFriendsRaces:
                result = (raceStats.is_multiplayer && raceStats.is_friends_race && raceStats.PositionInRace == 1) ? 1 : 0;
                break;
            case TotalWonQuickStreak:
                // Friends races and single-player races give -1, which StreakCalculation treats as
                // keeping the streak, so only a lost quick race resets it and a won quick race
                // gives 1.
                if (raceStats.is_friends_race || !raceStats.is_multiplayer)
                {
                    result = -1;
                }
                else
                {
                    result = (raceStats.is_multiplayer && !raceStats.is_friends_race && raceStats.PositionInRace == 1) ? 1 : 0; 
                }
                break;
            case TotalWonQuickRaces:
                result = (raceStats.is_multiplayer && !raceStats.is_friends_race && raceStats.PositionInRace == 1) ? 1 : 0;
                
                break;
            case TotalFriendsRaces:
                result = (raceStats.is_multiplayer && raceStats.is_friends_race) ? 1 : 0;
                break;
                
            case TotalFriends:
                result = NinjumpAPI.Friends != null ? NinjumpAPI.Friends.Count : 0;
                break;
            case TotalPowerUpsCollected:
                result = raceStats.total_powers_collected;
                break;
            case TotalPowerUpsUsed:
                result = raceStats.total_powers_used;
                break;
            case TotalCardsUsed:
                result = raceStats.CountOfCardsUsedInRace;
                break;
            case TotalRacesWithCards:
                result = (raceStats.CountOfCardsUsedInRace > 0) ? 1 : 0;
                break;
            case TotalRacesWith3Cards:
                result = (raceStats.CountOfCardsUsedInRace == 3) ? 1 : 0;
                break;
            case TotalTauntPurchased:
                // Counts unlocked content of type "taunt", but only when the player and its taunt
                // list both exist.
                result = (NinjumpAPI.Player != null && NinjumpAPI.Player.Taunts != null) ? (float)GameElementManager.GetCountOfType(NinjumpAPI.Player.UnlockedContent, "taunt") : 0;
                break;
            case TotalCostumesPurchased:
                result = CharacterManager.PurchasedCharacters != null ? CharacterManager.PurchasedCharacters.Count : 0;
                break;
            case FacebookConnected:
                result = GameHubManager.Facebook.IsLoggedIn ? 1 : 0;
                break;
            case RaceWinAgainstDinosaur:
                result = (raceStats.ending_pos == 1 && raceStats.other_player_names.Contains("Dinosaur")) ? 1 : 0;
                break;
            case RaceWinAgainstSamuraiTron:
                result = (raceStats.ending_pos == 1 && raceStats.other_player_avatar.Contains("Samurai")) ? 1 : 0;
                break;
            case PurchaseAllColorOfCharacter:
                result = 0;
                // Counts purchased characters that have colours and whose every colour is
                // purchased or default; characters without colours are skipped.
                foreach(Character character in CharacterManager.PurchasedCharacters)
                {
                    if(character.HasColors)
                    {
                        if (character.Colors.All(cc => { return cc.IsPurchased || cc.IsDefault; }))
                        {
                            result++;
                        }
                    }
                }
                break;
            case PurchaseAllNinjaColours:
                result = 0;
                if (CharacterManager.Characters != null && CharacterManager.Characters.ContainsKey("Ninja Boy"))
                {
                    Character ninjaBoy = CharacterManager.Characters["Ninja Boy"];
                    if (ninjaBoy != null && ninjaBoy.HasColors)
                    {
                        // Unlike the per-character check, default colours are not excused here, so
                        // the result is 1 only if every colour of this character is purchased, and
                        // 0 otherwise.
                        if (ninjaBoy.Colors.All(cc => { return cc.IsPurchased; }))
                        {
                            result++;
                        }
                    }
                }
                break;
            case AchievementStats.ReachLevel:
                // The level comes from profile XP plus the XP earned in this race, so it reflects
                // the level reached after the race.
                result = PlayerLevelManager.GetPlayerLevelInfoByXP(PlayerProfile.XP + raceStats.xp_earned_in_race).Level;
                break;
            case AchievementStats.ReachLeague:
                // The league is stored as its index from LeagueType.LeagueIndex, or as 0 when
                // there is no league.
                result = NinjumpAPI.League != null ? Schema.LeagueType.LeagueIndex(NinjumpAPI.League.Type) : 0;
                break;
            case AchievementStats.TotalWaterFall:
                result = raceStats.fall_into_water;
                break;
            case AchievementStats.TotalTrophies:
                 result = NinjumpAPI.Player != null && NinjumpAPI.Player.PlayerStat != null ? NinjumpAPI.Player.PlayerStat.Trophies : 0;
                 break;
            case AchievementStats.VideoAds:
                result = System.Convert.ToSingle(PlayerProfile.VideoAdsWatched);
                break;
            default:
                break;
        }
        return result;
    }

    public AchievementStats()
    {
    }
    #endregion
}
