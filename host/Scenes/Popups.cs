// Part of the host: the popups that the game loads from Resources by name, templates of the screens'
// list items and notices (for the scene builders' prefab fields, under "Prefabs/Items/"), and the
// fields that the game sets itself, which the inspector fill must leave null.
using System;
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterPopups()
	{
		// Screens are never blank children; popups loaded when null must stay null until then.
		foreach (string skip in new[] { "MainMenu", "StoreScene", "GameOverScene", "UserRegistrationPopupScript.m_Target", "FBConnectScript.m_Parent",
			"AddFriendPopupScript.m_Target", "PopUp.m_ListenerObject", "CenterOnObject.dragPanel", "MainMenu.m_Credits", "MainMenu.m_FBConnectedPopup",
			"MainMenu.m_MultiplayerUnlockedPopup", "MainMenu.m_JoinLeaguePopup", "MainMenu.m_HelpScript", "GameOverScene.m_JoinLeaguePopup", "GameOverScene.m_SingleCardUnlock" })
			NoFill.Add(skip);

		// Keys are the exact paths that the scene builders pass to Resources.Load. Results calls
		// ToastTemplate directly as well, so it can build both toasts inside its own scene.
		AddPrefab("Prefabs/MissionToast", () => ToastTemplate("MissionToast", typeof(MissionToastScript)));
		AddPrefab("Prefabs/AchievementToast", () => ToastTemplate("AchievementToast", typeof(AchievementToastScript)));
		AddPrefab("Prefabs/JoinLeaguePopup", () => Add("JoinLeaguePopup", typeof(UIPanel), typeof(JoinLeaguePopup)));
		AddPrefab("Prefabs/CreditsPopup", CreditsPopupTemplate);
		AddPrefab("Prefabs/GameHelpPrefab", () => Add("GameHelpPopup", typeof(HelpTutorialPopupScript)));
		AddPrefab("Prefabs/SingleCardUnlockPrefab", () => Add("SingleCardUnlockPopup", typeof(SingleCardUnlockScript)));
		// The popup gets a child named Content that carries a disabled TweenScale; WithTween
		// returns the popup object itself, not the child.
		AddPrefab("Prefabs/MultiplayerUnlockedPrefab", () => WithTween<TweenScale>(Add("MultiplayerUnlockedPopup", typeof(MultiplayerUnlockPopupScript)), "Content"));
		AddPrefab("Prefabs/FBConnectedPrefab", () => Add("FBConnectedPopup", typeof(FBConnectedPopupScript)));
		AddPrefab("Prefabs/LobbyTutorialSenseiMessage", () => Add("LobbyTutorialSenseiMessage", typeof(UIPanel)));

		// GameInvite carries the MainPrefab tag, the same tag as the FriendRequest template in
		// Boot.
		AddPrefab("Prefabs/Items/GameInvite", () => { GameObject go = Add("GameInvite", typeof(GameInvitePrefab)); go.tag = "MainPrefab"; return go; });
		AddPrefab("Prefabs/Items/FriendOnlineNotification", () => Add("FriendOnlineNotification", typeof(FriendOnlineNotificationPrefab)));
		AddPrefab("Prefabs/Items/AddFriendPopup", () => Add("AddFriendPopup", typeof(AddFriendPopupScript)));
		AddPrefab("Prefabs/Items/CardsAnimation", CardsAnimationTemplate);
		AddPrefab("Prefabs/Items/LobbyCardItem", LobbyCardItemTemplate);
		AddPrefab("Prefabs/Items/MyCardItem", () => Add("MyCardItem", typeof(UITexture), typeof(BoxCollider), typeof(MyCardItemPrefab)));
		AddPrefab("Prefabs/Items/StoreItem", StoreItemTemplate);
		AddPrefab("Prefabs/Items/TauntPackItem", () => Add("TauntPackItem", typeof(BoxCollider), typeof(TauntPackItemPrefab)));
		AddPrefab("Prefabs/Items/TauntItem", () => Add("TauntItem", typeof(BoxCollider), typeof(TauntInfoPrefab)));
		AddPrefab("Prefabs/Items/SpecialOfferItem", SpecialOfferItemTemplate);
		AddPrefab("Prefabs/Items/InAppItem", () => Add("InAppItem", typeof(BoxCollider), typeof(StoreUIInAppItemDetails)));
		AddPrefab("Prefabs/Items/WinningLeagueItem", () => Add("WinningLeagueItem", typeof(WinningLeagueItemPrefab)));
		AddPrefab("Prefabs/Items/PlayerResultItem", PlayerResultItemTemplate);
		// The speech bubble template starts inactive, and Unity's Instantiate copies that state,
		// so clones start hidden until a script activates them.
		AddPrefab("Prefabs/Items/LobbySpeechBubble", () => { GameObject go = Add("SpeechBubble", typeof(LobbySpeechBubble)); go.SetActive(false); return go; });
	}

	/// <summary>A child named name under go carrying a still tween T; returns go.</summary>
	static GameObject WithTween<T>(GameObject go, string name) where T : UITweener
	{
		// The tween is disabled, so it stays still until a script enables it.
		Add(name, go, typeof(T)).GetComponent<T>().enabled = false;
		return go;
	}

	static GameObject ToastTemplate(string name, Type script)
	{
		GameObject go = Add(name, typeof(UIPanel), typeof(TweenPosition), script);
		go.GetComponent<TweenPosition>().enabled = false;
		// Reflection binds the tween by name. The script passed in must declare a public instance
		// field m_PositionTween that can hold a TweenPosition, which is true of both toast scripts
		// registered above.
		script.GetField("m_PositionTween").SetValue(go.GetComponent(script), go.GetComponent<TweenPosition>());
		return go;
	}

	static GameObject CreditsPopupTemplate()
	{
		// The scroll view sits beside the Content child under the popup, not inside it.
		GameObject go = WithTween<TweenPosition>(Add("CreditsPopup", typeof(CreditsScript)), "Content");
		go.GetComponent<CreditsScript>().m_CreditsScroll = Add("CreditsScroll", go, typeof(UIPanel), typeof(UIScrollView)).GetComponent<UIScrollView>();
		return go;
	}

	/// <summary>The pack and three cards: each card flies (position, scale), its back and front turn.</summary>
	static GameObject CardsAnimationTemplate()
	{
		GameObject go = Add("CardsAnimation", typeof(CardsAnimation));
		var cards = go.GetComponent<CardsAnimation>();
		for (int i = 1; i <= 3; i++)
		{
			// The card object itself carries the position and scale tweens that make it fly.
			GameObject card = Add("Card" + i, go, typeof(TweenPosition), typeof(TweenScale));
			GameObject back = Add("Back", card, typeof(UITexture), typeof(TweenRotation));
			GameObject front = Add("Front", card, typeof(UITexture), typeof(TweenRotation), typeof(TweenScale));
			// GetComponentsInChildren with true also returns the card's own components and those
			// on inactive children. That makes five tweens per card, all disabled: position and
			// scale on the card, rotation on the back, rotation and scale on the front.
			foreach (UITweener tween in card.GetComponentsInChildren<UITweener>(true)) tween.enabled = false;
			// Field names are built from the index: for i = 2 the loop sets m_Card2, m_Card2Back
			// and m_Card2Front. CardsAnimation must declare all nine fields as public.
			typeof(CardsAnimation).GetField("m_Card" + i).SetValue(cards, card);
			typeof(CardsAnimation).GetField("m_Card" + i + "Back").SetValue(cards, back.GetComponent<UITexture>());
			typeof(CardsAnimation).GetField("m_Card" + i + "Front").SetValue(cards, front.GetComponent<UITexture>());
		}
		return go;
	}

	/// <summary>A card toggle; its count sits in a badge that a locked card hides.</summary>
	static GameObject LobbyCardItemTemplate()
	{
		GameObject go = Add("LobbyCardItem", typeof(BoxCollider), typeof(UIToggle), typeof(LobbyCardItem));
		// The count label sits two levels down, under a CountBadge child, so hiding the badge also
		// hides the count.
		go.GetComponent<LobbyCardItem>().m_CardCount = Add("CardCount", Add("CountBadge", go), typeof(UILabel)).GetComponent<UILabel>();
		return go;
	}

	/// <summary>A coin or jade pack; its particle effect plays (with a sound) when bought.</summary>
	static GameObject StoreItemTemplate()
	{
		GameObject go = Add("StoreItem", typeof(BoxCollider), typeof(StoreItemPrefab));
		GameObject effect = Add("ParticleEffect", go, typeof(ParticleSystem), typeof(AudioSource));
		// The effect starts inactive; the game activates it when a pack is bought.
		effect.SetActive(false);
		go.GetComponent<StoreItemPrefab>().ParticleEffect = effect;
		return go;
	}

	static GameObject SpecialOfferItemTemplate()
	{
		GameObject go = Add("SpecialOfferItem", typeof(BoxCollider), typeof(SpecialOfferItemPrefab));
		// The thumbnail's UITexture and its ImageDownloader share one object.
		go.GetComponent<SpecialOfferItemPrefab>().OfferThumbnail = Add("OfferThumbnail", go, typeof(UITexture), typeof(ImageDownloader)).GetComponent<UITexture>();
		return go;
	}

	/// <summary>The add-friend button grows in (a still tween); each used card sits in its own slot.</summary>
	static GameObject PlayerResultItemTemplate()
	{
		// Fields that are not set here are left to the fill that BuildPrefab runs over every
		// object of the built template.
		GameObject go = Add("PlayerResultItem", typeof(PlayerResultItem));
		var item = go.GetComponent<PlayerResultItem>();
		item.m_AddFriendButton = Add("AddFriendButton", go, typeof(BoxCollider), typeof(TweenScale));
		item.m_AddFriendButton.GetComponent<TweenScale>().enabled = false;
		item.m_AddFriendButton.SetActive(false);
		item.m_CardPanel = Add("CardPanel", go);
		// Each of the three slots is its own child of CardPanel, with a sprite named Card inside
		// it. For example, m_CardUsed_02 is CardPanel/CardSlot2/Card.
		item.m_CardUsed_01 = Add("Card", Add("CardSlot1", item.m_CardPanel), typeof(UISprite)).GetComponent<UISprite>();
		item.m_CardUsed_02 = Add("Card", Add("CardSlot2", item.m_CardPanel), typeof(UISprite)).GetComponent<UISprite>();
		item.m_CardUsed_03 = Add("Card", Add("CardSlot3", item.m_CardPanel), typeof(UISprite)).GetComponent<UISprite>();
		return go;
	}
}
