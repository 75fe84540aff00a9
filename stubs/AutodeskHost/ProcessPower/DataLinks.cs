// Stand-in for the CAD host's API: a project part's data-links manager (Autodesk.ProcessPower.DataLinks), its drawing registry and links.
// new DataLinksManager(pnpDatabase) (or DataLinksManager.Open/Create(dataCacheFile)) adds what is missing of the tables it keeps (derived from PnPBase, all columns text unless noted):
//   PnPDrawings: PnPDrawingGuid (the drawing's FingerprintGuid), PnPParentGuid, PnPType (DWG, FOLDER, MISC, SPEC), Dwg Name, Path,
//     PnPRelativePath, PnPUnc, Title, PnPPromptForTemplate, PnPTemplateFile, PnPTemplateFileRelative, PnPTemplateFileUnc,
//     PnPSaveStamp (the save-timestamp guid the drawing had when last saved while enlisted, or when added);
//   PnPDataLinks: RowId, DwgId (int), DwgHandle (long): a data row drawn in a drawing;
//   PnPTagRegistries: Name; PnPTagEnlistedColumns: RegistryName, TableName, ColumnName; PnPTagRegistry: RegistryName, Tag, TagRowId (int).
// Callers link rows or declare tag registries by adding rows to these tables. The manager commits its own changes at once.
// Enlisted drawings (AddDrawing, EnlistDrawing) are the open ones: GetDrawingId(Database) knows only them, and saving one updates its stamp.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.DataLinks
{
    public enum DLStatus { ERR_DRAWING_EXISTS, ERR_DRAWING_NOT_FOUND, ERR_FILE_REFERENCED }

    public class DLException : Exception
    {
        public DLException(DLStatus errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public DLStatus ErrorCode { get; }
    }

    public class AuditionEventArgs : EventArgs
    {
        public AuditionEventArgs(string message, int rowId)
        {
            Message = message;
            RowId = rowId;
        }

        public string Message { get; }
        public int RowId { get; }
    }

    public delegate void AuditionEventHandler(object sender, AuditionEventArgs e);

    public sealed class DataLinksManager
    {
        const string Drawings = "PnPDrawings", Links = "PnPDataLinks", Registries = "PnPTagRegistries", Enlisted = "PnPTagEnlistedColumns",
            Tags = "PnPTagRegistry", DwgGuid = "PnPDrawingGuid", Stamp = "PnPSaveStamp";
        readonly PnPDatabase db;
        readonly Dictionary<Database, int> enlisted = new Dictionary<Database, int>();

        public DataLinksManager(PnPDatabase database)
        {
            db = database;
            var made = Ensure(Drawings, Text(DwgGuid, "PnPParentGuid", "PnPType", "Dwg Name", "Path", "PnPRelativePath", "PnPUnc", "Title",
                "PnPPromptForTemplate", "PnPTemplateFile", "PnPTemplateFileRelative", "PnPTemplateFileUnc", Stamp));
            made |= Ensure(Links, ("RowId", typeof(int)), ("DwgId", typeof(int)), ("DwgHandle", typeof(long)));
            made |= Ensure(Registries, Text("Name"));
            made |= Ensure(Enlisted, Text("RegistryName", "TableName", "ColumnName"));
            made |= Ensure(Tags, ("RegistryName", typeof(string)), ("Tag", typeof(string)), ("TagRowId", typeof(int)));
            if (made)
                db.AcceptSchemaChanges();
        }

        public event AuditionEventHandler AuditionEventOccurred;

        /// <summary>The manager over the data-cache file, which is created when absent.</summary>
        public static DataLinksManager Open(string dataCacheFile) => new DataLinksManager(PnPDatabase.Open(dataCacheFile));

        /// <summary>The manager over a new, empty data-cache file (an existing one is replaced).</summary>
        public static DataLinksManager Create(string dataCacheFile)
        {
            File.Delete(dataCacheFile);
            return Open(dataCacheFile);
        }

        static (string, Type)[] Text(params string[] names) => names.Select(n => (n, typeof(string))).ToArray();

        bool Ensure(string name, params (string name, Type type)[] columns)
        {
            var made = !db.Tables.Contains(name);
            if (made)
                db.Tables.Add(new PnPTable(name, db.Tables[PnPDatabase.PnPBase], false));
            foreach (var c in columns.Where(c => !db.Tables[name].AllColumns.Contains(c.name)))
            {
                db.Tables[name].Columns.Add(new PnPColumn(c.name, c.type, -1));
                made = true;
            }

            return made;
        }

        PnPTable T(string name) => db.Tables[name];

        static string S(object v) => v is DBNull ? null : Convert.ToString(v);

        static int I(object v) => v is DBNull ? -1 : Convert.ToInt32(v);

        static bool SameGuid(object stored, string guid) =>
            !string.IsNullOrEmpty(guid) && (Guid.TryParse(S(stored), out var a) && Guid.TryParse(guid, out var b) ? a == b : string.Equals(S(stored), guid, StringComparison.OrdinalIgnoreCase));

        PnPRow FindDrawing(Func<PnPRow, bool> match) => T(Drawings).Select().FirstOrDefault(match);

        void Commit(IEnumerable<int> rowIds) => db.AcceptChanges(new PnPRowIdArray(rowIds));

        void Report(string message, int rowId) => AuditionEventOccurred?.Invoke(this, new AuditionEventArgs(message, rowId));

        public PnPDatabase GetPnPDatabase() => db;

        public static string GetTitleFromDrawing(Database db) => db.Title;

        /// <summary>Row id of the PnPDrawings entry (of any type) with this drawing guid, -1 when none.</summary>
        public int GetItemId(string guid) => FindDrawing(r => SameGuid(r[DwgGuid], guid))?.RowId ?? -1;

        /// <summary>Row id of the drawing with this drawing guid or path, -1 when none.</summary>
        public int GetDrawingId(string guidOrPath) => FindDrawing(r => (S(r["PnPType"]) ?? "DWG") == "DWG" &&
            (SameGuid(r[DwgGuid], guidOrPath) || string.Equals(S(r["Path"]), guidOrPath, StringComparison.OrdinalIgnoreCase)))?.RowId ?? -1;

        /// <summary>Row id of an enlisted drawing, -1 when it is not enlisted.</summary>
        public int GetDrawingId(Database dwg) => dwg != null && enlisted.TryGetValue(dwg, out var id) && T(Drawings).Rows.Find(id) != null ? id : -1;

        public string GetDrawingGuid(int drawingId) => T(Drawings).Rows.Find(drawingId) is PnPRow r ? S(r[DwgGuid]) : null;

        public void EnlistDrawing(Database dwg)
        {
            var id = GetDrawingId(dwg.FingerprintGuid);
            if (id <= 0)
                throw new DLException(DLStatus.ERR_DRAWING_NOT_FOUND, "The drawing " + dwg.FingerprintGuid + " is not in the project.");
            if (!enlisted.ContainsKey(dwg))
                dwg.SaveComplete += OnSaved;
            enlisted[dwg] = id;
        }

        public void UnenlistDrawing(Database dwg)
        {
            if (enlisted.Remove(dwg))
                dwg.SaveComplete -= OnSaved;
        }

        void OnSaved(object sender, EventArgs e)
        {
            var dwg = (Database)sender;
            if (T(Drawings).Rows.Find(GetDrawingId(dwg)) is PnPRow r)
            {
                r[Stamp] = dwg.SaveStamp?.ToString();
                Commit(new[] { r.RowId });
            }
        }

        /// <summary>Registers the drawing (PnPType DWG, its guid, file name, path, title and save stamp), enlisting it when enlist is true.</summary>
        public void AddDrawing(Database dwg, string fileName, bool enlist, bool mergeBlobAsNew, ref PnPSyncConflicts conflicts)
        {
            if (GetItemId(dwg.FingerprintGuid) > 0)
                throw new DLException(DLStatus.ERR_DRAWING_EXISTS, "The drawing " + fileName + " is already in the project.");
            var r = T(Drawings).NewRow();
            r[DwgGuid] = dwg.FingerprintGuid;
            r["PnPType"] = "DWG";
            r["Dwg Name"] = Path.GetFileName(fileName);
            r["Path"] = fileName;
            r["Title"] = dwg.Title;
            r[Stamp] = dwg.SaveStamp?.ToString();
            T(Drawings).Rows.Add(r);
            Commit(new[] { r.RowId });
            if (enlist)
                EnlistDrawing(dwg);
        }

        /// <summary>Removes the PnPDrawings row and the drawing's links.</summary>
        public bool RemoveDrawing(int drawingId)
        {
            var r = T(Drawings).Rows.Find(drawingId) ?? throw new DLException(DLStatus.ERR_DRAWING_NOT_FOUND, "No drawing has the id " + drawingId + ".");
            var links = LinksOf(drawingId).ToList();
            var ids = links.Select(l => l.RowId).Concat(new[] { drawingId }).ToList();
            links.ForEach(l => l.Delete());
            r.Delete();
            Commit(ids);
            foreach (var d in enlisted.Where(p => p.Value == drawingId).Select(p => p.Key).ToList())
                UnenlistDrawing(d);
            return true;
        }

        public bool RemoveDrawing(string drawingGuid) => RemoveDrawing(GetDrawingId(drawingGuid));

        public bool RemoveDrawing(Database dwg) => RemoveDrawing(GetDrawingId(dwg) > 0 ? GetDrawingId(dwg) : GetDrawingId(dwg.FingerprintGuid));

        public object GetDwgSaveTimestampGuidFromCache(int drawingId) => T(Drawings).Rows.Find(drawingId) is PnPRow r && !r.IsNull(Stamp) ? (object)new Guid(S(r[Stamp])) : null;

        public object GetDwgSaveTimestampGuidFromDrawing(Database dwg) => dwg.SaveStamp;

        IEnumerable<PnPRow> LinksOf(int drawingId) => T(Links).Select().Where(l => I(l["DwgId"]) == drawingId);

        /// <summary>Ids of the data rows linked to the drawing.</summary>
        public PnPRowIdArray SelectAcPpRowIds(int drawingId) => new PnPRowIdArray(LinksOf(drawingId).Select(l => I(l["RowId"])));

        public PnPRowIdArray SelectAcPpRowIds(int drawingId, string tableName) =>
            new PnPRowIdArray(SelectAcPpRowIds(drawingId).Where(id => db.Tables[tableName]?.Rows.Find(id) != null));

        int Drop(List<PnPRow> links, string reason)
        {
            var ids = links.Select(l => l.RowId).ToList();
            foreach (var l in links)
            {
                Report(string.Format(reason, I(l["RowId"]), S(l["DwgHandle"])), I(l["RowId"]));
                l.Delete();
            }

            if (ids.Count > 0)
                Commit(ids);
            return ids.Count;
        }

        /// <summary>Removes the links of the (enlisted) drawing to objects it does not have; returns how many.</summary>
        public int AuditDrawing(Database dwg) =>
            Drop(LinksOf(GetDrawingId(dwg)).Where(l => !dwg.TryGetObjectId(new Handle(Convert.ToInt64(l["DwgHandle"])), out _)).ToList(),
                "Row {0}: the drawing has no object {1}, link removed.");

        /// <summary>Removes links to missing rows or drawings.</summary>
        public bool AuditLinks()
        {
            Drop(T(Links).Select().Where(l => db.GetRow(I(l["RowId"])) == null || T(Drawings).Rows.Find(I(l["DwgId"])) == null).ToList(),
                "Row {0} (object {1}): row or drawing missing, link removed.");
            return true;
        }

        public StringCollection TagRegistryNames
        {
            get
            {
                var names = new StringCollection();
                names.AddRange(T(Registries).Select().Select(r => S(r["Name"])).ToArray());
                return names;
            }
        }

        /// <summary>Table name to tag column of the registry.</summary>
        public Dictionary<string, string> GetTagEnlistedColumns(string registry)
        {
            var columns = new Dictionary<string, string>();
            foreach (var r in T(Enlisted).Select().Where(r => S(r["RegistryName"]) == registry))
                columns[S(r["TableName"])] = S(r["ColumnName"]);
            return columns;
        }

        /// <summary>The tag a row's tag value takes in the registry: the value itself.</summary>
        public string GetCandidateTag(string registry, string tableName, string columnName, int rowId, string value) => value;

        public int FindRowByTag(string registry, string tag) =>
            T(Tags).Select().Where(r => S(r["RegistryName"]) == registry && S(r["Tag"]) == tag).Select(r => I(r["TagRowId"])).DefaultIfEmpty(-1).First();

        /// <summary>Registers the tags of the registry's columns again; a tag met twice keeps its first row and is reported.</summary>
        public bool AuditTagRegistry(string registry)
        {
            var ids = new List<int>();
            foreach (var r in T(Tags).Select().Where(r => S(r["RegistryName"]) == registry))
            {
                ids.Add(r.RowId);
                r.Delete();
            }

            var seen = new HashSet<string>();
            foreach (var e in GetTagEnlistedColumns(registry).Where(e => db.Tables.Contains(e.Key) && db.Tables[e.Key].AllColumns.Contains(e.Value)))
                foreach (var row in db.Tables[e.Key].Select())
                {
                    var tag = GetCandidateTag(registry, e.Key, e.Value, row.RowId, S(row[e.Value]));
                    if (string.IsNullOrEmpty(tag))
                        continue;
                    if (!seen.Add(tag))
                    {
                        Report("Duplicate tag " + tag + " in " + registry + ".", row.RowId);
                        continue;
                    }

                    var n = T(Tags).NewRow();
                    n["RegistryName"] = registry;
                    n["Tag"] = tag;
                    n["TagRowId"] = row.RowId;
                    T(Tags).Rows.Add(n);
                    ids.Add(n.RowId);
                }

            Commit(ids);
            return true;
        }
    }
}
