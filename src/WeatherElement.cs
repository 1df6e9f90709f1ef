/*
 * Tags an object with an element id and weather type.
 */
using UnityEngine;

public class WeatherElement : MonoBehaviour
{
	public string m_ElementID = string.Empty;
	public WeatherType m_WeatherType = WeatherType.Normal;
}
