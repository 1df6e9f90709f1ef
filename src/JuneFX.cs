using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small scale effects for menu buttons.
/// </summary>
public static class JuneFX
{
	/// <summary>
	/// Scales each item up to peakScale and back to normalScale in turn, one every step seconds after
	/// delay, like keys of a piano; each item's tween is handed to onFinished when it is done.
	/// </summary>
	public static void PianoEffect(List<GameObject> items, float delay, float peakScale, float normalScale, float duration, float step, Action<TweenScale> onFinished)
	{
		for (int i = 0; i < items.Count; i++)
		{
			TweenScale ts = items[i].AddComponent<TweenScale>();
			ts.from = Vector3.one * normalScale;
			ts.to = Vector3.one * peakScale;
			ts.duration = duration;
			ts.delay = delay + i * step;
			ts.AddOnFinished(delegate() {
				if (ts.direction == AnimationOrTween.Direction.Forward)
					ts.PlayReverse();
				else
					onFinished(ts);
			});
			ts.PlayForward();
		}
	}

	/// <summary>
	/// One bounce: the object grows taller and narrower and settles back, over 0.3 s.
	/// </summary>
	public static IEnumerator SingleBounceAndSqueeze(GameObject go)
	{
		Transform t = go.transform;
		Vector3 scale = t.localScale;
		for (float f = 0; f < 1f; f += Time.deltaTime / 0.3f)
		{
			float k = Mathf.Sin(f * Mathf.PI);
			t.localScale = new Vector3(scale.x * (1f - 0.1f * k), scale.y * (1f + 0.2f * k), scale.z);
			yield return null;
		}
		t.localScale = scale;
	}
}
