using System;
using System.Reflection;
using System.Runtime.InteropServices;

class IntegrityChecker
{
	internal static unsafe void VerifyModuleIntegrity()
	{
		Module module = typeof(IntegrityChecker).Module;
		byte* dllBase = (byte*)Marshal.GetHINSTANCE(module);
		if ((nint)dllBase == -1)
		{
			return;
		}

		string moduleName = module.FullyQualifiedName;
		bool loadedFromBytes = moduleName.Length > 0 && moduleName[0] == '<';

		byte* ntHeaders = dllBase + *(uint*)(dllBase + 0x3c);
		ushort sectionCount = *(ushort*)(ntHeaders + 0x6);
		ushort optionalHeaderSize = *(ushort*)(ntHeaders + 0x14);
		uint* section = (uint*)(ntHeaders + 0x18 + optionalHeaderSize);

		uint hash0 = 1404479794u;
		uint hash1 = 1953256903u;
		uint hash2 = 1226615552u;
		uint hash3 = 213694708u;
		uint storedHash = 0u;

		for (int sectionIndex = 0; sectionIndex < sectionCount; sectionIndex++)
		{
			uint nameKey = section[0] * section[1];
			section += 2;

			if (nameKey == 2381882584u || nameKey == 1118119882u)
			{
				uint wordCount = *section >> 2;
				uint offset = loadedFromBytes ? section[3] : section[1];
				uint* data = (uint*)(dllBase + offset);
				if (nameKey == 2381882584u)
				{
					data += 2;
					wordCount -= 2;
					wordCount -= 27;
				}

				for (uint wordIndex = 0; wordIndex < wordCount; wordIndex++)
				{
					uint word = *data++;
					uint next = (hash0 ^ word) + (hash1 + hash2) + hash3;
					hash0 = hash1;
					hash1 = hash2;
					hash2 = hash3;
					hash3 = next;
				}

				if (nameKey == 2381882584u)
				{
					for (uint wordIndex = 0; wordIndex < 27; wordIndex++)
					{
						storedHash = *data++;
					}
				}
			}

			section += 8;
		}

		if (storedHash != hash3)
		{
			TerminateOnMismatch();
		}
	}

	internal static void TerminateOnMismatch()
	{
		Environment.FailFast(null);
	}
}
