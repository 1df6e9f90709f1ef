/*
 * Coordinates leaving and joining rooms on top of JuneNetworking and republishes Photon results as
 * static events for UI code. Join entry points leave any current room first; during a leave they
 * store themselves in CallbackAfterLeaveRoom and return. CheckAndLeaveIfInsideRoom polls every
 * half second and runs that callback once the client is out of the room. While m_IsLeavingRoom is
 * set, lobby and room callbacks are ignored.
 */
using System;
using System.Collections;
using June;
using UnityEngine;

public class JuneNetworkingManager
{
	public const string GAME_INVITE_KEY = "GameInvite";

	public static string RoomName = string.Empty;

	private static int m_LeaveRoomRetryCount = 0;

	private static bool m_IsLeavingRoom = false;

	public static bool IsProcessingRoomOperation = false;

	public static bool IsJoiningInvitedGame = false;

	/// <summary>
	/// Run once a leave completes; each join method stores itself here to run again after the
	/// leave.
	/// </summary>
	public static Action CallbackAfterLeaveRoom = null;

	private static Job CheckAndLeaveRoomJob = null;

	public static event Action OnJuneLobbyJoined;

	public static event Action OnJuneCreatedRoom;

	public static event Action OnJuneJoinedRoom;

	public static event Action<string> OnJuneJoinRoomFailed;

	public static event Action<string> OnJuneDisconnected;

	/// <summary>
	/// Waits the given seconds, then runs the callback if it is not null.
	/// </summary>
	public static IEnumerator CallAfter(float seconds, Action callback)
	{
		yield return new WaitForSeconds(seconds);
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Counts as still leaving while in a room, while connected in any state other than the lobby,
	/// or while a room operation is pending. Each check asks Photon to leave and schedules another
	/// check 0.5 seconds later. After 60 retries, about 30 seconds, it gives up, reports a
	/// disconnection and does not run the callback. A client that is not connected at all counts as
	/// out of the room.
	/// </summary>
	private static void CheckAndLeaveIfInsideRoom()
	{
		if (PhotonNetwork.inRoom || (PhotonNetwork.connected && PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby) || IsProcessingRoomOperation)
		{
			m_IsLeavingRoom = true;
			JuneNetworking.LeaveRoom();
			CheckAndLeaveRoomJob = Job.Create(CallAfter(0.5f, delegate
			{
				// Clears the finished job's reference before the next check is scheduled.
				if (CheckAndLeaveRoomJob != null && CheckAndLeaveRoomJob.IsRunning)
				{
					CheckAndLeaveRoomJob.Kill();
				}
				CheckAndLeaveRoomJob = null;
				if (m_LeaveRoomRetryCount >= 60)
				{
					m_LeaveRoomRetryCount = 0;
					m_IsLeavingRoom = false;
					Disconnected(Messeges.DISCONECTEDFROMSERVER);
				}
				else
				{
					m_LeaveRoomRetryCount++;
					CheckAndLeaveIfInsideRoom();
				}
			}));
		}
		else
		{
			m_LeaveRoomRetryCount = 0;
			m_IsLeavingRoom = false;
			if (CheckAndLeaveRoomJob != null && CheckAndLeaveRoomJob.IsRunning)
			{
				CheckAndLeaveRoomJob.Kill();
			}
			CheckAndLeaveRoomJob = null;
			Util.Log("[JuneNetworkingManager] Left room. Is callback null " + (CallbackAfterLeaveRoom == null));
			if (CallbackAfterLeaveRoom != null)
			{
				CallbackAfterLeaveRoom();
			}
		}
	}

	/// <summary>
	/// The master of a current room keeps it and calls PlayRandomGame, which reopens it; a
	/// non-master leaves first and this method runs again afterward.
	/// </summary>
	public static void StartFriendsRace()
	{
		if (m_IsLeavingRoom)
		{
			CallbackAfterLeaveRoom = StartFriendsRace;
			return;
		}
		CallbackAfterLeaveRoom = null;
		Util.Log("StartFriendsRace");
		if (PhotonNetwork.inRoom)
		{
			if (PhotonNetwork.isMasterClient)
			{
				JuneNetworking.PlayRandomGame();
				return;
			}
			CallbackAfterLeaveRoom = StartFriendsRace;
			CheckAndLeaveIfInsideRoom();
		}
		else
		{
			JuneNetworking.PlayRandomGame();
		}
	}

	public static void JoinFriendsRace()
	{
		if (m_IsLeavingRoom)
		{
			CallbackAfterLeaveRoom = JoinFriendsRace;
			return;
		}
		CallbackAfterLeaveRoom = null;
		Util.Log("JoinFriendsRace");
		if (PhotonNetwork.inRoom || (PhotonNetwork.connected && PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby))
		{
			CallbackAfterLeaveRoom = JoinFriendsRace;
			CheckAndLeaveIfInsideRoom();
			return;
		}
		// Expects a Request stored in the scene attributes under "GameInvite"; its region decides
		// where to connect.
		Request request = (Request)SceneManager.SceneAttributes["GameInvite"];
		Util.Log("[JuneNetworkinManager] JoinFriendsRace: " + request.Region);
		JuneNetworking.PlayInvitedGame(request.Region);
	}

	public static void JoinQuickRace()
	{
		if (m_IsLeavingRoom)
		{
			CallbackAfterLeaveRoom = JoinQuickRace;
			return;
		}
		CallbackAfterLeaveRoom = null;
		Util.Log("JoinQuickRace");
		if (PhotonNetwork.inRoom || (PhotonNetwork.connected && PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby))
		{
			CallbackAfterLeaveRoom = JoinQuickRace;
			CheckAndLeaveIfInsideRoom();
		}
		else
		{
			JuneNetworking.PlayRandomGame();
		}
	}

	public static void LeaveRoom(Action callback = null)
	{
		// Replaces any pending callback, so only the latest caller is run after the leave.
		CallbackAfterLeaveRoom = callback;
		CheckAndLeaveIfInsideRoom();
	}

	public static void JoinedLobby()
	{
		Util.Log("[JuneNetworkingManager] JoinedLobby");
		if (!m_IsLeavingRoom && JuneNetworkingManager.OnJuneLobbyJoined != null)
		{
			JuneNetworkingManager.OnJuneLobbyJoined();
		}
	}

	/// <summary>
	/// If no handler is subscribed outside the Lobby scene, the room is left at once.
	/// </summary>
	public static void JoinedRoom()
	{
		Util.Log($"[JuneNetworkingManager] JoinedRoom: {RaceType.RaceTypeFullStringWithType(GameManager.Instance.m_RaceType)} JoiningInvitedGame: {IsJoiningInvitedGame}");
		if (m_IsLeavingRoom)
		{
			return;
		}
		IsJoiningInvitedGame = false;
		if (JuneNetworkingManager.OnJuneJoinedRoom != null)
		{
			JuneNetworkingManager.OnJuneJoinedRoom();
		}
		else if (SceneManager.CurrentScene != "Lobby")
		{
			JuneNetworking.LeaveRoom();
		}
	}

	public static void CreatedRoom()
	{
		Util.Log($"[JuneNetworkingManager] CreatedRoom: {RaceType.RaceTypeFullStringWithType(GameManager.Instance.m_RaceType)} JoiningInvitedGame: {IsJoiningInvitedGame}");
		if (m_IsLeavingRoom)
		{
			return;
		}
		IsJoiningInvitedGame = false;
		if (JuneNetworkingManager.OnJuneCreatedRoom != null)
		{
			JuneNetworkingManager.OnJuneCreatedRoom();
		}
		else if (SceneManager.CurrentScene != "Lobby")
		{
			JuneNetworking.LeaveRoom();
		}
	}

	/// <summary>
	/// Logs the invite's room name when one is stored, and clears the invited-game flag before
	/// notifying subscribers.
	/// </summary>
	public static void JoinRoomFailed(string errorMessage)
	{
		Request request = null;
		if (SceneManager.SceneAttributes.ContainsKey("GameInvite"))
		{
			request = (Request)SceneManager.SceneAttributes["GameInvite"];
		}
		Util.Log("[JuneNetworkingManager] JoinRoomFailed" + ((request == null) ? string.Empty : request.RoomName));
		IsJoiningInvitedGame = false;
		if (JuneNetworkingManager.OnJuneJoinRoomFailed != null)
		{
			JuneNetworkingManager.OnJuneJoinRoomFailed(errorMessage);
		}
	}

	public static void Disconnected(string message)
	{
		Util.Log("[JuneNetworkingManager] Disconnected: " + message);
		if (JuneNetworkingManager.OnJuneDisconnected != null)
		{
			JuneNetworkingManager.OnJuneDisconnected(message);
		}
	}
}
