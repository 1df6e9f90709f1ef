using System.IO;
using June.iOS;
using UnityEngine;

/// <summary>
/// The game's local SQLite database (the "events" table that AppEvents writes).
/// </summary>
public static class Database
{
	private const string FILE_NAME = "game.db";

	/// <summary>
	/// Every statement is safe to run again, so migrating runs them all.
	/// </summary>
	private static readonly string[] SCHEMA =
	{
		"CREATE TABLE IF NOT EXISTS events (id INTEGER PRIMARY KEY AUTOINCREMENT, timestamp DATETIME DEFAULT CURRENT_TIMESTAMP, " +
		"event_type TEXT, event_data TEXT, player_character TEXT, player_name TEXT, player_trophies INTEGER, player_coins INTEGER, " +
		"player_gems INTEGER, time_in_game INTEGER, current_level_number INTEGER)"
	};

	private static SqliteDatabase _Database;

	private static SqliteDatabase Connection
	{
		get { return _Database ?? (_Database = new SqliteDatabase(FILE_NAME)); }
	}

	public static void MigrateSchemaToLatest()
	{
		foreach (string statement in SCHEMA)
		{
			Connection.ExecuteNonQuery(statement);
		}
	}

	public static int ExecuteNonQuery(string query)
	{
		return Connection.ExecuteNonQuery(query);
	}

	/// <summary>
	/// Closes the database and deletes its file.
	/// </summary>
	public static void Delete()
	{
		if (_Database != null)
		{
			_Database.Dispose();
			_Database = null;
		}
		File.Delete(Path.Combine(Application.persistentDataPath, FILE_NAME));
	}
}
