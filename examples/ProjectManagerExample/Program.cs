/*
 * Drives the plant project manager through one long script. SaveDrawing writes a drawing into a
 * part's drawing folder and registers it with that part's DataLinksManager. Main uses it to build
 * the Demo project and then loads that project back as the current one. It queries settings, file
 * associations, sync state and pick lists, then adds, audits and removes a drawing. Last, it
 * creates a Standard project with the same part names, fills in the differences, compares and then
 * merges every part through one ProjectDiffsSet. Conflicts flattens a ProjectDiffs into one
 * sequence, and Print walks a ConflictDisplay tree.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;

/// <summary>
/// The CAD host's part: creates a plant project under the folder given, saves two drawings into it
/// (PnId's A.dwg references Piping's B.dwg and a PDF), opens the project through PlantProject's loader,
/// makes it current and runs the project manager's jobs, printing each result.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // Exactly one folder is accepted, and any other count exits with code 2.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: ProjectManagerExample <folder>");
            return 2;
        }
        // GetFullPath makes every path built from dir absolute, including the drawing paths, the
        // PDF path and both Project.xml files.
        string dir = Path.GetFullPath(args[0]), file = Path.Combine(dir, "Demo", "Project.xml");
        PlantProject made = PlantProject.CreateProject(file, "Demo", "PnId", "Piping", "Misc");
        // B is saved first because A's external-reference record stores B's returned path in
        // PathName.
        string b = SaveDrawing(made.ProjectPart("Piping"), "B.dwg", null);
        // The callback runs on A's fresh database before it is saved and registered.
        string a = SaveDrawing(made.ProjectPart("PnId"), "A.dwg", db =>
        {
            ((BlockTable)db.BlockTableId.GetObject(OpenMode.ForWrite)).Add(new BlockTableRecord { Name = "B", PathName = b, IsFromExternalReference = true, ReferenceCount = 1 });
            DBDictionary nod = (DBDictionary)db.NamedObjectsDictionaryId.GetObject(OpenMode.ForWrite);
            // The key comes from the underlay type. An empty dictionary is stored under it first,
            // then read back, opened for write, and given the "plan" PDF definition.
            string key = UnderlayDefinition.GetDictionaryKey(typeof(PdfDefinition));
            nod.SetAt(key, new DBDictionary());
            ((DBDictionary)nod.GetAt(key).GetObject(OpenMode.ForWrite)).SetAt("plan", new PdfDefinition { ActiveFileName = Path.Combine(dir, "plan.pdf") });
        });

        // The project is read back from its file, and made is not used after this point.
        PlantProject plant = PlantProject.LoadProject(file);
        // Set before the next line, which looks the parts up through PlantApplication rather than
        // through plant.
        PlantApplication.CurrentProject = plant;
        Project pnid = PlantApplication.ProjectPart("PnId"), piping = PlantApplication.ProjectPart("Piping");
        // Only the PnId part reports errors to the console.
        pnid.ErrorOccurred += (s, e) => Console.WriteLine("  error: " + e.Message);
        Console.WriteLine("Loaded {0} ({1}): parts {2}", plant.Name, plant.FileName, string.Join(", ", plant.ProjectParts.Select(plant.ProjectPartName)));

        // "line" is set here, but "circle" is never set, so the printout shows whatever the
        // project holds for it.
        pnid.SetReportErrorStateString("line", false);
        pnid.SetValidationState(ValidationState.eLoadProject, true);
        Console.WriteLine("Validation: line {0}, circle {1}, load project {2}, report {3}", pnid.GetReportErrorStateString("line"),
            pnid.GetReportErrorStateString("circle"), pnid.GetValidationState(ValidationState.eLoadProject), pnid.GetValidationState(ValidationState.eReport));
        pnid.WorkHistoryPromptType = WorkHistoryPromptType.eFileOpen;
        pnid.AnnotationOffsetDistance = 2;
        Console.WriteLine("General: work history {0}, annotation offset {1}, drawing autogen {2}", pnid.WorkHistoryPromptType, pnid.AnnotationOffsetDistance, pnid.HasDefinedDrawingAutogenProperties);
        // The zoom factor is static on Project, set on the class and read back through the pnid
        // instance.
        Project.InteractiveZoomFactor = 0.5f;
        Console.WriteLine("Zoom factor: {0}", pnid.GetZoomFactor());

        Console.WriteLine("Items of PnId: {0}", string.Join(", ", pnid.ProjectItems.Select(i => i.Name + " (" + i.ItemType + ")")));
        PnPProjectDrawing dwgA = pnid.GetDwgByName("A");
        // The ?. lets a failed lookup print as an empty field instead of throwing.
        Console.WriteLine("Found by path: {0}; by guid: {1}", pnid.FindProjectFileByPath(a)?.Name, pnid.FindProjectItem(dwgA.Guid)?.Name);
        Console.WriteLine("Local path of A: {0}", pnid.GetLocalResolvedFilePath(dwgA));
        foreach (ProjectFileAssociation x in pnid.GetAssociations(dwgA, null))
            Console.WriteLine("Xref of A: {0} in {1}, attached {2}", x.ReferencedFile.Name, plant.ProjectPartName(x.ReferencedFile.OwnerProject), x.IsXrefAttach);
        // A's associations are counted again while it is open in the editor. CloseAndDiscard then
        // leaves the file on disk as saved.
        Document doc = Application.DocumentManager.Open(a);
        Console.WriteLine("Xrefs of open A: {0}", pnid.GetAssociations(dwgA, null).Count);
        doc.CloseAndDiscard();
        Console.WriteLine("External references of A: {0}", string.Join(", ", pnid.SelectExternalReferencedFiles(dwgA).Select(t => t.Item1)));

        PnPProjectDrawing dwgB = piping.GetDwgByName("B");
        // Sync state is printed before and after B is read and rewritten by a side database that
        // does not pass through the project.
        Console.WriteLine("B save stamp {0}, out of sync {1}", piping.GetDwgLastWriteTime(dwgB.Guid), piping.IsDrawingOutOfSync(b, null));
        Database side = new Database(false, true);
        side.ReadDwgFile(b, FileShare.Read, true, null);
        side.SaveAs(b, DwgVersion.Current);
        Console.WriteLine("B saved outside the project: out of sync {0}", piping.IsDrawingOutOfSync(b, null));

        // The returned list gets one entry before AddOrReplacePickList stores it under "Media".
        PnPPicklist fluids = pnid.Picklists.Add("Fluids", "Fluid codes", false);
        fluids.Add("W", "Water");
        pnid.AddOrReplacePickList(fluids, "Media");
        pnid.Picklists.Add(new PnPSymbolPicklist("Pump", "PumpType", "PumpDefault"));
        foreach (PnPPicklist list in pnid.Picklists)
            Console.WriteLine("Pick list {0} ({1}, {2}): {3}", list.Name, list.DisplayName, list.Type, string.Join(", ", list.Select(i => i.Value + "=" + i.Description)));

        // A table conflict with one column conflict as its child. SelectWithChildren runs before
        // ToDisplay, so the display reflects the selection.
        var table = new TableConflict { Name = "Pump", Type = ConflictType.Modify, Category = ConflictCategory.Table };
        table.ColumnConflicts.Add("Tag", new ColumnConflict { Name = "Tag", Type = ConflictType.Add, Category = ConflictCategory.Table });
        table.SelectWithChildren();
        ConflictDisplay shown = table.ToDisplay(true, true, false);
        Console.WriteLine("Conflicts: {0} / {1}", shown.Value, string.Join(", ", shown.Children.Select(c => c.Value)));
        Console.WriteLine("{0}, 64-bit process {1}", ProductInfo.GetApplicationTitle("2025"), OS.IsOS64Bits());

        // D is saved empty straight into the PnId drawing folder and not through SaveDrawing, so
        // it is first registered by AddPnPDrawingFile.
        string d = Path.Combine(pnid.ProjectDwgDirectory, "D.dwg");
        new Database(true, true).SaveAs(d, DwgVersion.Current);
        // The handler is static and subscribed before D is added, so the add is printed, and so is
        // anything raised by RemoveDrawing later on.
        Project.AddOrRemoveDrawingEvent += (s, e) => Console.WriteLine("  drawing {0}: {1}", e.Added ? "added" : "removed", e.FileName);
        bool isActive = false, existed = false;
        PnPProjectDrawing dwgD = pnid.AddPnPDrawingFile(d, "", "D", ref isActive, ref existed);
        Console.WriteLine("Added D: id {0}, relative path {1}", dwgD.Id, dwgD.RelativeFileName);
        Document docD = Application.DocumentManager.Open(d);
        Console.WriteLine("D belongs: {0} (part {1}); hint type {2}, version {3} ({4})", PnPProjectUtils.DoesDocumentBelongToCurrentProject(docD, out string partD, out _),
            partD, PnPProjectUtils.GetDocumentProjectPartType(docD), PnPProjectUtils.GetDwgVersion(d), PnPProjectUtils.GetDrawingVersionString(PnPProjectUtils.GetDwgVersion(d)));
        docD.CloseAndDiscard();
        // Project drawings print their DrawingStatus, and every other audited object prints its
        // State.
        pnid.AuditEvents += (s, e) => Console.WriteLine("  audit {0} {1} {2}", e.ObjectType, e.Name, e.ObjectType == PnPAuditObjectType.eProjectDrawing ? e.DrawingStatus.ToString() : e.State.ToString());
        // A's file is deleted after the cache changes are accepted and before Audit runs.
        pnid.CacheDatabase.AcceptChanges();
        File.Delete(a);
        Console.WriteLine("Audit of PnId: {0}", pnid.Audit(false, false));
        Console.WriteLine("Removed D: {0}; has version {1}", PnPProjectUtils.RemoveDrawing(d), PnPProjectUtils.DoesDrawingHaveVersion(d));

        // A second plant project, the company standard, is compared with this one and merged into it.
        string stdFile = Path.Combine(dir, "Standard", "Project.xml");
        // Created with the same three part names, so every part name in the set resolves in both
        // projects.
        PlantProject.CreateProject(stdFile, "Standard", "PnId", "Piping", "Misc");
        PlantProject std = PlantProject.LoadProject(stdFile);
        Project stdPnId = std.ProjectPart("PnId");
        // The two projects give the same key different increments, 1 against 10.
        pnid.SetProjectAutogenProperty(new AutogenProperty { Key = "Seq", DisplayName = "Sequence", Increment = 1 });
        stdPnId.SetProjectAutogenProperty(new AutogenProperty { Key = "Seq", DisplayName = "Sequence", Increment = 10 });
        pnid.SetTagFormat("PumpTag", "Pump", "P-[Project.AutoGen.Seq]", false);
        // PumpTag is identical in both projects, but ValveTag exists only in Standard.
        stdPnId.SetTagFormat("PumpTag", "Pump", "P-[Project.AutoGen.Seq]", false);
        stdPnId.SetTagFormat("ValveTag", "Valve", "V-[Project.AutoGen.Seq]", false);
        stdPnId.SetProjectVariable("Client", "ACME");
        stdPnId.Picklists.Add("Fluids", "Fluid codes", false).Add("S", "Steam");
        stdPnId.AddProjectCategory(new ProjectCategory { Name = "Site", DisplayName = "Site" });
        stdPnId.AddProjectProperty(new ProjectProperty { Name = "Plot", CategoryName = "Site", DisplayName = "Plot number" });
        // Adds a Valve class under PnPBase with a 255-long string column, Size. The final printout
        // checks whether Valve reached PnId.
        stdPnId.CacheDatabase.Tables.Add(new PnPTable("Valve", stdPnId.CacheDatabase.Tables["PnPBase"], false)).Columns.Add(new PnPColumn("Size", typeof(string), 255));
        Directory.CreateDirectory(stdPnId.ImportExportSettingsDirectory);
        // The map file is written before the setting is registered under the name "Pumps".
        File.WriteAllText(Path.Combine(stdPnId.ImportExportSettingsDirectory, "Pumps.map"), "Tag=Tag");
        stdPnId.ImportExportMaps.AddSettingToProjectXml("Pumps", "Pumps.map");
        std.ProjectPart("Piping").AddFileFormatEntry(new FileNameFormat { Name = "Area", Type = "Text", Length = 3, Delimiter = "-" });

        // The new ProjectDiffs objects are not kept in locals, and the loops below reach them
        // through set.Diffs.
        ProjectDiffsSet set = new ProjectDiffsSet();
        foreach (Project part in plant.ProjectParts)
            new ProjectDiffs(plant.ProjectPartName(part), set) { IgnoreDeleted = true };
        // The autogen compares come first: every part's tag-format compare reads the PnId part's autogen conflicts.
        foreach (ProjectDiffs diffs in set.Diffs.Values)
            plant.ProjectPart(diffs.PartName).CompareAutogenProperties(std.ProjectPart(diffs.PartName), diffs);
        // Runs the compares for each part in a fixed order, then prints every conflict and selects
        // it with its children before any merge starts.
        foreach (ProjectDiffs diffs in set.Diffs.Values)
        {
            Project target = plant.ProjectPart(diffs.PartName), source = std.ProjectPart(diffs.PartName);
            target.CompareTables(source, diffs);
            target.ComparePicklists(source, diffs);
            target.CompareFileFormats(source, diffs);
            target.CompareProjectCategories(source, diffs);
            target.CompareDrawingCategories(source, diffs);
            target.CompareProjectVariables(source, diffs);
            target.CompareTagFormats(source, diffs);
            target.CompareImportExportSettings(source, diffs);
            foreach (Conflict c in Conflicts(diffs))
            {
                Print(c.ToDisplay(true, false, false), diffs.PartName + ": ");
                c.SelectWithChildren();
            }
        }
        // Merging starts only after every part has been compared. The cache is then accepted, and
        // the part's XML is saved only when diffs reports a change.
        foreach (ProjectDiffs diffs in set.Diffs.Values)
        {
            Project target = plant.ProjectPart(diffs.PartName), source = std.ProjectPart(diffs.PartName);
            target.MergeTables(source, diffs);
            target.MergePicklists(source, diffs);
            target.MergeAutogenProperties(source, diffs);
            target.MergeFileFormats(source, diffs);
            target.MergeProjectCategories(source, diffs);
            target.MergeDrawingCategories(source, diffs);
            target.MergeProjectVariables(source, diffs);
            target.MergeTagFormats(source, diffs);
            target.MergeImportExportSettings(source, diffs);
            target.CacheDatabase.AcceptChanges();
            if (diffs.XmlChanged)
                target.Save();
            diffs.Log.ForEach(line => Console.WriteLine("Merged {0}:{1}", diffs.PartName, line));
            // Conflicts is enumerated twice here, once to count Fixed and once for the total.
            Console.WriteLine("{0}: {1} of {2} merged", diffs.PartName, Conflicts(diffs).Count(c => c.Fixed), Conflicts(diffs).Count());
        }
        // The string table is saved once after all parts, and only if some merge flagged it.
        if (set.StringTableChanged)
            plant.GetStringTableReader().Save();
        pnid.GetProjectVariable("Client", out string client);
        Console.WriteLine("PnId now: client {0}, class Valve {1}, tag formats {2}, pick list Fluids {3}", client, pnid.CacheDatabase.Tables["Valve"] != null,
            string.Join(", ", pnid.GetAllTagFormats().Keys), string.Join(", ", pnid.Picklists["Fluids"].Select(i => i.Value)));
        return 0;
    }

    /// <summary>
    /// Tables, pick lists, tag formats and import/export settings are dictionaries, so their Values
    /// are used, while the rest are lists. Concat is deferred, so each enumeration reads the
    /// collections as they are at that moment.
    /// </summary>
    static IEnumerable<Conflict> Conflicts(ProjectDiffs d) =>
        d.TableConflicts.Values.Concat(d.PiklistConflicts.Values).Concat(d.AutogenConflicts).Concat(d.FileFormatConflicts).Concat(d.ProjectCategoryConflicts)
            .Concat(d.DrawingCategoryConflicts).Concat(d.ProjectVariableConflicts).Concat(d.TagFormatConflicts.Values).Concat(d.ImportExportSettingConflicts.Values);

    /// <summary>
    /// A null node prints nothing, and each level down adds two spaces to the indent.
    /// </summary>
    static void Print(ConflictDisplay shown, string indent)
    {
        if (shown == null)
            return;
        Console.WriteLine(indent + shown.Value);
        foreach (ConflictDisplay child in shown.Children)
            Print(child, indent + "  ");
    }

    /// <summary>
    /// The path is ProjectDirectory/ProjectDwgDirectoryRelative/name. The build callback, when
    /// given, runs before the save. AddDrawing then gets the saved path with conflicts starting as
    /// null.
    /// </summary>
    static string SaveDrawing(Project part, string name, Action<Database> build)
    {
        string path = Path.Combine(part.ProjectDirectory, part.ProjectDwgDirectoryRelative, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        Database db = new Database(true, true);
        build?.Invoke(db);
        db.SaveAs(path, DwgVersion.Current);
        PnPSyncConflicts conflicts = null;
        part.DataLinksManager.AddDrawing(db, path, false, false, ref conflicts);
        return path;
    }
}
