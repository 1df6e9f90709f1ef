using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The race camera: follows the local player up to the finish line stop point, plays the sound
/// effects and the background music, and shows the time freeze effect.
/// </summary>
public class CameraControl : MonoBehaviour
{
	[Serializable]
	public class ParallaxController
	{
		/// <summary>
		/// The camera the background layers scroll with; null stops them.
		/// </summary>
		public Camera m_mainCamera;
	}

	public static CameraControl instance;

	public ParallaxController m_ParallaxController = new ParallaxController();
	public bool m_RaceStarted;
	public bool m_RaceFinished;
	public Vector3 m_FinishLineCameraStopPoint;
	public Vector3 m_Offset = new Vector3(300f, 150f, -1000f);
	public AudioClip m_BgMusic;
	public AudioSource m_MusicSource;
	public AudioSource m_SfxSource;

	Transform m_Target;

	void Awake()
	{
		instance = this;
		m_ParallaxController.m_mainCamera = GetComponent<Camera>();
		Messenger.AddListener<GameObject>("PlayerSpawnComplete", PlayerSpawnComplete);
		Messenger.AddListener<bool>("TimeSlowEffect", TimeSlowEffect);
	}

	void PlayerSpawnComplete(GameObject player)
	{
		m_Target = player.transform;
	}

	void LateUpdate()
	{
		if (null == m_Target || m_RaceFinished)
			return;
		Vector3 pos = m_Target.position + m_Offset;
		if (m_FinishLineCameraStopPoint != Vector3.zero)
			pos.x = Mathf.Min(pos.x, m_FinishLineCameraStopPoint.x);
		transform.position = pos;
	}

	public void PlaySoundEffect(AudioClip clip)
	{
		if (Settings.IsSoundFxOn && null != clip)
			m_SfxSource.PlayOneShot(clip);
	}

	public void StartBgMusic()
	{
		if (!Settings.IsBackgroundMusicOn)
			return;
		m_MusicSource.clip = m_BgMusic;
		m_MusicSource.loop = true;
		m_MusicSource.volume = 1f;
		m_MusicSource.Play();
	}

	public void FadeOutMusic()
	{
		StartCoroutine(FadeOut());
	}

	IEnumerator FadeOut()
	{
		while (m_MusicSource.volume > 0)
		{
			m_MusicSource.volume -= Time.deltaTime;
			yield return null;
		}
		m_MusicSource.Stop();
	}

	void TimeSlowEffect(bool active)
	{
		if (active)
			HUDManager.Instance.PlayTimeFreezeEffect();
	}
}
