// Stand-in for iTween: MoveTo moves a GameObject's position to "x"/"y"/"z" over "time" after "delay" on frames, eased by
// "easetype", then sends "oncomplete" with "oncompleteparams" to "oncompletetarget" (else the moved object).
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { easeOutCubic }

	Hashtable m_Args;
	Vector3 m_From, m_To;
	float m_Time, m_Delay, m_Elapsed;
	bool m_Running;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween tween = target.AddComponent<iTween>();
		tween.m_Args = args;
		tween.m_Time = args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
		tween.m_Delay = args.ContainsKey("delay") ? System.Convert.ToSingle(args["delay"]) : 0f;
	}

	void Update()
	{
		m_Elapsed += Time.deltaTime;
		if (m_Elapsed < m_Delay) return;
		if (!m_Running)
		{
			m_Running = true;
			m_From = m_To = transform.position;
			if (m_Args.ContainsKey("x")) m_To.x = System.Convert.ToSingle(m_Args["x"]);
			if (m_Args.ContainsKey("y")) m_To.y = System.Convert.ToSingle(m_Args["y"]);
			if (m_Args.ContainsKey("z")) m_To.z = System.Convert.ToSingle(m_Args["z"]);
		}
		float t = m_Time > 0f ? Mathf.Clamp01((m_Elapsed - m_Delay) / m_Time) : 1f;
		transform.position = Vector3.Lerp(m_From, m_To, Ease(t));
		if (t < 1f) return;
		Destroy(this);
		GameObject receiver = m_Args["oncompletetarget"] as GameObject ?? gameObject;
		if (m_Args["oncomplete"] is string method) receiver.SendMessage(method, m_Args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
	}

	float Ease(float t)
	{
		// Any EaseType gives a cubic ease-out, and anything else, a name string included, moves
		// linearly, whereas iTween accepts ease names and defaults to easeOutExpo.
		return m_Args["easetype"] is EaseType ? 1f - (1f - t) * (1f - t) * (1f - t) : t;
	}
}
