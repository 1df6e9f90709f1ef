#define DEBUGMODE
using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;


[ExecuteInEditMode]
public class SpriteCollectionsFinder : MonoBehaviour {

    public bool m_PopulateSpritesAndCollections;
    public bool m_PopulateCollectionsOnly;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
        if (!Application.isPlaying)
        {

            if (m_PopulateSpritesAndCollections)
            {
                Dictionary<string, Collection> DictCollection = new Dictionary<string, Collection >();
                Object[] go = FindObjectsOfType(typeof(tk2dSprite));
                foreach (tk2dSprite spriteObj in go)
                {
                    if (!DictCollection.ContainsKey(spriteObj.Collection.name))
                    {
                        Collection col = new Collection();
                        col.Name = spriteObj.Collection.name;
                        col.Sprites = new List<string>();

                        col.Sprites.Add(spriteObj.name);

                        DictCollection.Add(spriteObj.Collection.name, col);
                    }
                    else
                    {
                        DictCollection[spriteObj.Collection.name].Sprites.Add(spriteObj.name);
                    }
                }

                foreach (KeyValuePair<string,Collection> pair in DictCollection)
                {
                    print("Collection Used: " + pair.Key);
                    List<string> sprites = pair.Value.Sprites;
                    print(string.Join("\r\n",sprites.ToArray()));
                }

                if (DictCollection.Count == 0)
                {
                    print("No tk2dsprite or collection found.");
                }

                m_PopulateSpritesAndCollections = false;
            }
            if (m_PopulateCollectionsOnly)
            {
                List<string> coll = new List<string>();
                Object[] go = FindObjectsOfType(typeof(tk2dSpriteCollectionData));
                bool found = false;
                foreach (Object obj in go)
                {
                    if (!coll.Contains(obj.name))
                    {
                        coll.Add(obj.name);
                        print(obj.name);
                        found = true;  
                    }
                }

                if (!found)
                {
                    print("No tk2dsprite found.");
                }

                m_PopulateCollectionsOnly = false;
            }
        }
	}


    public class Collection
    {
        public string Name;
        public List<string> Sprites;
    }
}

#endif
