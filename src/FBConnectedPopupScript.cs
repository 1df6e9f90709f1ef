using UnityEngine;

/// <summary>
/// Shown once Facebook is connected: the reward is the Panda unless the player already has it.
/// </summary>
public class FBConnectedPopupScript : MonoBehaviour
{
	public MainMenu m_Target;
	public UILabel m_Message;
	public GameObject m_OkButton;

	void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick = go => Close();
	}

	public void ShowPopup(bool hasBoughtPanda)
	{
		gameObject.SetActive(true);
		m_Message.text = hasBoughtPanda ? "Facebook connected! Race with your friends." : "Facebook connected! The Panda is yours.";
		m_Target.FBConnectedPopupShown = true;
	}

	public void Close()
	{
		m_Target.FBConnectedPopupShown = false;
		gameObject.SetActive(false);
	}
}
