/*
 * Shows one mission toast by filling its name and icon and sliding it into the first or lower
 * second slot with m_PositionTween. Unless autoHide is false, it slides back three seconds later
 * and then deactivates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MissionToastScript : MonoBehaviour
{
	public UISprite m_Icon;
	public UILabel m_Description;
	public UISprite m_TickMark;
	
	public TweenPosition m_PositionTween;
	
	public void Populate(DailyMission mission, bool isSecondToast, bool autoHide = true)
	{
		gameObject.SetActive(true);
		
		m_Description.text = mission.Name;
		m_Icon.spriteName = mission.Image;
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
			Job.Create( HideMissionToast() );
		}
	}
	
	System.Collections.IEnumerator HideMissionToast()
	{
		yield return new WaitForSeconds(3f);
		
		// Skipped if the toast was destroyed during the wait. The delay is zeroed so the exit
		// starts at once, and deactivation happens only when the reverse play finishes.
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
