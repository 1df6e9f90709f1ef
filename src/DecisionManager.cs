/*
 * Holds a weighted decision list and uses its own System.Random to pick one entry per
 * DecisionMakingPoint. It writes the chosen decision and that decision's distance into the point.
 */
using System;
using System.Collections.Generic;

public class DecisionManager
{
	Random _Random;
	
	public List<DecisionStruct> Decisions;
	
	public DecisionManager()
	{
		_Random = new Random();
	}
	
	public DecisionManager(List<DecisionStruct> decisionsList) : this()
	{
		Decisions = decisionsList;
	}
	
	int TotalWeightage
	{
		get
		{
			int Total = 0;
			foreach (DecisionStruct Item in Decisions)
			{
				// Weights are truncated to int, so 2.9 counts as 2 and weights below 1 add
				// nothing.
				Total += (int)Item.waitage;
			}
			return Total;
		}
	}


	public void TakeDecision( DecisionMakingPoint dmp )
	{
		// Draws 0 to total minus one. Example: weights 3, 5 give values 0..7; 0..2 pick the first,
		// 3..7 the second.
		dmp.m_Decision = GetDecision(_Random.Next(TotalWeightage));
		dmp.m_TargetDistance = GetDistance (dmp.m_Decision);
	}

	private Decision GetDecision(int value)
	{
		if (Decisions.Count > 0) {

			int ListTraverser = 0;
			int weightage = (int)Decisions [ListTraverser].waitage;

			while( ListTraverser < Decisions.Count ) {
				if (value < weightage)
					return Decisions [ListTraverser].decision;
				
				ListTraverser++;
				weightage += (int)Decisions [ListTraverser].waitage;
			}

		}

		return Decision.Missed;

	}

	private float GetDistance(Decision decision)
	{
		
		foreach (DecisionStruct Item in Decisions)
		{

			// The first matching entry's distance is used; a decision not in the list gives 0.
			if (Item.decision == decision)

				return Item.distance;
				
		}
		
		return 0f;
		
	}

}
