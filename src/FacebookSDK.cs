using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using Facebook.Unity;

/// <summary>
/// The game's wrapper of the Facebook SDK: login state, login, the user's id, token and name.
/// </summary>
public class FacebookSDK
{
	private static FacebookSDK _Instance;

	public static FacebookSDK Instance
	{
		get
		{
			if (_Instance == null) { _Instance = new FacebookSDK(); }
			return _Instance;
		}
	}

	private static Facebook.Unity.AccessToken Token
	{
		get { return Facebook.Unity.AccessToken.CurrentAccessToken; }
	}

	public bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	public string UserId
	{
		get { return Token != null ? Token.UserId : null; }
	}

	public string AccessToken
	{
		get { return Token != null ? Token.TokenString : null; }
	}

	/// <summary>
	/// The user's name, from the profile that the last LoadUserProfile read.
	/// </summary>
	public string Name { get; private set; }

	public int FBConnectShownLevel
	{
		get { return LocalStorage.Instance.GetIntOrDefault("fb_connect_shown_level"); }
		set { LocalStorage.Instance.SetInt("fb_connect_shown_level", value); }
	}

	public int FBConnectShownCount
	{
		get { return LocalStorage.Instance.GetIntOrDefault("fb_connect_shown_count"); }
		set { LocalStorage.Instance.SetInt("fb_connect_shown_count", value); }
	}

	private FacebookSDK()
	{
		FB.Init(() => Util.Log("[FacebookSDK] Initialized, logged in: " + FB.IsLoggedIn));
	}

	/// <summary>
	/// Logs in, then loads the profile so that Name is set before the callback reports success.
	/// </summary>
	public void Login(Action<bool> callback)
	{
		FB.LogInWithReadPermissions(new List<string> { "public_profile", "email", "user_friends" }, (result) =>
			{
				bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && FB.IsLoggedIn;
				Util.Log("[FacebookSDK] Login success: " + success + " " + result.Error);
				if (!success)
				{
					if (callback != null) { callback(false); }
					return;
				}
				LoadUserProfile((profile) =>
					{
						if (callback != null) { callback(true); }
					});
			});
	}

	public void Logout()
	{
		FB.LogOut();
		Name = null;
	}

	/// <summary>
	/// Shares a link with a message; the callback gets why it was not shared, or null.
	/// </summary>
	public void ShareLink(string url, string message, Action<string> callback)
	{
		FB.ShareLink(new Uri(url), string.Empty, message, null, (result) => callback(result.Cancelled && string.IsNullOrEmpty(result.Error) ? "cancelled" : result.Error));
	}

	/// <summary>
	/// Reads the user's profile (id, name); the callback gets null when it cannot be read.
	/// </summary>
	public void LoadUserProfile(Action<IDictionary<string, object>> callback)
	{
		FB.API("/me?fields=id,name", HttpMethod.GET, (result) =>
			{
				IDictionary<string, object> profile = string.IsNullOrEmpty(result.Error) ? Json.Deserialize(result.RawResult) as IDictionary<string, object> : null;
				if (profile != null && profile.ContainsKey("name")) { Name = profile["name"] as string; }
				if (callback != null) { callback(profile); }
			});
	}
}
