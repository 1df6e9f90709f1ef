using UnityEngine;

/// <summary>
/// One tile of a parallax background layer. It scrolls with the race camera by its layer's factor
/// and, once it is well behind the camera, asks the BackgroundManager to move it to the end of its
/// layer.
/// </summary>
public class MovingBackground : MonoBehaviour
{
	public int m_iParallaXLevel;
	public Transform m_EndOfBG;
	public float m_fParallaxFactor = 0.5f;

	bool m_bScrolling = true;
	float m_fLastCameraX = float.NaN;

	public void GotTheEndPoint(Vector3 endPoint)
	{
		transform.position = new Vector3(endPoint.x, transform.position.y, transform.position.z);
	}

	/// <summary>
	/// The tile was placed anew: scrolling goes on from the camera's current place.
	/// </summary>
	public void Rearrenge()
	{
		m_fLastCameraX = float.NaN;
	}

	void StopScrolling()
	{
		m_bScrolling = false;
	}

	void LateUpdate()
	{
		Camera cam = null == CameraControl.instance ? null : CameraControl.instance.m_ParallaxController.m_mainCamera;
		if (!m_bScrolling || null == cam)
			return;
		float x = cam.transform.position.x;
		if (!float.IsNaN(m_fLastCameraX))
			transform.position += Vector3.right * (x - m_fLastCameraX) * m_fParallaxFactor;
		m_fLastCameraX = x;
		if (m_EndOfBG.position.x < x - 1024f && !BackgroundManager.instance.m_bUdatingTheQueue)
			BackgroundManager.instance.UpdateQueue(transform);
	}
}
