using System;

// Tables of the hidden-resource decoder. The decoder is not part of this source (see README): every member throws.
internal static class DeflateTables
{
	internal static HuffmanTrees jf => throw NotIncluded();

	internal static int[] jg => throw NotIncluded();

	internal static int[] jj => throw NotIncluded();

	internal static int[] jk => throw NotIncluded();

	internal static HuffmanTrees jl(HuffmanTable[] literalTable, HuffmanTable[] distanceTable) => throw NotIncluded();

	internal static void jl(int symbol, out int baseLength, out int extraBits) => throw NotIncluded();

	internal static HuffmanTable[] jl(int[] codeLengths) => throw NotIncluded();

	internal static void jl(HuffmanTable[] table) => throw NotIncluded();

	internal static HuffmanNode ly(HuffmanTable[] table) => throw NotIncluded();

	private static NotSupportedException NotIncluded() => new NotSupportedException("Hidden resources are not decoded in this build.");
}

internal struct HuffmanTable
{
	internal int jx;
}
