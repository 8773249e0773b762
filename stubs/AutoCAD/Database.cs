// Stand-in for AutoCAD's .NET database and transactions (Autodesk.AutoCAD.DatabaseServices): one
// drawing in memory, with rollback of what a transaction changed and the undo steps of its commits.
// Not Autodesk's code.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Database
    {
        private long nextNumber = 1;
        internal readonly Dictionary<ObjectId, DBObject> Objects = new Dictionary<ObjectId, DBObject>();
        internal readonly BlockTableRecord ModelSpace;
        internal ObjectId CurrentLayer;
        /// <summary>Each step is the list of (object, state before) that UNDO puts back.</summary>
        internal readonly List<List<(DBObject Live, DBObject Before)>> UndoSteps = new List<List<(DBObject, DBObject)>>();
        /// <summary>Open between SetUndoMark(true) and SetUndoMark(false): its commits make one step.</summary>
        private List<(DBObject Live, DBObject Before)> undoGroup;

        internal Database()
        {
            TransactionManager = new TransactionManager(this);
            CurrentLayer = Add(new LayerTableRecord { Name = "0" });
            ModelSpace = new BlockTableRecord { Database = this, Name = "*Model_Space" };
            Add(ModelSpace);
        }

        public TransactionManager TransactionManager { get; }

        internal ObjectId Add(DBObject obj)
        {
            obj.ObjectId = new ObjectId(new IntPtr(nextNumber++));
            Objects[obj.ObjectId] = obj;
            return obj.ObjectId;
        }

        internal void Record(List<(DBObject Live, DBObject Before)> changes)
        {
            if (changes.Count == 0)
                return;
            if (undoGroup != null)
                undoGroup.AddRange(changes);
            else
                UndoSteps.Add(changes);
        }

        internal void SetUndoMark(bool begin)
        {
            if (begin)
            {
                undoGroup ??= new List<(DBObject, DBObject)>();
                return;
            }
            if (undoGroup?.Count > 0)
                UndoSteps.Add(undoGroup);
            undoGroup = null;
        }

        internal void Undo(int steps)
        {
            for (; steps > 0 && UndoSteps.Count > 0; steps--)
            {
                PutBack(UndoSteps[UndoSteps.Count - 1]);
                UndoSteps.RemoveAt(UndoSteps.Count - 1);
            }
        }

        internal static void PutBack(List<(DBObject Live, DBObject Before)> changes)
        {
            for (int i = changes.Count - 1; i >= 0; i--)
                changes[i].Live.Restore(changes[i].Before);
        }
    }

    public class TransactionManager
    {
        private readonly Database database;
        internal TransactionManager(Database database) { this.database = database; }
        public Transaction StartTransaction() => new Transaction(database);
    }

    public class Transaction : IDisposable
    {
        private readonly Database database;
        private readonly List<(DBObject Live, DBObject Before)> changes = new List<(DBObject, DBObject)>();
        private bool ended;

        internal Transaction(Database database) { this.database = database; }

        /// <summary>Gives the drawing's own object; opening it for write keeps its state for rollback.</summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            DBObject obj = database.Objects[id];
            obj.OpenedBy = this;
            if (mode == OpenMode.ForWrite)
                OpenForWrite(obj);
            return obj;
        }

        internal void OpenForWrite(DBObject obj)
        {
            if (obj is Entity entity && ((LayerTableRecord)database.Objects[entity.LayerId]).IsLocked)
                throw new InvalidOperationException("eOnLockedLayer");
            if (!changes.Exists(c => c.Live == obj))
                changes.Add((obj, obj.Snapshot()));
        }

        /// <summary>AppendEntity has already put the object in the drawing.</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        public void Commit()
        {
            if (!ended)
                database.Record(changes);
            ended = true;
        }

        public void Abort()
        {
            if (!ended)
                Database.PutBack(changes);
            ended = true;
        }

        /// <summary>Without Commit, puts back every object it opened for write.</summary>
        public void Dispose() => Abort();
    }
}
