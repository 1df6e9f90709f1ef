// Part of the host: the scenes of the tools. LevelEditor is a level section open as in the editor, not
// playing (boot it: Host.dll LevelEditor): a platform that generates its tiles, the level, sprite and
// texture tools. SDKIntegrationTest holds the SDK test script.
using UnityEngine;

public static partial class SceneTable
{
	static partial void RegisterTools()
	{
		AddScene("SDKIntegrationTest", () => Add("SDKIntegrationTest", typeof(SDKIntegrationTestScript)));
		AddScene("LevelEditor", () =>
		{
			EngineHost.IsPlaying = false;
			GameObject section = Add("LevelSection", typeof(LevelSectionEdit), typeof(TextureManager));
			section.GetComponent<LevelSectionEdit>().m_LevelSectionsInTheSceneList.Add(section);
			var platforms = new tk2dSpriteCollectionData { name = "PlatformSprites" };
			var decals = new tk2dSpriteCollectionData { name = "DecalSprites" };
			GameObject go = Add("Platform", section, typeof(tk2dSprite), typeof(Platform));
			go.GetComponent<tk2dSprite>().SetSprite(platforms, platforms.GetSpriteIdByName("JungleStartLarge"));
			go.GetComponent<Platform>().m_iLengthInBlocks = 3;
			go.GetComponent<Platform>().m_GeneratePlatform = true;
			Add("Bamboo", section, typeof(tk2dSprite)).GetComponent<tk2dSprite>().SetSprite(decals, decals.GetSpriteIdByName("Bamboo"));
			Add("SpriteCollectionsFinder", typeof(SpriteCollectionsFinder)).GetComponent<SpriteCollectionsFinder>().m_PopulateSpritesAndCollections = true;
		});
	}
}
