// The plain stand-in of the game's server: a small HTTP server on 127.0.0.1 that answers every
// end-point of the game's API client (src/NinjumpDashAPIClient.cs: a JSON POST to /group/action)
// from what earlier requests stored, in memory. Prices, level rewards, missions and achievements
// come from the game's data files (src/Resources, copied beside it).
// Start: dotnet run --project stubs/GameServer -- [port] [app version]   (defaults 8642, 1.0)
// The same program runs the chat relay (ChatRelay.cs) on the next port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
		new GameServer(args.Length > 1 ? args[1] : "1.0").Start(port);
		new ChatRelay().Start(port + 1);
		Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/, chat relay on 127.0.0.1:" + (port + 1));
		Thread.Sleep(Timeout.Infinite);
	}
}

public class GameServer
{
	// Answer fields, as NinjumpDash.APISchemas names them.
	const string SessionId = "session_id", Player = "player", NotFound = "not_found", Valid = "valid", Killed = "killed", Facebook = "facebook",
		GameCenter = "game_center", GooglePlay = "google_play", Exists = "exists", AutoLogin = "auto_login", Created = "created", Updated = "updated",
		Username = "username", LeaderBoard = "leaderboard", Invited = "invited", Requests = "requests", FriendRequests = "friend_requests",
		RaceRequests = "race_requests", Accepted = "accepted", AppVersion = "app_version", Friends = "friends", Removed = "removed",
		PlayerStats = "player_stats", AlreadyExists = "already_exists", Unlocked = "unlocked", Gifts = "gifts", InApp = "in_app", InGame = "in_game",
		Success = "success", Fraud = "fraud", Cards = "cards", Gift = "gift", TimeStamp = "time_stamp", Offers = "offers", Offer = "offer",
		CurrencyValue = "currency_value", CurrencyType = "currency_type", ServerTimeStamp = "server_time_stamp", Claimed = "claimed",
		Updates = "updates", Data = "data", Rewards = "rewards", AmountValue = "amount_value", GameElementId = "game_element_id",
		Character = "character", CharacterTrialOffers = "character_trial_offers", DailyMission = "daily_mission", EndTime = "end_time",
		SettingKey = "key", SettingValue = "value", GiftId = "id", GiftUser = "username", GiftType = "gift_type", GiftValue = "gift_value",
		GiftCreated = "created_time_stamp";
	static readonly string[] LeagueTypes = { "bronze", "silver", "gold", "platinum" };
	const int LeagueHours = 12, LeagueSize = 20, HourlyCoins = 50, VideoCoins = 20, TrialSeconds = 600;

	class Account
	{
		public JsonObject Doc;
		public string Password = "", Session, Device, GameCenterId, GooglePlayId, GameCircleId;
		public (string Token, string DeviceType, string Device, string TimeZone) Push;
		public List<string> Friends = new List<string>();
		public long HourlyClaimed, DailyClaimed, MissionsEnd;
		public int DailyDay, LeagueMedals;
		public JsonArray Missions;
		public JsonObject Achievements = new JsonObject(), Trials = new JsonObject();
		public HashSet<string> Races = new HashSet<string>(), OffersBought = new HashSet<string>();
		public List<JsonObject> Gifts = new List<JsonObject>();
		public LeagueRoom League;
		public string Name { get { return (string)Doc["un"]; } }
	}

	class LeagueRoom
	{
		public string Id, Type;
		public long End;
		public List<Account> Members = new List<Account>();
	}

	class Invite
	{
		public string Type, To;
		public JsonObject Doc;
	}

	// The offers on sale and what each gives: a bonus crate of cards and Samurai Tron (the home offer) bought in the
	// app store, Dinosaur bought in jade.
	static readonly Dictionary<string, string[]> OfferContents = new Dictionary<string, string[]> { ["OFF-007"] = new[] { "IGD-003" },
		["OFF-001"] = new[] { "IGR-004", "IGL-004-001" }, ["OFF-002"] = new[] { "IGR-003", "IGL-003-001" } };
	static readonly byte[] Picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

	HttpListener _Listener;
	readonly string _Version;
	string _Url;
	readonly Dictionary<string, Account> _Players = new Dictionary<string, Account>();
	readonly Dictionary<string, (Account Player, string Device)> _Sessions = new Dictionary<string, (Account, string)>();
	readonly List<Invite> _Invites = new List<Invite>();
	readonly List<LeagueRoom> _Leagues = new List<LeagueRoom>();
	readonly Dictionary<string, Func<JsonObject, Account, JsonObject>> _Routes;
	readonly JsonArray _Elements, _Levels, _MissionPool, _AchievementList;
	readonly Random _Random = new Random();

	static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }
	static long NextMidnight { get { return (Now / 86400 + 1) * 86400; } }

	/// <summary>version: the app version that the server announces as the newest.</summary>
	public GameServer(string version = "1.0")
	{
		_Version = version;
		_Elements = LoadData("InGameElements", "InGameElements");
		_Levels = LoadData("PlayerLevel", "PlayerLevel");
		_MissionPool = LoadData("DailyMissions", "missions");
		_AchievementList = LoadData("Achievements", "achievements");
		_Routes = new Dictionary<string, Func<JsonObject, Account, JsonObject>>
		{
			["status/ping"] = (q, a) => Ok(new JsonObject { ["status"] = "OK" }),
			["status/version"] = (q, a) => Ok(new JsonObject { ["vr"] = _Version }),
			["session/create"] = (q, a) => a == null ? Fail("Player not found.", null, new JsonObject { [NotFound] = true })
				: Ok(new JsonObject { [SessionId] = NewSession(a, Str(q, "did")), [Player] = a.Doc.DeepClone() }),
			["session/check"] = (q, a) => Ok(new JsonObject { [Valid] = a != null && a.Session != null && a.Session == Str(q, "sid") }),
			["session/kill"] = (q, a) => { if (a != null) { a.Session = null; } return Ok(new JsonObject { [Killed] = a != null }); },
			["player/checklogins"] = (q, a) => Ok(new JsonObject { [Facebook] = Has(a, "fbid"), [GameCenter] = a?.GameCenterId != null, [GooglePlay] = a?.GooglePlayId != null }),
			["player/checkusername"] = (q, a) => Ok(new JsonObject { [Exists] = a != null }),
			["player/checkusernameanddevice"] = (q, a) => Ok(new JsonObject { [Exists] = a != null, [AutoLogin] = a != null && a.Device == Str(q, "did") }),
			["player/verify"] = Verify,
			["player/forgotpassword"] = (q, a) => Ok(new JsonObject { [Updated] = Has(a, "em") }),
			["player/register"] = Register,
			["player/get"] = (q, a) => Lookup(p => p.Name == Str(q, "un")),
			["player/updatepassword"] = (q, a) => { a.Password = Str(q, "pw"); a.Doc["em"] = Str(q, "em"); return Ok(new JsonObject { [Updated] = true }); },
			["player/updatefacebook"] = (q, a) => { a.Doc["fbid"] = Str(q, "id"); return Ok(new JsonObject { [Updated] = true }, "Facebook details updated."); },
			["player/updatepushtoken"] = (q, a) => {
				a.Push = (Str(q, "tk"), Str(q, "dt"), Str(q, "did"), Str(q, "tz"));
				Console.WriteLine("push token of " + a.Name + ": " + a.Push);
				return Ok(new JsonObject { [Updated] = true });
			},
			["player/updatecostume"] = UpdateCostume,
			["player/updatetaunt"] = UpdateTaunt,
			["player/getbyfacebook"] = (q, a) => Lookup(p => Has(p, "fbid") && (string)p.Doc["fbid"] == Str(q, "id")),
			["player/getbygamecenter"] = (q, a) => Lookup(p => p.GameCenterId != null && p.GameCenterId == Str(q, "id")),
			["player/getbygoogleplay"] = (q, a) => Lookup(p => p.GooglePlayId != null && p.GooglePlayId == Str(q, "id")),
			["player/getbygamecircle"] = (q, a) => Lookup(p => p.GameCircleId != null && p.GameCircleId == Str(q, "id")),
			["player/updategamecenter"] = (q, a) => { a.GameCenterId = Str(q, "id"); return Ok(new JsonObject { [Updated] = true }); },
			["player/updategoogleplay"] = (q, a) => { a.GooglePlayId = Str(q, "id"); return Ok(new JsonObject { [Updated] = true }); },
			["player/updategamecircle"] = (q, a) => { a.GameCircleId = Str(q, "id"); return Ok(new JsonObject { [Updated] = true }); },
			["player/randomusername"] = (q, a) => Ok(new JsonObject { [Username] = RandomUsername() }),
			["leaderboard/global"] = (q, a) => Leaderboard(_Players.Values, q),
			["leaderboard/friends"] = (q, a) => Leaderboard(a.Friends.Select(f => _Players[f]).Append(a), q),
			["request/addfriend"] = AddFriendRequest,
			["request/addrace"] = AddRaceRequest,
			["request/friend"] = (q, a) => Ok(new JsonObject { [Requests] = InvitesTo(a, "friend") }),
			["request/race"] = (q, a) => Ok(new JsonObject { [Requests] = InvitesTo(a, "race") }),
			["request/pending"] = (q, a) => Ok(new JsonObject { [FriendRequests] = InvitesTo(a, "friend"), [RaceRequests] = InvitesTo(a, "race") }),
			["request/updatefriend"] = UpdateFriendRequest,
			["request/updaterace"] = (q, a) => Ok(new JsonObject { [Accepted] = _Invites.RemoveAll(i => i.Type == "race" && i.To == a.Name && (string)i.Doc["un"] == Str(q, "from")) > 0 }),
			["friend/all"] = (q, a) => Ok(new JsonObject { [Friends] = new JsonArray(a.Friends.Select(f => (JsonNode)new JsonObject { ["un"] = f }).ToArray()) }),
			["friend/status"] = (q, a) => Ok(new JsonObject { [Friends] = new JsonArray(a.Friends.Select(f => (JsonNode)new JsonObject { ["un"] = f, ["on"] = _Players[f].Session != null }).ToArray()) }),
			["friend/remove"] = RemoveFriend,
			["race/start"] = RaceStart,
			["race/end"] = RaceEnd,
			["race/calltoaction"] = CallToAction,
			["league/get"] = (q, a) => a.League == null ? Fail("League not found.") : Ok(new JsonObject { ["league"] = LeagueDoc(a.League) }),
			["league/create"] = CreateLeague,
			["purchase/make"] = Purchase,
			["gift/get"] = (q, a) => Ok(new JsonObject { [Gift] = new JsonArray(a.Gifts.Select(g => g.DeepClone()).ToArray()) }),
			["gift/accept"] = AcceptGift,
			["offer/get"] = (q, a) => Ok(new JsonObject { [TimeStamp] = Now, [Offers] = new JsonArray(OffersFor(a).ToArray()) }),
			["offer/all"] = (q, a) => Ok(new JsonObject { [TimeStamp] = Now, [Offers] = new JsonArray(OffersFor(a).ToArray()) }),
			["offer/home"] = (q, a) => Ok(new JsonObject { [TimeStamp] = Now, [Offer] = OffersFor(a).FirstOrDefault(o => o["ch"] != null) }),
			["hourly/details"] = (q, a) => Ok(new JsonObject { [CurrencyValue] = HourlyCoins, [CurrencyType] = "coin", [ServerTimeStamp] = Now }),
			["hourly/claim"] = ClaimHourly,
			["daily/calendar"] = DailyCalendar,
			["daily/d20"] = (q, a) => Ok(new JsonObject { ["lc"] = a.DailyDay, ["data"] = new JsonArray(DayTwentyCharacters().Select(c => (JsonNode)new JsonObject {
				["ua"] = 20, ["ch"] = c, ["cl"] = FirstColour(c), ["cs"] = Owns(a, c) ? "claimed" : "unclaimed" }).ToArray()) }),
			["daily/claim"] = ClaimDaily,
			["reward/videoad"] = (q, a) => { AddStat(a, "coin", VideoCoins); return Ok(new JsonObject { [CurrencyType] = "coin", [AmountValue] = VideoCoins }); },
			["reward/action"] = RewardAction,
			["trial/player"] = (q, a) => Ok(new JsonObject { [ServerTimeStamp] = Now, [Character] = a.Trials.DeepClone() }),
			["trial/update"] = (q, a) => { a.Trials[Str(q, "ch")] = Now + TrialSeconds; return Ok(new JsonObject { [ServerTimeStamp] = Now, [Character] = a.Trials.DeepClone() }); },
			["trial/offers"] = (q, a) => Ok(new JsonObject { [ServerTimeStamp] = Now, [CharacterTrialOffers] = new JsonArray() }),
			["trial/purchaseoffers"] = (q, a) => Answer(false, string.Empty, new JsonArray()),
			["mission/get"] = GetMissions,
			["mission/update"] = (q, a) => { UpdateChallenges(q, id => Mission(a, id)); return Ok(new JsonObject { [Updated] = true }); },
			["mission/reward"] = (q, a) => {
				JsonObject m = Mission(a, Str(q, "id")), answer = Claim(a, m, m, "reward");
				AddStat(a, "dmc", (bool)answer["error"] ? 0 : 1);
				return answer;
			},
			["achievement/get"] = (q, a) => Ok((JsonObject)a.Achievements.DeepClone()),
			["achievement/update"] = (q, a) => { UpdateChallenges(q, id => (JsonObject)(a.Achievements[id] ??= new JsonObject())); return Ok(new JsonObject { [Updated] = true }); },
			["achievement/reward"] = (q, a) => Claim(a, a.Achievements[Str(q, "id")] as JsonObject, _AchievementList.FirstOrDefault(x => (string)x["id"] == Str(q, "id")) as JsonObject, Rewards),
			["settings/fetch"] = (q, a) => Ok(new JsonObject { ["data"] = new JsonArray(Settings().Select(s => (JsonNode)new JsonObject { [SettingKey] = s.Key, [SettingValue] = s.Value }).ToArray()) }),
			["data/levels"] = (q, a) => Ok(new JsonObject { [Data] = _Levels.DeepClone() }),
			["data/gameelements"] = (q, a) => Ok(new JsonObject { [Data] = _Elements.DeepClone() }),
			["file/updates"] = (q, a) => Ok(new JsonObject { [Updates] = new JsonArray() }),
		};
	}

	#region HTTP
	public void Start(int port)
	{
		_Listener = new HttpListener();
		_Url = "http://127.0.0.1:" + port + "/";
		_Listener.Prefixes.Add(_Url);
		_Listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = _Listener.GetContext(); } catch (Exception) { return; }
			try { Reply(context); } catch (Exception) { }
		}
	}

	void Reply(HttpListenerContext context)
	{
		string path = context.Request.Url.AbsolutePath.Trim('/');
		JsonObject answer = null;
		int status = 404;
		if (_Routes.TryGetValue(path, out Func<JsonObject, Account, JsonObject> route))
		{
			try
			{
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				answer = Handle(path, body.Length > 0 ? JsonNode.Parse(body).AsObject() : new JsonObject(), route);
				status = 200;
			}
			catch (Exception e)
			{
				Console.WriteLine(path + ": " + e.Message);
				status = 500;
			}
		}
		byte[] bytes = path.StartsWith("img/") ? Picture : Encoding.UTF8.GetBytes(answer == null ? "{}" : answer.ToJsonString());
		context.Response.StatusCode = path.StartsWith("img/") ? 200 : status;
		context.Response.ContentType = path.StartsWith("img/") ? "image/png" : "application/json";
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	/// <summary>
	/// A request with a session acts for the session's player. A session that a newer one of its
	/// player replaced answers "conflict" when the newer one came from another device, "expired"
	/// otherwise (as does an unknown one).
	/// </summary>
	JsonObject Handle(string path, JsonObject q, Func<JsonObject, Account, JsonObject> route)
	{
		string sid = Str(q, "sid");
		Account a = null;
		if (sid != null && path != "session/check")
		{
			if (!_Sessions.TryGetValue(sid, out var session) || session.Player.Session == null)
			{
				return Fail("Your session has expired.", "expired");
			}
			a = session.Player;
			if (a.Session != sid)
			{
				bool conflict = _Sessions[a.Session].Device != session.Device;
				return Fail(conflict ? "Your account is in use on another device." : "Your session has expired.", conflict ? "conflict" : "expired");
			}
		}
		else if (Str(q, "un") != null)
		{
			_Players.TryGetValue(Str(q, "un").ToLower(), out a);
		}
		return route(q, a);
	}

	static JsonObject Answer(bool error, string message, JsonNode result)
	{
		return new JsonObject { ["error"] = error, ["msg"] = message, ["result"] = result };
	}

	static JsonObject Ok(JsonObject result, string message = "")
	{
		return Answer(false, message, result);
	}

	static JsonObject Fail(string message, string session = null, JsonObject result = null)
	{
		JsonObject answer = Answer(true, message, result ?? new JsonObject());
		if (session != null)
		{
			answer["session"] = session;
		}
		return answer;
	}

	static string Str(JsonObject q, string key)
	{
		JsonNode node = q[key];
		return node == null ? null : node.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)node : node.ToJsonString();
	}

	static int Int(JsonObject q, string key)
	{
		return q[key] == null ? 0 : (int)Math.Round(q[key].GetValue<double>());
	}
	#endregion

	#region Players
	string NewSession(Account a, string device)
	{
		a.Session = Guid.NewGuid().ToString("N");
		_Sessions[a.Session] = (a, device);
		a.Device = device;
		return a.Session;
	}

	static bool Has(Account a, string key)
	{
		return a != null && !string.IsNullOrEmpty((string)a.Doc[key]);
	}

	static int Stat(Account a, string key)
	{
		return (int)a.Doc[key];
	}

	static void AddStat(Account a, string key, int value)
	{
		a.Doc[key] = Stat(a, key) + value;
	}

	static JsonObject Stats(Account a)
	{
		JsonObject stats = new JsonObject();
		foreach (string key in new[] { "nm", "coin", "jade", "xp", "md", "tr", "rt", "rw", "ht", "dt", "sh", "ch", "cl", "dmc" })
		{
			stats[key] = a.Doc[key]?.DeepClone();
		}
		return stats;
	}

	JsonObject Verify(JsonObject q, Account a)
	{
		if (a == null || a.Password.Length == 0 || a.Password != Str(q, "pw"))
		{
			return Ok(new JsonObject { [Valid] = false }, "Wrong username or password.");
		}
		return Ok(new JsonObject { [Valid] = true, [SessionId] = NewSession(a, Str(q, "did")), [Player] = a.Doc.DeepClone() });
	}

	/// <summary>
	/// A new player starts with the two tutorial races' results, 500 coins, 15 jade, the two
	/// starting characters and taunts, and a welcome gift of coins.
	/// </summary>
	JsonObject Register(JsonObject q, Account a)
	{
		string name = Str(q, "un").ToLower();
		if (a != null)
		{
			return Fail("This username is taken.", null, new JsonObject { [Created] = false });
		}
		string[] taunts = { "IGT-MGR-001", "IGT-MBR-001", "IGT-MIN-001", "IGT-MTH-001", "IGT-MSF-001", "IGT-APH-001", "IGT-AGH-001", "IGT-ALB-001", "IGT-AWN-001", "IGT-ALO-001" };
		a = new Account { Doc = new JsonObject {
			["un"] = name, ["nm"] = Str(q, "nm"), ["em"] = "", ["fbid"] = null,
			["uc"] = new JsonArray(new[] { "IGR-001", "IGL-001-001", "IGR-002", "IGL-002-001" }.Concat(taunts).Select(s => (JsonNode)s).ToArray()),
			["cd"] = new JsonArray(), ["cu"] = new JsonArray(), ["fu"] = new JsonArray(), ["tn"] = new JsonArray(taunts.Select(s => (JsonNode)s).ToArray()),
			["coin"] = 500, ["jade"] = 15, ["xp"] = Int(q, "r1x") + Int(q, "r2x"), ["md"] = 0, ["tr"] = 0, ["rt"] = Int(q, "rt"),
			["rw"] = (Int(q, "r1p") == 1 ? 1 : 0) + (Int(q, "r2p") == 1 ? 1 : 0), ["dt"] = 0, ["ht"] = 0, ["sh"] = "bronze", ["ch"] = "IGR-001", ["cl"] = "IGL-001-001", ["dmc"] = 0, ["hrc"] = 0 } };
		_Players[name] = a;
		string coin = ElementOfType("coin");
		if (coin != null)
		{
			a.Gifts.Add(new JsonObject { [GiftId] = Guid.NewGuid().ToString("N"), [GiftUser] = name, [GiftType] = coin, [GiftValue] = "100", [GiftCreated] = Now });
		}
		return Ok(new JsonObject { [Created] = true, [SessionId] = NewSession(a, Str(q, "did")), [Player] = a.Doc.DeepClone() }, "Welcome!");
	}

	JsonObject Lookup(Func<Account, bool> match)
	{
		Account a = _Players.Values.FirstOrDefault(match);
		return a == null ? Fail("Player not found.") : Ok(new JsonObject { [Player] = a.Doc.DeepClone() });
	}

	JsonObject UpdateCostume(JsonObject q, Account a)
	{
		string character = Str(q, "ch");
		bool owned = Owns(a, character) || (a.Trials[character] != null && (long)a.Trials[character] > Now);
		if (owned)
		{
			a.Doc["ch"] = character;
			a.Doc["cl"] = Str(q, "cl");
		}
		return Ok(new JsonObject { [Updated] = owned });
	}

	JsonObject UpdateTaunt(JsonObject q, Account a)
	{
		string taunt = Str(q, "tn");
		bool owned = Owns(a, taunt);
		if (owned)
		{
			string pack = taunt.Substring(0, taunt.LastIndexOf('-') + 1);
			a.Doc["tn"] = Array(List(a, "tn").Where(t => !t.StartsWith(pack)).Append(taunt));
		}
		return Ok(new JsonObject { [Updated] = owned });
	}

	string RandomUsername()
	{
		string name;
		do { name = "ninja" + _Random.Next(1000, 99999); } while (_Players.ContainsKey(name));
		return name;
	}

	JsonObject Leaderboard(IEnumerable<Account> players, JsonObject q)
	{
		int count = Math.Max(1, Int(q, "ct"));
		IEnumerable<Account> page = players.OrderByDescending(p => Stat(p, "xp")).Skip((Math.Max(1, Int(q, "pg")) - 1) * count).Take(count);
		JsonObject board = new JsonObject();
		foreach (Account p in page)
		{
			board[(board.Count + 1).ToString()] = Stats(p);
		}
		return Ok(new JsonObject { [LeaderBoard] = board });
	}

	static List<string> List(Account a, string key)
	{
		return (a.Doc[key] as JsonArray ?? new JsonArray()).Select(n => (string)n).ToList();
	}

	static JsonArray Array(IEnumerable<string> items)
	{
		return new JsonArray(items.Select(s => (JsonNode)s).ToArray());
	}

	static bool Owns(Account a, string id)
	{
		return id != null && (List(a, "uc").Contains(id) || List(a, "cu").Contains(id) || List(a, "fu").Contains(id));
	}
	#endregion

	#region Friends and requests
	JsonArray InvitesTo(Account a, string type)
	{
		return new JsonArray(_Invites.Where(i => i.To == a.Name && i.Type == type).Select(i => i.Doc.DeepClone()).ToArray());
	}

	/// <summary>
	/// A newer request of the same type from the same sender replaces the older one.
	/// </summary>
	void AddInvite(string type, Account from, Account to, JsonObject q, JsonObject doc)
	{
		_Invites.RemoveAll(i => i.Type == type && i.To == to.Name && (string)i.Doc["un"] == from.Name);
		doc["un"] = from.Name;
		doc["sn"] = Str(q, "nm");
		doc["ch"] = Str(q, "ch");
		doc["sg"] = Str(q, "sg");
		doc["ct"] = Now;
		_Invites.Add(new Invite { Type = type, To = to.Name, Doc = doc });
	}

	JsonObject AddFriendRequest(JsonObject q, Account a)
	{
		_Players.TryGetValue(Str(q, "to") ?? "", out Account to);
		if (to == null || to == a)
		{
			return Ok(new JsonObject { [Invited] = false }, "This user was not found.");
		}
		if (a.Friends.Contains(to.Name))
		{
			return Ok(new JsonObject { [Invited] = false }, "This user is already your friend.");
		}
		AddInvite("friend", a, to, q, new JsonObject());
		return Ok(new JsonObject { [Invited] = true }, "Friend request sent.");
	}

	JsonObject AddRaceRequest(JsonObject q, Account a)
	{
		_Players.TryGetValue(Str(q, "to") ?? "", out Account to);
		if (to != null)
		{
			AddInvite("race", a, to, q, new JsonObject { ["rm"] = Str(q, "rm"), ["zn"] = Str(q, "zn") });
		}
		return Ok(new JsonObject { [Invited] = to != null });
	}

	/// <summary>
	/// Answering (either way) removes the request; accepting makes both players friends.
	/// </summary>
	JsonObject UpdateFriendRequest(JsonObject q, Account a)
	{
		string from = Str(q, "from")?.ToLower();
		bool found = _Invites.RemoveAll(i => i.Type == "friend" && i.To == a.Name && (string)i.Doc["un"] == from) > 0;
		if (found && q["ac"] != null && q["ac"].GetValue<bool>() && _Players.TryGetValue(from, out Account sender) && !a.Friends.Contains(from))
		{
			a.Friends.Add(from);
			sender.Friends.Add(a.Name);
		}
		return Ok(new JsonObject { [Accepted] = found, [AppVersion] = _Version });
	}

	JsonObject RemoveFriend(JsonObject q, Account a)
	{
		string friend = Str(q, "fr")?.ToLower();
		bool removed = a.Friends.Remove(friend);
		if (removed)
		{
			_Players[friend].Friends.Remove(a.Name);
		}
		return Ok(new JsonObject { [Removed] = removed });
	}
	#endregion

	#region Races
	JsonObject LevelFor(int xp)
	{
		return _Levels.OfType<JsonObject>().FirstOrDefault(l => (int)l["xf"] <= xp && xp <= (int)l["xt"]) ?? _Levels.LastOrDefault() as JsonObject;
	}

	static int PositionReward(JsonObject level, string key, int position)
	{
		JsonNode value = level?[key]?[position.ToString()];
		return value == null ? 0 : (int)value.GetValue<double>();
	}

	/// <summary>
	/// Changes the count of a card the player holds ("cd": {"id", "qt"}); none left, it goes.
	/// </summary>
	static void AddCard(Account a, string id, int quantity)
	{
		JsonArray cards = (JsonArray)a.Doc["cd"];
		JsonObject card = cards.OfType<JsonObject>().FirstOrDefault(c => (string)c["id"] == id);
		if (card == null)
		{
			cards.Add(card = new JsonObject { ["id"] = id, ["qt"] = 0 });
		}
		card["qt"] = (int)card["qt"] + quantity;
		if ((int)card["qt"] <= 0)
		{
			cards.Remove(card);
		}
	}

	/// <summary>
	/// The cards used in the race leave the player's cards.
	/// </summary>
	JsonObject RaceStart(JsonObject q, Account a)
	{
		foreach (JsonNode card in q["cards"] as JsonArray ?? new JsonArray())
		{
			AddCard(a, (string)card, -1);
		}
		return Ok(new JsonObject { [Created] = true });
	}

	/// <summary>
	/// Adds the race's XP and the coins, medals and trophies of the place in the player's level
	/// (before the race); reaching a level unlocks its items and gives its reward items. A room is
	/// counted once.
	/// </summary>
	JsonObject RaceEnd(JsonObject q, Account a)
	{
		string room = Str(q, "rm") ?? "";
		if (room.Length > 0 && !a.Races.Add(room))
		{
			return Ok(new JsonObject { [Updated] = true, [AlreadyExists] = true, [PlayerStats] = Stats(a) });
		}
		int position = Int(q, "pos");
		JsonObject level = LevelFor(Stat(a, "xp"));
		int medals = PositionReward(level, "md", position);
		AddStat(a, "xp", Int(q, "xp"));
		AddStat(a, "coin", PositionReward(level, "coin", position));
		AddStat(a, "md", medals);
		AddStat(a, "tr", PositionReward(level, "tr", position));
		AddStat(a, "rt", 1);
		AddStat(a, "rw", position == 1 ? 1 : 0);
		AddStat(a, "dt", Int(q, "dth"));
		AddStat(a, "ht", Int(q, "hits"));
		if (a.League != null && a.League.End > Now)
		{
			a.LeagueMedals += medals;
		}
		JsonArray unlocked = new JsonArray(), gifts = new JsonArray();
		JsonObject reached = LevelFor(Stat(a, "xp"));
		foreach (JsonObject l in _Levels.OfType<JsonObject>().Where(l => level != null && (int)l["lv"] > (int)level["lv"] && (int)l["lv"] <= (int)reached["lv"]))
		{
			foreach (JsonNode id in l["ui"] as JsonArray ?? new JsonArray())
			{
				Unlock(a, (string)id);
				unlocked.Add((string)id);
			}
			foreach (JsonNode item in l["ri"] as JsonArray ?? new JsonArray())
			{
				Give(a, (string)item["i"], (int)item["q"], null);
				gifts.Add(new JsonObject { ["id"] = (string)item["i"], ["qt"] = (int)item["q"] });
			}
		}
		return Ok(new JsonObject { [Updated] = true, [PlayerStats] = Stats(a), [Unlocked] = unlocked, [Gifts] = gifts });
	}

	/// <summary>
	/// The player's place in the league with the medals of the race just run (md is the player's
	/// total with them), and the medals still needed to pass the player above.
	/// </summary>
	JsonObject CallToAction(JsonObject q, Account a)
	{
		if (a.League == null || a.League.End <= Now)
		{
			return Fail("No league.");
		}
		int mine = a.LeagueMedals + Math.Max(0, Int(q, "md") - Stat(a, "md"));
		List<int> above = a.League.Members.Where(m => m != a && m.LeagueMedals > mine).Select(m => m.LeagueMedals).ToList();
		return Ok(new JsonObject { ["lt"] = a.League.Type, ["rk"] = above.Count + 1, ["mn"] = above.Count == 0 ? 0 : above.Min() - mine });
	}
	#endregion

	#region Leagues
	static List<Account> Standings(LeagueRoom league)
	{
		return league.Members.OrderByDescending(m => m.LeagueMedals).ToList();
	}

	static (string Type, int Value) LeagueReward(int rank)
	{
		return rank == 1 ? ("jade", 10) : rank == 2 ? ("jade", 5) : rank == 3 ? ("jade", 3) : ("coin", 100);
	}

	JsonObject LeagueDoc(LeagueRoom league)
	{
		List<Account> standings = Standings(league);
		return new JsonObject { ["id"] = league.Id, ["tp"] = league.Type, ["tl"] = Math.Max(0, league.End - Now),
			["pl"] = new JsonArray(standings.Select((m, i) => (JsonNode)new JsonObject { ["un"] = m.Name, ["md"] = m.LeagueMedals,
				["rt"] = LeagueReward(i + 1).Type, ["rv"] = LeagueReward(i + 1).Value, ["ps"] = Stats(m) }).ToArray()) };
	}

	/// <summary>
	/// Keeps a running league. After one has ended, the player gets the reward of the final rank
	/// and moves up (top 3), down (rank 10 and below) or stays, in a league of that type with room.
	/// </summary>
	JsonObject CreateLeague(JsonObject q, Account a)
	{
		if (a.League == null || a.League.End <= Now)
		{
			int type = 0;
			if (a.League != null)
			{
				int rank = Standings(a.League).IndexOf(a) + 1;
				AddStat(a, LeagueReward(rank).Type, LeagueReward(rank).Value);
				type = System.Array.IndexOf(LeagueTypes, a.League.Type) + (rank <= 3 ? 1 : rank >= 10 ? -1 : 0);
				type = Math.Clamp(type, 0, LeagueTypes.Length - 1);
			}
			LeagueRoom league = _Leagues.FirstOrDefault(l => l.Type == LeagueTypes[type] && l.End > Now + 3600 && l.Members.Count < LeagueSize);
			if (league == null)
			{
				league = new LeagueRoom { Id = "league-" + (_Leagues.Count + 1), Type = LeagueTypes[type], End = Now + LeagueHours * 3600 };
				_Leagues.Add(league);
			}
			league.Members.Add(a);
			a.League = league;
			a.LeagueMedals = 0;
			a.Doc["sh"] = league.Type;
		}
		return Ok(new JsonObject { ["league"] = LeagueDoc(a.League) });
	}
	#endregion

	#region Purchases and rewards
	JsonObject Element(string id)
	{
		return _Elements.OfType<JsonObject>().FirstOrDefault(e => (string)e["id"] == id);
	}

	string ElementOfType(string type)
	{
		return (string)_Elements.OfType<JsonObject>().FirstOrDefault(e => (string)e["tp"] == type)?["id"];
	}

	int Value(string id)
	{
		JsonNode value = Element(id)?["v"];
		return value == null ? 1 : (int)value.GetValue<double>();
	}

	/// <summary>
	/// An element's first price: {"c": currency, "v": value}.
	/// </summary>
	JsonObject Price(string id)
	{
		return (JsonObject)Element(id)["cur"][0];
	}

	/// <summary>
	/// Gives a quantity of an element, as the game accepts a gift: coins or jade add to the
	/// balance, cards to the cards owned, a card pack gives its count of random cards of those the
	/// player has unlocked, an offer its contents (and is bought), anything else is owned.
	/// </summary>
	void Give(Account a, string id, int quantity, JsonArray cardsGiven)
	{
		string type = (string)Element(id)?["tp"];
		if (type == "coin" || type == "jade")
		{
			AddStat(a, type, quantity);
			return;
		}
		for (int n = 0; n < quantity; n++)
		{
			if (type == "cardpacks")
			{
				List<string> cards = List(a, "cu");
				for (int i = 0; i < Value(id) && cards.Count > 0; i++)
				{
					Give(a, cards[_Random.Next(cards.Count)], 1, cardsGiven);
				}
			}
			else if (type == "card")
			{
				AddCard(a, id, 1);
				Unlock(a, id);
				cardsGiven?.Add(id);
			}
			else if (OfferContents.ContainsKey(id))
			{
				a.OffersBought.Add(id);
				foreach (string part in OfferContents[id])
				{
					Buy(a, part, cardsGiven);
				}
			}
			else
			{
				Unlock(a, id);
			}
		}
	}

	/// <summary>
	/// Owning an element: a card among the unlocked cards, a game feature among the features,
	/// anything else (not a currency or pack) in the unlocked content.
	/// </summary>
	void Unlock(Account a, string id)
	{
		string type = (string)Element(id)?["tp"];
		string key = type == "card" ? "cu" : type == "gamefeature" ? "fu" : "uc";
		if (id != null && type != "coin" && type != "jade" && type != "cardpacks" && type != "offer")
		{
			a.Doc[key] = Array(List(a, key).Append(id).Distinct());
		}
	}

	/// <summary>
	/// What one bought element gives: a coin or jade pack its value, anything else itself.
	/// </summary>
	void Buy(Account a, string id, JsonArray cardsGiven)
	{
		string type = (string)Element(id)?["tp"];
		Give(a, id, type == "coin" || type == "jade" ? Value(id) : 1, cardsGiven);
	}

	/// <summary>
	/// An in-app item is given when the store's receipt came with it. Each in-game item is paid
	/// in its coin or jade price (an offer flagged "ofr" in the price of the offer on sale to the
	/// player) and refused when the player has too little; results are keyed "1", "2", ... in the
	/// order sent.
	/// </summary>
	JsonObject Purchase(JsonObject q, Account a)
	{
		JsonObject inApp = null, success = new JsonObject();
		JsonArray cards = new JsonArray();
		string message = string.Empty;
		if (!string.IsNullOrEmpty(Str(q, "ge")) && !string.IsNullOrEmpty(Str(q, "pid")))
		{
			bool paid = !string.IsNullOrEmpty(Str(q, "rcpt"));
			if (paid)
			{
				Buy(a, Str(q, "ge"), cards);
			}
			else
			{
				message = "The purchase was not paid.";
			}
			inApp = new JsonObject { [Success] = paid, [Fraud] = false };
		}
		int index = 1;
		foreach (JsonObject item in (q["items"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
		{
			string currency = Str(item, "cur");
			JsonObject offer = (bool?)item["ofr"] == true ? OffersFor(a).FirstOrDefault(o => (string)o["id"] == Str(item, "ge")) : null;
			JsonArray prices = offer != null ? new JsonArray(new JsonObject { ["c"] = (string)offer["cur"], ["v"] = offer["c"].DeepClone() }) : Element(Str(item, "ge"))?["cur"] as JsonArray;
			JsonNode price = prices?.OfType<JsonObject>().FirstOrDefault(c => (string)c["c"] == currency)?["v"];
			int cost = price == null ? 0 : (int)Math.Ceiling(price.GetValue<double>());
			bool paid = price != null && (currency == "coin" || currency == "jade") && Stat(a, currency) >= cost;
			if (paid)
			{
				AddStat(a, currency, -cost);
				Buy(a, Str(item, "ge"), cards);
			}
			else
			{
				message = price == null ? "This item is not for sale." : currency == "jade" ? "Not enough jade." : "Not enough coins.";
			}
			success[(index++).ToString()] = paid;
		}
		return Ok(new JsonObject { [InApp] = inApp, [InGame] = new JsonObject { [Success] = success }, [Cards] = cards, [PlayerStats] = Stats(a) }, message);
	}

	/// <summary>
	/// The offers on sale to the player: none that he has bought, none of a character he owns.
	/// </summary>
	IEnumerable<JsonObject> OffersFor(Account a)
	{
		return new[] { BonusPackOfferDoc(), SamuraiTronOfferDoc(), DinosaurOfferDoc() }.Where(o => !a.OffersBought.Contains((string)o["id"]) && !Owns(a, (string)o["ch"]));
	}

	JsonObject BonusPackOfferDoc()
	{
		JsonObject price = Price("OFF-007");
		return new JsonObject { ["id"] = "OFF-007", ["ge"] = "OFF-007", ["tt"] = "Bonus Pack", ["ds"] = "A crate of nine power cards", ["c"] = (double)price["v"],
			["cur"] = (string)price["c"], ["pid"] = "com.evvotia.ninjafunrace.offer1", ["img"] = _Url + "img/OFF-007.png", ["th"] = _Url + "img/OFF-007-th.png", ["st"] = true, ["du"] = 86400 };
	}

	/// <summary>A composed offer of a character, counting down an hour from when it is first seen.</summary>
	JsonObject SamuraiTronOfferDoc()
	{
		JsonObject price = Price("IGR-004");
		string value = ((double)price["v"]).ToString(), currency = (string)price["c"];
		JsonObject item = new JsonObject { ["vis"] = true, ["ic"] = "SamuraiTron", ["lb"] = "Samurai Tron", ["cur"] = currency, ["v"] = value };
		return new JsonObject { ["id"] = "OFF-001", ["ge"] = "OFF-001", ["tt"] = "Samurai Tron", ["c"] = 0.99, ["cur"] = "usd", ["pid"] = "offer_samurai_tron",
			["ch"] = "IGR-004", ["cl"] = "IGL-004-001", ["ac"] = true, ["st"] = true, ["du"] = 3600, ["cmp"] = true, ["tpl"] = new JsonObject { ["ds"] = "50% OFF" },
			["tpd"] = new JsonObject { ["pd"] = new JsonObject { ["ds"] = "50% OFF", ["usd"] = "$0.99", ["v"] = value, ["cur"] = currency }, ["ch"] = item } };
	}

	/// <summary>Dinosaur for jade, shown running.</summary>
	JsonObject DinosaurOfferDoc()
	{
		return new JsonObject { ["id"] = "OFF-002", ["ge"] = "OFF-002", ["tt"] = "Dinosaur", ["ds"] = "The Dinosaur for 4 jade", ["c"] = 4.0, ["cur"] = "jade", ["ch"] = "IGR-003",
			["cl"] = "IGL-003-001", ["ac"] = true, ["img"] = _Url + "img/OFF-002.png", ["th"] = _Url + "img/OFF-002-th.png", ["st"] = true, ["du"] = 3600 };
	}

	JsonObject AcceptGift(JsonObject q, Account a)
	{
		JsonObject gift = a.Gifts.FirstOrDefault(g => (string)g[GiftId] == Str(q, "gid"));
		if (gift == null)
		{
			return Fail("Gift not found.");
		}
		a.Gifts.Remove(gift);
		int quantity = int.Parse((string)gift[GiftValue]);
		Give(a, (string)gift[GiftType], quantity, null);
		return Ok(new JsonObject { [Gift] = new JsonObject { ["ac"] = true, ["gt"] = (string)gift[GiftType], ["gv"] = quantity } });
	}

	/// <summary>
	/// An hour after the last claim, the hourly coins can be claimed again.
	/// </summary>
	JsonObject ClaimHourly(JsonObject q, Account a)
	{
		bool claimed = Now - a.HourlyClaimed >= 3600;
		if (claimed)
		{
			a.HourlyClaimed = Now;
			a.Doc["hrc"] = Now;
			AddStat(a, "coin", HourlyCoins);
		}
		return Ok(new JsonObject { [Claimed] = claimed, [ServerTimeStamp] = Now, [PlayerStats] = Stats(a) });
	}

	/// <summary>
	/// Days 1 to 19 give coins (jade every fifth day), day 20 a character of the player's choice.
	/// A claim a day keeps the run going; a missed day starts it again.
	/// </summary>
	static (string Type, int Quantity) DailyReward(int day)
	{
		return day == 20 ? ("character", 1) : day % 5 == 0 ? ("jade", 5) : ("coin", 25 * day);
	}

	bool CanClaimDaily(Account a)
	{
		if (a.DailyClaimed > 0 && Now / 86400 - a.DailyClaimed / 86400 > 1)
		{
			a.DailyDay = 0;
		}
		return a.DailyClaimed == 0 || Now / 86400 > a.DailyClaimed / 86400;
	}

	JsonObject DailyCalendar(JsonObject q, Account a)
	{
		JsonArray calendar = new JsonArray();
		for (int day = 1; day <= 20; day++)
		{
			var reward = DailyReward(day);
			calendar.Add(new JsonObject { ["day"] = day, ["tp"] = reward.Type, ["ic"] = reward.Type + "_icon", ["im"] = reward.Type + "_reward",
				["ds"] = day == 20 ? "A character" : reward.Quantity + (reward.Type == "jade" ? " Jade" : " Coins") });
		}
		bool canClaim = CanClaimDaily(a);
		return Ok(new JsonObject { ["lc"] = a.DailyDay, ["cc"] = canClaim, ["tl"] = NextMidnight - Now, ["cal"] = calendar });
	}

	IEnumerable<string> DayTwentyCharacters()
	{
		return _Elements.OfType<JsonObject>().Where(e => (string)e["tp"] == "character").Select(e => (string)e["id"]).Skip(2).Take(3);
	}

	string FirstColour(string character)
	{
		return (string)_Elements.OfType<JsonObject>().FirstOrDefault(e => (string)e["tp"] == "color" && (string)e["p"] == character)?["id"];
	}

	JsonObject ClaimDaily(JsonObject q, Account a)
	{
		if (!CanClaimDaily(a))
		{
			return Fail("Today's reward has been claimed.");
		}
		int day = a.DailyDay + 1;
		var reward = DailyReward(day);
		string element = day == 20 ? Str(q, "ch") ?? DayTwentyCharacters().FirstOrDefault() : ElementOfType(reward.Type);
		Give(a, element, reward.Quantity, null);
		if (day == 20)
		{
			Give(a, FirstColour(element), 1, null);
		}
		a.DailyDay = day % 20;
		a.DailyClaimed = Now;
		return Ok(new JsonObject { [Rewards] = new JsonArray(new JsonObject { ["tp"] = reward.Type, ["ge"] = element, ["qt"] = reward.Quantity }) });
	}

	/// <summary>
	/// The time stamp comes ROT47-encoded; a request more than ten minutes off is refused.
	/// </summary>
	JsonObject RewardAction(JsonObject q, Account a)
	{
		string stamp = new string((Str(q, "ts") ?? "").Select(c => c >= 33 && c <= 126 ? (char)(33 + (c - 33 + 47) % 94) : c).ToArray());
		if (!long.TryParse(stamp, out long time) || Math.Abs(Now - time) > 600)
		{
			return Fail("This reward has expired.");
		}
		AddStat(a, "coin", VideoCoins);
		return Ok(new JsonObject { [GameElementId] = ElementOfType("coin"), ["qty"] = VideoCoins });
	}
	#endregion

	#region Missions and achievements
	/// <summary>
	/// Three missions of the pool a day, new each UTC day.
	/// </summary>
	JsonObject GetMissions(JsonObject q, Account a)
	{
		if (a.Missions == null || Now >= a.MissionsEnd)
		{
			List<JsonNode> pool = _MissionPool.OrderBy(m => _Random.Next()).Take(3).Select(m => m.DeepClone()).ToList();
			foreach (JsonObject mission in pool.OfType<JsonObject>())
			{
				mission["ic"] = false;
				mission["ir"] = false;
				mission["data"] = string.Empty;
				mission["cp"] = 0;
			}
			a.Missions = new JsonArray(pool.ToArray());
			a.MissionsEnd = NextMidnight;
		}
		return Ok(new JsonObject { [DailyMission] = a.Missions.DeepClone(), [ServerTimeStamp] = Now, [EndTime] = a.MissionsEnd });
	}

	static JsonObject Mission(Account a, string id)
	{
		return a.Missions?.OfType<JsonObject>().FirstOrDefault(m => (string)m["id"] == id);
	}

	static void UpdateChallenges(JsonObject q, Func<string, JsonObject> find)
	{
		foreach (JsonObject doc in (q["docs"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
		{
			JsonObject state = find(Str(doc, "id"));
			if (state != null)
			{
				foreach (string key in new[] { "data", "ic", "cp" })
				{
					state[key] = doc[key]?.DeepClone();
				}
			}
		}
	}

	/// <summary>
	/// A completed, unrewarded mission or achievement gives its reward items once.
	/// </summary>
	JsonObject Claim(Account a, JsonObject state, JsonObject definition, string field)
	{
		if (state == null || definition == null || state["ic"] == null || !state["ic"].GetValue<bool>() || (state["ir"] != null && state["ir"].GetValue<bool>()))
		{
			return Fail("This reward cannot be claimed.");
		}
		state["ir"] = true;
		JsonArray rewards = definition["rwd"] as JsonArray ?? new JsonArray();
		foreach (JsonObject item in rewards.OfType<JsonObject>())
		{
			Give(a, (string)item["ge"], (int)item["qt"].GetValue<double>(), null);
		}
		return Ok(new JsonObject { [field] = rewards.DeepClone() }, "Reward claimed.");
	}
	#endregion

	static IEnumerable<KeyValuePair<string, string>> Settings()
	{
		return new Dictionary<string, string> { ["MatchMakingStatus"] = "false", ["MatchMakingRangeMin"] = "0", ["MatchMakingRangeMax"] = "0",
			["MatchMakingLevel"] = "0", ["BotsWaitTime"] = "5", ["GameElementVersion"] = "1", ["PlayerLevelVersion"] = "1",
			["AdColonyAppId"] = "", ["AdColonyZoneId"] = "", ["DefaultCharacterTrialTime"] = TrialSeconds.ToString() };
	}

	static JsonArray LoadData(string name, string root)
	{
		string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
		string file = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*").FirstOrDefault() : null;
		return file == null ? new JsonArray() : JsonNode.Parse(File.ReadAllText(file))[root] as JsonArray ?? new JsonArray();
	}
}
