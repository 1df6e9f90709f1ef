using UnityEngine;

/// <summary>
/// A menu background that shows the rainy or the normal picture for the weather of a level; when
/// animated, the picture's TweenAlpha (if any) fades it in.
/// </summary>
public class SceneBackgroundWithWeatherScript : MonoBehaviour
{
	public GameObject m_NormalBackground;
	public GameObject m_RainyBackground;

	public void SetBackgroundForCurrentWeather(bool animate, int levelNumber)
	{
		LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(levelNumber);
		bool rainy = null != level && level.WeatherType == WeatherType.Rainy;
		m_RainyBackground.SetActive(rainy);
		m_NormalBackground.SetActive(!rainy);
		TweenAlpha fade = (rainy ? m_RainyBackground : m_NormalBackground).GetComponent<TweenAlpha>();
		if (animate && null != fade)
		{
			fade.ResetToBeginning();
			fade.PlayForward();
		}
	}
}
