/*
 * Chooses which decoration variation a chunk shows by drawing without replacement from a pool kept
 * per chunk name, so variations rotate before they repeat. Index 0 holds about half of each pool.
 * The draw comes from Perlin noise on the chunk's x position, and Reset empties all pools.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DecorationVariationRandomizer
{
	private struct VariationsLeft
	{
		public int[] InstancesLeftPerVariation;

		public int TotalVariationsLeft;

		/// <summary>
		/// Gives each enabled variation from index 1 upward one slot, and gives index 0 one fewer
		/// slot than that count, whatever index 0's own flag says. Example: four variations with
		/// indices 1–3 enabled give [2,1,1,1], total 5.
		/// </summary>
		public VariationsLeft(DecorationVariation[] variations)
		{
			InstancesLeftPerVariation = new int[variations.Length];
			TotalVariationsLeft = 0;
			for (int i = 1; i < variations.Length; i++)
			{
				if (variations[i].IsAutomatedSelectionEnabled)
				{
					InstancesLeftPerVariation[i] = 1;
					TotalVariationsLeft++;
				}
			}
			InstancesLeftPerVariation[0] = TotalVariationsLeft - 1;
			TotalVariationsLeft += TotalVariationsLeft - 1;
		}
	}

	private static readonly Dictionary<string, VariationsLeft> chunkVariationsLeft = new Dictionary<string, VariationsLeft>();

	public const float PRIMARY_VARIATION_WEIGHT = 0.5f;

	public static void Reset()
	{
		chunkVariationsLeft.Clear();
	}

	public static int GetRandomVariationIndex(LevelChunk chunk, DecorationVariation[] variations)
	{
		if (variations.Length <= 1)
		{
			return 0;
		}
		if (!chunkVariationsLeft.TryGetValue(chunk.name, out var variationsLeft))
		{
			variationsLeft = new VariationsLeft(variations);
			chunkVariationsLeft.Add(chunk.name, variationsLeft);
		}
		if (variationsLeft.TotalVariationsLeft == 0)
		{
			variationsLeft = new VariationsLeft(variations);
		}
		float chunkNoise = Mathf.PerlinNoise(chunk.transform.position.x * 0.001f, chunk.transform.position.x * 0.0314f + Mathf.Sin(chunk.transform.position.x) * 0.515f);
		int remainingPick = Mathf.FloorToInt(chunkNoise * (float)variationsLeft.TotalVariationsLeft);
		int variationIndex = 0;
		// Walks the slot counts, subtracting each one from the pick; counts [2,1,1,1] with pick 2
		// land on index 1. If no slot matches, index 0 is used.
		for (int i = 0; i < variationsLeft.InstancesLeftPerVariation.Length; i++)
		{
			if (remainingPick < variationsLeft.InstancesLeftPerVariation[i])
			{
				variationIndex = i;
				break;
			}
			remainingPick -= variationsLeft.InstancesLeftPerVariation[i];
		}
		variationsLeft.InstancesLeftPerVariation[variationIndex]--;
		variationsLeft.TotalVariationsLeft--;
		if (variationsLeft.TotalVariationsLeft <= 0)
		{
			variationsLeft = new VariationsLeft(variations);
		}
		// Written back because the struct's total is a copy; the slot array is shared by
		// reference.
		chunkVariationsLeft[chunk.name] = variationsLeft;
		return variationIndex;
	}
}
