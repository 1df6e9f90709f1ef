using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fun;
using GameHub;
using UnityEngine;
using Xunit;

public class ServicesTests
{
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
		GameHubManager.GameCenter.Login(state => gameCenter = state);
		Assert.True(TestGame.RunUntil(() => gameCenter != null));

		foreach (IGameHub hub in new[] { GameHubManager.Facebook, GameHubManager.GooglePlay, GameHubManager.GameCenter })
		{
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
		Assert.False(GameManager.Instance.IsInvoking("RefreshRequests"));
		Assert.StartsWith("logEvent App-GoesToBG Race=prac(", FlurryAgent.Instance.Records.Last());

		// A new player may claim today's reward: reminded two hours (one, under two left) before it ends.
		double reward = NinjumpAPI.DailyRewards.TimeLeftToClaim.TotalSeconds;
		var expected = new List<double>();
		if (reward > 7200) expected.Add(reward - 7200);
		else if (reward > 3600) expected.Add(reward - 3600);
		expected.Add(MissionManager.DailyMissionsMgr.TimeRemaining.TotalSeconds - 7200);
		expected.Add(3 * 86400);
		Assert.Equal(expected.Count, GCM.Notifications.Count);
		for (int i = 0; i < expected.Count; i++)
		{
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
		Assert.StartsWith("logEvent Race-Lobby Type=QuickRace, VIA=MainMenu", events[0]);
		Assert.StartsWith("logEvent RaceInit-QuickRace StartPos=" + start + ", CC=", events[1]);
		Assert.StartsWith("logEvent RaceInit MP=" + level.MapName + ", WT=" + level.WeatherType + ", Type=QuickRace, NP=1, StartPos=" + start, events[2]);
		Assert.StartsWith("logEvent RaceFinish-Quick Type=q, Pos=" + end, events[3]);
		Assert.StartsWith("logEvent RaceFinish Type=QuickRace, NP=1, Pos=" + end, events[4]);

		// The next launch's session brings the server's device settings, kept for later launches.
		JuneNetworking.Disconnect();
		TestGame.Run(40);
		TestGame.Restart();
		Assert.Equal(5, NinjumpAPI.DeviceSettings.GetDeviceSettingFromLocalStorage("BotsWaitTime", int.Parse));
	}

	[Fact]
	public void TheLevelEditorListsTheSpriteCollectionsOfItsSceneWhenNotPlaying()
	{
		var output = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(output);
		try
		{
			EngineHost.Reset();
			GameHost.Boot("LevelEditor");
			TestGame.Run(1);
		}
		finally
		{
			Console.SetOut(console);
			EngineHost.Reset();
		}
		Assert.Contains("Collection Used: PlatformSprites" + Environment.NewLine + "Platform\r\ntile0\r\ntile1\r\ntile2", output.ToString());
		Assert.Contains("Collection Used: DecalSprites" + Environment.NewLine + "Bamboo", output.ToString());
	}
}
