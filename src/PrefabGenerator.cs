/*
 * Spawns prefabs at its own position every m_MainTimeInterval seconds. It uses the first list
 * entry at the current height, or a random entry when m_bTakeFromList is set. With random height
 * on, a repeating call re-rolls that height.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabGenerator : MonoBehaviour 
{
	public List<GameObject> m_GameObjectList;
	public float m_MainTimeInterval;
	public int m_iMaxGap;
	public int m_iMinGap;
	public bool m_bNeedRandomHeight;
	public float m_fHeightRandomRange;
	public float m_fRandomHeightCallAfterSeconds=1;
	public int m_iHeightChangeForNoOfFrames;
	public bool m_bTakeFromList;
	public float m_fStartDelay=3;


	float m_fSavedTime;
	float m_fPreviousTimeInterval;
	bool m_bHeightChanged;
	float m_fHeight;

	
	void Start()
	{
		m_fSavedTime = Time.time;
		m_fHeight = transform.position.y;
		if(m_bNeedRandomHeight)
		{
			// The first call comes after m_fStartDelay seconds, then repeats every
			// m_fRandomHeightCallAfterSeconds.
			InvokeRepeating("RandomHeight",m_fStartDelay,m_fRandomHeightCallAfterSeconds);
		}
	}
	
	
	void Update()
	{
		if(Time.time - m_fSavedTime > m_MainTimeInterval)
		{
			if(!m_bTakeFromList)
			{
				SpawnGameObject(m_fHeight);
			}
			else
			{
				SpawnRandomGameObject();
			}
			m_fSavedTime = Time.time;
		}

	}
	
	void SpawnGameObject(float height)
	{
		Vector3 pos = transform.position;
		// Only the x and z of this object are kept; y comes from the rolled height.
		Instantiate(m_GameObjectList[0],new Vector3(pos.x,height,pos.z),m_GameObjectList[0].transform.rotation);
	}


	void RandomHeight()
	{
		Vector3 pos = transform.position;
		// Uses the float overload, so for example y 2 with range 3 gives a height from 2 to 3
		// higher. The random-entry path ignores this height.
		m_fHeight = Random.Range(pos.y,pos.y + m_fHeightRandomRange);
		m_bHeightChanged = true;
	}


	void SpawnRandomGameObject()
	{
		var daIndex = Mathf.RoundToInt(Random.Range(0,m_GameObjectList.Count)); 
		var daGameObject = m_GameObjectList[daIndex];
		Instantiate(daGameObject,transform.position,daGameObject.transform.rotation);
	}
}
