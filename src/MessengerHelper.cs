using UnityEngine;

/// <summary>
/// Kept across scenes; cleans up the Messenger's listeners on every scene load.
/// </summary>
public class MessengerHelper : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	void OnLevelWasLoaded(int level)
	{
		Messenger.Cleanup();
	}
}
