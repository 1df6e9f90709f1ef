#define DEBUGMODE
using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;

[ExecuteInEditMode]
#endif
public class TextureManager : MonoBehaviour {

    public List<Material> m_ReplacableTextureList;
    string m_CurrentLevelName;
	// Use this for initialization
	void Start () {
	    
	}

}
