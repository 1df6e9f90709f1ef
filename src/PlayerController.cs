using System;
using UnityEngine;

/// <summary>
/// Tags that tell racers apart: the local human, a local AI racer, and every other racer.
/// </summary>
public static class sPlayerTag
{
	public const string Player = "Player";
	public const string Ghost = "Ghost";
	public const string AIPlayer = "AIPlayer";
}

public enum sPlayerState { Idle, Run, Hit, Portalized, Finished }

/// <summary>
/// The runner that each racer is. It runs right at the game speed, jumps on a simple arc landing on
/// the platform tops, holds one power and reacts to traps, portals and powers. A remote copy in
/// multiplayer is moved by its NetworkRigidbody through CalculateGhostMovement.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerController : Photon.MonoBehaviour
{
	[Serializable]
	public class Movement
	{
		public float runSpeed;
		public Vector3 direction = Vector3.right;
		public float verticalSpeed;
		public bool isInWater;
	}

	[Serializable]
	public class Jumping
	{
		public float height = 250f;
		public float gravity = 2400f;
		public float lastButtonTime = -10f;
		public int count;
	}

	[Serializable]
	public class Motor
	{
		public float playerInitialSpeed = 600f;
		public float playerFreezeSpeed = 200f;
		public float boostFactor = 1.6f;
		public float acceleration = 600f;
	}

	[Serializable]
	public class PlayerAttributes
	{
		public float m_TimeFreezeTime = 4f;
		public float m_BoostTime = 3f;
		public float m_ShieldTime = 8f;
		public float m_StunTime = 1f;
		public float m_PunchForceFactor = 1f;
	}

	public PlayerInfo m_PlayerInfo;
	public GameObject m_Body;
	public GameObject m_PlayerIndicator;
	public GameObject m_PlayerTrailEffect;
	public GameObject m_WaterBubbles;
	public GameObject m_TimeFreezeEffect;
	public GameObject m_ShieldEffect;
	public GameObject m_SpeechBubble;
	public GameObject m_FBPic;
	public AudioClip m_PunchBoxHit;

	public Movement movement = new Movement();
	public Jumping jump = new Jumping();
	public Motor mPlayerMotor = new Motor();
	public PlayerAttributes m_PlayerAttributes = new PlayerAttributes();

	[HideInInspector] public CharacterController controller;
	[HideInInspector] public AudioSource _AudioSourceControl;
	[HideInInspector] public NetworkRigidbody m_NetworkRigidBody;
	[HideInInspector] public AiVariables aiVariables;
	[HideInInspector] public Power m_CurrentPower = new Power();

	public int m_iPlayerID;
	public int m_iPlayerCurrentRank;
	public int _ShieldHits;
	public bool canControl;
	public bool m_bStartEngine;
	public bool m_DisableUserInputs;
	public bool m_bTimeFreezed;
	public bool m_bMoveToPodium;
	public bool m_bRemotePlayerFinishedRace;
	public bool m_IsOnWaterSurface;
	public sPlayerState m_sPlayerState;

	public bool FinishedRace { get; private set; }
	public bool ForcedFinishRace { get; private set; }
	public bool ShieldActive { get; private set; }

	/// <summary>
	/// Distance along x still to run to the finish; negative past it.
	/// </summary>
	public float DistanceFromWinningPoint
	{
		get { return null == WinningPoint.instance ? 0 : WinningPoint.instance.transform.position.x - transform.position.x; }
	}

	static int s_LastPlayerID;
	SkeletonAnimationControl m_Skeleton;
	Vector3 m_LastGround;
	Vector3 m_PodiumPosition;
	Vector3 m_vReaction;
	float m_fAcceleration;
	float m_fBoostUntil;
	float m_fStunnedUntil;

	bool IsRemote { get { return null != m_NetworkRigidBody && m_NetworkRigidBody.enabled; } }

	bool IsHuman { get { return CompareTag(sPlayerTag.Player); } }

	GameStats Stats
	{
		get
		{
			GameStats stats = null;
			if (GameManager.Instance.m_GameStats != null)
				GameManager.Instance.m_GameStats.TryGetValue(m_PlayerInfo.m_sUserName ?? string.Empty, out stats);
			return stats;
		}
	}

	float TargetSpeed
	{
		get
		{
			if (m_fStunnedUntil > Time.time)
				return 0;
			if (m_bTimeFreezed)
				return mPlayerMotor.playerFreezeSpeed;
			return mPlayerMotor.playerInitialSpeed * (m_fBoostUntil > Time.time ? mPlayerMotor.boostFactor : 1f);
		}
	}

	void Awake()
	{
		m_iPlayerID = ++s_LastPlayerID;
		controller = GetComponent<CharacterController>();
		_AudioSourceControl = GetComponent<AudioSource>();
		m_NetworkRigidBody = GetComponent<NetworkRigidbody>();
		m_Skeleton = GetComponent<SkeletonAnimationControl>();
		m_fAcceleration = mPlayerMotor.acceleration;
		if (null == m_PlayerInfo)
			m_PlayerInfo = new PlayerInfo();
	}

	void Start()
	{
		m_LastGround = transform.position;
		if (GameManager.Instance.m_GameMode != GameMode.Multiplayer)
			RegisterInRace();
	}

	/// <summary>
	/// Joins the race of the map: the finish and the HUD learn of the racer, the local player's
	/// jump and power buttons drive it.
	/// </summary>
	void RegisterInRace()
	{
		Messenger.Broadcast<GameObject>(IsHuman ? "PlayerSpawnComplete" : "RegisterGhost", gameObject);
		if (IsHuman)
		{
			UIEventListener.Get(HUDManager.Instance.m_JumpButtonSprite.gameObject).onClick += go => Jump();
			UIEventListener.Get(HUDManager.Instance.m_PowerButtonContainer).onClick += go => UsePower();
		}
	}

	/// <summary>
	/// Multiplayer: the map is loaded and this racer stands on its spawn point.
	/// </summary>
	public void OnMapLoad()
	{
		m_LastGround = transform.position;
		if (IsHuman)
			GameManager.Instance.PlayerSpawnComplete(gameObject);
		else
			GameManager.Instance.RegisterGhost(gameObject);
		RegisterInRace();
	}

	void AssignFirstPower()
	{
		GameManager.Instance.AssignNewPowerToPlayer(this, true);
	}

	void Update()
	{
		if (!m_bStartEngine)
		{
			if (null == CameraControl.instance || !CameraControl.instance.m_RaceStarted)
				return;
			m_bStartEngine = canControl = true;
			AssignGameSpeed(mPlayerMotor.playerInitialSpeed);
			SetState(sPlayerState.Run, PlayerStates.Run);
		}
		if (IsRemote && !m_bMoveToPodium)
			return;
		if (IsHuman && !m_DisableUserInputs)
		{
			if (Input.GetKeyDown(KeyCode.Space))
				Jump();
			if (Input.GetKeyDown(KeyCode.Return))
				UsePower();
		}
		CalculateGhostMovement();
	}

	/// <summary>
	/// One frame of running: speed, a pending jump, knock-back, gravity and landing on a platform.
	/// </summary>
	public void CalculateGhostMovement()
	{
		float dt = Time.deltaTime;
		Vector3 pos = transform.position;
		if (m_bMoveToPodium)
		{
			controller.Move(Vector3.MoveTowards(pos, m_PodiumPosition, mPlayerMotor.playerInitialSpeed * dt) - pos);
			return;
		}
		if (!canControl)
			return;
		if (!IsRemote)
			movement.runSpeed = Mathf.MoveTowards(movement.runSpeed, TargetSpeed, m_fAcceleration * dt);
		// A press within 0.2 s jumps: once from the ground and once more in the air.
		if (Time.time - jump.lastButtonTime < 0.2f && jump.count < 2)
		{
			jump.lastButtonTime = -10f;
			jump.count++;
			movement.verticalSpeed = Mathf.Sqrt(2 * jump.gravity * jump.height);
		}
		m_vReaction = Vector3.MoveTowards(m_vReaction, Vector3.zero, 1000f * dt);
		movement.verticalSpeed -= jump.gravity * dt;
		pos += (movement.direction * movement.runSpeed + m_vReaction + Vector3.up * movement.verticalSpeed) * dt;
		float ground;
		if (movement.verticalSpeed <= 0 && GroundAt(pos, out ground) && pos.y <= ground)
		{
			pos.y = ground;
			movement.verticalSpeed = 0;
			jump.count = 0;
			m_LastGround = pos;
		}
		controller.Move(pos - transform.position);
		if (pos.y < m_LastGround.y - 1000f)
		{
			canControl = false;
			if (null != Stats)
				Stats.num_of_deaths++;
			Invoke("Respawn", GameManager.Instance.m_fRespawnTime);
		}
	}

	/// <summary>
	/// The highest platform top under x that is not above the runner; a level without platforms is
	/// flat at the height the runner last stood on.
	/// </summary>
	bool GroundAt(Vector3 pos, out float y)
	{
		y = m_LastGround.y;
		bool found = GameManager.Instance.m_CurrentLevelPlatforms.Count == 0;
		foreach (Platform platform in GameManager.Instance.m_CurrentLevelPlatforms)
		{
			if (null == platform)
				continue;
			Bounds b = platform.GetComponent<Collider>().bounds;
			if (pos.x >= b.min.x && pos.x <= b.max.x && b.max.y <= transform.position.y + 1f && (!found || b.max.y > y))
			{
				y = b.max.y;
				found = true;
			}
		}
		return found;
	}

	void Respawn()
	{
		controller.Move(m_LastGround - transform.position);
		ResetPlayerState();
		AssignGameSpeed(0);
		canControl = true;
	}

	void SetState(sPlayerState state, PlayerStates animation)
	{
		m_sPlayerState = state;
		if (null != m_Skeleton)
			m_Skeleton.PlayAnimationForState(animation);
	}

	public void Jump()
	{
		if (!canControl || FinishedRace)
			return;
		jump.lastButtonTime = Time.time;
		if (IsHuman)
			HUDManager.Instance.JumpButtonClicked(jump.count);
	}

	/// <summary>
	/// An AI racer jumps over a power that is about to hit it.
	/// </summary>
	public void Dodge()
	{
		Jump();
	}

	public void AssignGameSpeed(float speed)
	{
		movement.runSpeed = speed;
		m_fAcceleration = mPlayerMotor.acceleration;
	}

	/// <summary>
	/// Regains the normal speed within the given seconds.
	/// </summary>
	public void GetToGivenSpeed(float seconds)
	{
		m_fAcceleration = Mathf.Max(mPlayerMotor.acceleration, Mathf.Abs(TargetSpeed - movement.runSpeed) / seconds);
	}

	public void ApplySpeedBoost()
	{
		m_fBoostUntil = Time.time + m_PlayerAttributes.m_BoostTime;
		AssignGameSpeed(mPlayerMotor.playerInitialSpeed * mPlayerMotor.boostFactor);
		EnablePlayerTrail(true);
		Invoke("EndSpeedBoost", m_PlayerAttributes.m_BoostTime);
	}

	void EndSpeedBoost()
	{
		EnablePlayerTrail(false);
	}

	public void EnablePlayerTrail(bool enable)
	{
		if (null != m_PlayerTrailEffect)
			m_PlayerTrailEffect.SetActive(enable);
	}

	public void AssignNewPower(Power power)
	{
		m_CurrentPower = power;
		if (m_bStartEngine && power.m_PowerType != PowerUpType.None && null != Stats)
			Stats.total_powers_collected++;
		if (IsHuman)
			HUDManager.Instance.PowerChanged(power.m_PowerType);
	}

	/// <summary>
	/// Fires the power held: a boost, a shield, a time freeze on the others, a punch box left
	/// behind, a portal shot ahead, or a rocket or shuriken on the nearest racer ahead.
	/// </summary>
	public void UsePower()
	{
		PowerUpType type = m_CurrentPower.m_PowerType;
		if (type == PowerUpType.None || !canControl || FinishedRace)
			return;
		m_CurrentPower = new Power();
		if (null != Stats)
			Stats.total_powers_used++;
		if (IsHuman)
		{
			HUDManager.Instance.PowerChanged(PowerUpType.None);
			HUDManager.Instance.PlayPowerTapAnim();
		}
		switch (type)
		{
		case PowerUpType.SuperRun:
			ApplySpeedBoost();
			break;
		case PowerUpType.Shield:
			ShieldActive = true;
			_ShieldHits = GameManager.Instance.m_GameMode == GameMode.Multiplayer && IsHuman && NetManager.instance.SpecialShield ? 1 : 0;
			if (null != m_ShieldEffect)
				m_ShieldEffect.SetActive(true);
			CancelInvoke("ShieldTimeOut");
			Invoke("ShieldTimeOut", m_PlayerAttributes.m_ShieldTime);
			break;
		case PowerUpType.TimeFreeze:
			NeutralizerObject sender = new NeutralizerObject { m_Player = this, m_PowerType = type };
			if (GameManager.Instance.m_GameMode == GameMode.Multiplayer)
				NetManager.instance.Neutralizer(sender);
			else
				GameManager.Instance.Neutralizer(sender);
			break;
		case PowerUpType.Trap:
			Fire("Powers/PunchBox", -150f);
			break;
		case PowerUpType.PortalGun:
			Fire("Powers/Portal", 150f);
			break;
		default:
			PlayerController target = null;
			foreach (PlayerController p in GameManager.Instance.m_InGamePlayers)
				if (null != p && p != this && !p.FinishedRace && p.transform.position.x > transform.position.x && (null == target || p.transform.position.x < target.transform.position.x))
					target = p;
			if (null != target)
				target.HitByPower(this, type);
			break;
		}
	}

	void Fire(string prefab, float offset)
	{
		GameObject go = (GameObject)Instantiate(Resources.Load(prefab), transform.position + Vector3.right * offset, Quaternion.identity);
		foreach (TrapBase trap in go.GetComponentsInChildren<TrapBase>())
		{
			trap.m_PlayerFiredThisPower = this;
			trap.m_PlayerName = m_PlayerInfo.m_sUserName;
			trap.SetSpriteForCurrentCharacter(m_PlayerInfo.m_sCharacterName);
		}
		foreach (PortalBase portal in go.GetComponentsInChildren<PortalBase>())
		{
			portal.m_PlayerFiredThisPower = this;
			portal.m_PlayerName = m_PlayerInfo.m_sUserName;
			portal.m_PlayerPosition = transform.position;
		}
	}

	void HitByPower(PlayerController shooter, PowerUpType type)
	{
		shooter.BroadcastMessage("PowerHit", type, SendMessageOptions.DontRequireReceiver);
		if (ShieldActive)
		{
			ShieldDeactivated();
			return;
		}
		Neutralize(type, m_PlayerAttributes.m_StunTime);
	}

	/// <summary>
	/// Sent by a power this racer fired when it hits someone.
	/// </summary>
	void PowerHit(PowerUpType type)
	{
		if (null != Stats)
			Stats.total_hits++;
	}

	void ShieldTimeOut()
	{
		_ShieldHits = 0;
		ShieldDeactivated();
	}

	/// <summary>
	/// A hit on the shield: a golden shield takes one more, otherwise the shield is gone.
	/// </summary>
	public void ShieldDeactivated(bool punched = false)
	{
		if (_ShieldHits > 0)
		{
			_ShieldHits--;
			return;
		}
		ShieldActive = false;
		CancelInvoke("ShieldTimeOut");
		if (null != m_ShieldEffect)
			m_ShieldEffect.SetActive(false);
	}

	/// <summary>
	/// A time freeze slows this racer for the given seconds; any other power stops it for that long.
	/// </summary>
	public void Neutralize(PowerUpType type, float time)
	{
		if (FinishedRace)
			return;
		if (null != Stats)
			Stats.total_hit_by++;
		if (type == PowerUpType.TimeFreeze)
		{
			m_bTimeFreezed = true;
			m_TimeFreezeEffect.SetActive(true);
		}
		else
		{
			m_fStunnedUntil = Time.time + time;
			AssignGameSpeed(0);
			SetState(sPlayerState.Hit, type == PowerUpType.Shuriken ? PlayerStates.ShurikenHit : PlayerStates.RocketHit);
		}
		CancelInvoke("EndNeutralize");
		Invoke("EndNeutralize", time);
	}

	void EndNeutralize()
	{
		m_bTimeFreezed = false;
		m_TimeFreezeEffect.SetActive(false);
		SetState(sPlayerState.Run, PlayerStates.Run);
	}

	public float GetPunchForce(float force)
	{
		return force * m_PlayerAttributes.m_PunchForceFactor;
	}

	/// <summary>
	/// Knocks the racer along direction with a hop; it loses its speed and regains it in a second.
	/// </summary>
	public void ApplyReaction(float force, Vector3 direction)
	{
		if (null != Stats)
			Stats.total_hit_by++;
		m_vReaction = direction * force;
		movement.verticalSpeed = force * 0.5f;
		AssignGameSpeed(0);
		GetToGivenSpeed(1);
		m_sPlayerState = sPlayerState.Hit;
	}

	public void ResetPlayerState()
	{
		m_vReaction = Vector3.zero;
		movement.verticalSpeed = 0;
		jump.count = 0;
		m_fBoostUntil = m_fStunnedUntil = 0;
		m_bTimeFreezed = false;
		m_TimeFreezeEffect.SetActive(false);
		SetState(sPlayerState.Run, PlayerStates.Run);
	}

	public void PlayerStop(bool stop)
	{
		canControl = !stop;
		if (stop)
			AssignGameSpeed(0);
		EnablePlayerTrail(false);
	}

	/// <summary>
	/// The racer has crossed the finish: it walks to its podium place.
	/// </summary>
	public void SetPodiumPosition(float x, float y, float z)
	{
		m_PodiumPosition = new Vector3(x, y, z);
		FinishedRace = m_bMoveToPodium = true;
		m_sPlayerState = sPlayerState.Finished;
		if (IsHuman)
			HUDManager.Instance.ActivatePodiumUI();
	}

	/// <summary>
	/// Places a racer that the race ended for just before the finish, to run over it.
	/// </summary>
	public void MovePlayerToFinishLine(Vector3 position)
	{
		ForcedFinishRace = canControl = true;
		controller.Move(position - transform.position);
	}

	public void ShowSpeechBubble(string message, float duration = 2f)
	{
		if (string.IsNullOrEmpty(message) || null == m_SpeechBubble)
			return;
		m_SpeechBubble.SetActive(true);
		tk2dTextMesh textMesh = m_SpeechBubble.GetComponentInChildren<tk2dTextMesh>();
		textMesh.text = message;
		textMesh.Commit();
		CancelInvoke("HideSpeechBubble");
		Invoke("HideSpeechBubble", duration);
	}

	void HideSpeechBubble()
	{
		m_SpeechBubble.SetActive(false);
	}

	public void ShowFBPic()
	{
		if (null != m_FBPic)
			m_FBPic.SetActive(!string.IsNullOrEmpty(m_PlayerInfo.m_AvatarURL));
	}

	/// <summary>
	/// A ghost that a portal passed through flickers once.
	/// </summary>
	void MakePlayerBlink()
	{
		m_Body.SetActive(false);
		Invoke("ShowBody", 0.1f);
	}

	void ShowBody()
	{
		m_Body.SetActive(true);
	}
}
