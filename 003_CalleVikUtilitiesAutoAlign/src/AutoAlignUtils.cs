/*
 * Reports whether a native ARX module is loaded in the AutoCAD process and forwards a
 * similar-pattern selection call to it, returning a count plus a string through a BSTR out
 * parameter.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Runtime.InteropServices;

namespace CalleVik.Utilities.AutoAlign
{
    /// <summary>
    /// 設計圖塊公用工具
    /// </summary>
    public class AutoAlignUtils
    {
        /// <summary>
        /// Attribute arguments must be compile-time constants, so the module name is a const.
        /// </summary>
        const string ArxModuleName = "IDWGBLOCK2021X.ARX";

        /// <summary>
        /// CharSet.Unicode binds GetModuleHandleW, which matches the LPWStr argument.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetModuleHandle", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle([MarshalAs(UnmanagedType.LPWStr)]string lpModuleName);

        /// <summary>
        /// 選取相似形圖塊
        /// </summary>
        /// <param name="ret">emit block count</param>
        /// <returns>select block count</returns>
        [DllImport(ArxModuleName, EntryPoint = "selectSimilarPattern", CallingConvention = CallingConvention.StdCall)]
        public static extern int selectSimilarPattern([MarshalAs(UnmanagedType.BStr)]out string ret);


        /// <summary>
        /// 確認是否有載入iDwgBlock的ARX
        /// </summary>
        public static bool Loaded_iDwgBlock()
        {
            // GetModuleHandle returns zero when the module is not mapped into this process, and it
            // does not load it.
            if (AutoAlignUtils.GetModuleHandle("IDWGBLOCK2021X.ARX") == IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 選取相似形圖塊
        /// </summary>
        /// <param name="ret">emit block count</param>
        /// <returns>select block count</returns>
        public static int SelectSimilarPattern(out string ret)
        {
            // The marshaller copies the returned BSTR into a managed string and frees the native
            // copy.
            return AutoAlignUtils.selectSimilarPattern(out ret);
        }

    }
}
