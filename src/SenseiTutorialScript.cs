using UnityEngine;

/// <summary>
/// The sensei's message panel on the results screen: it moves aside while pointing at an add
/// friend button.
/// </summary>
public class SenseiTutorialScript : MonoBehaviour
{
	public Vector3 m_AddFriendsPosition = new Vector3(-200f, 0f, 0f);

	Vector3 m_StartPosition;

	void Awake()
	{
		m_StartPosition = transform.localPosition;
	}

	public void SetPositionForAddFriends()
	{
		transform.localPosition = m_AddFriendsPosition;
	}

	public void ResetPosition()
	{
		transform.localPosition = m_StartPosition;
	}
}
