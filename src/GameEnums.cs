/// <summary>
/// The game's enums. GameMode's single player value goes by several names.
/// </summary>
public enum GameState { Menu, MainMenu, GamePlay, GhostPlay, Pause }

public enum GameMode
{
	SinglePlayer = 0, Singleplayer = SinglePlayer, Single = SinglePlayer, Sinlge = SinglePlayer,
	Multiplayer = 1
}

/// <summary>
/// Values 1 to 7 are the powers with an icon (HUD order); the multipliers follow.
/// </summary>
public enum PowerUpType { None, Shuriken, SuperRun, HomingRocket, PortalGun, Shield, TimeFreeze, Trap, Doubler, Tripler, Fourplay }

/// <summary>
/// Unknown is 0, the value of a weather never stored.
/// </summary>
public enum WeatherType { Unknown, Normal, Rainy, Cleared }

public enum ObjectType { Obstacle, PowerUp, PlatformCheckPoint }

public enum PlayerStates { None, Run, RocketHit, ShurikenHit }

/// <summary>
/// The power slots of a podium entry hold PowerUpType values; NONE is the empty slot.
/// </summary>
public static class SpecialPowerEnum
{
	public const PowerUpType NONE = PowerUpType.None;
}

/// <summary>
/// Compared with GameMode as int: OFF_LINE is the single player mode.
/// </summary>
public enum GMODE { OFF_LINE = (int)GameMode.SinglePlayer }

public enum MultiplayerGameState { NotStarted, LoadingLevels, InstantiatingPlayers, GameStarted }

public enum JuneLobbyState { None, QuickRace, FriendsRace, InvitedGame }

public enum JuneFriendStatus { None, JoinedRoom }

/// <summary>
/// NoTutorial is 0, the state of a new install.
/// </summary>
public enum TutorialState { NoTutorial, Comic1Shown, InteractiveComplete, TutotrialComplete }

public enum PopUpType { StandardPopup, MessagePopup }

public enum PurchaseStatus { Success, Failure, Cancelled }

public enum GameHubState { None, Success, Found, NewUser, Unlinked, Mismatch, LoggedOut, LoggingIn, LoginViewPresent, NoAccounts, Disabled, Failed, Cancel }

public enum GameHubType { Facebook, GooglePlayGames, GameCenter }

public enum BackgroundNames { Default }
