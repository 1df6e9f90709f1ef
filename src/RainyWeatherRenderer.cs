/*
 * Lays out a weather's scene objects from a WeatherScriptableObject and later writes their moved
 * positions back into it. Place tags each spawned object with a WeatherElement holding its ID and
 * weather type. SaveWeather relies on those tags to tell the objects apart.
 */
using UnityEngine;
using WeatherData;

/// <summary>
/// Hides the map's WeatherElements of other weathers, then places the weather
/// object's parallax background, weather particles and power-ups, each marked as an element of it.
/// </summary>
public class RainyWeatherRenderer : MonoBehaviour, IWeatherRenderer
{
	public void Render(WeatherScriptableObject weatherObject, WeatherType weatherType)
	{
		foreach (WeatherElement element in FindObjectsOfType<WeatherElement>())
			element.gameObject.SetActive(element.m_WeatherType == weatherType);
		// Elements are still shown or hidden when there is no weather object to place.
		if (null == weatherObject)
			return;
		Place(weatherObject.m_ParallaxBackgroundPrefab, weatherObject.m_ParallaxBGPosition, weatherObject.m_ParallaxBackgroundID, weatherType);
		Place(weatherObject.m_WeatherParticleManager, weatherObject.m_WeatherParticleManagerPosition, weatherObject.m_WeatherParticleManagerPrefabID, weatherType);
		// One power-up is spawned for each stored position, so an empty list spawns none.
		foreach (Vector3 position in weatherObject.m_PowerUpPositions)
			Place(weatherObject.m_PowerUpPrefab, position, weatherObject.m_PowerUpID, weatherType);
	}

	void Place(GameObject prefab, Vector3 position, string elementID, WeatherType weatherType)
	{
		if (null == prefab)
			return;
		GameObject go = (GameObject)Instantiate(prefab, position, Quaternion.identity);
		WeatherElement element = go.AddComponent<WeatherElement>();
		element.m_ElementID = elementID;
		element.m_WeatherType = weatherType;
	}

	public void SaveWeather(WeatherScriptableObject weatherObject, WeatherType weatherType)
	{
		// The list is rebuilt from the scene, so a power-up removed from the scene drops out of
		// it.
		weatherObject.m_PowerUpPositions.Clear();
		foreach (WeatherElement element in FindObjectsOfType<WeatherElement>())
		{
			if (element.m_WeatherType != weatherType)
				continue;
			Vector3 position = element.transform.position;
			// IDs are tested in this order, so an element matching the power-up ID counts as a
			// power-up. When several elements carry the parallax or particle ID, the last one
			// found sets the position.
			if (element.m_ElementID == weatherObject.m_PowerUpID)
				weatherObject.m_PowerUpPositions.Add(position);
			else if (element.m_ElementID == weatherObject.m_ParallaxBackgroundID)
				weatherObject.m_ParallaxBGPosition = position;
			else if (element.m_ElementID == weatherObject.m_WeatherParticleManagerPrefabID)
				weatherObject.m_WeatherParticleManagerPosition = position;
		}
	}
}
