// Stand-in for AutoCAD's .NET database API (Autodesk.AutoCAD.DatabaseServices): the drawing's objects
// and their ids, written from what the plug-ins in this repository call. Not Autodesk's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct ObjectId
    {
        private readonly IntPtr number;

        public ObjectId(IntPtr number) { this.number = number; }

        public static ObjectId Null => new ObjectId(IntPtr.Zero);
        public bool IsNull => number == IntPtr.Zero;
        /// <summary>True only for an object of the open drawing.</summary>
        public bool IsValid => Application.DocumentManager.MdiActiveDocument?.Database.Objects.ContainsKey(this) == true;

        public static bool operator ==(ObjectId a, ObjectId b) => a.number == b.number;
        public static bool operator !=(ObjectId a, ObjectId b) => a.number != b.number;
        public override bool Equals(object o) => o is ObjectId id && id == this;
        public override int GetHashCode() => number.GetHashCode();
        /// <summary>
        /// Gives the bare number, without the parentheses that AutoCAD's ObjectId.ToString puts
        /// around it.
        /// </summary>
        public override string ToString() => number.ToInt64().ToString();
    }

    public class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> ids = new List<ObjectId>();

        public ObjectIdCollection() { }
        internal ObjectIdCollection(IEnumerable<ObjectId> ids) { this.ids.AddRange(ids); }

        public int Count => ids.Count;
        public ObjectId this[int index] => ids[index];
        public int Add(ObjectId id) { ids.Add(id); return ids.Count - 1; }
        public bool Contains(ObjectId id) => ids.Contains(id);
        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum OpenMode { ForRead, ForWrite }

    public abstract class DBObject : IDisposable
    {
        internal List<ObjectId> Reactors = new List<ObjectId>();
        /// <summary>The transaction that opened it last; UpgradeOpen reports to it.</summary>
        internal Transaction OpenedBy;

        public ObjectId ObjectId { get; internal set; }
        public ObjectId OwnerId { get; set; }

        public ObjectIdCollection GetPersistentReactorIds() => new ObjectIdCollection(Reactors);

        public void UpgradeOpen() => OpenedBy.OpenForWrite(this);
        /// <summary>
        /// Does nothing here, so the object stays open for write, whereas AutoCAD's DowngradeOpen
        /// turns it back to read.
        /// </summary>
        public void DowngradeOpen() { }

        /// <summary>Closing an object of the drawing leaves it in the drawing.</summary>
        public void Dispose() { }

        /// <summary>A copy of the object's state, outside the drawing.</summary>
        internal virtual DBObject Snapshot() => (DBObject)MemberwiseClone();

        /// <summary>Puts back the state that Snapshot took (what a transaction may change).</summary>
        internal virtual void Restore(DBObject state) { }
    }

    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get; set; }
        /// <summary>
        /// Always true and cannot be set here, unlike AutoCAD, where Visible can be switched off.
        /// </summary>
        public bool Visible { get; } = true;

        /// <summary>World box of the geometry; an entity with no geometry throws, as AutoCAD does.</summary>
        public virtual Extents3d GeometricExtents => throw new InvalidOperationException("eNullExtents");

        internal Extents3d? Bounds
        {
            get
            {
                try { return GeometricExtents; }
                catch (InvalidOperationException) { return null; }
            }
        }

        /// <summary>
        /// Ignores the matrix for any entity type that does not override it, such as attributes,
        /// dimensions and tables, whereas AutoCAD transforms these entities.
        /// </summary>
        public virtual void TransformBy(Matrix3d m) { }

        public Entity GetTransformedCopy(Matrix3d m)
        {
            var copy = (Entity)Snapshot();
            copy.ObjectId = ObjectId.Null;
            copy.TransformBy(m);
            return copy;
        }
    }

    public struct Extents3d
    {
        internal Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }

        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }

        internal static Extents3d Around(IEnumerable<Point3d> points) => new Extents3d(
            new Point3d(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
            new Point3d(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));

        /// <summary>Widens this box to hold both boxes.</summary>
        public void AddExtents(Extents3d other) => this = Around(new[] { MinPoint, MaxPoint, other.MinPoint, other.MaxPoint });

        /// <summary>Becomes the box around the 8 transformed corners.</summary>
        public void TransformBy(Matrix3d m)
        {
            var corners = new List<Point3d>();
            foreach (double x in new[] { MinPoint.X, MaxPoint.X })
                foreach (double y in new[] { MinPoint.Y, MaxPoint.Y })
                    foreach (double z in new[] { MinPoint.Z, MaxPoint.Z })
                        corners.Add(new Point3d(x, y, z).TransformBy(m));
            this = Around(corners);
        }
    }

    public class Polyline : Entity
    {
        private List<Point3d> vertices = new List<Point3d>();

        public bool Closed { get; set; }

        /// <summary>
        /// Keeps only the point and drops bulge and widths, so arcs and wide segments of an AutoCAD
        /// polyline become straight, thin ones here.
        /// </summary>
        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
            => vertices.Insert(index, new Point3d(point.X, point.Y, 0));

        public override Extents3d GeometricExtents => vertices.Count == 0 ? base.GeometricExtents : Extents3d.Around(vertices);

        public override void TransformBy(Matrix3d m) => vertices = vertices.Select(p => p.TransformBy(m)).ToList();

        internal override DBObject Snapshot()
        {
            var copy = (Polyline)base.Snapshot();
            copy.vertices = new List<Point3d>(vertices);
            return copy;
        }

        internal override void Restore(DBObject state)
        {
            vertices = new List<Point3d>(((Polyline)state).vertices);
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> Entities = new List<ObjectId>();
        internal Database Database;
        internal string Name;

        /// <summary>
        /// Appends whether or not the record was opened for write, where AutoCAD throws
        /// eNotOpenForWrite.
        /// </summary>
        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = Database.Add(entity);
            entity.OwnerId = ObjectId;
            if (entity.LayerId.IsNull)
                entity.LayerId = Database.CurrentLayer;
            Entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override DBObject Snapshot()
        {
            var copy = (BlockTableRecord)base.Snapshot();
            copy.Entities = new List<ObjectId>(Entities);
            return copy;
        }

        internal override void Restore(DBObject state)
        {
            Entities = new List<ObjectId>(((BlockTableRecord)state).Entities);
        }
    }

    public class BlockReference : Entity
    {
        internal Database Database;

        public ObjectId BlockTableRecord { get; }
        public Matrix3d BlockTransform { get; private set; } = Matrix3d.Identity;
        public AttributeCollection AttributeCollection { get; } = new AttributeCollection();

        internal BlockReference(Database database, ObjectId definition, Matrix3d transform)
        {
            Database = database;
            BlockTableRecord = definition;
            BlockTransform = transform;
        }

        /// <summary>The definition's extents, taken through the block transform.</summary>
        public override Extents3d GeometricExtents
        {
            get
            {
                var boxes = ((BlockTableRecord)Database.Objects[BlockTableRecord])
                    .Select(id => ((Entity)Database.Objects[id]).Bounds)
                    .Where(b => b.HasValue)
                    .Select(b => { Extents3d e = b.Value; e.TransformBy(BlockTransform); return e; })
                    .ToList();
                if (boxes.Count == 0)
                    return base.GeometricExtents;
                return Extents3d.Around(boxes.SelectMany(b => new[] { b.MinPoint, b.MaxPoint }));
            }
        }

        public override void TransformBy(Matrix3d m) => BlockTransform = m * BlockTransform;

        internal override void Restore(DBObject state)
        {
            BlockTransform = ((BlockReference)state).BlockTransform;
        }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        /// <summary>
        /// Nothing can add to it here, so Count stays 0, while AutoCAD's collection takes
        /// attributes through AppendAttribute.
        /// </summary>
        private readonly List<ObjectId> ids = new List<ObjectId>();
        public int Count => ids.Count;
        public IEnumerator<ObjectId> GetEnumerator() => ids.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AttributeDefinition : Entity
    {
        /// <summary>
        /// Both are always false and read-only here, while AutoCAD lets them be set.
        /// </summary>
        public bool Constant { get; }
        public bool Invisible { get; }
    }

    public class AttributeReference : Entity
    {
        public bool Invisible { get; }
    }

    /// <summary>Nothing in the stand-in host draws dimensions; their block is their own geometry.</summary>
    public class Dimension : Entity
    {
        public void RecomputeDimensionBlock(bool forceUpdate) { }
    }

    /// <summary>Nothing in the stand-in host draws tables; their block is their own geometry.</summary>
    public class Table : Entity
    {
        public void RecomputeTableBlock(bool forceUpdate) { }
    }

    public class Group : DBObject
    {
        internal List<ObjectId> Members = new List<ObjectId>();
        public ObjectIdCollection GetAllEntityIds() => new ObjectIdCollection(Members);
    }

    public class LayerTableRecord : DBObject
    {
        internal string Name;
        public bool IsFrozen { get; set; }
        public bool IsOff { get; set; }
        public bool IsLocked { get; set; }
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        /// <summary>
        /// A fixed key, where AutoCAD returns the registry key of the running release and language.
        /// </summary>
        public string UserRegistryProductRootKey => @"Software\Autodesk\AutoCAD\Stand-in";
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    /// <summary>Placeholder: the plug-ins import this namespace and take no type from it.</summary>
    public class Filter { }
}
