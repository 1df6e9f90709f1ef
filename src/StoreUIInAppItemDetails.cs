/*
 * Holds row data for one gem pack. The in-app scene reads m_StoreItem from it on tap.
 */
using UnityEngine;

public class StoreUIInAppItemDetails : MonoBehaviour 
{
	public StoreItem		m_StoreItem = null;														
	public UILabel			m_HeaderLabel = null; 	
	public UISprite			m_ItemIconSprite = null; 	
	public UILabel 			m_QuantityLabel = null; 	  	
	public UILabel 			m_PriceLabel = null; 
}
