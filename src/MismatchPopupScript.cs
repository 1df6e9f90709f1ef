using System;

/// <summary>
/// The alert shown when a sign-in account belongs to another player: it also shows that player.
/// </summary>
public class MismatchPopupScript : AlertPopupScript
{
	public PlayerInfoWidget m_PlayerInfo;

	public void Show(string title, string icon, string message, PlayerInfoWidgetData player, string positiveButtonText, string negativeButtonText, Action<bool> callback)
	{
		Show(title, icon, message, positiveButtonText, negativeButtonText, callback);
		m_PlayerInfo.Populate(player);
	}
}
