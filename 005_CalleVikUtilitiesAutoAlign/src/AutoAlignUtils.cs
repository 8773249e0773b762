/*
 * Detects whether a native ARX module is already loaded into the process, and forwards calls to
 * its selectSimilarPattern export, which returns an int and a string.
 */
using System;
using System.Runtime.InteropServices;

namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignUtils
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "GetModuleHandle", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr GetModuleHandle([MarshalAs(UnmanagedType.LPWStr)] string lpModuleName);

        /// <summary>
        /// This one name is both the P/Invoke library and the module looked up by GetModuleHandle.
        /// </summary>
        private const string sDllName = "IDWGBLOCK2018X.ARX";

        /// <summary>
        /// 自动比对工具 2018
        /// </summary>
        [DllImport(sDllName, EntryPoint = "selectSimilarPattern", CallingConvention = CallingConvention.StdCall)]
        public extern static int selectSimilarPattern([MarshalAs(UnmanagedType.BStr)] out string ret);

        /// <summary>
        /// 检查自动比对工具 2018 是否已加载
        /// </summary>
        /// <returns>true：已加载</returns>
        public static bool Loaded_iDwgBlock()
        {
            // GetModuleHandle only checks modules already mapped into this process and does not
            // load one.
            if (GetModuleHandle(sDllName) == IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 自动比对 2018
        /// </summary>
        public static int SelectSimilarPattern(out string ret)
        {
            // The int result is passed through unchanged.
            return selectSimilarPattern(out ret);
        }
    }
}
