using UnityEngine;

/// <summary>
/// The script of SplashScene, the first scene, which holds GameManager and the other managers kept
/// across scenes. It starts the API (a registered player's session first) and goes on to MainMenu.
/// </summary>
public class SplashScreen : MonoBehaviour
{
	void Awake()
	{
		// Logout and reloads come back to this scene: its new GameManager replaces the kept one.
		foreach (GameManager manager in FindObjectsOfType<GameManager>())
		{
			if (manager != GameManager.Instance)
			{
				DestroyImmediate(manager.gameObject);
			}
		}
		// Cached flags are read again from storage (a logout wipes it); a new install gets the defaults.
		PlayerProfile.Refresh();
		if (PlayerProfile.IsFirstTime)
		{
			PlayerProfile.Initialize();
		}
	}

	void Start()
	{
		Crashlytics.Initialize();
		FlurryManager.Instance.Init();
		PushNotificationManager.CheckIfLaunchedViaNotification();
		// Runs after GameManager.Start, so Init's new session replaces the one that Start asked for.
		NinjumpAPI.Init(status => June.SceneManager.ChangeScene("MainMenu"));
		if (!PlayerProfile.IsRegistered)
		{
			June.SceneManager.ChangeScene("MainMenu");
		}
	}
}
