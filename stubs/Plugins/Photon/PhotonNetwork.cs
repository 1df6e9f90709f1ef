// Stand-in for Photon PUN's PhotonNetwork and the connection, room and player types it hands out:
// one local client, no server. Connecting succeeds on the next frame (into the lobby), rooms are
// local (a random join finds none; a room this client made is created and joined as master
// client), the callbacks reach every active script by SendMessage, and each listed region answers
// the game's UDP ping on 127.0.0.1 by echoing it back. The game's own AI players (bot clients,
// made and answered by the host's hooks) fill an open room that allows bots.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }
public enum ClientState { PeerCreated, ConnectingToMasterserver, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }
public enum DisconnectCause { }
public enum CloudRegionCode { eu, us, none }

public class Region
{
	public CloudRegionCode Code;
	public string HostAndPort;
}

public class ServerSettings
{
	public CloudRegionCode PreferredRegion;
	public string ChatAppID = string.Empty;
}

public class NetworkingPeer
{
	/// <summary>Null until the first connect lists the regions.</summary>
	public List<Region> AvailableRegions;
	public CloudRegionCode CloudRegion = CloudRegionCode.none;
	public string MasterServerAddress = string.Empty;
}

public class RoomOptions
{
	public byte maxPlayers;
	public bool isOpen = true;
	public bool isVisible = true;
	public Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby;
}

public class Room
{
	public string name;
	public int maxPlayers;
	public bool open;
	public bool visible;
	public bool autoCleanUp;
	public Hashtable customProperties = new Hashtable();

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		customProperties.Merge(propertiesToSet);
		PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
	}
}

public class PhotonPlayer
{
	public int ID = 1;
	public string name = string.Empty;
	public Hashtable customProperties = new Hashtable();

	public void SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false)
	{
		customProperties.Merge(propertiesToSet);
		PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", this, propertiesToSet);
	}
}

/// <summary>The hidden object kept across scenes that drives the stand-in each frame.</summary>
class PhotonHandler : UnityEngine.MonoBehaviour
{
	void Update() { PhotonNetwork.Update(); }
}

public static class PhotonNetwork
{
	public static readonly ServerSettings PhotonServerSettings = new ServerSettings();
	public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();
	public static readonly PhotonPlayer player = new PhotonPlayer();
	/// <summary>A bot client's player (its name and properties), made when a bot joins.</summary>
	public static Func<PhotonPlayer> BotMaker;
	/// <summary>Answers an RPC sent to a bot, as that bot's client would.</summary>
	public static Action<PhotonPlayer, string, object[]> BotRpc;
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;
	public static bool autoCleanUpPlayerObjects = true;

	static PhotonHandler s_Handler;
	static readonly List<KeyValuePair<int, Action>> s_Queue = new List<KeyValuePair<int, Action>>();
	static readonly List<UdpClient> s_Echoes = new List<UdpClient>();
	static readonly Dictionary<string, Room> s_MadeRooms = new Dictionary<string, Room>();
	static readonly List<GameObject> s_Instantiated = new List<GameObject>();
	static readonly List<PhotonPlayer> s_Bots = new List<PhotonPlayer>();
	static double s_NextSerialize, s_NextBot;
	static int s_LastPlayerID = 1;

	public static ClientState connectionStateDetailed { get; private set; }
	public static Room room { get; private set; }

	public static ConnectionState connectionState
	{
		get
		{
			switch (connectionStateDetailed)
			{
				case ClientState.PeerCreated:
				case ClientState.Disconnected: return ConnectionState.Disconnected;
				case ClientState.ConnectingToMasterserver: return ConnectionState.Connecting;
				case ClientState.Disconnecting: return ConnectionState.Disconnecting;
				default: return ConnectionState.Connected;
			}
		}
	}

	public static bool connected { get { return connectionState == ConnectionState.Connected; } }
	public static bool connectedAndReady { get { return connected && connectionStateDetailed != ClientState.Joining && connectionStateDetailed != ClientState.Leaving; } }
	public static bool insideLobby { get { return connectionStateDetailed == ClientState.JoinedLobby; } }
	public static bool inRoom { get { return connectionStateDetailed == ClientState.Joined; } }
	public static bool isMasterClient { get { return inRoom; } }
	public static PhotonPlayer[] otherPlayers { get { return inRoom ? s_Bots.ToArray() : new PhotonPlayer[0]; } }
	public static PhotonPlayer[] playerList { get { List<PhotonPlayer> all = new List<PhotonPlayer>(otherPlayers); all.Insert(0, player); return inRoom ? all.ToArray() : new PhotonPlayer[0]; } }
	public static string playerName { get { return player.name; } set { player.name = value; } }
	/// <summary>The stand-in's clock: seconds since the game started.</summary>
	public static double time { get { return Time.realtimeSinceStartup; } }

	public static int GetPing() { return 20; }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connectionState != ConnectionState.Disconnected) return false;
		connectionStateDetailed = ClientState.ConnectingToMasterserver;
		Later(() => {
			if (connectionStateDetailed != ClientState.ConnectingToMasterserver) return;
			if (networkingPeer.AvailableRegions == null)
				networkingPeer.AvailableRegions = new List<Region> { EchoRegion(CloudRegionCode.us), EchoRegion(CloudRegionCode.eu) };
			CloudRegionCode code = PhotonServerSettings.PreferredRegion == CloudRegionCode.none ? CloudRegionCode.us : PhotonServerSettings.PreferredRegion;
			Region region = networkingPeer.AvailableRegions.Find(r => r.Code == code);
			networkingPeer.CloudRegion = code;
			networkingPeer.MasterServerAddress = region != null ? region.HostAndPort : "127.0.0.1";
			connectionStateDetailed = ClientState.JoinedLobby;
			SendMonoMessage("OnConnectedToPhoton");
			SendLobbyMessages();
		});
		return true;
	}

	public static void Disconnect()
	{
		if (connectionState == ConnectionState.Disconnected) return;
		connectionStateDetailed = ClientState.Disconnecting;
		Later(() => {
			if (connectionStateDetailed != ClientState.Disconnecting) return;
			CleanUpRoom();
			connectionStateDetailed = ClientState.Disconnected;
			SendMonoMessage("OnDisconnectedFromPhoton");
		});
	}

	public static bool JoinLobby()
	{
		if (!insideLobby) return false;
		Later(() => { if (insideLobby) SendMonoMessage("OnJoinedLobby"); });
		return true;
	}

	/// <summary>No other client hosts a room, so this always fails (code 32760, no match found).</summary>
	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
	{
		if (!insideLobby) return false;
		connectionStateDetailed = ClientState.Joining;
		Later(() => JoinFailed("OnPhotonRandomJoinFailed", 32760, "No match found"));
		return true;
	}

	/// <summary>Finds only a room that this client made (else code 32758, game does not exist).</summary>
	public static bool JoinRoom(string roomName)
	{
		if (!insideLobby) return false;
		connectionStateDetailed = ClientState.Joining;
		Room made;
		s_MadeRooms.TryGetValue(roomName ?? string.Empty, out made);
		Later(() => {
			if (made != null) JoinedRoom(made, false);
			else JoinFailed("OnPhotonJoinRoomFailed", 32758, "Game does not exist");
		});
		return true;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, object typedLobby)
	{
		if (!insideLobby) return false;
		connectionStateDetailed = ClientState.Joining;
		Room made = new Room { name = roomName ?? Guid.NewGuid().ToString(), maxPlayers = roomOptions.maxPlayers, open = roomOptions.isOpen, visible = roomOptions.isVisible, autoCleanUp = autoCleanUpPlayerObjects };
		made.customProperties.Merge(roomOptions.customRoomProperties);
		Later(() => JoinedRoom(made, true));
		return true;
	}

	/// <summary>Back to the lobby on the next frame: OnLeftRoom, then OnJoinedLobby.</summary>
	public static bool LeaveRoom(bool becomeInactive = true)
	{
		if (!inRoom) return false;
		connectionStateDetailed = ClientState.Leaving;
		Later(() => {
			if (connectionStateDetailed != ClientState.Leaving) return;
			CleanUpRoom();
			connectionStateDetailed = ClientState.JoinedLobby;
			SendMonoMessage("OnLeftRoom");
			SendLobbyMessages();
		});
		return true;
	}

	/// <summary>Instantiates the prefab at Resources path prefabName, with a PhotonView (added when missing) holding a fresh view ID.</summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data = null)
	{
		GameObject prefab = Resources.Load<GameObject>(prefabName);
		if (prefab == null)
		{
			Debug.LogError("PhotonNetwork.Instantiate: no prefab " + prefabName);
			return null;
		}
		if (prefab.GetComponent<PhotonView>() == null) prefab.AddComponent<PhotonView>();
		GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
		PhotonView view = go.GetComponent<PhotonView>();
		view.Register();
		view.group = group;
		view.instantiationData = data;
		s_Instantiated.Add(go);
		go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(player, time, view), SendMessageOptions.DontRequireReceiver);
		return go;
	}

	public static void Destroy(GameObject targetGo)
	{
		s_Instantiated.Remove(targetGo);
		UnityEngine.Object.Destroy(targetGo);
	}

	public static void RemoveRPCs(PhotonPlayer targetPlayer) { }
	public static void RemoveRPCs(PhotonView targetPhotonView) { }
	public static void CloseConnection(PhotonPlayer kickPlayer) { }

	/// <summary>Joining the lobby is automatic, as with PUN's autoJoinLobby.</summary>
	static void SendLobbyMessages()
	{
		SendMonoMessage("OnJoinedLobby");
		SendMonoMessage("OnReceivedRoomListUpdate");
	}

	static void JoinedRoom(Room made, bool created)
	{
		if (connectionStateDetailed != ClientState.Joining) return;
		s_MadeRooms[made.name] = made;
		room = made;
		connectionStateDetailed = ClientState.Joined;
		if (created) SendMonoMessage("OnCreatedRoom");
		SendMonoMessage("OnJoinedRoom");
	}

	static void JoinFailed(string callback, short code, string message)
	{
		if (connectionStateDetailed != ClientState.Joining) return;
		connectionStateDetailed = ClientState.JoinedLobby;
		SendMonoMessage(callback, code, message);
	}

	/// <summary>Leaving a room that cleans up destroys what this client instantiated in it.</summary>
	static void CleanUpRoom()
	{
		if (room != null && room.autoCleanUp)
		{
			foreach (GameObject go in s_Instantiated) UnityEngine.Object.Destroy(go);
			s_Instantiated.Clear();
		}
		room = null;
		s_Bots.Clear();
	}

	static Region EchoRegion(CloudRegionCode code)
	{
		UdpClient echo = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		s_Echoes.Add(echo);
		return new Region { Code = code, HostAndPort = "127.0.0.1:" + ((IPEndPoint)echo.Client.LocalEndPoint).Port };
	}

	/// <summary>Runs action on a later frame, from the handler object (made on first use).</summary>
	static void Later(Action action)
	{
		if (s_Handler == null)
		{
			GameObject go = new GameObject("PhotonMono");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Handler = go.AddComponent<PhotonHandler>();
		}
		s_Queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
	}

	/// <summary>PUN's way of calling back: SendMessage to every object that holds an active script. Several arguments go as one object[].</summary>
	internal static void SendMonoMessage(string methodName, params object[] args)
	{
		HashSet<GameObject> targets = new HashSet<GameObject>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
			targets.Add(((Component)o).gameObject);
		foreach (GameObject go in targets)
		{
			if (go == null) continue;
			if (args.Length == 0) go.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
			else go.SendMessage(methodName, args.Length == 1 ? args[0] : args, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>Each frame: echo the region pings, run the callbacks queued on earlier frames, and serialize the views at sendRateOnSerialize.</summary>
	internal static void Update()
	{
		foreach (UdpClient echo in s_Echoes)
		{
			while (echo.Available > 0)
			{
				IPEndPoint from = null;
				byte[] datagram = echo.Receive(ref from);
				echo.Send(datagram, datagram.Length, from);
			}
		}
		List<KeyValuePair<int, Action>> due = s_Queue.FindAll(q => q.Key < Time.frameCount);
		s_Queue.RemoveAll(q => q.Key < Time.frameCount);
		foreach (KeyValuePair<int, Action> q in due) q.Value();
		// While the room is open to bots ("ba" 1), one joins a second later, and one a second after it, until it is full.
		if (!inRoom || !room.open || !Equals(room.customProperties["ba"], 1) || playerList.Length >= room.maxPlayers || BotMaker == null) s_NextBot = time + 1;
		else if (time >= s_NextBot)
		{
			PhotonPlayer bot = BotMaker();
			bot.ID = ++s_LastPlayerID;
			s_Bots.Add(bot);
			s_NextBot = time + 1;
			SendMonoMessage("OnPhotonPlayerConnected", bot);
		}
		if (inRoom && time >= s_NextSerialize)
		{
			s_NextSerialize = time + 1.0 / sendRateOnSerialize;
			foreach (PhotonView view in PhotonView.All)
				if (view != null && view.gameObject.activeInHierarchy) view.SerializeView();
		}
	}
}
