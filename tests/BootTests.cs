using System;
using UnityEngine;
using Xunit;

public class BootTests
{
	static string NewName() { return "nj" + Guid.NewGuid().ToString("N").Substring(0, 8); }

	[Fact]
	public void SplashSceneStartsTheManagersAndOffersANewPlayerTheStartMenu()
	{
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
		TestGame.Start();
		TestGame.Send("m_UserLoginPopup", "ShowUsernamePopup");
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit");
		TestGame.Tap("m_OkButton");
		Assert.Equal(UserRegistrationPopupScript.EMPTY_USERNAME_MESSAGE, TestGame.Label("m_Message"));
		TestGame.Send("m_UserLoginPopup", "OnUsernameSubmit", taken);
		TestGame.Tap("m_OkButton");
		TestGame.Run(10);
		Assert.Equal(UserRegistrationPopupScript.USERNAME_TAKEN_MESSAGE, TestGame.Label("m_Message"));
		Assert.False(PlayerProfile.IsRegistered);
	}
}
