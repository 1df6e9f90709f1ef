/*
 * Fills one reused row of the friends table from a FriendsTableRowModel and the panel that owns
 * the row. Populate chooses which buttons show, and the Request property looks up the pending
 * friend request again on each read. Answering a request or removing a friend hides the tapped
 * buttons at once, and the panel rebuilds its friends once the server answers. Inviting records
 * the username on the panel and sends a race invite for the current room and the best region.
 */
using UnityEngine;

/// <summary>
/// One row of the friends panel: a friend request (accept, reject) or a friend, who can be
/// invited to the race from the lobby's panel and removed from the editable one.
/// </summary>
public class FriendsPlayItemPrefab : FriendsTableItem
{
	public UILabel m_Name;
	public UILabel m_Status;
	public GameObject m_AcceptButton;
	public GameObject m_RejectButton;
	public GameObject m_InviteButton;
	public GameObject m_RemoveButton;

	FriendsTableRowModel m_Row;
	FriendsEditPopupScript m_Panel;

	void Awake()
	{
		UIEventListener.Get(m_AcceptButton).onClick = go => Respond(true);
		UIEventListener.Get(m_RejectButton).onClick = go => Respond(false);
		UIEventListener.Get(m_InviteButton).onClick = InviteButtonOnTap;
		UIEventListener.Get(m_RemoveButton).onClick = RemoveButtonOnTap;
	}

	public void PopulateRequest(FriendsTableRowModel row, FriendsEditPopupScript panel)
	{
		Populate(row, panel, true, false, false);
		Request request = Request;
		// The request's sender name is used when it is set; otherwise the row's username is shown.
		m_Name.text = request != null && !string.IsNullOrEmpty(request.SenderName) ? request.SenderName : row.m_UserName;
		m_Status.text = "Friend request";
	}

	public void PopulateFriend(FriendsTableRowModel row, FriendsEditPopupScript panel, bool isEditable)
	{
		Populate(row, panel, false, !isEditable, isEditable);
		// Stores the friend on the row; the lookup gives null when the username is not among the
		// friends.
		row.m_FriendObject = NinjumpAPI.Friends.GetFriendByUsername(row.m_UserName);
		m_Name.text = row.m_UserName;
		// A friend who joined the room shows Joined even if they were also invited.
		if (row.m_CurrentInviteStatus == JuneFriendStatus.JoinedRoom)
		{
			m_Status.text = "Joined";
		}
		else if (!isEditable && panel.m_InvitedUserNames.Contains(row.m_UserName))
		{
			m_Status.text = "Invited";
		}
		else
		{
			// A row made after the friend's last status change shows the friend's known status.
			m_Status.text = (null == row.m_FriendObject ? row.m_CurrentOnlineStatus : row.m_FriendObject.Status).ToString();
		}
	}

	void Populate(FriendsTableRowModel row, FriendsEditPopupScript panel, bool isRequest, bool canInvite, bool canRemove)
	{
		m_Row = row;
		m_Panel = panel;
		m_AcceptButton.SetActive(isRequest);
		m_RejectButton.SetActive(isRequest);
		m_InviteButton.SetActive(canInvite);
		m_RemoveButton.SetActive(canRemove);
	}

	Request Request
	{
		// Matches on the sender's username and gives null when this row's user has no pending
		// request, in which case Respond does nothing.
		get { return Util.FirstOrDefault(GameManager.Instance.RequestManagerInstance.FriendRequests, r => r.SenderUsername == m_Row.m_UserName); }
	}

	void Respond(bool accept)
	{
		Request request = Request;
		if (request == null)
		{
			return;
		}
		// Hiding both buttons before the server answers keeps a second tap from answering the same
		// request again.
		m_AcceptButton.SetActive(false);
		m_RejectButton.SetActive(false);
		request.RespondToFriendRequest(accept, status => {
			// The callback runs only after the server answers, so the panel is checked for null
			// before the friends are rebuilt.
			if (m_Panel != null)
			{
				m_Panel.PopulateFriends();
			}
			Messenger.Broadcast("RequestAnswered");
		});
	}

	void InviteButtonOnTap(GameObject go)
	{
		string username = m_Row.m_UserName;
		m_Panel.AddGameRequestSentUsername(username);
		m_Status.text = "Invited";
		NinjumpAPI.InviteFriendToRace(username, JuneNetworkingManager.RoomName, JuneNetworkUtil.BestRegionCode.ToString(), null);
	}

	void RemoveButtonOnTap(GameObject go)
	{
		m_RemoveButton.SetActive(false);
		NinjumpAPI.RemoveFriend(m_Row.m_UserName, status => {
			if (m_Panel != null)
			{
				m_Panel.PopulateFriends();
			}
		});
	}
}
