// Stand-in for the AutoCAD host program: opens one new drawing, loads a plug-in, calls its
// IExtensionApplication classes and runs its commands, and a few built-in ones, from lines typed at
// "Command: ". Not Autodesk's code; it draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD
{
    internal static class Host
    {
        private static readonly Dictionary<string, (Action Run, CommandFlags Flags)> commands =
            new Dictionary<string, (Action, CommandFlags)>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Lines that run as typed input: text queued by the last command.</summary>
        private static readonly Queue<string> typed = new Queue<string>();
        private static readonly List<string> queued = new List<string>();
        private static Document Document => Application.DocumentManager.MdiActiveDocument;

        /// <summary>True while a command that takes the implied selection runs.</summary>
        internal static bool UsePickSet;
        private static bool atLineStart = true;

        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: AutoCAD PLUGIN.dll [MODULE.ARX ...]");
                return 2;
            }
            Application.DocumentManager.MdiActiveDocument = new Document();
            Registry.CurrentUser.CreateSubKey(HostApplicationServices.Current.UserRegistryProductRootKey);
            // Installed modules load before the plug-in, from the host's own folder.
            foreach (string module in args.Skip(1))
                NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, module));
            Assembly plugin = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            // As on Windows, a native library that the plug-in imports is looked for in the host's folder first.
            NativeLibrary.SetDllImportResolver(plugin, (name, assembly, searchPath) =>
                NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, name), out IntPtr handle) ? handle : IntPtr.Zero);
            Load(plugin);
            while (true)
            {
                Write(atLineStart ? "Command: " : "\nCommand: ");
                string line = ReadLine();
                if (line == null || line.Trim().Equals("QUIT", StringComparison.OrdinalIgnoreCase))
                    return 0;
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                try
                {
                    if (commands.TryGetValue(words[0], out var command))
                    {
                        UsePickSet = command.Flags.HasFlag(CommandFlags.UsePickSet);
                        command.Run();
                    }
                    else
                        Execute(words);
                }
                catch (System.Exception e)
                {
                    WriteLine("\nUnhandled exception: " + e.Message);
                }
                UsePickSet = false;
                queued.ForEach(typed.Enqueue);
                queued.Clear();
            }
        }

        private static void Load(Assembly plugin)
        {
            foreach (Type type in plugin.GetTypes())
            {
                if (typeof(IExtensionApplication).IsAssignableFrom(type) && !type.IsAbstract)
                    ((IExtensionApplication)Activator.CreateInstance(type)).Initialize();
                object instance = null;
                foreach (MethodInfo method in type.GetMethods())
                    foreach (CommandMethodAttribute attribute in method.GetCustomAttributes<CommandMethodAttribute>())
                        commands[attribute.GlobalName] = (method.IsStatic
                            ? method.CreateDelegate<Action>()
                            : method.CreateDelegate<Action>(instance ??= Activator.CreateInstance(type)), attribute.Flags);
            }
        }

        /// <summary>The next typed line; echoed unless a person typed it at a terminal, so the output reads as a session.</summary>
        internal static string ReadLine()
        {
            bool fromQueue = typed.Count > 0;
            string line = fromQueue ? typed.Dequeue() : Console.ReadLine();
            if (line != null && (fromQueue || Console.IsInputRedirected))
                WriteLine(line);
            return line;
        }

        internal static void Write(string text)
        {
            Console.Write(text);
            if (text.Length > 0)
                atLineStart = text.EndsWith('\n');
        }

        internal static void WriteLine(string text) => Write(text + "\n");

        internal static void Queue(string text) => queued.Add(text);

        /// <summary>x,y or x,y,z; null when the text is not a point.</summary>
        internal static Point3d? ParsePoint(string text)
        {
            string[] parts = text.Split(',');
            var numbers = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
                return null;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
                    return null;
            return new Point3d(numbers[0], numbers[1], numbers[2]);
        }

        private static Point3d UcsPoint(string text) => ParsePoint(text) ?? throw new FormatException("Invalid point: " + text);

        private static Point3d World(Point3d ucsPoint) => ucsPoint.TransformBy(Document.Editor.CurrentUserCoordinateSystem);

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private static IEnumerable<ObjectId> Ids(IEnumerable<string> words) => words.Select(w => new ObjectId(new IntPtr(long.Parse(w))));

        private static string Text(Point3d p) => FormattableString.Invariant(
            $"({Math.Round(p.X, 6) + 0.0},{Math.Round(p.Y, 6) + 0.0},{Math.Round(p.Z, 6) + 0.0})");

        /// <summary>Runs a built-in command; its name may carry the "_." prefix.</summary>
        internal static void Execute(string[] words)
        {
            Database db = Document.Database;
            string[] args = words.Skip(1).ToArray();
            switch (words[0].TrimStart('_', '.').ToUpperInvariant())
            {
                case "RECTANG":
                    Point3d p = UcsPoint(args[0]), q = UcsPoint(args[1]);
                    var rectangle = new Polyline { Closed = true };
                    var corners = new[] { p, new Point3d(q.X, p.Y, 0), q, new Point3d(p.X, q.Y, 0) };
                    for (int i = 0; i < 4; i++)
                    {
                        Point3d corner = World(corners[i]);
                        rectangle.AddVertexAt(i, new Point2d(corner.X, corner.Y), 0, 0, 0);
                    }
                    WriteLine(db.ModelSpace.AppendEntity(rectangle).ToString());
                    break;
                case "LAYER":
                    LayerTableRecord layer = db.Objects.Values.OfType<LayerTableRecord>()
                        .FirstOrDefault(l => l.Name.Equals(args[0], StringComparison.OrdinalIgnoreCase));
                    if (layer == null)
                        db.Add(layer = new LayerTableRecord { Name = args[0] });
                    layer.IsOff = args.Contains("off", StringComparer.OrdinalIgnoreCase);
                    layer.IsFrozen = args.Contains("freeze", StringComparer.OrdinalIgnoreCase);
                    layer.IsLocked = args.Contains("lock", StringComparer.OrdinalIgnoreCase);
                    // Makes the layer current even when it is frozen, which AutoCAD refuses.
                    db.CurrentLayer = layer.ObjectId;
                    break;
                case "GROUP":
                    var group = new Group();
                    db.Add(group);
                    foreach (ObjectId id in Ids(args))
                    {
                        group.Members.Add(id);
                        db.Objects[id].Reactors.Add(group.ObjectId);
                    }
                    WriteLine(group.ObjectId.ToString());
                    break;
                case "BLOCK":
                    var block = new BlockTableRecord { Database = db, Name = args[0] };
                    db.Add(block);
                    foreach (ObjectId id in Ids(args.Skip(1)))
                    {
                        db.ModelSpace.Entities.Remove(id);
                        block.Entities.Add(id);
                        db.Objects[id].OwnerId = block.ObjectId;
                    }
                    break;
                case "INSERT":
                    BlockTableRecord definition = db.Objects.Values.OfType<BlockTableRecord>()
                        .First(b => b.Name.Equals(args[0], StringComparison.OrdinalIgnoreCase));
                    Matrix3d placement = Matrix3d.Displacement(World(UcsPoint(args[1])) - new Point3d(0, 0, 0))
                        * Matrix3d.Scaling(args.Length > 2 ? Number(args[2]) : 1);
                    WriteLine(db.ModelSpace.AppendEntity(new BlockReference(db, definition.ObjectId, placement)).ToString());
                    break;
                case "UCS":
                    // Replaces the UCS with a turn about world Z by the given degrees, where
                    // AutoCAD's UCS command asks for an option first and its Z option turns the
                    // current UCS further.
                    Document.Editor.CurrentUserCoordinateSystem = Matrix3d.RotationAboutZ(Number(args[0]) * Math.PI / 180);
                    break;
                case "LIST":
                    // Describes every model-space entity without asking for a selection, unlike
                    // AutoCAD's LIST, which asks which objects to list.
                    foreach (ObjectId id in db.ModelSpace)
                    {
                        var entity = (Entity)db.Objects[id];
                        Extents3d? box = entity.Bounds;
                        WriteLine($"{id} {entity.GetType().Name} layer {((LayerTableRecord)db.Objects[entity.LayerId]).Name} "
                            + (box.HasValue ? Text(box.Value.MinPoint) + "-" + Text(box.Value.MaxPoint) : "no extents"));
                    }
                    break;
                case "UNDO":
                    // Only committed transactions leave undo steps, so this takes back none of the
                    // built-in commands here, and each commit outside an undo mark counts as a
                    // step of its own, whereas AutoCAD's UNDO takes back whole commands.
                    db.Undo(args.Length > 0 ? (int)Number(args[0]) : 1);
                    break;
                default:
                    WriteLine($"Unknown command \"{words[0].ToUpperInvariant()}\".");
                    break;
            }
        }
    }
}
