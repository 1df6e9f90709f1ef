using UnityEngine;

/// <summary>
/// Shows the one card that the last race unlocked; closing it goes on with the results.
/// </summary>
public class SingleCardUnlockScript : MonoBehaviour
{
	public GameOverScene m_Target;
	public UITexture m_Card;
	public UILabel m_CardName;
	public GameObject m_OkButton;

	void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick = OkButtonOnTap;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		string cardId = Util.FirstOrDefault(GameManager.Instance.m_RaceEndUnlockedItems, id => id.Contains("IGA"));
		CardInfo card = CardManager.GetCardById(cardId);
		m_CardName.text = card.Name;
		m_Card.mainTexture = AssetManager.Instance.GetCardByName(card.CardImage);
	}

	void OkButtonOnTap(GameObject go)
	{
		gameObject.SetActive(false);
		m_Target.OnSingleCardClose();
	}
}
