/*
 * Spawns a random obstacle at its own position after each interval, then picks the next interval
 * from the min-max range. Spawning is skipped while the ground tile counter is positive, though
 * the timer still restarts.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObstacleGenerator : MonoBehaviour {


	public List<GameObject> m_ObstacleList;
	public float m_fMainTimeInterval;
	public float m_fIntervalRangeMin;
	public float m_fIntevalRangeMax;

	float m_fSavedTime;
	int m_ObstacleCounter;

	void Update()
	{
		// m_fSavedTime starts at zero, so the first check compares elapsed game time against the
		// interval.
		if(Time.time - m_fSavedTime > m_fMainTimeInterval)
		{
			if(GroundtileGenerator.m_iCounter <= 0)
			{
				RandomObstacle();
				RandomInterval();
			}
			m_fSavedTime = Time.time;
		}
	}


	void RandomInterval()
	{
		m_fMainTimeInterval = Random.Range (m_fIntervalRangeMin,m_fIntevalRangeMax);
	}

	void RandomObstacle()
	{
		int index = Random.Range(0,m_ObstacleList.Count);
		GameObject go = m_ObstacleList[index];
		Instantiate(go,transform.position,go.transform.rotation);
		m_ObstacleCounter++;
		m_ObstacleCounter = 0;
	}
}
