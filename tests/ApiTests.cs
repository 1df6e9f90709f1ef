/*
 * Drives the running game against a game server through TestGame, checking session takeover, a
 * refused coin purchase and the error path for a server that cannot be reached. Each test signs up
 * a fresh user name, starts the game as that player, fires API calls with callbacks that set local
 * variables, and polls with TestGame.RunUntil until those variables are set.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class ApiTests
{
	/// <summary>
	/// Gives names such as "ut" plus eight hex digits from a new GUID, so each run registers a user
	/// not seen before.
	/// </summary>
	static string NewName() { return "ut" + Guid.NewGuid().ToString("N").Substring(0, 8); }

	[Fact]
	public void AnotherDevicesSessionDisconnectsThisOneUntilItLogsInAgain()
	{
		string name = NewName();
		TestGame.StartRegistered(name);
		string first = NinjumpAPI.SessionId;
		bool taken = false;
		// Opens a second session for the same name as another device; taken turns true only when
		// the reply carries a session_id.
		NinjumpDashAPIClient.SessionCreate(name, "another-device", "android", "1.0", r => taken = r.Result.ContainsKey("session_id"));
		Assert.True(TestGame.RunUntil(() => taken));
		// The next call made with the first session is expected to end in the DISCONNECTED alert
		// and an invalid session.
		NinjumpAPI.GetPlayer(null);
		Assert.True(TestGame.RunUntil(() => EtceteraAndroid.CurrentAlert?[0] == Messeges.DISCONNECTED));
		Assert.False(NinjumpAPI.IsSessionValid);
		// Answering the alert with Connect must log the player in again under a new session id and
		// return to MainMenu.
		GameHost.Execute("alert " + Messeges.Connect);
		Assert.True(TestGame.RunUntil(() => NinjumpAPI.IsSessionValid && Application.loadedLevelName == "MainMenu"));
		Assert.NotEqual(first, NinjumpAPI.SessionId);
		Assert.Equal(name, NinjumpAPI.Player.Username);
	}

	[Fact]
	public void APurchaseBeyondTheCoinsIsRefusedAndSpendsNothing()
	{
		TestGame.StartRegistered(NewName());
		int cards = NinjumpAPI.Player.Cards.TotalCardCount;
		// A new player holds 500 coins, and IGR-003 takes all of them, so the card pack afterwards
		// must be refused.
		Assert.Equal(500, PlayerProfile.Coins);
		bool? bought = null;
		NinjumpAPI.PurchaseItem("IGR-003", "coin", (ok, msg) => bought = ok);
		Assert.True(TestGame.RunUntil(() => bought != null) && bought.Value);
		Assert.Contains("IGR-003", NinjumpAPI.Player.UnlockedContent);
		Assert.Equal(0, PlayerProfile.Coins);
		string refusal = null;
		NinjumpAPI.PurchaseCards(Store.PackOf3Cards, "coin", (ok, ids, msg) => refusal = ok ? "bought" : msg);
		Assert.True(TestGame.RunUntil(() => refusal != null));
		Assert.Equal("Not enough coins.", refusal);
		// Coins and card count are checked together as one tuple: still 0 coins and the card total
		// from before.
		Assert.Equal((0, cards), (PlayerProfile.Coins, NinjumpAPI.Player.Cards.TotalCardCount));
	}

	[Fact]
	public void AnUnreachableServerGivesAnErrorResponse()
	{
		string url = Environment.GetEnvironmentVariable("GAME_API_URL");
		// Port 0 lets the system pick a free port; stopping the listener at once leaves an address
		// where nothing answers.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
		listener.Stop();
		EngineHost.Reset();
		try
		{
			APIResponse response = null;
			string status = null;
			NinjumpDashAPIClient.StatusPing(r => response = r);
			NinjumpAPI.Status((ok, msg) => status = ok + " " + msg);
			Assert.True(TestGame.RunUntil(() => response != null && status != null));
			Assert.True(response.IsError);
			Assert.False(string.IsNullOrEmpty(response.Message));
			Assert.Null(response.Result);
			// The bool prints as "False", followed by the game's connection message.
			Assert.Equal("False We could not connect to the server. Please check your connection.", status);
		}
		finally
		{
			// Puts back the earlier value, or removes the variable if it was null, so later tests
			// reach the usual server.
			Environment.SetEnvironmentVariable("GAME_API_URL", url);
			EngineHost.Reset();
		}
	}
}
