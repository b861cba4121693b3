/*
 * Supplies numbers and arrays stored in masked binary form. The typed getters index four arrays
 * that NumericTable fills once from a manifest resource whose name GetResourceName rebuilds. That
 * resource and the bytes given to Deserialize both pass through StreamHelper.Unwrap before
 * reading.
 */
using System;
using System.IO;
using System.Reflection;

internal class ResourceData
{
	public static int GetInt32(int index)
	{
		// The first getter call runs NumericTable's static constructor and loads every table; a
		// table whose stored count was not positive stays null and throws when indexed.
		return ResourceData.NumericTable.Instance.Int32Values[index];
	}

	public static long GetInt64(int index)
	{
		return ResourceData.NumericTable.Instance.Int64Values[index];
	}

	public static float GetSingle(int index)
	{
		return ResourceData.NumericTable.Instance.SingleValues[index];
	}

	public static double GetDouble(int index)
	{
		return ResourceData.NumericTable.Instance.DoubleValues[index];
	}

	public static Array Deserialize(byte[] data)
	{
		Stream stream = StreamHelper.Unwrap(new MemoryStream(data));
		Array array;
		try
		{
			array = ResourceData.NumericTable.ReadArray(stream);
		}
		finally
		{
			if (stream != null)
			{
				stream.Dispose();
			}
		}
		return array;
	}

	public static string GetResourceName()
	{
		char[] array = "\u0001+&?".ToCharArray();
		int num = array.Length;
		while (--num >= 0)
		{
			// XORs each character with 'r' in place, from last to first.
			array[num] = (char)(array[num] ^ 'r');
		}
		return new string(array);
	}

	private sealed class NumericTable
	{
		private static readonly ResourceData.ResourceNameProvider nameProvider;
		public static readonly ResourceData.NumericTable Instance;
		internal int[] Int32Values;
		internal long[] Int64Values;
		internal float[] SingleValues;
		internal double[] DoubleValues;

		static NumericTable()
		{
			// nameProvider must be set before Instance is built, because the constructor calls it.
			ResourceData.NumericTable.nameProvider = new ResourceData.ResourceNameProvider(ResourceData.GetResourceName);
			ResourceData.NumericTable.Instance = new ResourceData.NumericTable();
		}

		private NumericTable()
		{
			Stream stream = StreamHelper.Unwrap(Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceData.NumericTable.nameProvider()));
			this.ReadTables(stream);
		}

		private void ReadTables(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// Each section is a count XORed with its own constant, then that many values filled
			// from the last index down, so a count of 3 fills slots 2, 1, 0.
			int num = binaryReader.ReadInt32() ^ 1927799285;
			if (num > 0)
			{
				this.Int32Values = new int[num];
				while (--num >= 0)
				{
					// Int32 and Int64 values are unmasked by XOR; float and double values are read
					// as stored.
					this.Int32Values[num] = binaryReader.ReadInt32() ^ 1224856565;
				}
			}
			num = binaryReader.ReadInt32() ^ 2010702250;
			if (num > 0)
			{
				this.Int64Values = new long[num];
				while (--num >= 0)
				{
					this.Int64Values[num] = binaryReader.ReadInt64() ^ 1978130448L;
				}
			}
			num = binaryReader.ReadInt32() ^ 1067584955;
			if (num > 0)
			{
				this.SingleValues = new float[num];
				while (--num >= 0)
				{
					this.SingleValues[num] = binaryReader.ReadSingle();
				}
			}
			num = binaryReader.ReadInt32() ^ 1126938913;
			if (num > 0)
			{
				this.DoubleValues = new double[num];
				while (--num >= 0)
				{
					this.DoubleValues[num] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// The header is a masked count, a type name, and a type code; codes 1 and 2 return
			// byte and char arrays without using the name.
			int count = binaryReader.ReadInt32() ^ 284973161;
			string typeName = binaryReader.ReadString();
			byte typeCode = binaryReader.ReadByte();
			if (typeCode == 1)
			{
				byte[] bytes = new byte[count];
				binaryReader.Read(bytes, 0, count);
				return bytes;
			}
			if (typeCode == 2)
			{
				return binaryReader.ReadChars(count);
			}
			// Type.GetType with true throws if the name does not resolve.
			Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
			ResourceData.NumericTable.ReadElements(typeCode, array, count, binaryReader);
			return array;
		}

		private static void ReadElements(byte typeCode, Array array, int count, BinaryReader reader)
		{
			for (int index = 0; index < count; index++)
			{
				object value;
				switch (typeCode)
				{
				case 3:
					value = reader.ReadBoolean();
					break;
				case 4:
					value = reader.ReadDouble();
					break;
				case 5:
					value = reader.ReadInt16();
					break;
				case 6:
					value = reader.ReadInt32();
					break;
				case 7:
					value = reader.ReadInt64();
					break;
				case 8:
					value = reader.ReadSByte();
					break;
				case 9:
					value = reader.ReadSingle();
					break;
				case 10:
					value = reader.ReadUInt16();
					break;
				case 11:
					value = reader.ReadUInt32();
					break;
				case 12:
					value = reader.ReadUInt64();
					break;
				case 13:
					value = reader.ReadDecimal();
					break;
				default:
					// Codes outside 3 to 13 are rejected before any value is read.
					throw new InvalidOperationException();
				}
				array.SetValue(value, index);
			}
		}
	}

	private delegate string ResourceNameProvider();
}
