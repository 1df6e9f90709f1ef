// Stand-in for NGUI's UIScrollView: moves its content and its panel's clip; Drag lets the host or a test drag it.
using System;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public Action juneOnDragFinished;

	public bool isDragging { get; private set; }

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null) panel.clipOffset -= new Vector2(relative.x, relative.y);
	}

	// A drag by relative: isDragging holds until this frame's LateUpdate, which ends the drag.
	public void Drag(Vector3 relative)
	{
		isDragging = true;
		MoveRelative(relative);
	}

	void LateUpdate()
	{
		if (!isDragging) return;
		isDragging = false;
		if (juneOnDragFinished != null) juneOnDragFinished();
	}
}
