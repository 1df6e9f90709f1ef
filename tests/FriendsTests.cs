using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon.Chat;
using Xunit;

public class FriendsTests
{
	/// <summary>A call of the other player's phone to the server stand-in; its result.</summary>
	static JsonNode Api(string path, JsonObject fields)
	{
		using var client = new HttpClient();
		string url = Environment.GetEnvironmentVariable("GAME_API_URL") + path;
		return JsonNode.Parse(client.PostAsync(url, new StringContent(fields.ToJsonString())).Result.Content.ReadAsStringAsync().Result)["result"];
	}

	static string Rows()
	{
		return string.Join("|", UnityEngine.Object.FindObjectsOfType<FriendsPlayItemPrefab>().Where(i => i.gameObject.activeInHierarchy).Select(i => i.m_Name.text + ": " + i.m_Status.text));
	}

	/// <summary>The game's player, registered through the game, and another registered by the test; the other's session.</summary>
	static string StartWithAnotherPlayer(out string me, out string other)
	{
		me = "fr" + Guid.NewGuid().ToString("N").Substring(0, 8);
		other = me + "b";
		TestGame.StartRegistered(me);
		return (string)Api("player/register", new JsonObject { ["un"] = other, ["nm"] = other, ["did"] = "other" })["session_id"];
	}

	[Fact]
	public void AFriendRequestAcceptedInTheFriendsCenterMakesBothPlayersFriends()
	{
		string sid = StartWithAnotherPlayer(out string me, out string other);
		Api("request/addfriend", new JsonObject { ["un"] = other, ["sid"] = sid, ["nm"] = other, ["to"] = me, ["sg"] = "s1" });

		TestGame.Tap("m_FriendInvitesButton");
		Assert.True(TestGame.RunUntil(() => Rows() == other + ": Friend request"), Rows());
		// An answer that cannot reach the server leaves the request to answer again.
		string url = Environment.GetEnvironmentVariable("GAME_API_URL");
		Environment.SetEnvironmentVariable("GAME_API_URL", "http://127.0.0.1:1/");
		TestGame.Tap("m_AcceptButton");
		Environment.SetEnvironmentVariable("GAME_API_URL", url);
		Assert.True(TestGame.RunUntil(() => UnityEngine.GameObject.Find("m_AcceptButton") != null), Rows());
		TestGame.Tap("m_AcceptButton");
		Assert.True(TestGame.RunUntil(() => Rows() == other + ": Offline"), Rows());
		Assert.True(NinjumpAPI.Friends.IsFriendsWith(other));
		Assert.Empty(GameManager.Instance.RequestManagerInstance.FriendRequests);
		Assert.Equal(me, (string)Api("friend/all", new JsonObject { ["un"] = other, ["sid"] = sid })["friends"][0]["un"]);

		// The add-friend popup answers oneself, a friend and an unknown name with the game's messages.
		TestGame.Tap("m_AddFriendsButton");
		TestGame.Send("AddFriendPopup", "OnUsernameSubmit", me);
		Assert.Equal("Cannot add yourself to your friends list.", TestGame.Label("m_Message"));
		TestGame.Send("AddFriendPopup", "OnUsernameSubmit", other);
		Assert.Equal("This user is already your friend.", TestGame.Label("m_Message"));
		TestGame.Send("AddFriendPopup", "OnUsernameSubmit", other + "x");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Message") == "No player has this username."));

		TestGame.Tap("AddFriendPopup/m_CloseButton");
		TestGame.Tap("m_RemoveButton");
		Assert.True(TestGame.RunUntil(() => Rows() == ""), Rows());
		Assert.Empty(Api("friend/all", new JsonObject { ["un"] = other, ["sid"] = sid })["friends"].AsArray());
	}

	/// <summary>The other player's game on the chat relay: online once connected, keeping what reaches it.</summary>
	class OtherChat : IChatClientListener
	{
		public readonly ChatClient Client;
		public readonly List<IDictionary<string, object>> Messages = new List<IDictionary<string, object>>();
		public OtherChat(string user) { Client = new ChatClient(this); Client.Connect("", "1.0", user); }
		public void OnConnected() { Client.SetOnlineStatus(1); }
		public void OnDisconnected() { }
		public void OnPrivateMessage(string sender, object message, string channelName) { Messages.Add(message as IDictionary<string, object>); }
		public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
	}

	[Fact]
	public void AFriendsPresenceAndInvitesTravelOverTheChat()
	{
		string sid = StartWithAnotherPlayer(out string me, out string other);
		Api("request/addfriend", new JsonObject { ["un"] = other, ["sid"] = sid, ["nm"] = other, ["to"] = me, ["sg"] = "s1" });
		Api("request/updatefriend", new JsonObject { ["un"] = me, ["sid"] = NinjumpAPI.SessionId, ["from"] = other, ["ac"] = true });
		// A registered game's start connects the chat; the other game, still closed, is offline there.
		TestGame.Restart();
		TestGame.Tap("m_FriendInvitesButton");
		Assert.True(TestGame.RunUntil(() => Rows() == other + ": Offline"), Rows());

		// The other game starts: my list shows it online and the notice appears; its chat invite reaches my requests.
		var chat = new OtherChat(other);
		Assert.True(TestGame.RunUntil(() => { chat.Client.Service(); return Rows() == other + ": Online"; }), Rows());
		Assert.Equal(other + " is online", Assert.Single(UnityEngine.Object.FindObjectsOfType<FriendOnlineNotificationPrefab>()).m_Message.text);
		chat.Client.SendPrivateMessage(me, new Dictionary<string, object> { ["ty"] = "race", ["un"] = other, ["rm"] = "room-b", ["sg"] = "s2", ["ct"] = 1L });
		Assert.True(TestGame.RunUntil(() => GameManager.Instance.RequestManagerInstance.LatestRaceInviteRequest?.RoomName == "room-b"));

		// The other game quits: it shows offline.
		chat.Client.Disconnect();
		Assert.True(TestGame.RunUntil(() => Rows() == other + ": Offline"), Rows());

		// It starts again: my friends lobby shows it online, and my race invite reaches it by chat and by the server.
		chat.Client.Connect("", "1.0", other);
		Assert.True(TestGame.RunUntil(() => { chat.Client.Service(); return Rows() == other + ": Online"; }), Rows());
		TestGame.Tap("m_CloseButton");
		TestGame.Tap("m_FBRaceButton");
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.inRoom && Rows() == other + ": Online"), Rows());
		TestGame.Tap("m_InviteButton");
		string room = PhotonNetwork.room.name;
		Assert.True(TestGame.RunUntil(() => { chat.Client.Service(); return chat.Messages.Any(m => (string)m["ty"] == "race" && (string)m["rm"] == room); }));
		Assert.True(TestGame.RunUntil(() => Api("request/race", new JsonObject { ["un"] = other, ["sid"] = sid })["requests"].AsArray().Any(r => (string)r["rm"] == room)));
		JuneNetworking.Disconnect();
		TestGame.Run(40);
	}

	static Request Req(string type, string from, long created, string signature, string room = null)
	{
		return new Request(new Dictionary<string, object> { ["un"] = from, ["ct"] = created, ["sg"] = signature, ["rm"] = room }, type);
	}

	[Fact]
	public void RequestManagerDropsCopiesAndDismissedAndKeepsTheNewest()
	{
		var manager = new RequestManager(null);
		var shown = new List<string>();
		manager.OnNewFriendRequest += r => shown.Add(r.SenderUsername);
		manager.OnNewRaceInviteRequest += r => shown.Add(r.RoomName);
		manager.UpdateRequests(new List<Request> { Req("friend", "bob", 100, "f1"), Req("friend", "carl", 300, "f2"), Req("race", "bob", 200, "r1", "room1") });
		// One notice per type, for the newest; the chat's copy of a known request adds nothing.
		Assert.Equal(new[] { "carl", "room1" }, shown);
		manager.UpdateRequests(new List<Request> { Req("friend", "bob", 100, "f1-chat") });
		Assert.Equal(new[] { "carl", "bob" }, manager.FriendRequests.Select(r => r.SenderUsername));
		Assert.Equal("carl", manager.LatestFriendRequest.SenderUsername);

		// A dismissed request stays away when fetched again; a new one from the sender comes in.
		manager.RemoveRequestBySignature("f2");
		manager.UpdateRequests(new List<Request> { Req("friend", "carl", 300, "f2") });
		Assert.Equal("bob", manager.LatestFriendRequest.SenderUsername);
		manager.UpdateRequests(new List<Request> { Req("friend", "carl", 400, "f3") });
		Assert.Equal("carl", manager.LatestFriendRequest.SenderUsername);

		// A sender's newer race invite replaces the older; the chat's repeat of it shows it again.
		manager.UpdateRequests(new List<Request> { Req("race", "bob", 500, "r2", "room2") });
		Assert.Equal("room2", Assert.Single(manager.RaceInviteRequests).RoomName);
		manager.UpdateRequests(new List<Request> { Req("race", "bob", 500, "r2", "room2") }, true);
		Assert.Equal(new[] { "carl", "room1", "carl", "room2", "room2" }, shown);
		manager.RemoveRaceRequestByRoomName("room2");
		Assert.Equal(2, manager.NewRequestCount);
	}

	[Fact]
	public void ALeaguesRankFollowsItsPlayersMedals()
	{
		string sid = StartWithAnotherPlayer(out string me, out string rival);
		Api("league/create", new JsonObject { ["un"] = rival, ["sid"] = sid });
		Api("race/end", new JsonObject { ["un"] = rival, ["sid"] = sid, ["pos"] = 1 });
		League league = null;
		NinjumpAPI.CreateLeague(l => league = l);
		Assert.True(TestGame.RunUntil(() => league != null));
		List<string> names = league.Players.Select(p => p.Username).ToList();
		Assert.True(names.IndexOf(rival) < names.IndexOf(me));
		Assert.Equal(names.IndexOf(me) + 1, league.OwnerRank);

		// My race's medals reach my row; a racer with as many medals does not rank above me, one with more does.
		league.UpdateOwnerStats(new PlayerStat(new Dictionary<string, object> { ["md"] = 3L }));
		int rank = league.UpdatedMedalsAndGetRank(new[] { me });
		Assert.Equal((3, 3), (league.Owner.Medals, league.Players.Find(p => p.Username == rival).Medals));
		Assert.Equal(rank + 1, league.UpdatedMedalsAndGetRank(new[] { "someone", rival, me }));
		Assert.Equal(5, league.Players.Find(p => p.Username == rival).Medals);
	}

	[Fact]
	public void TheLeaguesSceneOffersToJoinThenShowsTheLeagueInRankOrder()
	{
		string sid = StartWithAnotherPlayer(out string me, out string rival);
		Api("league/create", new JsonObject { ["un"] = rival, ["sid"] = sid });
		Api("race/end", new JsonObject { ["un"] = rival, ["sid"] = sid, ["pos"] = 1 });
		// Level 4 unlocks leagues: MainMenu shows its button on the next start.
		Api("race/end", new JsonObject { ["un"] = me, ["pos"] = 4, ["xp"] = 500 });
		TestGame.Restart();
		Assert.True(TestGame.RunUntil(() => UnityEngine.GameObject.Find("m_LeaguesButton") != null));

		TestGame.Tap("m_LeaguesButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Title") == "Join a league"));
		TestGame.Key(UnityEngine.KeyCode.Escape);
		// MainMenu's buttons answer half a second after it starts.
		Assert.True(TestGame.RunUntil(() => UnityEngine.Application.loadedLevelName == "MainMenu"));
		TestGame.Run(60);

		TestGame.Tap("m_LeaguesButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Title") == "Join a league"));
		TestGame.Tap("m_JoinButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_LeagueTitle") == "BRONZE LEAGUE"));
		string rows = string.Join("|", UnityEngine.Object.FindObjectOfType<LeaguesScene>().m_PlayersGrid.transform.Cast<UnityEngine.Transform>()
			.Select(t => t.GetComponent<WinningLeagueItemPrefab>()).Select(r => r.m_Rank.text + " " + r.m_PlayerName.text + " " + r.m_Medals.text + " " + r.m_YouIcon.activeSelf));
		// Other tests' players share the league: the rows are the server's standings, my rival's above mine.
		JsonArray standings = Api("league/get", new JsonObject { ["un"] = me })["league"]["pl"].AsArray();
		Assert.Equal(string.Join("|", standings.Select((p, i) => (i + 1) + " " + p["ps"]["nm"] + " " + p["md"] + " " + ((string)p["un"] == me))), rows);
		Assert.Matches(" " + rival + " 3 False\\|.* " + me + " 0 True$", rows);
		TestGame.Run(1);
		Assert.StartsWith("11h : 5", TestGame.Label("m_TimeRemaining"));
		Assert.Null(TestGame.Label("m_Title"));

		TestGame.Tap("m_BackButton");
		Assert.True(TestGame.RunUntil(() => UnityEngine.Application.loadedLevelName == "MainMenu"));
	}
}
