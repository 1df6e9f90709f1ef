/*
 * These tests check the game's core pieces. BaseModel getters convert the value types that JSON
 * parsing yields. Model collections parse, sort and write back into their dictionary. Events
 * logged through AppEvents are read back from the SQLite file with SqliteCommand. A scene load run
 * by EngineHost drops Messenger listeners, except those of messages marked permanent. The scene
 * test saves EngineHost.SceneBuilder at its start and restores it at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using June.iOS;
using SimpleJson;
using UnityEngine;
using Xunit;

public class CoreTests
{
	[Fact]
	public void BaseModelConvertsWhatJsonGives()
	{
		// Values take the types JSON gives: long for whole numbers, double for fractions, and
		// strings for numbers or booleans written as text.
		var m = new BaseModel(new Dictionary<string, object> { ["l"] = 1700000000000L, ["w"] = 3.0, ["d"] = 2.5, ["s"] = "12", ["one"] = 1L, ["t"] = "True", ["f"] = "false", ["list"] = new JsonArray { "a", 2L, 1.5 } });
		// GetInt truncates the double 3.0 to 3 and parses "12". GetFloat widens the long 1 to 1f.
		Assert.Equal((1700000000000L, 3, 12, 2.5f, 1f), (m.GetLong("l"), m.GetInt("w"), m.GetInt("s"), m.GetFloat("d"), m.GetFloat("one")));
		// GetBool treats the long 1 as true and parses both "True" and "false".
		Assert.True(m.GetBool("one") && m.GetBool("t") && !m.GetBool("f"));
		// GetString does not convert a non-string value. GetAsString does, giving "1" and "2.5".
		Assert.Null(m.GetString("one"));
		Assert.Equal(new[] { "1", "2.5" }, new[] { m.GetAsString("one"), m.GetAsString("d") });
		Assert.Equal(new[] { "a", "2", "1.5" }, m.GetStringList("list"));
		// A missing key yields null, 0 or false rather than throwing.
		Assert.True(m.GetString("x") == null && m.GetAsString("x") == null && m.GetInt("x") == 0 && m.GetFloat("x") == 0 && !m.GetBool("x") && m.GetStringList("x") == null);
	}

	[Fact]
	public void CollectionsBuildSortAndAddToTheirArray()
	{
		var reward = new Dictionary<string, object> { ["tp"] = "coin", ["ge"] = "IGC-000", ["qt"] = 5L };
		// Only the dictionary item becomes a RewardItem; the long and the string are skipped.
		var mission = new DailyMission(new Dictionary<string, object> { ["rwd"] = new JsonArray { reward, 7L, "x" } });
		Assert.Equal("IGC-000", Assert.Single(mission.Rewards).GameElementId);
		var doc = new Dictionary<string, object>();
		var empty = new DailyMission(doc);
		Assert.Empty(empty.Rewards);
		// UpdateReward writes into doc itself, so a second DailyMission built on the same
		// dictionary already holds the reward.
		empty.UpdateReward(new RewardItem(reward));
		Assert.Equal(5, Assert.Single(empty.Rewards).Quantity);
		Assert.Single(new DailyMission(doc).Rewards);
		var cal = new JsonArray();
		foreach (long day in new[] { 3L, 1L, 2L }) cal.Add(new Dictionary<string, object> { ["day"] = day });
		// Calendar is ordered by Day, whatever the order in the array.
		Assert.Equal(new[] { 1, 2, 3 }, new DailyReward(new Dictionary<string, object> { ["cal"] = cal }).Calendar.Select(d => d.Day));
	}

	[Fact]
	public void EventsRoundTripThroughSqlite()
	{
		TestGame.Start();
		Database.MigrateSchemaToLatest();
		// The apostrophe shows that text with a quote character is stored and read back unchanged.
		AppEvents.LogEvent("CoinPurchase", "O'Neil's pack");
		AppEvents.LogEvent("Start");
		using (var db = new SqliteDatabase("game.db"))
		{
			DataTable rows = new SqliteCommand("SELECT event_type, event_data, player_coins, timestamp, time_in_game FROM events ORDER BY id", db).ExecuteReader();
			Assert.Equal(2, rows.Rows.Count);
			Assert.Equal("O'Neil's pack", rows[0]["event_data"]);
			// player_coins holds the coin balance at the moment of logging.
			Assert.Equal((long)PlayerProfile.Coins, rows[0]["player_coins"]);
			Assert.True(rows[0]["timestamp"] != null && rows[0]["time_in_game"] != null);
			Assert.Equal("Start", rows[1]["event_type"]);
			// An event logged without data stores null.
			Assert.Null(rows[1]["event_data"]);
			Assert.Equal(2L, new SqliteCommand("SELECT COUNT(*) FROM events", db).ExecuteScalar());
			// COUNT comes back as a long, and a query with no rows gives null.
			Assert.Null(new SqliteCommand("SELECT 1 FROM events WHERE 0", db).ExecuteScalar());
		}
		Assert.Throws<SqliteException>(() => Database.ExecuteNonQuery("INSERT INTO nowhere VALUES (1)"));
		Database.Delete();
		Assert.False(File.Exists(Path.Combine(TestGame.DataDir, "game.db")));
		// Delete removes the database file. Migrating again recreates an empty events table, so
		// the DELETE affects 0 rows.
		Database.MigrateSchemaToLatest();
		Assert.Equal(0, Database.ExecuteNonQuery("DELETE FROM events"));
	}

	class Listener : MonoBehaviour
	{
		/// <summary>
		/// Static, so it counts calls across every Listener instance.
		/// </summary>
		public static int Heard;
		/// <summary>
		/// Subscribes in Awake, so each scene the test builder makes adds one handler.
		/// </summary>
		void Awake() { Messenger.AddListener("ut_scene", Hear); }
		void Hear() { Heard++; }
	}

	[Fact]
	public void SceneLoadDropsTheListenersOfTheSceneLeft()
	{
		Func<string, bool> builder = EngineHost.SceneBuilder;
		int lambda = 0, kept = 0;
		Action permanent = () => kept++;
		EngineHost.Reset();
		EngineHost.SceneBuilder = name => { new GameObject(name).AddComponent<Listener>(); return true; };
		new GameObject("Messenger").AddComponent<MessengerHelper>();
		Messenger.MarkAsPermanent("ut_permanent");
		Messenger.AddListener("ut_permanent", permanent);
		Application.LoadLevel("A");
		// The load takes effect on the next frame. The builder then creates scene A's Listener.
		EngineHost.RunFrame();
		Messenger.AddListener("ut_scene", () => lambda++);
		Messenger.Broadcast("ut_scene");
		Assert.Equal((1, 1), (Listener.Heard, lambda));
		Application.LoadLevel("B");
		EngineHost.RunFrame();
		Assert.Equal("B", Application.loadedLevelName);
		Messenger.Broadcast("ut_scene");
		Messenger.Broadcast("ut_permanent");
		// After B loads, scene A's Listener and lambda are gone. B's own Listener raises Heard
		// from 1 to 2, lambda stays at 1, and the permanent listener fires once.
		Assert.Equal((2, 1, 1), (Listener.Heard, lambda, kept));
		// Teardown leaves no listeners or scene state for later tests.
		Messenger.RemoveListener("ut_permanent", permanent);
		EngineHost.Reset();
		Messenger.Cleanup();
		EngineHost.SceneBuilder = builder;
	}
}
