/*
 * Checks the game's outside services from a running game: refused Facebook, Google Play and Game
 * Center sign-ins, reminders and events around pause and resume, race analytics, push-token
 * registration, the rate prompt and the share channels. Most tests register a fresh player, tap
 * buttons by name and pump frames, then read recorded Flurry events, scheduled notifications or
 * text printed inside a TestGame.Printed call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fun;
using GameHub;
using UnityEngine;
using Xunit;

public class ServicesTests
{
	/// <summary>
	/// A unique name per call, so each test registers a player no earlier test has used.
	/// </summary>
	static string NewName() { return "sv" + Guid.NewGuid().ToString("N").Substring(0, 8); }

	[Fact]
	public void ARefusedSignInLeavesEachHubLoggedOutAndLinksNothing()
	{
		TestGame.StartRegistered(NewName());
		MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
		TestGame.Tap("m_SettingsButton");
		TestGame.Run(30);
		TestGame.Tap("m_FacebookButton");
		TestGame.Run(3);
		TestGame.Tap("m_GameCenterButton");
		TestGame.Run(3);
		GameHubState? gameCenter = null;
		// Game Center's Login is called directly, and the test waits for its callback before
		// checking any hub.
		GameHubManager.GameCenter.Login(state => gameCenter = state);
		Assert.True(TestGame.RunUntil(() => gameCenter != null));

		foreach (IGameHub hub in new[] { GameHubManager.Facebook, GameHubManager.GooglePlay, GameHubManager.GameCenter })
		{
			// Each of the three hubs must end Failed, logged out and with no player attached.
			Assert.Equal(GameHubState.Failed, hub.State);
			Assert.False(hub.IsLoggedIn);
			Assert.Null(hub.AssociatedPlayer);
		}
		Assert.Equal(Messeges.Facebook_Login, TestGame.Label("m_Label"));
		Assert.True(menu.m_FacebookButton.IsEnabled);
		Assert.Equal("Log in to Google Play", menu.m_GameCenterButton.GetComponentInChildren<UILabel>().text);
		Assert.True(menu.m_Camera.useTouch);
		Assert.True(string.IsNullOrEmpty(PlayerProfile.FacebookId) && string.IsNullOrEmpty(PlayerProfile.GooglePlayId));

		// The Facebook connect popup closes on the refusal.
		TestGame.Send("m_CharacterSelectionControl", "ShowFBConnectPopup");
		TestGame.Tap("m_ConnectButton");
		TestGame.Run(3);
		Assert.False(menu.m_CharacterSelectionControl.m_FBConnect.gameObject.activeSelf);
	}

	[Fact]
	public void PauseSchedulesTheRemindersOnceAndResumeComesBackToTheGame()
	{
		TestGame.StartRegistered(NewName());
		FlurryAgent.Instance.Records.Clear();
		GameHost.Execute("pause");
		GameHost.Execute("pause");
		// Pausing stops the repeating RefreshRequests invoke; the second pause must not add a
		// second set of reminders, which the count below checks.
		Assert.False(GameManager.Instance.IsInvoking("RefreshRequests"));
		Assert.StartsWith("logEvent App-GoesToBG Race=prac(", FlurryAgent.Instance.Records.Last());

		// A new player may claim today's reward: reminded two hours (one, under two left) before it ends.
		double reward = NinjumpAPI.DailyRewards.TimeLeftToClaim.TotalSeconds;
		var expected = new List<double>();
		// Worked example: with 5 hours (18000 s) left the reminder is due in 10800 s; with 90
		// minutes (5400 s) left, in 1800 s; with an hour or less, none is expected.
		if (reward > 7200) expected.Add(reward - 7200);
		else if (reward > 3600) expected.Add(reward - 3600);
		expected.Add(MissionManager.DailyMissionsMgr.TimeRemaining.TotalSeconds - 7200);
		// The last reminder is expected three days (259200 s) out.
		expected.Add(3 * 86400);
		Assert.Equal(expected.Count, GCM.Notifications.Count);
		for (int i = 0; i < expected.Count; i++)
		{
			// The window runs from 3 s below to 1 s above the expected value, so an expected 10800
			// accepts 10797 to 10801.
			Assert.InRange(GCM.Notifications[i].Delay, expected[i] - 3, expected[i] + 1);
			Assert.Equal("Ninja Fun Race", GCM.Notifications[i].Title);
		}

		GameHost.Execute("resume");
		TestGame.Run(60);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.True(GameManager.Instance.IsInvoking("RefreshRequests"));
		Assert.True(NinjumpAPI.IsSessionValid);
	}

	[Fact]
	public void AQuickRacesStartAndEndAreLoggedWithTheirParameters()
	{
		TestGame.StartRegistered(NewName());
		FlurryAgent.Instance.Records.Clear();
		TestGame.Tap("m_QuickRaceButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "WinningScreen", 12000));

		string[] events = FlurryAgent.Instance.Records.Where(r => r.StartsWith("logEvent Race")).ToArray();
		LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);
		int start = GameManager.Instance.m_HumanStats.starting_pos, end = GameManager.Instance.m_HumanStats.ending_pos;
		// Five race events in this order: lobby, quick-race init, general init, quick-race finish,
		// general finish, each carrying the start or end position from the human's stats.
		Assert.StartsWith("logEvent Race-Lobby Type=QuickRace, VIA=MainMenu", events[0]);
		Assert.StartsWith("logEvent RaceInit-QuickRace StartPos=" + start + ", CC=", events[1]);
		Assert.StartsWith("logEvent RaceInit MP=" + level.MapName + ", WT=" + level.WeatherType + ", Type=QuickRace, NP=1, StartPos=" + start, events[2]);
		Assert.StartsWith("logEvent RaceFinish-Quick Type=q, Pos=" + end, events[3]);
		Assert.StartsWith("logEvent RaceFinish Type=QuickRace, NP=1, Pos=" + end, events[4]);

		// The next launch's session brings the server's device settings, kept for later launches.
		JuneNetworking.Disconnect();
		TestGame.Run(40);
		TestGame.Restart();
		// After the restart the device setting must be read back from local storage as 5, using
		// int.Parse as its parser.
		Assert.Equal(5, NinjumpAPI.DeviceSettings.GetDeviceSettingFromLocalStorage("BotsWaitTime", int.Parse));
	}

	[Fact]
	public void TheLevelEditorListsTheSpriteCollectionsOfItsSceneWhenNotPlaying()
	{
		string output = TestGame.Printed(() =>
		{
			// The engine is reset before booting the editor scene alone and again afterwards, so
			// the next test boots from a reset engine.
			EngineHost.Reset();
			GameHost.Boot("LevelEditor");
			TestGame.Run(1);
		});
		EngineHost.Reset();
		Assert.Contains("Collection Used: PlatformSprites" + Environment.NewLine + "Platform\r\ntile0\r\ntile1\r\ntile2", output);
		Assert.Contains("Collection Used: DecalSprites" + Environment.NewLine + "Bamboo", output);
	}

	[Fact]
	public void TheServerHoldsThePushTokenAfterRegistrationAndAfterARestart()
	{
		string name = NewName();
		string registered = TestGame.Printed(() => TestGame.StartRegistered(name));
		string device = SystemInfo.deviceUniqueIdentifier;
		// The expected printed record names the player and holds the device id twice, the second
		// time after the platform.
		string stored = "push token of " + name + ": (local-" + device + ", android, " + device + ", ";
		Assert.Contains(stored, registered);
		Assert.Contains(stored, TestGame.Printed(TestGame.Restart));
	}

	[Fact]
	public void AfterRatingTheLevelFourResultsDoNotAskAgain()
	{
		TestGame.StartRegistered(NewName());
		bool done = false;
		// Ending one race with level 4's minimum XP lifts the new player straight to level 4.
		NinjumpAPI.RaceEnd(Guid.NewGuid().ToString(), 1, PlayerLevelManager.GetPlayerLevelInfoByLevel(4).MinimumXP, 30f, 0, 0, null, (status, unlocked, gifts) => done = status);
		Assert.True(TestGame.RunUntil(() => done));
		Assert.Equal(4, PlayerLevelManager.CurrentPlayerLevel.Level);
		TestGame.Tap("m_ShareButton");
		TestGame.Tap("m_RateButton");
		TestGame.Tap("m_ShareCloseButton");

		// Unrated, the first level-4 results would flag the rate prompt and the second show it.
		for (int race = 0; race < 2; race++)
		{
			TestGame.Tap("m_PracticeButton");
			TestGame.Send("m_MapSelector", "MapButtonOnTap", "3");
			Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "WinningScreen", 6000));
			var results = UnityEngine.Object.FindObjectOfType<GameOverScene>();
			// The home button appears only after the results have come up; by then the share popup
			// must still be hidden.
			Assert.True(TestGame.RunUntil(() => results.m_HomeButton.activeInHierarchy, 600));
			Assert.False(results.m_SharePopup.activeSelf);
			TestGame.Tap("m_HomeButton");
			Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "MainMenu"));
			TestGame.Run(60);
		}
	}

	[Fact]
	public void EachShareButtonOpensItsChannelWithTheInvitationAndFacebookRefusesLoggedOut()
	{
		TestGame.StartRegistered(NewName());
		TestGame.Tap("m_ShareButton");
		string output = TestGame.Printed(() =>
		{
			foreach (string button in new[] { "m_ShareFBButton", "m_ShareTwitterButton", "m_ShareSMSButton", "m_ShareEmailButton" })
				TestGame.Tap(button);
		});
		// Every channel gets the same invitation text and store link, escaped with
		// EscapeDataString.
		string message = Uri.EscapeDataString("Come race with me! " + RateMeManager.StoreURL);
		Assert.Contains("[ShareManager] Facebook: refused, Not logged in to Facebook", output);
		// With Facebook refused and the other channels only opening URLs, nothing may be reported
		// as shared.
		Assert.DoesNotContain("shared", output);
		Assert.Contains("OpenURL: https://twitter.com/intent/tweet?text=" + message, output);
		Assert.Contains("OpenURL: sms:?body=" + message, output);
		Assert.Contains("OpenURL: mailto:?body=" + message, output);
	}
}
