// Stand-in for the CAD host's API: the drawing database (Autodesk.AutoCAD.DatabaseServices), kept in memory, saved as a small XML file.
// Building a drawing: new Database(true, true) has a block table (with the two layouts) and a named-object dictionary; add to them with
// ((BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite)).Add(new BlockTableRecord { Name, PathName, IsFromExternalReference, ReferenceCount, ... })
// and ((DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite)).SetAt(key, obj) (images: RasterImageDef.CreateImageDictionary(db),
// underlays: key UnderlayDefinition.GetDictionaryKey(typeof(PdfDefinition))); then SaveAs(file, DwgVersion.Current). Objects change at once:
// transactions only hand them out. Every SaveAs stamps the drawing with a new save-timestamp guid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum DwgVersion { Current }

    public sealed class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        public string UserRegistryProductRootKey { get; set; } = @"Software\Autodesk\HostStandIn";
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }

        public long Value { get; }
    }

    public struct ObjectId
    {
        internal readonly DBObject obj;

        internal ObjectId(DBObject o) { obj = o; }

        public static ObjectId Null => default;
        public bool IsNull => obj == null;
        public Handle Handle => obj?.Handle ?? default;
        public Database Database => obj?.Database;

        public DBObject GetObject(OpenMode mode) => new OpenCloseTransaction().GetObject(this, mode);
    }

    public sealed class ObjectIdCollection : Collection<ObjectId> { }

    public abstract class DBObject : IDisposable
    {
        public Handle Handle { get; internal set; }
        public ObjectId ObjectId => new ObjectId(this);
        public Database Database { get; internal set; }

        public void Dispose() { }

        internal virtual IEnumerable<XElement> Entries() => Enumerable.Empty<XElement>();

        internal virtual void ReadEntries(XElement e, Database db) { }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        readonly List<ObjectId> records = new List<ObjectId>();

        public ObjectId Add(SymbolTableRecord record)
        {
            records.Add(Database.AddObject(record));
            return record.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator() => records.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override IEnumerable<XElement> Entries() => records.Select(i => new XElement("Entry", new XAttribute("Handle", i.Handle.Value)));

        internal override void ReadEntries(XElement e, Database db) => records.AddRange(e.Elements("Entry").Select(x => db.IdOf((long)x.Attribute("Handle"))));
    }

    public sealed class BlockTable : SymbolTable { }

    public sealed class BlockTableRecord : SymbolTableRecord
    {
        public bool IsAnonymous { get; set; }
        public bool IsLayout { get; set; }
        public bool IsFromExternalReference { get; set; }
        public bool IsFromOverlayReference { get; set; }
        public bool IsUnloaded { get; set; }
        public string PathName { get; set; }
        /// <summary>Number of block references inserting this block (the stand-in keeps no entities).</summary>
        public int ReferenceCount { get; set; }

        /// <summary>
        /// Gives ReferenceCount null ids in this stub, whereas the host returns the ids of the
        /// actual block references inserting the block.
        /// </summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var ids = new ObjectIdCollection();
            for (var i = 0; i < ReferenceCount; i++)
                ids.Add(ObjectId.Null);
            return ids;
        }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }

        public string Key { get; }
        public ObjectId Value { get; }
    }

    public sealed class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string key) => entries.ContainsKey(key);

        public ObjectId GetAt(string key) => entries.TryGetValue(key, out var id) ? id : throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound, key);

        public ObjectId SetAt(string key, DBObject value) => entries[key] = Database.AddObject(value);

        public IEnumerator<DBDictionaryEntry> GetEnumerator() => entries.Select(p => new DBDictionaryEntry(p.Key, p.Value)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override IEnumerable<XElement> Entries() => entries.Select(p => new XElement("Entry", new XAttribute("Key", p.Key), new XAttribute("Handle", p.Value.Handle.Value)));

        internal override void ReadEntries(XElement e, Database db)
        {
            foreach (var x in e.Elements("Entry"))
                entries[(string)x.Attribute("Key")] = db.IdOf((long)x.Attribute("Handle"));
        }
    }

    /// <summary>Named text values (the stand-in's plant data records, e.g. the drawing hint).</summary>
    public sealed class Xrecord : DBObject
    {
        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();

        internal override IEnumerable<XElement> Entries() => Data.Select(p => new XElement("Entry", new XAttribute("Key", p.Key), new XAttribute("Value", p.Value)));

        internal override void ReadEntries(XElement e, Database db)
        {
            foreach (var x in e.Elements("Entry"))
                Data[(string)x.Attribute("Key")] = (string)x.Attribute("Value");
        }
    }

    public sealed class RasterImageDef : DBObject
    {
        const string DictionaryKey = "ACAD_IMAGE_DICT";

        public string ActiveFileName { get; set; }
        public bool IsEmbedded { get; set; }
        public bool IsLoaded { get; set; } = true;
        /// <summary>Number of image entities showing this definition.</summary>
        public int EntityCount { get; set; }

        public int GetEntityCount(out bool locked)
        {
            locked = false;
            return EntityCount;
        }

        public static ObjectId GetImageDictionary(Database db) => db.Named(DictionaryKey);

        public static ObjectId CreateImageDictionary(Database db)
        {
            var id = GetImageDictionary(db);
            return id.IsNull ? db.NamedObjects.SetAt(DictionaryKey, new DBDictionary()) : id;
        }
    }

    public abstract class UnderlayDefinition : DBObject
    {
        public string ActiveFileName { get; set; }
        public bool Loaded { get; set; } = true;

        public static string GetDictionaryKey(Type type) => "ACAD_" + type.Name.Replace("Definition", "").ToUpperInvariant() + "DEFINITIONS";
    }

    public sealed class DwfDefinition : UnderlayDefinition { }

    public sealed class PdfDefinition : UnderlayDefinition { }

    public sealed class DgnDefinition : UnderlayDefinition { }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull)
                throw new Runtime.Exception(Runtime.ErrorStatus.NullObjectId, "null object id");
            if (mode == OpenMode.ForWrite)
                id.obj.Database.Modified = true;
            return id.obj;
        }

        /// <summary>
        /// Commit and Dispose do nothing here, so changes made through GetObject stay whether or
        /// not the transaction is committed; in the host, disposing an uncommitted transaction
        /// aborts it and rolls those changes back.
        /// </summary>
        public void Commit() { }

        public void Dispose() { }
    }

    public sealed class OpenCloseTransaction : Transaction { }

    public sealed class TransactionManager
    {
        public OpenCloseTransaction StartOpenCloseTransaction() => new OpenCloseTransaction();
    }

    public sealed class Database : IDisposable
    {
        readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        long lastHandle;
        internal Guid? SaveStamp;
        internal bool Modified;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            if (!buildDefaultDrawing)
                return;
            FingerprintGuid = Guid.NewGuid().ToString("B").ToUpperInvariant();
            var bt = new BlockTable();
            BlockTableId = AddObject(bt);
            bt.Add(new BlockTableRecord { Name = "*Model_Space", IsLayout = true });
            bt.Add(new BlockTableRecord { Name = "*Paper_Space", IsLayout = true });
            NamedObjectsDictionaryId = AddObject(new DBDictionary());
        }

        public event EventHandler SaveComplete;

        public string FingerprintGuid { get; set; }
        /// <summary>The drawing's title (its summary information).</summary>
        public string Title { get; set; }
        public ObjectId BlockTableId { get; private set; }
        public ObjectId NamedObjectsDictionaryId { get; private set; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        public bool UndoRecording { get; private set; } = true;
        public bool RetainOriginalThumbnailBitmap { get; set; }

        public void DisableUndoRecording(bool disable) => UndoRecording = !disable;

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            id = IdOf(handle.Value);
            return !id.IsNull;
        }

        /// <summary>
        /// Frees nothing in this stub; in the host, disposing a database releases the drawing it
        /// holds in memory.
        /// </summary>
        public void Dispose() { }

        internal DBDictionary NamedObjects => (DBDictionary)NamedObjectsDictionaryId.obj;

        internal ObjectId Named(string key) => NamedObjects.Contains(key) ? NamedObjects.GetAt(key) : ObjectId.Null;

        internal ObjectId IdOf(long handle) => objects.TryGetValue(handle, out var o) ? o.ObjectId : ObjectId.Null;

        internal ObjectId AddObject(DBObject o)
        {
            if (o.Database != null && o.Database != this)
                throw new InvalidOperationException("The object belongs to another database.");
            if (o.Database == null)
            {
                o.Database = this;
                o.Handle = new Handle(++lastHandle);
                objects[lastHandle] = o;
                Modified = true;
            }

            return o.ObjectId;
        }

        static XAttribute Attr(string name, object value) => value == null ? null : new XAttribute(name, value);

        static IEnumerable<PropertyInfo> Values(Type t) => t.GetProperties().Where(p => p.SetMethod?.IsPublic == true && (p.PropertyType == typeof(string) || p.PropertyType.IsPrimitive));

        /// <summary>
        /// Writes the stub's own XML form rather than a DWG file, and the version argument is
        /// ignored; only public settable string and primitive properties and each object's entries
        /// are stored, so any other state is lost on the next ReadDwgFile.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            SaveStamp = Guid.NewGuid();
            new XElement("Drawing",
                Attr("Fingerprint", FingerprintGuid), Attr("SaveStamp", SaveStamp), Attr("Title", Title),
                new XAttribute("BlockTable", BlockTableId.Handle.Value), new XAttribute("NamedObjects", NamedObjectsDictionaryId.Handle.Value),
                objects.Values.Select(o => new XElement("Object", new XAttribute("Type", o.GetType().FullName), new XAttribute("Handle", o.Handle.Value),
                    Values(o.GetType()).Select(p => Attr(p.Name, p.GetValue(o))),
                    o.Entries()))).Save(fileName);
            Modified = false;
            SaveComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads only the stub's XML form, not DWG; allowCPConversion and password are ignored, and
        /// a file that is not XML gives BadDwgFile.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName))
                throw new Runtime.Exception(Runtime.ErrorStatus.FileNotFound, fileName);
            XElement x;
            using (var s = new FileStream(fileName, FileMode.Open, FileAccess.Read, fileSharing))
            {
                try
                {
                    x = XElement.Load(s);
                }
                catch (System.Xml.XmlException e)
                {
                    throw new Runtime.Exception(Runtime.ErrorStatus.BadDwgFile, fileName + ": " + e.Message);
                }
            }

            objects.Clear();
            var read = x.Elements("Object").Select(e => (e, o: (DBObject)Activator.CreateInstance(Type.GetType((string)e.Attribute("Type"), true)))).ToList();
            foreach (var (e, o) in read)
            {
                o.Database = this;
                o.Handle = new Handle((long)e.Attribute("Handle"));
                objects[o.Handle.Value] = o;
                foreach (var p in Values(o.GetType()).Where(p => e.Attribute(p.Name) != null))
                    p.SetValue(o, Convert.ChangeType((string)e.Attribute(p.Name), p.PropertyType, CultureInfo.InvariantCulture));
            }

            foreach (var (e, o) in read)
                o.ReadEntries(e, this);
            lastHandle = objects.Keys.DefaultIfEmpty().Max();
            FingerprintGuid = (string)x.Attribute("Fingerprint");
            Title = (string)x.Attribute("Title");
            SaveStamp = (Guid?)x.Attribute("SaveStamp");
            BlockTableId = IdOf((long)x.Attribute("BlockTable"));
            NamedObjectsDictionaryId = IdOf((long)x.Attribute("NamedObjects"));
            Modified = false;
        }

        /// <summary>Reads a drawing exchange file; the stand-in writes those in the same XML form.</summary>
        public void DxfIn(string fileName, string logFilename) => ReadDwgFile(fileName, FileShare.Read, true, null);
    }
}
