using UnityEngine;

/// <summary>
/// One coin or jade pack in the store.
/// </summary>
public class StoreItemPrefab : MonoBehaviour
{
	public StoreItem Item;
	public UISprite Icon;
	public UILabel Amount;
	public UISprite AmountIcon;
	public UILabel Price;
	public GameObject ParticleEffect;
}
