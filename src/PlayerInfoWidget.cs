/*
 * Fills the name, level and level-progress widgets and the head icon from a PlayerInfoWidgetData;
 * Refresh builds that data from the current profile, while Clear blanks the labels and the
 * progress bar.
 */
using UnityEngine;

/// <summary>
/// The player's name, level, level progress and head icon.
/// </summary>
public class PlayerInfoWidget : MonoBehaviour
{
	public UILabel m_Name;
	public UILabel m_Level;
	public UISprite m_LevelProgress;
	public UISprite m_HeadIcon;

	/// <summary>
	/// Shows the current player.
	/// </summary>
	public void Refresh()
	{
		Populate(new PlayerInfoWidgetData(PlayerProfile.PlayerName, PlayerProfile.XP, PlayerProfile.CurrentCharacterHeadIcon));
	}

	public void Populate(PlayerInfoWidgetData player)
	{
		PlayerLevelInfo level = PlayerLevelManager.GetPlayerLevelInfoByXP(player.XP);
		m_Name.text = player.Name;
		m_Level.text = level != null ? level.Level.ToString() : string.Empty;
		m_LevelProgress.fillAmount = PlayerLevelManager.GetLevelCompletionPercentage(player.XP);
		// An empty icon name leaves the previous icon showing, and Clear does not reset it either.
		if (!string.IsNullOrEmpty(player.HeadIcon))
		{
			Util.SetHeadIcon(m_HeadIcon, player.HeadIcon, 1f);
		}
	}

	public void Clear()
	{
		m_Name.text = string.Empty;
		m_Level.text = string.Empty;
		m_LevelProgress.fillAmount = 0f;
	}
}
