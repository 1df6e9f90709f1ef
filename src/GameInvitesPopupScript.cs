/*
 * Rebuilds the pending race invite list on each show: old rows are destroyed, then one row per
 * invite in the request manager is cloned from the template, with this list as its owner so that
 * declining a row refreshes the list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The friends center's list of pending race invites.
/// </summary>
public class GameInvitesPopupScript : MonoBehaviour
{
	public UIGrid m_Grid;
	public GameInvitePrefab m_InvitePrefab;
	public UILabel m_StatusMessage;

	readonly List<GameObject> m_Items = new List<GameObject>();

	void Awake()
	{
		// The template stays hidden, so only its clones are shown.
		m_InvitePrefab.gameObject.SetActive(false);
	}

	public void ShowGameInvitesScreen()
	{
		gameObject.SetActive(true);
		foreach (GameObject old in m_Items)
		{
			NGUITools.Destroy(old);
		}
		m_Items.Clear();
		// A null invite list counts as empty and leads to the no-invites message.
		foreach (Request request in GameManager.Instance.RequestManagerInstance.RaceInviteRequests ?? new List<Request>())
		{
			GameObject item = (GameObject)Instantiate(m_InvitePrefab.gameObject);
			item.transform.parent = m_Grid.transform;
			item.transform.localScale = Vector3.one;
			item.SetActive(true);
			item.GetComponent<GameInvitePrefab>().PopulateItem(request, this);
			m_Items.Add(item);
		}
		m_Grid.Reposition();
		m_StatusMessage.text = m_Items.Count == 0 ? "No race invites" : string.Empty;
	}
}
