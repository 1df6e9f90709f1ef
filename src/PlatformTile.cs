/*
 * Edit-mode component storing one integer sprite index per tile.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlatformTile : MonoBehaviour {

	public int m_TileSprite;


}
