using System;
using UnityEngine;

/// <summary>
/// Picks a race map and its weather. A map tap raises OnMapSelected with the level number (the
/// rainy twin when rain is on); the weather toggle, outside practice, raises OnWeatherSelected for
/// the selected map's twin.
/// </summary>
public class MapSelectorScript : MonoBehaviour
{
	public event Action<int> OnMapSelected;
	public event Action<int> OnWeatherSelected;

	public UILabel m_MapName;
	public UILabel m_Weather;
	public GameObject m_CloseButton;
	public GameObject m_WeatherButton;

	bool m_IsPractice;
	int m_SelectedLevelNumber;

	void Awake()
	{
		UIEventListener.Get(m_CloseButton).onClick = go => Hide();
		UIEventListener.Get(m_WeatherButton).onClick = WeatherButtonOnTap;
	}

	public void Show(bool isPractice, int selectedLevelNumber)
	{
		m_IsPractice = isPractice;
		m_SelectedLevelNumber = selectedLevelNumber;
		gameObject.SetActive(true);
		Refresh();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A tap on the map of a level number (a map button's handler).
	/// </summary>
	public void MapButtonOnTap(int levelNumber)
	{
		LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(levelNumber);
		if ((level.WeatherType == WeatherType.Rainy) != LevelManager.IsRainSelected)
		{
			levelNumber = level.OtherLevel;
		}
		m_SelectedLevelNumber = levelNumber;
		Refresh();
		if (OnMapSelected != null)
		{
			OnMapSelected(levelNumber);
		}
	}

	void WeatherButtonOnTap(GameObject go)
	{
		LevelManager.IsRainSelected = !LevelManager.IsRainSelected;
		LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(m_SelectedLevelNumber);
		if (!m_IsPractice && level != null && (level.WeatherType == WeatherType.Rainy) != LevelManager.IsRainSelected)
		{
			m_SelectedLevelNumber = level.OtherLevel;
			if (OnWeatherSelected != null)
			{
				OnWeatherSelected(m_SelectedLevelNumber);
			}
		}
		Refresh();
	}

	void Refresh()
	{
		LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(m_SelectedLevelNumber);
		m_MapName.text = level != null ? level.Name : string.Empty;
		m_Weather.text = LevelManager.IsRainSelected ? WeatherType.Rainy.ToString() : WeatherType.Normal.ToString();
	}
}
