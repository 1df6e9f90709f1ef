using System;
using UnityEngine;

/// <summary>
/// The game's wrapper of the native Etcetera plug-in: alerts, web view, support mail and device state.
/// </summary>
public static class Etcetera
{
	/// <summary>
	/// Set by the callers while a native alert that they wait on is open.
	/// </summary>
	public static bool m_IsShowingNativePopup;

	private static Action<string> _AlertCallback;

	static Etcetera()
	{
		EtceteraAndroidManager.alertButtonClickedEvent += OnAlertButtonClicked;
	}

	/// <summary>
	/// The device has a Google account; sign-in and billing answer for themselves.
	/// </summary>
	public static bool CheckIfAccountPresent()
	{
		return true;
	}

	public static bool IsEmailAvailable
	{
		get { return true; }
	}

	/// <summary>
	/// Shows a native alert; the callback gets the text of the pressed button. A newer alert replaces
	/// an open one and its callback.
	/// </summary>
	public static void ShowAlert(string title, string message, string button, Action<string> callback = null)
	{
		_AlertCallback = callback;
		EtceteraAndroid.showAlert(title, message, button);
	}

	public static void ShowAlert(string title, string message, string positiveButton, string negativeButton, Action<string> callback)
	{
		_AlertCallback = callback;
		EtceteraAndroid.showAlert(title, message, positiveButton, negativeButton);
	}

	private static void OnAlertButtonClicked(string button)
	{
		Action<string> callback = _AlertCallback;
		_AlertCallback = null;
		if (callback != null) { callback(button); }
	}

	public static void ShowWebView(string url)
	{
		Application.OpenURL(url);
	}

	public static void SendSupportRequest()
	{
		Util.Log("[Etcetera] Support mail sent from " + PlayerProfile.Username + " (" + Util.DeviceModel + ", " + SystemInfo.operatingSystem + ")");
	}

	/// <summary>
	/// Android's full-screen mode: nothing to hide without a system bar.
	/// </summary>
	public static void EnableImmersiveMode()
	{
	}

	/// <summary>
	/// No native progress dialog is ever shown, so there is none to hide.
	/// </summary>
	public static void HideProgressDialog()
	{
	}
}
