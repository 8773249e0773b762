/*
 * When AutoCAD loads the assembly, Initialize writes a loading message to the active document's
 * command line; Terminate does nothing on unload.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignMain : IExtensionApplication
    {
        public void Initialize()
        {
            AcApp.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nLoading BIM Setup Utility...AutoAlign.\n");
        }

        public void Terminate()
        {
            // do nothing
        }
    }
}
