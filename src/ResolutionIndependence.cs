/*
 * Rescales and repositions UI transforms once, from a base resolution to the current screen. Start
 * replaces the base size on Android (1280×800) and iPhone (1024×768); other platforms keep the
 * inspector values. The first Update with any widget listed multiplies the x and y of each local
 * scale and each world position by the screen/base ratios, e.g. 1920 wide on Android gives 1.5.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResolutionIndependence : MonoBehaviour {
    public float m_fBaseWidth;
    public float m_fBaseHeight;
    public List<Transform> m_ScalableWidgetList;
    public List<Transform> m_PositionWidgetList;
    public List<Transform> m_BgTextureList;

    /// <summary>
    /// Guards the one-time pass; running it again would compound the scaling.
    /// </summary>
    private bool m_bUpdatedPositions = false;


	// Use this for initialization
	void Start () {

        if (Application.platform == RuntimePlatform.Android)
        {
            m_fBaseWidth = 1280;
            m_fBaseHeight = 800;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            m_fBaseWidth = 1024;
            m_fBaseHeight = 768;
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (!m_bUpdatedPositions)
        {
            if (m_PositionWidgetList.Count > 0 || m_ScalableWidgetList.Count > 0)
            {
                ChangeScale();
                ArrangePosition();
                m_bUpdatedPositions = true;
            }
        }
    }

    void ChangeScale()
    {
        foreach (Transform obj in m_ScalableWidgetList)
        {
            Vector3 tmpvector = obj.localScale;
            Vector3 scalevector = Vector3.zero;
            scalevector = new Vector3(tmpvector.x * Screen.width / m_fBaseWidth, tmpvector.y * Screen.height / m_fBaseHeight, tmpvector.z);
            obj.localScale = scalevector;
        }
    }

    void ArrangePosition()
    {
        foreach (Transform obj in m_PositionWidgetList)
        {
            Vector3 tmpvector = obj.position;
            Vector3 posvector = Vector3.zero;
            posvector = new Vector3(tmpvector.x * Screen.width / m_fBaseWidth, tmpvector.y * Screen.height / m_fBaseHeight, tmpvector.z);
            obj.position = posvector;
        }
    }

}
