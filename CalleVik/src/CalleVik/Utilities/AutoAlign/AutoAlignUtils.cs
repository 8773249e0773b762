/*
 * Wraps a native module: one method reports whether that module is already loaded in the process,
 * and the other forwards to its exported function, which returns an int and a string.
 */
using System;
using System.Runtime.InteropServices;


namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignUtils
    {
        private const string idwgarxName = "IDWGBLOCK2019X.ARX";

        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr GetModuleHandle([MarshalAs(UnmanagedType.LPWStr)] string lpModuleName);

        [DllImport(idwgarxName, CallingConvention = CallingConvention.StdCall)]
        public static extern int selectSimilarPattern([MarshalAs(UnmanagedType.BStr)] out string ret);

        public AutoAlignUtils()
        {
        }

        /// <summary>
        /// 判断数据模块是否加载
        /// </summary>
        public static bool Loaded_iDwgBlock()
        {
            // GetModuleHandle only looks up modules already loaded and never loads one, so a zero
            // handle means not loaded.
            if (GetModuleHandle(idwgarxName) == IntPtr.Zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 返回符合条件的图元，返回的是ObjectId的有序数组，字符串形式
        /// </summary>
        public static int SelectSimilarPattern (out string ret)
        {
            return selectSimilarPattern(out ret);
        }
    }
}
