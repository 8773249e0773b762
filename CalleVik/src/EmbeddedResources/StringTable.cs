// Stand-in for the string table of the shipped build, which hid its strings and is not part of
// these sources. It decodes nothing: every lookup throws.
using System;

namespace EmbeddedResources
{
	internal static class StringTable
	{
		internal static string Lookup(int index)
		{
			throw new NotSupportedException("The shipped build's string table is not part of these sources.");
		}
	}
}
