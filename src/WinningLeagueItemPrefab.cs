using ninjump.api;
using UnityEngine;

/// <summary>
/// One row of the league standings on the results screen.
/// </summary>
public class WinningLeagueItemPrefab : MonoBehaviour
{
	public LeaguePlayer m_LeaguePlayer;
	public UISprite m_BG;
	public UILabel m_Rank;
	public UILabel m_PlayerName;
	public GameObject m_YouIcon;
	public UISprite m_LeagueIcon;
	public UILabel m_Medals;
	public UISprite m_RewardsIcon;
	public UILabel m_Rewards;
}
