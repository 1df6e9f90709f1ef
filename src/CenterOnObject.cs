using UnityEngine;

/// <summary>
/// Moves dragPanel so that this object sits at the centre of its clip region.
/// </summary>
public class CenterOnObject : MonoBehaviour
{
	public UIScrollView dragPanel;

	public void CenterOnThis()
	{
		UIPanel panel = dragPanel.GetComponent<UIPanel>();
		Vector4 clip = panel != null ? panel.clipRange : Vector4.zero;
		Vector3 local = dragPanel.transform.InverseTransformPoint(transform.position);
		dragPanel.MoveRelative(new Vector3(clip.x - local.x, clip.y - local.y, 0f));
	}
}
