using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A multiplayer race through the Lobby on the Photon stand-in, whose bot clients are the game's own AI players.</summary>
public class LobbyTests : IDisposable
{
	/// <summary>The next test starts as a new launch does: disconnected, no room, no room exit pending.</summary>
	public void Dispose() { JuneNetworking.Disconnect(); TestGame.Run(40); }

	static void StartInLobby(string button)
	{
		TestGame.StartRegistered("lb" + Guid.NewGuid().ToString("N").Substring(0, 8));
		TestGame.Tap(button);
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.inRoom));
	}

	static int BotsWait { get { return NinjumpAPI.DeviceSettings.BotsWaitTime > 0 ? NinjumpAPI.DeviceSettings.BotsWaitTime : 10; } }

	[Fact]
	public void AQuickRaceCreatesARoomThatBotsFillAndRunsToTheResults()
	{
		TestGame.StartRegistered("lb" + Guid.NewGuid().ToString("N").Substring(0, 8));
		GameElementManager.AcceptGift("IGA-008", 1);
		TestGame.Tap("m_QuickRaceButton");
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.inRoom));
		Assert.True(PhotonNetwork.isMasterClient);
		Assert.Equal(Messeges.WAITING_FOR_PLAYERS_TO_JOIN, TestGame.Label("m_Status"));
		// The Tripler card picked in the lobby is the one the race uses.
		TestGame.Tap("CardTripler");
		Assert.True(NetManager.instance.Tripler && !NetManager.instance.Doubler);
		string map = LevelManager.GetLevelInfoByLevelNumber(NetManager.instance.GetCurrentLevelNumberFromRoom()).MapName;
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.playerList.Length == 4, (BotsWait + 4) * 60));

		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == map, 1200));
		Assert.Equal(3, NetManager.instance.m_PlayerControllerList.OfType<AINetworkedPlayerController>().Count());

		// A portal the runner fires (in its Update) onto a bot just ahead sends that bot back; the bots
		// fire nothing meanwhile.
		Assert.True(TestGame.RunUntil(() => GameManager.Instance.m_IngameHumanPlayer != null && GameManager.Instance.m_IngameHumanPlayer.m_bStartEngine, 900));
		Assert.Equal("IGA-008", GameManager.Instance.m_HumanStats.cards_used_in_race);
		TinyAI[] minds = UnityEngine.Object.FindObjectsOfType<TinyAI>();
		foreach (TinyAI mind in minds) mind.enabled = false;
		Assert.True(TestGame.RunUntil(() => GameManager.Instance.m_IngameHumanPlayer.canControl, 300));
		PlayerController human = GameManager.Instance.m_IngameHumanPlayer;
		PlayerController bot = NetManager.instance.m_PlayerControllerList.OfType<AINetworkedPlayerController>().First();
		bot.transform.position = human.transform.position + Vector3.right * 150f;
		human.AssignNewPower(new Power(PowerUpType.PortalGun));
		TestGame.Key(KeyCode.Return);
		Assert.True(TestGame.RunUntil(() => bot.m_sPlayerState == sPlayerState.Portalized, 30));
		Assert.Equal(1, GameManager.Instance.m_HumanStats.portal_hit);
		foreach (TinyAI mind in minds) mind.enabled = true;

		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "WinningScreen", 9000));
		Assert.True(GameManager.Instance.m_IngameHumanPlayer.FinishedRace);
		Assert.True(TestGame.RunUntil(() => PlayerProfile.RacesTotal == 1 && !PhotonNetwork.inRoom));

		// Race again: back in the Lobby, a new room that bots fill takes the player to a new race.
		TestGame.Tap("m_MultiplayerReplayButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "Lobby" && PhotonNetwork.inRoom));
		Assert.True(TestGame.RunUntil(() => CameraControl.instance != null && CameraControl.instance.m_RaceStarted, (BotsWait + 25) * 60));
	}

	[Fact]
	public void ARaceInviteNotificationOpensTheLobbyToJoinTheFriendsRoom()
	{
		TestGame.StartRegistered("lb" + Guid.NewGuid().ToString("N").Substring(0, 8));
		GameHost.Execute("notify rm=friendsroom;un=friend");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "Lobby" && PhotonNetwork.inRoom));
		// No other client holds the friend's room on the stand-in: joining it fails and the player's own friends room opens.
		Assert.StartsWith("Game was closed", TestGame.Label("m_Status"));
		Assert.Equal("f", GameManager.Instance.m_RaceType);
	}

	[Fact]
	public void BotsJoinAQuickRaceRoomAfterTheWaitButNeverAFriendsRoom()
	{
		StartInLobby("m_FBRaceButton");
		string friendsRoom = PhotonNetwork.room.name;
		TestGame.Run((BotsWait + 3) * 60);
		Assert.Single(PhotonNetwork.playerList);

		// Go alone: the friends room is left for a quick race's.
		TestGame.Tap("m_StartGameButton");
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.name != friendsRoom));
		Assert.Equal("q", GameManager.Instance.m_RaceType);
		TestGame.Run(BotsWait * 60 - 10);
		Assert.Single(PhotonNetwork.playerList);
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.playerList.Length == 4, 240));
		Assert.False(PhotonNetwork.room.open);
		Assert.StartsWith("Game Starting in", TestGame.Label("m_Status"));
	}

	[Fact]
	public void LeavingTheLobbyOrARaceLeavesTheRoomAndReturnsToMainMenu()
	{
		StartInLobby("m_QuickRaceButton");
		TestGame.Tap("m_BackButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "MainMenu" && PhotonNetwork.insideLobby));
		Assert.Null(GameObject.Find("NetManager"));

		// Back while the room is being made: the join that completes after it is left again.
		TestGame.Run(60);
		TestGame.Tap("m_QuickRaceButton");
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.connectionStateDetailed == ClientState.Joining));
		TestGame.Run(1);
		TestGame.Tap("m_BackButton");
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.inRoom));
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.insideLobby, 60));

		TestGame.Run(60);
		TestGame.Tap("m_QuickRaceButton");
		Assert.True(TestGame.RunUntil(() => CameraControl.instance != null && CameraControl.instance.m_RaceStarted, (BotsWait + 25) * 60));
		TestGame.Tap("PauseButton");
		TestGame.Tap("HomeButton");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == "MainMenu"));
		Assert.False(PhotonNetwork.inRoom);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<PlayerController>());
	}
}
