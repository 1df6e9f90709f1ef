using ninjump.api;
using UnityEngine;

/// <summary>
/// One row of the league standings, on the results screen and in the Leagues scene.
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

	/// <summary>
	/// Fills the row with player at the 1-based rank index.
	/// </summary>
	public void Populate(LeaguePlayer player, int index)
	{
		string bgSpriteName = "Brown";
		// Ranks 1 to 3 use green and ranks 10 and below use red; the rest use brown. The owner's
		// row gets the selected version of the same color.
		if (index <= 3)
		{
			bgSpriteName = "Green";
		}
		else if (index >= 10)
		{
			bgSpriteName = "Red";
		}

		if (player.IsOwner)
		{
			bgSpriteName = string.Format("{0}_Selected", bgSpriteName);
			m_YouIcon.SetActive(true);
			m_PlayerName.color = Util.GetColorByCode("F3D9C1");
			m_PlayerName.effectStyle = UILabel.Effect.Outline;
			m_PlayerName.effectColor = Util.GetColorByCode("610000");
			m_PlayerName.effectDistance = new Vector2(1.5f, 1.5f);
		}
		else
		{
			m_YouIcon.SetActive(false);
		}

		m_Rank.text = index.ToString();
		m_BG.spriteName = bgSpriteName;
		m_PlayerName.text = player.PlayerStat.Name;
		m_LeaguePlayer = player;
		m_LeagueIcon.spriteName = player.PlayerStat.ShieldType.ToLower();
		m_Medals.text = string.Format(ScriptLocalization.Get("{0}"), player.Medals);
		m_RewardsIcon.spriteName = string.Format("{0}_icon", player.RewardType);
		m_Rewards.text = (player.RewardValue).ToString();
	}
}
