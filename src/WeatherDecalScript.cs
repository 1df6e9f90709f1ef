/*
 * Runs in edit mode as well as play mode. It hides this object's MeshRenderer when the weather is
 * Normal or Rainy and the matching flag is false, and shows it in every other case.
 */
using UnityEngine;

[ExecuteInEditMode]
public class WeatherDecalScript : MonoBehaviour
{
	MeshRenderer m_Renderer;

	public bool m_VisibleInNormal = true;
	public bool m_VisibleInRainy = true;

	// Use this for initialization
	void Start ()
	{
		SetVisibility();
	}
	
	void SetVisibility ()
	{
		if(null == m_Renderer)
		{
			m_Renderer = GetComponent<MeshRenderer>();
		}

		WeatherType crntWeather = WeatherManager.m_PopulatedWeatherType;
		// This reassignment means GameManager.m_CurrentWeatherType alone decides visibility.
		crntWeather = GameManager.m_CurrentWeatherType;

		if(WeatherType.Normal == crntWeather && false == m_VisibleInNormal)
		{
			m_Renderer.enabled = false;
		}
		else if(WeatherType.Rainy == crntWeather && false == m_VisibleInRainy)
		{
			m_Renderer.enabled = false;
		}
		else
		{
			m_Renderer.enabled = true;
		}
	}
}
