/*
 * Talks to the game's HTTP API through static methods, one per server end-point, with no state
 * kept between calls. Each end-point method passes its path and a flat list of alternating JSON
 * keys and values to Post. Post builds a dictionary, serializes it with SimpleJson and wraps the
 * Send coroutine in a Job. Send posts the body and turns the reply, or any failure, into an
 * APIResponse for the callback. Only after the callback returns does it check the reply's
 * "session" field to raise NinjumpAPI's conflict or expired events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's server API: one method per end-point. Each posts its fields as a JSON object to
/// BaseURL + path and hands the callback the answer; a failed request gives an error response.
/// </summary>
public class NinjumpDashAPIClient
{
	/// <summary>
	/// The environment variable GAME_API_URL, else the local server.
	/// </summary>
	public static string BaseURL {
		get {
			// The variable is read again on every request, so a change to it applies to the next
			// call without a restart.
			string url = Environment.GetEnvironmentVariable("GAME_API_URL");
			// An unset or empty variable falls back to the local server. Paths are joined by plain
			// concatenation, so the value must end in a slash. A value such as "/api" would turn
			// "status/ping" into "/apistatus/ping".
			return string.IsNullOrEmpty(url) ? "http://127.0.0.1:8642/" : url;
		}
	}

	/// <summary>
	/// Fields must come in key/value pairs, with a string at each even index followed by its value.
	/// For example, ("un", "bob", "sid", "s1") becomes {"un":"bob","sid":"s1"}. An odd count reads
	/// past the end of the array and throws, and a non-string key throws on the cast. A repeated
	/// key keeps its last value, and no fields at all gives "{}".
	/// </summary>
	private static Job Post(string path, Action<APIResponse> callback, params object[] fields) {
		Dictionary<string, object> doc = new Dictionary<string, object>();
		for(int i = 0; i < fields.Length; i += 2) {
			doc[(string)fields[i]] = fields[i + 1];
		}
		// Send is a C# iterator, so none of its body runs, not even the WWW request, until
		// something calls MoveNext on it through the Job.
		return Job.Create(Send(BaseURL + path, SimpleJson.SimpleJson.SerializeObject(doc), callback));
	}

	/// <summary>
	/// The answer is {"error", "msg", "result"}; an answer that names a superseded session
	/// ("session": "conflict") or an unknown one ("expired") raises NinjumpAPI's event after the
	/// callback.
	/// </summary>
	private static IEnumerator Send(string url, string json, Action<APIResponse> callback) {
		// Supplying post data makes WWW send a POST. The JSON Content-Type header tells the server
		// how to read the UTF-8 body.
		WWW www = new WWW(url, Encoding.UTF8.GetBytes(json), new Dictionary<string, string> { { "Content-Type", "application/json" } });
		// Suspends the coroutine until the download finishes or fails; everything below runs after
		// the answer arrives.
		yield return www;
		APIResponse response = null;
		// The body is parsed only when there is no transport error. A reply whose top level is not
		// a JSON object leaves doc null after the "as" cast.
		if(string.IsNullOrEmpty(www.error)) {
			IDictionary<string, object> doc = SimpleJson.SimpleJson.DeserializeObject(www.text) as IDictionary<string, object>;
			if(null != doc) {
				response = new APIResponse(doc);
			}
		}
		// Transport failures and non-object bodies both end up here. The message is the WWW error,
		// or "Invalid response" when the request worked but the body was unusable. As a result,
		// the callback always gets a non-null response.
		if(null == response) {
			Util.Log("[API] " + url + " failed: " + www.error);
			response = new APIResponse(true, string.IsNullOrEmpty(www.error) ? "Invalid response" : www.error);
		}
		// A null callback is allowed; the session check below still runs for fire-and-forget
		// calls.
		if(null != callback) {
			callback(response);
		}
		// This check comes after the callback, so the caller's own handler sees the response
		// before either session event fires. Any other value of "session" raises nothing.
		string session = response.GetString("session");
		if("conflict" == session) {
			NinjumpAPI.RaiseOnSessionConflict();
		} else if("expired" == session) {
			NinjumpAPI.RaiseSessionExpiredEvent();
		}
	}

	#region Session and status
	/// <summary>
	/// Both status calls send an empty JSON object, because they pass no fields.
	/// </summary>
	public static Job StatusPing(Action<APIResponse> callback) { return Post("status/ping", callback); }
	public static Job StatusVersion(Action<APIResponse> callback) { return Post("status/version", callback); }
	/// <summary>
	/// Sends the username, device id, device type and app version as a string under the short keys
	/// "un", "did", "dt" and "ver".
	/// </summary>
	public static Job SessionCreate(string username, string deviceId, string deviceType, string appVersion, Action<APIResponse> callback) {
		return Post("session/create", callback, "un", username, "did", deviceId, "dt", deviceType, "ver", appVersion);
	}
	/// <summary>
	/// Sends only the username and session id, so the server can judge whether the session still
	/// holds.
	/// </summary>
	public static Job SessionCheck(string username, string sessionId, Action<APIResponse> callback) { return Post("session/check", callback, "un", username, "sid", sessionId); }
	public static Job SessionKill(string username, Action<APIResponse> callback) { return Post("session/kill", callback, "un", username); }
	#endregion

	#region Player
	public static Job PlayerCheckLogins(string username, Action<APIResponse> callback) { return Post("player/checklogins", callback, "un", username); }
	public static Job PlayerCheckForUsername(string username, Action<APIResponse> callback) { return Post("player/checkusername", callback, "un", username); }
	public static Job PlayerCheckForUsernameAndDevice(string username, string deviceId, string deviceType, Action<APIResponse> callback) {
		return Post("player/checkusernameanddevice", callback, "un", username, "did", deviceId, "dt", deviceType);
	}
	/// <summary>
	/// The password goes into the JSON body under "pw" exactly as passed in.
	/// </summary>
	public static Job PlayerVerifyCredentials(string username, string password, string deviceId, string deviceType, Action<APIResponse> callback) {
		return Post("player/verify", callback, "un", username, "pw", password, "did", deviceId, "dt", deviceType);
	}
	public static Job PlayerForgotPassword(string username, Action<APIResponse> callback) { return Post("player/forgotpassword", callback, "un", username); }
	/// <summary>
	/// Here deviceType comes before deviceId in the parameter list, the reverse of SessionCreate.
	/// Callers must match the order by name, since both are strings and a swap would compile. The
	/// ints are serialized as JSON numbers.
	/// </summary>
	public static Job PlayerRegister(string username, string name, string deviceType, string deviceId, int race1Pos, int race1XP, int race2Pos, int race2XP, int racesTotal, Action<APIResponse> callback) {
		return Post("player/register", callback, "un", username, "nm", name, "dt", deviceType, "did", deviceId, "r1p", race1Pos, "r1x", race1XP, "r2p", race2Pos, "r2x", race2XP, "rt", racesTotal);
	}
	public static Job PlayerGetPlayer(string username, string sessionId, Action<APIResponse> callback) { return Post("player/get", callback, "un", username, "sid", sessionId); }
	public static Job PlayerUpdatePassword(string username, string email, string password, string sessionId, Action<APIResponse> callback) {
		return Post("player/updatepassword", callback, "un", username, "em", email, "pw", password, "sid", sessionId);
	}
	/// <summary>
	/// giveReward is serialized as a JSON boolean under "rw".
	/// </summary>
	public static Job PlayerUpdateFacebook(string username, string facebookId, string facebookToken, string sessionId, string deviceId, string deviceType, bool giveReward, Action<APIResponse> callback) {
		return Post("player/updatefacebook", callback, "un", username, "id", facebookId, "tk", facebookToken, "sid", sessionId, "did", deviceId, "dt", deviceType, "rw", giveReward);
	}
	/// <summary>
	/// timeZone is typed object, so it is serialized as whatever value the caller passes, such as a
	/// number or a string.
	/// </summary>
	public static Job PlayerUpdatePushToken(string username, string deviceType, string deviceId, string token, string sessionId, object timeZone, Action<APIResponse> callback) {
		return Post("player/updatepushtoken", callback, "un", username, "dt", deviceType, "did", deviceId, "tk", token, "sid", sessionId, "tz", timeZone);
	}
	public static Job PlayerUpdateCostume(string username, string characterId, string colourId, string sessionId, Action<APIResponse> callback) {
		return Post("player/updatecostume", callback, "un", username, "ch", characterId, "cl", colourId, "sid", sessionId);
	}
	public static Job PlayerUpdateTaunt(string username, string tauntId, string sessionId, Action<APIResponse> callback) {
		return Post("player/updatetaunt", callback, "un", username, "tn", tauntId, "sid", sessionId);
	}
	/// <summary>
	/// The four lookups by platform id send only "id", with no username or session id.
	/// </summary>
	public static Job PlayerGetPlayerByFacebookId(string facebookId, Action<APIResponse> callback) { return Post("player/getbyfacebook", callback, "id", facebookId); }
	public static Job PlayerGetPlayerByGameCenterId(string gameCenterId, Action<APIResponse> callback) { return Post("player/getbygamecenter", callback, "id", gameCenterId); }
	public static Job PlayerGetPlayerByGooglePlayId(string googlePlayId, Action<APIResponse> callback) { return Post("player/getbygoogleplay", callback, "id", googlePlayId); }
	public static Job PlayerGetPlayerByGameCircleUserId(string gameCircleUserId, Action<APIResponse> callback) { return Post("player/getbygamecircle", callback, "id", gameCircleUserId); }
	public static Job PlayerUpdateGameCenterId(string username, string sessionId, string id, string alias, string deviceId, string deviceType, Action<APIResponse> callback) {
		return Post("player/updategamecenter", callback, "un", username, "sid", sessionId, "id", id, "alias", alias, "did", deviceId, "dt", deviceType);
	}
	public static Job PlayerUpdateGooglePlayId(string username, string sessionId, string id, string alias, string deviceId, string deviceType, Action<APIResponse> callback) {
		return Post("player/updategoogleplay", callback, "un", username, "sid", sessionId, "id", id, "alias", alias, "did", deviceId, "dt", deviceType);
	}
	public static Job PlayerUpdateGameCircleId(string username, string sessionId, string id, string alias, string deviceId, string deviceType, Action<APIResponse> callback) {
		return Post("player/updategamecircle", callback, "un", username, "sid", sessionId, "id", id, "alias", alias, "did", deviceId, "dt", deviceType);
	}
	/// <summary>
	/// Keyed only by device type and id, because a random username is asked for before the player
	/// has one.
	/// </summary>
	public static Job PlayerGetRandomUsername(string deviceType, string deviceId, Action<APIResponse> callback) { return Post("player/randomusername", callback, "dt", deviceType, "did", deviceId); }
	/// <summary>
	/// page and count go out as JSON numbers under "pg" and "ct"; the friends leaderboard below
	/// uses the same keys.
	/// </summary>
	public static Job LeaderboardGlobal(string username, string sessionId, int page, int count, Action<APIResponse> callback) {
		return Post("leaderboard/global", callback, "un", username, "sid", sessionId, "pg", page, "ct", count);
	}
	public static Job LeaderboardFriends(string username, string sessionId, int page, int count, Action<APIResponse> callback) {
		return Post("leaderboard/friends", callback, "un", username, "sid", sessionId, "pg", page, "ct", count);
	}
	#endregion

	#region Friends and requests
	/// <summary>
	/// The signature is forwarded untouched under "sg"; nothing in this class computes or checks
	/// it.
	/// </summary>
	public static Job RequestAddFriendRequest(string username, string name, string characterId, string colourId, string receiver, string sessionId, string signature, Action<APIResponse> callback) {
		return Post("request/addfriend", callback, "un", username, "nm", name, "ch", characterId, "cl", colourId, "to", receiver, "sid", sessionId, "sg", signature);
	}
	/// <summary>
	/// The race request adds the room and zone under "rm" and "zn" to the same fields a friend
	/// request carries.
	/// </summary>
	public static Job RequestAddRaceRequest(string username, string sessionId, string name, string characterId, string colourId, string receiver, string room, string zone, string signature, Action<APIResponse> callback) {
		return Post("request/addrace", callback, "un", username, "sid", sessionId, "nm", name, "ch", characterId, "cl", colourId, "to", receiver, "rm", room, "zn", zone, "sg", signature);
	}
	public static Job RequestFriendRequests(string username, string sessionId, Action<APIResponse> callback) { return Post("request/friend", callback, "un", username, "sid", sessionId); }
	public static Job RequestRaceRequests(string username, string sessionId, Action<APIResponse> callback) { return Post("request/race", callback, "un", username, "sid", sessionId); }
	public static Job RequestAllPendingRequests(string username, string sessionId, Action<APIResponse> callback) { return Post("request/pending", callback, "un", username, "sid", sessionId); }
	/// <summary>
	/// Both request updates name the other player under "from" and send the answer as a JSON
	/// boolean under "ac".
	/// </summary>
	public static Job RequestUpdateFriendRequest(string username, string sender, bool isAccepted, string sessionId, Action<APIResponse> callback) {
		return Post("request/updatefriend", callback, "un", username, "from", sender, "ac", isAccepted, "sid", sessionId);
	}
	public static Job RequestUpdateRaceRequest(string username, string sender, bool isAccepted, string sessionId, Action<APIResponse> callback) {
		return Post("request/updaterace", callback, "un", username, "from", sender, "ac", isAccepted, "sid", sessionId);
	}
	public static Job FriendGetAll(string username, string sessionId, Action<APIResponse> callback) { return Post("friend/all", callback, "un", username, "sid", sessionId); }
	public static Job FriendGetStatus(string username, string sessionId, Action<APIResponse> callback) { return Post("friend/status", callback, "un", username, "sid", sessionId); }
	public static Job FriendRemoveFriend(string username, string friend, string sessionId, Action<APIResponse> callback) {
		return Post("friend/remove", callback, "un", username, "fr", friend, "sid", sessionId);
	}
	#endregion

	#region Races and leagues
	/// <summary>
	/// cardsUsed is serialized as a JSON array of strings, and appVersion goes out as a number
	/// here, while SessionCreate sends it as a string.
	/// </summary>
	public static Job RaceStart(string username, string sessionId, string mapId, string raceType, string roomId, string[] cardsUsed, string multiplierUsed, float appVersion, bool isOffline, Action<APIResponse> callback) {
		return Post("race/start", callback, "un", username, "sid", sessionId, "map", mapId, "tp", raceType, "rm", roomId, "cards", cardsUsed, "mul", multiplierUsed, "ver", appVersion, "off", isOffline);
	}
	/// <summary>
	/// The race result goes out as numbers: time is a float and the other values are ints.
	/// multiplierUsed is sent as a string, as in RaceStart.
	/// </summary>
	public static Job RaceEnd(string username, string sessionId, string roomId, int xp, int position, float time, int deaths, int hits, string multiplierUsed, Action<APIResponse> callback) {
		return Post("race/end", callback, "un", username, "sid", sessionId, "rm", roomId, "xp", xp, "pos", position, "time", time, "dth", deaths, "hits", hits, "mul", multiplierUsed);
	}
	public static Job RaceCallToActionForPodium(string username, string sessionId, int xp, int medals, Action<APIResponse> callback) {
		return Post("race/calltoaction", callback, "un", username, "sid", sessionId, "xp", xp, "md", medals);
	}
	public static Job LeagueGetLeague(string username, string sessionId, Action<APIResponse> callback) { return Post("league/get", callback, "un", username, "sid", sessionId); }
	public static Job LeagueCreate(string username, string sessionId, Action<APIResponse> callback) { return Post("league/create", callback, "un", username, "sid", sessionId); }
	#endregion

	#region Purchases, gifts and offers
	/// <summary>
	/// inGameElements must not be null, because the foreach over it would throw. An empty list
	/// sends "items": [].
	/// </summary>
	public static Job PurchaseMake(string username, string sessionId, string deviceId, string deviceType, string appVersion, string inAppElementId, string inAppProductId, string inAppCurrency, float inAppCost, string inAppReceipt, bool inAppIsOffer, List<Tuple<string, string, bool>> inGameElements, Action<APIResponse> callback) {
		List<object> items = new List<object>();
		foreach(Tuple<string, string, bool> item in inGameElements) {
			// Each tuple becomes an object: First under "ge", Second under "cur", and Third as a
			// boolean under "ofr".
			items.Add(new Dictionary<string, object> { { "ge", item.First }, { "cur", item.Second }, { "ofr", item.Third } });
		}
		// The top-level "ge", "cur" and "ofr" describe the in-app product itself, while the same
		// keys inside "items" describe each in-game element.
		return Post("purchase/make", callback, "un", username, "sid", sessionId, "did", deviceId, "dt", deviceType, "ver", appVersion, "ge", inAppElementId, "pid", inAppProductId,
			"cur", inAppCurrency, "cost", inAppCost, "rcpt", inAppReceipt, "ofr", inAppIsOffer, "items", items);
	}
	public static Job ServerGiftGetGifts(string username, string sessionId, Action<APIResponse> callback) { return Post("gift/get", callback, "un", username, "sid", sessionId); }
	public static Job ServerGiftAccept(string username, string giftId, string sessionId, Action<APIResponse> callback) { return Post("gift/accept", callback, "un", username, "gid", giftId, "sid", sessionId); }
	public static Job OfferGetOffers(string username, string sessionId, string deviceType, Action<APIResponse> callback) { return Post("offer/get", callback, "un", username, "sid", sessionId, "dt", deviceType); }
	public static Job OfferGetAllOffers(string username, string sessionId, string deviceType, Action<APIResponse> callback) { return Post("offer/all", callback, "un", username, "sid", sessionId, "dt", deviceType); }
	public static Job OfferGetOfferForHome(string username, string sessionId, string deviceType, Action<APIResponse> callback) { return Post("offer/home", callback, "un", username, "sid", sessionId, "dt", deviceType); }
	#endregion

	#region Rewards
	public static Job HourlyRewardDetails(string username, string sessionId, Action<APIResponse> callback) { return Post("hourly/details", callback, "un", username, "sid", sessionId); }
	public static Job HourlyRewardClaim(string username, string sessionId, Action<APIResponse> callback) { return Post("hourly/claim", callback, "un", username, "sid", sessionId); }
	public static Job DailyRewardGetCalendar(string username, string sessionId, string deviceType, Action<APIResponse> callback) { return Post("daily/calendar", callback, "un", username, "sid", sessionId, "dt", deviceType); }
	public static Job DailyRewardD20Details(string username, string sessionId, string deviceType, Action<APIResponse> callback) { return Post("daily/d20", callback, "un", username, "sid", sessionId, "dt", deviceType); }
	public static Job DailyRewardClaim(string username, string sessionId, string deviceType, string characterId, Action<APIResponse> callback) {
		return Post("daily/claim", callback, "un", username, "sid", sessionId, "dt", deviceType, "ch", characterId);
	}
	/// <summary>
	/// time is a long and goes out unchanged under "ts".
	/// </summary>
	public static Job VideoAdWatched(string username, string sessionId, int racePosition, long time, Action<APIResponse> callback) {
		return Post("reward/videoad", callback, "un", username, "sid", sessionId, "pos", racePosition, "ts", time);
	}
	/// <summary>
	/// timeStamp is the ROT47 form of the Unix time, as NinjumpAPI sends it.
	/// </summary>
	public static Job RewardAction(string username, string sessionId, string actionKey, string deviceType, float appVersion, string timeStamp, Action<APIResponse> callback) {
		// The time stamp is sent as the string it was given; this method does no encoding of its
		// own.
		return Post("reward/action", callback, "un", username, "sid", sessionId, "key", actionKey, "dt", deviceType, "ver", appVersion, "ts", timeStamp);
	}
	#endregion

	#region Character trials
	public static Job CharacterTrialsPlayerData(string username, string sessionId, Action<APIResponse> callback) { return Post("trial/player", callback, "un", username, "sid", sessionId); }
	public static Job CharacterTrialsUpdate(string username, string sessionId, string characterId, Action<APIResponse> callback) { return Post("trial/update", callback, "un", username, "sid", sessionId, "ch", characterId); }
	public static Job CharacterTrialsTrialOffers(string username, string sessionId, Action<APIResponse> callback) { return Post("trial/offers", callback, "un", username, "sid", sessionId); }
	public static Job CharacterTrialsPurchaseOffers(string username, string sessionId, Action<APIResponse> callback) { return Post("trial/purchaseoffers", callback, "un", username, "sid", sessionId); }
	#endregion

	#region Missions and achievements
	public static Job DailyMissionGet(string username, string sessionId, Action<APIResponse> callback) { return Post("mission/get", callback, "un", username, "sid", sessionId); }
	/// <summary>
	/// Each dictionary in docs is serialized as a JSON object inside the "docs" array; the
	/// achievements update has the same shape.
	/// </summary>
	public static Job DailyMissionUpdate(string username, string sessionId, List<IDictionary<string, object>> docs, Action<APIResponse> callback) { return Post("mission/update", callback, "un", username, "sid", sessionId, "docs", docs); }
	public static Job DailyMissionReward(string username, string sessionId, string missionId, Action<APIResponse> callback) { return Post("mission/reward", callback, "un", username, "sid", sessionId, "id", missionId); }
	public static Job AchievementsGetUserData(string username, string sessionId, Action<APIResponse> callback) { return Post("achievement/get", callback, "un", username, "sid", sessionId); }
	public static Job AchievementsUpdate(string username, string sessionId, List<IDictionary<string, object>> docs, Action<APIResponse> callback) { return Post("achievement/update", callback, "un", username, "sid", sessionId, "docs", docs); }
	public static Job AchievementsReward(string username, string sessionId, string achievementId, Action<APIResponse> callback) { return Post("achievement/reward", callback, "un", username, "sid", sessionId, "id", achievementId); }
	#endregion

	#region Settings and data
	public static Job DeviceSettingsFetch(string username, string deviceType, string sessionId, Action<APIResponse> callback) { return Post("settings/fetch", callback, "un", username, "dt", deviceType, "sid", sessionId); }
	public static Job DataLevels(string username, string sessionId, Action<APIResponse> callback) { return Post("data/levels", callback, "un", username, "sid", sessionId); }
	public static Job DataGameElements(string username, string sessionId, Action<APIResponse> callback) { return Post("data/gameelements", callback, "un", username, "sid", sessionId); }
	/// <summary>
	/// This call sends no session id, only the username, two ints for the update number and data
	/// version, and the device type.
	/// </summary>
	public static Job FileUpdateGetUpdates(string username, int updateNo, int dataVersion, string deviceType, Action<APIResponse> callback) {
		return Post("file/updates", callback, "un", username, "upd", updateNo, "dv", dataVersion, "dt", deviceType);
	}
	#endregion
}
