/*
 * Checks at run time that the loaded module image is unaltered by walking its PE section table
 * from the base address. The words of two sections, chosen by the product of their two name words,
 * go through a rolling hash. The result is compared with the last trailer word of the primary
 * section, and a mismatch ends the process.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

internal class IntegrityChecker
{
	private const uint PrimarySectionKey = 2381882584u;
	private const uint SecondarySectionKey = 1118119882u;
	private const uint TrailerLength = 27u;

	internal unsafe static void VerifyModuleIntegrity()
	{
		Module module = typeof(IntegrityChecker).Module;
		byte* imageBase = (byte*)(void*)Marshal.GetHINSTANCE(module);
		// GetHINSTANCE gives -1 when the module has no loaded image, so the check is skipped.
		if ((nint)imageBase == -1)
		{
			return;
		}
		string fullyQualifiedName = module.FullyQualifiedName;
		// A name starting with '<' selects raw file offsets (section[3]) instead of virtual
		// addresses (section[1]) below.
		bool isFlatLayout = fullyQualifiedName.Length > 0 && fullyQualifiedName[0] == '<';
		// e_lfanew at offset 60 locates the NT headers, and the section table follows the 4-byte
		// signature and 20-byte file header.
		byte* ntHeaders = imageBase + *(uint*)(imageBase + 60);
		ushort sectionCount = *(ushort*)(ntHeaders + 6);
		ushort optionalHeaderSize = *(ushort*)(ntHeaders + 20);
		uint* section = (uint*)(ntHeaders + 24 + optionalHeaderSize);
		uint state0 = 2129540132u;
		uint state1 = 284838238u;
		uint state2 = 1134409953u;
		uint hash = 1158563441u;
		uint expected = 0u;
		for (int index = 0; index < sectionCount; index++)
		{
			uint first = *section++;
			uint second = *section++;
			uint nameKey = first * second;
			if (nameKey == PrimarySectionKey || nameKey == SecondarySectionKey)
			{
				// section now points at VirtualSize, so dividing by 4 gives the word count; the
				// primary section skips two leading words and its 27-word trailer.
				uint wordCount = *section >> 2;
				uint offset = isFlatLayout ? section[3] : section[1];
				uint* data = (uint*)(imageBase + offset);
				if (nameKey == PrimarySectionKey)
				{
					data += 2;
					wordCount -= 2u;
					wordCount -= TrailerLength;
				}
				for (uint i = 0u; i < wordCount; i++)
				{
					uint word = *data++;
					uint next = (state0 ^ word) + (state1 + state2) + hash;
					state0 = state1;
					state1 = state2;
					state2 = hash;
					hash = next;
				}
				if (nameKey == PrimarySectionKey)
				{
					for (uint i = 0u; i < TrailerLength; i++)
					{
						expected = *data++;
					}
				}
			}
			section += 8;
		}
		if (expected != hash)
		{
			IntegrityChecker.TerminateProcess();
		}
	}

	internal static void TerminateProcess()
	{
		Environment.FailFast(null);
	}
}
