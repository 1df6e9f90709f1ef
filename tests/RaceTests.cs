using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJson;
using UnityEngine;
using Xunit;

/// <summary>A single-player race on a map scene, its results screen and the progress it makes.</summary>
public class RaceTests
{
	static string NewName() { return "rc" + Guid.NewGuid().ToString("N").Substring(0, 8); }

	static PlayerController Human { get { return GameManager.Instance.m_IngameHumanPlayer; } }

	static void RunUntilRaceStarts()
	{
		Assert.True(TestGame.RunUntil(() => CameraControl.instance != null && CameraControl.instance.m_RaceStarted && Human != null && Human.m_bStartEngine, 900));
	}

	[Fact]
	public void APracticeRaceOnTheChosenMapRunsToTheResultsInFinishingOrder()
	{
		TestGame.StartRegistered(NewName());
		int xp = PlayerProfile.XP, coins = PlayerProfile.Coins;
		TestGame.Tap("m_PracticeButton");
		TestGame.Send("m_MapSelector", "MapButtonOnTap", "3");
		RunUntilRaceStarts();
		Assert.Equal("SnowPeak", Application.loadedLevelName);
		Assert.Equal(4, GameManager.Instance.m_InGamePlayers.Count);

		// Pause stops the race clock, resume starts it again.
		TestGame.Run(90);
		TestGame.Tap("PauseButton");
		string time = TestGame.Label("m_TimerUi");
		TestGame.Run(120);
		Assert.Equal(time, TestGame.Label("m_TimerUi"));
		TestGame.Tap("ResumeButton");
		Assert.Equal(GameManager.m_fDefaultTimeScale, Time.timeScale);

		// The first power-up on the track is assigned to the runner and fired from the power button.
		Assert.True(TestGame.RunUntil(() => Human.m_CurrentPower.m_PowerType != PowerUpType.None, 600));
		TestGame.Tap("PowerButton");
		Assert.Equal(PowerUpType.None, Human.m_CurrentPower.m_PowerType);
		Assert.Equal(1, GameManager.Instance.m_HumanStats.total_powers_used);

		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "WinningScreen", 4200));
		var results = UnityEngine.Object.FindObjectOfType<GameOverScene>();
		Assert.True(TestGame.RunUntil(() => results.m_HomeButton.activeInHierarchy, 600));
		List<PodiumData> chart = GameManager.Instance.m_TimeChart;
		Assert.Equal(new[] { 1, 2, 3, 4 }, chart.Select(p => p.m_iFinishedPosition));
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(string.Format("{0:0.##}", chart[i].m_fFinishedTime), TestGame.Label("Racer" + (i + 1) + "Time"));
			Assert.True(i == 0 || chart[i].m_fFinishedTime >= chart[i - 1].m_fFinishedTime);
		}
		Assert.Contains(PlayerProfile.Username, chart.Select((p, i) => TestGame.Label("Racer" + (i + 1))));

		// A practice race earns nothing: the results and then MainMenu show the totals held before.
		Assert.Equal(coins.ToString(), TestGame.Label("m_TotalCoins"));
		TestGame.Tap("m_HomeButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "MainMenu" && TestGame.Label("m_Coins") == coins.ToString()));
		Assert.Equal(xp, PlayerProfile.XP);
	}

	[Fact]
	public void ANewPlayersTutorialRaceCountsOnTheAccountRegisteredAfterIt()
	{
		TestGame.Start();
		TestGame.Tap("m_OkButton");
		TestGame.Tap("m_OkButton");
		RunUntilRaceStarts();
		// The runner is moved well ahead, out of reach of the AI racers' powers, to win the race.
		foreach (TinyAI mind in UnityEngine.Object.FindObjectsOfType<TinyAI>()) mind.enabled = false;
		Place(Human, 3000f);
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "WinningScreen", 6000));
		GameStats race = GameManager.Instance.m_HumanStats;
		Assert.True(race.xp_earned_in_race > 0 && race.ending_pos == 1);
		// The tutorial's results show race again without the home and shop buttons.
		Assert.True(TestGame.RunUntil(() => GameObject.Find("m_ButtonBase") == null, 900));
		TestGame.Tap("m_MultiplayerReplayButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "MainMenu" && TestGame.Label("m_OkButtonLabel") == "Register"));
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit", NewName());
		TestGame.Tap("m_OkButton");
		Assert.True(TestGame.RunUntil(() => NinjumpAPI.IsSessionValid));
		Assert.Equal((race.xp_earned_in_race, 1), (PlayerProfile.XP, NinjumpAPI.Player.PlayerStat.RacesWon));
	}

	[Fact]
	public void TrapsPortalsAndShieldsApplyTheirReactionsToTheRacerHit()
	{
		TestGame.Start();
		TestGame.Send("MainMenu", "HandleOnMapSelected", "1");
		RunUntilRaceStarts();
		PlayerController human = Human, ai = GameManager.Instance.m_InGamePlayers.First(p => p != human);
		GameStats stats = GameManager.Instance.m_GameStats[human.m_PlayerInfo.m_sUserName];
		// The AI racers run on but fire only what the test gives them.
		foreach (TinyAI mind in UnityEngine.Object.FindObjectsOfType<TinyAI>()) mind.enabled = false;

		// A punch box left by the racer ahead knocks the runner behind back.
		Place(human, 1000f);
		Fire(ai, 1400f, PowerUpType.Trap);
		Assert.True(TestGame.RunUntil(() => human.m_sPlayerState == sPlayerState.Hit, 60));
		Assert.True(human.movement.runSpeed < 100f);
		Assert.Equal(1, stats.hit_by_punchbox);

		// A shielded runner only loses the shield.
		TestGame.Run(120);
		human.AssignNewPower(new Power(PowerUpType.Shield));
		human.UsePower();
		Assert.True(human.ShieldActive);
		Place(human, 3000f);
		Fire(ai, 3400f, PowerUpType.Trap);
		Assert.True(TestGame.RunUntil(() => !human.ShieldActive, 60));
		TestGame.Run(5);
		Assert.Equal(1, stats.hit_by_punchbox);
		Assert.True(human.movement.runSpeed > 500f);

		// A portal fired from behind sends the racer ahead back to where it was fired.
		Place(human, 5000f);
		Fire(ai, 4700f, PowerUpType.PortalGun);
		Assert.True(TestGame.RunUntil(() => human.m_sPlayerState == sPlayerState.Portalized, 120));
		Assert.InRange(human.transform.position.x, 4700f, 4800f);
		Assert.StartsWith(ai.m_PlayerInfo.m_sUserName + " sent you", TestGame.Label("m_ConsoleWindow"));
	}

	static void Place(PlayerController racer, float x) { racer.transform.position = new Vector3(x, 0, 0); }

	static void Fire(PlayerController racer, float x, PowerUpType power)
	{
		Place(racer, x);
		racer.AssignNewPower(new Power(power));
		racer.UsePower();
	}

	[Fact]
	public void TheResultsShowALevelUpWhenTheRaceXpReachesTheNextLevel()
	{
		TestGame.StartRegistered(NewName());
		int threshold = PlayerLevelManager.GetPlayerLevelInfoByLevel(2).MinimumXP;

		GameOverScene results = ShowMultiplayerResults(threshold - 1);
		Assert.False(results.IsUserLeveledUp);
		Assert.Equal("1", TestGame.Label("m_Level"));

		// The race's last XP point reaches level 2: the bar fills, the level turns and its reward of
		// three cards is introduced by the sensei.
		int coins = PlayerProfile.Coins;
		results = ShowMultiplayerResults(1);
		Assert.True(results.IsUserLeveledUp);
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Level") == "2" && (TestGame.Label("m_SenseiTutorialMessage") ?? "").StartsWith("Well done"), 900));
		PlayerLevelInfo level2 = PlayerLevelManager.GetPlayerLevelInfoByLevel(2);
		Assert.Equal(threshold, PlayerProfile.XP);
		Assert.Equal(level2.UnlockItems, GameManager.Instance.m_RaceEndUnlockedItems);
		Assert.Equal(coins + PlayerLevelManager.GetPlayerLevelInfoByLevel(1).Coins(1), PlayerProfile.Coins);

		// BOOST CARDS follows the sensei, after the first online race's last tip; then BUY FREE shows
		// the level's reward cards, which the player now owns.
		TestGame.Tap("m_SenseiTutorialHideButton");
		TestGame.Tap("m_SenseiTutorialHideButton");
		Assert.True(TestGame.RunUntil(() => results.m_BoostCards.activeInHierarchy));
		TestGame.Tap("m_BoostCardsOkButton");
		TestGame.Tap("m_BuyCardsOkButton");
		Assert.Equal("NEXT", results.m_BuyCardsOkButton.GetComponentInChildren<UILabel>().text);
		Assert.Equal(level2.RewardItems.Select(r => r.Quantity.ToString()), new[] { "m_BCCard1Count", "m_BCCard2Count", "m_BCCard3Count" }.Select(TestGame.Label));
		Assert.All(level2.RewardItems, r => Assert.Equal(r.Quantity, PlayerProfile.GetCardCount(CardManager.CardIdList[r.Id].Name)));
	}

	[Fact]
	public void ResultsWithNoRewardsShowTheirButtonsOnceSoTheRatePromptWaitsForTheNextResults()
	{
		TestGame.StartRegistered(NewName());
		Tutorial.FirstRaceTutorialShown = Tutorial.AddFriendTutorialShown = true;
		bool done = false;
		NinjumpAPI.RaceEnd(Guid.NewGuid().ToString(), 1, PlayerLevelManager.GetPlayerLevelInfoByLevel(4).MinimumXP, 30f, 0, 0, null, (status, unlocked, gifts) => done = status);
		Assert.True(TestGame.RunUntil(() => done));
		var asked = new List<bool>();
		for (int race = 0; race < 2; race++)
		{
			GameOverScene results = ShowMultiplayerResults(1);
			Assert.True(TestGame.RunUntil(() => results.m_HomeButton.activeInHierarchy, 900));
			TestGame.Run(240);
			asked.Add(results.m_SharePopup.activeSelf);
		}
		Assert.Equal(new[] { false, true }, asked);
	}

	/// <summary>The server's RaceEnd of a multiplayer race won by the player with xp, then its results screen.</summary>
	static GameOverScene ShowMultiplayerResults(int xp)
	{
		GameManager gm = GameManager.Instance;
		bool done = false;
		NinjumpAPI.RaceEnd(Guid.NewGuid().ToString(), 1, xp, 30f, 0, 0, null, (status, unlocked, gifts) =>
		{
			gm.m_RaceEndResultSucceeded = gm.m_RaceEndRewardsReceived = done = status;
			gm.m_RaceEndUnlockedItems = unlocked;
			gm.m_RaceEndGifts = gifts;
		});
		Assert.True(TestGame.RunUntil(() => done));
		gm.m_GameMode = GameMode.Multiplayer;
		gm.m_CurrentGamePlayLevelNumber = 1;
		GameManager.m_PlayerStats.m_iXPEarned = xp;
		gm.m_TimeChart.Clear();
		for (int i = 1; i <= 4; i++)
		{
			string name = i == 1 ? PlayerProfile.Username : "bot" + i;
			gm.m_TimeChart.Add(new PodiumData(new PlayerInfo { m_sUserName = name, m_sPlayerName = name, m_sCharacterAtlas = PlayerProfile.CurrentCharacterAtlas }, i, 30f + i, i == 1 ? sPlayerTag.Player : sPlayerTag.AIPlayer));
		}
		Application.LoadLevel("WinningScreen");
		TestGame.Run(1);
		var results = UnityEngine.Object.FindObjectOfType<GameOverScene>();
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_CoinsLabel") != null, 900));
		return results;
	}

	[Fact]
	public void ARacesStatsAdvanceTheDailyMissionsAndAchievements()
	{
		TestGame.Start();
		var doc = Util.DeSerializeJsonDocFromCacheOrResource("DailyMissions");
		MissionManager.DailyMissionsMgr.Load(((JsonArray)doc["missions"]).Select(m => new DailyMission((IDictionary<string, object>)m)).ToList(), DateTime.UtcNow, DateTime.UtcNow.AddDays(1));
		var completed = new List<string>();
		Action<DailyMission> onMission = m => completed.Add(m.Id);
		Action<Achievement> onAchievement = a => completed.Add(a.Id);
		MissionManager.DailyMissionCompleted += onMission;
		MissionManager.AchievementCompleted += onAchievement;
		try
		{
			// Second place behind the Dinosaur, three powers, six hits and a fall: only "Power Up" (3 powers
			// in a race) is done.
			GameStats lost = Race(2, 3, 6, 1);
			lost.other_player_names = new[] { "Dinosaur" };
			GameStats.HandleGameOver(new List<GameStats> { lost, new GameStats("room") { is_ai = true, ending_pos = 1 } });
			Assert.Equal(new[] { "DMS-002" }, completed);
			LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(1);
			Assert.Equal(3 * level.XPPerPowerCollected + 6 * level.XPPerPowerHit + level.XPPerDeath, GameManager.m_PlayerStats.m_iXPEarned);
			Assert.Equal(PlayerLevelManager.CurrentPlayerLevel.Coins(2), GameManager.m_PlayerStats.m_iCoinsEarned);

			// A clean win with four more hits: the win, the clean run, the ten hits over two races
			// ("Sharp Shooter" counts across races) and the first won race's achievement.
			completed.Clear();
			GameStats.HandleGameOver(new List<GameStats> { Race(1, 1, 4, 0) });
			Assert.Equal(new[] { "DMS-001", "DMS-003", "DMS-004", "ACH-001" }, completed);
			Assert.All(MissionManager.DailyMissions, m => Assert.True(m.IsComplete));
		}
		finally
		{
			MissionManager.DailyMissionCompleted -= onMission;
			MissionManager.AchievementCompleted -= onAchievement;
		}
	}

	[Fact]
	public void AnAiRacersDecisionFallsInABandOfItsTableForEveryDraw()
	{
		// The trap table (Jump 60, DoubleJump 40) has no Missed entry; the draw is seeded by the
		// millisecond, so a little over a second of draws meets every seed.
		List<MinMax> bands = GenericAiInterface.ProbabilityFunction(Util.DeSerializeFromResource<AiVariables>("AIEasy").m_TrapDecisionList);
		var drawn = new HashSet<Decision>();
		for (DateTime end = DateTime.Now.AddSeconds(1.2); DateTime.Now < end;)
			drawn.Add(GenericAiInterface.GetDecision(bands));
		Assert.Equal(new[] { Decision.Jump, Decision.DoubleJump }, drawn.OrderBy(d => d));
	}

	static GameStats Race(int position, int powers, int hits, int deaths)
	{
		return new GameStats("room") { level_name = LevelManager.GetLevelInfoByLevelNumber(1).Name, ending_pos = position, player_time = 40f, total_powers_collected = powers, total_hits = hits, num_of_deaths = deaths };
	}
}
