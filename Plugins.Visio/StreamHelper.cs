using System;
using System.IO;

// Unwraps the program's hidden resource streams. The decoder is not part of this source (see README).
internal static class StreamHelper
{
	public static Stream Unwrap(Stream stream)
	{
		throw new NotSupportedException("Hidden resources are not decoded in this build.");
	}
}
