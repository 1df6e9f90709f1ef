/*
 * Inspector-set sprite, glow, previous-object link and final-tile flag for one item.
 */
using UnityEngine;

public class RewardSpinnerItem : MonoBehaviour {
	public UISprite     m_ItemSprite;
    public GameObject   m_Glow;
    public GameObject   m_PreviousObject;
    public bool         m_IsFinalTile;
}
