#define DEBUGMODE
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;

[ExecuteInEditMode]
public class LevelSectionEdit : MonoBehaviour {

    public List<GameObject> m_LevelSectionsInTheSceneList = new List<GameObject>();
    public bool             m_bAddCheckPointScript;
    public bool             m_bToggleUpdate;
    public bool             m_bUpdating;
    public int              m_iPreviousCount;

    public bool             m_bPopulateChildMeshesAndPlatformEndpoint;
    public bool             m_bCalculateOutOfScreen;
    public Platform[]       m_PlatformList;
    public bool             m_bPopulatePlatformList;
    public bool             m_bArrangeDepthofTiles;
    public bool             m_bCheckZForTopTiles;
    public bool             m_bFixZForTopTiles;
    public bool             m_MakeTilesWalkable;
    public bool             m_UseTilePrefabs;
    public string           m_PlatformSpriteMaterial;
    public string           m_DecalsSpriteMaterial;
    public bool             m_RemoveMaterials;
    public bool             m_AddMaterials;
    public bool             m_StaticBatchSprites;
    public bool             m_RenameDecalsBasedOnDistance;

    SortedList<float, Transform> m_SortedList = new SortedList<float, Transform>();

};
#endif
