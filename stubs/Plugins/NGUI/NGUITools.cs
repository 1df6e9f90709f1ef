// Stand-in for NGUI's NGUITools: the helpers the scripts call.
using UnityEngine;

public static class NGUITools
{
	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera cam in Object.FindObjectsOfType<Camera>())
			if ((cam.cullingMask & (1 << layer)) != 0) return cam;
		return null;
	}

	// Unparents a GameObject first, so a grid repositioned in the same frame leaves it out.
	public static void Destroy(Object obj)
	{
		GameObject go = obj as GameObject;
		if (go != null) go.transform.parent = null;
		Object.Destroy(obj);
	}
}
