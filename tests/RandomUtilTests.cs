/*
 * Samples the random helpers thousands of times: draws must stay in their half-open ranges,
 * sampled means and shares must land near expected values, and the collection helpers must handle
 * empty, single and weighted cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The engine is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RandomUtilTests
{
	/// <summary>
	/// Enough draws for every value of a three-way draw to appear and for sampled averages to
	/// settle within the tolerances below.
	/// </summary>
	const int Draws = 4000;

	[Fact]
	public void DrawsStayInTheirRanges()
	{
		for (int i = 0; i < Draws; i++)
		{
			Assert.InRange(RandomUtil.NextDouble(), 0.0, 0.9999999);
			Assert.InRange(RandomUtil.Next(3), 0, 2);
			Assert.InRange(RandomUtil.Next(-2, 2), -2, 1);
			float f = RandomUtil.Next(2f, 4f), r = RandomUtil.Range(-1f, 1f);
			Assert.True(f >= 2f && f < 4f && r >= -1f && r < 1f);
		}
		// Beyond staying in range, 4000 draws of Next(3) must hit each of 0, 1 and 2 at least
		// once.
		Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(0, Draws).Select(_ => RandomUtil.Next(3)).Distinct().OrderBy(x => x));
	}

	[Fact]
	public void RangeNormalizedSkewsTowardTheMinimum()
	{
		double mean = Enumerable.Range(0, Draws).Average(_ => RandomUtil.RangeNormalized(0f, 10f));
		// A uniform draw over 0..10 would average 5, so a mean between 2 and 3 shows the draws
		// bunch toward the minimum.
		Assert.InRange(mean, 2.0, 3.0);
	}

	[Fact]
	public void RandomValueOfEmptyOneAndMany()
	{
		Assert.Null(new List<string>().RandomValue());
		// An empty collection yields the element type's default: null for strings above, 0 for
		// ints here.
		Assert.Equal(0, new int[0].RandomValue());
		Assert.Equal("a", new List<string> { "a" }.RandomValue());
		var items = new[] { 1, 2, 3 };
		Assert.Equal(items, Enumerable.Range(0, Draws).Select(_ => items.RandomValue()).Distinct().OrderBy(x => x));
		Assert.Equal(items, Enumerable.Range(0, Draws).Select(_ => items.ToList().RandomValue()).Distinct().OrderBy(x => x));
	}

	[Fact]
	public void WeightedRandomValueFollowsTheWeights()
	{
		var list = new List<string> { "a", "b" };
		Assert.All(Enumerable.Range(0, 100), _ => Assert.Equal("b", list.RandomValue(new[] { 0f, 1f })));
		Assert.All(Enumerable.Range(0, 100), _ => Assert.Equal("a", list.ToArray().RandomValue(new[] { -1f, 0f })));
		// Weights 1 and 3 give "b" a 3/4 share, so 0.75 plus or minus 0.05 is accepted over 4000
		// draws.
		double share = Enumerable.Range(0, Draws).Count(_ => list.RandomValue(new[] { 1f, 3f }) == "b") / (double)Draws;
		Assert.InRange(share, 0.7, 0.8);
		share = Enumerable.Range(0, Draws).Count(_ => list.ToArray().RandomValue(new[] { 1f, 3f }) == "b") / (double)Draws;
		Assert.InRange(share, 0.7, 0.8);
	}

	[Fact]
	public void WeightsMustMatchFromTwoItemsOn()
	{
		// Assert.Throws matches the exact type, so a count mismatch must throw System.Exception
		// itself, not a subclass.
		Assert.Throws<Exception>(() => new List<int> { 1, 2 }.RandomValue(new[] { 1f }));
		Assert.Throws<Exception>(() => new[] { 1, 2 }.RandomValue(new[] { 1f, 2f, 3f }));
		Assert.Equal(7, new List<int> { 7 }.RandomValue(new float[0]));
		Assert.Equal(7, new[] { 7 }.RandomValue(new float[0]));
	}

	[Fact]
	public void RemoveRandomTakesExactlyOne()
	{
		Assert.False(new List<int>().RemoveRandom());
		var list = new List<int> { 1, 2, 3 };
		Assert.True(list.RemoveRandom());
		Assert.Equal(2, list.Count);
		Assert.True(list.RemoveRandom() && list.RemoveRandom());
		Assert.Empty(list);
	}
}
