using UnityEngine;

/// <summary>
/// Responsible for managing jobs.
/// </summary>
public class JobManager : MonoBehaviour
{
    private static JobManager _Instance = null;

    /// <summary>
    /// Gets the singleton instance of JobManager.
    /// </summary>
    public static JobManager Instance
    {
        get
        {
            // Reuses a JobManager already in the scene, or creates one. DontDestroyOnLoad keeps it
            // and its coroutines across scene loads.
            if (null == _Instance)
            {
                _Instance = FindObjectOfType(typeof(JobManager)) as JobManager;

                if (null == _Instance)
                {
                    GameObject go = new GameObject("JobManager");
                    _Instance = go.AddComponent<JobManager>();
                }
                if (null != _Instance)
                {
                    GameObject.DontDestroyOnLoad(_Instance.gameObject);
                }

                // Add the dispatcher as well if it is missing in the scene.
                Dispatcher.Initialize();
            }

            return _Instance;
        }
    }

    #region MonoBehaviour Overrides

    void OnApplicationQuit()
    {
        // Drops the static reference on quit. Any later access finds or creates a host again.
        _Instance = null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The static call to kill all the coroutines run by this object.
    /// </summary>
    public static void KillAllJobs()
    {
        // Accessing Instance creates the host if it is missing. Only coroutines started on this
        // component are stopped.
        JobManager.Instance.StopAllCoroutines();
    }

    #endregion
}
