// Stands in for Prime31's Google Play Game Services plug-in (PlayGameServices, GPGManager,
// GPGPlayerInfo). Sign-in answers "not signed in": authenticate is refused on the next frame
// through GPGManager.authenticationFailedEvent; signOut answers through userSignedOutEvent.
using System;
using UnityEngine;

namespace Prime31
{
	public class GPGPlayerInfo
	{
		public string playerId;
		public string name;
	}

	public class GPGManager : AbstractManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action userSignedOutEvent;

		internal static void Refuse(string error) { authenticationFailedEvent?.Invoke(error); }
		internal static void SignedOut() { userSignedOutEvent?.Invoke(); }
	}

	public static class PlayGameServices
	{
		public static bool isSignedIn() { return false; }
		public static GPGPlayerInfo getLocalPlayerInfo() { return null; }

		public static void authenticate()
		{
			Debug.Log("[PlayGameServices] authenticate: sign-in refused");
			AbstractManager.Later(() => GPGManager.Refuse("Sign-in refused: not signed in"));
		}

		public static void signOut() { AbstractManager.Later(GPGManager.SignedOut); }
		public static void showAchievements() { }
		public static void incrementAchievement(string achievementId, int numSteps) { }
		public static void unlockAchievement(string achievementId, bool showsCompletionNotification) { }
		public static void revealAchievement(string achievementId) { }
	}
}
