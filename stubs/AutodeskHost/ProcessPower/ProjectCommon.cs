// Stand-in for the CAD host's API: plant project helpers (Autodesk.ProcessPower.Project.Common): the drawing's plant hint, relative and UNC paths.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.ProcessPower.Project.Common
{
    /// <summary>
    /// The plant hint: the Xrecord "PNP_HINT" in the dictionary "Autodesk_PNP" of the drawing's named objects. A setter writes into it
    /// at once (creating both when missing); an empty value removes the entry; a missing entry reads null.
    /// </summary>
    public sealed class PnPDrawingHintInfo
    {
        const string DictionaryKey = "Autodesk_PNP", RecordKey = "PNP_HINT";
        readonly Database db;

        public PnPDrawingHintInfo(Transaction trans, Database db) { this.db = db; }

        public string FileType { get => Get(nameof(FileType)); set => Set(nameof(FileType), value); }
        public string ProjectXML { get => Get(nameof(ProjectXML)); set => Set(nameof(ProjectXML), value); }
        public string PlantProjectXML { get => Get(nameof(PlantProjectXML)); set => Set(nameof(PlantProjectXML), value); }
        public string Version { get => Get(nameof(Version)); set => Set(nameof(Version), value); }
        public string DwgGuid { get => Get(nameof(DwgGuid)); set => Set(nameof(DwgGuid), value); }

        /// <summary>Clears the project paths and the version (the drawing keeps its type); true when one was set.</summary>
        public bool UpdateHint_OnDrawingRemovedFromProject()
        {
            var keys = new[] { nameof(ProjectXML), nameof(PlantProjectXML), nameof(Version) };
            var changed = keys.Any(k => !string.IsNullOrEmpty(Get(k)));
            if (changed)
                foreach (var k in keys)
                    Set(k, null);
            return changed;
        }

        Xrecord Hint(bool create)
        {
            var mode = create ? OpenMode.ForWrite : OpenMode.ForRead;
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(mode);
            if (!nod.Contains(DictionaryKey) && create)
                nod.SetAt(DictionaryKey, new DBDictionary());
            var pnp = nod.Contains(DictionaryKey) ? (DBDictionary)nod.GetAt(DictionaryKey).GetObject(mode) : null;
            if (pnp != null && !pnp.Contains(RecordKey) && create)
                pnp.SetAt(RecordKey, new Xrecord());
            return pnp != null && pnp.Contains(RecordKey) ? (Xrecord)pnp.GetAt(RecordKey).GetObject(mode) : null;
        }

        string Get(string key) => Hint(false) is Xrecord x && x.Data.TryGetValue(key, out var v) ? v : null;

        void Set(string key, string value)
        {
            var data = Hint(true).Data;
            if (string.IsNullOrEmpty(value))
                data.Remove(key);
            else
                data[key] = value;
        }
    }

    public static class FileHelper
    {
        /// <summary>Path of toPath relative to the folder fromDirectory (with ..\ steps); toPath itself when they share no root.</summary>
        public static string RelativePathTo(string fromDirectory, string toPath)
        {
            var separators = new[] { '\\', '/' };
            var from = fromDirectory.TrimEnd(separators).Split(separators);
            var to = toPath.Split(separators);
            var common = 0;
            while (common < from.Length && common < to.Length - 1 && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
                common++;
            if (common == 0)
                return toPath;
            var separator = toPath.Contains('\\') ? "\\" : "/";
            return string.Join(separator, Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common)));
        }
    }

    public static class ShareCollection
    {
        /// <summary>Local folder (e.g. a mapped drive "Z:") to the UNC share it stands for; empty unless a caller adds mappings.</summary>
        public static Dictionary<string, string> Mappings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The UNC form of the path through the first matching mapping; the path itself when none matches.</summary>
        public static string PathToUnc(string path)
        {
            var m = Mappings.FirstOrDefault(p => path != null && path.StartsWith(p.Key, StringComparison.OrdinalIgnoreCase));
            return m.Key == null ? path : m.Value + path.Substring(m.Key.Length);
        }
    }
}
