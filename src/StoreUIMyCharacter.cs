/*
 * Holds only UI references for a character entry: its name, level sprite, buy sticker, status
 * button, and selected, new and free markers.
 */
using UnityEngine;

public class StoreUIMyCharacter : MonoBehaviour 
{
	public UILabel		m_AvatarName = null;	
	public UISprite   	m_Level = null;
	public Character 	m_Character = null;
	public GameObject 	m_CharacterSprite = null;
	public UISprite 	m_BuySticker = null;
	public GameObject 	m_StatusButton = null;
	public UISprite		m_StatusButtonBG = null;
	public UILabel		m_StatusLabel = null;
	public UISprite 	m_Selected = null;
	public GameObject 	m_NewTag = null;
	public GameObject 	m_FreeTag = null;	
}
