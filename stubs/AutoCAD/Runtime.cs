// Stand-in for AutoCAD's .NET runtime API (Autodesk.AutoCAD.Runtime): command attributes, the
// extension-application interface and an in-memory registry. Not Autodesk's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public static class Registry
    {
        public static RegistryKey CurrentUser { get; } = new RegistryKey();
        public static RegistryKey LocalMachine { get; } = new RegistryKey();
    }

    /// <summary>A key of the in-memory tree; names take backslash paths and ignore case.</summary>
    public class RegistryKey : IDisposable
    {
        private readonly Dictionary<string, RegistryKey> subKeys = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public RegistryKey OpenSubKey(string name) => OpenSubKey(name, false);

        /// <summary>
        /// The writable flag is ignored here, so a key opened read-only still takes SetValue,
        /// unlike Microsoft.Win32, which throws.
        /// </summary>
        public RegistryKey OpenSubKey(string name, bool writable)
        {
            RegistryKey key = this;
            foreach (string part in name.Split('\\'))
                if (!key.subKeys.TryGetValue(part, out key))
                    return null;
            return key;
        }

        public RegistryKey CreateSubKey(string name)
        {
            RegistryKey key = this;
            foreach (string part in name.Split('\\'))
            {
                if (!key.subKeys.TryGetValue(part, out RegistryKey sub))
                    key.subKeys[part] = sub = new RegistryKey();
                key = sub;
            }
            return key;
        }

        public string[] GetSubKeyNames() => subKeys.Keys.ToArray();

        public void SetValue(string name, object value, RegistryValueKind valueKind) => values[name] = value;

        /// <summary>
        /// Only a direct child is removed: the name is not split on backslashes, unlike
        /// Microsoft.Win32, which takes a path.
        /// </summary>
        public void DeleteSubKeyTree(string name)
        {
            if (!subKeys.Remove(name))
                throw new ArgumentException("The subkey does not exist: " + name);
        }

        public void Close() { }
        public void Dispose() { }
    }
}
