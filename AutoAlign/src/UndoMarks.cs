/*
 * Brackets edits with begin and end undo marks through Utils.SetUndoMark, and reverts by running
 * UNDO with a count of one; only UndoLastCommand uses its document argument.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

internal class UndoMarks
{
    internal static void BeginUndoMark(Document document)
    {
        Autodesk.AutoCAD.Internal.Utils.SetUndoMark(true);
    }

    internal static void EndUndoMark(Document document)
    {
        Autodesk.AutoCAD.Internal.Utils.SetUndoMark(false);
    }

    internal static void UndoLastCommand(Document document)
    {
        // Editor.Command runs synchronously, so the undo finishes before the caller reselects.
        document.Editor.Command(new object[] { "_.UNDO", 1 });
    }
}
