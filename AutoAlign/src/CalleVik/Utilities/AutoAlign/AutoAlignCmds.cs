using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.IO;

namespace CalleVik.Utilities.AutoAlign
{
    public class AutoAlignCmds
    {
        public AutoAlignCmds()
        {
        }

        /// <summary>
        /// Static, so the last option survives between runs of the command in this session and is
        /// offered as the default at the next prompt.
        /// </summary>
        protected static string _optDefault = "Top";

        /// <summary>
        /// Prompts for options until Exit or Escape, or after one option when runOnce is set. The
        /// working set in list and the reference object persist across passes, so later options act
        /// on the same objects without reselecting.
        /// </summary>
        private static void RunAutoAlign(bool runOnce)
        {
            Document mdiActiveDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Points from GetPoint are in UCS coordinates; this matrix turns move vectors into
            // world coordinates.
            Matrix3d currentUserCoordinateSystem = mdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            try
            {
                ObjectId firstObjId = ObjectId.Null;
                List<ObjectId> list = new List<ObjectId>();
                PromptKeywordOptions promptKeywordOptions = new PromptKeywordOptions("\nEnter an option ");
                promptKeywordOptions.Keywords.Add("Left");
                promptKeywordOptions.Keywords.Add("Center");
                promptKeywordOptions.Keywords.Add("Right");
                promptKeywordOptions.Keywords.Add("Top");
                promptKeywordOptions.Keywords.Add("Middle");
                promptKeywordOptions.Keywords.Add("Bottom");
                promptKeywordOptions.Keywords.Add("equalH");
                promptKeywordOptions.Keywords.Add("equalV");
                promptKeywordOptions.Keywords.Add("mOve");
                promptKeywordOptions.Keywords.Add("Undo");
                promptKeywordOptions.Keywords.Add("Pattern");
                promptKeywordOptions.Keywords.Add("Exit");
                promptKeywordOptions.AllowNone = false;
                PromptResult promptResult = null;
                AutoAlignAction autoAlignAction = new AutoAlignAction(null, currentUserCoordinateSystem, _optDefault);
                do
                {
                    string text = "";
                    // Reassigned every pass because each option changes _optDefault, so pressing
                    // Enter repeats the last action.
                    promptKeywordOptions.Keywords.Default = _optDefault;
                    promptResult = mdiActiveDocument.Editor.GetKeywords(promptKeywordOptions);
                    if (promptResult.Status == PromptStatus.OK)
                    {
                        if (string.Compare(promptResult.StringResult, "exit", ignoreCase: true) == 0)
                        {
                            return;
                        }
                        if (string.Compare(promptResult.StringResult, "move", ignoreCase: true) == 0)
                        {
                            // Clears the pickfirst set so the prompt asks afresh instead of taking
                            // the highlighted working set.
                            mdiActiveDocument.Editor.SetImpliedSelection(new ObjectId[0]);
                            PromptSelectionResult selection = mdiActiveDocument.Editor.GetSelection();
                            if (selection.Status == PromptStatus.OK)
                            {
                                ObjectId[] objectIds = selection.Value.GetObjectIds();
                                // Every picked object must already be in the working set; one
                                // outsider empties the array and skips the move. With an empty
                                // working set any pick is rejected, so Move only works after an
                                // alignment or Pattern.
                                foreach (ObjectId objectId in objectIds)
                                {
                                    if (list.Count != 0 && list.Contains(objectId))
                                    {
                                        continue;
                                    }
                                    mdiActiveDocument.Editor.WriteMessage("\nPlease select from among the objects selected just before.");
                                    objectIds = new ObjectId[0];
                                    break;
                                }
                                if (objectIds.Length != 0)
                                {
                                    PromptPointResult promptPointResult = mdiActiveDocument.Editor.GetPoint("\nSpecify base point :");
                                    if (promptPointResult.Status == PromptStatus.OK)
                                    {
                                        PromptPointOptions promptPointOptions = new PromptPointOptions("\nSpecify second point :")
                                        {
                                            BasePoint = promptPointResult.Value,
                                            UseBasePoint = true
                                        };
                                        PromptPointResult promptPointResult2 = mdiActiveDocument.Editor.GetPoint(promptPointOptions);
                                        if (promptPointResult2.Status == PromptStatus.OK)
                                        {
                                            // The mark brackets the move so the Undo option
                                            // reverts it in one step.
                                            UndoMarks.BeginUndoMark(mdiActiveDocument);
                                            List<AlignItem> alignItems = autoAlignAction.getAlignItems(objectIds);
                                            // The vector is turned into world coordinates; with a
                                            // UCS rotated 90° about Z, a drag of (10,0,0) becomes
                                            // (0,10,0).
                                            Vector3d other = promptPointResult2.Value - promptPointResult.Value;
                                            Matrix3d transform = Matrix3d.Displacement(other.TransformBy(currentUserCoordinateSystem));
                                            using (Transaction transaction = mdiActiveDocument.Database.TransactionManager.StartTransaction())
                                            {
                                                foreach (AlignItem alignItem in alignItems)
                                                {
                                                    foreach (ObjectId current in alignItem.ObjectIds)
                                                    {
                                                        Entity entity = (Entity)transaction.GetObject(current, OpenMode.ForWrite);
                                                        if (entity != null)
                                                        {
                                                            entity.TransformBy(transform);
                                                        }
                                                    }
                                                }
                                                transaction.Commit();
                                            }
                                            UndoMarks.EndUndoMark(mdiActiveDocument);
                                            // Reselects the whole working set so it stays
                                            // highlighted for the next option.
                                            if (list.Count > 0)
                                            {
                                                mdiActiveDocument.Editor.SetImpliedSelection(list.ToArray());
                                            }
                                            _optDefault = "mOve";
                                        }
                                    }
                                }
                            }
                        }
                        else if (string.Compare(promptResult.StringResult, "undo", ignoreCase: true) == 0)
                        {
                            // The working set is kept after undoing, so the next option still acts
                            // on the same objects.
                            UndoMarks.UndoLastCommand(mdiActiveDocument);
                            if (list.Count > 0)
                            {
                                mdiActiveDocument.Editor.SetImpliedSelection(list.ToArray());
                            }
                            _optDefault = "Undo";
                        }
                        else
                        {
                            if (string.Compare(promptResult.StringResult, "pattern", ignoreCase: true) == 0)
                            {
                                // Pattern depends on the native module; without it the whole
                                // command ends, not just this option.
                                if (AutoAlignUtils.Loaded_iDwgBlock())
                                {
                                    mdiActiveDocument.Editor.SetImpliedSelection(new ObjectId[0]);
                                    AutoAlignUtils.SelectSimilarPattern(out text);
                                }
                                else
                                {
                                    text = "";
                                    mdiActiveDocument.Editor.WriteMessage("\nYou need to install the 'Express Pattern Find/Replace' app to use it (apps.autodesk.com)");
                                    return;
                                }
                            }
                            // One transaction covers loading and aligning. It is committed only
                            // when Run returns true; otherwise disposing it aborts every change
                            // made here.
                            using (Transaction transaction = mdiActiveDocument.Database.TransactionManager.StartTransaction())
                            {
                                bool runAlign = true;
                                // The chosen keyword becomes the default for the next prompt.
                                _optDefault = promptResult.StringResult;
                                autoAlignAction.setTransParent(transaction, _optDefault);
                                if (string.Compare(promptResult.StringResult, "pattern", ignoreCase: true) == 0)
                                {
                                    // Pattern replaces the working set with the groups read from
                                    // the file.
                                    list.Clear();
                                    if (File.Exists(text))
                                    {
                                        string text2 = "";
                                        List<AlignItem> list2 = new List<AlignItem>();
                                        using (StreamReader streamReader = new StreamReader(text))
                                        {
                                            // Each non-empty line is one group of ids written in
                                            // decimal and separated by ';', so "1234;5678" gives a
                                            // two-object group. A non-numeric field throws and
                                            // ends the command through the outer catch.
                                            while ((text2 = streamReader.ReadLine()) != null)
                                            {
                                                if (string.IsNullOrEmpty(text2))
                                                {
                                                    continue;
                                                }
                                                Extents3d extents = new Extents3d();
                                                ObjectIdCollection objectIdCollection = new ObjectIdCollection();
                                                string[] array2 = text2.Split(';');
                                                foreach (string value in array2)
                                                {
                                                    IntPtr value2 = new IntPtr(Convert.ToInt64(value));
                                                    ObjectId objectId2 = new ObjectId(value2);
                                                    // Ids not valid in this session are dropped; a line
                                                    // with none valid still adds an empty group.
                                                    if (objectId2.IsValid)
                                                    {
                                                        objectIdCollection.Add(objectId2);
                                                        list.Add(objectId2);
                                                        Extents3d boundbox = new Extents3d();
                                                        Entity entity2 = transaction.GetObject(objectId2, OpenMode.ForRead) as Entity;
                                                        if (autoAlignAction.GetBoundBox(entity2, ref boundbox))
                                                        {
                                                            // The first member's box starts the group's
                                                            // extents, which then grow to the union of its
                                                            // members' bounding boxes.
                                                            if (objectIdCollection.Count == 1)
                                                                extents = boundbox;
                                                            else
                                                                extents.AddExtents(boundbox);
                                                        }
                                                    }
                                                }
                                                list2.Add(new AlignItem(objectIdCollection, extents));
                                            }
                                        }
                                        autoAlignAction.appendItems(list2);
                                        mdiActiveDocument.Editor.SetImpliedSelection(list.ToArray());
                                        mdiActiveDocument.Editor.Regen();
                                        // Pattern only loads and highlights the groups; alignment
                                        // happens on the next option, which finds the working set
                                        // already filled.
                                        runAlign = false;
                                    }
                                }
                                else
                                {
                                    // Only the first alignment prompts for objects; later ones
                                    // reuse the working set.
                                    if (list.Count == 0)
                                    {
                                        PromptSelectionResult selection2 = mdiActiveDocument.Editor.GetSelection();
                                        if (selection2.Status == PromptStatus.OK)
                                        {
                                            ObjectId[] objectIds2 = selection2.Value.GetObjectIds();
                                            // A single pick becomes the reference object and is
                                            // kept out of list here; it is added back just before
                                            // Run. Cancelling the second prompt ends the command.
                                            if (objectIds2.Length == 1)
                                            {
                                                firstObjId = objectIds2[0];
                                                mdiActiveDocument.Editor.WriteMessage("\nSelect the remaining entities: ");
                                                PromptSelectionResult selection3 = mdiActiveDocument.Editor.GetSelection();
                                                if (selection3.Status == PromptStatus.OK)
                                                {
                                                    ObjectId[] objectIds3 = selection3.Value.GetObjectIds();
                                                    foreach (ObjectId objectId3 in objectIds3)
                                                    {
                                                        if (firstObjId != objectId3)
                                                        {
                                                            list.Add(objectId3);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                ObjectId[] array4 = objectIds2;
                                                foreach (ObjectId item in array4)
                                                {
                                                    list.Add(item);
                                                }
                                            }
                                        }
                                        autoAlignAction.appendIds(list);
                                    }
                                    else if (list.Count > 0)
                                    {
                                        // The working set is already present, so no selection
                                        // prompt is shown.
                                        autoAlignAction.regenBoundItems();
                                    }
                                }
                                if (runAlign)
                                {
                                    UndoMarks.BeginUndoMark(mdiActiveDocument);
                                    // firstObjId is kept across passes, and the Contains check
                                    // stops it being added twice. It stays Null when the first
                                    // pick held several objects.
                                    if (!firstObjId.IsNull && !list.Contains(firstObjId))
                                    {
                                        autoAlignAction.appendId(firstObjId);
                                        list.Add(firstObjId);
                                    }
                                    if (autoAlignAction.Run(firstObjId))
                                    {
                                        transaction.Commit();
                                    }
                                    UndoMarks.EndUndoMark(mdiActiveDocument);
                                    // Reselects the working set so the next option or Move sees it
                                    // highlighted.
                                    mdiActiveDocument.Editor.SetImpliedSelection(list.ToArray());
                                    mdiActiveDocument.Editor.Regen();
                                }
                            }
                        }
                    }
                } while (promptResult.Status == PromptStatus.OK && !runOnce);
            }
            catch (System.Exception ex)
            {
                // Any exception, including a bad Pattern file entry, ends the command after
                // printing its message.
                mdiActiveDocument.Editor.WriteMessage("\nError : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Transparent lets it run inside another command; UsePickSet lets objects selected before
        /// starting feed the first selection prompt.
        /// </summary>
        [CommandMethod("IDWGTOOLS_PLUGINS", "AUTOALIGN", CommandFlags.Transparent | CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void AutoAlign()
        {
            RunAutoAlign(runOnce: false);
        }

        /// <summary>
        /// Same command, but it ends after one option.
        /// </summary>
        [CommandMethod("IDWGTOOLS_PLUGINS", "AUTOALIGN1", CommandFlags.Transparent | CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void AutoAlign1()
        {
            RunAutoAlign(runOnce: true);
        }
    }
}
