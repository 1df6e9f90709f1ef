// Part of the engine stand-in: colliders as axis-aligned bounds, trigger overlaps, plain rigidbody motion.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		internal virtual Vector3 Size { get { return Vector3.zero; } }
		internal virtual Vector3 Center { get { return Vector3.zero; } }
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale, size = Vector3.Scale(Size, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.TransformPoint(Center), size);
			}
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Vector3 Size { get { return size; } }
		internal override Vector3 Center { get { return center; } }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f, height = 2;
		/// <summary>
		/// A capsule is sized as an axis-aligned box with its rounded ends filled in, unlike
		/// Unity's true capsule shape.
		/// </summary>
		internal override Vector3 Size { get { return new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2); } }
		internal override Vector3 Center { get { return center; } }
	}

	public class CharacterController : CapsuleCollider
	{
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }
		/// <summary>
		/// Moves straight by motion with no collision or sliding, always reports None, and never
		/// sets isGrounded, which stays false; Unity's controller stops and slides against
		/// colliders and sets flags and grounding.
		/// </summary>
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero;
			return CollisionFlags.None;
		}
	}

	public enum CollisionFlags { None }
	public enum ForceMode { Force }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool isKinematic;
		/// <summary>
		/// Empty body: the force is dropped, where Unity applies both force and torque to the body.
		/// </summary>
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { }
	}

	public struct RaycastHit { }

	public struct LayerMask
	{
		/// <summary>
		/// An unknown name is appended and gets a new index here, while Unity returns -1 for a
		/// layer name that is not defined.
		/// </summary>
		static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public static int NameToLayer(string layerName)
		{
			if (!s_Names.Contains(layerName)) s_Names.Add(layerName);
			return s_Names.IndexOf(layerName);
		}
	}

	public static class Physics
	{
		static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>(), s_Touching = new HashSet<(Collider, Collider)>();
		static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();
		static readonly Dictionary<Collider, Vector3> s_Last = new Dictionary<Collider, Vector3>();
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		static (Collider, Collider) Key(Collider a, Collider b) { return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a); }
		public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { if (ignore) s_Ignored.Add(Key(a, b)); else s_Ignored.Remove(Key(a, b)); }
		public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
		{
			var k = (Math.Min(a, b), Math.Max(a, b));
			if (ignore) s_IgnoredLayers.Add(k); else s_IgnoredLayers.Remove(k);
		}
		internal static void Reset() { s_Ignored.Clear(); s_Touching.Clear(); s_IgnoredLayers.Clear(); s_Last.Clear(); }

		static Collider[] Live() { return Engine.s_Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<Collider>()).Where(c => c.enabled && !c.m_Destroyed).ToArray(); }

		/// <summary>Moves rigidbodies by their velocity, then sends OnTriggerEnter/Exit for overlaps that began or ended.</summary>
		internal static void Step()
		{
			foreach (GameObject go in Engine.s_Objects.Where(g => g.activeInHierarchy).ToArray())
				foreach (Rigidbody rb in go.m_Components.OfType<Rigidbody>())
					if (!rb.isKinematic && rb.velocity != Vector3.zero) go.transform.position += rb.velocity * Time.deltaTime;
			Collider[] all = Live();
			var bounds = all.ToDictionary(c => c, c => c.bounds);
			var moved = new HashSet<Collider>(all.Where(c => s_Last.TryGetValue(c, out Vector3 p) && p != c.transform.position));
			foreach (var pair in s_Touching.ToArray())
				if (!bounds.ContainsKey(pair.Item1) || !bounds.ContainsKey(pair.Item2)) s_Touching.Remove(pair);
			foreach (Collider t in all.Where(c => c.isTrigger))
				foreach (Collider c in all)
				{
					if (c == t || c.isTrigger && c.GetInstanceID() < t.GetInstanceID() || c.gameObject == t.gameObject) continue;
					var k = Key(t, c);
					bool overlap = bounds[t].Intersects(bounds[c]) && !s_Ignored.Contains(k)
						&& !s_IgnoredLayers.Contains((Math.Min(t.gameObject.layer, c.gameObject.layer), Math.Max(t.gameObject.layer, c.gameObject.layer)));
					if (overlap && !s_Touching.Contains(k) && (moved.Contains(t) || moved.Contains(c)))
					{
						s_Touching.Add(k);
						Engine.Send(t.gameObject, "OnTriggerEnter", c);
						Engine.Send(c.gameObject, "OnTriggerEnter", t);
					}
					else if (!overlap && s_Touching.Remove(k))
					{
						Engine.Send(t.gameObject, "OnTriggerExit", c);
						Engine.Send(c.gameObject, "OnTriggerExit", t);
					}
				}
			s_Last.Clear();
			foreach (Collider c in all) s_Last[c] = c.transform.position;
		}
	}
}
