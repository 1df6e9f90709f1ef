using System;
using GameHub;
using UnityEngine;

/// <summary>
/// The new player's screens: the start menu before the tutorial, "let's go race", the username
/// screen that registers the player after the tutorial, and the notices for a returning player
/// and a linked account. m_OkButton answers the screen shown; the typed name comes through
/// OnUsernameSubmit. m_Target (MainMenu's object) gets StartTutorial, StartGameTutorialRace and
/// OnRegistrationComplete.
/// </summary>
public class UserRegistrationPopupScript : MonoBehaviour
{
	public const string EMPTY_USERNAME_MESSAGE = "Please enter a username.";
	public const string USERNAME_TAKEN_MESSAGE = "This username is already taken. Please try another.";
	public const string REGISTRATION_FAILED_MESSAGE = "Registration failed. Please try again.";

	public GameObject m_Target;
	public UILabel m_Title;
	public UILabel m_Message;
	public UILabel m_Username;
	public GameObject m_OkButton;
	public UILabel m_OkButtonLabel;

	Action m_OkAction;
	bool m_IsRegistering;

	void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick = OkButtonOnTap;
	}

	void Show(string title, string message, string button, Action okAction)
	{
		gameObject.SetActive(true);
		m_Title.text = title;
		m_Message.text = message;
		m_OkButtonLabel.text = button;
		m_Username.gameObject.SetActive(false);
		m_OkAction = okAction;
	}

	public void ShowMenu()
	{
		Show("Welcome, ninja!", string.Empty, "Play", () => m_Target.SendMessage("StartTutorial"));
	}

	public void ShowLetsGoRaceScreen()
	{
		Show("Let's go race!", string.Empty, "Go", () => {
			Close();
			m_Target.SendMessage("StartGameTutorialRace");
		});
	}

	/// <summary>
	/// Suggests a name (the Google Play alias or one from the server) until the player types one.
	/// </summary>
	public void ShowUsernamePopup()
	{
		Show("Choose your ninja name", string.Empty, "Register", Register);
		m_Username.gameObject.SetActive(true);
		m_Username.text = string.Empty;
		NinjumpAPI.GetRandomUsernameUsingGameHub(this.VerifyCallback<string>(name => {
			if (string.IsNullOrEmpty(m_Username.text))
			{
				m_Username.text = name;
			}
		}));
	}

	/// <summary>
	/// The username typed in the name field.
	/// </summary>
	public void OnUsernameSubmit(string username)
	{
		m_Username.text = username == null ? string.Empty : username.Trim();
	}

	void Register()
	{
		string username = m_Username.text;
		if (string.IsNullOrEmpty(username))
		{
			m_Message.text = EMPTY_USERNAME_MESSAGE;
			return;
		}
		if (m_IsRegistering)
		{
			return;
		}
		m_IsRegistering = true;
		m_Message.text = string.Empty;
		NinjumpAPI.CheckIfUsernameExists(username, this.VerifyCallback<bool>(exists => {
			if (exists)
			{
				m_IsRegistering = false;
				m_Message.text = USERNAME_TAKEN_MESSAGE;
				return;
			}
			NinjumpAPI.Register(username, username, Tutorial.Race1Position, Tutorial.Race1XP, 0, 0, PlayerProfile.LocalRacesTotal, this.VerifyCallback<bool>(created => {
				m_IsRegistering = false;
				if (!created)
				{
					m_Message.text = REGISTRATION_FAILED_MESSAGE;
					return;
				}
				Close();
				m_Target.SendMessage("OnRegistrationComplete");
			}));
		}));
	}

	public void ShowContinue(bool isGooglePlay)
	{
		IGameHub hub = isGooglePlay ? GameHubManager.GooglePlay : GameHubManager.Facebook;
		Show("Welcome back!", hub.AssociatedPlayer != null ? hub.AssociatedPlayer.Name : hub.Alias, "Continue", Close);
	}

	public void ShowAccountLinked(bool isGooglePlay)
	{
		Show("Account linked", string.Format("Your progress is saved with {0}.", isGooglePlay ? MainMenu.m_SocialProvider : Messeges.Facebook), Messeges.OK, () => AccountLinkedOkButtonOnTap(null));
		FindObjectOfType<MainMenu>().AccountLinkedPopupShown = true;
	}

	public void AccountLinkedOkButtonOnTap(GameObject go)
	{
		FindObjectOfType<MainMenu>().AccountLinkedPopupShown = false;
		Close();
	}

	public void OkButtonOnTap(GameObject go)
	{
		if (m_OkAction != null)
		{
			m_OkAction();
		}
	}

	/// <summary>
	/// Back goes to the start menu while the tutorial is not done; the name screen stays.
	/// </summary>
	public void BackButtonOnTap(GameObject go)
	{
		if (!Tutorial.IsComplete)
		{
			ShowMenu();
		}
	}

	public void Close()
	{
		m_OkAction = null;
		gameObject.SetActive(false);
	}
}
