using UnityEngine;

/// <summary>
/// The race clock of a map scene: it starts on "StartTimer" and counts game time; the local
/// player's time is the snapshot taken when they finish.
/// </summary>
public class GameTimer : MonoBehaviour
{
	public static GameTimer instance;

	float m_fStartTime = -1f;
	double m_AddedTime;
	float m_fPlayerTime;

	void Awake()
	{
		instance = this;
		Messenger.AddListener<GameObject>("StartTimer", StartTimer);
	}

	void StartTimer(GameObject hud)
	{
		m_fStartTime = Time.time;
	}

	public float GetCurrentRaceTime()
	{
		return m_fStartTime < 0 ? 0 : Time.time - m_fStartTime + (float)m_AddedTime;
	}

	/// <summary>
	/// Time spent with the app in the background still counts in a multiplayer race.
	/// </summary>
	public void AddToRaceTime(double seconds)
	{
		m_AddedTime += seconds;
	}

	public void TakePlayeTimeSnapShot()
	{
		m_fPlayerTime = GetCurrentRaceTime();
	}

	public float GetPlayerTime()
	{
		return m_fPlayerTime > 0 ? m_fPlayerTime : GetCurrentRaceTime();
	}

	public string GetCurrentTimeString()
	{
		return Format(GetCurrentRaceTime());
	}

	public string GetPlayerTimeString()
	{
		return Format(GetPlayerTime());
	}

	static string Format(float seconds)
	{
		return string.Format("{0:00}:{1:00}", (int)seconds / 60, (int)seconds % 60);
	}
}
