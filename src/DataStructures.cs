using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

// Struct to hold decisionmaking and probability
[System.Serializable]
public class DecisionStruct {
    
	
	
	[XmlElement("Decision")]
	public Decision decision;

	[XmlElement("Waitage")]
	public float waitage;

	[XmlElement("Distance")]
	public float distance;

	public DecisionStruct() {}
	
	public DecisionStruct(Decision dec, float fwaitage, float fdistance) {
		decision = dec;
		waitage = fwaitage;
		distance = fdistance;
	}


}//	DecisionStruct


//	Holds the min max range of a decision

[System.Serializable]
public class MinMax {
	
	/// <summary>
	/// Decision owning the band (min, max]; min equals max means zero weight and never matches.
	/// </summary>
	public Decision decision;
	public int min;
	public int max;
	public float distance;
	
	/// <summary>
	/// Bands are cumulative, so each min equals the previous entry's max.
	/// </summary>
	public MinMax(Decision localDecision, int localMin, int localMax, float targetDistance){
		decision = localDecision;
		min = localMin;
		max = localMax;
		distance = targetDistance;
	}


}

//---------------------------------------------------------------------------------------------------------------
//---------------------------------------------------------------------------------------------------------------
//	The main decision maker

[System.Serializable]
public class DecisionMakingPoint {

	public Vector3 m_GlobalPosition;

	public Transform m_AssociatedTransform;

	public ObjectType m_ObjectType;

	public Decision m_Decision;
	
	public float m_CurrentDistance;
	public float m_TargetDistance;

	public DecisionMakingPoint( Vector3 point, Transform objectTransform, ObjectType type) {
		m_GlobalPosition = point;
		m_ObjectType = type;
		m_AssociatedTransform = objectTransform;
	}

	public float CurrentDistance {
		get {
		return m_CurrentDistance;
		}
		set {
			m_CurrentDistance = value;
		}
	}
	
	
	public float TargetDistance {
		get {
			return m_TargetDistance;
		}
		set {
			m_TargetDistance = value;
		}
	}

	
}//	DecisionMakingPoint

//---------------------------------------------------------------------------------------------------------------
//---------------------------------------------------------------------------------------------------------------

//	Class to hold AI variables and set distance based power use conditions
[System.Serializable]
public class AiVariables {
	
	/// <summary>
	/// Loaded via XmlSerializer using these element names; renaming one breaks existing data files.
	/// </summary>
	[XmlElement("DoubleJump")]
	public bool m_bDoubleJump; // double jump
	
	
	[XmlElement("FlyMode")]
	public bool m_bFlyMode; // fly mode

	[XmlElement("Dodging")]
	public bool m_bDodging; // dodging

	[XmlElement("DodgingWaitage")]
	public float m_fDodgingWaitage;

	[XmlElement("BestPowerComboPercentage")]
	public float m_fBestPowerComboPercentage;

	[XmlElement("WaitForShootTime")]
	public float m_fWaitForShootTime;
	
	
	
	// jump counter
	// for jump timing
	[XmlElement("StartJumpCounter")]
	public bool m_bStartJumpCounter;

	[XmlElement("JumpTimer")]
	public float m_fJumpTimer;


	[XmlElement("StartJumpTime")]
	public float m_fStartJumpTime;
	
	
	
	
	//Raycast Properties
	[XmlIgnore]
	public RaycastHit m_ForwardHit; // get the forward hit value


	[XmlIgnore]
	public RaycastHit m_BackwardHit; // get the backward hit value

	[XmlIgnore]
	public RaycastHit m_DownwardHit; // downward hit

	
	// percentages
	[XmlElement("ForwardRaycastDistance")]
	public float m_fForwardRaycastDistance; // forward raycast distane

	[XmlElement("BackwardRaycastDistance")]
	public float m_fBackwardRaycastDistance; // backward raycat distance
	
	
	// jump counter
	[XmlElement("JumpCounter")]
	public int m_iJumpCounter;
	
	
	// closest platform
	[XmlIgnore]
	public Transform m_ClosestPlatform;

	[XmlIgnore]
	public Vector3 m_SpawnPoint;


	[XmlElement("AiCoopMode")]
	public bool m_AiCoopMode; // coop mode enbaled or not

	[XmlElement("WasTimeFreezed")]
	public bool m_bWasTimeFreezed; // was time freezed in the inner lists

	[XmlElement("HasTimeFreezed")]
	public bool m_bHasTimeFreezed; // were we time freezed


	[XmlElement("SuperRun_Fatified")]
	public float m_fSuperRun_Fatified; // should the ai use super run

	[XmlElement("SuperRun_NonFatified")]
	public float m_fSuperRun_NonFatified; // non fatification of ai

	[XmlElement("TrapJunctionUsePercentage")]
	public float m_fTrapJunctionUsePercentage;

	[XmlElement("TrapShootImmediatePercentage")]
	public float m_fTrapShootImmediatePercentage;

	[XmlElement("ShieldUsePercentage")]
	public float m_fShieldUsePercentage;

	[XmlElement("PowerUsed")]
	public bool m_bPowerUsed;

	// ---------------------LISTS---------------------


	// Power Decision List
	[XmlArray("PowerDecisionList")]
	public List<PowerDecisonProbability> m_PowerDecisionList;

	[XmlArray("GapDecisionList")]
	public List<DecisionStruct> m_GapDecisionList;

	[XmlArray("JumperDecisionList")]
	public List<DecisionStruct> m_JumperDecisionList;

	[XmlArray("TrapDecisionList")]
	public List<DecisionStruct> m_TrapDecisionList;

	/// <summary>
	/// Read by AIDodge at Start to build its dodge distance bands.
	/// </summary>
	[XmlArray("DodgeDecisionList")]
	public List<DecisionStruct> m_DodgeDecisionList;


	//	NEW DECISION MAKING PROCESS
	public DecisionManager GAP_DECISION_LIST;

	
}
