using System;

using Autodesk.AutoCAD.DatabaseServices;

namespace CalleVik.Utilities.AutoAlign
{
    /// <summary>
    /// Align Item object
    /// </summary>
    public class AlignItem
    {
        private Extents3d boundBox = new Extents3d();
        private ObjectIdCollection objectIds = new ObjectIdCollection();

        /// <summary>
        /// Initialize new instance of AlignItem class
        /// </summary>
        /// <param name="objectId">Object ID</param>
        /// <param name="bound">Bounding Box</param>
        public AlignItem(ObjectId objectId, Extents3d bound)
        {
            objectIds.Add(objectId);
            this.boundBox = bound;
        }

        /// <summary>
        /// Initialize new instance of AlignItem class
        /// </summary>
        /// <param name="objectIds">Object ID collection</param>
        /// <param name="bound">Bounding Box</param>
        public AlignItem(ObjectIdCollection objectIds, Extents3d bound)
        {
            // The ids are copied into this item's own collection, so later changes to the caller's
            // collection do not reach it.
            foreach (ObjectId id in objectIds)
            {
                this.objectIds.Add(id);
            }
            this.boundBox = bound;
        }

        /// <summary>
        /// Get Bounding Box
        /// </summary>
        public Extents3d BoundBox
        {
            // Extents3d is a struct, so callers receive a copy.
            get
            {
                return boundBox;
            }
        }

        /// <summary>
        /// Get object ID Collection
        /// </summary>
        public ObjectIdCollection ObjectIds
        {
            // Returns the internal collection itself, so adding or removing ids through it changes
            // this item.
            get
            {
                return objectIds;
            }
        }

    }
}
