// Part of the engine stand-in: MonoBehaviour (coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started, m_OnEnabled;

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.Start(this, routine);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Engine.FindMethod(GetType(), methodName, 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			if (!gameObject.activeInHierarchy) return StartCoroutine(routine);
			return Engine.Start(this, routine);
		}
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.s_Invokes.Add(new Engine.Invocation { m_Owner = this, m_Name = methodName, m_Time = Time.time + time, m_Repeat = repeatRate }); }
		public void CancelInvoke() { Engine.s_Invokes.RemoveAll(i => i.m_Owner == this); }
		public void CancelInvoke(string methodName) { Engine.s_Invokes.RemoveAll(i => i.m_Owner == this && i.m_Name == methodName); }
		public bool IsInvoking(string methodName) { return Engine.s_Invokes.Any(i => i.m_Owner == this && i.m_Name == methodName); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal object m_Wait;
		internal int m_Frame;
		internal float m_Until;
		internal bool m_Done;
		internal void Stop() { m_Done = true; Engine.s_Coroutines.Remove(this); }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal float m_Progress;
		internal bool m_Done;
		internal int m_Frames; // an async load takes this many frames (half a second) before the scene changes
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Progress; } }
		public bool allowSceneActivation { get; set; } = true;
	}
}
