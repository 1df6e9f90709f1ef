/*
 * A persistent singleton wrapper over FlurryAgent that opens a session in Start and closes it in
 * OnDestroy. The static IsSessionStarted flag stops StartSession from calling onStartSession
 * twice, and LogEvent reopens a session whenever none is marked open.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlurryManager : MonoBehaviour
{
    private static FlurryManager _instance;

    public static FlurryManager Instance
    {
        get { return _instance; }
    }

    private static bool IsSessionStarted = false;
    private string ApiKey = GameConfig.FlurryId;

    private void Awake()
    {
        Util.Log("[FlurryManager] Flurry Manager Starting");
        // A newer instance destroys the older component, and _instance then points at this one.
        if (_instance != null && _instance != this)
        {
            DestroyImmediate(_instance);
        }
        _instance = this;
        DontDestroyOnLoad(this);
    }

    private void Start()
    {
        StartSession();
    }

    private void OnDestroy()
    {
        StopSession();
    }
    
    public void Init()
    {
        FlurryAgent.Instance.setLogEnabled(true);
        FlurryAgent.Instance.setReportLocation(true);
    }

    public void StartSession()
    {
        if (!IsSessionStarted)
        {
            IsSessionStarted = true;
            FlurryAgent.Instance.onStartSession(ApiKey);
        }
    }

    public void StopSession()
    {
        IsSessionStarted = false;
        FlurryAgent.Instance.onEndSession();
    }

    public void LogEvent(string eventName, Dictionary<string, string> eventParams)
    {
        StartSession();

        // Logging is serialized on the FlurryAgent object, and any exception is swallowed so that
        // a failed log never reaches the caller.
        lock (FlurryAgent.Instance)
        {
            try
            {
                FlurryAgent.Instance.logEvent(eventName, eventParams);
            }
            catch
            {
            }
        }
    }

    public void SetUserId(string userId)
    {
        FlurryAgent.Instance.setUserId(userId);
    }
}
