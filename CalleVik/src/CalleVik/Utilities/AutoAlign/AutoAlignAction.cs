/*
 * Aligns or evenly spaces a set of AutoCAD entities inside the caller's transaction, working in
 * the coordinates of a user coordinate system. The constructor opens each id and measures a
 * bounding box in UCS coordinates, walking nested blocks through _getBlockExtents. Entities that
 * share a group are gathered into one AlignItem whose box covers every member, and the option text
 * is mapped to an AlignMode. Run then dispatches on that mode: the edge and centre modes shift
 * each item along one UCS axis to a line taken from a reference entity or from the selection,
 * while the equal-spacing modes sort the items and move the inner ones. Every move is a
 * displacement converted from UCS to world and applied to entities opened for write in the same
 * transaction, so the changes persist only if the caller commits it.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;

namespace CalleVik.Utilities.AutoAlign
{
    /// <summary>
    /// One instance serves a single alignment: item boxes are captured once by the constructor and
    /// never refreshed, so they describe positions before any move made by Run.
    /// </summary>
    public class AutoAlignAction
    {
        /// <summary>
        /// Chosen in the constructor from the option text. As the Run methods show, Center lines up
        /// horizontal midpoints and Middle lines up vertical midpoints.
        /// </summary>
        private enum AlignMode
        {
            Top,
            Center,
            Bottom,
            Left,
            Middle,
            Right,
            EqualVertical,
            EqualHorizontal
        };

        /// <summary>
        /// Every read and write goes through this transaction, so objects opened here are valid
        /// only while it is open.
        /// </summary>
        private Transaction _tr;
        private AlignMode _align;
        /// <summary>
        /// Used as UCS-to-world: world extents are mapped through its inverse into UCS, and
        /// displacements built along UCS axes are mapped back through it.
        /// </summary>
        private Matrix3d _ucsMat;
        /// <summary>
        /// One entry per selected entity or per group; each entry holds the ids to move and their
        /// combined box in UCS coordinates.
        /// </summary>
        private List<AlignItem> _allItems = new List<AlignItem>();

        public AutoAlignAction(Transaction tr, Matrix3d ucsMat, List<ObjectId> ids, string option)
        {
            _tr = tr;
            _ucsMat = ucsMat;

            // Collects ids already absorbed into a group item, so that other members of the same
            // group appearing later in ids are skipped rather than forming a second item.
            ObjectIdCollection checkedIds = new ObjectIdCollection();
            for (int i = 0; i < ids.Count; i++)
            {
                Extents3d boundBox = new Extents3d();
                ObjectId entid = ids[i];

                if (checkedIds.Contains(entid))
                    continue;

                Entity ent = _tr.GetObject(entid, OpenMode.ForRead) as Entity;
                if (!GetBoundBox(ent, ref boundBox))
                    continue;

                // If the entity belongs to any group, itemIds receives every member reached
                // through groups, the entity itself included, and boundBox grows to cover them
                // all; the whole set then moves as one item.
                ObjectIdCollection itemIds = new ObjectIdCollection();
                if (_getReactorObject(ent, ref itemIds, ref boundBox))
                {
                    foreach (ObjectId itemid in itemIds)
                        checkedIds.Add(itemid);
                    _allItems.Add(new AlignItem(itemIds, boundBox));
                }
                else
                    _allItems.Add(new AlignItem(entid, boundBox));
            }

            // Any text other than these eight labels leaves _align at its default value, Top,
            // because that is the first enum member.
            switch (option)
            {
                case "顶部对齐": _align = AlignMode.Top; break;
                case "中心对齐": _align = AlignMode.Center; break;
                case "底部对齐": _align = AlignMode.Bottom; break;
                case "左侧对齐": _align = AlignMode.Left; break;
                case "中间对齐": _align = AlignMode.Middle; break;
                case "右侧对齐": _align = AlignMode.Right; break;
                case "水平等间距": _align = AlignMode.EqualHorizontal; break;
                case "垂直等间距": _align = AlignMode.EqualVertical; break;
                default: break;
            }
        }

        /// <summary>
        /// Orders items by the top edge of their box, lowest first; RunEqualVer relies on this
        /// order to keep the first and last items fixed. Equal tops compare as 0, and List.Sort is
        /// not stable, so such items may come out in any order.
        /// </summary>
        public void SortV()
        {
            _allItems.Sort(
                delegate (AlignItem align1, AlignItem align2)
                {
                    int flag = 0;
                    if
                    (align1.BoundBox.MaxPoint.Y - align2.BoundBox.MaxPoint.Y >
                    0)
                        flag = 1;
                    else if
                        (align1.BoundBox.MaxPoint.Y - align2.BoundBox.MaxPoint.Y < 0)
                        flag = -1;
                    return flag;
                }
            );
        }

        /// <summary>
        /// Orders items by the right edge of their box, leftmost first, for RunEqualHor; ties
        /// compare as 0 and may end up in any order.
        /// </summary>
        public void SortH()
        {
            _allItems.Sort(
                delegate (AlignItem align1, AlignItem align2)
                {
                    int flag = 0;
                    if
                    (align1.BoundBox.MaxPoint.X - align2.BoundBox.MaxPoint.X >
                    0)
                        flag = 1;
                    else if
                        (align1.BoundBox.MaxPoint.X - align2.BoundBox.MaxPoint.X < 0)
                        flag = -1;
                    return flag;
                }
            );
        }

        /// <summary>
        /// Returns true when at least one persistent reactor of ent is a Group. Each member of such
        /// a group is added once to objIds and its box is merged into ext. Each newly added member
        /// is then searched in turn, so groups linked through shared members are followed
        /// transitively. The nested calls' return values are unused; only their effect on objIds
        /// and ext matters.
        /// </summary>
        bool _getReactorObject(Entity ent, ref ObjectIdCollection objIds, ref Extents3d ext)
        {
            Boolean hasReactor = false;
            ObjectIdCollection reactors = ent.GetPersistentReactorIds();

            for (int j = 0; j < reactors.Count; j++)
            {
                ObjectId reactorId = reactors[j];

                if ((_tr.GetObject(reactorId, OpenMode.ForRead)) is Group)
                {
                    ObjectIdCollection ids = ((Group)_tr.GetObject(reactorId, OpenMode.ForRead)).GetAllEntityIds();
                    hasReactor = true;

                    foreach (ObjectId id in ids)
                    {
                        // The Contains check keeps a member from being revisited, which keeps the
                        // recursion finite when groups lead back to each other.
                        if (objIds.Contains(id))
                            continue;
                        else
                        {
                            objIds.Add(id);
                            Extents3d idExt = new Extents3d();
                            Entity entity = _tr.GetObject(id, OpenMode.ForRead) as Entity;
                            if (GetBoundBox(entity, ref idExt))
                            {
                                // Both boxes are already in UCS coordinates, so they can be merged
                                // directly.
                                ext.AddExtents(idExt);
                                _getReactorObject(entity, ref objIds, ref ext);
                            }
                        }
                    }
                }
            }

            return hasReactor;
        }

        /// <summary>
        /// Appends to the block table record ownerId a closed rectangle tracing ext's X and Y
        /// limits, then registers it with the transaction. Vertices are inserted at index 0 each
        /// time, so the stored order is the reverse of the calls, and the Z values of the extents
        /// are ignored.
        /// </summary>
        protected void DrawExtends3d(ObjectId ownerId, Extents3d ext)
        {
            Polyline polyLine = new Polyline();
            polyLine.OwnerId = ownerId;
            polyLine.AddVertexAt(0, new Point2d(ext.MinPoint.X, ext.MinPoint.Y), 0, 0, 0);
            polyLine.AddVertexAt(0, new Point2d(ext.MinPoint.X, ext.MaxPoint.Y), 0, 0, 0);
            polyLine.AddVertexAt(0, new Point2d(ext.MaxPoint.X, ext.MaxPoint.Y), 0, 0, 0);
            polyLine.AddVertexAt(0, new Point2d(ext.MaxPoint.X, ext.MinPoint.Y), 0, 0, 0);
            polyLine.Closed = true;
            ((BlockTableRecord)_tr.GetObject(ownerId, OpenMode.ForWrite)).AppendEntity(polyLine);
            _tr.AddNewlyCreatedDBObject(polyLine, true);
        }

        /// <summary>
        /// Accumulates into ext the world extents of dbEnt as placed by mat, the product of the
        /// block transforms leading to it. Entities on off or frozen layers contribute nothing. A
        /// block reference contributes the union of its visible contents and attributes rather than
        /// its own extents.
        /// </summary>
        protected void _getBlockExtents(Entity dbEnt, ref Extents3d ext, ref Matrix3d mat)
        {

            if (!_isLayerOn(dbEnt.LayerId))
                return;

            if (dbEnt is BlockReference)
            {
                BlockReference br = dbEnt as BlockReference;
                // Composing parent first means an entity nested two blocks deep is placed by the
                // outer transform times the inner one.
                Matrix3d nextMat = mat * br.BlockTransform;

                using (BlockTableRecord btr = _tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
                {
                    foreach (ObjectId id in btr)
                    {
                        using (DBObject itmOb = _tr.GetObject(id, OpenMode.ForRead))
                        {
                            Entity btrEnt = itmOb as Entity;
                            if (btrEnt == null || !btrEnt.Visible)
                                continue;

                            // Non-constant definitions are not drawn in a reference, which shows
                            // AttributeReferences instead, and invisible ones are not drawn at
                            // all, so both are skipped.
                            AttributeDefinition attdef = itmOb as AttributeDefinition;
                            if (attdef != null)
                            {
                                if (!attdef.Constant || attdef.Invisible)
                                    continue;
                            }

                            _getBlockExtents(btrEnt, ref ext, ref nextMat);
                        }
                    }
                }

                // 如果块中还有属性，则也需要处理！
                if (br.AttributeCollection.Count > 0)
                {
                    // Attribute references already sit in the same space as the reference that
                    // owns them, so they are measured with mat, not with nextMat, which adds this
                    // block's own transform.
                    foreach (ObjectId id in br.AttributeCollection)
                    {
                        using (AttributeReference attrf = _tr.GetObject(id, OpenMode.ForRead) as AttributeReference)
                        {
                            if (attrf.Invisible || !attrf.Visible)
                                continue;
                            _getBlockExtents(attrf, ref ext, ref mat);
                        }
                    }
                }
            }
            else
            {
                // A uniform scale with perpendicular axes can be applied to a real copy, giving
                // the copy's exact extents. Other matrices are applied to the box instead, which
                // yields a box around the transformed corners and may be larger than the geometry.
                if (mat.IsUniscaledOrtho())
                {
                    using (Entity copy = dbEnt.GetTransformedCopy(mat))
                    {
                        // Dimensions and tables keep their graphics in a generated block, which is
                        // rebuilt so the copy's extents match its transformed state.
                        if (copy is Dimension)
                            ((Dimension)copy).RecomputeDimensionBlock(true);
                        if (copy is Table)
                            ((Table)copy).RecomputeTableBlock(true);

                        // An extents whose corners coincide within tolerance counts as empty, so
                        // the first contribution replaces it instead of being merged with that
                        // degenerate box.
                        if (_isEmptyExt(ref ext))
                        {
                            // Entities that cannot report extents throw here; the exception is
                            // swallowed and they add nothing.
                            try { ext = copy.GeometricExtents; }
                            catch { }
                        }
                        else
                        {
                            try { ext.AddExtents(copy.GeometricExtents); }
                            catch { }
                        }
                    }
                }
                else
                {
                    try
                    {
                        Extents3d cpE = dbEnt.GeometricExtents;
                        cpE.TransformBy(mat);

                        if (_isEmptyExt(ref ext))
                            ext = cpE;
                        else
                            ext.AddExtents(cpE);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// False when the layer is frozen or off; entities on such layers are left out of block
        /// extents.
        /// </summary>
        protected bool _isLayerOn(ObjectId layerId)
        {
            using (LayerTableRecord ltr = _tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord)
            {
                if (ltr.IsFrozen)
                    return false;
                if (ltr.IsOff)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Treats a box as empty when its min and max points are closer than the global point
        /// tolerance, which includes any box shrunk to a single point.
        /// </summary>
        protected bool _isEmptyExt(ref Extents3d ext)
        {
            if (ext.MinPoint.DistanceTo(ext.MaxPoint) < Tolerance.Global.EqualPoint)
                return true;
            return false;
        }

        /// <summary>
        /// Fills boundBox with the entity's box in UCS coordinates and returns true on every path
        /// shown; exceptions from GeometricExtents are not caught here. For a block reference the
        /// incoming boundBox is the starting value for accumulation, so callers pass a fresh one.
        /// </summary>
        protected bool GetBoundBox(Entity dbEnt, ref Extents3d boundBox)
        {
            if (dbEnt is BlockReference)
            {
                var mat = Matrix3d.Identity;
                _getBlockExtents(dbEnt, ref boundBox, ref mat);
            }
                
            else
                boundBox = dbEnt.GeometricExtents;

            // Transforming an axis-aligned world box yields the axis-aligned box around its
            // transformed corners, so with a rotated UCS the result can be larger than the
            // entity's own extent along the UCS axes.
            boundBox.TransformBy(_ucsMat.Inverse());

            return true;
        }

        /// <summary>
        /// Returns false without moving anything when there are no items, or when equal spacing is
        /// asked for with a single item; otherwise it moves the items and returns true. standId
        /// names a reference entity for the edge and centre modes, or ObjectId.Null to take the
        /// reference from the items; the spacing modes ignore it.
        /// </summary>
        public bool Run(ObjectId standId)
        {
            if (_allItems.Count == 0)
                return false;

            switch (_align)
            {
                case AlignMode.Top: RunTop(standId); break;
                case AlignMode.Center: RunCenter(standId); break;
                case AlignMode.Bottom: RunBottom(standId); break;
                case AlignMode.Left: RunLeft(standId); break;
                case AlignMode.Middle: RunMiddle(standId); break;
                case AlignMode.Right: RunRight(standId); break;
                case AlignMode.EqualVertical:
                    if (_allItems.Count == 1)
                        return false;
                    RunEqualVer();
                    break;
                case AlignMode.EqualHorizontal:
                    if (_allItems.Count == 1)
                        return false;
                    RunEqualHor();
                    break;
                default: break;
            }
            return true;
        }

        /// <summary>
        /// Moves every item along UCS Y so its top edge equals the reference top: the reference
        /// entity's top, or else the highest top among the items. For example, with a reference top
        /// of 10, an item whose top is 7 moves by +3.
        /// </summary>
        protected void RunTop(ObjectId standId)
        {
            double standY = double.MinValue;

            // The reference entity is measured the same way as the items, so its box is in UCS
            // coordinates too; it may itself be one of the items, which then moves by zero.
            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                        standY = boundBox.MaxPoint.Y;
                }
            }
            else
            {
                foreach (AlignItem item in _allItems)
                {
                    if (item.BoundBox.MaxPoint.Y > standY)
                        standY = item.BoundBox.MaxPoint.Y;
                }
            }

            foreach (AlignItem item in _allItems)
            {
                double translate = standY - item.BoundBox.MaxPoint.Y;

                // Every id in a group item receives the same displacement, so the group keeps its
                // internal layout.
                foreach (ObjectId id in item.ObjectIds)
                {
                    Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (movedEnt == null)
                        continue;

                    // Vector TransformBy applies only the matrix's linear part, turning a shift
                    // along the UCS Y axis into the matching world vector; the UCS origin has no
                    // effect on it.
                    Matrix3d mat = Matrix3d.Displacement(new Vector3d(0, translate, 0).TransformBy(_ucsMat));
                    movedEnt.TransformBy(mat);
                }
            }
        }

        /// <summary>
        /// Lines up horizontal midpoints: each item moves along UCS X so the midpoint of its box
        /// meets the midpoint of the reference span, taken from the reference entity or from the
        /// leftmost and rightmost edges of all items. For example, a span of 0 to 10 gives 5, and
        /// an item spanning 2 to 4 moves by +2.
        /// </summary>
        protected void RunCenter(ObjectId standId)
        {
            double standX1 = double.MaxValue, standX2 = double.MinValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        standX1 = boundBox.MinPoint.X;
                        standX2 = boundBox.MaxPoint.X;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _allItems)
                {
                    if (item.BoundBox.MinPoint.X < standX1)
                        standX1 = item.BoundBox.MinPoint.X;
                    if (item.BoundBox.MaxPoint.X > standX2)
                        standX2 = item.BoundBox.MaxPoint.X;
                }
            }

            double centerX = (standX2 + standX1) / 2;

            foreach (AlignItem item in _allItems)
            {
                double translate = centerX - ((item.BoundBox.MaxPoint.X + item.BoundBox.MinPoint.X) / 2);

                foreach (ObjectId id in item.ObjectIds)
                {
                    Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (movedEnt == null)
                        continue;

                    Matrix3d translMat = Matrix3d.Displacement(new Vector3d(translate, 0, 0).TransformBy(_ucsMat));
                    movedEnt.TransformBy(translMat);
                }
            }
        }

        /// <summary>
        /// Mirror of RunTop on bottom edges: the target is the reference entity's bottom or the
        /// lowest bottom among the items, and each item moves along UCS Y by the target minus its
        /// own bottom.
        /// </summary>
        protected void RunBottom(ObjectId standId)
        {
            double standY = double.MaxValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                        standY = boundBox.MinPoint.Y;
                }
            }
            else
            {
                foreach (AlignItem item in _allItems)
                {
                    if (item.BoundBox.MinPoint.Y < standY)
                        standY = item.BoundBox.MinPoint.Y;
                }
            }

            foreach (AlignItem item in _allItems)
            {
                double translate = standY - item.BoundBox.MinPoint.Y;

                foreach (ObjectId id in item.ObjectIds)
                {
                    Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (movedEnt == null)
                        continue;

                    Matrix3d translMat = Matrix3d.Displacement(new Vector3d(0, translate, 0).TransformBy(_ucsMat));
                    movedEnt.TransformBy(translMat);
                }
            }
        }

        /// <summary>
        /// Moves items along UCS X so each left edge meets the reference left edge, or the leftmost
        /// left edge among the items when no reference is given; an item already on that edge moves
        /// by zero.
        /// </summary>
        protected void RunLeft(ObjectId standId)
        {
            double standX = double.MaxValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                        standX = boundBox.MinPoint.X;
                }
            }
            else
            {
                foreach (AlignItem item in _allItems)
                {
                    if (item.BoundBox.MinPoint.X < standX)
                        standX = item.BoundBox.MinPoint.X;
                }
            }

            //左侧对齐，需要将每一个实体沿X正向移动至移动边界X值等于左边界
            foreach (AlignItem item in _allItems)
            {
                double translate = standX - item.BoundBox.MinPoint.X;

                foreach (ObjectId id in item.ObjectIds)
                {
                    Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (movedEnt == null)
                        continue;

                    Matrix3d translMat = Matrix3d.Displacement(new Vector3d(translate, 0, 0).TransformBy(_ucsMat));
                    movedEnt.TransformBy(translMat);
                }
            }
        }

        /// <summary>
        /// Lines up vertical midpoints, like RunCenter but along UCS Y: the reference span covers
        /// the reference entity, or runs from the lowest bottom to the highest top of the items.
        /// For example, a span of 0 to 20 gives 10, and an item spanning 12 to 16 moves by -4.
        /// </summary>
        protected void RunMiddle(ObjectId standId)
        {
            double standY1 = double.MinValue, standY2 = double.MaxValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        standY1 = boundBox.MaxPoint.Y;
                        standY2 = boundBox.MinPoint.Y;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _allItems)
                {
                    if (item.BoundBox.MaxPoint.Y > standY1)
                        standY1 = item.BoundBox.MaxPoint.Y;
                    if (item.BoundBox.MinPoint.Y < standY2)
                        standY2 = item.BoundBox.MinPoint.Y;
                }
            }

            double middleY = (standY1 + standY2) / 2;

            foreach (AlignItem item in _allItems)
            {
                double translate = middleY - ((item.BoundBox.MaxPoint.Y + item.BoundBox.MinPoint.Y) / 2);

                foreach (ObjectId id in item.ObjectIds)
                {
                    Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (movedEnt == null)
                        continue;

                    Matrix3d mat = Matrix3d.Displacement(new Vector3d(0, translate, 0).TransformBy(_ucsMat));
                    movedEnt.TransformBy(mat);
                }
            }
        }

        /// <summary>
        /// Moves items along UCS X so each right edge meets the reference right edge, or the
        /// rightmost right edge among the items.
        /// </summary>
        protected void RunRight(ObjectId standId)
        {
            double standX = double.MinValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                        standX = boundBox.MaxPoint.X;
                }
            }
            else
            {
                foreach (AlignItem item in _allItems)
                {
                    if (item.BoundBox.MaxPoint.X > standX)
                        standX = item.BoundBox.MaxPoint.X;
                }
            }

            foreach (AlignItem item in _allItems)
            {
                double translate = standX - item.BoundBox.MaxPoint.X;

                foreach (ObjectId id in item.ObjectIds)
                {
                    Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (movedEnt == null)
                        continue;
              
                    Matrix3d mat = Matrix3d.Displacement(new Vector3d(translate, 0, 0).TransformBy(_ucsMat));
                    movedEnt.TransformBy(mat);
                }
            }
        }

        /// <summary>
        /// Spreads items so the vertical gaps between neighbours are equal, while the first and
        /// last items in sorted order stay put. unitSpace is the free height inside the overall box
        /// divided by the number of gaps. Each inner item moves down by space, which accumulates
        /// how far every gap so far exceeds unitSpace.
        /// </summary>
        protected void RunEqualVer()
        {
            double sumHeight = 0;
            AlignItem preItem = null;

            SortV();

            Extents3d outerExt = _allItems.Count > 0 ? _allItems[0].BoundBox : new Extents3d();

            // The union of all boxes spans from the lowest bottom to the highest top, which fixes
            // the height the gaps must share.
            foreach (AlignItem item in _allItems)
            {
                sumHeight += item.BoundBox.MaxPoint.Y - item.BoundBox.MinPoint.Y;
                outerExt.AddExtents(item.BoundBox);
            }

            double outerHeight = outerExt.MaxPoint.Y - outerExt.MinPoint.Y;
            // Worked example: boxes 0..2, 3..4 and 8..10 give an outer height of 10, summed
            // heights of 5 and a unitSpace of 2.5. The middle item gets space 3 - 2 - 2.5 = -1.5,
            // so it moves up 1.5 to 4.5..5.5, leaving gaps of 2.5 on both sides. Run guarantees at
            // least two items, so the divisor is never zero.
            double space = 0, unitSpace = (outerHeight - sumHeight) / (_allItems.Count - 1);

            for (int i = 0; i < _allItems.Count; i++)
            {
                AlignItem item = _allItems[i];
                // The first and last items are anchors and are never moved.
                if (i != 0 && i != _allItems.Count - 1)
                {
                    space = space + item.BoundBox.MinPoint.Y - preItem.BoundBox.MaxPoint.Y - unitSpace;

                    foreach (ObjectId id in item.ObjectIds)
                    {
                        Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                        if (movedEnt != null)
                        {
                            Matrix3d translMat = Matrix3d.Displacement(new Vector3d(0, -space, 0).TransformBy(_ucsMat));
                            movedEnt.TransformBy(translMat);
                        }
                    }
                }
                // preItem keeps the previous item's original box, because boxes are not updated
                // after a move; space carries the earlier shifts forward so each gap is measured
                // against the shifted neighbour.
                preItem = item;
            }
        }

        /// <summary>
        /// Same scheme as RunEqualVer but along UCS X, ordered by right edge through SortH; the i
        /// &lt; Count - 1 test excludes the last item just as the != test does there.
        /// </summary>
        protected void RunEqualHor()
        {
            double sumWidth = 0;
            AlignItem preItem = null;

            SortH();

            Extents3d outerExt = _allItems.Count > 0 ? _allItems[0].BoundBox : new Extents3d();

            foreach (AlignItem item in _allItems)
            {
                sumWidth += item.BoundBox.MaxPoint.X - item.BoundBox.MinPoint.X;
                outerExt.AddExtents(item.BoundBox);
            }

            double outerWidth = outerExt.MaxPoint.X - outerExt.MinPoint.X;
            // For example, boxes 0..4, 6..7 and 10..12 have widths summing to 7 within an outer
            // width of 12, giving a unitSpace of 2.5. The middle item gets space 6 - 4 - 2.5 =
            // -0.5 and moves right by 0.5 to 6.5..7.5.
            double space = 0, unitSpace = (outerWidth - sumWidth) / (_allItems.Count - 1);

            for (int i = 0; i < _allItems.Count; i++)
            {
                AlignItem item = _allItems[i];
                if (i != 0 && i < _allItems.Count - 1)
                {
                    space = space + item.BoundBox.MinPoint.X - preItem.BoundBox.MaxPoint.X - unitSpace;

                    foreach (ObjectId id in item.ObjectIds)
                    {
                        Entity movedEnt = _tr.GetObject(id, OpenMode.ForWrite) as Entity;
                        if (movedEnt != null)
                        {
                            Matrix3d translMat = Matrix3d.Displacement(new Vector3d(-space, 0, 0).TransformBy(_ucsMat));
                            movedEnt.TransformBy(translMat);
                        }
                    }

                }
                preItem = item;
            }
        }
    }
}
