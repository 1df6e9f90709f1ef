/*
 * Wraps Photon connection and room calls, and receives Photon's callback messages on this
 * MonoBehaviour. Entry points such as PlayRandomGame, PlayInvitedGame and EnterRoom first check
 * that the client is on the wanted region; if it is on another one, a Job coroutine disconnects
 * and reconnects. Quick races join random open rooms filtered by a matchmaking level. Each failed
 * random join widens the search by one level, alternating above and below the player's level, and
 * once the whole range has been tried a new room is created. The callbacks clear
 * JuneNetworkingManager.IsProcessingRoomOperation and pass results on to JuneNetworkingManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using June;
using UnityEngine;

public class JuneNetworking : Photon.MonoBehaviour
{
	/// <summary>
	/// Raised by OnUpdatedFriendList when Photon delivers a friend list update.
	/// </summary>
	public static event Action OnJuneFrinedsListUpdated;

	/// <summary>
	/// Set by the first Awake only; the static methods below dereference it, so an instance must
	/// exist in the scene before they run.
	/// </summary>
	public static JuneNetworking Instance;

	/// <summary>
	/// Values stored under the room property key "O": friend rooms are created closed and
	/// quick-race filters ask for open, so random joins never land in a friends' lobby.
	/// </summary>
	public const int CLOSED_RACE = 0;

	public const int OPEN_RACE = 1;

	/// <summary>
	/// Cleared when Photon reports an updated friend list.
	/// </summary>
	public static bool IsFindingFriends;

	/// <summary>
	/// Ends the RetryAndConnectToPhoton loop; Disconnect sets it and PlayRandomGame clears it
	/// before restarting the loop.
	/// </summary>
	public static bool StopRetryConnecting;

	/// <summary>
	/// True from the start of a region switch until ConnectToPhotonRegion gets past its mismatch
	/// check.
	/// </summary>
	public static bool m_IsSwitchingRegion;

	/// <summary>
	/// Levels from min up to max - 1, built once by EnterRoom.
	/// </summary>
	private static int[] m_MatchmakingValues;

	private static int m_MinMatchmakingValue;

	/// <summary>
	/// Defaults only; EnterRoom overwrites the range and the player level from the device settings
	/// on every quick race.
	/// </summary>
	private static int m_MaxMatchmakingValue = 4;

	private static int m_PlayerMatchmakingLevel = 1;

	/// <summary>
	/// Level sent in the current random join filter.
	/// </summary>
	private static int m_CurrentMatchmakingLevel;

	/// <summary>
	/// Side of the player's level the next failed join will try.
	/// </summary>
	private static int m_SearchDirection;

	private const int SEARCH_BACKWARDS = -1;

	private const int SEARCH_FORWARD = 1;

	/// <summary>
	/// Lowest and highest levels tried so far; together they bound the explored window, and the
	/// search ends when it spans min to max.
	/// </summary>
	private static int m_LastSearchedBackwardValue;

	private static int m_LastSearchedForwardValue;

	/// <summary>
	/// Set when matchmaking is off or the settings form no valid range; joins then ignore the
	/// level.
	/// </summary>
	private static bool m_IncorrectMatchmakingCriteria;

	/// <summary>
	/// A second instance does not replace the first.
	/// </summary>
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
	}

	private void Start()
	{
	}

	public static string CreateUniqueRoomID()
	{
		return Guid.NewGuid().ToString();
	}

	/// <summary>
	/// If already connected to another region, reconnects to the best region and stops here. Inside
	/// the lobby it calls OnJoinedLobby directly, so the usual lobby path runs without a new
	/// connection. If this client is master of a room with fewer than 4 players, the room is
	/// reopened and shown so others can join. When connected but outside the lobby, the retry loop
	/// is restarted.
	/// </summary>
	public static void PlayRandomGame()
	{
		if (IsRegionMismatch(JuneNetworkUtil.BestRegionCode))
		{
			Job.Create(DisconnectAndConnectToRegion(JuneNetworkUtil.BestRegionCode));
			return;
		}
		if (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.insideLobby)
		{
			Util.Log("[JuneNetworking] Connected and inside lobby");
			Instance.OnJoinedLobby();
			if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom && PhotonNetwork.playerList.Length < 4)
			{
				PhotonNetwork.room.open = true;
				PhotonNetwork.room.visible = true;
			}
		}
		else
		{
			Util.Log("[JuneNetworking] calling ConnectToPhoton");
			if (PhotonNetwork.connectionState != ConnectionState.Connected)
			{
				ConnectToPhotonsBestRegion();
			}
			else
			{
				StopRetryConnecting = false;
				Instance.RetryAndConnectToPhoton();
			}
		}
	}

	/// <summary>
	/// Same flow as PlayRandomGame for an invite's region, except that a client connected but
	/// outside the lobby gets no further action.
	/// </summary>
	public static void PlayInvitedGame(CloudRegionCode region)
	{
		if (IsRegionMismatch(region))
		{
			Job.Create(DisconnectAndConnectToRegion(region));
			return;
		}
		if (PhotonNetwork.connectionState == ConnectionState.Connected && PhotonNetwork.insideLobby)
		{
			Util.Log("[JuneNetworking] Connected and inside lobby");
			Instance.OnJoinedLobby();
			if (PhotonNetwork.isMasterClient && PhotonNetwork.inRoom && PhotonNetwork.playerList.Length < 4)
			{
				PhotonNetwork.room.open = true;
				PhotonNetwork.room.visible = true;
			}
		}
		else
		{
			Util.Log("[JuneNetworking] calling ConnectToPhoton");
			if (PhotonNetwork.connectionState != ConnectionState.Connected)
			{
				ConnectToPhotonRegion(region);
			}
		}
	}

	/// <summary>
	/// With no best region known yet, asks JuneNetworkUtil to find one and passes this method as
	/// the callback, so it runs again once a region is chosen.
	/// </summary>
	public static void ConnectToPhotonsBestRegion()
	{
		if (JuneNetworkUtil.BestRegionCode == CloudRegionCode.none)
		{
			JuneNetworkUtil.GetRegionsAndFindBest(ConnectToPhotonsBestRegion);
			return;
		}
		// Connects only when not connected, not already connecting and a peer exists;
		// ConnectUsingSettings uses game version "1.3", and Photon keeps clients with different
		// version strings apart.
		if (!PhotonNetwork.connected && PhotonNetwork.connectionState != ConnectionState.Connecting && PhotonNetwork.networkingPeer != null)
		{
			Util.Log("[JuneNetworking] calling connect");
			PhotonNetwork.playerName = PlayerProfile.Username;
			PhotonNetwork.sendRate = 10;
			PhotonNetwork.sendRateOnSerialize = 10;
			PhotonNetwork.PhotonServerSettings.PreferredRegion = JuneNetworkUtil.BestRegionCode;
			PhotonNetwork.autoCleanUpPlayerObjects = true;
			PhotonNetwork.ConnectUsingSettings("1.3");
		}
	}

	/// <summary>
	/// After DisconnectAndConnectToRegion has disconnected, IsRegionMismatch returns false, so the
	/// second call gets past this check and connects.
	/// </summary>
	public static void ConnectToPhotonRegion(CloudRegionCode region)
	{
		if (IsRegionMismatch(region))
		{
			Job.Create(DisconnectAndConnectToRegion(region));
			return;
		}
		m_IsSwitchingRegion = false;
		if (!PhotonNetwork.connected && PhotonNetwork.connectionState != ConnectionState.Connecting && PhotonNetwork.networkingPeer != null)
		{
			Util.Log("[JuneNetworking] calling ConnectToPhotonRegion: " + region);
			PhotonNetwork.playerName = PlayerProfile.Username;
			PhotonNetwork.sendRate = 10;
			PhotonNetwork.sendRateOnSerialize = 10;
			PhotonNetwork.PhotonServerSettings.PreferredRegion = region;
			PhotonNetwork.autoCleanUpPlayerObjects = true;
			PhotonNetwork.ConnectUsingSettings("1.3");
		}
	}

	/// <summary>
	/// Coroutine run through Job: disconnects (which also stops the retry loop), yields one frame
	/// at a time until Photon reports Disconnected, then connects to the target region.
	/// </summary>
	private static IEnumerator DisconnectAndConnectToRegion(CloudRegionCode region)
	{
		m_IsSwitchingRegion = true;
		if (PhotonNetwork.connectionState != ConnectionState.Disconnected)
		{
			Disconnect();
			while (PhotonNetwork.connectionState != ConnectionState.Disconnected)
			{
				yield return 0;
			}
		}
		ConnectToPhotonRegion(region);
	}

	/// <summary>
	/// Always false while disconnected, so a fresh connection never counts as a mismatch.
	/// </summary>
	public static bool IsRegionMismatch(CloudRegionCode region)
	{
		return PhotonNetwork.connectionState != ConnectionState.Disconnected && PhotonNetwork.PhotonServerSettings.PreferredRegion != region;
	}

	public static void JoinLobby()
	{
		PhotonNetwork.JoinLobby();
	}

	public static void Disconnect()
	{
		Util.Log("[JuneNetworking] Disconnect");
		StopRetryConnecting = true;
		PhotonNetwork.Disconnect();
	}

	/// <summary>
	/// Branches are checked in order: quick race first, then a pending invite, then a friends race;
	/// any other state with no invite does nothing.
	/// </summary>
	public static void EnterRoom(JuneLobbyState lobbyState, Request gameInvite)
	{
		Util.Log("EnterRoom: " + lobbyState);
		if (lobbyState == JuneLobbyState.QuickRace)
		{
			m_PlayerMatchmakingLevel = NinjumpAPI.DeviceSettings.MatchMakingLevel;
			m_MinMatchmakingValue = NinjumpAPI.DeviceSettings.MatchMakingRangeMin;
			m_MaxMatchmakingValue = NinjumpAPI.DeviceSettings.MatchMakingRangeMax;
			Util.Log($"[JuneNetworking] MatchmakingEnabled: {Settings.IsMatchmakingEnabled} PlayerLevel: {m_PlayerMatchmakingLevel} Min: {m_MinMatchmakingValue} Max: {m_MaxMatchmakingValue}");
			m_CurrentMatchmakingLevel = m_PlayerMatchmakingLevel;
			// Valid criteria need matchmaking on, max above min and the player level within [min,
			// max]; for example min 0, max 4, level 2 passes, and level 5 falls back to an
			// unfiltered open-room join.
			if (Settings.IsMatchmakingEnabled && m_MaxMatchmakingValue > m_MinMatchmakingValue && m_MinMatchmakingValue != m_MaxMatchmakingValue && m_CurrentMatchmakingLevel >= m_MinMatchmakingValue && m_CurrentMatchmakingLevel <= m_MaxMatchmakingValue)
			{
				m_IncorrectMatchmakingCriteria = false;
			}
			else
			{
				m_IncorrectMatchmakingCriteria = true;
			}
			if (!m_IncorrectMatchmakingCriteria)
			{
				// Enumerable.Range(min, max - min) yields min up to max - 1, so min 0 and max 4
				// give 0, 1, 2, 3.
				if (m_MatchmakingValues == null || m_MatchmakingValues.Length <= 0)
				{
					m_MatchmakingValues = Enumerable.Range(m_MinMatchmakingValue, m_MaxMatchmakingValue - m_MinMatchmakingValue).ToArray();
				}
				m_LastSearchedBackwardValue = m_CurrentMatchmakingLevel;
				m_LastSearchedForwardValue = m_CurrentMatchmakingLevel;
				// A player already at the top of the range searches downward first.
				m_SearchDirection = ((m_CurrentMatchmakingLevel >= m_MaxMatchmakingValue) ? SEARCH_BACKWARDS : SEARCH_FORWARD);
				Util.Log("[JuneNetworking] - Joining Random room with ML: " + m_CurrentMatchmakingLevel);
				ExitGames.Client.Photon.Hashtable filter = new ExitGames.Client.Photon.Hashtable
				{
					{ "O", OPEN_RACE },
					{ "ml", m_CurrentMatchmakingLevel }
				};
				// Expected max players 0 puts no player-count filter on the join; the result
				// arrives in OnJoinedRoom or OnPhotonRandomJoinFailed.
				PhotonNetwork.JoinRandomRoom(filter, 0);
			}
			else
			{
				Util.Log("[JuneNetworking] - Matchmaking criteria is wrong");
				ExitGames.Client.Photon.Hashtable filter2 = new ExitGames.Client.Photon.Hashtable
				{
					{ "O", OPEN_RACE }
				};
				PhotonNetwork.JoinRandomRoom(filter2, 0);
			}
			JuneNetworkingManager.IsProcessingRoomOperation = true;
		}
		else if (gameInvite != null)
		{
			JuneNetworkingManager.RoomName = gameInvite.RoomName;
			JuneNetworkingManager.IsProcessingRoomOperation = true;
			JuneNetworkingManager.IsJoiningInvitedGame = true;
			// A false return means the request was not sent, so the failure is reported at once
			// with no error code, which gives the COULD_NOT_JOIN_ROOM message.
			if (!PhotonNetwork.JoinRoom(gameInvite.RoomName))
			{
				Instance.OnPhotonJoinRoomFailed(null);
			}
		}
		else if (lobbyState == JuneLobbyState.FriendsRace)
		{
			if (PhotonNetwork.insideLobby)
			{
				// Name is the username plus the local time as HHmmss.
				string roomName = string.Format("{0}_lobby_{1}", PlayerProfile.Username, DateTime.Now.ToString("HHmmss"));
				JuneNetworkingManager.RoomName = roomName;
				bool flag2 = false;
				if (Settings.IsMatchmakingEnabled && NinjumpAPI.DeviceSettings.MatchMakingRangeMax > NinjumpAPI.DeviceSettings.MatchMakingRangeMin && NinjumpAPI.DeviceSettings.MatchMakingRangeMax != NinjumpAPI.DeviceSettings.MatchMakingRangeMin && NinjumpAPI.DeviceSettings.MatchMakingLevel >= NinjumpAPI.DeviceSettings.MatchMakingRangeMin && NinjumpAPI.DeviceSettings.MatchMakingLevel <= NinjumpAPI.DeviceSettings.MatchMakingRangeMax)
				{
					flag2 = true;
				}
				else
				{
					flag2 = false;
				}
				Util.Log("[JuneNetworking] - Creating private room: " + roomName);
				ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable
				{
					{ "LV", GameManager.Instance.GetRandomLevelToPlay() },
					{ "O", CLOSED_RACE },
					{ "ri", CreateUniqueRoomID() },
					{ "ba", 0 }
				};
				// Only keys listed here are shown in the lobby and can be used by random join
				// filters; "ri" stays visible only inside the room.
				string[] customRoomPropertiesForLobby;
				if (flag2)
				{
					hashtable.Add("ml", NinjumpAPI.DeviceSettings.MatchMakingLevel);
					customRoomPropertiesForLobby = new string[4] { "LV", "O", "ba", "ml" };
				}
				else
				{
					customRoomPropertiesForLobby = new string[3] { "LV", "O", "ba" };
				}
				JuneNetworkingManager.IsProcessingRoomOperation = true;
				RoomOptions roomOptions = new RoomOptions();
				roomOptions.maxPlayers = 4;
				roomOptions.customRoomProperties = hashtable;
				roomOptions.customRoomPropertiesForLobby = customRoomPropertiesForLobby;
				roomOptions.isOpen = true;
				roomOptions.isVisible = true;
				PhotonNetwork.CreateRoom(roomName, roomOptions, null);
				GameEvents.LogEvent("FriendRace-LobbyShown", new Dictionary<string, string> { { "RoomId", roomName } }, false);
			}
			else
			{
				Util.Log("[JuneNetworking] - Joining Lobby");
				// Not in the lobby yet: starts the reconnect loop instead of creating the room.
				Instance.RetryAndConnectToPhoton();
			}
		}
	}

	/// <summary>
	/// Acts only when fully joined; otherwise nothing is sent and IsProcessingRoomOperation stays
	/// as it was.
	/// </summary>
	public static void LeaveRoom()
	{
		if (PhotonNetwork.connected && PhotonNetwork.inRoom && PhotonNetwork.connectionStateDetailed == ClientState.Joined)
		{
			Util.Log("[JuneNetworking] Leaving Room");
			JuneNetworkingManager.IsProcessingRoomOperation = true;
			PhotonNetwork.LeaveRoom(true);
		}
	}

	public static void FindFriends()
	{
		if (NinjumpAPI.Friends != null)
		{
			FindFriends(NinjumpAPI.Friends.Usernames);
		}
	}

	public static void FindFriends(string[] userNames)
	{
	}

	/// <summary>
	/// Publishes profile data to the other players in the room; "sp" and "p1" to "p3" start at 0.
	/// </summary>
	public static void SetMyPlayersCustomProperties()
	{
		PhotonPlayer player = PhotonNetwork.player;
		ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable
		{
			{ "pn", PlayerProfile.PlayerName },
			{ "cr", PlayerProfile.CurrentCharacterAtlas },
			{ "cl", PlayerProfile.CurrentCharacterColor },
			{ "sp", 0 },
			{ "av", PlayerProfile.AvatarPictureURL },
			{ "pl", PlayerProfile.Level },
			{ "rp", PlayerProfile.RacesTotal },
			{ "p1", 0 },
			{ "p2", 0 },
			{ "p3", 0 }
		};
		player.SetCustomProperties(hashtable, null, false);
		PhotonNetwork.playerName = PlayerProfile.Username;
	}

	/// <summary>
	/// Photon callback, also called directly by PlayRandomGame and PlayInvitedGame when already in
	/// the lobby.
	/// </summary>
	public void OnJoinedLobby()
	{
		Util.Log("[JuneNetworking] - OnJoinedLobby Connected region : " + PhotonNetwork.networkingPeer.CloudRegion);
		JuneNetworkingManager.JoinedLobby();
	}

	public void OnCreatedRoom()
	{
		Debug.Log("[JuneNetworking] - OnCreatedRoom AutoCleanUp: " + PhotonNetwork.room.autoCleanUp);
		JuneNetworkingManager.IsProcessingRoomOperation = false;
		JuneNetworkingManager.CreatedRoom();
	}

	public void OnJoinedRoom()
	{
		Util.Log("[JuneNetworking] - OnJoinedRoom");
		JuneNetworkingManager.IsProcessingRoomOperation = false;
		JuneNetworkingManager.JoinedRoom();
	}

	/// <summary>
	/// Photon callback after a random join finds no match. Outside the Lobby scene the search
	/// stops. Otherwise it either tries the next level or creates a room.
	/// </summary>
	private void OnPhotonRandomJoinFailed()
	{
		JuneNetworkingManager.IsProcessingRoomOperation = false;
		if (Application.loadedLevelName != "Lobby")
		{
			Util.Log("[JNW] StopJoiningRoom");
		}
		else if (!m_IncorrectMatchmakingCriteria)
		{
			// The whole range has been tried, so a new open room is created with the player's own
			// level under "ml", where later searches can match it.
			if (m_LastSearchedBackwardValue <= m_MinMatchmakingValue && m_LastSearchedForwardValue >= m_MaxMatchmakingValue)
			{
				Util.Log("[JuneNetworking] -  OnPhotonRandomJoinFailed creating a room with ML: " + m_PlayerMatchmakingLevel);
				ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable
				{
					{ "LV", GameManager.Instance.GetRandomLevelToPlay() },
					{ "O", OPEN_RACE },
					{ "ri", CreateUniqueRoomID() },
					{ "ba", 0 },
					{ "ml", m_PlayerMatchmakingLevel }
				};
				string[] customRoomPropertiesForLobby = new string[4] { "LV", "O", "ba", "ml" };
				JuneNetworkingManager.IsProcessingRoomOperation = true;
				RoomOptions roomOptions = new RoomOptions();
				roomOptions.maxPlayers = 4;
				roomOptions.customRoomProperties = hashtable;
				roomOptions.customRoomPropertiesForLobby = customRoomPropertiesForLobby;
				roomOptions.isOpen = true;
				roomOptions.isVisible = true;
				// A null name lets Photon assign one.
				PhotonNetwork.CreateRoom(null, roomOptions, null);
			}
			else
			{
				// Example with min 0, max 4, level 2: the joins try 2, 3, 1, 4 and 0, each
				// failing, and the window then covers 0 to 4, so the next failure creates the
				// room. Once one side reaches its bound, the search keeps to the other side.
				if (m_SearchDirection == SEARCH_FORWARD)
				{
					m_CurrentMatchmakingLevel = m_LastSearchedForwardValue + 1;
					m_LastSearchedForwardValue = m_CurrentMatchmakingLevel;
					m_SearchDirection = ((m_LastSearchedBackwardValue > m_MinMatchmakingValue) ? SEARCH_BACKWARDS : SEARCH_FORWARD);
				}
				else
				{
					m_CurrentMatchmakingLevel = m_LastSearchedBackwardValue - 1;
					m_LastSearchedBackwardValue = m_CurrentMatchmakingLevel;
					m_SearchDirection = ((m_LastSearchedForwardValue < m_MaxMatchmakingValue) ? SEARCH_FORWARD : SEARCH_BACKWARDS);
				}
				Util.Log("[JuneNetworking] OnPhotonRandomJoinFailed - Joining Random room with ML: " + m_CurrentMatchmakingLevel);
				ExitGames.Client.Photon.Hashtable filter = new ExitGames.Client.Photon.Hashtable
				{
					{ "O", OPEN_RACE },
					{ "ml", m_CurrentMatchmakingLevel }
				};
				JuneNetworkingManager.IsProcessingRoomOperation = true;
				PhotonNetwork.JoinRandomRoom(filter, 0);
			}
		}
		else
		{
			// Invalid criteria: no level search; a room is created at once with "ml" 0.
			Util.Log("[JuneNetworking] -  OnPhotonRandomJoinFailed creating a room without any filter ");
			ExitGames.Client.Photon.Hashtable hashtable2 = new ExitGames.Client.Photon.Hashtable
			{
				{ "LV", GameManager.Instance.GetRandomLevelToPlay() },
				{ "O", OPEN_RACE },
				{ "ri", CreateUniqueRoomID() },
				{ "ba", 0 },
				{ "ml", 0 }
			};
			string[] customRoomPropertiesForLobby2 = new string[4] { "LV", "O", "ba", "ml" };
			JuneNetworkingManager.IsProcessingRoomOperation = true;
			RoomOptions roomOptions2 = new RoomOptions();
			roomOptions2.maxPlayers = 4;
			roomOptions2.customRoomProperties = hashtable2;
			roomOptions2.customRoomPropertiesForLobby = customRoomPropertiesForLobby2;
			roomOptions2.isOpen = true;
			roomOptions2.isVisible = true;
			PhotonNetwork.CreateRoom(null, roomOptions2, null);
		}
	}

	/// <summary>
	/// codeAndMsg[0] holds Photon's error code, which is mapped to a message; a null or empty array
	/// gives the general could-not-join message.
	/// </summary>
	private void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		Util.Log("[JuneNetworking] -  OnPhotonJoinRoomFailed: ");
		string text = string.Empty;
		if (codeAndMsg != null && codeAndMsg.Length > 0)
		{
			int code = Convert.ToInt32(codeAndMsg[0]);
			text = GetErrorMessageForCode(code);
		}
		else
		{
			text = Messeges.COULD_NOT_JOIN_ROOM;
		}
		JuneNetworkingManager.IsProcessingRoomOperation = false;
		JuneNetworkingManager.JoinRoomFailed(text);
	}

	private void OnLeftRoom()
	{
		JuneNetworkingManager.IsProcessingRoomOperation = false;
	}

	private void OnUpdatedFriendList()
	{
		Util.Log("[JuneNetworking] Friends list update from Photon");
		IsFindingFriends = false;
		if (JuneNetworking.OnJuneFrinedsListUpdated != null)
		{
			JuneNetworking.OnJuneFrinedsListUpdated();
		}
	}

	private void OnDisconnectedFromPhoton()
	{
		Util.Log("[JuneNetworking] - OnDisconnectedFromPhoton");
		JuneNetworkingManager.IsProcessingRoomOperation = false;
	}

	private void OnConnectionFail(DisconnectCause cause)
	{
		Util.Log("[JuneNetworking] - OnConnectionFail - " + cause);
		JuneNetworkingManager.IsProcessingRoomOperation = false;
	}

	private void OnConnectedToMaster()
	{
		Util.Log("[JuneNetworking] - OnConnectedToMaster");
	}

	private void OnPhotonMaxCccuReached()
	{
		Util.Log("[JuneNetworking] - OnPhotonMaxCccuReached");
	}

	/// <summary>
	/// Cancels any pending call first, so at most one retry is scheduled. Connects when a peer
	/// exists and the client is neither ready nor connecting, then calls itself again every 0.5
	/// seconds until the client is connected and ready or StopRetryConnecting is set. Invoke finds
	/// the method by its name string, so renaming it breaks the loop.
	/// </summary>
	public void RetryAndConnectToPhoton()
	{
		CancelInvoke("RetryAndConnectToPhoton");
		if (PhotonNetwork.networkingPeer != null && !PhotonNetwork.connectedAndReady && PhotonNetwork.connectionState != ConnectionState.Connecting)
		{
			Util.Log("[JuneNetworking] RetryAndConnectToPhoton");
			ConnectToPhotonsBestRegion();
		}
		if (!StopRetryConnecting && !PhotonNetwork.connectedAndReady)
		{
			Invoke("RetryAndConnectToPhoton", 0.5f);
		}
	}

	private void OnConnectedToPhoton()
	{
		Util.Log("[JuneNetworking] OnConnectedToPhoton");
	}

	/// <summary>
	/// Codes without their own case get "Game Closed".
	/// </summary>
	public static string GetErrorMessageForCode(int code)
	{
		switch (code)
		{
		case 32758:
			return "Game was closed";
		case 32764:
			return "Game was closed";
		case 32765:
			return "Game already started";
		default:
			return "Game Closed";
		}
	}
}
