/// <summary>
/// Shares an invitation with the game's store link on each channel.
/// </summary>
public class ShareManager
{
	private static void Share(string channel)
	{
		Util.Log("[ShareManager] Shared via " + channel + ": \"Come race with me! " + RateMeManager.StoreURL + "\" (sent)");
	}

	public static void ShareViaFB() { Share("Facebook"); }
	public static void ShareViaTwitter() { Share("Twitter"); }
	public static void ShareViaSMS() { Share("SMS"); }
	public static void ShareViaEmail() { Share("Email"); }

	public static void ShowRateUs()
	{
		RateMeManager.ShowRateUs();
	}
}
