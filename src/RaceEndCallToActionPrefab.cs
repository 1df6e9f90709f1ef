using UnityEngine;

/// <summary>
/// The results screen's league box: the player's league and rank after this race. A tap opens
/// the standings.
/// </summary>
public class RaceEndCallToActionPrefab : MonoBehaviour
{
	public UISprite m_LeagueIcon;
	public UILabel m_Rank;
	public UILabel m_Message;

	public void PopulateLeague(RaceCallToAction callToAction)
	{
		m_LeagueIcon.spriteName = callToAction.LeagueType;
		m_Rank.text = string.Format("#{0}", callToAction.Rank);
		m_Message.text = callToAction.MedalsToNextRank > 0
			? string.Format("{0} medals to rank #{1}", callToAction.MedalsToNextRank, callToAction.Rank - 1)
			: string.Format("Top of the {0} league!", callToAction.LeagueType);
	}
}
