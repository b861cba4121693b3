using System;
using System.IO;

internal sealed class Deflate
{
	public static void CopyStream(Stream input, Stream output)
	{
		byte[] buffer = new byte[81920];
		Inflater inflater = new Inflater(input);
		while (true)
		{
			int read = inflater.Read(buffer, 0, buffer.Length);
			if (read <= 0)
			{
				break;
			}
			output.Write(buffer, 0, read);
		}
	}

	public sealed class Inflater
	{
		private BitReader reader;

		private SlidingWindow window = new SlidingWindow(32769);

		private int blockType = -1;

		private int matchDistance = -1;

		private bool isLastBlock;

		private HuffmanTrees trees;

		private int storedRemaining;

		private long blockStart;

		private long blockEnd;

		private bool endOfStream;

		private int matchRemaining;

		private bool blockDone;

		public Inflater(Stream input)
		{
			reader = new BitReader(input);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0 || endOfStream)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				while (blockType < 0 && !endOfStream)
				{
					endOfStream = !ReadBlockHeader();
				}
				if (endOfStream)
				{
					break;
				}
				int read = ReadBlock(buffer, offset + total, count - total);
				if (read > 0)
				{
					total += read;
				}
				else
				{
					blockType = -1;
				}
			}
			return total;
		}

		private bool ReadBlockHeader()
		{
			if (isLastBlock)
			{
				return false;
			}
			blockStart = reader.BitPosition;
			isLastBlock = reader.ReadBits(1) > 0;
			blockType = reader.ReadBits(4);
			if (blockType == 5)
			{
				reader.AlignToByte();
				storedRemaining = reader.ReadBits(16) ^ 4632;
				trees = null;
				blockDone = true;
			}
			else if (blockType == 8)
			{
				storedRemaining = 0;
				trees = DeflateTables.FixedTrees;
				blockDone = false;
			}
			else if (blockType == 4)
			{
				HuffmanTable[] literalTable;
				HuffmanTable[] distanceTable;
				ReadDynamicTables(reader, out literalTable, out distanceTable);
				storedRemaining = 0;
				trees = DeflateTables.BuildTrees(literalTable, distanceTable);
				blockDone = false;
			}
			blockEnd = reader.BitPosition;
			return true;
		}

		private int ReadBlock(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (blockType == 5)
			{
				if (storedRemaining > 0)
				{
					int chunk = Math.Min(count, storedRemaining);
					reader.ReadBytes(buffer, offset, chunk);
					window.WriteBytes(buffer, offset, chunk);
					storedRemaining -= chunk;
					count -= chunk;
					offset += chunk;
				}
			}
			else if (!blockDone)
			{
				if (matchRemaining > 0)
				{
					CopyMatch(buffer, ref offset, ref count);
				}
				while (count > 0)
				{
					int symbol = DecodeSymbol(reader, trees.LiteralTree);
					blockDone = (symbol == 256);
					if (blockDone)
					{
						break;
					}
					if (symbol < 256)
					{
						buffer[offset++] = (byte)symbol;
						window.WriteByte((byte)symbol);
						count--;
						continue;
					}
					if (symbol <= 285)
					{
						int length = DecodeLength(reader, symbol);
						int distance = DecodeDistance(reader, trees.DistanceTree);
						matchDistance = distance;
						matchRemaining = length;
						CopyMatch(buffer, ref offset, ref count);
					}
				}
			}
			blockEnd = reader.BitPosition;
			return offset - start;
		}

		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int toCopy = Math.Min(matchRemaining, count);
			matchRemaining -= toCopy;
			count -= toCopy;
			byte[] chunk = window.ReadFromWindow(matchDistance, Math.Min(toCopy, matchDistance));
			while (toCopy > chunk.Length)
			{
				Array.Copy(chunk, 0, buffer, offset, chunk.Length);
				offset += chunk.Length;
				toCopy -= chunk.Length;
				window.WriteBytes(chunk, 0, chunk.Length);
			}
			Array.Copy(chunk, 0, buffer, offset, toCopy);
			offset += toCopy;
			window.WriteBytes(chunk, 0, toCopy);
		}

		public bool Skip(int count)
		{
			byte[] array = new byte[1024];
			while (true)
			{
				if (count > 0)
				{
					int num = Read(array, 0, Math.Min(1024, count));
					if (num <= 0)
					{
						break;
					}
					count -= num;
					continue;
				}
				return count <= 0;
			}
			return false;
		}

		public void Finish()
		{
			byte[] array = new byte[1024];
			while (Read(array, 0, 1024) > 0)
			{
			}
		}

		private static int DecodeSymbol(BitReader reader, HuffmanNode node)
		{
			while (node != null && !node.IsLeaf)
			{
				node = (reader.ReadBits(1) > 0) ? node.OneChild : node.ZeroChild;
			}
			return node.Value;
		}

		private static int DecodeLength(BitReader reader, int symbol)
		{
			int baseLength;
			int extraBits;
			DeflateTables.GetLengthBase(symbol, out baseLength, out extraBits);
			if (extraBits > 0)
			{
				return baseLength + reader.ReadBits(extraBits);
			}
			return baseLength;
		}

		private static int DecodeDistance(BitReader reader, HuffmanNode tree)
		{
			int code = DecodeSymbol(reader, tree);
			int baseDistance = DeflateTables.DistanceBases[code];
			int extraBits = DeflateTables.DistanceExtraBits[code];
			if (extraBits <= 0)
			{
				return baseDistance;
			}
			int extra = reader.ReadBits(extraBits);
			return baseDistance + extra;
		}

		private void ReadDynamicTables(BitReader reader, out HuffmanTable[] literalTable, out HuffmanTable[] distanceTable)
		{
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			int[] order = DeflateTables.CodeLengthOrder;
			int[] codeLengths = new int[19];
			for (int i = 0; i < codeLengthCount; i++)
			{
				codeLengths[order[i]] = reader.ReadBits(3);
			}
			HuffmanNode codeTree = DeflateTables.BuildTree(DeflateTables.BuildTable(codeLengths));
			int[] lengths = ReadCodeLengths(reader, codeTree, literalCount + distanceCount);
			literalTable = new HuffmanTable[literalCount];
			for (int j = 0; j < literalCount; j++)
			{
				literalTable[j].CodeLength = lengths[j];
			}
			DeflateTables.AssignCodes(literalTable);
			distanceTable = new HuffmanTable[distanceCount];
			for (int k = 0; k < distanceCount; k++)
			{
				distanceTable[k].CodeLength = lengths[k + literalCount];
			}
			DeflateTables.AssignCodes(distanceTable);
		}

		private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
		{
			int[] lengths = new int[count];
			for (int i = 0; i < count; i++)
			{
				int symbol = DecodeSymbol(reader, tree);
				if (symbol < 16)
				{
					lengths[i] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = reader.ReadBits(2) + 3;
					for (int j = 0; j < repeat; j++)
					{
						lengths[i + j] = lengths[i - 1];
					}
					i += repeat - 1;
				}
				else if (symbol == 17)
				{
					int zeros = reader.ReadBits(3) + 3;
					i += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = reader.ReadBits(7) + 11;
					i += zeros - 1;
				}
			}
			return lengths;
		}
	}

	private sealed class BitReader
	{
		private uint bitBuffer;

		private int bitOffset;

		private int bitCount;

		private Stream stream;

		internal long BitPosition;

		internal BitReader(Stream input)
		{
			stream = input;
		}

		internal int ReadBits(int count)
		{
			BitPosition += count;
			for (int needed = count - (bitCount - bitOffset); needed > 0; needed -= 8)
			{
				bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
				bitCount += 8;
			}
			int result = (int)(bitBuffer >> bitOffset) & ((1 << count) - 1);
			bitOffset += count;
			if (bitCount == bitOffset)
			{
				bitCount = (bitOffset = 0);
				bitBuffer = 0u;
				return result;
			}
			if (bitOffset >= 8)
			{
				bitBuffer >>= bitOffset;
				bitCount -= bitOffset;
				bitOffset = 0;
			}
			return result;
		}

		internal void AlignToByte()
		{
			if (bitCount != bitOffset)
			{
				BitPosition += bitCount - bitOffset;
			}
			bitCount = (bitOffset = 0);
			bitBuffer = 0u;
		}

		internal void ReadBytes(byte[] buffer, int offset, int count)
		{
			int read = stream.Read(buffer, offset, count);
			BitPosition += read << 3;
		}
	}

	private sealed class SlidingWindow
	{
		private byte[] buffer;

		private int position;

		internal int WindowSize;

		internal long TotalWritten;

		internal SlidingWindow(int size)
		{
			WindowSize = size;
			buffer = new byte[size];
		}

		internal void WriteByte(byte value)
		{
			buffer[position++] = value;
			if (position >= WindowSize)
			{
				position = 0;
			}
			TotalWritten++;
		}

		internal void WriteBytes(byte[] data, int offset, int count)
		{
			TotalWritten += count;
			if (count >= WindowSize)
			{
				Array.Copy(data, offset + count - WindowSize, buffer, 0, WindowSize);
				position = 0;
				return;
			}
			if (position + count > WindowSize)
			{
				int first = WindowSize - position;
				int rest = position + count - WindowSize;
				Array.Copy(data, offset, buffer, position, first);
				Array.Copy(data, offset + first, buffer, 0, rest);
				position = rest;
				return;
			}
			Array.Copy(data, offset, buffer, position, count);
			position += count;
			if (position == WindowSize)
			{
				position = 0;
			}
		}

		internal byte[] ReadFromWindow(int distance, int length)
		{
			byte[] array = new byte[length];
			if (position >= distance)
			{
				Array.Copy(buffer, position - distance, array, 0, length);
			}
			else
			{
				int num = distance - position;
				if (num < length)
				{
					Array.Copy(buffer, WindowSize - num, array, 0, num);
					Array.Copy(buffer, 0, array, num, length - num);
				}
				else
				{
					Array.Copy(buffer, WindowSize - num, array, 0, length);
				}
			}
			return array;
		}
	}
}
