/*
 * Aligns or evenly spaces selected AutoCAD entities inside an open transaction, working in the
 * coordinates of a given UCS. The option string picks one of eight modes. appendIds fills a list
 * of AlignItem entries, each a single entity or a whole group, with a bounding box measured by
 * GetBoundBox; GetBoundBox walks block references recursively and maps world extents into the UCS.
 * Run dispatches to one Run method, which either lines items up on an edge or centre or spaces the
 * items between the first and last evenly. The edge or centre comes from a chosen reference entity
 * or from the items' own extents, and entities on locked layers are skipped. All lookups go
 * through the stored transaction, so it must stay open from appending through Run; Reinitialize
 * swaps it and the mode but keeps the collected items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleVik.Utilities.AutoAlign {
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.DatabaseServices.Filters;
    using Autodesk.AutoCAD.Geometry;
    public class AutoAlignAction
    {
        /// <summary>
        /// The transaction every GetObject call here goes through; it must stay open from the first
        /// append to the end of Run, and Reinitialize replaces it.
        /// </summary>
        private Transaction tr;
        /// <summary>
        /// Taken as the matrix from UCS to world: GetBoundBox applies its inverse, so every stored
        /// box is in UCS coordinates, and the Run methods push each displacement vector back
        /// through it. A vector ignores the translation part, so only the rotation of the UCS
        /// affects the moves.
        /// </summary>
        private Matrix3d curUCS;
        /// <summary>
        /// Set from the option string by setOption; top is the first member and therefore the mode
        /// of a fresh instance until a known option replaces it.
        /// </summary>
        private enum ALIGNMETH { top, center, bottom, left, middle, right,equalVer,equalHor};
        private ALIGNMETH alignmentMethod;
        /// <summary>
        /// Filled by appendIds, appendId or appendItems, and reordered in place by SortV or SortH
        /// during the equal-spacing modes.
        /// </summary>
        private List<AlignItem> alignItems = new List<AlignItem>();

        /// <summary>
        /// An option string that matches none of the cases in setOption leaves the mode at top.
        /// </summary>
        public AutoAlignAction(Transaction tr, Matrix3d ucsMat, string option)
        {
            this.tr = tr;
            curUCS = ucsMat;
            setOption(option);
        }
        /// <summary>
        /// Orders items bottom to top by the Y of their upper edge, returning only the sign of the
        /// difference; equal tops compare as 0, and List.Sort does not keep their order. Example:
        /// tops at 7, 2 and 5 end up as 2, 5, 7. RunEqualVer relies on this order to treat the
        /// first and last items as fixed ends.
        /// </summary>
        public void SortV()
        {
            alignItems.Sort((AlignItem x,AlignItem y)=> {
                int rs = 0;
                if ((x.BoundBox.MaxPoint.Y - y.BoundBox.MaxPoint.Y) > 0)
                {
                    rs = 1;
                }
                else if ((x.BoundBox.MaxPoint.Y - y.BoundBox.MaxPoint.Y) < 0)
                {
                    rs = -1;
                }
                return rs;
            });
        }
        /// <summary>
        /// Same ordering as SortV but on the X of each item's right edge, so items run left to
        /// right; RunEqualHor uses it.
        /// </summary>
        public void SortH()
        {
            alignItems.Sort((AlignItem x, AlignItem y) => {
                int rs = 0;
                if ((x.BoundBox.MaxPoint.X - y.BoundBox.MaxPoint.X) > 0)
                {
                    rs = 1;
                }
                else if ((x.BoundBox.MaxPoint.X - y.BoundBox.MaxPoint.X) < 0)
                {
                    rs = -1;
                }
                return rs;
            });

        }

        /// <summary>
        /// Returns true when any persistent reactor of entity is a Group. It collects every member
        /// id of each such group into groupMemberids and grows exts by each newly added member's
        /// box. The call recurses on each new member, so groups reached through a member's other
        /// groups are collected too. The Contains check keeps an id from being handled twice, which
        /// ends the recursion. Boxes come from GetBoundBox, so they are in UCS coordinates like the
        /// caller's exts.
        /// </summary>
        private bool getGroupMember(Entity entity, ref ObjectIdCollection groupMemberids,ref Extents3d exts)
        {
            bool isgroup = false;
            foreach (ObjectId gId in entity.GetPersistentReactorIds())
            {
                DBObject reactor = tr.GetObject(gId, OpenMode.ForRead);
                // Only Group reactors count; other persistent reactors are opened and passed over.
                if (reactor is Group)
                {
                    isgroup = true;
                    foreach (ObjectId id in (reactor as Group).GetAllEntityIds())
                    {
                        if (!groupMemberids.Contains(id))
                        {
                            groupMemberids.Add(id);
                            Extents3d ext = new Extents3d();
                            Entity en = tr.GetObject(id, OpenMode.ForRead) as Entity;
                            if (GetBoundBox(en, ref ext))
                            {
                                exts.AddExtents(ext);
                                getGroupMember(en, ref groupMemberids,ref exts);
                            }
                        }
                    }
                }
            }
            return isgroup;
        }

        /// <summary>
        /// Maps the exact, case-sensitive option strings to a mode; for an unknown string the
        /// default branch keeps whatever mode was set before.
        /// </summary>
        private void setOption(string option)
        {
            switch (option)
            {
                case "Top":
                    alignmentMethod = ALIGNMETH.top;
                    break;
                case "Center":
                    alignmentMethod = ALIGNMETH.center;
                    break;
                case "Bottom":
                    alignmentMethod = ALIGNMETH.bottom;
                    break;
                case "Left":
                    alignmentMethod = ALIGNMETH.left;
                    break;
                case "Middle":
                    alignmentMethod = ALIGNMETH.middle;
                    break;
                case "Right":
                    alignmentMethod = ALIGNMETH.right;
                    break;
                case "equalV":
                    alignmentMethod = ALIGNMETH.equalVer;
                    break;
                case "equalH":
                    alignmentMethod = ALIGNMETH.equalHor;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Points the object at a new transaction and mode while keeping curUCS and the already
        /// collected items with their earlier measured boxes.
        /// </summary>
        internal void Reinitialize(Transaction ntr, string option)
        {
            tr = ntr;
            setOption(option);
        }

        /// <summary>
        /// Measures the entity by GetBoundBox, in the current UCS, as appendIds does, but with no
        /// group expansion.
        /// </summary>
        public void appendId(ObjectId eid)
        {
            Entity entity = tr.GetObject(eid, OpenMode.ForRead) as Entity;           
            Extents3d exts = new Extents3d();
            // A lookup that is not an Entity is passed over. Unlike appendIds, the list is not
            // cleared, so repeated calls accumulate items.
            if (entity != null && GetBoundBox(entity, ref exts))
            {
                alignItems.Add(new AlignItem(eid, exts));
            }
        }
        /// <summary>
        /// Rebuilds the list from scratch. Each id becomes one item, except that an entity in a
        /// group becomes an item holding the whole group, with the union of the members' boxes.
        /// checkedIds holds ids already packed into a group item, so a later selected member of
        /// that group is skipped. Example: ids A, B, C where A and B form a group give two items,
        /// {A, B} and {C}. An id outside any group is never added to checkedIds, so listing it
        /// twice yields two items.
        /// </summary>
        public void appendIds(List<ObjectId> ids)
        {
            alignItems.Clear();
            ObjectIdCollection checkedIds = new ObjectIdCollection();
            for (int i = 0; i < ids.Count; i++)
            {
                Extents3d exts = new Extents3d();
                ObjectId eid = ids[i];
                if (!checkedIds.Contains(eid))
                {
                    Entity entity = tr.GetObject(eid, OpenMode.ForRead) as Entity;
                    // GetBoundBox sets exts to the entity's own box; getGroupMember then widens it
                    // with the members' boxes.
                    if (GetBoundBox(entity, ref exts)) {
                        ObjectIdCollection groupMemberids = new ObjectIdCollection();
                        if (getGroupMember(entity, ref groupMemberids, ref exts))
                        {
                            foreach (ObjectId memberId in groupMemberids)
                            {
                                
                                // Recorded here so the outer loop skips these members when they
                                // appear later in ids.
                                checkedIds.Add(memberId);
                            }
                            alignItems.Add(new AlignItem(groupMemberids, exts));
                        }
                        else
                        {
                            alignItems.Add(new AlignItem(eid, exts));
                        }                       
                    }
                }                
            }

        }

        /// <summary>
        /// Clear runs on the old list object before the field is repointed, so a list passed in by
        /// an earlier appendItems call is emptied too. Afterwards the field and the caller share
        /// items, and sorting here reorders the caller's list.
        /// </summary>
        public void appendItems(List<AlignItem> items)
        {
            alignItems.Clear();
            alignItems = items;
        }

        /// <summary>
        /// For each selected id, picks the first item whose HasId matches and that is not already
        /// in the result. The result lists each item once, in the order its first selected id
        /// appears. Example: with items {A, B} and {C} and ssIds B, C, A, the result is {A, B} then
        /// {C}; A finds its only item already taken and adds nothing.
        /// </summary>
        public List<AlignItem> getAlignItems(ObjectId[] ssIds)
        {
            List<AlignItem> selectedItems = new List<AlignItem>();
            foreach (ObjectId eId in ssIds)
            {
                foreach (AlignItem item in alignItems)
                {
                    if (item.HasId(eId))
                    {
                        if (!selectedItems.Contains(item))
                        {
                            selectedItems.Add(item);
                            break;
                        }
                    }
                }                
            }
            return selectedItems;
        }

        /// <summary>
        /// Passes the current transaction and this object to each item's regenBoundBox; the Run
        /// methods do not change any item's BoundBox themselves.
        /// </summary>
        public void regenBoundItems()
        {
            foreach (AlignItem item in alignItems) {
                item.regenBoundBox(tr,this);
            }
        }
        /// <summary>
        /// 框线示范
        /// </summary>
        protected void DrawExtends3d(ObjectId ownerId, Extents3d ext) {
            // Builds the box outline as a closed lightweight polyline in the block table record
            // ownerId, using only the X and Y of ext as given. Each vertex is inserted at index 0,
            // so the stored order is the reverse of the calls.
            Polyline pl = new Polyline();
            pl.OwnerId = ownerId;
            pl.AddVertexAt(0, new Point2d(ext.MinPoint.X,ext.MinPoint.Y), 0, 0,0);
            pl.AddVertexAt(0, new Point2d(ext.MinPoint.X, ext.MaxPoint.Y), 0, 0, 0);
            pl.AddVertexAt(0, new Point2d(ext.MaxPoint.X, ext.MaxPoint.Y), 0, 0, 0);
            pl.AddVertexAt(0, new Point2d(ext.MaxPoint.X, ext.MinPoint.Y), 0, 0, 0);
            pl.Closed = true;          
            (tr.GetObject(ownerId, OpenMode.ForWrite) as BlockTableRecord).AppendEntity(pl);
            // Registers the new polyline with the transaction, so it is committed or discarded
            // together with the other changes.
            tr.AddNewlyCreatedDBObject(pl, true);
        }
        /// <summary>
        /// 往下搜索 块包裹的实体信息 比较耗时
        /// </summary>
        protected void _getBlockExtents(Entity dbEnt, ref Extents3d ext,
            ref Matrix3d mat)
        {
            // Ignore this entity if its layer is off
            if (!_isLayerOn(dbEnt.LayerId))
                return;
            // The layer test above runs first, so an insert on an off or frozen layer adds
            // nothing, its contents included. For an insert, the definition's entities are walked
            // with mat composed with the BlockTransform, so nested inserts accumulate their
            // transforms down the recursion. Every level grows the same caller's ext through ref.
            if (dbEnt is BlockReference)
            {    
                BlockReference blkRef = dbEnt as BlockReference;
                Matrix3d blockMat;
                    // The outer matrix times the insert's transform maps definition coordinates
                    // into the space of the outermost call; for a top-level call from GetBoundBox
                    // that is world space.
                    blockMat = mat * blkRef.BlockTransform;
                    using (var blockTableRecord = tr.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
                    {
                        foreach (var id in blockTableRecord)
                        {
                            using (DBObject dbobj = tr.GetObject(id, OpenMode.ForRead))
                            {
                                Entity blockEnt = dbobj as Entity;
                                // Objects in the definition that are not entities, or are
                                // invisible, add nothing.
                                if ((null == blockEnt) || (!blockEnt.Visible))
                                    continue;
                                AttributeDefinition attDef = blockEnt as AttributeDefinition;
                                if (null != attDef)
                                {
                                    // Only constant, visible attribute definitions are measured
                                    // from the definition itself; the others are left to the
                                    // AttributeReference objects handled below.
                                    if (!attDef.Constant || attDef.Invisible)
                                        continue;
                                }
                                _getBlockExtents(blockEnt, ref ext, ref blockMat);
                            }
                        }
                    }
                    // Attribute references are measured with mat rather than blockMat because they
                    // already sit in the insert's own coordinate space, not the definition's.
                    if (blkRef.AttributeCollection.Count > 0)
                    {
                        foreach (ObjectId objId in blkRef.AttributeCollection)
                        {
                            using (AttributeReference attRef = tr.GetObject(objId, OpenMode.ForRead) as AttributeReference)
                            {
                                if (attRef.Invisible)
                                    continue;
                                if (!attRef.Visible)
                                    continue;
                                _getBlockExtents(attRef, ref ext, ref mat);
                            }
                        }
                    }                
            }
            else
            {
                // A uniformly scaled orthogonal matrix can be applied to a copy of the entity, so
                // the extents follow the transformed geometry itself; any other matrix goes to the
                // branch below.
                if (mat.IsUniscaledOrtho())
                {
                    using (Entity entTransformed = dbEnt.GetTransformedCopy(mat))
                    {
                        // Dimensions don't override GetTransformedCopy(), instead
                        // they are implemented to use RecomputeDimensionBlock()
                        // with forceUpdate = false when mat is called with MapInto()
                        // if the Dimension has an associated block. For this reason
                        // we need to force a recompute to apply the transform in
                        // this case (e.g. when inserting the dwg as a block).
                        // The other approach would be to ignore the transform
                        // of the associated block, but dimension blocks are drawn we
                        // include them.
                        // 
                        // This also applies to Tables, which do not override 
                        // GetTransformedCopy().
                        if (entTransformed is Dimension)
                            (entTransformed as Dimension).RecomputeDimensionBlock(true);
                        if (entTransformed is Table)
                            (entTransformed as Table).RecomputeTableBlock(true);
                        // The first measured box replaces ext instead of being merged, so the
                        // starting Extents3d does not stretch the result. An entity whose
                        // GeometricExtents throws is left out silently.
                        if (_isEmptyExt(ref ext))
                        {
                            try
                            {
                                ext = entTransformed.GeometricExtents;
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                ext.AddExtents(entTransformed.GeometricExtents);
                            }
                            catch
                            {
                            } 
                        }
                    }
                }
                else
                {
                    // GetTransformedCopy cannot handle non-uniform scaling, so apply
                    // the matrix on the extents
                    try
                    {
                        // Here the entity's own box is transformed instead of its geometry, so the
                        // result may be larger than the transformed geometry needs.
                        Extents3d tempExt = dbEnt.GeometricExtents;
                        tempExt.TransformBy(mat);
                        if (_isEmptyExt(ref ext))
                        {
                            ext = tempExt;
                        }
                        else
                        {
                            ext.AddExtents(tempExt);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 图层是否打开且未冻结
        /// </summary>
        protected bool _isLayerOn(ObjectId layerId)
        {
            // An entity counts as shown only when its layer is neither frozen nor off;
            // _getBlockExtents uses this to leave hidden geometry out of the box.
            using (var ltr = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord)
            {
                if (ltr.IsFrozen)
                    return false;
                if (ltr.IsOff)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when the layer is locked; every Run method skips such entities and leaves them
        /// where they are.
        /// </summary>
        protected bool _isLayerLock(ObjectId layerId)
        {
            using (var ltr = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord)
            {
                if (ltr.IsLocked)
                {
                    return true;
                }
            }         
            return false;
        }

        // Internal function to determine if an Extents3d is effectively empty
        protected bool _isEmptyExt(ref Extents3d ext)
        {
            // A box counts as empty when its corners lie within the global point tolerance of each
            // other, so a box around a single point is empty too.
            return ext.MinPoint.DistanceTo(ext.MaxPoint) < Tolerance.Global.EqualPoint;
        }

        /// <summary>
        /// Measures an entity in UCS coordinates. Block references go through the recursive walk
        /// from the identity matrix, anything else through GeometricExtents. The world box is then
        /// mapped by the inverse of curUCS. Every path returns true. Example: with a UCS that only
        /// moves the origin to world (100, 0, 0), a world box from X 100 to 110 comes back as X 0
        /// to 10.
        /// </summary>
        public bool GetBoundBox(Entity dbEnt, ref Extents3d boundBox)
        {
            if (dbEnt is BlockReference)
            {
                Matrix3d idt = Matrix3d.Identity;
              _getBlockExtents(dbEnt, ref boundBox, ref idt);
            }
            else
            {
              boundBox = dbEnt.GeometricExtents;
            }
            boundBox.TransformBy(curUCS.Inverse());
            return true;
        }
        
        /// <summary>
        /// Returns false with no items, and for the two equal-spacing modes when there is only one
        /// item. Otherwise it returns true after running the mode, whether or not any entity moved.
        /// </summary>
        public bool Run(ObjectId standId)
        {
            if (alignItems.Count == 0)
            {
                return false;
            }
            switch (alignmentMethod)
            {
                case ALIGNMETH.top:
                    RunTop(standId);
                    break;
                case ALIGNMETH.center:
                    RunCenter(standId);
                    break;
                case ALIGNMETH.bottom:
                    RunBottom(standId);
                    break;
                case ALIGNMETH.left:
                    RunLeft(standId);
                    break;
                case ALIGNMETH.middle:
                    RunMiddle(standId);
                    break;
                case ALIGNMETH.right:
                    RunRight(standId);
                    break;
                case ALIGNMETH.equalVer:
                    // Spacing needs two fixed end items; this also keeps the division by Count - 1
                    // away from zero.
                    if (alignItems.Count==1)
                    {
                        return false;
                    }
                    RunEqualVer();
                    break;
                case ALIGNMETH.equalHor:
                    if (alignItems.Count == 1)
                    {
                        return false;
                    }
                    RunEqualHor();
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Lines up top edges. The target Y is the reference entity's top when standId is set,
        /// otherwise the highest top among the items. Example: tops at 5 and 8 with no reference
        /// give 8, so the first item moves up 3 and the second stays. All entities of an item move
        /// by the same vector.
        /// </summary>
        protected void RunTop(ObjectId standId)
        {
            //顶对齐取的最高点,默认取的是其他对象的最高点设置进行对齐
            double MaxPointY = Double.MinValue;
            if (standId != ObjectId.Null)//如果选择了对齐点，陆续求最高
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity entity = tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(entity, ref boundBox))
                    {
                        MaxPointY = (boundBox.MaxPoint).Y;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in alignItems)
                {
                    if ((item.BoundBox.MaxPoint).Y > MaxPointY)
                    {
                        MaxPointY = (item.BoundBox.MaxPoint).Y;
                    }
                }
            }           
            foreach (AlignItem item in alignItems)
            {
                // The vector is built in UCS coordinates and turned into a world direction through
                // curUCS, so the move follows the UCS Y axis.
                Matrix3d m = Matrix3d.Displacement(new Vector3d(0, MaxPointY - item.BoundBox.MaxPoint.Y, 0).TransformBy(curUCS));
                foreach (ObjectId id in item.ObjectIds)
                {
                    var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null)
                    {
                        continue;
                    }
                    // A locked-layer entity is skipped, while the other entities of the same item
                    // still move.
                    if (_isLayerLock(entity.LayerId))
                    {
                        continue;
                    }
                    // Opened for read and upgraded just for the move, then downgraded so the
                    // object goes back to read state within the transaction.
                    entity.UpgradeOpen();
                    entity.TransformBy(m);
                    entity.DowngradeOpen();
                }
            }
        }
        /// <summary>
        /// Lines up horizontal centres on the midpoint of a span: the reference entity's X range,
        /// or with no reference the combined X range of all items. Example: boxes at X 0 to 4 and
        /// 10 to 20 give a span of 0 to 20 and middleX 10, so the first item (centre 2) moves by +8
        /// and the second (centre 15) by -5.
        /// </summary>
        protected void RunCenter(ObjectId standId)
        {
            //中心对齐的左右缘线
            double MaxPointX = Double.MinValue;
            double MinPointX = Double.MaxValue;
            if (standId != ObjectId.Null)//计算基准线的X轴最高值和最低值
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity entity = tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(entity, ref boundBox))
                    {
                        MinPointX = boundBox.MinPoint.X;
                        MaxPointX = boundBox.MaxPoint.X;
                    }
                }
            }
            else
            {
                //没有基准线计算对齐边界线
                foreach (AlignItem item in alignItems)
                {
                    if (item.BoundBox.MinPoint.X < MinPointX)
                    {
                        MinPointX = item.BoundBox.MinPoint.X;
                    }
                    if (item.BoundBox.MaxPoint.X > MaxPointX)
                    {
                        MaxPointX = item.BoundBox.MaxPoint.X;
                    }
                }
                
            }
            double middleX = (MaxPointX + MinPointX) / 2;
            foreach (AlignItem item in alignItems)
            {
                Matrix3d m = Matrix3d.Displacement(new Vector3d(middleX - (item.BoundBox.MaxPoint.X + item.BoundBox.MinPoint.X) / 2, 0, 0).TransformBy(curUCS));
                foreach (ObjectId id in item.ObjectIds)
                {
                    var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null)
                    {
                        continue;
                    }
                    if (_isLayerLock(entity.LayerId))
                    {
                        continue;
                    }
                    entity.UpgradeOpen();
                    entity.TransformBy(m);
                    entity.DowngradeOpen();
                }
            }
        }
        /// <summary>
        /// Lines up bottom edges on the reference entity's bottom, or on the lowest bottom among
        /// the items; each item moves by the target minus its own MinPoint.Y.
        /// </summary>
        protected void RunBottom(ObjectId standId)
        {
            //底对齐的下底线
            double MinPointY = Double.MaxValue;
            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity entity = tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(entity, ref boundBox))
                    {
                        MinPointY = (boundBox.MinPoint).Y;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in alignItems)
                {
                    if ((item.BoundBox.MinPoint).Y < MinPointY)
                    {
                        MinPointY = (item.BoundBox.MinPoint).Y;
                    }

                }
            }
            foreach (AlignItem item in alignItems)
            {
                Matrix3d m = Matrix3d.Displacement(new Vector3d(0, MinPointY - item.BoundBox.MinPoint.Y, 0).TransformBy(curUCS));
                foreach (ObjectId id in item.ObjectIds)
                {
                    var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null)
                    {
                        continue;
                    }
                    if (_isLayerLock(entity.LayerId))
                    {
                        continue;
                    }
                    entity.UpgradeOpen();
                    entity.TransformBy(m);
                    entity.DowngradeOpen();
                }
            }
        }
        /// <summary>
        /// Lines up left edges on the reference entity's left edge, or on the smallest MinPoint.X
        /// among the items.
        /// </summary>
        protected void RunLeft(ObjectId standId)
        {
            //左对齐的左缘线
            double MinPointX = Double.MaxValue;
            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity entity = tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(entity, ref boundBox))
                    {
                        MinPointX = (boundBox.MinPoint).X;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in alignItems)
                {
                    if ((item.BoundBox.MinPoint).X < MinPointX)
                    {
                        MinPointX = (item.BoundBox.MinPoint).X;
                    }

                }
            }
            foreach (AlignItem item in alignItems)
            {
                Matrix3d m = Matrix3d.Displacement(new Vector3d(MinPointX - item.BoundBox.MinPoint.X, 0, 0).TransformBy(curUCS));
                foreach (ObjectId id in item.ObjectIds)
                {
                    var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null)
                    {
                        continue;
                    }
                    if (_isLayerLock(entity.LayerId))
                    {
                        continue;
                    }
                    entity.UpgradeOpen();
                    entity.TransformBy(m);
                    entity.DowngradeOpen();
                }
            }
        }
        /// <summary>
        /// Lines up vertical centres on the midpoint of the reference entity's Y range, or of the
        /// combined Y range of all items. Example: boxes at Y 0 to 2 and 6 to 10 give middleY 5;
        /// the first item (centre 1) moves up 4 and the second (centre 8) moves down 3.
        /// </summary>
        protected void RunMiddle(ObjectId standId)
        {
            //中间对齐的上缘线和下缘线
            double MaxPointY = Double.MinValue;
            double MinPointY = Double.MaxValue;
            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity entity = tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(entity, ref boundBox))
                    {
                        MaxPointY = (boundBox.MaxPoint).Y;
                        MinPointY = (boundBox.MinPoint).Y;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in alignItems)
                {
                    if ((item.BoundBox.MaxPoint).Y > MaxPointY)
                    {
                        MaxPointY = (item.BoundBox.MaxPoint).Y;
                    }
                    if ((item.BoundBox.MinPoint).Y < MinPointY)
                    {
                        MinPointY = (item.BoundBox.MinPoint).Y;
                    }

                }
            }
            double middleY = (MaxPointY + MinPointY) / 2;
            foreach (AlignItem item in alignItems)
            {
                Matrix3d m = Matrix3d.Displacement(new Vector3d(0, middleY - ((item.BoundBox.MaxPoint).Y + (item.BoundBox.MinPoint).Y) / 2, 0).TransformBy(curUCS));
                foreach (ObjectId id in item.ObjectIds)
                {
                    var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null)
                    {
                        continue;
                    }
                    if (_isLayerLock(entity.LayerId))
                    {
                        continue;
                    }
                    entity.UpgradeOpen();
                    entity.TransformBy(m);
                    entity.DowngradeOpen();
                }
            }
        }
        /// <summary>
        /// Lines up right edges on the reference entity's right edge, or on the largest MaxPoint.X
        /// among the items.
        /// </summary>
        protected void RunRight(ObjectId standId)
        {
            //对齐右缘线
            double MaxPointX = Double.MinValue;
            if (standId != ObjectId.Null)
            {
                Extents3d boundBox = new Extents3d();
                if (standId != ObjectId.Null)
                {
                    Entity entity = tr.GetObject(standId, OpenMode.ForRead) as Entity;
                    if (GetBoundBox(entity, ref boundBox))
                    {
                        MaxPointX = (boundBox.MaxPoint).X;
                    }
                }
            }
            else
            {
                foreach (AlignItem item in alignItems)
                {
                    if ((item.BoundBox.MaxPoint).X > MaxPointX)
                    {
                        MaxPointX = (item.BoundBox.MaxPoint).X;
                    }
                }
            }
            foreach (AlignItem item in alignItems)
            {
                Matrix3d m = Matrix3d.Displacement(new Vector3d(MaxPointX - item.BoundBox.MaxPoint.X, 0, 0).TransformBy(curUCS));
                foreach (ObjectId id in item.ObjectIds)
                {
                    var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (entity == null)
                    {
                        continue;
                    }
                    if (_isLayerLock(entity.LayerId))
                    {
                        continue;
                    }
                    entity.UpgradeOpen();
                    entity.TransformBy(m);
                    entity.DowngradeOpen();
                }
            }
        }
        /// <summary>
        /// Keeps the lowest and highest items (by top edge, after SortV) in place and shifts the
        /// items between them so all gaps are equal. unitSpace is the free height of the overall
        /// span divided by the number of gaps. Example: boxes at Y 0 to 10, 12 to 22 and 40 to 50
        /// give totalHeight 30, outer height 50 and unitSpace 10. The middle item gets
        /// currentHeight 12 - 10 - 10 = -8 and moves up 8 to span 20 to 30, leaving gaps of 10 and
        /// 10.
        /// </summary>
        protected void RunEqualVer()
        {
            //纵向平均

            double totalHeight = 0;
            AlignItem preItem = null;
            // outerExt starts from whichever item is first before sorting; after the loop it is
            // the union of all boxes either way.
            Extents3d outerExt = alignItems[0].BoundBox;
            SortV();
            foreach (AlignItem item in alignItems)
            {
                totalHeight += item.BoundBox.MaxPoint.Y - item.BoundBox.MinPoint.Y;
                outerExt.AddExtents(item.BoundBox);
            }
            double outerHeight = outerExt.MaxPoint.Y - outerExt.MinPoint.Y;
            // When the boxes overlap by more than they leave free, unitSpace is negative, and the
            // middle items end up overlapping by that amount.
            double currentHeight = 0, unitSpace= (outerHeight - totalHeight)/(alignItems.Count-1);
            for (int i = 0; i < alignItems.Count; i++)
            {
                AlignItem item = alignItems[i];
                if (i != 0 && i != alignItems.Count - 1)
                {
                    // preItem still has its box from before any move, so the shift has to be the
                    // running total over all earlier middle items rather than this gap alone.
                    currentHeight += item.BoundBox.MinPoint.Y - preItem.BoundBox.MaxPoint.Y - unitSpace;
                    foreach (ObjectId id in item.ObjectIds)
                    {
                        var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (entity == null)
                        {
                            continue;
                        }
                        if (_isLayerLock(entity.LayerId))
                        {
                            continue;
                        }
                        entity.UpgradeOpen();
                        entity.TransformBy(Matrix3d.Displacement(new Vector3d(0, -currentHeight, 0).TransformBy(curUCS)));
                        entity.DowngradeOpen();
                    }
                }
                preItem = item;
            }
        }

        /// <summary>
        /// Horizontal counterpart of RunEqualVer: it orders items by right edge with SortH and
        /// moves the middle items along the UCS X axis. Example: boxes at X 0 to 4, 5 to 7 and 20
        /// to 24 give totalWidth 10, outerWidth 24 and unitSpace 7. The middle item gets
        /// currentWidth 5 - 4 - 7 = -6 and moves right 6 to span 11 to 13, leaving gaps of 7 and 7.
        /// </summary>
        protected void RunEqualHor()
        {
            //横向平均
            double totalWidth = 0;
            AlignItem preItem = null;
            Extents3d outerExt = alignItems[0].BoundBox;
            SortH();
            foreach (AlignItem item in alignItems)
            {
                totalWidth += item.BoundBox.MaxPoint.X - item.BoundBox.MinPoint.X;
                outerExt.AddExtents(item.BoundBox);
            }
            double outerWidth = outerExt.MaxPoint.X - outerExt.MinPoint.X;
            double currentWidth = 0,unitSpace = (outerWidth - totalWidth) / (alignItems.Count - 1);
            for (int i = 0; i < alignItems.Count; i++)
            {
                AlignItem item = alignItems[i];
                // i < Count - 1 excludes the last item just as the != test in RunEqualVer does, so
                // both end items stay fixed.
                if (i != 0 && i < alignItems.Count - 1)
                {
                    currentWidth += item.BoundBox.MinPoint.X - preItem.BoundBox.MaxPoint.X - unitSpace;
                    foreach (ObjectId id in item.ObjectIds)
                    {
                        var entity = tr.GetObject(id, OpenMode.ForRead) as Entity;
                        if (entity == null)
                        {
                            continue;
                        }
                        if (_isLayerLock(entity.LayerId))
                        {
                            continue;
                        }
                        entity.UpgradeOpen();
                        entity.TransformBy( Matrix3d.Displacement(new Vector3d(-currentWidth, 0, 0).TransformBy(curUCS)));
                        entity.DowngradeOpen();
                    }
                }
                preItem = item;
            }
        }
    }
}
