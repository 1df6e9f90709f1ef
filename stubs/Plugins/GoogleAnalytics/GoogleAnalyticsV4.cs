// Stands in for Google Analytics for Unity (GoogleAnalyticsV4): records and prints the screens it is given.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4
{
	public static readonly GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();
	public readonly List<string> Screens = new List<string>();

	public void LogScreen(string title)
	{
		Screens.Add(title);
		Debug.Log("[GoogleAnalytics] screen " + title);
	}
}
