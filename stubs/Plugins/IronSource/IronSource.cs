// Stands in for the IronSource ads plug-in (IronSource.Agent): no ad is ever available.
using UnityEngine;

public class IronSource
{
	public static readonly IronSource Agent = new IronSource();

	public void validateIntegration() { Debug.Log("[IronSource] validateIntegration: no ad network"); }
	public void onApplicationPause(bool isPaused) { }
	public bool isRewardedVideoAvailable() { return false; }
	public void showRewardedVideo() { Debug.Log("[IronSource] showRewardedVideo: nothing to show"); }
}
