// Stand-in for the Spine runtime's AnimationState, TrackEntry and Animation: the animation set on each track, advanced on
// frames; a non-looping one fires Complete then End once its duration (1 s unless set) has passed, and stays set.
using System.Collections.Generic;

namespace Spine
{
	public delegate void StartEndDelegate(AnimationState state, int trackIndex);
	public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

	public class Animation
	{
		public string Name;
		public float Duration = 1f;
	}

	public class TrackEntry
	{
		public Animation Animation;
		public bool Loop;
		public float Time;
		public event StartEndDelegate End;
		public event CompleteDelegate Complete;
		internal bool m_Done;

		internal void Finish(AnimationState state, int track)
		{
			m_Done = true;
			if (Complete != null) Complete(state, track, 1);
			if (End != null) End(state, track);
		}
	}

	public class AnimationState
	{
		public float TimeScale = 1f;
		public event StartEndDelegate End;
		public event CompleteDelegate Complete;

		Dictionary<int, TrackEntry> m_Tracks = new Dictionary<int, TrackEntry>();

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			TrackEntry entry = new TrackEntry { Animation = new Animation { Name = animationName }, Loop = loop };
			m_Tracks[trackIndex] = entry;
			return entry;
		}

		public void Update(float delta)
		{
			foreach (KeyValuePair<int, TrackEntry> pair in new List<KeyValuePair<int, TrackEntry>>(m_Tracks))
			{
				TrackEntry entry = pair.Value;
				entry.Time += delta * TimeScale;
				if (entry.m_Done || entry.Loop || entry.Time < entry.Animation.Duration) continue;
				entry.Finish(this, pair.Key);
				if (Complete != null) Complete(this, pair.Key, 1);
				if (End != null) End(this, pair.Key);
			}
		}
	}
}
