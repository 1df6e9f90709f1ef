using WeatherData;

/// <summary>
/// Puts a weather's elements into the loaded map, and records them back (editor).
/// </summary>
public interface IWeatherRenderer
{
	void Render(WeatherScriptableObject weatherObject, WeatherType weatherType);
	void SaveWeather(WeatherScriptableObject weatherObject, WeatherType weatherType);
}
