// Stand-in for NGUI's UIGrid: lays out its active children, in child order, by cell size.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow;

	/// <summary>
	/// Unlike NGUI's UIGrid, nothing is laid out on Start: only repositionNow or Reposition()
	/// places children.
	/// </summary>
	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	public void Reposition()
	{
		int i = 0;
		foreach (Transform t in transform)
		{
			if (!t.gameObject.activeSelf) continue;
			int x = maxPerLine > 0 ? i % maxPerLine : i;
			int y = maxPerLine > 0 ? i / maxPerLine : 0;
			if (arrangement == Arrangement.Vertical) { int s = x; x = y; y = s; }
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			i++;
		}
	}
}
