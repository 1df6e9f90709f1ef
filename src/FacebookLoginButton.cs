using UnityEngine;

/// <summary>
/// The settings button that logs in to or out of Facebook; a disabled button takes no taps.
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class FacebookLoginButton : MonoBehaviour
{
	public UILabel m_Label;

	bool m_IsLoggedIn;

	public bool IsLoggedIn
	{
		get { return m_IsLoggedIn; }
		set
		{
			m_IsLoggedIn = value;
			m_Label.text = value ? Messeges.LOGOUT : Messeges.Facebook_Login;
		}
	}

	public bool IsEnabled
	{
		get { return GetComponent<Collider>().enabled; }
		set { GetComponent<Collider>().enabled = value; }
	}
}
