/*
 * Aligns or evenly spaces selected drawing entities in the current UCS, all within one open
 * transaction. A caller creates an instance with a transaction, the UCS-to-world matrix and a
 * command-name option. It then fills the item list with appendIds, appendId or appendItems and
 * calls Run, optionally passing a reference entity. Each AlignItem holds the ids that move
 * together and a bounding box that GetBoundBox has converted into UCS coordinates. Offsets are
 * therefore worked out along UCS X and Y and turned back into world vectors through _ucsMat before
 * entities move, and entities on locked layers are skipped. Item boxes keep their pre-move values
 * until regenBoundItems recomputes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace CalleVik.Utilities.AutoAlign
{
    /// <summary>
    /// Holds the transaction and the item list between calls; every method that opens objects goes
    /// through _tr, so Reinitialize must supply a live transaction before the instance is reused.
    /// </summary>
    public class AutoAlignAction
    {
        /// <summary>
        /// Set by _setOption from the command name; the first six modes move items onto one edge or
        /// centre line, and the last two spread them with equal gaps.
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
        /// Used for every GetObject here; nothing in this class commits or disposes it.
        /// </summary>
        private Transaction _tr;
        /// <summary>
        /// Takes UCS coordinates to world; its inverse turns boxes into UCS, and the matrix itself
        /// turns UCS move vectors into world vectors.
        /// </summary>
        private Matrix3d _ucsMat;
        private AlignMode _option;
        /// <summary>
        /// appendIds and appendItems replace the contents, appendId adds to them, and SortV/SortH
        /// reorder the list in place.
        /// </summary>
        private List<AlignItem> _alignItems;

        public AutoAlignAction(Transaction tr, Matrix3d ucsMat, string option)
        {
            _tr = tr;
            _ucsMat = ucsMat;
            // An option string that matches no case leaves _option at its default value, Top.
            _setOption(option);
            _alignItems = new List<AlignItem>();
        }

        public void SortV()
        {
            // Orders items by the top edge of their UCS box, lowest first; for example, tops 8, 3,
            // 5 sort to 3, 5, 8. Equal tops compare as 0, and List.Sort is not stable, so such
            // items can swap.
            _alignItems.Sort(new Comparison<AlignItem>((lhs, rhs) =>
            {
                int less = 0;

                if (lhs.BoundBox.MaxPoint.Y - rhs.BoundBox.MaxPoint.Y > 0)
                    less = 1;
                else if (lhs.BoundBox.MaxPoint.Y - rhs.BoundBox.MaxPoint.Y < 0)
                    less = -1;

                return less;
            }));
        }

        //根据水平面边界框信息排序
        public void SortH()
        {
            // Orders items by the right edge of their UCS box, smallest X first, in the same way
            // that SortV orders by top edges.
            _alignItems.Sort(new Comparison<AlignItem>((lhs, rhs) =>
            {
                int less = 0;

                if (lhs.BoundBox.MaxPoint.X - rhs.BoundBox.MaxPoint.X > 0)
                    less = 1;
                else if (lhs.BoundBox.MaxPoint.X - rhs.BoundBox.MaxPoint.X < 0)
                    less = -1;

                return less;
            }));
        }

        //获取持久关联实体
        private bool haveGroup(Entity ent, ref ObjectIdCollection reactorIds, ref Extents3d boundBox)
        {
            // Returns true if any persistent reactor of ent is a Group. For each such group, every
            // member not yet in reactorIds is recorded, its box is merged into boundBox, and that
            // member is searched the same way, so groups that share members are gathered
            // transitively.
            bool result = false;

            // Groups appear among their members' persistent reactors, which leads from an entity
            // to the groups containing it; reactors of other kinds are opened and ignored.
            ObjectIdCollection groupIds = ent.GetPersistentReactorIds();
            foreach (ObjectId id in groupIds)
            {
                DBObject dbObj = _tr.GetObject(id, OpenMode.ForRead);
                if (dbObj is Group)
                {
                    result = true;
                    ObjectIdCollection ids = (dbObj as Group).GetAllEntityIds();
                    foreach (ObjectId subid in ids)
                    {
                        // This check ends the recursion: ent is itself a member of its group and
                        // gets added here, so revisiting it finds nothing new.
                        if (!reactorIds.Contains(subid))
                        {
                            reactorIds.Add(subid);

                            Extents3d tempBoundBox = new Extents3d();
                            Entity tempEnt = _tr.GetObject(subid, OpenMode.ForRead) as Entity;
                            // GetBoundBox returns true whenever it returns normally, so each newly
                            // found member is merged and searched.
                            if (GetBoundBox(tempEnt, ref tempBoundBox))
                            {
                                boundBox.AddExtents(tempBoundBox);

                                haveGroup(tempEnt, ref reactorIds, ref boundBox);
                            }
                        }
                    }
                }
            }

            return result;
        }

        //设置对齐方式
        private void _setOption(string option)
        {
            switch (option)
            {
                case "AutoAlignT":
                    _option = AlignMode.Top;
                    break;
                case "AutoAlignC":
                    _option = AlignMode.Center;
                    break;
                case "AutoAlignB":
                    _option = AlignMode.Bottom;
                    break;
                case "AutoAlignL":
                    _option = AlignMode.Left;
                    break;
                case "AutoAlignM":
                    _option = AlignMode.Middle;
                    break;
                case "AutoAlignR":
                    _option = AlignMode.Right;
                    break;
                case "AutoAlignEV":
                    _option = AlignMode.EqualVertical;
                    break;
                case "AutoAlignEH":
                    _option = AlignMode.EqualHorizontal;
                    break;
            }
        }

        //设置事务
        internal void Reinitialize(Transaction tr, string option)
        {
            // Replaces the transaction and mode but keeps _ucsMat and the current items; an
            // unrecognized option keeps the previous mode.
            _tr = tr;
            _setOption(option);
        }

        // 追加ObjectId到对齐列表
        public void appendId(ObjectId eid)
        {
            // Measures the entity by GetBoundBox, in UCS as appendIds does, but with no group
            // expansion.
            Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
            Extents3d boundBox = new Extents3d();
            if (ent != null && GetBoundBox(ent, ref boundBox))
            {
                // Unlike appendIds, this neither clears the list nor skips ids already present, so
                // repeated calls accumulate items.
                _alignItems.Add(new AlignItem(eid, boundBox));
            }
        }

        // 追加ObjectIds到对齐列表(处理持久关联)
        public void appendIds(List<ObjectId> ids)
        {
            // Starts a fresh list, so items from a previous selection are dropped.
            _alignItems.Clear();
            // Holds ids already absorbed into a group item; a later selected member of the same
            // group is skipped. For example, selecting A and B from group {A, B, C} yields one
            // item with ids A, B, C and the union of their boxes.
            ObjectIdCollection objIdCollection = new ObjectIdCollection();
            for (int i = 0; i < ids.Count; ++i)
            {
                Extents3d boundBox = new Extents3d();
                ObjectId objectId = ids[i];
                if (objIdCollection.Contains(objectId) == false)
                {
                    Entity ent = _tr.GetObject(objectId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        ObjectIdCollection reactorIds = new ObjectIdCollection();
                        // boundBox already holds ent's own box here, and haveGroup widens it to
                        // cover every gathered member.
                        if (haveGroup(ent, ref reactorIds, ref boundBox))
                        {
                            foreach (ObjectId id in reactorIds)
                            {
                                objIdCollection.Add(id);
                            }

                            // reactorIds includes ent itself, because ent belongs to its own
                            // group.
                            _alignItems.Add(new AlignItem(reactorIds, boundBox));
                        }
                        else
                        {
                            _alignItems.Add(new AlignItem(objectId, boundBox));
                        }
                    }
                }
            }
        }

        // 追加AlignItems到对齐列表
        public void appendItems(List<AlignItem> items)
        {
            _alignItems.Clear();
            // The passed list is kept rather than copied, so later sorts in
            // RunEqualVer/RunEqualHor reorder the caller's list too; the Clear empties the list
            // the field held before.
            _alignItems = items;
        }

        // 根据选择集ObjectIds获取AlignItems对齐列表
        public List<AlignItem> getAlignItems(ObjectId[] ssIds)
        {
            // Maps a selection back to the items built earlier, in selection order, listing each
            // item once even when several of its ids were selected. Contains compares references,
            // since AlignItem defines no equality of its own.
            List<AlignItem> result = new List<AlignItem>();
            foreach (ObjectId eid in ssIds)
            {
                foreach (AlignItem item in _alignItems)
                {
                    if (item.HasId(eid))
                    {
                        if (!result.Contains(item))
                        {
                            result.Add(item);
                            // Stops the search for this id at the first unlisted item that holds
                            // it.
                            break;
                        }
                    }
                }
            }

            return result;
        }

        // 重新计算包围盒
        public void regenBoundItems()
        {
            // Boxes are stored values that the Run methods do not refresh, so call this after
            // entities have been moved or edited and before aligning them again.
            foreach (AlignItem item in _alignItems)
            {
                item.regenBoundBox(_tr, this);
            }
        }

        // 根据最小包围盒、标准包围盒绘制多段线
        protected void DrawExtends3d(ObjectId ownerId, Extents3d ext)
        {
            // Draws ext as a closed rectangle in the XY plane inside the block given by ownerId;
            // the Z values of ext are ignored.
            Polyline plExt = new Polyline();
            plExt.OwnerId = ownerId;

            // Each vertex is inserted at index 0, so the stored order is the reverse of these
            // lines: (maxX, minY), (maxX, maxY), (minX, maxY), (minX, minY).
            plExt.AddVertexAt(0, new Point2d(ext.MinPoint.X, ext.MinPoint.Y), 0, 0, 0);
            plExt.AddVertexAt(0, new Point2d(ext.MinPoint.X, ext.MaxPoint.Y), 0, 0, 0);
            plExt.AddVertexAt(0, new Point2d(ext.MaxPoint.X, ext.MaxPoint.Y), 0, 0, 0);
            plExt.AddVertexAt(0, new Point2d(ext.MaxPoint.X, ext.MinPoint.Y), 0, 0, 0);
            plExt.Closed = true;

            (_tr.GetObject(ownerId, OpenMode.ForWrite) as BlockTableRecord).AppendEntity(plExt);
            // Registers the new polyline with _tr, so it is committed or discarded together with
            // the transaction.
            _tr.AddNewlyCreatedDBObject(plExt, true);
        }

        // 获取图块实体范围（递归获取图元包围盒）
        protected void _getBlockExtents(Entity dbEnt, ref Extents3d ext, ref Matrix3d mat)
        {
            // Entities on hidden layers add nothing. This holds for nested entities and
            // attributes, and also for the top-level reference, whose box then stays as the caller
            // passed it.
            if (_isLayerOn(dbEnt.LayerId) == false)
                return;

            if (dbEnt is BlockReference)
            {
                BlockReference blockRef = dbEnt as BlockReference;
                // Accumulated transform from this definition's space to world; a reference nested
                // in another gets the outer BlockTransform times the inner one.
                Matrix3d blockMat = mat * blockRef.BlockTransform;
                using (BlockTableRecord blockDef = _tr.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
                {
                    foreach (ObjectId id in blockDef)
                    {
                        using (DBObject obj = _tr.GetObject(id, OpenMode.ForRead))
                        {
                            Entity ent = obj as Entity;
                            // Skips objects that are not entities and entities that are invisible.
                            if (ent == null || !ent.Visible)
                                continue;
                            AttributeDefinition attDef = obj as AttributeDefinition;
                            if (attDef != null)
                            {
                                // Only constant, visible attribute definitions are drawn from the
                                // definition itself; non-constant ones appear as
                                // AttributeReference objects, which are handled below.
                                if (!attDef.Constant || attDef.Invisible)
                                    continue;
                            }

                            _getBlockExtents(ent, ref ext, ref blockMat);
                        }
                    }
                }

                if (blockRef.AttributeCollection.Count > 0)
                {
                    foreach (ObjectId id in blockRef.AttributeCollection)
                    {
                        using (AttributeReference attRef = _tr.GetObject(id, OpenMode.ForRead) as AttributeReference)
                        {
                            if (!attRef.Invisible && attRef.Visible)
                            {
                                // Attribute references already sit in the reference's own space,
                                // so they use the outer mat and not blockMat.
                                _getBlockExtents(attRef, ref ext, ref mat);
                            }
                        }
                    }
                }
            }
            else
            {
                // Under uniform scale with right angles, a transformed copy can be measured
                // directly, which gives a tighter box than transforming a box; other matrices go
                // to the branch below.
                if (mat.IsUniscaledOrtho())
                {
                    //属性不正交的块包围盒不准
                    using (Entity tempEnt = dbEnt.GetTransformedCopy(mat))
                    {
                        // Dimensions and tables draw through a generated block, which is
                        // regenerated for the copy before its extents are read.
                        var dimension = tempEnt as Dimension;
                        if (null != dimension)
                            dimension.RecomputeDimensionBlock(true);

                        var table = tempEnt as Table;
                        if (null != table)
                            table.RecomputeTableBlock(true);

                        // The first contribution replaces ext instead of merging into it, because
                        // merging into the default box would pull the origin into the result.
                        if (_isEmptyExt(ref ext))
                        {
                            try
                            {
                                // The empty catch skips entities whose extents cannot be read.
                                ext = tempEnt.GeometricExtents;
                            }
                            catch { }
                        }
                        else
                        {
                            try
                            {
                                ext.AddExtents(tempEnt.GeometricExtents);
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Transforms the local box as a box, which encloses the transformed entity
                        // and can be looser than the result of the first branch.
                        Extents3d extTemp = dbEnt.GeometricExtents;
                        extTemp.TransformBy(mat);
                        if (_isEmptyExt(ref ext))
                        {
                            ext = extTemp;
                        }
                        else
                        {
                            ext.AddExtents(extTemp);
                        }
                    }
                    catch { }
                }
            }
        }

        // layer is ON and isn't FROZEN
        protected bool _isLayerOn(ObjectId layerId)
        {
            // Returns false for frozen or off layers, whose entities are not displayed and so add
            // nothing to block extents.
            using (LayerTableRecord layerRec = _tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord)
            {
                if (layerRec.IsFrozen)
                    return false;
                if (layerRec.IsOff)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The Run methods use this to leave entities on locked layers in place.
        /// </summary>
        protected bool _isLayerLock(ObjectId layerId)
        {
            using (LayerTableRecord layerRec = _tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord)
            {
                if (layerRec.IsLocked)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Treats a box whose corners coincide within the global point tolerance as empty. A fresh
        /// Extents3d has both corners at the origin; a box from a single point also counts as empty
        /// and is replaced by the next contribution.
        /// </summary>
        protected bool _isEmptyExt(ref Extents3d ext)
        {
            if (ext.MinPoint.DistanceTo(ext.MaxPoint) < Tolerance.Global.EqualPoint)
                return true;
            return false;
        }

        // 获取图元包围盒
        public bool GetBoundBox(Entity dbEnt, ref Extents3d boundBox)
        {
            // Block references are measured recursively from their contents, starting from the
            // identity matrix and the boundBox passed in; other entities use their own
            // GeometricExtents, which overwrites the passed box.
            if (dbEnt is BlockReference)
            {
                Matrix3d mat = Matrix3d.Identity;
                _getBlockExtents(dbEnt, ref boundBox, ref mat);
            }
            else
            {
                boundBox = dbEnt.GeometricExtents;
            }
            // Turns the world box into a UCS box so the Run methods can compare along UCS X and Y;
            // with a rotated UCS, this is the axis-aligned UCS box enclosing the world box.
            Matrix3d matToUcs = _ucsMat.Inverse();
            boundBox.TransformBy(matToUcs);

            // Every path that completes returns true; errors from GeometricExtents propagate as
            // exceptions instead.
            return true;
        }

        //执行对齐
        public bool Run(ObjectId standId)
        {
            // Returns false without moving anything when the list is empty; otherwise returns true
            // after the chosen mode has run.
            if (_alignItems.Count == 0)
                return false;

            switch (_option)
            {
                case AlignMode.Top:
                    RunTop(standId);
                    break;
                case AlignMode.Center:
                    RunCenter(standId);
                    break;
                case AlignMode.Bottom:
                    RunBottom(standId);
                    break;
                case AlignMode.Left:
                    RunLeft(standId);
                    break;
                case AlignMode.Middle:
                    RunMiddle(standId);
                    break;
                case AlignMode.Right:
                    RunRight(standId);
                    break;
                case AlignMode.EqualVertical:
                    // Distribution divides by Count - 1, so a single item is refused; with two
                    // items, both are fixed end items and nothing moves.
                    if (_alignItems.Count == 1)
                        return false;
                    RunEqualVer();
                    break;
                case AlignMode.EqualHorizontal:
                    if (_alignItems.Count == 1)
                        return false;
                    RunEqualHor();
                    break;
            }

            return true;
        }

        //顶端对齐
        protected void RunTop(ObjectId standId)
        {
            // The target top is the reference entity's UCS top when standId is set, otherwise the
            // highest top among the items.
            double maxY = double.MinValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        maxY = boundBox.MaxPoint.Y;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _alignItems)
                {
                    if (item.BoundBox.MaxPoint.Y > maxY)
                    {
                        maxY = item.BoundBox.MaxPoint.Y;
                    }
                }
            }

            foreach (AlignItem item in _alignItems)
            {
                // Positive values move up along UCS Y; for example, tops 10, 7, 4 give moves of 0,
                // 3, 6.
                double move = maxY - item.BoundBox.MaxPoint.Y;

                // All ids of an item share one move, so a group shifts as a unit, but members on
                // locked layers stay behind.
                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            // The vector is built in UCS and transformed by _ucsMat into world; as
                            // a vector, it picks up only the rotation and scale of the UCS, not
                            // its origin.
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(0, move, 0).TransformBy(_ucsMat));
                            // The entity was opened for read, so it is upgraded for the move and
                            // downgraded afterwards.
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }
            }
        }

        //中心对齐
        protected void RunCenter(ObjectId standId)
        {
            // The horizontal centre is the midpoint of the reference's UCS X range, or of the span
            // from the leftmost left edge to the rightmost right edge of all items.
            double maxX = double.MinValue;
            double minX = double.MaxValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        minX = boundBox.MinPoint.X;
                        maxX = boundBox.MaxPoint.X;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _alignItems)
                {
                    if (item.BoundBox.MinPoint.X < minX)
                    {
                        minX = item.BoundBox.MinPoint.X;
                    }

                    if (item.BoundBox.MaxPoint.X > maxX)
                    {
                        maxX = item.BoundBox.MaxPoint.X;
                    }
                }
            }

            double center = (maxX + minX) / 2;

            foreach (AlignItem item in _alignItems)
            {
                // Puts this item's X midpoint on center; for example, items spanning 0..20 give a
                // centre of 10, and an item at 2..6 moves by 6.
                double move = center - (item.BoundBox.MaxPoint.X + item.BoundBox.MinPoint.X) / 2;

                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(move, 0, 0).TransformBy(_ucsMat));
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }
            }
        }

        //底端对齐
        protected void RunBottom(ObjectId standId)
        {
            // The target bottom comes from the reference, or is the lowest bottom among the items.
            double minY = double.MaxValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        minY = boundBox.MinPoint.Y;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _alignItems)
                {
                    if (item.BoundBox.MinPoint.Y < minY)
                    {
                        minY = item.BoundBox.MinPoint.Y;
                    }
                }
            }

            foreach (AlignItem item in _alignItems)
            {
                // Negative values move down; for example, bottoms 0, 3, 5 give moves of 0, -3, -5.
                double move = minY - item.BoundBox.MinPoint.Y;

                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(0, move, 0).TransformBy(_ucsMat));
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }
            }
        }

        //左侧对齐
        protected void RunLeft(ObjectId standId)
        {
            // The target left edge is the reference's UCS left edge, or the smallest left edge
            // among the items.
            double minX = double.MaxValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        minX = boundBox.MinPoint.X;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _alignItems)
                {
                    if (item.BoundBox.MinPoint.X < minX)
                    {
                        minX = item.BoundBox.MinPoint.X;
                    }
                }
            }

            foreach (AlignItem item in _alignItems)
            {
                // For example, left edges 2 and 5 with a target of 2 give moves of 0 and -3.
                double move = minX - item.BoundBox.MinPoint.X;

                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(move, 0, 0).TransformBy(_ucsMat));
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }
            }
        }

        //垂直中心对齐
        protected void RunMiddle(ObjectId standId)
        {
            // The vertical centre is taken from the reference's UCS Y range, or from the combined
            // Y range of all items.
            double maxY = double.MinValue;
            double minY = double.MaxValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        maxY = boundBox.MaxPoint.Y;
                        minY = boundBox.MinPoint.Y;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _alignItems)
                {
                    if (item.BoundBox.MaxPoint.Y > maxY)
                    {
                        maxY = item.BoundBox.MaxPoint.Y;
                    }

                    if (item.BoundBox.MinPoint.Y < minY)
                    {
                        minY = item.BoundBox.MinPoint.Y;
                    }
                }
            }

            double center = (maxY + minY) / 2;

            foreach (AlignItem item in _alignItems)
            {
                // For example, a combined range of 0..10 gives a centre of 5, so an item at 6..8
                // (midpoint 7) moves by -2.
                double move = center - (item.BoundBox.MaxPoint.Y + item.BoundBox.MinPoint.Y) / 2;
                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(0, move, 0).TransformBy(_ucsMat));
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }
            }
        }

        //右侧对齐
        protected void RunRight(ObjectId standId)
        {
            // The target right edge is the reference's right edge, or the largest right edge among
            // the items.
            double maxX = double.MinValue;

            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();

                if (standId != ObjectId.Null)
                {
                    Entity ent = _tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(ent, ref boundBox))
                    {
                        maxX = boundBox.MaxPoint.X;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in _alignItems)
                {
                    if (item.BoundBox.MaxPoint.X > maxX)
                    {
                        maxX = item.BoundBox.MaxPoint.X;
                    }
                }
            }

            foreach (AlignItem item in _alignItems)
            {
                // For example, right edges 9 and 12 with a target of 12 give moves of 3 and 0.
                double move = maxX - item.BoundBox.MaxPoint.X;

                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(move, 0, 0).TransformBy(_ucsMat));
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }
            }
        }

        //垂直分布
        protected void RunEqualVer()
        {
            // Spreads items so the gaps between consecutive boxes are equal along UCS Y, keeping
            // the first and last items after sorting fixed.
            double totalHeight = 0;
            AlignItem LastItem = null;

            Extents3d orderBoundBox = new Extents3d();

            // Sorted by top edge, lowest first, so index 0 and the last index are the fixed ends.
            SortV();//根据矩形位置垂直排序
            foreach (AlignItem item in _alignItems)
            {
                // Adds up the item heights while orderBoundBox becomes the union of all boxes.
                totalHeight += item.BoundBox.MaxPoint.Y - item.BoundBox.MinPoint.Y;

                if (item == _alignItems[0])
                    orderBoundBox = item.BoundBox;
                else
                    orderBoundBox.AddExtents(item.BoundBox);
            }
            double orderTotalHeight = orderBoundBox.MaxPoint.Y - orderBoundBox.MinPoint.Y;

            double moveSum = 0;
            // The equal gap is the union height minus the summed heights, shared over Count - 1
            // gaps; overlapping items can make it negative.
            double moveDelta = (orderTotalHeight - totalHeight) / (_alignItems.Count - 1);

            for (int i = 0; i < _alignItems.Count; i++)
            {
                AlignItem item = _alignItems[i];

                // The end items are never moved; they only update LastItem.
                if (i == 0)
                {
                    LastItem = item; continue;
                }

                if (i == _alignItems.Count - 1)
                {
                    LastItem = item; continue;
                }

                // Grows by how far this item's original gap to the previous item differs from the
                // target gap; since boxes hold pre-move positions, the running total is this
                // item's shift. For A 0..2, B 3..5, C 10..12, the gap is (12-6)/2 = 3 and B adds
                // 3-2-3 = -2, so B moves up 2 to 5..7, leaving gaps of 3 and 3.
                moveSum += item.BoundBox.MinPoint.Y - LastItem.BoundBox.MaxPoint.Y - moveDelta;
                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            // Moves by -moveSum, so a gap larger than the target pulls the item
                            // down and a smaller one pushes it up.
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(0, -moveSum, 0).TransformBy(_ucsMat));
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }

                LastItem = item;
            }
        }

        //水平分布
        protected void RunEqualHor()
        {
            // Uses the same scheme as RunEqualVer along UCS X, with items sorted by right edge and
            // the first and last sorted items fixed.
            double totalWidth = 0;
            AlignItem LastItem = null;

            Extents3d orderBoundBox = new Extents3d();

            SortH();//根据矩形位置水平排序
            foreach (AlignItem item in _alignItems)
            {
                totalWidth += item.BoundBox.MaxPoint.X - item.BoundBox.MinPoint.X;

                if (item == _alignItems[0])
                    orderBoundBox = item.BoundBox;
                else
                    orderBoundBox.AddExtents(item.BoundBox);
            }
            double orderTotalWidth = orderBoundBox.MaxPoint.X - orderBoundBox.MinPoint.X;

            double moveSum = 0;
            // For example, widths of 2 at X 0..2, 5..7, 10..12 give a union width of 12 and a gap
            // of (12-6)/2 = 3.
            double moveDelta = (orderTotalWidth - totalWidth) / (_alignItems.Count - 1);

            for (int i = 0; i < _alignItems.Count; i++)
            {
                AlignItem item = _alignItems[i];

                if (i == 0)
                {
                    LastItem = item; continue;
                }

                if (i == _alignItems.Count - 1)
                {
                    LastItem = item; continue;
                }

                // In that example, the middle item adds 5-2-3 = 0 and stays; placed at 3..5
                // instead, it adds -2 and moves right by 2.
                moveSum += item.BoundBox.MinPoint.X - LastItem.BoundBox.MaxPoint.X - moveDelta;
                foreach (ObjectId eid in item.ObjectIds)
                {
                    Entity ent = _tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    //判断图层是否锁定
                    if (ent != null)
                    {
                        if (!_isLayerLock(ent.LayerId))
                        {
                            Matrix3d mat = Matrix3d.Displacement(new Vector3d(-moveSum, 0, 0).TransformBy(_ucsMat));
                            ent.UpgradeOpen();
                            ent.TransformBy(mat);
                            ent.DowngradeOpen();
                        }
                    }
                }
                LastItem = item;
            }
        }
    }
}
