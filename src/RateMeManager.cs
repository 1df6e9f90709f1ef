using UnityEngine;

/// <summary>
/// The rate-us prompt: opens the game's store page and remembers that the player rated.
/// </summary>
public class RateMeManager
{
	public const string StoreURL = "http://play.google.com/store/apps/details?id=com.velvevan.njdash";

	public static void ShowRateUs()
	{
		Util.Log("[RateMeManager] Rate us sent: " + StoreURL);
		Application.OpenURL(StoreURL);
		PlayerProfile.HasRatedTheApp = true;
	}
}
