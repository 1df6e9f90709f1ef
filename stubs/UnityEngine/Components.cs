// Part of the engine stand-in: renderers, audio, camera, particles and other plain components.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		public int sortingOrder { get; set; }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}
	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10;
		public int maxParticles { get; set; } = 1000;
		/// <summary>
		/// Always 0 here, and IsAlive always gives false, because no particles are simulated,
		/// unlike Unity.
		/// </summary>
		public int particleCount { get { return 0; } }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { isPlaying = false; }
		public bool IsAlive(bool withChildren) { return false; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public class Camera : Behaviour
	{
		public static Camera main { get { return Array.Find(Object.FindObjectsOfType<Camera>(), c => c.CompareTag("MainCamera")); } }
		public float orthographicSize { get; set; } = 5;
		public int cullingMask { get; set; } = -1;
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p);
			float h = orthographicSize * 2, w = h * Screen.width / Screen.height;
			return new Vector3(l.x / w + 0.5f, l.y / h + 0.5f, l.z);
		}
	}

	public sealed class AndroidJavaObject : IDisposable
	{
		public void Dispose() { }
	}

	public sealed class AndroidJavaClass : IDisposable
	{
		public AndroidJavaClass(string className) { }
		public void CallStatic(string methodName, params object[] args) { }
		/// <summary>
		/// Gives default(T), and CallStatic does nothing, so no Java code is ever reached, unlike
		/// Unity on Android.
		/// </summary>
		public T GetStatic<T>(string fieldName) { return default(T); }
		public void Dispose() { }
	}
}
