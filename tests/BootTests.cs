/*
 * Checks the launch flow from the splash scene into MainMenu, along with registering and logging
 * in through the player popups. Each test starts the game through TestGame, feeds input by sending
 * messages to the m_UserLoginPopup object and tapping named buttons, waits on replies with Run or
 * RunUntil, and then reads on-screen labels and the static PlayerProfile and NinjumpAPI state.
 * Fresh random names keep the tests apart on the server.
 */
using System;
using UnityEngine;
using Xunit;

public class BootTests
{
	/// <summary>
	/// Names take the form "nj" plus eight hex digits from a new GUID, so no test collides with a
	/// name from another run.
	/// </summary>
	static string NewName() { return "nj" + Guid.NewGuid().ToString("N").Substring(0, 8); }

	/// <summary>A player registered on one data folder, with a password and an email set through the API.</summary>
	static string RegisteredWithPassword(string password)
	{
		string name = NewName();
		TestGame.StartRegistered(name);
		bool updated = false;
		NinjumpAPI.UpdatePlayerCredentials(password, name + "@example.com", ok => updated = ok);
		Assert.True(TestGame.RunUntil(() => updated));
		return name;
	}

	[Fact]
	public void SplashSceneStartsTheManagersAndOffersANewPlayerTheStartMenu()
	{
		// A plain start without registering must reach the menu with no valid session and the
		// new-player title.
		TestGame.Start();
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Equal(GameState.Menu, GameManager.Instance.m_GameState);
		Assert.NotNull(AssetManager.Instance);
		Assert.False(NinjumpAPI.IsSessionValid);
		Assert.Equal("Welcome, ninja!", TestGame.Label("m_Title"));
	}

	[Fact]
	public void ARegisteredPlayerSeesTheServersProfileAndStartsASessionOnTheNextLaunch()
	{
		string name = NewName();
		TestGame.StartRegistered(name);
		Assert.Equal(name, TestGame.Label("m_Name"));
		Assert.Equal("1", TestGame.Label("m_Level"));
		Assert.Equal(NinjumpAPI.Player.PlayerStat.Coins.ToString(), TestGame.Label("m_Coins"));
		Assert.True(PlayerProfile.Coins > 0);

		// After a relaunch the stored player gets a valid session without the registration popup
		// appearing.
		TestGame.Restart();
		Assert.True(NinjumpAPI.IsSessionValid);
		Assert.Null(UnityEngine.Object.FindObjectOfType<UserRegistrationPopupScript>());
		Assert.Equal(name, TestGame.Label("m_Name"));
	}

	[Fact]
	public void AnEmptyOrTakenUsernameIsRefusedWithTheGamesMessage()
	{
		string taken = NewName();
		TestGame.StartRegistered(taken);
		// The second Start is expected to present the menu unregistered again, as the final assert
		// checks.
		TestGame.Start();
		TestGame.Send("m_UserLoginPopup", "ShowUsernamePopup");
		// Submitting with no name and pressing OK must show the empty-username message in place.
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit");
		TestGame.Tap("m_OkButton");
		Assert.Equal(UserRegistrationPopupScript.EMPTY_USERNAME_MESSAGE, TestGame.Label("m_Message"));
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit", taken);
		TestGame.Tap("m_OkButton");
		// The taken-name answer is read after a fixed Run(10), not RunUntil, so it has to arrive
		// within that run.
		TestGame.Run(10);
		Assert.Equal(UserRegistrationPopupScript.USERNAME_TAKEN_MESSAGE, TestGame.Label("m_Message"));
		Assert.False(PlayerProfile.IsRegistered);
	}

	[Fact]
	public void APlayerWithAPasswordLogsInFromANewDeviceAsTheSamePlayer()
	{
		string name = RegisteredWithPassword("kunai42");
		string coins = TestGame.Label("m_Coins");
		// A new Start plays the part of the new device from the test's name, logging in with the
		// same name and password.
		TestGame.Start();
		TestGame.Tap("m_ExistingUserButton");
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit", name);
		TestGame.Send("m_UserLoginPopup", "OnPasswordSubmit", "kunai42");
		TestGame.Tap("m_OkButton");
		Assert.True(TestGame.RunUntil(() => GameObject.Find("m_UserLoginPopup") == null && NinjumpAPI.IsSessionValid));
		// After the popup closes, a further Run(60) comes before the profile labels and tutorial
		// state are checked.
		TestGame.Run(60);
		Assert.True(PlayerProfile.IsRegistered && Tutorial.IsComplete);
		Assert.Equal(name, TestGame.Label("m_Name"));
		// The coin label must match what the first device showed, proving it is the same server
		// profile.
		Assert.Equal(coins, TestGame.Label("m_Coins"));
		Assert.Equal("1", TestGame.Label("m_Level"));
	}

	[Fact]
	public void TheExistingUserScreenAnswersAnEmptyFieldAWrongPasswordForgotPasswordAndARefusedSignInInPlace()
	{
		string name = RegisteredWithPassword("kunai42");
		TestGame.Start();
		TestGame.Tap("m_ExistingUserButton");
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit", name);
		// A username with no password must give the empty-login message without contacting the
		// server.
		TestGame.Tap("m_OkButton");
		Assert.Equal(UserRegistrationPopupScript.EMPTY_LOGIN_MESSAGE, TestGame.Label("m_Message"));
		TestGame.Send("m_UserLoginPopup", "OnPasswordSubmit", "shuriken");
		TestGame.Tap("m_OkButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Message") == "Wrong username or password."));

		// Forgot password succeeds for a name with an email on file, while a fresh,
		// never-registered name gets the no-email message.
		TestGame.Tap("m_ForgotPasswordButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Message") == UserRegistrationPopupScript.PASSWORD_SENT_MESSAGE));
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit", NewName());
		TestGame.Tap("m_ForgotPasswordButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Message") == UserRegistrationPopupScript.NO_EMAIL_MESSAGE));

		// A refused social sign-in must leave the popup on "Welcome back!" with the provider named
		// in the message, and with no registration or session.
		TestGame.Tap("m_GooglePlayLoginButton");
		Assert.True(TestGame.RunUntil(() => TestGame.Label("m_Message") == string.Format(UserRegistrationPopupScript.SIGN_IN_REFUSED_MESSAGE, MainMenu.m_SocialProvider)));
		Assert.Equal("Welcome back!", TestGame.Label("m_Title"));
		Assert.False(PlayerProfile.IsRegistered || NinjumpAPI.IsSessionValid);
	}
}
