using System;
using System.Collections.Generic;
using ExitGames.Client.Photon.Chat;
using SimpleJson;
using UnityEngine;
using Schema = NinjumpDash.APISchemas;

/// <summary>
/// Friends' presence and friend and race requests over Photon Chat, as private messages between
/// lowercase usernames. A request travels as a Request document whose "ty" is its type. Text
/// messages "GORRM:room" withdraw the race requests for that room and "GOFRU:" says the sender
/// changed the friendship; any other text (such as the "GOTNT:" taunts) goes to
/// OnPrivateMessageReceived.
/// </summary>
public class PhotonChatManager : IChatClientListener
{
	private const string RACE_REQUEST_REMOVED = "GORRM:";
	private const string FRIENDS_CHANGED = "GOFRU:";

	public static event Action OnClientConnected;
	public static event Action OnClientDisconnected;
	public static event Action<string, Schema.PlayerFriendStatus> OnStatusUpdated;
	public static event Action<string, string> OnPrivateMessageReceived;

	/// <summary>
	/// Set when Connect runs in the splash scene, so the first return to the foreground does not
	/// connect again; GameManager clears it.
	/// </summary>
	public static bool ConnectCalledFromSplash;

	private static ChatClient m_Client;

	public static bool IsConnected
	{
		get { return null != m_Client && m_Client.CanChat; }
	}

	public static void Init()
	{
		if (null == m_Client)
		{
			m_Client = new ChatClient(new PhotonChatManager());
			NinjumpAPI.OnFriendsUpdated += SubscribeFriends;
		}
	}

	public static void Connect()
	{
		Init();
		if (Application.loadedLevelName == "SplashScene")
		{
			ConnectCalledFromSplash = true;
		}
		m_Client.Connect(PhotonNetwork.PhotonServerSettings.ChatAppID, NinjumpAPI.APP_VERSION.ToString(), PlayerProfile.Username.ToLower());
	}

	public static void Disconnect()
	{
		if (null != m_Client)
		{
			m_Client.Disconnect();
		}
	}

	/// <summary>
	/// Runs the chat client; called every frame.
	/// </summary>
	public static void UpdateService()
	{
		if (null != m_Client)
		{
			m_Client.Service();
		}
	}

	public static void UpdateStatus(bool isOnline)
	{
		UpdateStatus(isOnline ? Schema.PlayerFriendStatus.Online : Schema.PlayerFriendStatus.Offline);
	}

	public static void UpdateStatus(Schema.PlayerFriendStatus status)
	{
		if (IsConnected)
		{
			m_Client.SetOnlineStatus((int)status);
		}
	}

	/// <summary>
	/// Sends a "friend" or "race" request to receiver. False when the chat is not connected, so the
	/// caller relies on the server instead.
	/// </summary>
	public static bool SendRequest(string type, string username, string playerName, string characterId, string colourId, string receiver, string room, string zone, string signature, string avatarURL)
	{
		return SendMessage(receiver, new Dictionary<string, object> {
			{ "ty", type }, { "un", username }, { "sn", playerName }, { "ch", characterId }, { "cl", colourId },
			{ "rm", room }, { "zn", zone }, { "sg", signature }, { "av", avatarURL }, { "ct", Util.CurrentUTCTimestamp }
		});
	}

	public static bool SendMessage(string username, object message)
	{
		return IsConnected && m_Client.SendPrivateMessage(username, message);
	}

	public static void RemoveRaceRequest(List<string> usernames, string roomName)
	{
		foreach (string username in usernames)
		{
			SendMessage(username.ToLower(), RACE_REQUEST_REMOVED + roomName);
		}
	}

	/// <summary>
	/// Tells the sender of a friend request that it was accepted, so they fetch their friends again.
	/// </summary>
	public static void FriendRequestResponse(string senderUsername, string playerName, bool isAccepted, string characterId, string colourId, string version)
	{
		if (isAccepted)
		{
			SendMessage(senderUsername.ToLower(), FRIENDS_CHANGED);
		}
	}

	public static void RemoveFriendMessage(string friendsUsername)
	{
		SendMessage(friendsUsername, FRIENDS_CHANGED);
		if (IsConnected)
		{
			m_Client.RemoveFriends(new string[] { friendsUsername });
		}
	}

	/// <summary>
	/// While the chat is down the server tells who is online: each entry has "un" and "on".
	/// </summary>
	public static void CheckFriendsStatusFromServer(JsonArray friendsStatus)
	{
		foreach (object item in friendsStatus)
		{
			IDictionary<string, object> doc = item as IDictionary<string, object>;
			if (null != doc)
			{
				SetFriendStatus(doc["un"].ToString(), Convert.ToBoolean(doc["on"]) ? Schema.PlayerFriendStatus.Online : Schema.PlayerFriendStatus.Offline);
			}
		}
	}

	private static void SubscribeFriends(FriendsCollection friends)
	{
		if (IsConnected && null != friends)
		{
			m_Client.AddFriends(friends.Usernames);
		}
	}

	/// <summary>
	/// Only a change of a friend's status is reported.
	/// </summary>
	private static void SetFriendStatus(string username, Schema.PlayerFriendStatus status)
	{
		PlayerFriend friend = null == NinjumpAPI.Friends ? null : NinjumpAPI.Friends.GetFriendByUsername(username);
		if (null == friend || friend.Status == status)
		{
			return;
		}
		friend.Status = status;
		if (null != OnStatusUpdated)
		{
			OnStatusUpdated(username, status);
		}
		NinjumpAPI.RaiseOnFriendsStatusUpdated(username);
	}

	void IChatClientListener.OnConnected()
	{
		Util.Log("[PhotonChatManager] Connected");
		SubscribeFriends(NinjumpAPI.Friends);
		if (null != OnClientConnected)
		{
			OnClientConnected();
		}
	}

	void IChatClientListener.OnDisconnected()
	{
		Util.Log("[PhotonChatManager] Disconnected");
		if (null != OnClientDisconnected)
		{
			OnClientDisconnected();
		}
	}

	void IChatClientListener.OnStatusUpdate(string user, int status, bool gotMessage, object message)
	{
		SetFriendStatus(user, (Schema.PlayerFriendStatus)status);
	}

	void IChatClientListener.OnPrivateMessage(string sender, object message, string channelName)
	{
		IDictionary<string, object> request = message as IDictionary<string, object>;
		string text = message as string ?? string.Empty;
		if (null != request)
		{
			GameManager.Instance.RequestManagerInstance.UpdateRequests(new List<Request> { new Request(request, request["ty"].ToString()) }, true);
		}
		else if (text.StartsWith(RACE_REQUEST_REMOVED))
		{
			GameManager.Instance.RequestManagerInstance.RemoveRaceRequestByRoomName(text.Substring(RACE_REQUEST_REMOVED.Length));
		}
		else if (text == FRIENDS_CHANGED)
		{
			NinjumpAPI.GetPlayerFriends(null);
		}
		else if (null != OnPrivateMessageReceived)
		{
			OnPrivateMessageReceived(sender, text);
		}
	}
}
