using UnityEngine;

/// <summary>
/// Bounces its popup in from nothing each time the popup is shown.
/// </summary>
public class PopupBounceAnimationTween : TweenScale
{
	void OnEnable()
	{
		from = Vector3.zero;
		to = Vector3.one;
		method = Method.BounceOut;
		ResetToBeginning();
		PlayForward();
	}
}
