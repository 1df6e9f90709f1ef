using UnityEngine;

/// <summary>
/// One power card in the lobby's card row or the store's card grid. A disabled card takes no taps
/// and shows greyed out.
/// </summary>
public class LobbyCardItem : MonoBehaviour
{
	public PowerUpType m_PowerType;
	public CardInfo m_CardInfo;
	public UISprite m_CardIcon;
	public UITexture m_CardBG;
	public UISprite m_CardBGGlow;
	public UILabel m_CardCount;
	public GameObject m_LockedStatus;
	public UILabel m_LockedLabel;
	public bool IsEquipped;

	public void Enable()
	{
		SetEnabled(true);
	}

	public void Disable()
	{
		SetEnabled(false);
	}

	void SetEnabled(bool enable)
	{
		Collider collider = GetComponent<Collider>();
		if (collider != null)
		{
			collider.enabled = enable;
		}
		m_CardIcon.alpha = enable ? 1f : 0.5f;
	}

	public void RefreshCount()
	{
		m_CardCount.text = m_CardInfo.Count.ToString();
	}
}
