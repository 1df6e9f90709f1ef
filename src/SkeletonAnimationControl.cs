using UnityEngine;

/// <summary>
/// Plays the body animation of a racer for its state; the state is what a multiplayer racer sends.
/// </summary>
public class SkeletonAnimationControl : MonoBehaviour
{
	public PlayerStates m_CurrentlyPlayingAnimation = PlayerStates.None;

	public void PlayAnimationForState(PlayerStates state)
	{
		m_CurrentlyPlayingAnimation = state;
		GameObject body = GetComponent<PlayerController>().m_Body;
		SkeletonAnimation animation = null == body ? null : body.GetComponent<SkeletonAnimation>();
		if (null != animation && null != animation.state && state != PlayerStates.None)
		{
			animation.state.TimeScale = 1f;
			animation.state.SetAnimation(0, state.ToString(), state == PlayerStates.Run);
		}
	}
}
