// Stand-in for 2D Toolkit's tk2dSpriteAnimator, tk2dSpriteAnimation and tk2dSpriteAnimationClip: plays a clip by name
// for frameCount / fps seconds of game time (1 s when the clip has no frames), then calls AnimationCompleted.
using System;
using UnityEngine;

public class tk2dSpriteAnimationClip
{
	public string name;
	public float fps = 30f;
	public int frameCount;

	public float Duration { get { return frameCount > 0 ? frameCount / fps : 1f; } }
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	public tk2dSpriteAnimationClip GetClipByName(string name) { return Array.Find(clips, c => c.name == name); }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	float m_Time;

	public tk2dSpriteAnimation Library { get; set; }
	public tk2dSpriteAnimationClip CurrentClip { get; private set; }

	public void Play(string name)
	{
		CurrentClip = (Library != null ? Library.GetClipByName(name) : null) ?? new tk2dSpriteAnimationClip { name = name };
		m_Time = 0f;
	}

	void Update()
	{
		if (CurrentClip == null) return;
		m_Time += Time.deltaTime;
		if (m_Time < CurrentClip.Duration) return;
		tk2dSpriteAnimationClip clip = CurrentClip;
		CurrentClip = null;
		if (AnimationCompleted != null) AnimationCompleted(this, clip);
	}
}
