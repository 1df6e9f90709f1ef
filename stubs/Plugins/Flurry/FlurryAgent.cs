// Stands in for the Flurry analytics plug-in (FlurryAgent): records and prints what it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlurryAgent
{
	public static readonly FlurryAgent Instance = new FlurryAgent();
	public readonly List<string> Records = new List<string>();

	public void setLogEnabled(bool enabled) { Record("setLogEnabled " + enabled); }
	public void setReportLocation(bool report) { Record("setReportLocation " + report); }
	public void onStartSession(string apiKey) { Record("onStartSession " + apiKey); }
	public void onEndSession() { Record("onEndSession"); }
	public void setUserId(string userId) { Record("setUserId " + userId); }

	public void logEvent(string eventName, Dictionary<string, string> parameters)
	{
		Record("logEvent " + eventName + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))));
	}

	/// <summary>
	/// Nothing reaches Flurry here: each call only goes to Records and the Unity console, whereas
	/// the real agent reports to Flurry.
	/// </summary>
	void Record(string line)
	{
		Records.Add(line);
		Debug.Log("[Flurry] " + line);
	}
}
