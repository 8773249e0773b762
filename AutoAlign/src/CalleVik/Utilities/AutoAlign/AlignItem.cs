/*
 * Represents one alignment unit: the ids that move together and their box, which regenBoundBox
 * rebuilds from current geometry through an AutoAlignAction.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

namespace CalleVik.Utilities.AutoAlign
{
    /// <summary>
    /// 图元对齐项
    /// </summary>
    public class AlignItem
    {
        //图元ObjectId
        public ObjectIdCollection ObjectIds;
        //图元边界BoundBox
        public Extents3d BoundBox;

        public AlignItem()
        {
            ObjectIds = new ObjectIdCollection();
        }

        public AlignItem(ObjectId eid, Extents3d box)
        {
            ObjectIds = new ObjectIdCollection();
            ObjectIds.Add(eid);

            BoundBox = box;
        }

        public AlignItem(ObjectIdCollection ids, Extents3d box)
        {
            // Keeps the passed collection itself, so later changes to it show up in this item.
            ObjectIds = ids;

            BoundBox = box;
        }

        //判断是否含某eid
        public bool HasId(ObjectId eid)
        {
            if(ObjectIds.Contains(eid))
                return true;

            return false;
        }

        //重新计算boundBox包围盒(处理带修改实体)
        public void regenBoundBox(Transaction tr, AutoAlignAction oAction)
        {
            // Starts from the default box with both corners at the origin; a box still at that
            // value counts as empty, so the first member's extents replace it instead of being
            // merged with the origin.
            Extents3d boundBox = new Extents3d();
            foreach (ObjectId eid in ObjectIds)
            {
                Extents3d extents = new Extents3d();
                Entity ent = tr.GetObject(eid, OpenMode.ForRead) as Entity;
                // Measured through oAction, so the box is in that action's UCS, like the boxes
                // built by appendIds.
                if (oAction.GetBoundBox(ent, ref extents))
                {
                    if (boundBox.MinPoint == new Point3d(0.0, 0.0, 0.0)
                        && boundBox.MaxPoint == new Point3d(0.0, 0.0, 0.0))
                    {
                        boundBox = extents;
                    }
                    else
                        boundBox.AddExtents(extents);
                }
            }
            BoundBox = boundBox;
        }
    }
}
