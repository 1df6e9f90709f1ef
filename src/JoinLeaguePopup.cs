using System;
using UnityEngine;

/// <summary>
/// Invites the player into a league, or tells that the league has ended and offers the next one.
/// Join asks the server for a league; OnLeagueCreated gets it (null when none was found), and the
/// popup hides once a league is joined.
/// </summary>
public class JoinLeaguePopup : MonoBehaviour
{
	public event Action<League> OnLeagueCreated;

	public UILabel m_Title;
	public UILabel m_Message;
	public GameObject m_JoinButton;
	public GameObject m_CloseButton;

	void Awake()
	{
		UIEventListener.Get(m_JoinButton).onClick = OnJoinButtonClicked;
		UIEventListener.Get(m_CloseButton).onClick = go => HideJoinLeaguePopup();
	}

	public void ShowJoinLeaguePopup(League league)
	{
		Show("Join a league", "Race to win medals and climb the ranks.");
	}

	public void ShowLeagueExpired(League league)
	{
		Show("League ended", string.Format("You finished #{0} in the {1} league.", league.OwnerRank, league.Type));
	}

	void Show(string title, string message)
	{
		gameObject.SetActive(true);
		m_Title.text = title;
		m_Message.text = message;
		m_JoinButton.SetActive(true);
	}

	public void OnJoinButtonClicked(GameObject go)
	{
		GameManager.Instance.CreateLeagueTries++;
		m_JoinButton.SetActive(false);
		NinjumpAPI.CreateLeague(this.VerifyCallback<League>(league => {
			m_JoinButton.SetActive(true);
			if (league != null)
			{
				HideJoinLeaguePopup();
			}
			if (OnLeagueCreated != null)
			{
				OnLeagueCreated(league);
			}
		}));
	}

	public void HideJoinLeaguePopup()
	{
		gameObject.SetActive(false);
	}
}
