using System;
using UnityEngine;

/// <summary>
/// The Game Center hub. Its state and player come from JuneGameCenterBridge, and the native login
/// result arrives through the bridge's OnLoginCallback event.
/// </summary>
public class JuneGameCenter : GameHub.IGameHub
{
	private Action<bool, string> _LoginCallback;

	public override GameHubType Type
	{
		get { return GameHubType.GameCenter; }
	}

	public override string Id
	{
		get { return JuneGameCenterBridge.PlayerId; }
	}

	public override string Alias
	{
		get { return JuneGameCenterBridge.PlayerAlias; }
	}

	public override bool IsLoggedIn
	{
		get { return JuneGameCenterBridge.IsAuthenticated; }
	}

	public override bool IsLoginViewPresent
	{
		get { return JuneGameCenterBridge.IsLoginViewPresent; }
	}

	public JuneGameCenter(Action<string, Action<Player>> fetchPlayer, Func<string> fetchId) : base(fetchPlayer, fetchId)
	{
		JuneGameCenterBridge.OnLoginCallback += HandleLoginCallback;
	}

	protected override void Login(Action<bool, string> callback)
	{
		State = GameHubState.LoggingIn;
		_LoginCallback = callback;
		JuneGameCenterBridge.Login();

		// Game Center is on iOS only: elsewhere no native answer follows, so the login is refused here.
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			HandleLoginCallback(JuneGameCenterBridge.GCLoginStatus.Error);
		}
	}

	public override void ShowLoginView()
	{
		JuneGameCenterBridge.ShowLoginView();
	}

	private void HandleLoginCallback(JuneGameCenterBridge.GCLoginStatus status)
	{
		bool success = status == JuneGameCenterBridge.GCLoginStatus.Success;
		string error = success ? string.Empty : JuneGameCenterBridge.GetLastError();
		if (status == JuneGameCenterBridge.GCLoginStatus.LoginViewPresent)
		{
			State = GameHubState.LoginViewPresent;
		}

		if (_LoginCallback != null) { _LoginCallback(success, error); }
		RaiseOnLogin(success, error);
	}
}
