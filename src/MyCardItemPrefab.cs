using UnityEngine;

/// <summary>
/// One card of the store's card collection: its count, or the level that unlocks it.
/// </summary>
public class MyCardItemPrefab : MonoBehaviour
{
	public UILabel Count;
	public GameObject CountDetails;
	public GameObject Locked;
	public UILabel LockedMessage;
}
