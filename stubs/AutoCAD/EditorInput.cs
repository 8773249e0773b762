// Stand-in for AutoCAD's .NET editor API (Autodesk.AutoCAD.EditorInput): prompts read the stand-in
// host's command line. Not Autodesk's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, None, Error }

    public class Editor
    {
        private readonly Document document;
        private ObjectId[] impliedSelection = new ObjectId[0];

        internal Editor(Document document) { this.document = document; }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public void WriteMessage(string message, params object[] parameter)
            => Host.Write(string.Format(CultureInfo.InvariantCulture, message, parameter));

        /// <summary>
        /// Takes a keyword whole or by its capital letters, in any case; an empty line gives the
        /// default. Anything else is refused and asked again.
        /// </summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            KeywordCollection keywords = options.Keywords;
            string prompt = options.Message.TrimEnd() + " [" + string.Join("/", keywords) + "]"
                + (keywords.Default != null ? " <" + keywords.Default + ">" : "") + ": ";
            while (true)
            {
                Host.Write(prompt);
                string line = Host.ReadLine();
                if (line == null)
                    return new PromptResult(PromptStatus.Cancel, null);
                line = line.Trim();
                // Options.AllowNone is not read, so with no default an empty line is refused and
                // asked again, where AutoCAD returns PromptStatus.None when AllowNone is set.
                string keyword = line.Length == 0 ? keywords.Default : keywords.FirstOrDefault(k =>
                    string.Equals(k, line, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(new string(k.Where(char.IsUpper).ToArray()), line, StringComparison.OrdinalIgnoreCase));
                if (keyword != null)
                    return new PromptResult(PromptStatus.OK, keyword);
                Host.WriteLine("Invalid option keyword.");
            }
        }

        /// <summary>
        /// Ids separated by spaces, of entities in model space. A command with UsePickSet takes the
        /// implied selection, when there is one, without asking.
        /// </summary>
        public PromptSelectionResult GetSelection()
        {
            if (Host.UsePickSet && impliedSelection.Length > 0)
            {
                var picked = impliedSelection;
                impliedSelection = new ObjectId[0];
                return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(picked));
            }
            Host.Write("Select objects: ");
            string line = Host.ReadLine();
            if (line == null)
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            ObjectId[] ids = line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(word => long.TryParse(word, out long n) ? new ObjectId(new IntPtr(n)) : ObjectId.Null)
                .Where(id => document.Database.ModelSpace.Entities.Contains(id))
                .Distinct().ToArray();
            if (ids.Length == 0)
                return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        /// <summary>Reads x,y or x,y,z in the current UCS, and returns it in UCS coordinates.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            Host.Write(options.Message);
            string line = Host.ReadLine();
            if (line == null)
                return new PromptPointResult(PromptStatus.Cancel, default);
            Point3d? point = Host.ParsePoint(line.Trim());
            // Text that is not a point ends the prompt with Error, where AutoCAD reports the
            // invalid point and asks again; BasePoint and UseBasePoint are not read here.
            return new PromptPointResult(point.HasValue ? PromptStatus.OK : PromptStatus.Error, point ?? default);
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects) => impliedSelection = selectedObjects;

        public void Regen() { }

        /// <summary>Runs a built-in command at once, such as "_.UNDO", 1.</summary>
        public void Command(params object[] parameter)
            => Host.Execute(parameter.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)).ToArray());
    }

    public class KeywordCollection : IEnumerable<string>
    {
        private readonly List<string> keywords = new List<string>();
        public string Default { get; set; }
        public void Add(string globalName) => keywords.Add(globalName);
        public IEnumerator<string> GetEnumerator() => keywords.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PromptKeywordOptions
    {
        public PromptKeywordOptions(string messageAndKeywords) { Message = messageAndKeywords; }
        internal string Message { get; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AllowNone { get; set; }
    }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message) { Message = message; }
        internal string Message { get; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() => ids;
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class PromptPointResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public Point3d Value { get; }
    }
}
