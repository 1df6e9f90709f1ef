using System;

/// <summary>
/// Rewarded video ads through IronSource.
/// </summary>
public class AdManager
{
	public static readonly AdManager Instance = new AdManager();

	public bool IsAdAvailable
	{
		get { return IronSource.Agent.isRewardedVideoAvailable(); }
	}

	/// <summary>
	/// Shows a rewarded video; the callback tells whether one was shown.
	/// </summary>
	public void PlayAd(Action<bool> callback)
	{
		bool available = IsAdAvailable;
		Util.Log("[AdManager] PlayAd, ad available: " + available);
		if (available) { IronSource.Agent.showRewardedVideo(); }
		if (callback != null) { callback(available); }
	}
}
