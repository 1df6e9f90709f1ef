/*
 * Backs one character card in the store. Tapping its price button calls CharacterSelectButtonOnTap
 * on the StoreScene attached to m_Target, and nothing happens when m_Target is unset.
 */
using UnityEngine;

public class StoreUICharacterDetails : MonoBehaviour 
{
	public GameObject 	m_Target = null;
	public Character	m_Character = null;
	public GameObject 	m_CharacterSprite = null;
	public UILabel		m_CharacterName = null;
	public UILabel		m_Quote = null;
	
	public GameObject 	m_PriceButton = null;
	public GameObject 	m_SelectButton = null;
	public UISprite		m_SelectButtonBG = null;
	public UILabel		m_SelectButtonText = null;	
	public UILabel		m_SelectButtonPrice = null; 	
	public UISprite		m_SelectButtonIcon = null;
	public GameObject 	m_SelectButtonFB = null;	
	
	public UILabel 		m_WarningText = null; 
	
	public GameObject 	m_CharacterTipPanel = null;
	public UILabel		m_CharacterTip = null; 
	public UILabel 		m_CharacterCon = null;

	void Start () 
	{
		UIEventListener.Get(m_PriceButton).onClick += BuyButtonOnTap;
	}

	void BuyButtonOnTap(GameObject go)
	{
		// m_Target is both the host of the StoreScene and the argument passed to it, so the scene
		// receives the target object rather than this card.
		if (m_Target != null) {
			m_Target.GetComponent<StoreScene>().CharacterSelectButtonOnTap(m_Target);
		}
	}	
}
