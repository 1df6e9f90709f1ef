using System;
using GameHub;
using UnityEngine;

/// <summary>
/// The new player's screens: the start menu before the tutorial (new user, or existing user: login
/// by username and password, forgot password, Facebook, Google Play, back), "let's go race", the
/// username screen that registers the player after the tutorial, and the notices for a returning
/// player and a linked account. m_OkButton answers the screen shown; the typed name and password
/// come through OnUsernameSubmit and OnPasswordSubmit. m_Target (MainMenu's object) gets
/// StartTutorial, StartGameTutorialRace, OnRegistrationComplete and OnReturningUser.
/// </summary>
public class UserRegistrationPopupScript : MonoBehaviour
{
	public const string EMPTY_USERNAME_MESSAGE = "Please enter a username.";
	public const string USERNAME_TAKEN_MESSAGE = "This username is already taken. Please try another.";
	public const string REGISTRATION_FAILED_MESSAGE = "Registration failed. Please try again.";
	public const string EMPTY_LOGIN_MESSAGE = "Please enter your username and password.";
	public const string PASSWORD_SENT_MESSAGE = "Your password was sent to your email.";
	public const string NO_EMAIL_MESSAGE = "No email was found for this username.";
	public const string SIGN_IN_REFUSED_MESSAGE = "Could not log in with {0}.";

	public GameObject m_Target;
	public UILabel m_Title;
	public UILabel m_Message;
	public UILabel m_Username;
	public GameObject m_OkButton;
	public UILabel m_OkButtonLabel;
	public GameObject m_ExistingUserButton;
	public UILabel m_Password;
	public GameObject m_ForgotPasswordButton;
	public GameObject m_FacebookLoginButton;
	public GameObject m_GooglePlayLoginButton;
	public GameObject m_BackButton;

	Action m_OkAction;
	bool m_IsRegistering;

	void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick = OkButtonOnTap;
		UIEventListener.Get(m_ExistingUserButton).onClick = go => ShowExistingUser();
		UIEventListener.Get(m_ForgotPasswordButton).onClick = go => ForgotPassword();
		UIEventListener.Get(m_FacebookLoginButton).onClick = go => GameHubLogin(false);
		UIEventListener.Get(m_GooglePlayLoginButton).onClick = go => GameHubLogin(true);
		UIEventListener.Get(m_BackButton).onClick = go => {
			GameEvents.LogEvent(GameEvents.Events.WelcomeScreenExistingUserBackTap);
			ShowMenu();
		};
	}

	/// <summary>
	/// Of the screen's optional fields and buttons, only those in shown are active.
	/// </summary>
	void Show(string title, string message, string button, Action okAction, params GameObject[] shown)
	{
		gameObject.SetActive(true);
		m_Title.text = title;
		m_Message.text = message;
		m_OkButtonLabel.text = button;
		foreach (GameObject go in new[] { m_Username.gameObject, m_Password.gameObject, m_ExistingUserButton, m_ForgotPasswordButton, m_FacebookLoginButton, m_GooglePlayLoginButton, m_BackButton })
		{
			go.SetActive(Array.IndexOf(shown, go) >= 0);
		}
		m_OkAction = okAction;
	}

	public void ShowMenu()
	{
		Show("Welcome, ninja!", string.Empty, "New user", () => {
			GameEvents.LogEvent(GameEvents.Events.WelcomeScreenNewUserTap);
			m_Target.SendMessage("StartTutorial");
		}, m_ExistingUserButton);
		GameEvents.LogEvent(GameEvents.Events.WelcomeScreenShown);
	}

	void ShowExistingUser()
	{
		GameEvents.LogEvent(GameEvents.Events.WelcomeScreenExistingUserTap);
		Show("Welcome back!", string.Empty, "Login", Login, m_Username.gameObject, m_Password.gameObject, m_ForgotPasswordButton, m_FacebookLoginButton, m_GooglePlayLoginButton, m_BackButton);
		m_Username.text = m_Password.text = string.Empty;
		GameEvents.LogEvent(GameEvents.Events.WelcomeScreenExistingUserLoginPopup);
	}

	/// <summary>
	/// The server checks the password; a known player continues as a returning one, as after a
	/// Google Play or Facebook login that finds the player.
	/// </summary>
	void Login()
	{
		GameEvents.LogEvent(GameEvents.Events.WelcomeScreenExistingUserLoginTap);
		string username = m_Username.text;
		if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(m_Password.text))
		{
			m_Message.text = EMPTY_LOGIN_MESSAGE;
			return;
		}
		m_Message.text = string.Empty;
		NinjumpAPI.Login(username, m_Password.text, this.VerifyCallback<bool, Player, string>((valid, player, message) => {
			if (!valid)
			{
				m_Message.text = message;
				return;
			}
			PlayerProfile.SetUserDetails(username);
			NinjumpAPI.Init(this.VerifyCallback<bool>(status => m_Target.SendMessage("OnReturningUser")));
		}));
	}

	void ForgotPassword()
	{
		if (string.IsNullOrEmpty(m_Username.text))
		{
			m_Message.text = EMPTY_USERNAME_MESSAGE;
			return;
		}
		NinjumpAPI.ForgotPassword(m_Username.text, this.VerifyCallback<bool>(sent => m_Message.text = sent ? PASSWORD_SENT_MESSAGE : NO_EMAIL_MESSAGE));
	}

	/// <summary>
	/// A login that finds the player goes on through MainMenu's login handlers; a refused one
	/// leaves the screen as it is, with a message.
	/// </summary>
	void GameHubLogin(bool isGooglePlay)
	{
		GameEvents.LogEvent(isGooglePlay ? GameEvents.Events.WelcomeScreenExistingUserGameCenterTap : GameEvents.Events.WelcomeScreenExistingUserFacebookTap);
		IGameHub hub = isGooglePlay ? GameHubManager.GooglePlay : GameHubManager.Facebook;
		hub.Login(this.VerifyCallback<GameHubState>(state => {
			if (!hub.IsLoggedIn)
			{
				m_Message.text = string.Format(SIGN_IN_REFUSED_MESSAGE, isGooglePlay ? MainMenu.m_SocialProvider : Messeges.Facebook);
			}
		}));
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
		Show("Choose your ninja name", string.Empty, "Register", Register, m_Username.gameObject);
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

	/// <summary>
	/// The password typed in the password field.
	/// </summary>
	public void OnPasswordSubmit(string password)
	{
		m_Password.text = password == null ? string.Empty : password;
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
