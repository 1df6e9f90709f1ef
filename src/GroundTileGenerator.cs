/*
 * Spawns a random prefab from the list at the position of the object passed with each
 * "CheckpointCrossed" message. Awake registers that listener and resets the shared static counter.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroundtileGenerator : MonoBehaviour {
	
	public List<GameObject> m_GameObjectList;
	public float m_fMainTimeInterval;
	public float m_GapGenerationIntervalMin;
	public float m_GapGenerationIntervalMax;
	public float m_GapInterval;
	public int m_iMinBlockGap;
	public int m_iMaxBlockGap;
	public float m_fGapRepeatRate;

    float m_fSavedTime;
    float m_fSavedTimeForGap;
    public static int m_iCounter;
	// Use this for initialization
	void Awake ()
    {
        // m_iCounter is static, so this reset reaches ObstacleGenerator, which spawns only while
        // the counter is zero or below.
        m_iCounter = 0;
        m_fSavedTime        = Time.time;
        m_fSavedTimeForGap  = Time.time;

        Messenger.AddListener<GameObject>("CheckpointCrossed",RandomTileGenerator);
    }

    void RandomTileGenerator(GameObject go)
    {
            // The int overload of Random.Range excludes its upper bound, so the index runs from 0
            // to Count-1.
            var daIndex = Mathf.RoundToInt(Random.Range(0, m_GameObjectList.Count));
            var daGameObject = m_GameObjectList[daIndex];

            Instantiate(
                daGameObject,
                go.transform.position,
                daGameObject.transform.rotation);
    }
}
