// Stand-in for NGUI's UIButtonColor: keeps the button's normal and disabled colours.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public Color defaultColor = Color.white;
	public Color disabledColor = Color.grey;
}
