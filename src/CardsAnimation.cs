using UnityEngine;

/// <summary>
/// The parts of the card pack opening that the screens animate: the pack and three cards, each
/// with a front and a back.
/// </summary>
public class CardsAnimation : MonoBehaviour
{
	public UISprite m_CardPack;
	public GameObject m_Card1;
	public GameObject m_Card2;
	public GameObject m_Card3;
	public UITexture m_Card1Front;
	public UITexture m_Card2Front;
	public UITexture m_Card3Front;
	public UITexture m_Card1Back;
	public UITexture m_Card2Back;
	public UITexture m_Card3Back;
	public AudioClip m_CardsFlySound;
}
