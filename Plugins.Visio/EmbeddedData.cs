using System;
using System.Reflection;
using System.IO;

internal class EmbeddedData{

	public static int GetInt32(int i){
		return ArrayStore.Instance.IntValues[i];
	}

	public static long GetInt64(int i){
		return ArrayStore.Instance.LongValues[i];
	}

	public static float GetSingle(int i){
		return ArrayStore.Instance.FloatValues[i];
	}

	public static double GetDouble(int i){
		return ArrayStore.Instance.DoubleValues[i];
	}

	public static Array DeserializeArray(byte[] data) {
		Stream stream = StreamHelper.Unwrap(new MemoryStream(data));

		Array result;
		try {
			result = ArrayStore.ReadTypedArray(stream);
		} finally {
			if (stream != null) {
				stream.Dispose();
			}

		}

		return result;
	}

	private sealed class ArrayStore {
		private static readonly ResourceNameProvider resourceNameProvider = new ResourceNameProvider(EmbeddedData.GetResourceName);

		internal int[] IntValues;
		internal long[] LongValues;
		internal float[] FloatValues;
		internal double[] DoubleValues;
		public static readonly ArrayStore Instance = new ArrayStore();

		private ArrayStore(){
			Stream stream = StreamHelper.Unwrap(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider()));
			this.Load(stream);
		}

		private void Load(Stream r){
			var reader = new BinaryReader(r);
			var length = reader.ReadInt32() ^ 441682465;
			if (length > 0)
			{
				IntValues = new int[length];
				while ((length = length - 1) >= 0)
				{
					IntValues[length] = reader.ReadInt32() ^ 176066734;
				}
			}

			length = reader.ReadInt32() ^ 237566685;
			while (length > 0)
			{
				LongValues = new long[length];
				while ((length = length - 1) >= 0)
				{
					LongValues[length] = reader.ReadInt64() ^ 1563845242L;
				}
			}

			length = reader.ReadInt32() ^ 1249361460;
			while (length > 0)
			{
				FloatValues = new float[length];
				while ((length = length - 1) >= 0)
				{
					FloatValues[length] = reader.ReadSingle();
				}
			}

			length = reader.ReadInt32() ^ 782656769;
			while (length > 0)
			{
				DoubleValues = new double[length];
				while ((length = length - 1) >= 0)
				{
					DoubleValues[length] = reader.ReadDouble();
				}
			}
		}

		internal static Array ReadTypedArray(Stream stream) {
			var reader = new BinaryReader(stream);
			var length = reader.ReadInt32() ^ 1941958485;
			var typeName = reader.ReadString();
			var elementType = reader.ReadByte();
			if (elementType == 1) {
				var bytes = new byte[length];
				reader.Read(bytes, 0, length);
				return bytes;
			}

			if (elementType == 2) {
				return reader.ReadChars(length);
			} else {
				var outputArray = Array.CreateInstance(Type.GetType(typeName, true), length);
				ArrayStore.FillArray(elementType, outputArray, length, reader);
				return outputArray;
			}
		}

		private static void FillArray(byte typeId, Array outputArray, int length, BinaryReader reader) {
			for (int index = 0; index < length; index++) {
				object value = null;
				switch (typeId) {
					case 3: {
						value = reader.ReadBoolean();
						break;
					}
					case 4: {
						value = reader.ReadDouble();
						break;
					}
					case 5: {
						value = reader.ReadInt16();
						break;
					}
					case 6: {
						value = reader.ReadInt32();
						break;
					}
					case 7: {
						value = reader.ReadInt64();
						break;
					}
					case 8: {
						value = reader.ReadSByte();
						break;
					}
					case 9: {
						value = reader.ReadSingle();
						break;
					}
					case 10: {
						value = reader.ReadUInt16();
						break;
					}
					case 11: {
						value = reader.ReadUInt32();
						break;
					}
					case 12: {
						value = reader.ReadUInt64();
						break;
					}
					case 13: {
						value = reader.ReadDecimal();
						break;
					}
					default: {
						throw new InvalidOperationException();
					}
				}

				outputArray.SetValue(value, index);
			}

		}
	}

	private delegate string ResourceNameProvider();

	public static String GetResourceName() {
		var chars = "äðçî".ToCharArray();
		var index = chars.Length;

		while ((index = index - 1) >= 0) {
			chars[index] = (char)(chars[index] ^ 158);
		}

		return new String(chars);
	}
}
