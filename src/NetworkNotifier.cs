using UnityEngine;
using Photon;

/// <summary>
/// Tells the network manager that this client finished loading a level, and it exists only in
/// multiplayer matches.
/// </summary>
public class NetworkNotifier : Photon.MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Start runs before any level-load callback on this object, so outside multiplayer the
		// object is gone before it can report anything.
		if(GameManager.Instance.m_GameMode != GameMode.Multiplayer) {
			// There is no point of this component if we're not playing in
			// multiplayer mode.
			Destroy(this.gameObject);
		}
	}
	
	void OnLevelWasLoaded(int level)
	{
		if(GameManager.Instance.m_GameMode == GameMode.Multiplayer){
			// We start listening with our photon network manager that we've loaded the level
			HUDManager.Instance.StartLoading();
			//add a trap incase the GameManager cannot find the channel manager 
			if(null != NetManager.instance){
			  // Reports by Photon player ID, so the manager can tell which client has finished
			  // loading.
			  NetManager.instance.NotifyLevelLoadComplete(PhotonNetwork.player.ID);
			}
		}
	}
}
