// Stand-in for spine-unity's SkeletonAnimation: keeps the data asset, the skeleton built from it and the animation state,
// which it advances every frame.
using Spine;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SkeletonAnimation : MonoBehaviour
{
	public SkeletonDataAsset skeletonDataAsset;

	Skeleton m_Skeleton;
	Spine.AnimationState m_State;

	public Skeleton skeleton { get { if (m_Skeleton == null) Reset(); return m_Skeleton; } }
	public Spine.AnimationState state { get { if (m_State == null) Reset(); return m_State; } }

	public void Reset()
	{
		m_Skeleton = new Skeleton(skeletonDataAsset);
		m_State = new Spine.AnimationState();
	}

	void Update() { state.Update(Time.deltaTime); }
}
