using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Prime31;
using GameHub;

/// <summary>
/// Static entry point holding one hub per service plus the keychain values they share. The static
/// constructor builds the hubs the first time any member is used.
/// </summary>
public class GameHubManager
{
    private const string USERNAME_KEYCHAIN_KEY      = "njDashUsername";
    private const string GAME_CENTER_ID_KEYCHAIN_KEY    = "njDashGameCenterId";
    private const string GAME_CENTER_ALIAS_KEYCHAIN_KEY = "njDashGameCenterAlias";

    #region Properties

    // Game Hubs
    public static IGameHub GameCenter;
    public static IGameHub Facebook;
    public static IGameHub GooglePlay;
    public static IGameHub GameCircle;

    /// <summary>
    /// Is username present in KeyChain?
    /// </summary>
    /// <value><c>true</c> if is username present in key chain; otherwise, <c>false</c>.</value>
    public static bool IsUsernamePresentInKeyChain
    {
        get
        {
            // An empty string counts as absent. ClearKeyChain depends on this because it writes
            // empty strings instead of deleting entries.
            return !string.IsNullOrEmpty(UsernameInKeyChain);
        }
    }

    /// <summary>
    /// Gets the username in key chain.
    /// </summary>
    /// <value>The username in key chain.</value>
    public static string UsernameInKeyChain
    {
        get
        {
            string usernameInKeyChain = null;
            // Keychain read failures are logged and returned as null, so callers never see the
            // exception.
            try
            {
                usernameInKeyChain = JuneKeyChain.GetStringFromKeyChain(USERNAME_KEYCHAIN_KEY);
            }
            catch (Exception e)
            {
                Debug.LogError("[GameHubManager] Cannot fetch username from keychain: " + e.Message);
                usernameInKeyChain = null;
            }

            return usernameInKeyChain;
        }
    }

    /// <summary>
    /// Sets the username in JuneKeyChain.
    /// </summary>
    /// <returns><c>true</c>, if username in key chain was set, <c>false</c> otherwise.</returns>
    /// <param name="username">Username.</param>
    public static bool SetUsernameInKeyChain(string username)
    {
        // A failed keychain write is reported as false rather than thrown.
        try
        {
            JuneKeyChain.SetStringInKeyChain(USERNAME_KEYCHAIN_KEY, username);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("[GameHubManager] Cannot save username to keychain: " + e.Message);
        }

        return false;
    }

    /// <summary>
    /// Gets the game center identifier in key chain.
    /// </summary>
    /// <value>The game center identifier in key chain.</value>
    public static string GameCenterIdInKeyChain
    {
        get
        {
            string gameCenterIdInKeyChain = null;
            try
            {
                gameCenterIdInKeyChain = JuneKeyChain.GetStringFromKeyChain(GAME_CENTER_ID_KEYCHAIN_KEY);
            }
            catch (Exception e)
            {
                Debug.LogError("[GameHubManager] Cannot fetch gameCenterId from keychain: " + e.Message);
                gameCenterIdInKeyChain = null;
            }
            
            return gameCenterIdInKeyChain;
        }
    }

    /// <summary>
    /// Gets the game center alias in key chain.
    /// </summary>
    /// <value>The game center alias in key chain.</value>
    public static string GameCenterAliasInKeyChain
    {
        get
        {
            string gameCenterAliasInKeyChain = null;
            try
            {
                gameCenterAliasInKeyChain = JuneKeyChain.GetStringFromKeyChain(GAME_CENTER_ALIAS_KEYCHAIN_KEY);
            }
            catch (Exception e)
            {
                Debug.LogError("[GameHubManager] Cannot fetch gameCenterAlias from keychain: " + e.Message);
                gameCenterAliasInKeyChain = null;
            }

            return gameCenterAliasInKeyChain;
        }
    }

    /// <summary>
    /// Sets the game center values in keychain.
    /// </summary>
    /// <returns><c>true</c>, if game center values in keychain was set, <c>false</c> otherwise.</returns>
    /// <param name="gameCenterId">Game center identifier.</param>
    /// <param name="gameCenterAlias">Game center alias.</param>
    public static bool SetGameCenterValuesInKeyChain(string gameCenterId, string gameCenterAlias)
    {
        // The id is written before the alias. If the alias write throws, the new id stays stored
        // and the method still returns false.
        try
        {
            JuneKeyChain.SetStringInKeyChain(GAME_CENTER_ID_KEYCHAIN_KEY, gameCenterId);
            JuneKeyChain.SetStringInKeyChain(GAME_CENTER_ALIAS_KEYCHAIN_KEY, gameCenterAlias);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("[GameHubManager] Cannot save gameCenter values to keychain: " + e.Message);
        }
        
        return false;
    }

    /// <summary>
    /// Whether we should ignore login check for game center. #Hack
    /// </summary>
    public static bool IgnoreGameCenter
    {
        // Reads false when nothing was ever stored under this key.
        get { return LocalStorage.Instance.GetBoolOrDefault("game_center_ignore"); }
        set { LocalStorage.Instance.SetBool("game_center_ignore", value); }
    }

    /// <summary>
    /// Clears the stored data in key chain.
    /// </summary>
    public static void ClearKeyChain()
    {
        // Overwrites with empty strings, after which IsUsernamePresentInKeyChain reads false.
        // Failures are only logged and the results are ignored.
        SetUsernameInKeyChain(string.Empty);
        SetGameCenterValuesInKeyChain(string.Empty, string.Empty);
    }

    #endregion //Properties

    #region Game Hub Functions

    static GameHubManager()
    {
        Util.Log("[GameHubManager] - Ctor");
        // Runs once, on first access to any static member. Calling Init again replaces every hub
        // instance.
        Init();
    }
    
    public static void Init()
    {
        // Each hub gets two things: a lookup that turns a service id into a Player, and a getter
        // for the id held in the player profile.
        GameCenter      = new JuneGameCenter(NinjumpAPI.GetPlayerByGameCenterId, ()=>PlayerProfile.GameCenterId);
        Facebook        = new GameHub.Facebook(NinjumpAPI.GetPlayerByFacebookId, ()=>PlayerProfile.FacebookId);
        GooglePlay      = new GooglePlayGame(NinjumpAPI.GetPlayerByGooglePlayId, ()=>PlayerProfile.GooglePlayId);
    }

    #endregion //Game Hub Functions
}
