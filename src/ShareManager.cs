/*
 * Builds one invitation text with the store link, then shares it through Facebook or opens a
 * Twitter, SMS or mail link that carries it.
 */
using System;
using UnityEngine;

/// <summary>
/// Shares an invitation with the game's store link on each channel.
/// </summary>
public class ShareManager
{
	private const string Message = "Come race with me! " + RateMeManager.StoreURL;

	public static void ShareViaFB()
	{
		FacebookSDK.Instance.ShareLink(RateMeManager.StoreURL, Message, (error) => Util.Log("[ShareManager] Facebook: " + (error == null ? "shared" : "refused, " + error)));
	}

	/// <summary>
	/// Message is percent-escaped so its spaces and the link survive inside the URL query.
	/// </summary>
	public static void ShareViaTwitter() { Application.OpenURL("https://twitter.com/intent/tweet?text=" + Uri.EscapeDataString(Message)); }
	public static void ShareViaSMS() { Application.OpenURL("sms:?body=" + Uri.EscapeDataString(Message)); }
	public static void ShareViaEmail() { Application.OpenURL("mailto:?body=" + Uri.EscapeDataString(Message)); }

	public static void ShowRateUs()
	{
		RateMeManager.ShowRateUs();
	}
}
