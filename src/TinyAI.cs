using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The brain of an AI racer. It loads the racer's AiVariables for the current level, takes one
/// decision for every decision point (platform ends, traps, power-ups) and jumps (or double jumps) at
/// the decided distance before the object; a power it holds is used now or after the wait that
/// its variables decide.
/// </summary>
[RequireComponent(typeof(PlayerController))]
public class TinyAI : MonoBehaviour
{
	PlayerController m_Player;
	List<DecisionMakingPoint> m_Points = new List<DecisionMakingPoint>();
	float m_fUsePowerAt;
	AIManager m_Manager;
	bool m_bPointsTaken;

	void Awake()
	{
		m_Player = GetComponent<PlayerController>();
		LevelInfo level = LevelManager.GetLevelInfoByLevelNumber(GameManager.Instance.m_CurrentGamePlayLevelNumber);
		m_Player.aiVariables = Util.DeSerializeFromResource<AiVariables>(AILevelManager.GetAILevelResourceNameFromLevel(level));
		GenericAiInterface.PowerDecisionList(m_Player.aiVariables.m_PowerDecisionList);
		Messenger.AddListener<DecisionMakingPoint>("AddDecisionPoint", AddDecisionPoint);
	}

	void Start()
	{
		// Only the owning client's copy decides; a remote copy follows the network.
		PhotonView view = GetComponent<PhotonView>();
		enabled = null == view || view.isMine;
	}

	void ManagerInitialized(GameObject manager)
	{
		m_Manager = manager.GetComponent<AIManager>();
	}

	/// <summary>
	/// Keeps this racer's own copy of the point with the decision it took there.
	/// </summary>
	void AddDecisionPoint(DecisionMakingPoint point)
	{
		AiVariables vars = m_Player.aiVariables;
		DecisionMakingPoint mine = new DecisionMakingPoint(point.m_GlobalPosition, point.m_AssociatedTransform, point.m_ObjectType);
		if (point.m_ObjectType == ObjectType.PlatformCheckPoint && null != vars.GAP_DECISION_LIST && null != vars.GAP_DECISION_LIST.Decisions && vars.GAP_DECISION_LIST.Decisions.Count > 0)
		{
			vars.GAP_DECISION_LIST.TakeDecision(mine);
		}
		else
		{
			List<DecisionStruct> list = point.m_ObjectType == ObjectType.PlatformCheckPoint ? vars.m_GapDecisionList
				: point.m_ObjectType == ObjectType.Obstacle ? vars.m_TrapDecisionList : vars.m_JumperDecisionList;
			List<MinMax> bands = null != list && list.Count > 0 ? GenericAiInterface.ProbabilityFunction(list) : null;
			if (null != bands && bands[bands.Count - 1].max > 0)
				GenericAiInterface.GetDecisionTargetDistance(mine, bands);
			else
				mine.m_Decision = Decision.Missed;
		}
		m_Points.Add(mine);
	}

	void Update()
	{
		if (!m_Player.m_bStartEngine || m_Player.FinishedRace)
			return;
		if (!m_bPointsTaken)
		{
			// Every point of the map has been registered once the race runs.
			m_bPointsTaken = true;
			foreach (DecisionMakingPoint point in (m_Manager ?? AIManager.instance).m_ListofDecisionMakingPoints)
				AddDecisionPoint(point);
		}
		float x = transform.position.x;
		for (int i = m_Points.Count - 1; i >= 0; i--)
		{
			DecisionMakingPoint point = m_Points[i];
			if (null == point.m_AssociatedTransform || (point.CurrentDistance = point.m_AssociatedTransform.position.x - x) < 0)
			{
				m_Points.RemoveAt(i);
			}
			else if (point.m_Decision != Decision.Missed && point.CurrentDistance <= point.TargetDistance)
			{
				m_Player.Jump();
				if (point.m_Decision == Decision.DoubleJump)
					Invoke("JumpAgain", 0.3f);
				m_Points.RemoveAt(i);
			}
		}
		if (m_Player.m_CurrentPower.m_PowerType == PowerUpType.None)
		{
			m_fUsePowerAt = 0;
		}
		else if (m_fUsePowerAt == 0)
		{
			m_fUsePowerAt = Time.time + (DecidePower(m_Player.m_CurrentPower.m_PowerType) == PowerDecision.UseNow ? 0 : m_Player.aiVariables.m_fWaitForShootTime);
		}
		else if (Time.time >= m_fUsePowerAt)
		{
			m_Player.UsePower();
			m_fUsePowerAt = 0;
		}
	}

	void JumpAgain()
	{
		m_Player.Jump();
	}

	/// <summary>
	/// Draws from the racer's weighted power decisions for this power: use it now or later.
	/// </summary>
	PowerDecision DecidePower(PowerUpType type)
	{
		PowerDecisonProbability decisions = m_Player.aiVariables.m_PowerDecisionList.Find(d => d.m_PowerType == type);
		if (null == decisions || decisions.m_PowerList.Count == 0)
			return PowerDecision.UseLater;
		int number = Random.Range(1, decisions.m_PowerList[decisions.m_PowerList.Count - 1].m_fMax + 1);
		Power power = decisions.m_PowerList.Find(p => number > p.m_fMin && number <= p.m_fMax);
		return null == power ? PowerDecision.UseLater : power.m_PowerDec;
	}
}
