using UnityEngine;

/// <summary>
/// Tells the player that online races are open to them now.
/// </summary>
public class MultiplayerUnlockPopupScript : MonoBehaviour
{
	public MainMenu m_Target;
	public UILabel m_PlayerName;
	public GameObject m_OkButton;

	void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick = OkButtonOnTap;
	}

	public void SetPlayerName(string text)
	{
		m_PlayerName.text = text;
	}

	void OkButtonOnTap(GameObject go)
	{
		m_Target.MultiplayerUnlockedPopupShown = false;
		gameObject.SetActive(false);
	}
}
