using UnityEngine;

/// <summary>
/// Per-checkpoint settings. Nothing in this class reads them.
/// </summary>
public class PlatformCheckPoint : MonoBehaviour {

	
	// Use this for initialization

	public bool m_SkipCheckPoint;
	public bool m_DoubleJump;
	public float m_DoubleJumpInterval;
	void Start () {
	}
}
