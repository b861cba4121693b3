internal sealed class HuffmanTrees
{
	internal HuffmanNode LiteralTree;

	internal HuffmanNode DistanceTree;
}
