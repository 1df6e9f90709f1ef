/*
 * A ScriptableObject asset holding one level's weather layout. It stores prefab references paired
 * with per-instance lists for water areas, platform water, water blocks, slopes, water jumpers,
 * particle points and power-up positions. It also holds string ids and a list of disabled trigger
 * ids. The nested [Serializable] info classes carry each instance's position, size and jump or
 * particle settings so Unity can save them inside the asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WeatherData
{
	public class WeatherScriptableObject : ScriptableObject 
	{
		//#####//////#####//////#####//////#####//////#####//////#####//////#####//////#####
		// PREFABS
		//#####//////#####//////#####//////#####//////#####//////#####//////#####//////#####
		public GameObject m_ParallaxBackgroundPrefab;
		/// <summary>
		/// Each prefab reference is paired with a position or a list of per-instance info; single
		/// positions default to the origin.
		/// </summary>
		public Vector3 m_ParallaxBGPosition = Vector3.zero;
		public GameObject m_GameCamera;
		public Vector3 m_CameraPosition = Vector3.zero;
		public GameObject m_JumpPointPrefab = null;
		public List<WaterPrefabInfo> m_WaterInstances = new List<WaterPrefabInfo>();
		public GameObject m_PlatformWaterPrefab = null;
		public List<WaterPrefabInfo> m_PlatformWaterInstances = new List<WaterPrefabInfo>();
		public GameObject m_PlatformWaterBlockPrefab = null;
		public List<WeatherPlatformInfo> m_PlatformWaterBlockList = new List<WeatherPlatformInfo>();
		public GameObject m_SlopeWaterPrefab = null;
		public List<SlopeWaterInfo> m_SlopeWaterList = new List<SlopeWaterInfo>();
		public GameObject m_WaterJumperPrefab = null;
		public List<WaterJumperInfo> m_WaterJumperList = new List<WaterJumperInfo>();
		public GameObject m_WeatherParticleManager = null;
		public Vector3 m_WeatherParticleManagerPosition = Vector3.zero;

		public GameObject m_WaterSplashParticlePrefab = null;
		public GameObject m_WeatherParticlePrefab = null;
		public GameObject m_WeatherParticlePointPrefab = null;

		/// <summary>
		/// Particle counts start at zero until they are set in the asset.
		/// </summary>
		public int m_WeatherParticleCount = 0;
		public int m_WaterSplashParticleCount = 0;

		public List<Vector3> m_WeatherParticlePoints = new List<Vector3>();

		/// <summary>
		/// These ids are readonly, and Unity does not serialize readonly fields. Every asset
		/// therefore carries exactly these initializer values, and editing an asset cannot change
		/// them.
		/// </summary>
		public readonly string m_ParallaxBackgroundID = "ParallaxBG";
		public readonly string m_GameCameraID = "GameCamera";
		public readonly string m_WaterPrefabID = "WaterPrefab";
		public readonly string m_JumpPointID = "JumpPoint";
		public readonly string m_PlatformWaterPrefabID = "PlatformWater";
		public readonly string m_PlatformWaterBlockID = "WaterBlock";	//instance of WeatherPlatformScript
		public readonly string m_SlopeWaterID = "SlopeWater";
		public readonly string m_WaterJumperID = "WaterJumper";
		public readonly string m_WeatherParticleManagerPrefabID = "WeatherParticle";

		/// <summary>
		/// WeatherManager.IsDeadTriggerDisabled looks trigger ids up in this list and returns false
		/// for id 0 even if 0 is listed here.
		/// </summary>
		public List<int> m_DisabledDeadTriggers = new List<int>();

		public GameObject m_PowerUpPrefab = null;
		public List<Vector3> m_PowerUpPositions = new List<Vector3>();

		public readonly string m_PowerUpID = "PowerUp";
	}

	[System.Serializable]
	public class WaterPrefabInfo
	{
		/// <summary>
		/// Water area placement. Size defaults to (1,1), side width to 2, and density and
		/// jump-height factor to 0 until they are set.
		/// </summary>
		public string name = string.Empty;
		public Vector3 m_Position = Vector3.zero;
		public Vector2 m_Size = Vector2.one;
		public float m_Waterdensity = 0.0f;
		public float m_JumpHeightFactor = 0.0f;
		public bool m_DoubleJumpEnabled = false;
		public float m_SideWidth = 2f;
		/// <summary>
		/// Each water area can hold its own jump points.
		/// </summary>
		public List<JumpPointInfo> m_JumpPoints = new List<JumpPointInfo>();
	}

	[System.Serializable]
	public class JumpPointInfo
	{
		public Vector3 m_Position = Vector3.zero;
		/// <summary>
		/// A new jump point defaults to a decision distance of 40, single jump, and a 0.4 interval
		/// for when double jump is on.
		/// </summary>
		public float m_decisionMakingDistance = 40f;
		public bool m_DoubleJump = false;
		public float m_DoubleJumpInterval = 0.4f;
	}

	[System.Serializable]
	public class WaterJumperInfo
	{
		/// <summary>
		/// A jumper stores its own particle position apart from its body position. Its shoot force
		/// defaults to 1, pointing in the normal direction unless m_Reversed is set.
		/// </summary>
		public Vector3 m_Position = Vector3.zero;
		public Vector3 m_Size = Vector3.one;
		public Vector3 m_ParticlePosition = Vector3.zero;
		public float m_fShootForce = 1.0f;
		public bool m_Reversed = false;
	}

	[System.Serializable]
	public class SlopeWaterInfo
	{
		public string name = string.Empty;
		public Vector3 m_Position = Vector3.zero;
		/// <summary>
		/// Unlike the other water types, a slope stores a rotation, which defaults to identity.
		/// </summary>
		public Quaternion m_Rotation = Quaternion.identity;
		public Vector2 m_WaterSize = Vector2.one;
		/// <summary>
		/// Speed factors default to 1 for increase and 2 for decrease. The three particle lifetimes
		/// default to 3, 2 and 1.
		/// </summary>
		public float m_SpeedIncreaseFactor = 1f;
		public float m_SpeedDecreaseFactor = 2f;
		public float m_JumpHeightFactor = 0.0f;
		public bool m_DoubleJumpEnabled = false;
		public float m_Particle1_Life = 3.0f;
		public float m_Particle2_Life = 2.0f;
		public float m_Particle3_Life = 1.0f;
		public List<JumpPointInfo> m_JumpPoints = new List<JumpPointInfo>();
	}

	[System.Serializable]
	public class WeatherPlatformInfo
	{
		public string name = string.Empty;
		public Vector3 m_Position = Vector3.zero;
		public Vector3 m_JumpPointPosition = Vector3.zero;
		/// <summary>
		/// Unity's serializer does not keep null for fields of custom serializable classes. After
		/// the asset is loaded, this field holds a default JumpPointInfo rather than null.
		/// </summary>
		public JumpPointInfo m_JumpPointInfo = null;
		public Vector2 m_Size = Vector2.one;
	}
}
