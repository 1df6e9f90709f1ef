using UnityEngine;

/// <summary>
/// Sends a friend request to a username (typed in the name field, sent to OnUsernameSubmit).
/// Closing tells m_Target through AddFriendPopupOnClose.
/// </summary>
public class AddFriendPopupScript : MonoBehaviour
{
	public GameObject m_Target;
	public UILabel m_Message;
	public GameObject m_CloseButton;

	void Awake()
	{
		UIEventListener.Get(m_CloseButton).onClick = CloseButtonOnTap;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		m_Message.text = string.Empty;
	}

	public void OnUsernameSubmit(string username)
	{
		if (string.IsNullOrEmpty(username))
		{
			m_Message.text = UserRegistrationPopupScript.EMPTY_USERNAME_MESSAGE;
			return;
		}
		NinjumpAPI.CheckUsernameForFriendRequest(username, this.VerifyCallback<bool, string>((exists, message) => {
			if (!exists)
			{
				m_Message.text = string.IsNullOrEmpty(message) ? "No player has this username." : message;
				return;
			}
			NinjumpAPI.AddFriendRequest(username, this.VerifyCallback<bool, string>((sent, error) => {
				m_Message.text = sent ? "Friend request sent!" : error;
			}));
		}));
	}

	public void CloseButtonOnTap(GameObject go)
	{
		gameObject.SetActive(false);
		// The friends panel hid itself while this was up; a message reaches only an active object.
		m_Target.SetActive(true);
		m_Target.SendMessage("AddFriendPopupOnClose");
	}
}
