/*
 * Serves strings by integer id from a table built on the first GetString call, from a manifest
 * resource named by DecodeString with key 0. The resource holds back-to-back length-prefixed
 * strings, each keyed by its start position.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
	public static string GetString(int id)
	{
		return StringResources.StringTable.Instance.Lookup(id);
	}

	public static string DecodeString(int key)
	{
		char[] array = "ÙÜøÓ".ToCharArray();
		int num = array.Length;
		while (--num >= 0)
		{
			array[num] = (char)(array[num] ^ 139 ^ key);
		}
		return new string(array);
	}

	private sealed class StringTable
	{
		private static readonly StringResources.StringDecoder nameDecoder;
		public static readonly StringResources.StringTable Instance;
		private Dictionary<int, string> entries;

		static StringTable()
		{
			StringResources.StringTable.nameDecoder = new StringResources.StringDecoder(StringResources.DecodeString);
			StringResources.StringTable.Instance = new StringResources.StringTable();
		}

		private StringTable()
		{
			Stream stream = StreamHelper.Unwrap(Assembly.GetExecutingAssembly().GetManifestResourceStream(StringResources.StringTable.nameDecoder(0)));
			BinaryReader binaryReader = new BinaryReader(stream);
			this.entries = new Dictionary<int, string>();
			long length = stream.Length;
			while (stream.Position < length)
			{
				// The key is the start position plus 64, XORed with 24527, so a string at position
				// 0 gets 24463; distinct positions give distinct keys.
				this.entries.Add(((int)stream.Position + 64) ^ 24527, binaryReader.ReadString());
			}
		}

		public string Lookup(int id)
		{
			// An unknown id throws KeyNotFoundException.
			return this.entries[id];
		}
	}

	private delegate string StringDecoder(int key);
}
