// Stands in for Prime31's AbstractManager: the base of the plug-in managers, a script kept across
// scenes that receives the native side's messages. Here it also delivers the stand-ins' answers on
// the next frame, as a native plug-in would.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class AbstractManager : MonoBehaviour
	{
		static AbstractManager s_Runner;
		static readonly List<Action> s_Later = new List<Action>();

		public static void initialize(Type type)
		{
			var go = new GameObject(type.Name);
			go.AddComponent(type);
			DontDestroyOnLoad(go);
		}

		internal static void Later(Action answer)
		{
			if (s_Runner == null)
			{
				var go = new GameObject("Prime31Manager");
				DontDestroyOnLoad(go);
				s_Runner = go.AddComponent<AbstractManager>();
			}
			s_Later.Add(answer);
		}

		void Update()
		{
			if (this != s_Runner) return;
			var now = s_Later.ToArray();
			s_Later.Clear();
			foreach (var answer in now) answer();
		}
	}
}
