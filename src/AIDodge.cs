using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Trigger volume on a child of an AI runner; when a "Power" enters it, picks a dodge distance from
/// weighted odds and dodges once the power is that close ahead on x.
/// </summary>
public class AIDodge : MonoBehaviour {

	public PlayerController m_ParentAi;

	private Transform m_ThisPlayerTransform;
	private Transform m_PowerTransform;
	private bool m_bPowerDetected;

	private Decision m_Decision;
	private float m_fTargetDistance;

	private List<MinMax> m_DodgeMinMaxList;

	//	RandomGeneration
	int random;



	//	Use this for initialization
	void Start () {

		// Get the instance of player controller
		m_ParentAi = transform.parent.GetComponent<PlayerController> ();

		// populate the calculation of probability
		m_DodgeMinMaxList = GenericAiInterface.ProbabilityFunction (m_ParentAi.aiVariables.m_DodgeDecisionList);

		m_ThisPlayerTransform = m_ParentAi.transform;

		// Keeps the trigger's x and z but stretches its height to the parent's character
		// controller, so powers at any height of the runner are caught.
		Vector3 v = GetComponent<BoxCollider> ().size;

		GetComponent<BoxCollider> ().size = new Vector3(v.x, m_ParentAi.controller.height, v.z);


	}

	void Update () {

		// when power is detected
		if ( m_bPowerDetected && m_PowerTransform != null) {

			// calculate distance between parent player and power
			float fPhysicalDistance = m_ThisPlayerTransform.position.x - m_PowerTransform.position.x;

			// cath what side is power obstacle
			float fDirection = Mathf.Sign(fPhysicalDistance);

			// compare distances
			if ( !m_ParentAi.FinishedRace && fPhysicalDistance < m_fTargetDistance && fDirection == 1 ) {

				// if distance is below the target distance make a decision to dodge
				m_ParentAi.Dodge();

				// set that power is not detected anymore
				m_bPowerDetected = false;

			}

			// A negative sign means the power is already past this runner on x, so tracking stops
			// without dodging.
			if( fDirection == -1 )
				m_bPowerDetected = false;

		}
	}

	// when entered the collider
    void OnTriggerEnter (Collider collider) {

		if (enabled && collider.tag == "Power" ) {

			// Ghost runners in multiplayer never react to powers here.
			if( GameManager.Instance.m_GameMode == GameMode.Multiplayer &&  m_ParentAi.CompareTag("Ghost") )
				return;

			// generate the random number
			random = UnityEngine.Random.Range(1, m_DodgeMinMaxList[m_DodgeMinMaxList.Count - 1].max);

			// Ranges are half-open (min, max], so the upper bound of one band is never counted
			// twice; zero-width bands from zero weight are skipped. If no band matches, the
			// previous target distance is kept.
			for (int i = 0; i < m_DodgeMinMaxList.Count; i++) {

				float fMin = m_DodgeMinMaxList[i].min;
				float fMax = m_DodgeMinMaxList[i].max;

				if( random > fMin && random <= fMax && fMin != fMax ){

					m_fTargetDistance = m_DodgeMinMaxList[i].distance;
					break;

				}

			}

			// Only the most recent power is tracked; a new one replaces the old.
			m_PowerTransform = collider.transform;
			m_bPowerDetected = true;
		}

    }

}
