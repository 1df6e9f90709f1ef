// Stands in for the push plug-in (namespace Fun: GCM, Util). Registering answers a token made from the
// device id on the next frame. Scheduled local notifications are kept in GCM.Notifications and printed;
// the payload of the notification the game was opened from is GCM.LaunchData (null: none; a test or
// the host may set it).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fun
{
	public static class GCM
	{
		public static readonly List<(int Delay, string Title, string Body)> Notifications = new List<(int, string, string)>();
		public static Dictionary<string, string> LaunchData;

		public static void Register(Action<string> onRegistered)
		{
			string token = "local-" + SystemInfo.deviceUniqueIdentifier;
			Debug.Log("[GCM] registered " + token);
			Prime31.AbstractManager.Later(() => onRegistered?.Invoke(token));
		}

		public static void ScheduleLocalNotification(int delay, string title, string body)
		{
			Notifications.Add((delay, title, body));
			Debug.Log("[GCM] notification in " + delay + " s: " + title + " - " + body);
		}

		public static void ClearAllNotifications()
		{
			Notifications.Clear();
			Debug.Log("[GCM] notifications cleared");
		}
	}

	public static class Util
	{
		public static void Log(string message) { Debug.Log(message); }
	}
}
