/*
 * Detects whether the block module is loaded in the process and calls that module's exported
 * pattern-selection function, passing back its int and string.
 */
using System;
using System.Runtime.InteropServices;
namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignUtils
    {
        private const string BlockModuleName = "IDWGBLOCK2022X.ARX";

        [DllImport("KERNEL32.DLL", EntryPoint = "GetModuleHandle", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr GetModuleHandle([MarshalAs(UnmanagedType.LPWStr)] string lpModuleName);
        [DllImport("IDWGBLOCK2022X.ARX", EntryPoint = "selectSimilarPattern", CallingConvention = CallingConvention.StdCall)]
        public static extern int selectSimilarPattern([MarshalAs(UnmanagedType.BStr)] out string ret);

        public static bool Loaded_iDwgBlock()
        {
            // GetModuleHandle returns zero when the module isn't already loaded, and it never
            // loads the module itself.
            return AutoAlignUtils.GetModuleHandle("IDWGBLOCK2022X.ARX") != IntPtr.Zero;
        }


        public static int SelectSimilarPattern(out string ret)
        {
            // If the module isn't loaded yet, the runtime tries to load it at this call and throws
            // DllNotFoundException if it can't.
            return selectSimilarPattern(out ret);
        }

    }
}
