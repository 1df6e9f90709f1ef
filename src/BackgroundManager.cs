/*
 * Keeps rows of parallax background pieces lined up end to end, one row per entry in
 * m_BgLevelsList. FillGap walks each row and, through GotTheEndPoint, tells every piece where the
 * previous piece ends. It runs in Awake and Start, and also in the editor when m_ArrangeBgs is
 * ticked, since the class executes in edit mode. UpdateQueue moves the front piece of a row to the
 * back, ReArrengeBgs re-anchors each row around a player x position, and DisableForeground and
 * StopScrolling act on whole rows.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundManager : MonoBehaviour 
{
    private static BackgroundManager _Instance;
    public bool m_bUdatingTheQueue = false;

    public float m_fSavedTime;
    public float m_UpdateTime;
    public bool m_ArrangeBgs = false;

    public bool m_bWoodland;
    public bool m_bPolaris;
    public bool m_bDowntown;

    /// <summary>
    /// Working reference that UpdateQueue sets to the row matching a piece's parallax level;
    /// ReArrengeBgs and FillGap use their own local list instead.
    /// </summary>
    private List<Transform> list = new List<Transform>();

    public List<BgStruct> m_BgLevelsList = new List<BgStruct>();

    public static BackgroundManager instance
    {
        get
        {
            return _Instance;
        }
    }

    void Awake()
    {
        _Instance = this;
        m_fSavedTime = Time.time;

        FillGap();
    }

    void Start()
    {
        FillGap();
    }

    /// <summary>
    /// Picks the last row whose float m_Level equals the piece's int m_iParallaXLevel, moves that
    /// row's first piece to its last piece's m_EndOfBG, and rotates it to the back. If no row
    /// matches, list keeps the row it held before. The flag is true only while this method runs.
    /// </summary>
    public void UpdateQueue(Transform bg)
    {
        m_bUdatingTheQueue = true;

        int level = bg.GetComponent<MovingBackground>().m_iParallaXLevel;
        for (int i = 0; i < m_BgLevelsList.Count; i++)
        {
            if(level == m_BgLevelsList[i].m_Level)
                list = m_BgLevelsList[i].m_BgTransformList;
        }
        
        Vector3 endPoint = list[list.Count - 1].GetComponent<MovingBackground>().m_EndOfBG.transform.position;
        list[0].position = endPoint;
        Transform newbg = list[0];

        // Drops null entries met while scanning the remaining pieces before the moved piece is
        // appended.
        list.RemoveAt(0);
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == null)
            {
                list.RemoveAt(i);
            }
        }

        list.Add(newbg);

        m_bUdatingTheQueue = false;
    }
    
    /// <summary>
    /// In play mode this only restarts the timer each time m_UpdateTime seconds pass; in the
    /// editor, m_ArrangeBgs acts as a one-shot trigger for FillGap.
    /// </summary>
    void Update()
    {
        if (Application.isPlaying)
        {
            if (Time.time - m_fSavedTime > m_UpdateTime)
            {
                m_fSavedTime = Time.time;
            }
        }
        else
        {
            if (m_ArrangeBgs)
            {
                FillGap();
                m_ArrangeBgs = false;
            }
        }
    }

    /// <summary>
    /// For each row, places the first piece 1024 units left of playerPosition.x, keeping its y and
    /// z. It then chains each later piece to its predecessor's m_EndOfBG. A row of one piece is
    /// left untouched, because the loop breaks as soon as i+1 equals Count.
    /// </summary>
    public void ReArrengeBgs(Vector3 playerPosition)
    {
        for (int j = 0; j < m_BgLevelsList.Count; j++)
        {
            List<Transform> list = m_BgLevelsList[j].m_BgTransformList;
            for (int i = 0; i < list.Count; i++)
            {
                if (i + 1 == list.Count)
                    break;
                Transform tf = list[i];
                MovingBackground mbgTemp = tf.GetComponent<MovingBackground>();

                Vector3 v3 = list[i].position;
                if (i == 0)
                {
                    tf.position = new Vector3(playerPosition.x - 1024, v3.y, v3.z);
                    mbgTemp.Rearrenge();
                }
                v3 = mbgTemp.m_EndOfBG.position;
                list[i + 1].GetComponent<MovingBackground>().GotTheEndPoint(v3);
            }
        }
    }

    /// <summary>
    /// Chains each piece to the end of the one before it without moving the first piece; for a row
    /// of three, GotTheEndPoint is called on the second and third.
    /// </summary>
    public void FillGap()
    {
        for (int j = 0; j < m_BgLevelsList.Count; j++)
        {
            List<Transform> list = m_BgLevelsList[j].m_BgTransformList;
            for (int i = 0; i < list.Count; i++)
            {
                if (i + 1 >= list.Count)
                    break;

                Transform tf = list[i];
                MovingBackground mbgTemp = tf.GetComponent<MovingBackground>();

                Vector3 v3 = list[i].position;

                v3 = mbgTemp.m_EndOfBG.position;
                list[i + 1].GetComponent<MovingBackground>().GotTheEndPoint(v3);
            }
        }
    }

    /// <summary>
    /// Treats the last row in m_BgLevelsList as the foreground and deactivates every piece in it;
    /// with an empty m_BgLevelsList the index is -1 and the list access throws.
    /// </summary>
    public void DisableForeground()
    {
        int index = m_BgLevelsList.Count - 1;
        int length = m_BgLevelsList[m_BgLevelsList.Count - 1].m_BgTransformList.Count;
        for (int i = 0; i < length; i++)
        {
            m_BgLevelsList[index].m_BgTransformList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// DontRequireReceiver lets pieces without a StopScrolling method be skipped without an error.
    /// </summary>
    public void StopScrolling()
    {
        for (int j = 0; j < m_BgLevelsList.Count; j++)
        {
            List<Transform> list = m_BgLevelsList[j].m_BgTransformList;
            for (int i = 0; i < list.Count; i++)
            {
                list[i].SendMessage("StopScrolling", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}

/// <summary>
/// One parallax row: m_Level is matched against MovingBackground.m_iParallaXLevel, and list order
/// is the chaining order.
/// </summary>
[System.Serializable]
public class BgStruct
{
    public float m_Level;
    public List<Transform> m_BgTransformList;
}
