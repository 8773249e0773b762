/*
 * Wraps two native calls: GetModuleHandle checks whether the module named by IDwgBlockModuleName
 * is already in the process, and that module's selectSimilarPattern export returns a string
 * through a BSTR out parameter, which the command uses as a file path.
 */
using System.Runtime.InteropServices;

namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignUtils
    {

        private const string IDwgBlockModuleName = "IDWGBLOCK2025X.ARX";

        [DllImport("KERNEL32.DLL", EntryPoint = "GetModuleHandle", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        public static extern System.IntPtr GetModuleHandle([MarshalAs(UnmanagedType.LPWStr)] string lpModuleName);

        /// <summary>
        /// The export is resolved on first call, so it should be called only after Loaded_iDwgBlock
        /// returns true.
        /// </summary>
        [DllImport(IDwgBlockModuleName, EntryPoint = "selectSimilarPattern", CallingConvention = CallingConvention.StdCall)]
        public static extern int selectSimilarPattern([MarshalAs(UnmanagedType.BStr)] out string ret);

        public static bool Loaded_iDwgBlock()
        {
            // GetModuleHandle never loads a module; it returns zero unless the module is already
            // loaded.
            if (GetModuleHandle(IDwgBlockModuleName) == System.IntPtr.Zero)
            {
                return false;
            }
            return true;
        }
        public static int SelectSimilarPattern(out string ret)
        {
            // The caller discards this int result and uses only ret.
            return selectSimilarPattern(out ret);
        }
    }
}
