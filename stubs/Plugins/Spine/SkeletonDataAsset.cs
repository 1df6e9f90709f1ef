// Stand-in for spine-unity's SkeletonDataAsset: a named skeleton asset; slotNames are the slots of its skeleton.
using UnityEngine;

public class SkeletonDataAsset : Object
{
	public string[] slotNames = new string[0];
}
