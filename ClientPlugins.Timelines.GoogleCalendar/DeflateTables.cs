using System;

// Tables of the hidden-resource decoder. The decoder is not part of this source (see README): every member throws.
internal static class DeflateTables
{
	internal static HuffmanTrees FixedTrees => throw NotIncluded();

	internal static int[] CodeLengthOrder => throw NotIncluded();

	internal static int[] DistanceBases => throw NotIncluded();

	internal static int[] DistanceExtraBits => throw NotIncluded();

	internal static HuffmanTrees BuildTrees(HuffmanTable[] literalTable, HuffmanTable[] distanceTable) => throw NotIncluded();

	internal static void GetLengthBase(int symbol, out int baseLength, out int extraBits) => throw NotIncluded();

	internal static HuffmanTable[] BuildTable(int[] codeLengths) => throw NotIncluded();

	internal static void AssignCodes(HuffmanTable[] table) => throw NotIncluded();

	internal static HuffmanNode BuildTree(HuffmanTable[] table) => throw NotIncluded();

	private static NotSupportedException NotIncluded() => new NotSupportedException("Hidden resources are not decoded in this build.");
}

internal struct HuffmanTable
{
	internal int CodeLength;
}
