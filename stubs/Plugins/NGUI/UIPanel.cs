// Stand-in for NGUI's UIPanel: keeps its depth and clip region (clipRange is the region moved by clipOffset).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public int depth;
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;

	public Vector4 clipRange
	{
		get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
		set { baseClipRegion = new Vector4(value.x - clipOffset.x, value.y - clipOffset.y, value.z, value.w); }
	}
}
