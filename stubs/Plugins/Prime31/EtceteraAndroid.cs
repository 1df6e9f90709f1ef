// Stands in for Prime31's Etcetera plug-in native alert (EtceteraAndroid.showAlert and
// EtceteraAndroidManager.alertButtonClickedEvent). It holds the one open alert until the host or a
// test presses one of its buttons (CurrentAlert, PressAlertButton).
using System;
using UnityEngine;

public static class EtceteraAndroid
{
	/// <summary>{title, message, buttons...} of the open alert, or null.</summary>
	public static string[] CurrentAlert { get; private set; }

	public static void showAlert(string title, string message, string positiveButton, string negativeButton = null)
	{
		CurrentAlert = string.IsNullOrEmpty(negativeButton) ? new[] { title, message, positiveButton } : new[] { title, message, positiveButton, negativeButton };
		Debug.Log("[Alert] " + string.Join(" | ", CurrentAlert));
	}

	public static bool PressAlertButton(string button)
	{
		int i = CurrentAlert == null ? -1 : Array.FindIndex(CurrentAlert, 2, b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
		if (i < 0) return false;
		button = CurrentAlert[i];
		CurrentAlert = null;
		EtceteraAndroidManager.ButtonClicked(button);
		return true;
	}
}

public class EtceteraAndroidManager : Prime31.AbstractManager
{
	public static event Action<string> alertButtonClickedEvent;

	internal static void ButtonClicked(string button) { alertButtonClickedEvent?.Invoke(button); }
}
