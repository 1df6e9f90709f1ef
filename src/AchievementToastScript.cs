/*
 * Shows one achievement toast by filling its name and icon and sliding it into a screen slot with
 * m_PositionTween. Unless autoHide is false, it also starts a coroutine that slides the toast back
 * and deactivates it after three seconds. Populate shows only the name and icon.
 * PopulateMaxProgressed also hides the header and tick mark and shows a percentage label and
 * progress bar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementToastScript : MonoBehaviour
{
	public UISprite m_Icon;
	public UILabel m_Description;
	public UILabel m_Header;
	public UILabel m_Progress;
	public UISprite m_ProgressBar;
	public UISprite m_ProgressBarBase;
	public UISprite m_TickMark;
	
	public TweenPosition m_PositionTween;
	
	public void PopulateMaxProgressed(Achievement achievement, bool isSecondToast, bool autoHide = true)
	{
		gameObject.SetActive(true);
	
		m_Header.gameObject.SetActive(false);
		m_TickMark.gameObject.SetActive(false);
		
		m_ProgressBarBase.gameObject.SetActive(true);
		m_ProgressBar.gameObject.SetActive(true);
		m_Progress.gameObject.SetActive(true);
		
		// Example: a CompletionPercentage of 0.375 gives 37.5, which rounds to 38 and shows "38%".
		// The bar becomes 226*0.375 = 84.75, which rounds to 85 wide. The value is not clamped, so
		// anything above 1 shows over 100% and draws the bar wider than 226.
		int percentage = System.Convert.ToInt32(achievement.CompletionPercentage*100f);
		m_Progress.text = string.Format("{0}%", percentage);
		m_ProgressBar.width = System.Convert.ToInt32( 226f * achievement.CompletionPercentage );//226
		

		m_Description.text = achievement.Name;
		m_Icon.spriteName = achievement.Image;
		
		float yOffset = 0f;
		if( isSecondToast )
		{
			// The second slot sits about 110 units below the first. During gameplay both slots are
			// 10 units lower than in other game states.
			yOffset = GameManager.Instance.m_GameState == GameState.GamePlay? -210 : -200;
		}
		else
		{
			yOffset = GameManager.Instance.m_GameState == GameState.GamePlay? -100 : -90;
		}
		
		m_PositionTween.to = new Vector3(0, yOffset, 0);
		m_PositionTween.PlayForward();
		
		if( autoHide )
		{
			Job.Create( HideAchievementToast() );
		}
	}
	
	public void Populate(Achievement achievement, bool isSecondToast, bool autoHide = true)
	{
		gameObject.SetActive(true);
		
		m_Description.text = achievement.Name;
		m_Icon.spriteName = achievement.Image;
		float yOffset = 0f;
		if( isSecondToast )
		{
			yOffset = GameManager.Instance.m_GameState == GameState.GamePlay? -210 : -200;
		}
		else
		{
			yOffset = GameManager.Instance.m_GameState == GameState.GamePlay? -100 : -90;
		}
		
		m_PositionTween.to = new Vector3(0, yOffset, 0);
		m_PositionTween.PlayForward();
		
		if( autoHide )
		{
			Job.Create( HideAchievementToast() );
		}
	}
	
	/// <summary>
	/// Waits three seconds, then uses Unity's overloaded null check to skip the work if the toast
	/// was destroyed meanwhile. The delay is reset to 0 so the slide-out does not repeat the
	/// staggered entry delay. The finish callback deactivates the toast only when the reverse play
	/// ends, because the same tween also finishes after the forward play.
	/// </summary>
	System.Collections.IEnumerator HideAchievementToast()
	{
		yield return new WaitForSeconds(3f);
		
		if(null != this)
		{
			m_PositionTween.delay = 0f;
			m_PositionTween.AddOnFinished(delegate 
			{		
				if(m_PositionTween.direction== AnimationOrTween.Direction.Reverse)
				{
					gameObject.SetActive(false);
				}
			}); 
			m_PositionTween.PlayReverse();
		}
	}
}
