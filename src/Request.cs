using System;
using System.Collections.Generic;
using SimpleJson;

/// <summary>
/// A friend request or a race invite ("friend" or "race") from another player, as the server or
/// the chat delivers it: "un" sender username, "sn" sender name, "ch" sender character, "av"
/// avatar URL, "rm" room, "zn" region, "sg" signature, "ct" created time stamp.
/// </summary>
public class Request : BaseModel
{
	public Request(IDictionary<string, object> doc, string type) : base(doc)
	{
		Type = type;
	}

	public string Type { get; private set; }

	public string SenderUsername { get { return GetString("un"); } }

	public string SenderName { get { return GetString("sn"); } }

	public string SenderCurrentCharacter { get { return GetString("ch"); } }

	public string SenderAvatarURL { get { return GetString("av"); } }

	public string RoomName { get { return GetString("rm"); } }

	/// <summary>
	/// The Photon region of the race room; none when absent or unknown.
	/// </summary>
	public CloudRegionCode Region
	{
		get
		{
			CloudRegionCode region;
			return Enum.TryParse(GetString("zn"), true, out region) ? region : CloudRegionCode.none;
		}
	}

	public string Signature { get { return GetString("sg"); } }

	public long CreatedOnTimeStamp { get { return GetLong("ct"); } }

	/// <summary>
	/// Copies of one request (from the server and from the chat) share type, sender and room.
	/// </summary>
	public string Purpose { get { return string.Format("{0}:{1}:{2}", Type, SenderUsername, RoomName); } }

	public bool IsDismissed { get; set; }

	/// <summary>
	/// Time.time when the request was last shown; 0 when never shown.
	/// </summary>
	public float DisplayedTime { get; set; }

	public void RaiseOnRequestDismissed()
	{
		IsDismissed = true;
	}

	/// <summary>
	/// Answers a friend request on the server. Once answered, the request leaves the request
	/// manager and an accepted sender is fetched into the friends list before the callback runs.
	/// </summary>
	public void RespondToFriendRequest(bool accept, Action<bool> callback)
	{
		NinjumpAPI.UpdateFriendRequest(SenderUsername, accept, (status, version) => {
			if (status)
			{
				GameManager.Instance.RequestManagerInstance.RemoveRequestsBySenderAndType(SenderUsername, Type);
			}
			if (status && accept)
			{
				NinjumpAPI.GetPlayerFriends((friends) => {
					if (null != callback) { callback(status); }
				});
			}
			else if (null != callback)
			{
				callback(status);
			}
		});
	}

	public static List<Request> GetRequestsFromJsonArray(JsonArray array, string type)
	{
		List<Request> requests = new List<Request>();
		if (null != array)
		{
			foreach (object item in array)
			{
				IDictionary<string, object> doc = item as IDictionary<string, object>;
				if (null != doc)
				{
					requests.Add(new Request(doc, type));
				}
			}
		}
		return requests;
	}
}
