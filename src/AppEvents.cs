/*
 * Writes rows into a table named events by building INSERT text with string.Format and passing it
 * to Database.ExecuteNonQuery. Every insert fills the same seven player columns from
 * PlayerProfile, PlayerLevelManager and GameManager at the moment of the call. It then adds the
 * event type, and the two-argument overload also adds the event data. String values go through
 * Escape and are placed inside single quotes, while numeric values are written unquoted.
 */
using System;
using UnityEngine;

public class AppEvents
{
    public static class COLUMNS
    {
        public static readonly string id = "id";
        public static readonly string timestamp = "timestamp";
        public static readonly string event_type = "event_type";
        public static readonly string event_data = "event_data";
        public static readonly string player_character = "player_character";
        public static readonly string player_name = "player_name";
        public static readonly string player_trophies = "player_trophies";
        public static readonly string player_coins = "player_coins";
        public static readonly string player_gems = "player_gems";
        public static readonly string time_in_game = "time_in_game";
        public static readonly string current_level_number = "current_level_number";
        
    }

    private static readonly string TABLE_NAME = "events";
    
    /// <summary>
    /// The column order here must match the value order in INSERT_STMT_STD_COLUMN_VALUES, because
    /// both are spliced positionally into one INSERT; time_in_game comes last, after
    /// current_level_number.
    /// </summary>
    private static string INSERT_STMT_STD_COLUMNS {
        get {
            return string.Format(
                "{0},{1},{2},{3},{4},{5},{6}",
                COLUMNS.player_character,
                COLUMNS.player_name,
                COLUMNS.player_trophies,
                COLUMNS.player_coins,
                COLUMNS.player_gems,
                COLUMNS.current_level_number,
                COLUMNS.time_in_game
            );
        }
    }
    /// <summary>
    /// Rebuilt on each access, so the values reflect player state at logging time. Only the first
    /// two values are quoted, and PlayerProfile.Medals fills player_gems. The last value is whole
    /// seconds since GameManager.LAST_ON_FOCUS_TIMESTAMP; for example, 90.6 seconds becomes 91
    /// because Convert.ToInt64 rounds.
    /// </summary>
    private static string INSERT_STMT_STD_COLUMN_VALUES
    {
        get
        {
            return string.Format(
                "'{0}','{1}',{2},{3},{4},{5},{6}",
                Escape(PlayerProfile.CurrentCharacterName),
                Escape(PlayerProfile.PlayerName),
                PlayerProfile.Trophies,
                PlayerProfile.Coins,
                PlayerProfile.Medals,
                PlayerLevelManager.CurrentPlayerLevel.Level,
                Convert.ToInt64((DateTime.Now - GameManager.LAST_ON_FOCUS_TIMESTAMP).TotalSeconds)

            );
        }
    }

    /// <summary>
    /// Doubles each single quote so that it's becomes it''s and stays inside its SQL string
    /// literal; a null object converts to an empty string.
    /// </summary>
    private static string Escape(object value)
    {
        string text = Convert.ToString(value);
        return text.Replace("'", "''");
    }

    /// <summary>
    /// Produces INSERT INTO events (seven standard columns,event_type) VALUES (seven values,'type')
    /// and leaves event_data unset.
    /// </summary>
    public static void LogEvent(string eventType)
    {
        Database.ExecuteNonQuery(string.Format(
                "INSERT INTO {0} ({1},{2}) VALUES ({3},'{4}')",
                AppEvents.TABLE_NAME,
                AppEvents.INSERT_STMT_STD_COLUMNS,
                AppEvents.COLUMNS.event_type,
                AppEvents.INSERT_STMT_STD_COLUMN_VALUES,
                Escape(eventType)
            )
        );
    }

    public static void LogEvent(string eventType, string eventData)
    {
        Database.ExecuteNonQuery(string.Format(
                "INSERT INTO {0} ({1},{2},{3}) VALUES ({4},'{5}','{6}')",
                AppEvents.TABLE_NAME,
                AppEvents.INSERT_STMT_STD_COLUMNS,
                AppEvents.COLUMNS.event_type,
                AppEvents.COLUMNS.event_data,
                AppEvents.INSERT_STMT_STD_COLUMN_VALUES,
                Escape(eventType),
                Escape(eventData)
            )
        );
    }
}
