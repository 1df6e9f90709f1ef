using UnityEngine;

/// <summary>
/// The loading screen background: the rainy or the normal picture for the weather being loaded.
/// </summary>
public class BackgroundTextureScript : MonoBehaviour
{
	public GameObject m_NormalBackground;
	public GameObject m_RainyBackground;

	public void ShowLoading()
	{
		bool rainy = GameManager.m_CurrentWeatherType == WeatherType.Rainy;
		m_RainyBackground.SetActive(rainy);
		m_NormalBackground.SetActive(!rainy);
	}
}
