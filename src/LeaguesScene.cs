using System;
using UnityEngine;

/// <summary>
/// The Leagues scene: the player's active league, its title, the time left and its players in rank
/// order, in the results screen's rows. A player in no league gets the join popup, one whose league
/// has ended the ended popup; a league joined there is shown. Back returns to MainMenu.
/// </summary>
public class LeaguesScene : MonoBehaviour
{
	public GameObject m_BackButton;
	public UISprite m_LeagueIcon;
	public UILabel m_LeagueTitle;
	public GameObject m_TimerControl;
	public UILabel m_TimeRemaining;
	public GameObject m_LeagueEndedText;
	public UIGrid m_PlayersGrid;
	public GameObject m_WinningLeagueItemPrefab;
	public JoinLeaguePopup m_JoinLeaguePopup;

	private League m_League;

	void Start()
	{
		GameManager.SetBackButtonPressedCallback(BackButtonPressed);
		UIEventListener.Get(m_BackButton).onClick += go => BackButtonPressed();
		m_JoinLeaguePopup.OnLeagueCreated += ShowLeague;
		NinjumpAPI.GetActiveLeague(this.VerifyCallback<League>(league => {
			if (null == league)
			{
				m_JoinLeaguePopup.ShowJoinLeaguePopup(null);
			}
			else if (league.HasExpired)
			{
				m_JoinLeaguePopup.ShowLeagueExpired(league);
			}
			else
			{
				ShowLeague(league);
			}
		}));
	}

	void Update()
	{
		if (null == m_League || !m_TimerControl.activeSelf)
		{
			return;
		}
		// As on the results screen: hours and minutes above one hour, else minutes and seconds,
		// and the ended text once none are left.
		TimeSpan time = m_League.TimeRemaining;
		if (time.Hours > 0)
		{
			m_TimeRemaining.text = string.Format("{0}h : {1}m", time.Hours, time.Minutes);
		}
		else if (time.Minutes <= 0 && time.Seconds <= 0)
		{
			m_TimerControl.SetActive(false);
			m_LeagueEndedText.SetActive(true);
		}
		else
		{
			m_TimeRemaining.text = string.Format("{0}m : {1}s", time.Minutes, time.Seconds);
		}
	}

	void ShowLeague(League league)
	{
		if (null == league)
		{
			return;
		}
		m_League = league;
		m_LeagueIcon.spriteName = league.Type.ToLower();
		m_LeagueTitle.text = string.Format(ScriptLocalization.Get("{0} LEAGUE"), league.Type.ToUpper());
		for (int i = 0; i < league.Players.Count; i++)
		{
			GameObject item = (GameObject)Instantiate(m_WinningLeagueItemPrefab, Vector3.zero, Quaternion.identity);
			item.transform.parent = m_PlayersGrid.transform;
			item.transform.localScale = Vector3.one;
			item.GetComponent<WinningLeagueItemPrefab>().Populate(league.Players[i], i + 1);
		}
		m_PlayersGrid.Reposition();
		m_TimerControl.SetActive(true);
	}

	void BackButtonPressed()
	{
		June.SceneManager.PopScene(false);
	}
}
