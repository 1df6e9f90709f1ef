// Stand-in for NGUI's UIWidget: the size, depth, pivot and colour that every widget keeps.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Left, Center, Bottom }

	public Color color = Color.white;
	public Pivot pivot = Pivot.Center;
	public int width = 100;
	public int height = 100;
	public int depth;

	public float alpha { get { return color.a; } set { color.a = value; } }
	public Vector2 localSize { get { return new Vector2(width, height); } }
	public Transform cachedTransform { get { return transform; } }

	// No pixel data here: the widget keeps its size.
	public void MakePixelPerfect() { }
}
