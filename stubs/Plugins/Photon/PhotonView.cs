// Stand-in for Photon PUN's PhotonView, Photon.MonoBehaviour and the RPC types. Every view belongs
// to this one client; an RPC runs here at once for every target that includes this client.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}

public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, OthersBuffered }

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
	{
		sender = player;
		this.timestamp = timestamp;
		photonView = view;
	}
}

/// <summary>Always writing: no other client exists to read what is written, so it goes nowhere.</summary>
public class PhotonStream
{
	public bool isWriting { get { return true; } }
	public void Serialize<T>(ref T value) { }
}

public class PhotonView : Photon.MonoBehaviour
{
	static readonly Dictionary<int, PhotonView> s_Views = new Dictionary<int, PhotonView>();
	static int s_LastViewID;
	int m_ViewID;

	public int group;
	public object[] instantiationData;
	/// <summary>The script whose OnPhotonSerializeView is called; when unset, every script of the object.</summary>
	public Component observed { get; set; }

	public int viewID
	{
		get { return m_ViewID; }
		set
		{
			if (Find(m_ViewID) == this) s_Views.Remove(m_ViewID);
			m_ViewID = value;
			s_Views[value] = this;
		}
	}

	public PhotonPlayer owner { get { return PhotonNetwork.player; } }
	public int ownerId { get { return owner.ID; } }
	public bool isMine { get { return true; } }

	public static PhotonView Find(int viewID)
	{
		PhotonView view;
		return s_Views.TryGetValue(viewID, out view) ? view : null;
	}

	internal static List<PhotonView> All { get { return new List<PhotonView>(s_Views.Values); } }

	/// <summary>A fresh view ID unless this view already holds its own (a clone holds its original's).</summary>
	internal void Register()
	{
		if (m_ViewID == 0 || Find(m_ViewID) != this) viewID = ++s_LastViewID;
	}

	void Awake() { Register(); }

	void OnDestroy()
	{
		if (Find(m_ViewID) == this) s_Views.Remove(m_ViewID);
	}

	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered || (target == PhotonTargets.MasterClient && !PhotonNetwork.isMasterClient)) return;
		ExecuteRpc(methodName, parameters);
	}

	public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
	{
		if (targetPlayer == PhotonNetwork.player) ExecuteRpc(methodName, parameters);
		else if (PhotonNetwork.BotRpc != null) PhotonNetwork.BotRpc(targetPlayer, methodName, parameters);
	}

	/// <summary>Calls each [PunRPC] method of that name on the object's scripts, adding the PhotonMessageInfo when it is declared last.</summary>
	void ExecuteRpc(string methodName, object[] parameters)
	{
		object[] withInfo = new object[parameters.Length + 1];
		parameters.CopyTo(withInfo, 0);
		withInfo[parameters.Length] = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this);
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
		{
			foreach (MethodInfo m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == parameters.Length) m.Invoke(mb, parameters);
				else if (p.Length == withInfo.Length && p[p.Length - 1].ParameterType == typeof(PhotonMessageInfo)) m.Invoke(mb, withInfo);
				else continue;
				found = true;
			}
		}
		if (!found) Debug.LogError("PhotonView " + viewID + " has no [PunRPC] method " + methodName + " for " + parameters.Length + " arguments");
	}

	internal void SerializeView()
	{
		object[] args = { new PhotonStream(), new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time, this) };
		foreach (Component c in observed != null ? new[] { observed } : GetComponents<UnityEngine.MonoBehaviour>())
		{
			MethodInfo m = c.GetType().GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) m.Invoke(c, args);
		}
	}
}
