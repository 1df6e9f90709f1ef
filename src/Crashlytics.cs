/*
 * Starts the Crashlytics Android library through the Java bridge by calling its static start
 * method with the current activity read from the Unity player class. Initialize needs those Java
 * classes to be reachable, and any exception is logged and swallowed, so a failed start leaves the
 * game running without crash reporting.
 */
using System;
using UnityEngine;

public class Crashlytics
{
	const string UNITY_PLAYER_CLASS = "com.unity3d.player.UnityPlayer";
	const string UNITY_PLAYER_CLASS_CURRENT_ACTIVITY = "currentActivity";

	const string CRASHLYTICS_CLASS = "com.crashlytics.android.Crashlytics";
	const string CRASHLYTICS_CLASS_START = "start";

	/// <summary>
	/// Set during Initialize and kept afterwards; unlike the player class and the activity, it is
	/// not disposed.
	/// </summary>
	private static AndroidJavaClass _CrashlyticsClass = null;

	public static void Initialize()
	{
		try
		{
			Debug.Log("[CRASHLYTICS] Getting UnityPlayer Class");
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass(UNITY_PLAYER_CLASS))
			{
				if (unityPlayer != null)
				{
					Debug.Log("[CRASHLYTICS] Getting CurrentActivity");
					using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>(UNITY_PLAYER_CLASS_CURRENT_ACTIVITY))
					{
						Debug.Log("[CRASHLYTICS] Getting Crashlytics Class");
						_CrashlyticsClass = new AndroidJavaClass(CRASHLYTICS_CLASS);

						if (_CrashlyticsClass != null && activity != null)
						{
							Debug.Log("[CRASHLYTICS] Crashlytics Start");
							_CrashlyticsClass.CallStatic(CRASHLYTICS_CLASS_START, activity);
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("[CRASHLYTICS] ERROR: " + e.ToString());
			Debug.LogException(e);
		}
	}
}
