/*
 * Runs an interactive alignment command loop in the drawing editor, where a keyword prompt picks
 * Left, Center, Right, Top, Middle, Bottom, equalH, equalV, mOve, Undo, Pattern or Exit on each
 * pass. RunAutoAlign keeps a working set of object ids, an optional reference object and one
 * AutoAlignAction across passes. Alignment passes hand these to the action inside a transaction,
 * mOve transforms the entities itself, and Pattern loads object groups from a file written by a
 * native call. The static _optDefault carries the last option into the next prompt as its default.
 * AUTOALIGN loops until Exit or a non-OK prompt, and AUTOALIGN1 runs one pass.
 */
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
    /// <summary>
    /// Holds the two command entry points and the shared loop behind them; it keeps no instance
    /// state.
    /// </summary>
    public class AutoAlignCmds
    {
        public AutoAlignCmds()
        {
        }

        /// <summary>
        /// Last chosen keyword, offered as the default on the next prompt; being static, it
        /// outlives one command run and carries over to the next invocation in the same session,
        /// starting at Top.
        /// </summary>
        protected static string _optDefault = "Top";

        /// <summary>
        /// Prompts for options until Exit or Escape, or after one option when runOnce is set. The
        /// working set and the reference object persist across passes, so later options act
        /// on the same objects without reselecting.
        /// </summary>
        private static void RunAutoAlign(bool runOnce)
        {
            // The UCS is read once at command start; it converts move vectors to world coordinates
            // and is given to AutoAlignAction.
            Document mdiActiveDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Matrix3d currentUserCoordinateSystem = mdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            // Any exception ends the whole loop and is reported as a command-line message instead
            // of propagating.
            try
            {
                // Reference object set by a single pick; it stays Null when several objects are
                // picked at once and is passed to Run on every alignment pass.
                ObjectId firstObjId = ObjectId.Null;
                // Objects the options act on; once it is filled, later alignment passes reuse it
                // without prompting, and mOve accepts only objects from it.
                List<ObjectId> workingSet = new List<ObjectId>();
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
                // An empty response is not returned as a None status; the default set on each pass
                // is what a bare Enter picks.
                promptKeywordOptions.AllowNone = false;
                // Declared outside the loop because the loop condition reads its status.
                PromptResult promptResult = null;
                // Created once with no transaction; each alignment pass calls Reinitialize with a
                // fresh transaction and the chosen option.
                AutoAlignAction autoAlignAction = new AutoAlignAction(null, currentUserCoordinateSystem, _optDefault);
                do
                {
                    // Reset every pass; only the Pattern branch fills it.
                    string resultFile = "";
                    promptKeywordOptions.Keywords.Default = _optDefault;
                    promptResult = mdiActiveDocument.Editor.GetKeywords(promptKeywordOptions);
                    // A non-OK status, such as Escape, skips all branches and the loop condition
                    // then ends the command.
                    if (promptResult.Status == PromptStatus.OK)
                    {
                        if (string.Compare(promptResult.StringResult, "exit", ignoreCase: true) == 0)
                        {
                            return;
                        }
                        if (string.Compare(promptResult.StringResult, "move", ignoreCase: true) == 0)
                        {
                            // Clears the pickfirst set restored after earlier passes so
                            // GetSelection prompts instead of reusing it.
                            mdiActiveDocument.Editor.SetImpliedSelection(new ObjectId[0]);
                            PromptSelectionResult selection = mdiActiveDocument.Editor.GetSelection();
                            if (selection.Status == PromptStatus.OK)
                            {
                                ObjectId[] objectIds = selection.Value.GetObjectIds();
                                // Every picked object must already be in the working set; one
                                // outside it, or any pick while the set is empty, empties
                                // objectIds and the move below is skipped.
                                foreach (ObjectId objectId in objectIds)
                                {
                                    if (workingSet.Count != 0 && workingSet.Contains(objectId))
                                    {
                                        continue;
                                    }
                                    mdiActiveDocument.Editor.WriteMessage("\nPlease select from among the objects selected just before.");
                                    objectIds = new ObjectId[0];
                                    break;
                                }
                                if (objectIds.Length != 0)
                                {
                                    PromptPointResult basePoint = mdiActiveDocument.Editor.GetPoint("\nSpecify base point :");
                                    if (basePoint.Status == PromptStatus.OK)
                                    {
                                        // The second point is rubber-banded from the base point,
                                        // and the move vector is their difference.
                                        PromptPointOptions promptPointOptions = new PromptPointOptions("\nSpecify second point :")
                                        {
                                            BasePoint = basePoint.Value,
                                            UseBasePoint = true
                                        };
                                        PromptPointResult secondPoint = mdiActiveDocument.Editor.GetPoint(promptPointOptions);
                                        if (secondPoint.Status == PromptStatus.OK)
                                        {
                                            // The undo mark groups the whole move so the Undo
                                            // option reverts it in one step.
                                            UndoMarks.BeginUndoMark(mdiActiveDocument);
                                            // Only the ids inside the returned AlignItems are
                                            // transformed, not objectIds directly.
                                            List<AlignItem> alignItems = autoAlignAction.getAlignItems(objectIds);
                                            Vector3d displacement = secondPoint.Value - basePoint.Value;
                                            // The vector is in UCS and is rotated to world before
                                            // building the displacement; for points (0,0) and
                                            // (10,5) under a UCS turned 90° about Z, the world
                                            // move is (-5,10,0).
                                            Matrix3d transform = Matrix3d.Displacement(displacement.TransformBy(currentUserCoordinateSystem));
                                            using (Transaction transaction = mdiActiveDocument.Database.TransactionManager.StartTransaction())
                                            {
                                                foreach (AlignItem alignItem in alignItems)
                                                {
                                                    foreach (ObjectId id in alignItem.ObjectIds)
                                                    {
                                                        Entity entity = (Entity)transaction.GetObject(id, OpenMode.ForWrite);
                                                        if (entity != null)
                                                        {
                                                            entity.TransformBy(transform);
                                                        }
                                                    }
                                                }
                                                // Committing once after the loop applies all moved
                                                // entities together.
                                                transaction.Commit();
                                            }
                                            UndoMarks.EndUndoMark(mdiActiveDocument);
                                            // Restores the working set as the pickfirst selection
                                            // so it stays selected for the next option.
                                            if (workingSet.Count > 0)
                                            {
                                                mdiActiveDocument.Editor.SetImpliedSelection(workingSet.ToArray());
                                            }
                                            // Makes mOve the default so Enter repeats the move on
                                            // the next prompt.
                                            _optDefault = "mOve";
                                        }
                                    }
                                }
                            }
                        }
                        else if (string.Compare(promptResult.StringResult, "undo", ignoreCase: true) == 0)
                        {
                            // Runs a one-step UNDO, then reselects the working set, whose ids are
                            // kept even though the drawing changed.
                            UndoMarks.UndoLastCommand(mdiActiveDocument);
                            if (workingSet.Count > 0)
                            {
                                mdiActiveDocument.Editor.SetImpliedSelection(workingSet.ToArray());
                            }
                            // Undo becomes the default so repeated Enter presses step back one
                            // pass at a time.
                            _optDefault = "Undo";
                        }
                        else
                        {
                            if (string.Compare(promptResult.StringResult, "pattern", ignoreCase: true) == 0)
                            {
                                // The native pattern call is made only when its module is already
                                // loaded; otherwise the whole command ends with a message.
                                if (AutoAlignUtils.Loaded_iDwgBlock())
                                {
                                    // The implied selection is cleared before the native call,
                                    // which writes its result to the file path returned in
                                    // resultFile.
                                    mdiActiveDocument.Editor.SetImpliedSelection(new ObjectId[0]);
                                    AutoAlignUtils.SelectSimilarPattern(out resultFile);
                                }
                                else
                                {
                                    resultFile = "";
                                    mdiActiveDocument.Editor.WriteMessage("\nYou need to install the 'Express Pattern Find/Replace' app to use it (apps.autodesk.com)");
                                    return;
                                }
                            }
                            // One transaction serves both the pattern load and the alignment run;
                            // it is committed only after a successful Run.
                            using (Transaction transaction = mdiActiveDocument.Database.TransactionManager.StartTransaction())
                            {
                                bool runAlign = true;
                                // The chosen keyword becomes the next default before Reinitialize
                                // receives it as the alignment option.
                                _optDefault = promptResult.StringResult;
                                autoAlignAction.Reinitialize(transaction, _optDefault);
                                if (string.Compare(promptResult.StringResult, "pattern", ignoreCase: true) == 0)
                                {
                                    // A Pattern pass replaces the working set; if the file is
                                    // missing, runAlign stays true and Run proceeds with the
                                    // emptied set.
                                    workingSet.Clear();
                                    if (File.Exists(resultFile))
                                    {
                                        string line = "";
                                        List<AlignItem> patternItems = new List<AlignItem>();
                                        using (StreamReader streamReader = new StreamReader(resultFile))
                                        {
                                            // Each non-empty line is one group of ';'-separated
                                            // integer values, each turned into an ObjectId through
                                            // an IntPtr; a value that is not an integer makes
                                            // Convert.ToInt64 throw, and the outer catch ends the
                                            // command.
                                            while ((line = streamReader.ReadLine()) != null)
                                            {
                                                if (string.IsNullOrEmpty(line))
                                                {
                                                    continue;
                                                }
                                                Extents3d extents = new Extents3d();
                                                ObjectIdCollection objectIdCollection = new ObjectIdCollection();
                                                foreach (string value in line.Split(';'))
                                                {
                                                    ObjectId memberId = new ObjectId(new IntPtr(Convert.ToInt64(value)));
                                                    // Invalid ids are dropped from both the group and
                                                    // the working set.
                                                    if (memberId.IsValid)
                                                    {
                                                        objectIdCollection.Add(memberId);
                                                        workingSet.Add(memberId);
                                                        Extents3d boundbox = new Extents3d();
                                                        Entity entity = transaction.GetObject(memberId, OpenMode.ForRead) as Entity;
                                                        // Only members for which GetBoundBox succeeds widen
                                                        // the group's extents; a group with none keeps a
                                                        // default Extents3d.
                                                        if (autoAlignAction.GetBoundBox(entity, ref boundbox))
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
                                                // Every non-empty line adds one AlignItem, even when
                                                // none of its ids were valid.
                                                patternItems.Add(new AlignItem(objectIdCollection, extents));
                                            }
                                        }
                                        // This pass only loads and selects the groups; runAlign is
                                        // cleared, so no alignment runs until another option is
                                        // chosen.
                                        autoAlignAction.appendItems(patternItems);
                                        mdiActiveDocument.Editor.SetImpliedSelection(workingSet.ToArray());
                                        mdiActiveDocument.Editor.Regen();
                                        runAlign = false;
                                    }
                                }
                                else
                                {
                                    // Selection is prompted only while the working set is empty; a
                                    // cancelled prompt leaves it empty and the run still proceeds.
                                    if (workingSet.Count == 0)
                                    {
                                        PromptSelectionResult selection = mdiActiveDocument.Editor.GetSelection();
                                        if (selection.Status == PromptStatus.OK)
                                        {
                                            ObjectId[] pickedIds = selection.Value.GetObjectIds();
                                            // A single pick becomes the reference object and is
                                            // kept out of the working set; it is added back just before
                                            // Run. Cancelling the second prompt ends the command.
                                            if (pickedIds.Length == 1)
                                            {
                                                firstObjId = pickedIds[0];
                                                mdiActiveDocument.Editor.WriteMessage("\nSelect the remaining entities: ");
                                                PromptSelectionResult remainingSelection = mdiActiveDocument.Editor.GetSelection();
                                                if (remainingSelection.Status == PromptStatus.OK)
                                                {
                                                    foreach (ObjectId remainingId in remainingSelection.Value.GetObjectIds())
                                                    {
                                                        // The reference is skipped if picked again so it is
                                                        // not appended twice.
                                                        if (firstObjId != remainingId)
                                                        {
                                                            workingSet.Add(remainingId);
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
                                                // With several objects picked at once there is no
                                                // reference, and all of them join the working set.
                                                foreach (ObjectId item in pickedIds)
                                                {
                                                    workingSet.Add(item);
                                                }
                                            }
                                        }
                                        autoAlignAction.appendIds(workingSet);
                                    }
                                    else if (workingSet.Count > 0)
                                    {
                                        // Later passes reuse the ids already appended to
                                        // autoAlignAction and only call regenBoundItems before the
                                        // run.
                                        autoAlignAction.regenBoundItems();
                                    }
                                }
                                if (runAlign)
                                {
                                    // The undo mark groups the aligned changes so the Undo option
                                    // reverts the pass in one step.
                                    UndoMarks.BeginUndoMark(mdiActiveDocument);
                                    // The reference is appended on the first run only; adding it
                                    // to workingSet makes the Contains check skip it afterwards.
                                    if (!firstObjId.IsNull && !workingSet.Contains(firstObjId))
                                    {
                                        autoAlignAction.appendId(firstObjId);
                                        workingSet.Add(firstObjId);
                                    }
                                    // When Run returns false the transaction is disposed without
                                    // Commit, so its changes are aborted.
                                    if (autoAlignAction.Run(firstObjId))
                                    {
                                        transaction.Commit();
                                    }
                                    // The mark is closed whether or not Run succeeded, and the
                                    // working set is reselected either way.
                                    UndoMarks.EndUndoMark(mdiActiveDocument);
                                    mdiActiveDocument.Editor.SetImpliedSelection(workingSet.ToArray());
                                    mdiActiveDocument.Editor.Regen();
                                }
                            }
                        }
                    }
                } while (promptResult.Status == PromptStatus.OK && !runOnce);
            }
            catch (System.Exception ex)
            {
                // The message shows only the exception text.
                mdiActiveDocument.Editor.WriteMessage("\nError : {0}", ex.Message);
            }
        }

        /// <summary>
        /// Transparent lets the command run inside another command, and UsePickSet lets it see a
        /// pickfirst selection.
        /// </summary>
        [CommandMethod("IDWGTOOLS_PLUGINS", "AUTOALIGN", CommandFlags.Transparent | CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void AutoAlign()
        {
            // Loops until Exit, a cancelled prompt or an early return.
            RunAutoAlign(runOnce: false);
        }

        [CommandMethod("IDWGTOOLS_PLUGINS", "AUTOALIGN1", CommandFlags.Transparent | CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void AutoAlign1()
        {
            // Ends after one option, though its prompts, such as a selection, still run in full.
            RunAutoAlign(runOnce: true);
        }
    }
}
