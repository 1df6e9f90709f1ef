// Stand-in for NGUI's UICenterOnChild: on Recenter, moves the scroll view so the child nearest its clip centre sits there.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public GameObject centeredObject { get; private set; }

	public void Recenter()
	{
		UIScrollView view = GetComponentInParent<UIScrollView>();
		Transform root = view != null ? view.transform : transform;
		UIPanel panel = root.GetComponent<UIPanel>();
		Vector4 clip = panel != null ? panel.clipRange : Vector4.zero;
		Vector3 center = root.TransformPoint(new Vector3(clip.x, clip.y, 0f));
		float best = float.MaxValue;
		centeredObject = null;
		foreach (Transform t in transform)
		{
			float d = (t.position - center).sqrMagnitude;
			if (!t.gameObject.activeSelf || d >= best) continue;
			best = d;
			centeredObject = t.gameObject;
		}
		if (view == null || centeredObject == null) return;
		Vector3 local = root.InverseTransformPoint(centeredObject.transform.position);
		view.MoveRelative(new Vector3(clip.x - local.x, clip.y - local.y, 0f));
	}
}
