/*
 * Turns weighted decision and power lists into consecutive integer bands, draws a random value
 * against them and looks up the distance tied to a decision. Each band is a tenth of its weight,
 * rounded, and starts where the previous band ended, so the last max bounds the draw.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public static class GenericAiInterface {

	public const int m_iRandomSeed = 1;

	public static List<MinMax> ProbabilityFunction( List<DecisionStruct> listOfDecision ){

		List<MinMax> listOfMinMax = new List<MinMax> ();
		
		int max = 0;
		
		for( int i = 0; i < listOfDecision.Count; i++ ){

			// The expression (float)100 / 10 * w / 100 equals w / 10. Weights 30, 50 and 20 give
			// bands 0 to 3, 3 to 8 and 8 to 10, and a weight below 5 gives an empty band that is
			// never drawn.
			int range = (max + Mathf.RoundToInt ((float)100 / 10 * listOfDecision [i].waitage / 100f));
			
			listOfMinMax.Add( new MinMax( listOfDecision[i].decision, max, range, listOfDecision[i].distance ) );

			max = range;

		}//	For
		
		return listOfMinMax;

	}

	public static List<MinMax> ProbabilityFunction(List<DecisionStruct> listOfDecision, List<DecisionStruct> addUpList){

		List<MinMax> listOfMinMax = new List<MinMax> ();
		
		int max = 0;
		
		for( int i = 0; i < listOfDecision.Count; i++ ){

			float f = listOfDecision [i].waitage;

			// Extra weights pair with decisions by position, not by decision; entries past the end
			// of addUpList use their own weight alone.
			if (i < addUpList.Count) {
				
				f = f + addUpList [i].waitage ;
				
			}

			int range = (max + Mathf.RoundToInt ((float)100 / 10 * f / 100f));
			
			listOfMinMax.Add( new MinMax( listOfDecision[i].decision, max, range, listOfDecision[i].distance ) );

			max = range;
			
		}//	For
		
		return listOfMinMax;
		
	}

	/// <summary>
	/// Returns the input list sorted by decision; duplicate decisions throw from the sorted list before
	/// sorting.
	/// </summary>
	public static List<DecisionStruct> GetSortedDecisionList( List<DecisionStruct> decisionList ){

		SortedList<Decision, float> sortedList = new SortedList<Decision, float> ();

		if (decisionList.Count > 0) {

			for (int i = 0; i < decisionList.Count; i++) {

				sortedList.Add (decisionList [i].decision, decisionList [i].waitage);

			}

		}

		// Sorts the caller's list in place by the enum's underlying value and returns that same
		// instance.
		decisionList.Sort ((a, b) => Comparer<Decision>.Default.Compare (a.decision, b.decision));

		return decisionList;

	}

	public static float CalculateTotalWaitage( List<DecisionStruct> listOfDecision ){

		float total = 0;

		if (listOfDecision.Count > 0) {
			
			for (int i = 0; i < listOfDecision.Count; i++) {

				total = total + listOfDecision [i].waitage;

			}

		}

		return total;

	}

	public static Decision GetDecision( List<MinMax> minmaxList ){

		// The draw runs from 1 to the last max inclusive, so every value falls in a band.
		int max = minmaxList [minmaxList.Count - 1].max + 1;

		System.Random random = new System.Random (DateTime.Now.Millisecond);

		// The upper bound of Next is exclusive. When every band is empty, the last max is 0, the
		// draw is 1 and no band matches, so the result is Missed.
		int value = random.Next (1, max);

		foreach( MinMax item in minmaxList ){
	
			if( value > item.min && value <= item.max && item.min != item.max ){

				return item.decision;

			}

		}

		return Decision.Missed;
		
	}

	//	Get the targetDistance
	public static float GetTargetDistance( Decision dec, List<MinMax> minmaxList ){

		foreach( MinMax item in minmaxList ){
			
			// The first band with this decision supplies the distance; Missed gives 0 unless the
			// list contains it.
			if( item.decision == dec ){

				return item.distance;

			}
			
		}

		return 0;
		
	}

	public static DecisionMakingPoint GetDecisionTargetDistance( DecisionMakingPoint dec, List<MinMax> minmaxList ){

		// Updates the passed point in place and returns the same object.
		dec.m_Decision = GetDecision( minmaxList );

		dec.m_TargetDistance = GetTargetDistance( dec.m_Decision, minmaxList );
		
		return dec;
		
	}
	//	POWER FUNCTIONS

	public static void PowerUpCollectionList( List<Power> listOfPowers ){

		int max = 0;

		for( int i = 0; i < listOfPowers.Count; i++ ){

			int range = (max + Mathf.RoundToInt ((float)100 / 10 * listOfPowers [i].m_fWaitage / 100));

			listOfPowers[i].m_fMin = max;
			listOfPowers[i].m_fMax = range;

			max = range;

		}//	For

	}//Power Collect

	public static void PowerDecisionList( List<PowerDecisonProbability> listOfPowerProb ){

		for( int i = 0; i < listOfPowerProb.Count; i++ ){

			// Banding restarts at 0 for each PowerDecisonProbability, so each one's powers form
			// their own set of ranges.
			int max = 0;

			PowerDecisonProbability powerDecison = listOfPowerProb [i];

			for( int j = 0; j < powerDecison.m_PowerList.Count; j++ ){

				int range = (max + Mathf.RoundToInt ((float)100 / 10 * powerDecison.m_PowerList [j].m_fWaitage / 100));

				powerDecison.m_PowerList [j].m_fMin = max;
				powerDecison.m_PowerList [j].m_fMax = range;

				max = range;
				
			}//	For

		}//	For

	}//	PowerDecisionList

}
