using UnityEngine;

/// <summary>
/// One taunt of a pack in the store; Checked marks the taunt in use.
/// </summary>
public class TauntInfoPrefab : MonoBehaviour
{
	public TauntInfo Taunt;
	public UILabel TauntLabel;
	public GameObject Checked;
}
