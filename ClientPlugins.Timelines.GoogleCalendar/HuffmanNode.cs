internal sealed class HuffmanNode
{
	internal bool IsLeaf;

	internal ushort Value;

	internal HuffmanNode ZeroChild;

	internal HuffmanNode OneChild;
}
