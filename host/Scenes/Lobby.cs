// Part of the host: the Lobby scene. NetworkController runs the multiplayer lobby, LobbyTutorial the
// tutorial's (race type "t"), on one object sharing the podium of four seats, the taunt buttons and
// the status; the card row, friends and map panels, closed popups, and the NetManager kept into the race.
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterLobby()
	{
		AddScene("Lobby", BuildLobby);
		// The bot clients: the game's own AI players of the room's map join, and told to instantiate
		// their racer, they do what the game playing as AI does (NetManager.InstantiatePlayer); here
		// it shows the bot's name, as a bot's racer does on other clients.
		PhotonNetwork.BotMaker = () =>
		{
			LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(NetManager.instance.GetCurrentLevelNumberFromRoom());
			PlayerInfo ai = AILevelManager.GetAIForMap(level.MapName, PhotonNetwork.playerList.Select(p => new PlayerInfo { m_sCharacterName = BotCharacter(p) }).ToList());
			return new PhotonPlayer { name = ai.m_sUserName, customProperties = new Hashtable { ["pn"] = ai.m_sPlayerName, ["cr"] = ai.m_sCharacterAtlas, ["cl"] = ai.m_sCharacterColor,
				["av"] = ai.m_AvatarURL, ["ib"] = true, ["pl"] = 1, ["rp"] = 0, ["p1"] = 0, ["p2"] = 0, ["p3"] = 0 } };
		};
		PhotonNetwork.BotRpc = (bot, method, args) =>
		{
			if (method != "InstantiatePlayer") return;
			NetManager.instance.photonView.RPC("InstantiateAIPlayer", PhotonNetwork.player, bot.name, BotCharacter(bot), args[0]);
			NetManager.instance.m_PlayerControllerList.Last().m_PlayerInfo.m_sPlayerName = (string)bot.customProperties["pn"];
		};
	}

	static string BotCharacter(PhotonPlayer p) { return CharacterManager.GetCharacterByAtlas((string)p.customProperties["cr"]).Name; }

	static void BuildLobby()
	{
		Add("NetManager", typeof(PhotonView), typeof(NetManager), typeof(NetworkStartTime));
		GameObject go = Add("Lobby", Add("UI Root", typeof(UIPanel), typeof(UICamera)), typeof(AudioSource), typeof(NetworkController), typeof(LobbyTutorial));
		var nc = go.GetComponent<NetworkController>();
		var lt = go.GetComponent<LobbyTutorial>();
		Put(nc, go, "m_BackgroundTexture", "m_Panel");
		nc.m_BackgroundTexture.width = 800;
		nc.m_BackgroundTexture.height = 480;
		foreach (string f in new[] { "m_Status", "m_PlayersGrid", "m_BuyCardsButton", "m_ChangeMapButton", "m_TauntsGrid" })
			StillTween(Put(nc, go, f).AddComponent<TweenPosition>());
		foreach (string f in new[] { "m_GreetingsTauntButton", "m_BragTauntButton", "m_InsultTauntButton", "m_FarewellTauntButton" })
			Put(nc, nc.m_TauntsGrid, f).AddComponent<BoxCollider>();
		Put(nc, go, "m_MapNameAnchor", "m_MapName").SetActive(false);
		GameObject hud = Put(nc, go, "m_CoinsHud");
		StillTween(Put(nc.m_CoinsHud, hud, "m_Content").AddComponent<TweenPosition>());

		// The card row: a card of each power (its column as the controller places it), a toggle that calls the controller.
		Put(nc, go, "m_SpecialPowersScroll", "m_SpecialPowersScrollContent");
		StillTween(nc.m_SpecialPowersScrollContent.AddComponent<TweenPosition>());
		Put(nc, nc.m_SpecialPowersScrollContent, "m_BoostGridLeftArrow");
		Put(nc, nc.m_SpecialPowersScrollContent, "m_BoostCardGrid");
		GameObject card = Resources.Load<GameObject>("Prefabs/Items/LobbyCardItem");
		nc.m_SpecialPowers = new[] { PowerUpType.Shuriken, PowerUpType.Shield, PowerUpType.Trap, PowerUpType.SuperRun, PowerUpType.PortalGun, PowerUpType.HomingRocket,
			PowerUpType.Doubler, PowerUpType.Tripler, PowerUpType.Fourplay }.Select(p =>
		{
			var item = Object.Instantiate(card).GetComponent<LobbyCardItem>();
			item.name = "Card" + p;
			item.transform.SetParent(nc.m_BoostCardGrid.transform, false);
			item.m_PowerType = p;
			EventDelegate.Add(item.GetComponent<UIToggle>().onChange, nc.OnSpecialPowerCheckBoxTap);
			return item;
		}).ToList();
		nc.m_LobbyCardsAnimationPrefab = Resources.Load<GameObject>("Prefabs/Items/CardsAnimation");

		// The seats: the first is the player's (its character tagged Player); a free power slot is a disabled sprite.
		GameObject bubble = Resources.Load<GameObject>("Prefabs/Items/LobbySpeechBubble");
		for (int i = 1; i <= 4; i++)
		{
			GameObject seat = Add("Seat" + i, nc.m_PlayersGrid.gameObject);
			var w = new ConnectedPlayersWidget
			{
				m_Index = i, m_PlayerName = Add("PlayerName", seat, typeof(UILabel)).GetComponent<UILabel>(), m_PlayerCharacter = Add("Character", seat, typeof(SkeletonAnimation)),
				m_Particles = Add("Particles", seat, typeof(ParticleSystem)), m_SpawnParticlesParent = Add("SpawnParticles", seat), m_MyIndicator = Add("MyIndicator", seat),
				m_fbPic = Add("Picture", seat, typeof(PicSetter)).GetComponent<PicSetter>(),
				m_SpeechBubble = Object.Instantiate(bubble).GetComponent<LobbySpeechBubble>()
			};
			w.m_SpeechBubble.transform.SetParent(seat.transform, false);
			if (i == 1) w.m_PlayerCharacter.tag = "Player";
			UISprite[] powers = Enumerable.Range(1, 3).Select(n => Add("Power" + n, seat, typeof(UISprite), typeof(TweenPosition)).GetComponent<UISprite>()).ToArray();
			foreach (UISprite power in powers) { power.enabled = false; StillTween(power.GetComponent<TweenPosition>()); }
			w.m_Power_01 = powers[0]; w.m_Power_02 = powers[1]; w.m_Power_03 = powers[2];
			nc.m_ConnectedPlayerNames.Add(w);
		}

		// The friends race's panel slides in with the map name; the map selector opens over it.
		StillTween(Put(nc, go, "m_FriendsSelectionContent").AddComponent<TweenPosition>());
		FriendsEditPopupScript friends = Put(nc, nc.m_FriendsSelectionContent, "m_FriendsPanel").GetComponent<FriendsEditPopupScript>();
		Put(friends, friends.gameObject, "m_RefreshButton").AddComponent<BoxCollider>();
		friends.m_AddFriendPopupPrefab = Resources.Load<GameObject>("Prefabs/Items/AddFriendPopup");
		nc.m_CoinsHud.m_Popup = Put(nc, go, "m_Popup").GetComponent<AlertPopupScript>();
		foreach (GameObject closed in new[] { nc.m_Popup.gameObject, Put(nc, go, "m_CoinsTradePopup"), Put(nc, go, "m_MapSelector"), Put(nc, go, "m_JoinRoomFailedSection", "m_JoinRoomFailedMessage"),
			Put(nc, go, "m_CardSelectPopup", "m_CardSelectOkButton"), Put(nc, go, "m_FBIntroPopup", "m_FBIntroLoginButton", "m_FBIntroCloseButton"),
			Put(nc, go, "m_NoFriendsTutorial", "m_NoFriendsTutorialOkButton"), Put(nc, go, "PurchaseLoading", "PurchaseLoadingLabel"), Put(nc, go, "m_FBConnectMessage") })
			closed.SetActive(false);

		// The tutorial's lobby shows the same seats, buttons and status.
		lt.m_BackgroundTexture = nc.m_BackgroundTexture; lt.m_StartGameButton = Put(nc, go, "m_StartGameButton"); lt.m_Status = nc.m_Status; lt.m_BackButton = Put(nc, go, "m_BackButton");
		lt.m_PlayersGrid = nc.m_PlayersGrid; lt.m_Popup = nc.m_Popup; lt.m_ConnectedPlayerNames = nc.m_ConnectedPlayerNames; lt.m_TauntsGrid = nc.m_TauntsGrid;
		lt.m_GreetingsTauntButton = nc.m_GreetingsTauntButton; lt.m_BragTauntButton = nc.m_BragTauntButton; lt.m_InsultTauntButton = nc.m_InsultTauntButton;
		lt.m_FarewellTauntButton = nc.m_FarewellTauntButton; lt.m_Panel = nc.m_Panel; lt.m_CardsSection = nc.m_SpecialPowersScroll;
		lt.m_FriendsSection = nc.m_FriendsSelectionContent; lt.m_MapNameSection = nc.m_MapNameAnchor; lt.m_CoinsHud = nc.m_CoinsHud.gameObject;
	}
}
