using UnityEngine;

/// <summary>
/// A race invite from a friend. Accept answers the invite and opens the lobby of the friend's
/// room; decline answers and removes it. Shown alone it goes after a while; in the invites list
/// (owner set) the list refreshes once it is declined.
/// </summary>
public class GameInvitePrefab : MonoBehaviour
{
	const float DISPLAY_DURATION = 15f;

	public Request RequestObject;
	public UILabel m_Message;
	public GameObject m_AcceptButton;
	public GameObject m_DeclineButton;

	GameInvitesPopupScript m_Owner;

	void Awake()
	{
		UIEventListener.Get(m_AcceptButton).onClick = AcceptButtonOnTap;
		UIEventListener.Get(m_DeclineButton).onClick = DeclineButtonOnTap;
	}

	public void PopulateItem(Request request, GameInvitesPopupScript owner)
	{
		RequestObject = request;
		m_Owner = owner;
		m_Message.text = string.Format("{0} invites you to a race!", string.IsNullOrEmpty(request.SenderName) ? request.SenderUsername : request.SenderName);
		if (owner == null)
		{
			Destroy(gameObject, DISPLAY_DURATION);
		}
	}

	void AcceptButtonOnTap(GameObject go)
	{
		NinjumpAPI.UpdateRaceRequest(RequestObject.SenderUsername, true, null);
		GameManager.Instance.RequestManagerInstance.RemoveRaceRequestByRoomName(RequestObject.RoomName);
		June.SceneManager.SceneAttributes.Remove(JuneNetworkingManager.GAME_INVITE_KEY);
		June.SceneManager.SceneAttributes.Add(JuneNetworkingManager.GAME_INVITE_KEY, RequestObject);
		GameManager.Instance.m_GameMode = GameMode.Multiplayer;
		GameManager.Instance.ChangeGameState(GameState.Menu);
		Messenger.Broadcast("RequestAnswered");
		Destroy(gameObject);
		// As a launch from a push invite: a room still open is left first, behind the loading screen.
		bool inRoom = PhotonNetwork.inRoom;
		if (inRoom)
		{
			PhotonNetwork.LeaveRoom();
		}
		Loading.m_WaitForRoomExit = inRoom;
		June.SceneManager.PopScenesTill("MainMenu");
		June.SceneManager.PushScene("Lobby", inRoom);
	}

	void DeclineButtonOnTap(GameObject go)
	{
		NinjumpAPI.UpdateRaceRequest(RequestObject.SenderUsername, false, null);
		GameManager.Instance.RequestManagerInstance.RemoveRaceRequestByRoomName(RequestObject.RoomName);
		Destroy(gameObject);
		Messenger.Broadcast("RequestAnswered");
		if (m_Owner != null)
		{
			m_Owner.ShowGameInvitesScreen();
		}
	}
}
