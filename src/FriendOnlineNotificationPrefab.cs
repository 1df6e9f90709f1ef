using UnityEngine;

/// <summary>
/// A short notice that a friend came online.
/// </summary>
public class FriendOnlineNotificationPrefab : MonoBehaviour
{
	const float DISPLAY_DURATION = 3f;

	public UILabel m_Message;

	public void PopulateNotification(PlayerFriend friend)
	{
		m_Message.text = string.Format("{0} is online", friend.FriendsUsername);
		Destroy(gameObject, DISPLAY_DURATION);
	}
}
