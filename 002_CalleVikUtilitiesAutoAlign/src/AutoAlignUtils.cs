/*
 * Reports whether a native module is loaded in the current process and forwards one call into that
 * module's export. The load check asks the operating system for the module's handle by name, while
 * SelectSimilarPattern passes the native result and string straight through.
 */
using System;
using System.Runtime.InteropServices;

namespace CalleVik.Utilities.AutoAlign
{
	public class AutoAlignUtils
	{
		private const string IDwgBlockModuleName = "IDWGBLOCK2015X.ARX";

		public static bool Loaded_iDwgBlock()
		{
			IntPtr moduleHandle = AutoAlignUtils.GetModuleHandle(IDwgBlockModuleName);

			// GetModuleHandle only looks up modules already mapped into the process; it neither
			// loads the module nor adds a reference, and returns zero when it is absent.
			return moduleHandle != IntPtr.Zero;
		}

		public static int SelectSimilarPattern(out string ret)
		{
			return AutoAlignUtils.selectSimilarPattern(out ret);
		}

		[DllImport("KERNEL32.DLL",
			EntryPoint = "GetModuleHandle",
			CallingConvention = CallingConvention.StdCall,
			CharSet = CharSet.Unicode,
			SetLastError = true
			)]
		public static extern IntPtr GetModuleHandle(
			[MarshalAs(UnmanagedType.LPWStr)] string lpModuleName
			);

		/// <summary>
		/// The runtime resolves this library on the first call; if it cannot be found, the call
		/// throws DllNotFoundException.
		/// </summary>
		[DllImport("IDWGBLOCK2015X.ARX",
			EntryPoint = "selectSimilarPattern",
			CallingConvention = CallingConvention.StdCall)]
		public static extern int selectSimilarPattern(
			[MarshalAs(UnmanagedType.BStr)] out string ret
			);
	}
}
