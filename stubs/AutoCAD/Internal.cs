// Stand-in for AutoCAD's Autodesk.AutoCAD.Internal.Utils: undo marks on the open drawing. Not
// Autodesk's code.
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>true opens an undo group, false closes it: the commits between make one UNDO step.</summary>
        public static bool SetUndoMark(bool flag)
        {
            Application.DocumentManager.MdiActiveDocument.Database.SetUndoMark(flag);
            return true;
        }
    }
}
