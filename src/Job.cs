using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine run on the JobManager that can be killed. It starts on the next frame, so
/// OnJobComplete can be added after Create; OnJobComplete gets true when the job was killed.
/// </summary>
public class Job
{
	public event Action<bool> OnJobComplete;

	private readonly IEnumerator m_Coroutine;
	private bool m_IsKilled;

	public bool IsRunning { get; private set; }

	private Job(IEnumerator coroutine)
	{
		m_Coroutine = coroutine;
		IsRunning = true;
		JobManager.Instance.StartCoroutine(DoWork());
	}

	public static Job Create(IEnumerator coroutine)
	{
		return new Job(coroutine);
	}

	/// <summary>
	/// Stops the job before its next step.
	/// </summary>
	public void Kill()
	{
		m_IsKilled = true;
		IsRunning = false;
	}

	/// <summary>
	/// Kills the job after the given seconds of game time if it is still running then.
	/// </summary>
	public void Kill(float delayInSeconds)
	{
		JobManager.Instance.StartCoroutine(KillAfter(delayInSeconds));
	}

	private IEnumerator KillAfter(float delayInSeconds)
	{
		yield return new WaitForSeconds(delayInSeconds);
		if (IsRunning)
		{
			Kill();
		}
	}

	private IEnumerator DoWork()
	{
		yield return null;
		while (IsRunning)
		{
			if (m_Coroutine != null && m_Coroutine.MoveNext())
			{
				yield return m_Coroutine.Current;
			}
			else
			{
				IsRunning = false;
			}
		}
		if (OnJobComplete != null)
		{
			OnJobComplete(m_IsKilled);
		}
	}
}
