/*
 * These tests check the character and game-element catalogues. Purchase eligibility comes from
 * LocalStorage balances and purchase flags. Characters are found by id, name or atlas. Each
 * character's, colour's and card pack's price in the store must match the currency entry of the
 * matching game element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DataTests
{
	[Fact]
	public void PurchaseNeedsTheBalanceAndTheOwnedCharacter()
	{
		TestGame.Start();
		// IGR-004 costs 10 jade, so 3 jades fall short, while IGR-003 is affordable.
		LocalStorage.Instance.SetInt("coins", 500);
		LocalStorage.Instance.SetInt("jades", 3);
		Assert.True(CharacterManager.GetCharacterById("IGR-003").CanPurchase);
		Assert.False(CharacterManager.GetCharacterById("IGR-004").CanPurchase);
		CharacterColor blue = CharacterManager.GetCharacterById("IGR-002").GetCharacterColourById("IGL-002-002");
		// A colour cannot be bought until its character is owned. The purchased_ flag in
		// LocalStorage is what marks ownership, and it also puts the character in
		// PurchasedCharacters.
		Assert.False(blue.CanPurchase);
		Assert.Empty(CharacterManager.PurchasedCharacters);
		LocalStorage.Instance.SetBool("purchased_IGR-002", true);
		Assert.True(blue.CanPurchase);
		Assert.Equal("Ninja Girl", Assert.Single(CharacterManager.PurchasedCharacters).Name);
	}

	[Fact]
	public void CharactersAreFoundByIdNameAndAtlas()
	{
		List<Character> all = CharacterManager.AllCharacters;
		// AllCharacters is ordered by id.
		Assert.Equal(new[] { "IGR-001", "IGR-002", "IGR-003", "IGR-004", "IGR-005" }, all.Select(c => c.Id));
		Assert.Equal("Samurai Tron", CharacterManager.GetCharacterById("IGR-004").Name);
		Assert.Equal("IGR-005", CharacterManager.GetCharacterByName("Panda").Id);
		Assert.Equal("IGR-003", CharacterManager.GetCharacterByAtlas("Dinosaur").Id);
		Assert.Same(all[1], CharacterManager.Characters["Ninja Girl"]);
		// Unknown ids or names, and a null atlas, give null rather than throwing.
		Assert.True(CharacterManager.GetCharacterById("IGR-999") == null && CharacterManager.GetCharacterByName("Nobody") == null && CharacterManager.GetCharacterByAtlas(null) == null);
		Assert.All(all, c => Assert.All(c.Colors, col => Assert.Same(c, col.Parent)));
	}

	[Fact]
	public void ElementsCarryTheCurrencyTheStoreCharges()
	{
		GameElement tron = GameElementManager.GetGameElementById("IGR-004");
		Assert.Equal(("jade", 10f), (tron.Currency[0].Type, tron.Currency[0].Value));
		// An element not sold for coins has no coin entry.
		Assert.Null(tron.Currency.GetCurrencyByCurrencyType("coin"));
		Assert.Equal("IGR-001", GameElementManager.GetGameElementById("IGL-001-002").Parent.Id);
		Assert.True(GameElementManager.GetGameElementById("IGX-404") == null && GameElementManager.GetGameElementById(null) == null);
		// Only ids whose element is of the given type count; an unknown id counts as nothing.
		Assert.Equal(1, GameElementManager.GetCountOfType(new List<string> { "IGT-MGR-001", "IGR-001", "IGX-404" }, "taunt"));
		foreach (Character c in CharacterManager.AllCharacters)
		{
			GameElementCurrency price = GameElementManager.GetGameElementById(c.Id).Currency[0];
			// The character's CurrencyType enum name, lowercased, is the element's currency type
			// string.
			Assert.Equal((c.CurrencyType.ToString().ToLower(), (float)c.CurrencyValue), (price.Type, price.Value));
			Assert.All(c.Colors, col => Assert.Equal((float)col.CurrencyValue, GameElementManager.GetGameElementById(col.Id).Currency.GetCurrencyByCurrencyType(col.CurrencyType.ToString().ToLower()).Value));
		}
		foreach (string pack in new[] { Store.PackOf3Cards, Store.PackOf6Cards, Store.PackOf9Cards })
		foreach (string cur in new[] { "coin", "jade" })
			Assert.Equal(Store.GetPriceForCardPack(pack, cur), GameElementManager.GetGameElementById(pack).Currency.GetCurrencyByCurrencyType(cur).Value);
	}
}
