using UnityEngine;

/// <summary>
/// One taunt pack button in the store.
/// </summary>
public class TauntPackItemPrefab : MonoBehaviour
{
	public TauntPackInfo TauntPack;
	public UISprite Button;
	public UILabel Name;
}
