// Stand-in for NGUI's UITweener: while enabled, runs a factor from 0 to 1 (or back) over duration after delay,
// on frames, and applies it; a Once tween then disables itself and calls its finished handlers.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Forward = 1 }
}

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	public Method method;
	public Style style;
	public float delay;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	float m_Factor;
	float m_Sign = 1f;
	float m_Wait;
	bool m_Running;

	public AnimationOrTween.Direction direction { get { return m_Sign < 0f ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward; } }

	protected abstract void OnUpdate(float value);

	void Update()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!m_Running) { m_Running = true; m_Wait = delay; }
		if (m_Wait > 0f) { m_Wait -= dt; return; }
		m_Factor += (duration > 0f ? dt / duration : 1f) * m_Sign;
		if (style == Style.Loop) m_Factor -= Mathf.Floor(m_Factor);
		else if (style == Style.PingPong && (m_Factor > 1f || m_Factor < 0f))
		{
			m_Factor = m_Factor > 1f ? 2f - m_Factor : -m_Factor;
			m_Sign = -m_Sign;
		}
		bool done = style == Style.Once && (m_Sign > 0f ? m_Factor >= 1f : m_Factor <= 0f);
		m_Factor = Mathf.Clamp01(m_Factor);
		Sample();
		if (!done) return;
		enabled = false;
		m_Running = false;
		EventDelegate.Execute(onFinished);
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	void Sample()
	{
		float t = m_Factor;
		// The curves differ from NGUI's: here EaseIn and EaseOut are quadratic and EaseInOut is
		// smoothstep, where NGUI's are sine-based, and BounceIn and BounceOut do not bounce.
		switch (method)
		{
			case Method.EaseIn: case Method.BounceIn: t = t * t; break;
			case Method.EaseOut: case Method.BounceOut: t = 1f - (1f - t) * (1f - t); break;
			case Method.EaseInOut: t = t * t * (3f - 2f * t); break;
		}
		OnUpdate(t);
	}

	public void Play(bool forward)
	{
		m_Sign = forward ? 1f : -1f;
		enabled = true;
	}

	public void Play() { Play(true); }
	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	public void ResetToBeginning()
	{
		m_Running = false;
		m_Factor = m_Sign < 0f ? 1f : 0f;
		Sample();
	}

	public void AddOnFinished(EventDelegate.Callback callback) { EventDelegate.Add(onFinished, callback); }
}
