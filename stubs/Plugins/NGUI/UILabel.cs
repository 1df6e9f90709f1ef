// Stand-in for NGUI's UILabel: keeps its text and effect.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect { None, Outline }

	public string text = "";
	public Effect effectStyle;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;
}
