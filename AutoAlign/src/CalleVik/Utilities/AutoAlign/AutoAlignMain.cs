/*
 * Serves as the assembly's extension application, so AutoCAD calls Initialize on load and
 * Terminate on unload; loading prints only a notice on the command line.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignMain : IExtensionApplication
    {
        public AutoAlignMain()
        {
        }

        public void Initialize()
        {
            Document mdiActiveDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // No message is written when no document is open at load time.
            if (mdiActiveDocument == null)
            {
                return;
            }
            mdiActiveDocument.Editor.WriteMessage("\nExpress AutoAlign Apps loading...");
        }

        public void Terminate()
        {
        }
    }
}
