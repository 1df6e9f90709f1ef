using System.Collections.Generic;
using UnityEngine;
using WeatherData;

[ExecuteInEditMode]
public class WeatherManager : MonoBehaviour 
{
	#region Unity Functions

	public static WeatherManager Instance;

	public static WeatherType m_PopulatedWeatherType = WeatherType.Normal;

	public WeatherType m_WeatherType = WeatherType.Normal;
	public WeatherData.WeatherScriptableObject m_CurrentWeatherObject = null;

	Dictionary<WeatherType, IWeatherRenderer> m_Renderer;

	public bool m_DisableJumpInWater = true;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake ()
	{	
		Instance = this;

		m_PopulatedWeatherType = m_WeatherType;

		if(Application.isPlaying)
		{
			PopulateLevelForCurrentWeather();
		}

	}


	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{
	}

	#endregion

	#region Public Functions

	/// <param name="weatherType">Weather type.</param>
	public static WeatherData.WeatherScriptableObject GetWeatherScriptableObjectFor(WeatherType weatherType)
	{
		return Resources.Load(string.Format("{0}_{1}_WeatherObject", CurrentSceneName(), weatherType.ToString())) as WeatherData.WeatherScriptableObject;
	}

	public static string CurrentSceneName()
	{
		string sceneName = string.Empty;
		if(Application.isPlaying)
		{
		#if UNITY_IPHONE || UNITY_ANDROID
			sceneName = Application.loadedLevelName;
		#else
			sceneName = Application.loadedLevelName;
		#endif
		}
		else
		{
		#if UNITY_IPHONE || UNITY_ANDROID
		#else
		#endif
		}
		return sceneName;
	}

	public void SaveScene()
	{
		if(m_WeatherType == WeatherType.Cleared || m_WeatherType == WeatherType.Normal)
		{
			return;
		}

		m_CurrentWeatherObject = GetWeatherScriptableObjectFor(m_WeatherType);

		if((m_WeatherType != WeatherType.Normal) && (m_WeatherType != WeatherType.Cleared) && null == m_CurrentWeatherObject)
		{
			Debug.LogError(string.Format("[WeatherManager] {0} doesn't have data object for {1} weather", CurrentSceneName(), m_WeatherType.ToString()));
		}

		InitializeRenderer();
		m_Renderer[m_WeatherType].SaveWeather(m_CurrentWeatherObject, m_WeatherType);
		Debug.Log("[WeatherManager] Saved");
	}

	#endregion

	#region Private Functions

	void RenderLevel(WeatherType weatherType)
	{
		InitializeRenderer();
		m_Renderer[weatherType].Render(m_CurrentWeatherObject, weatherType);
		m_PopulatedWeatherType = weatherType;
		Debug.Log("[WeatherManager] Weather elements populated " + weatherType);
	}

	void PopulateLevelForCurrentWeather()
	{
		m_WeatherType = GameManager.m_CurrentWeatherType;
		Debug.Log("[WeatherManager] PopulateLevelForCurrentWeather " + m_WeatherType);
		m_CurrentWeatherObject = GetWeatherScriptableObjectFor(m_WeatherType);
		RenderLevel(m_WeatherType);
	}

	void InitializeRenderer()
	{
		if(null == m_Renderer || m_Renderer.Count == 0)
		{
			m_Renderer = new Dictionary<WeatherType, IWeatherRenderer>()
			{
				{ WeatherType.Cleared, GetComponent<RainyWeatherRenderer>() },
				{ WeatherType.Normal, GetComponent<RainyWeatherRenderer>() },
				{ WeatherType.Rainy, GetComponent<RainyWeatherRenderer>() },
			};
		}
	}

	public bool IsDeadTriggerDisabled(int triggerID)
	{
		WeatherData.WeatherScriptableObject weatherObject = GetWeatherScriptableObjectFor(m_WeatherType);
		if(null == weatherObject || 0 == triggerID)
		{
			return false;
		}
		for(int i = 0; i < weatherObject.m_DisabledDeadTriggers.Count; i++)
		{
			if(weatherObject.m_DisabledDeadTriggers[i] == triggerID)
			{
				return true;
			}
		}	
		return false;
	}
	#endregion
}
