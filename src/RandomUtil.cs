using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A static class of random util methods.
/// </summary>
public static class RandomUtil
{
	/// <summary>
	/// One shared generator for every call, because System.Random instances created close together
	/// seed from the clock and can repeat the same sequence.
	/// </summary>
	private static readonly System.Random random = new System.Random();


	/// <summary>
	/// Generates a random number that is at least 0.0 and less than 1.0.
	/// </summary>
	public static double NextDouble()
	{
		return random.NextDouble();
	}

	/// <summary>
	/// Generates a random number from 0 up to, but not including, a specified value.
	/// </summary>
	public static int Next(int maxValue)
	{
		return random.Next(maxValue);
	}

	/// <summary>
	/// Generates a random number from the minimum up to, but not including, the maximum.
	/// </summary>
	public static int Next(int minValue, int maxValue)
	{
		return random.Next(minValue, maxValue);
	}

	/// <summary>
	/// Generates a random number from the minimum up to, but not including, the maximum.
	/// </summary>
	public static float Next(float minValue, float maxValue)
	{
		// Scales a value in [0,1) onto the range; for example min 2, max 4 and a draw of 0.25 give
		// 2.5.
		return (float)(minValue + random.NextDouble() * (maxValue - minValue));
	}

	/// <summary>
	/// Generates a random number from the minimum up to, but not including, the maximum.
	/// </summary>
	public static float Range(float min, float max)
	{
		return (float)random.NextDouble() * (max - min) + min;
	}

	/// <summary>
	/// Returns a random value that skews toward the minimum.
	/// </summary>
	public static float RangeNormalized(float min, float max)
	{
		// The product of two uniform draws averages 0.25, so min 0 and max 10 give results
		// averaging about 2.5.
		return (float)(RandomUtil.NextDouble() * RandomUtil.NextDouble()) * (max - min) + min;
	}

	/// <summary>
	/// Returns a random item from the list.
	/// </summary>
	public static T RandomValue<T>(this List<T> list)
	{
		// An empty list returns default(T), so callers cannot tell it apart from a stored null or
		// zero.
		if (list.Count == 0) return default(T);
		return list.Count == 1 ? list[0] : list[RandomUtil.Next(list.Count)];
	}

	/// <summary>
	/// Returns an object from the list, weighted by the given weight array.
	/// </summary>
	public static T RandomValue<T>(this List<T> list, float[] weights)
	{
		if (list.Count == 0) return default(T);
		if (list.Count == 1) return list[0];
		// A one-item list returns before this check, so mismatched weights are only caught for two
		// or more items.
		if (list.Count != weights.Length) throw new System.Exception("Mismatched count and length.");

		int index = 0;

		// Keep track of our sum.
		float sum = 0f;

		// This takes one pass over the weights; for weights {1, 3}, index 1 ends up chosen with
		// probability 3/4.
		for ( int i = 0, len = UnityEngine.Mathf.Min(list.Count, weights.Length); i < len; ++i )
		{
			// Get our weight for the current index.
			float wrigth = weights[i];

			// We ignore all sub-zero values.
			if (wrigth > 0f)
			{
				// Add to our sum.
				sum += wrigth;

				// Switch to the current index with probability 'weight' / 'running-sum',
				// which gives each index an overall probability of 'weight' / 'sum-all-weights'.
				if (wrigth >= sum * (float)RandomUtil.NextDouble() )
				{
					index = i;
				}
			}
		}

		// If no weight is above zero, index stays 0 and the first item is returned.
		return list[index];
	}

	/// <summary>
	/// Returns a random item from the array.
	/// </summary>
	public static T RandomValue<T>(this T[] array)
	{
		if (array.Length == 0) return default(T);
		return array.Length == 1 ? array[0] : array[RandomUtil.Next(array.Length)];
	}

	/// <summary>
	/// Returns an object from the array, weighted by the given weight array.
	/// </summary>
	public static T RandomValue<T>(this T[] array, float[] weights)
	{
		if (array.Length == 0) return default(T);
		if (array.Length == 1) return array[0];
		// Same rules as the list version: one item skips the length check, and non-positive
		// weights fall back to index 0.
		if (array.Length != weights.Length) throw new System.Exception("Mismatched lengths.");

		int index = 0;

		// Keep track of our sum.
		float sum = 0f;

		for (int i = 0, len = UnityEngine.Mathf.Min(array.Length, weights.Length); i < len; ++i)
		{
			// Get our weight for the current index.
			float weight = weights[i];

			// We ignore all sub-zero values.
			if (weight > 0f)
			{
				// Add to our sum.
				sum += weight;

				// Switch to the current index with probability 'weight' / 'running-sum',
				// which gives each index an overall probability of 'weight' / 'sum-all-weights'.
				if (weight >= sum * (float)RandomUtil.NextDouble())
				{
					index = i;
				}
			}
		}

		return array[index];
	}

	/// <summary>
	/// Removes a random item from the list and returns true/false if it succeeded.
	/// </summary>
	public static bool RemoveRandom<T>(this List<T> list)
	{
		// Returns false only for an empty list; otherwise exactly one item is removed.
		if (list.Count == 0) return false;

		if (list.Count == 1)
		{
			list.Clear();
		}
		else
		{
			list.RemoveAt(RandomUtil.Next(list.Count));
		}

		return true;
	}
}
