using Schema = NinjumpDash.APISchemas;

/// <summary>
/// What the friends table knows of one row: a friend (with presence and race invite state) or a
/// friend request.
/// </summary>
public class FriendsTableRowModel
{
	public string m_UserName;
	public bool m_IsFriendRequest;
	public PlayerFriend m_FriendObject;
	public Schema.PlayerFriendStatus m_CurrentOnlineStatus;
	public JuneFriendStatus m_CurrentInviteStatus;
}
