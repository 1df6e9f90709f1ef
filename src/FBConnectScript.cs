using UnityEngine;

/// <summary>
/// Asks the player to connect Facebook (for the character that Facebook unlocks). Closing it tells
/// m_Parent through UpdateSelectButtonAndShowCharacter; a store parent's FBConnectPopupShown is cleared.
/// </summary>
public class FBConnectScript : MonoBehaviour
{
	public GameObject m_Parent;
	public GameObject m_ConnectButton;
	public GameObject m_CloseButton;

	void Awake()
	{
		UIEventListener.Get(m_ConnectButton).onClick = ConnectButtonOnTap;
		UIEventListener.Get(m_CloseButton).onClick = go => BackButtonPressed();
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	void ConnectButtonOnTap(GameObject go)
	{
		GameHubManager.Facebook.Login(this.VerifyCallback<GameHubState>(state => BackButtonPressed()));
	}

	public void BackButtonPressed()
	{
		gameObject.SetActive(false);
		StoreScene store = m_Parent.GetComponent<StoreScene>();
		if (store != null)
		{
			store.FBConnectPopupShown = false;
		}
		m_Parent.SendMessage("UpdateSelectButtonAndShowCharacter", SendMessageOptions.DontRequireReceiver);
	}
}
