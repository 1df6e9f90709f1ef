/*
 * Exercises the store and special offers through the running game: buying characters, card packs
 * and offers with coins or jade, level locks, refused in-app purchases, expiring offers and
 * character trials. Helpers register a player, optionally lift them to level 2, enter the Store
 * scene and fetch the player back from the server, so each test can compare on-screen labels with
 * the server's coins, jade and unlocked content. Amounts below are worked from a new player's 15
 * jade and 500 coins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class StoreTests
{
	static string NewName() { return "st" + Guid.NewGuid().ToString("N").Substring(0, 8); }

	/// <summary>A new player (500 coins, 15 jade on the server) in the store opened from MainMenu's button; with level2, first
	/// raised to level 2, where cards and offers unlock.</summary>
	static StoreScene OpenStore(bool level2 = false)
	{
		TestGame.StartRegistered(NewName());
		if (level2) ReachLevelTwo();
		return EnterStore();
	}

	static StoreScene EnterStore()
	{
		TestGame.Tap("m_StoreButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "Store"));
		// The scene gets sixty more frames before its StoreScene is looked up and returned.
		TestGame.Run(60);
		return UnityEngine.Object.FindObjectOfType<StoreScene>();
	}

	/// <summary>The player as the server keeps it.</summary>
	static Player ServerPlayer()
	{
		Player player = null;
		NinjumpAPI.GetPlayerByUsername(PlayerProfile.Username, p => player = p);
		// The fetch is asynchronous, so frames are pumped until the callback has set the player.
		Assert.True(TestGame.RunUntil(() => player != null));
		return player;
	}

	/// <summary>
	/// The first line of the open alert, or null when none is shown.
	/// </summary>
	static string Alert() { return EtceteraAndroid.CurrentAlert?[0]; }

	/// <summary>A race ended fourth with the XP of level 2, which unlocks its cards (and the store's cards and offers).</summary>
	static void ReachLevelTwo()
	{
		bool done = false;
		NinjumpAPI.RaceEnd(Guid.NewGuid().ToString(), 4, PlayerLevelManager.GetPlayerLevelInfoByLevel(2).MinimumXP, 30f, 0, 0, null, (status, unlocked, gifts) => done = status);
		Assert.True(TestGame.RunUntil(() => done));
	}

	/// <summary>MainMenu's carousel moved on by steps, then its action button: the character shown is bought for its price.</summary>
	static void BuyInCarousel(int steps)
	{
		for (int i = 0; i < steps; i++) TestGame.Tap("m_NextButton");
		string character = TestGame.Label("m_CharacterName");
		TestGame.Tap("m_ActionButton");
		// The name is read before the tap so the wait can find that same character in the catalog.
		Assert.True(TestGame.RunUntil(() => CharacterManager.AllCharacters.First(c => c.Name == character).IsPurchased));
		TestGame.Run(5);
	}

	[Fact]
	public void BuyingACharacterWithEnoughCoinsSpendsThemOnTheServerAndMarksItBought()
	{
		StoreScene store = OpenStore();
		TestGame.Tap("m_CostumesButton");
		// Dragging the panel 400 units left brings up the Dinosaur, priced at the new player's
		// whole 500 coins.
		TestGame.Send("m_CharacterDragablePanel", "Drag", "-400,0,0");
		TestGame.Run(1);
		Assert.Equal("Dinosaur", TestGame.Label("m_CharacterName"));
		Assert.Equal("500", TestGame.Label("m_SelectButtonPrice"));

		TestGame.Tap("m_CharacterSelectButton");
		Assert.True(TestGame.RunUntil(() => PlayerProfile.CurrentCharacter.Id == "IGR-003"));
		TestGame.Run(5);
		Assert.True(CharacterManager.GetCharacterById("IGR-003").IsPurchased);
		Assert.Equal(Messeges.SELECTED, TestGame.Label("m_SelectButtonText"));
		Assert.False(store.PurchaseLoading.activeSelf);
		// 500 coins less the 500 price leaves 0, both on screen and on the server.
		Assert.Equal("0", TestGame.Label("m_Coins"));
		Player server = ServerPlayer();
		Assert.Equal(0, server.PlayerStat.Coins);
		Assert.Contains("IGR-003", server.UnlockedContent);
	}

	[Fact]
	public void CardsAndOffersStayLockedBelowTheirLevel()
	{
		StoreScene store = OpenStore();
		TestGame.Tap("m_CardsButton");
		TestGame.Tap("m_SpecialOfferButton");
		TestGame.Run(5);
		Assert.False(store.m_CardsScreen.activeSelf);
		Assert.False(store.m_SpecialOffersScreen.activeSelf);
		// Both locked buttons name the level that unlocks them.
		Assert.Equal("Lv 2", TestGame.Label("m_CardsLockedButtonText"));
		Assert.Equal("Lv 2", TestGame.Label("m_OffersLockedButtonText"));
	}

	[Fact]
	public void TooFewCoinsOffersJadeForCoinsWhichBuysThePackOnlyWhenAccepted()
	{
		OpenStore(true);
		int cards = NinjumpAPI.Player.Cards.TotalCardCount, coins = PlayerProfile.Coins;
		TestGame.Tap("m_CardsButton");
		TestGame.Tap("m_CardPack9CoinsButton");
		TestGame.Run(10);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CardsAnimation>());
		Assert.Equal(cards + 9, NinjumpAPI.Player.Cards.TotalCardCount);
		// The 9-card pack costs 350 coins and deals nine cards.
		Assert.Equal((coins - 350).ToString(), TestGame.Label("m_Coins"));
		TestGame.Run(900);

		TestGame.Tap("m_CardPack9CoinsButton");
		TestGame.Run(1);
		Assert.Equal(Messeges.NOT_ENOUGH_COINS, TestGame.Label("m_HeaderMessage"));
		// Coins are now short of the pack price, and the prompt offers the missing coins for 5
		// jade.
		Assert.Equal("5", TestGame.Label("m_CurrencyAmount"));
		TestGame.Tap("m_CloseButton");
		// Closing the prompt declines it: the server still holds the balance left by the first
		// purchase.
		Assert.Equal(coins - 350, ServerPlayer().PlayerStat.Coins);

		TestGame.Tap("m_CardPack9CoinsButton");
		TestGame.Run(1);
		TestGame.Tap("m_BuyButton");
		TestGame.Run(10);
		Player server = ServerPlayer();
		// Accepting trades 5 jade for 500 coins, then buys the pack: coins - 350 + 500 - 350 =
		// coins - 200, e.g. 500 to 150 to 650 to 300.
		Assert.Equal(coins - 350 + 500 - 350, server.PlayerStat.Coins);
		Assert.Equal(15 - 5, server.PlayerStat.Jade);
		Assert.Equal((coins - 200).ToString(), TestGame.Label("m_Coins"));
		Assert.Equal(cards + 18, NinjumpAPI.Player.Cards.TotalCardCount);
		// Both packs dealt only the cards that level 2 unlocked.
		Assert.All(NinjumpAPI.Player.Cards, c => Assert.Contains(c.Id, PlayerLevelManager.GetPlayerLevelInfoByLevel(2).UnlockItems));
	}

	[Fact]
	public void InAppPurchasesRefusedByTheBillingShowTheFailureAndGrantNothing()
	{
		OpenStore(true);
		int coins = PlayerProfile.Coins;
		TestGame.Tap("m_CoinsButton");
		TestGame.Tap("CoinItem3");
		// Buying coins first asks to spend jade; answering YES leads to the purchase-failed
		// header.
		Assert.Equal(Messeges.NOT_ENOUGH_JADE, Alert());
		GameHost.Execute("alert YES");
		TestGame.Run(5);
		Assert.Equal(Messeges.PURCHASE_FAILED_HEADER, Alert());
		GameHost.Execute("alert OK");

		TestGame.Tap("m_BackButton");
		TestGame.Tap("m_SpecialOfferButton");
		TestGame.Run(5);
		TestGame.Tap("SpecialOfferItem(Clone)");
		TestGame.Tap("m_SpecialOfferBuyButton");
		TestGame.Run(5);
		Assert.Equal(Messeges.PURCHASE_FAILED_HEADER, Alert());
		GameHost.Execute("alert OK");

		Player server = ServerPlayer();
		Assert.Equal(coins, server.PlayerStat.Coins);
		Assert.Equal(15, server.PlayerStat.Jade);
		// Nothing changed on the server: the coins and the 15 jade stay, and IGR-004 is not
		// unlocked.
		Assert.DoesNotContain("IGR-004", server.UnlockedContent);
	}

	[Fact]
	public void OffersDisappearOnceTheirTimeHasRunOut()
	{
		OpenStore(true);
		TestGame.Tap("m_SpecialOfferButton");
		TestGame.Run(5);
		var item = UnityEngine.Object.FindObjectOfType<SpecialOfferItemPrefab>();
		Assert.Equal("OFF-001", item.OfferItem.Id);
		Assert.StartsWith("59m", TestGame.Label("m_Time"));
		// Moving the offer's timestamp back an hour uses up its remaining 59 minutes, so within
		// two frames its item must be gone.
		item.OfferItem.SetOfferTimestamp(DateTime.Now.AddHours(-1));
		TestGame.Run(2);
		Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<SpecialOfferItemPrefab>(), i => i.OfferItem.Id == "OFF-001");

		TestGame.Tap("m_BackButton");
		TestGame.Tap("m_BackButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "MainMenu"));
		TestGame.Run(60);
		// GameObject.Find returns only active objects, so finding the button shows the home offer
		// is still displayed before the save.
		GameObject homeButton = GameObject.Find("m_SpecialOfferButton");
		Assert.NotNull(homeButton);
		TimeLimitedOffer.CurrentOffer.Save();
		TestGame.Run(1);
		// After CurrentOffer is saved, one frame is enough for the home button to be hidden.
		Assert.False(homeButton.activeSelf);
	}

	[Fact]
	public void LoggingOutWithTheHomeOfferOpenLogsNoException()
	{
		TestGame.StartRegistered(NewName());
		TestGame.Tap("m_SpecialOfferButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_SpecialOfferTime") != null));
		TestGame.Tap("m_SettingsButton");
		TestGame.Run(60);
		TestGame.Tap("m_LogoutButton");
		// The first alert is answered OK; the LOGOUT answer is the one whose output is captured.
		GameHost.Execute("alert " + Messeges.OK);
		string output = TestGame.Printed(() =>
		{
			GameHost.Execute("alert " + Messeges.LOGOUT);
			Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Title") == "Welcome, ninja!"));
		});
		// The logout, made while the home offer's timer is running, must print no exception text.
		Assert.DoesNotContain("Exception", output);
	}

	[Fact]
	public void AnOwnedCharacterIsNotOfferedAndTheJadeOfferIsGrantedForItsJade()
	{
		TestGame.StartRegistered(NewName());
		BuyInCarousel(3);
		// The next start fetches the offers again: Samurai Tron, now owned, is not among them.
		TestGame.Restart();
		ReachLevelTwo();
		EnterStore();
		TestGame.Tap("m_SpecialOfferButton");
		TestGame.Run(5);
		// Only OFF-002 is offered; the owned character's offer is gone.
		Assert.Equal("OFF-002", Assert.Single(UnityEngine.Object.FindObjectsOfType<SpecialOfferItemPrefab>()).OfferItem.Id);
		TestGame.Tap("SpecialOfferItem(Clone)");
		TestGame.Run(5);
		Assert.Equal("4", TestGame.Label("m_SpecialOfferPrice"));
		TestGame.Tap("m_SpecialOfferBuyButton");
		Assert.True(TestGame.RunUntil(() => CharacterManager.GetCharacterById("IGR-003").IsPurchased));
		Assert.Equal("1", TestGame.Label("m_Jades"));
		Player server = ServerPlayer();
		// 15 jade less 10 for the first carousel purchase and 4 for the offer leaves 1, matching
		// the label.
		Assert.Equal(15 - 10 - 4, server.PlayerStat.Jade);
		Assert.Contains("IGR-003", server.UnlockedContent);
	}

	[Fact]
	public void TooLittleJadeForTheHomeOfferShowsNotEnoughJadeAndGrantsNothing()
	{
		TestGame.StartRegistered(NewName());
		BuyInCarousel(3);
		BuyInCarousel(1);
		// Samurai Tron and Panda took all 15 jade; the next start brings the jade offer home.
		TestGame.Restart();
		TestGame.Tap("m_SpecialOfferButton");
		TestGame.Run(5);
		// After the restart the home offer shows the Dinosaur.
		Assert.Equal("Dinosaur", TestGame.Label("m_Title"));
		TestGame.Tap("m_SpecialOfferBuyButton");
		TestGame.Run(5);
		Assert.Equal(Messeges.NOT_ENOUGH_JADE, Alert());
		GameHost.Execute("alert NO");
		Player server = ServerPlayer();
		// Declining with NO leaves the jade at 0 and the Dinosaur locked.
		Assert.Equal(0, server.PlayerStat.Jade);
		Assert.DoesNotContain("IGR-003", server.UnlockedContent);
	}

	[Fact]
	public void ACharacterTrialRunsForTheServersTrialTimeAndThenOnlyATrialOfferReopensIt()
	{
		TestGame.StartRegistered(NewName());
		TestGame.Restart();
		Character samurai = CharacterManager.GetCharacterById("IGR-004");
		bool started = false;
		NinjumpAPI.UpdateTrialCharacter(samurai.Id, ok => started = ok);
		Assert.True(TestGame.RunUntil(() => started));
		// The trial's end time minus the server's stamp must equal the device settings' default
		// trial length.
		int now = CharacterTrial.SERVER_TIME_STAMP, end = CharacterTrial.CHARACTER_TRIAL_TIME[samurai.Id];
		Assert.Equal(NinjumpAPI.DeviceSettings.DefaulyCharacterTrialTime, end - now);

		CharacterTrial.UpdateCharacterTrialTimes(end + 1, null);
		Assert.False(samurai.IsTrialAvailable);
		var offer = new SimpleJson.JsonObject { ["character"] = samurai.Id, ["start_time"] = end, ["end_time"] = end + 60 };
		// An offer window from end to end + 60, checked at end + 1, reopens the trial; at end + 61
		// the window has closed.
		CharacterTrial.UpdateCharacterTrialOffers(new Dictionary<string, object> { ["server_time_stamp"] = end + 1, ["character_trial_offers"] = new SimpleJson.JsonArray { offer } });
		Assert.True(samurai.IsTrialAvailable);
		CharacterTrial.UpdateCharacterTrialTimes(end + 61, null);
		Assert.False(samurai.IsTrialAvailable);
		// The trial tables are static, so they are emptied for later tests.
		CharacterTrial.CHARACTER_TRIAL_TIME.Clear();
		CharacterTrial.CHARACTER_OFFER_TRIAL_TIME.Clear();
	}
}
