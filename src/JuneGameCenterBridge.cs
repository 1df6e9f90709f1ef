/*
 * Links a native Game Center login to Unity. The static constructor registers the type with
 * Prime31's AbstractManager. Login results arrive as a status string passed to
 * onNativeLoginCallback, which maps it to GCLoginStatus and forwards it to OnLoginCallback
 * subscribers. The query and command members here return fixed values or only log.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class JuneGameCenterBridge : Prime31.AbstractManager
{
	public enum GCLoginStatus
	{
		Success,
		LoginViewPresent,
		Error
	};

	/// <summary>
	/// Compared exactly, and so case-sensitively, with the string received by
	/// onNativeLoginCallback.
	/// </summary>
	private const string GC_LOGIN_STATUS_SUCCESS    = "success";
	private const string GC_LOGIN_STATUS_VIEW_PRESENT = "login";
	private const string GC_LOGIN_STATUS_ERROR      = "error";
	
	public static event Action<GCLoginStatus>       OnLoginCallback;

    #region Properties

    public static bool IsAuthenticated
	{
		get { return false; }
	}
	
	public static bool IsLoginViewPresent
	{
		get { return false; }
	}

	public static string PlayerId
	{
		get 
		{ 
			string playerId = string.Empty;
			return playerId; 
		}
	}
	
	public static string PlayerAlias
	{
		get 
		{ 
			string playerAlias = string.Empty;
			return playerAlias;     
        }
    }

    #endregion //Properties

    #region Native Functions

    static JuneGameCenterBridge()
	{
		initialize(typeof(JuneGameCenterBridge));
	}

	public static void Login()
	{
		Util.Log ("[JuneGameCenterBridge] Login");
	}

	public static void ShowLoginView()
	{
		Util.Log ("[JuneGameCenterBridge] ShowLoginView");
	}

	public static string GetLastError() {
		Util.Log ("[JuneGameCenterBridge] GetLastError");
		return string.Empty;
	}

    #endregion //Native Functions

	/// <summary>
	/// Called when the login callback is fired by GC
	/// </summary>
	/// <param name="statusStr">string representation of GCLoginState enum</param>
	public void onNativeLoginCallback( string statusStr )
	{
		// Defaults to Error, so any unrecognised, empty or null string counts as failure;
		// "Success" with a capital S, for example, maps to Error.
		var status = GCLoginStatus.Error;
		if( GC_LOGIN_STATUS_SUCCESS == statusStr ) {
			status = GCLoginStatus.Success;
		} else if( GC_LOGIN_STATUS_VIEW_PRESENT == statusStr ) {
			status = GCLoginStatus.LoginViewPresent;
		}

		Util.Log ("[JuneGameCenterBridge] onNativeLoginCallback " + status);

		// Skips raising the event when nothing is subscribed.
		if( OnLoginCallback != null ) {
			OnLoginCallback( status );
		}
	}
}
