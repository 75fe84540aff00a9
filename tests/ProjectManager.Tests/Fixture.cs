/*
 * Builds the plant project shared by the "plant" test collection, writing rows and drawings in the
 * order they depend on each other. The Area1 folder row comes first, then drawings B and C are
 * saved and registered before A, whose xref table points at their paths. Each drawing is
 * registered with its part's data-links manager, and the row the manager makes gets a relative
 * path and parent. Pick lists and localized strings follow, every part's cache is committed, and
 * the project is loaded again from its XML and made current.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

// The document manager and the current project are static host state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A plant project "Demo" (parts PnId, Piping, Misc) made by PlantProject.CreateProject, filled as
/// the host fills it (drawings registered with the data-links manager, pick lists), saved, then
/// opened through the loader and made current. PnId\Dwg\A.dwg references Piping's B.dwg, PnId's C.dwg
/// (an overlay without references, in folder Area1), a foreign Other.dwg, a PDF and an image.
/// </summary>
public class Plant
{
    /// <summary>
    /// Root of the fixture's files: the project sits in its Demo folder, and the references outside
    /// the project lie directly in it.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "pm" + Guid.NewGuid().ToString("N"));
    public readonly string File;
    /// <summary>
    /// Fingerprint GUIDs of drawings A, B and C and the GUID of folder Area1, used by the tests for
    /// lookups.
    /// </summary>
    public readonly string AGuid, BGuid, CGuid, FolderGuid;
    public readonly PlantProject Project;
    public readonly Project PnId, Piping, Misc;

    public Plant()
    {
        File = Path.Combine(Dir, "Demo", "Project.xml");
        PlantProject made = PlantProject.CreateProject(File, "Demo", "PnId", "Piping", "Misc");
        Project pnid = made.ProjectPart("PnId"), piping = made.ProjectPart("Piping"), misc = made.ProjectPart("Misc");
        FolderGuid = Guid.NewGuid().ToString("B");
        // The folder row goes in before C so C's row can name it as parent.
        Row(pnid, "FOLDER", "Area1", Path.Combine("Dwg", "Area1"), FolderGuid, "");
        BGuid = Drawing(piping, "B.dwg", "", null);
        CGuid = Drawing(pnid, Path.Combine("Area1", "C.dwg"), FolderGuid, null);
        AGuid = Drawing(pnid, "A.dwg", "", db =>
        {
            // B is attached with one reference, C is an overlay with none, and Other.dwg is
            // attached from outside the project.
            Xref(db, Path.Combine(piping.ProjectDirectory, "Dwg", "B.dwg"), false, 1);
            Xref(db, Path.Combine(pnid.ProjectDirectory, "Dwg", "Area1", "C.dwg"), true, 0);
            Xref(db, Path.Combine(Dir, "Other.dwg"), false, 1);
            // A PDF definition goes into its own dictionary under the named objects dictionary,
            // keyed the way the underlay API gives, and an image definition goes into the image
            // dictionary.
            DBDictionary nod = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite);
            string key = UnderlayDefinition.GetDictionaryKey(typeof(PdfDefinition));
            nod.SetAt(key, new DBDictionary());
            ((DBDictionary)nod.GetAt(key).GetObject(OpenMode.ForWrite)).SetAt("plan", new PdfDefinition { ActiveFileName = Path.Combine(Dir, "plan.pdf") });
            ((DBDictionary)RasterImageDef.CreateImageDictionary(db).GetObject(OpenMode.ForWrite)).SetAt("photo", new RasterImageDef { ActiveFileName = Path.Combine(Dir, "photo.png") });
        });
        // Misc gets a plain file row, not a registered drawing.
        Row(misc, "MISC", "notes.txt", "notes.txt", Guid.NewGuid().ToString("B"), "");

        // A shared list with two values, then a symbol pick list whose value names a symbol.
        PnPPicklist fluids = pnid.Picklists.Add("Fluids", "Fluid codes", true);
        fluids.Add("W", "Water");
        fluids.Add("S", "Steam");
        PnPSymbolPicklist pumps = new PnPSymbolPicklist("Pump", "PumpType", "PumpDefault");
        pnid.Picklists.Add(pumps);
        pumps.Add("C", "PumpCentrifugal");
        // Two rows written straight into the pick-list tables beside the lists added through the
        // API: one with an empty name and one reusing the name Fluids.
        PicklistRow(pnid, "", "E");
        PicklistRow(pnid, "Fluids", "D");
        // A localized name for Fluids and a localized description for its value S, saved with the
        // string table.
        made.GetStringTableReader().SetLocalizedString(AppStringTableReader.StringTableType.PicklistName, "Fluids", null, "Fluide");
        made.GetStringTableReader().SetLocalizedString(AppStringTableReader.StringTableType.PicklistDescription, "Fluids", "S", "Vapeur");
        made.GetStringTableReader().Save();
        foreach (Project part in made.ProjectParts)
            part.CacheDatabase.AcceptChanges();

        // The tests use this reloaded project, not the object CreateProject returned.
        Project = PlantProject.LoadProject(File);
        PlantApplication.CurrentProject = Project;
        PnId = Project.ProjectPart("PnId");
        Piping = Project.ProjectPart("Piping");
        Misc = Project.ProjectPart("Misc");
    }

    /// <summary>
    /// Full path under a part's Dwg folder, built from relative segments.
    /// </summary>
    public string PathOf(Project part, params string[] rel) => Path.Combine(part.ProjectDirectory, "Dwg", Path.Combine(rel));

    /// <summary>
    /// A drawings-table row written by hand, for entries with no data-links registration such as
    /// folders and Misc files.
    /// </summary>
    static PnPRow Row(Project part, string type, string name, string rel, string guid, string parent)
    {
        PnPTable table = part.CacheDatabase.Tables["PnPDrawings"];
        PnPRow row = table.NewRow();
        row["PnPType"] = type;
        row["Dwg Name"] = name;
        row["PnPRelativePath"] = rel;
        row["PnPDrawingGuid"] = guid;
        row["PnPParentGuid"] = parent;
        table.Rows.Add(row);
        return row;
    }

    /// <summary>
    /// Saves a new drawing under the part's Dwg folder and registers it; the row the manager made
    /// is found by the id tied to the fingerprint GUID, given its relative path and parent, and the
    /// GUID is returned.
    /// </summary>
    static string Drawing(Project part, string rel, string parent, Action<Database> build)
    {
        string file = Path.Combine(part.ProjectDirectory, "Dwg", rel);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        Database db = new Database(true, true);
        build?.Invoke(db);
        db.SaveAs(file, DwgVersion.Current);
        PnPSyncConflicts conflicts = null;
        part.DataLinksManager.AddDrawing(db, file, false, false, ref conflicts);
        PnPRow row = part.CacheDatabase.Tables["PnPDrawings"].Rows.Find(part.DataLinksManager.GetDrawingId(db.FingerprintGuid));
        row["PnPRelativePath"] = Path.Combine("Dwg", rel);
        row["PnPParentGuid"] = parent;
        return db.FingerprintGuid;
    }

    /// <summary>
    /// Adds an xref block record named after the file; overlay sets the overlay flag and clears the
    /// attach flag, and references becomes its reference count.
    /// </summary>
    public static void Xref(Database db, string path, bool overlay, int references) =>
        ((BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite)).Add(new BlockTableRecord
        {
            Name = Path.GetFileNameWithoutExtension(path), PathName = path, IsFromExternalReference = !overlay, IsFromOverlayReference = overlay, ReferenceCount = references
        });

    /// <summary>A pick list row with one value, stored as the host's database holds it.</summary>
    static void PicklistRow(Project part, string name, string value)
    {
        // The list row is added before its value so its RowId can fill the value's PicklistId.
        PnPTable lists = part.CacheDatabase.Tables["PnPPicklists"], values = part.CacheDatabase.Tables["PnPPicklistValues"];
        PnPRow list = lists.NewRow();
        list["PicklistName"] = name;
        list["PicklistType"] = "Regular";
        lists.Rows.Add(list);
        PnPRow row = values.NewRow();
        row["PicklistId"] = list.RowId;
        row["PicklistValue"] = value;
        values.Rows.Add(row);
    }
}

/// <summary>
/// Ties the "plant" collection to one Plant instance shared by all its test classes.
/// </summary>
[CollectionDefinition("plant")]
public class PlantCollection : ICollectionFixture<Plant>
{
}
