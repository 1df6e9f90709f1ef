using UnityEngine;

/// <summary>
/// A collected star flies up and shrinks away once triggered.
/// </summary>
public class StarAnimation : MonoBehaviour
{
	public bool m_bTriggerAnimation;
	public float m_fDuration = 0.5f;

	void Update()
	{
		if (!m_bTriggerAnimation)
			return;
		transform.position += Vector3.up * 400f * Time.deltaTime;
		transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.zero, Time.deltaTime / m_fDuration);
		if (transform.localScale.x <= 0)
		{
			m_bTriggerAnimation = false;
			gameObject.SetActive(false);
		}
	}
}
