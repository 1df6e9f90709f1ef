using System;
using SimpleJson;
using Schema = NinjumpDash.APISchemas;

/// <summary>
/// The player's friends from the server; their online status comes from the chat. Sorted with
/// friends who are online first, then by username.
/// </summary>
public class FriendsCollection : BaseCollectionSorted<PlayerFriend>
{
	public FriendsCollection(JsonArray array)
		: base(array, (doc) => new PlayerFriend(doc), CompareFriends)
	{
	}

	private static int CompareFriends(PlayerFriend f1, PlayerFriend f2)
	{
		int sort = f2.IsOnline.CompareTo(f1.IsOnline);
		return sort != 0 ? sort : string.Compare(f1.FriendsUsername, f2.FriendsUsername, StringComparison.OrdinalIgnoreCase);
	}

	public string[] Usernames
	{
		get { return Array.ConvertAll(_Items, (f) => f.FriendsUsername); }
	}

	public int OnlineCount
	{
		get { return Array.FindAll(_Items, (f) => f.IsOnline).Length; }
	}

	public int OfflineCount
	{
		get { return Count - OnlineCount; }
	}

	/// <summary>
	/// Usernames compare without case; null when not a friend.
	/// </summary>
	public PlayerFriend GetFriendByUsername(string username)
	{
		return Array.Find(_Items, (f) => string.Compare(f.FriendsUsername, username, true) == 0);
	}

	public bool IsFriendsWith(string username)
	{
		return null != GetFriendByUsername(username);
	}

	public bool IsFriendOnline(string username)
	{
		PlayerFriend friend = GetFriendByUsername(username);
		return null != friend && friend.IsOnline;
	}

	public void RemoveFriend(string username)
	{
		_Items = Array.FindAll(_Items, (f) => string.Compare(f.FriendsUsername, username, true) != 0);
	}

	/// <summary>
	/// Every friend goes offline until the chat reports them again.
	/// </summary>
	public void ResetStatus()
	{
		foreach (PlayerFriend friend in _Items)
		{
			friend.Status = Schema.PlayerFriendStatus.Offline;
		}
	}

	/// <summary>
	/// Carries the known status of each friend from the old collection to the new one.
	/// </summary>
	public static void CopyFriendStatus(FriendsCollection from, FriendsCollection to)
	{
		foreach (PlayerFriend friend in to._Items)
		{
			PlayerFriend old = from.GetFriendByUsername(friend.FriendsUsername);
			if (null != old)
			{
				friend.Status = old.Status;
			}
		}
	}
}
