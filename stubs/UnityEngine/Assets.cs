// Part of the engine stand-in: assets (text, textures, clips, materials), Resources and the attributes.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
	}

	public class ScriptableObject : Object { }

	public class AudioClip : Object { }
	public class Mesh : Object { }
	public class Material : Object { }
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>
		/// Only two header bytes are checked for PNG or JPEG. Unlike Unity's LoadImage, nothing is
		/// decoded and width and height never change.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 3 && (data[0] == 0x89 && data[1] == (byte)'P' || data[0] == 0xFF && data[1] == 0xD8); }
	}

	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".xml", ".json", ".bytes" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = s_TextExtensions.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);
				if (file != null) return new TextAsset { name = Path.GetFileName(path), m_Bytes = File.ReadAllBytes(file) };
			}
			if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = Engine.Prefab(path);
				if (prefab == null || type.IsAssignableFrom(typeof(GameObject))) return prefab;
				return prefab.GetComponent(type);
			}
			if (type.IsAbstract || type == typeof(TextAsset)) return null;
			// Any other concrete type gets a fresh instance even when no asset exists at the path,
			// where Unity would return null.
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = Path.GetFileName(path);
			return asset;
		}
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true, m_Progress = 1 }; }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] m_Types;
		public RequireComponent(Type requiredComponent) { m_Types = new[] { requiredComponent }; }
	}
}
