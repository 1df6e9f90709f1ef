// Stand-ins for NGUI's TweenPosition, TweenScale, TweenRotation, TweenColor and TweenAlpha: what each applies.
using UnityEngine;

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	protected override void OnUpdate(float v) { transform.localPosition = Vector3.Lerp(from, to, v); }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	protected override void OnUpdate(float v) { transform.localScale = Vector3.Lerp(from, to, v); }
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;
	protected override void OnUpdate(float v) { transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, v)); }
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;
	/// <summary>
	/// Only a UIWidget is changed here; NGUI's colour and alpha tweens also drive sprite renderers
	/// and materials.
	/// </summary>
	protected override void OnUpdate(float v) { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = Color.Lerp(from, to, v); }
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	protected override void OnUpdate(float v) { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.alpha = Mathf.Lerp(from, to, v); }
}
