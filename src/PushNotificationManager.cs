using System.Collections.Generic;

/// <summary>
/// Registers the device for push notifications and keeps what the notification that opened the
/// game asks for: a race room to join ("rm", from "un") or a scene and its section.
/// </summary>
public class PushNotificationManager
{
	public static Dictionary<string, string> LaunchNotification;
	public static string LaunchRoomName;
	public static string LaunchUserName;
	public static string LaunchSceneName;
	public static string LaunchSceneSection;

	private static string _Token;

	/// <summary>
	/// Keeps the device's push token and sends it to the server now, or once a session is received.
	/// </summary>
	public static void Register()
	{
		Fun.GCM.Register((token) =>
			{
				_Token = token;
				if (NinjumpAPI.IsSessionValid)
				{
					SendToken();
				}
				else
				{
					NinjumpAPI.OnSessionReceived += SendToken;
				}
			});
	}

	private static void SendToken()
	{
		NinjumpAPI.OnSessionReceived -= SendToken;
		NinjumpAPI.UpdatePushToken(_Token, null);
	}

	public static void CheckIfLaunchedViaNotification()
	{
		Dictionary<string, string> data = Fun.GCM.LaunchData;
		if (data == null)
		{
			return;
		}

		// Taken once: a later check does not act on the same notification again.
		Fun.GCM.LaunchData = null;
		LaunchNotification = data;
		data.TryGetValue("rm", out LaunchRoomName);
		data.TryGetValue("un", out LaunchUserName);
		data.TryGetValue("scene", out LaunchSceneName);
		data.TryGetValue("section", out LaunchSceneSection);
		Util.Log("[PushNotificationManager] Launched via notification: " + LaunchRoomName + " " + LaunchSceneName);
	}

	public static void ClearLaunchNotification()
	{
		LaunchNotification = null;
		ClearRoomOptions();
		LaunchSceneName = null;
		LaunchSceneSection = null;
	}

	public static void ClearRoomOptions()
	{
		LaunchRoomName = null;
		LaunchUserName = null;
	}
}
