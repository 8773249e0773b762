/*
 * Defines the AutoCAD commands that align drawing objects, plus one that removes the plugin's
 * loading registration. AUTOALIGN asks for an alignment type, then for a selection. If that
 * selection holds exactly one object, it becomes the reference and a second selection supplies the
 * objects to align; if it holds several, they are all aligned with no reference. AutoAlignAction
 * does the work inside a single transaction, which is committed only when Run returns true.
 * Afterwards the objects are left selected, and the chosen type is kept in a static field as the
 * default for the next run.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CalleVik.Utilities.DemandLoading;

namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignCmds
    {
        /// <summary>
        /// Static so the last chosen keyword survives between command runs and is offered as the
        /// prompt default; it starts as "Standard".
        /// </summary>
        protected static string _optDefault = "Standard";
        [CommandMethod("IDWGTOOLS_PLUGINS", "AUTOALIGN", CommandFlags.Transparent | CommandFlags.Redraw)]
        public static void AutoAlign()
        {
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            // The current UCS matrix is read before any prompt and passed to the action with the
            // selected ids.
            Matrix3d curucs = doc.Editor.CurrentUserCoordinateSystem;


            // One transaction covers the prompts and the alignment, so an abort or an uncommitted
            // dispose discards every change.
            Transaction eTr = doc.Database.TransactionManager.StartTransaction();
            using (eTr)
            {
                try
                {
                    PromptKeywordOptions options = new PromptKeywordOptions("Enter Alignment Type:");
                    options.Keywords.Add("Automatic");
                    options.Keywords.Add("Match");
                    options.Keywords.Add("Offset");
                    options.Keywords.Add("Standard");
                    options.Keywords.Add("Undo");
                    options.Keywords.Add("Quit"); 
                    options.AllowNone = false;
                    options.Keywords.Default = _optDefault;
                    PromptResult result = doc.Editor.GetKeywords(options);

                    if (result.Status == PromptStatus.OK)
                    {
                        List<ObjectId> ids = new List<ObjectId>();
                        ObjectId id = ObjectId.Null;
                        // The comparison ignores case. Quit ends the command without asking for a
                        // selection and without changing the stored default; every other keyword,
                        // Undo included, continues and becomes the next default.
                        if (string.Compare(result.StringResult, "Quit", true) != 0 )
                        {
                            _optDefault = result.StringResult;
                            PromptSelectionResult selPiked = doc.Editor.GetSelection();
                            if (selPiked.Status == PromptStatus.OK)
                            {
                                ObjectId[] pikset = selPiked.Value.GetObjectIds();
                                // With exactly one object picked, that object is the reference;
                                // otherwise id stays ObjectId.Null when it reaches Run.
                                if (pikset.Length == 1)
                                {
                                    id = pikset[0];
                                    doc.Editor.WriteMessage("\nSelect objects to align with the above piked object : ");
                                    PromptSelectionResult selTarget = doc.Editor.GetSelection();
                                    if (selTarget.Status == PromptStatus.OK)
                                    {
                                        foreach (ObjectId tId in selTarget.Value.GetObjectIds())
                                        {
                                            // The reference is left out of the targets so it is
                                            // not aligned to itself.
                                            if (id != tId)
                                            {
                                                 ids.Add(tId);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Cancelling the second selection leaves the transaction
                                        // uncommitted, so nothing is changed.
                                        return;
                                    }
                                }
                                else
                                {
                                    foreach (ObjectId tId in pikset)
                                    {
                                        ids.Add(tId);
                                    }
                                }
                                AutoAlignAction autoAlign = new AutoAlignAction(eTr, curucs,ids,_optDefault);
                                // The commit depends on Run's result; if Run returns false, the
                                // changes are discarded when the transaction is disposed.
                                if (autoAlign.Run(id))
                                {
                                    eTr.Commit();
                                }
                                // The reference is added only after the action runs, so it ends up
                                // in the implied selection without having been aligned.
                                if (!id.IsNull)
                                {
                                    ids.Add(id);
                                }
                                doc.Editor.SetImpliedSelection(ids.ToArray());
                                doc.SendStringToExecute("IDWGTOOLS_PLUGINS ",false,false,false);
                            }
                        }
                    }
                }
                catch (System.Exception e1)
                {
                    // Rolls back whatever the action changed before the exception, then reports
                    // the exception's message.
                    eTr.Abort();
                    doc.Editor.WriteMessage("\nAutoAlign to this block failed=[{0}]\n", e1.Message);
                }
                finally
                {
                    eTr.Dispose();
                }
            }
        }

        [CommandMethod("IDWGTOOLS_PLUGINS", "REMAAG", CommandFlags.Modal)]
        public void RemoveAutoAlign()
        {
            // The confirmation below is written only if this call returns without throwing.
            RegistryUpdate.UnregisterForDemandLoading();
            AcApp.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nAutoAlign Removed.\n");
        }
    }
}
