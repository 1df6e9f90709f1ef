/*
 * Plays rewards through the running game: a daily reward and a server gift must each pay once,
 * race results must push daily missions and tiered achievements forward, and XP must map to
 * levels. Tests start a game through TestGame and pump frames with Run or RunUntil so server
 * answers arrive before asserting. Missions and achievements sit in static managers, so tests that
 * load them clear them at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RewardsTests
{
	/// <summary>
	/// Fires the button's click delegate directly, passing the button itself as the sender, instead
	/// of simulating a touch.
	/// </summary>
	static void Tap(GameObject button) { UIEventListener.Get(button).onClick(button); }

	/// <summary>
	/// Ends a two-racer game: an AI stat placed first plus the human's stat carrying the given
	/// level and counters, both handed to HandleGameOver as one result list.
	/// </summary>
	static void Race(string level, int position, int deaths = 0, int hits = 0, int collected = 0, int used = 0)
	{
		var stats = new GameStats("room") { level_name = level, ending_pos = position, num_of_deaths = deaths, total_hits = hits, total_powers_collected = collected, total_powers_used = used };
		GameStats.HandleGameOver(new List<GameStats> { new GameStats("room") { is_ai = true, ending_pos = 1 }, stats });
	}

	[Fact]
	public void TodaysDailyRewardIsClaimedOnceAndTheButtonThenWaitsForTheNextDay()
	{
		// A name built from a new GUID makes each run a new player, whose calendar shows day 1
		// below.
		TestGame.StartRegistered("dr" + Guid.NewGuid().ToString("N").Substring(0, 8));
		int coins = PlayerProfile.Coins;
		TestGame.Send("MainMenu", "DailyRewardsButtonOnTap");
		TestGame.Run(5);
		var rewards = UnityEngine.Object.FindObjectOfType<DailyRewardsScript>();
		Assert.Equal(("Day 1 reward", "25 Coins"), (rewards.m_Title.text, rewards.m_Value.text));
		Tap(rewards.m_Button);
		// The claim goes to the server, so frames are pumped until the button text changes to Done
		// before coins are read.
		Assert.True(TestGame.RunUntil(() => rewards.m_ButtonText.text == Messeges.Done));
		Assert.Equal(coins + 25, PlayerProfile.Coins);
		TestGame.Run(2);
		// After the claim the timer counts down to the next day in hh:mm:ss, and a nonzero value
		// shows it is not already due.
		Assert.Matches(@"^Next in \d\d:\d\d:\d\d$", rewards.m_DRTimerLabel.text);
		Assert.NotEqual("Next in 00:00:00", rewards.m_DRTimerLabel.text);
		Tap(rewards.m_Button);
		Assert.False(rewards.gameObject.activeSelf);

		// The same day the calendar opens with its button closing it, and the server refuses a claim.
		TestGame.Send("MainMenu", "DailyRewardsButtonOnTap");
		TestGame.Run(5);
		Assert.Equal(Messeges.Done, rewards.m_ButtonText.text);
		Tap(rewards.m_Button);
		Assert.False(rewards.gameObject.activeSelf);
		string refused = null;
		// Called directly, a second claim the same day must come back with a message while the
		// coins stay at the one reward.
		NinjumpAPI.ClaimDailyRewards((items, message) => refused = message);
		Assert.True(TestGame.RunUntil(() => refused != null));
		Assert.Equal(coins + 25, PlayerProfile.Coins);
	}

	[Fact]
	public void AServerGiftIsAcceptedOnceAndAddsWhatItGives()
	{
		TestGame.StartRegistered("sg" + Guid.NewGuid().ToString("N").Substring(0, 8));
		int coins = PlayerProfile.Coins;
		List<ServerGift> gifts = null;
		NinjumpAPI.GetServerGifts(g => gifts = g);
		Assert.True(TestGame.RunUntil(() => gifts != null));
		ServerGift gift = Assert.Single(gifts);
		var answers = new List<(bool, int)>();
		for (int i = 0; i < 2; i++) NinjumpAPI.AcceptServerGift(gift.Id, (ok, id, quantity) => answers.Add((ok, quantity)));
		Assert.True(TestGame.RunUntil(() => answers.Count == 2));
		// Both requests are sent before either answer, and the answers must arrive in order: the
		// first grants the gift's value, parsed from its string, the second is refused with zero.
		Assert.Equal(new[] { (true, int.Parse(gift.GiftValue)), (false, 0) }, answers);
		Assert.Equal(coins + int.Parse(gift.GiftValue), PlayerProfile.Coins);
	}

	[Fact]
	public void RaceStatsProgressMissionsWhichCompleteOnce()
	{
		TestGame.Start();
		var missions = DailyMission.GetDailyMission((SimpleJson.JsonArray)SimpleJson.SimpleJson.DeserializeObject(@"[
			{""id"":""clean"",""cond"":[{""prop"":[""num_of_deaths""],""op"":""lte"",""val"":0}]},
			{""id"":""hits"",""im"":true,""cond"":[{""prop"":[""total_hits""],""op"":""gte"",""val"":10}]},
			{""id"":""powers"",""cond"":[{""prop"":[""total_powerup_collected"",""total_powerup_used""],""prop_op"":""sum"",""op"":""gte"",""val"":10}]},
			{""id"":""snow"",""cond"":[{""prop"":[""level_name""],""op"":""eq"",""val"":""Snow Peak""}]}]"));
		MissionManager.DailyMissionsMgr.Load(missions, 0, 0);
		var completed = new List<string>();
		Action<DailyMission> onCompleted = m => completed.Add(m.Id);
		MissionManager.DailyMissionCompleted += onCompleted;

		Race("Bamboo Forest", 2, deaths: 1, hits: 4, collected: 3, used: 2);
		// First race worked through: 1 death fails clean, 4 of 10 hits gives 0.4, 3 + 2 powers
		// gives 5 of 10 = 0.5, and Bamboo Forest is not Snow Peak.
		Assert.Equal(new[] { 0f, 0.4f, 0.5f, 0f }, missions.Select(m => m.CompletionPercentage));
		Assert.Empty(completed);
		// Only the multi-race mission adds this race to the last: 4 + 6 hits, but 5 + 4 powers.
		Race("Snow Peak", 1, hits: 6, collected: 5, used: 4);
		Assert.Equal(new[] { 1f, 1f, 0.9f, 1f }, missions.Select(m => m.CompletionPercentage));
		Assert.Equal(new[] { "clean", "hits", "snow" }, completed);
		Race("Snow Peak", 1, hits: 6, collected: 5, used: 4);
		Assert.Equal(3, completed.Count);
		// Three races brought 16 hits, yet the completed mission's stored data shows 10.
		Assert.Equal("{\"total_hits\":10.0}", missions[1].DataStr);

		MissionManager.DailyMissionCompleted -= onCompleted;
		MissionManager.ClearAll();
	}

	[Fact]
	public void AnAchievementGroupMovesToItsNextTierOnlyOnceTheActiveTierIsRewarded()
	{
		TestGame.StartRegistered("ag" + Guid.NewGuid().ToString("N").Substring(0, 8));
		AchievementGroup wins = MissionManager.Achievements.Single(g => g.Achievements[0].AchievementId == "ACH-WIN");
		Achievement first = wins.Achievements[0], next = wins.Achievements[1];
		Race("Bamboo Forest", 2);
		Assert.Equal((first, 0f), (wins.ActiveAchievement, wins.CompletionPercentage));
		Race("Bamboo Forest", 1);
		Assert.True(wins.IsActiveAchievementComplete);
		Assert.Contains(first, MissionManager.AchievementsMgr.RecentlyCompleted);
		// A win while the first tier waits for its claim counts for nothing.
		Race("Bamboo Forest", 1);
		Assert.Empty(MissionManager.AchievementsMgr.RecentlyCompleted);
		// A claim that reaches no server gives no reward, so the tier stays to be claimed again.
		NinjumpAPI.ClearSession();
		first.Claim();
		Assert.Same(first, wins.ActiveAchievement);
		NinjumpAPI.StartSession(null);
		Assert.True(TestGame.RunUntil(() => NinjumpAPI.IsSessionValid));
		bool? claimed = null;
		first.Claim((bool ok, string message) => claimed = ok);
		Assert.True(TestGame.RunUntil(() => claimed != null) && claimed.Value);
		Assert.Equal((next, "Champion", 0f), (wins.ActiveAchievement, wins.Name, wins.CompletionPercentage));
		for (int i = 0; i < 4; i++) Race("Bamboo Forest", 1);
		// Four wins give 0.8, so the Champion tier needs five: 4 / 5.
		Assert.Equal((false, 0.8f), (wins.IsActiveAchievementComplete, wins.CompletionPercentage));
		Race("Bamboo Forest", 1);
		// IsAllComplete once the second tier is done marks it as the group's last; its reward is
		// still unclaimed.
		Assert.True(wins.IsActiveAchievementComplete && wins.IsAllComplete && !wins.IsAllRewarded);
		MissionManager.ClearAll();
	}

	[Fact]
	public void XPPastALevelsThresholdRaisesTheLevel()
	{
		// The level 2 threshold is exactly 100 XP: 99 is level 1, while 100 and 249 are both level
		// 2.
		Assert.Equal((1, 2, 2), (PlayerLevelManager.GetPlayerLevelInfoByXP(99).Level, PlayerLevelManager.GetPlayerLevelInfoByXP(100).Level, PlayerLevelManager.GetPlayerLevelInfoByXP(249).Level));
		Assert.True(PlayerLevelManager.HasLeveledUp(99, 100));
		Assert.False(PlayerLevelManager.HasLeveledUp(100, 249));
		Assert.Equal(new[] { ("IGA-001", 1), ("IGA-002", 1), ("IGA-003", 1) }, PlayerLevelManager.GetPlayerLevelInfoByLevel(2).RewardItems.Select(r => (r.Id, r.Quantity)));
	}
}
