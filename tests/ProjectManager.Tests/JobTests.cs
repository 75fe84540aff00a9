/*
 * Checks project-manager reads and writes against the shared Plant fixture, so every test sees the
 * same project and drawings. xUnit makes a new JobTests for each test but hands it the same Plant.
 * Some tests change that shared state: settings, a registry value, a pick list and the saved time
 * of B.dwg.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The project manager's jobs on settings, project items, xrefs, pick lists and conflicts, each
/// through the loaded plant project's parts.
/// </summary>
[Collection("plant")]
public class JobTests
{
    readonly Plant p;

    /// <summary>
    /// The collection's single Plant instance is passed in for each test.
    /// </summary>
    public JobTests(Plant plant) { p = plant; }

    [Fact]
    public void LoaderOpensThePartsOfThePlantProject()
    {
        Assert.Equal("Demo", p.Project.Name);
        // The parts come back in the order given to CreateProject.
        Assert.Equal(new[] { "PnId", "Piping", "Misc" }, p.Project.ProjectParts.Select(p.Project.ProjectPartName));
        Assert.IsType<MiscProject>(p.Misc);
        Assert.Equal(Path.Combine(p.Dir, "Demo", "Piping", "Piping.xml"), p.Piping.ProjectXmlFile);
        Assert.Same(p.Project, p.PnId.OwnerPlantProject);
    }

    [Fact]
    public void ValidationSettingsAreKeptInTheProjectXml()
    {
        string rule = Guid.NewGuid().ToString();
        // Both a named rule and a new GUID key can be stored, and each setter returns true.
        Assert.True(p.PnId.SetReportErrorStateString("line", false));
        Assert.True(p.PnId.SetReportErrorStateString(rule, true));
        Assert.True(p.PnId.SetValidationState(ValidationState.eLoadProject, true));
        Assert.False(p.PnId.GetReportErrorStateString("line"));
        Assert.True(p.PnId.GetReportErrorStateString(rule));
        Assert.True(p.PnId.GetValidationState(ValidationState.eLoadProject));
        // The setting is stored as the string false in an attribute named by the key.
        Assert.Equal("false", ((XmlElement)p.PnId.SelectSingleNode("/Project/ValidationSettings/ReportError/AutoCADObject")).GetAttribute("line"));
    }

    [Fact]
    public void GeneralSettingsAreKeptInTheProjectXml()
    {
        // Setting eUnknown after eFileClose is expected to leave eFileClose in place.
        p.Piping.WorkHistoryPromptType = WorkHistoryPromptType.eFileClose;
        p.Piping.WorkHistoryPromptType = WorkHistoryPromptType.eUnknown;
        ((XmlElement)p.Piping.SelectSingleNode("/Project/GeneralSettings")).RemoveAttribute("annotationOffsetDistance");
        // The attribute was just removed, so setting the offset has to create it again.
        p.Piping.AnnotationOffsetDistance = 2.5f;
        Assert.Equal(WorkHistoryPromptType.eFileClose, p.Piping.WorkHistoryPromptType);
        Assert.Equal(2.5f, p.Piping.AnnotationOffsetDistance);
        // Piping starts with no autogen items, and one appended element is enough to change that.
        Assert.False(p.Piping.HasDefinedDrawingAutogenProperties);
        p.Piping.SelectSingleNode("/Project/DrawingAutogen").AppendChild(p.Piping.CreateElement("DrawingAutogenItem"));
        Assert.True(p.Piping.HasDefinedDrawingAutogenProperties);
    }

    [Fact]
    public void ZoomFactorIsKeptInTheUserRegistry()
    {
        // Full registry path of the zoom factor under the current user's product key.
        string key = @"HKEY_CURRENT_USER\" + HostApplicationServices.Current.UserRegistryProductRootKey + @"\FixedProfile\General";
        Project.InteractiveZoomFactor = 0.25f;
        // Setting 1.5 is expected to leave the earlier 0.25 in place.
        Project.InteractiveZoomFactor = 1.5f;
        Assert.Equal(0.25f, p.PnId.GetZoomFactor());
        Registry.SetValue(key, "InteractiveZoomFactor", "1.5");
        // When the registry holds 1.5, the getter returns 0.6 and writes 0.6 back.
        Assert.Equal(0.6f, Project.InteractiveZoomFactor);
        Assert.Equal("0.6", Registry.GetValue(key, "InteractiveZoomFactor", null));
        // The product key is deleted afterwards.
        Registry.CurrentUser.DeleteSubKeyTree(HostApplicationServices.Current.UserRegistryProductRootKey);
    }

    [Fact]
    public void ProjectItemsComeFromTheDrawingsTable()
    {
        // Items include folders, while ProjectFiles holds only files, including C.dwg inside
        // Area1.
        Assert.Equal(new[] { "A.dwg", "Area1" }, p.PnId.ProjectItems.Select(i => i.Name).OrderBy(n => n));
        Assert.Equal(new[] { "A.dwg", "C.dwg" }, p.PnId.ProjectFiles.Select(i => i.Name).OrderBy(n => n));
        Assert.Equal(new[] { "notes.txt" }, p.Misc.ProjectFiles.Select(i => i.Name));
        PnPProjectItem a = p.PnId.FindProjectItem(p.AGuid);
        Assert.IsType<PnPProjectDrawing>(a);
        Assert.Equal(a.Id, p.PnId.FindProjectItem(a.Id).Id);
        // FindProjectItem accepts the GUID, the row id or the row GUID.
        Assert.Equal(a.Id, p.PnId.FindProjectItem(a.RowGuid).Id);
        Assert.Equal("C.dwg", p.PnId.GetDwgFile(p.CGuid).Name);
        Assert.Equal(PnPProjectItemType.eFolder, p.PnId.GetProjectItemsByType("FOLDER").Single().ItemType);
    }

    [Fact]
    public void DrawingsFilesAndFoldersAreFoundByNameOrPath()
    {
        string a = p.PathOf(p.PnId, "A.dwg");
        Assert.Equal(p.AGuid, p.PnId.FindProjectFileByPath(Path.Combine("Dwg", "A.dwg")).Guid);
        Assert.Equal(p.AGuid, p.PnId.FindProjectFileByPath(a).Guid);
        Assert.Equal(p.FolderGuid, p.PnId.FindProjectFolderByPath(Path.Combine("Dwg", "Area1")).Guid);
        Assert.Equal(p.AGuid, p.PnId.GetDwgFileByName(a).Guid);
        Assert.Equal(p.CGuid, p.PnId.GetDwgByName("C").Guid);
        // Child lookup ignores case; an empty parent GUID finds nothing, while parent id 0 finds
        // A.dwg at top level.
        Assert.Equal(p.CGuid, p.PnId.GetChildFileByName(p.FolderGuid, "c.dwg").Guid);
        Assert.Null(p.PnId.GetChildFileByName("", "C.dwg"));
        Assert.Equal(p.AGuid, p.PnId.GetChildFileByName(0, "A.dwg").Guid);
    }

    [Fact]
    public void LocalPathsResolveUnderThePart()
    {
        Assert.Equal(p.PathOf(p.PnId, "A.dwg"), p.PnId.GetLocalResolvedFilePath(p.PnId.GetDwgByName("A")));
        Assert.Equal(p.PathOf(p.PnId, "Area1"), p.PnId.GetLocalResolvedFolderPath(p.PnId.GetFolder(p.FolderGuid)));
        // For an absolute xref path elsewhere, the file name is resolved under Piping's Dwg
        // folder.
        string moved = Path.Combine("Z:", "Old", "Demo", "Dwg", "X.dwg");
        Assert.Equal(p.PathOf(p.Piping, "X.dwg"), p.Piping.GetXrefLocalResolvedPath(p.PathOf(p.PnId, "A.dwg"), moved));
        // A relative xref path resolves from the host drawing's folder, so ..\Y.dwg from Area1
        // lands in PnId's Dwg even when asked of Piping.
        Assert.Equal(p.PathOf(p.PnId, "Y.dwg"), p.Piping.GetXrefLocalResolvedPath(p.PathOf(p.PnId, "Area1", "C.dwg"), Path.Combine("..", "Y.dwg")));
    }

    [Fact]
    public void XrefAssociationsReachDrawingsOfAnyPart()
    {
        PnPProjectDrawing a = p.PnId.GetDwgByName("A");
        // Associations come from A's saved xref table; Other.dwg lies outside the project and is
        // not listed.
        var links = p.PnId.GetAssociations(a, null).OrderBy(x => x.ReferencedFile.Name).ToList();
        Assert.Equal(new[] { "B.dwg", "C.dwg" }, links.Select(x => x.ReferencedFile.Name));
        Assert.Same(p.Piping, links[0].ReferencedFile.OwnerProject);
        // B was attached and C overlaid, and C is reported as nested.
        Assert.True(links[0].IsXrefAttach && !links[0].IsXrefNested);
        Assert.True(!links[1].IsXrefAttach && links[1].IsXrefNested);

        // An in-memory database given to the opened document in place of the saved A, with C
        // attached, so the related files come from the open copy.
        Database open = new Database(true, true);
        Plant.Xref(open, p.PathOf(p.PnId, "Area1", "C.dwg"), false, 1);
        Document doc = Application.DocumentManager.Open(p.PathOf(p.PnId, "A.dwg"), open);
        try
        {
            Assert.Equal(new[] { "C.dwg" }, p.PnId.SelectRelatedProjectFiles(a, null).Select(x => x.Item1.Name));
        }
        finally
        {
            doc.CloseAndDiscard();
        }
    }

    [Fact]
    public void ExternalReferencesAreThoseOutsideTheProject()
    {
        // The references outside the project are the foreign drawing, the PDF and the image,
        // sorted by path.
        var refs = p.PnId.SelectExternalReferencedFiles(p.PnId.GetDwgByName("A")).Select(x => x.Item1).OrderBy(x => x);
        Assert.Equal(new[] { "Other.dwg", "photo.png", "plan.pdf" }.Select(n => Path.Combine(p.Dir, n)), refs);
    }

    [Fact]
    public void DrawingSavedOutsideTheProjectIsOutOfSync()
    {
        string b = p.PathOf(p.Piping, "B.dwg");
        Database db = new Database(false, true);
        db.ReadDwgFile(b, FileShare.Read, true, null);
        // The stored last write time is the save-timestamp GUID read from the drawing, as a
        // string.
        Assert.Equal(p.Piping.DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(db).ToString(), p.Piping.GetDwgLastWriteTime(p.BGuid));
        Assert.False(p.Piping.IsDrawingOutOfSync(b, null));
        // Saving outside the project changes that timestamp, so the shared B.dwg stays out of sync
        // for later tests.
        db.SaveAs(b, DwgVersion.Current);
        Assert.True(p.Piping.IsDrawingOutOfSync(b, null));
    }

    [Fact]
    public void PicklistsAreLoadedAddedAndReplaced()
    {
        PnPPicklist fluids = p.PnId.Picklists["Fluids"];
        // The display name and S's description come from the localized strings.
        Assert.Equal("Fluide", fluids.DisplayName);
        Assert.True(fluids.IsShared);
        Assert.Equal(new[] { "W:Water", "S:Vapeur" }, fluids.Select(i => i.Value + ":" + i.Description));
        // The symbol list's key joins class and property with an underscore, and a class rule is
        // stored under that name.
        PnPSymbolPicklist pumps = (PnPSymbolPicklist)p.PnId.Picklists["Pump_PumpType"];
        Assert.Equal("PumpCentrifugal", ((PnPSymbolPicklistItem)pumps["C"]).SymbolName);
        Assert.Equal("Pump", ((PnPClassRule)p.PnId.Rules[pumps.Name]).Classname);

        // Fluids is renamed to Media and then replaced, leaving only O in the list and the values
        // table and one Media row.
        p.PnId.AddOrReplacePickList(fluids, "Media");
        PnPRegularPicklist replacement = new PnPRegularPicklist("Media", "Media", false, -1);
        replacement.Add("O", "Oil");
        p.PnId.AddOrReplacePickList(replacement);
        PnPPicklist media = p.PnId.Picklists["Media"];
        Assert.Equal(new[] { "O" }, media.Select(i => i.Value));
        PnPTable values = p.PnId.CacheDatabase.Tables["PnPPicklistValues"];
        Assert.Equal(new[] { "O" }, values.Select().Where(r => (int)r["PicklistId"] == media.RowId).Select(r => r["PicklistValue"]));
        Assert.Single(p.PnId.CacheDatabase.Tables["PnPPicklists"].Select(), r => r["PicklistName"].Equals("Media"));
    }

    [Fact]
    public void ConflictTreeIsShownSelectedAndPruned()
    {
        var fixedColumn = new ColumnConflict { Name = "Size", Type = ConflictType.Modify, Category = ConflictCategory.Table };
        // Tag carries a base sync conflict and Size does not; after pruning only Tag remains.
        var openColumn = new ColumnConflict { Name = "Tag", Type = ConflictType.Add, Category = ConflictCategory.Table, BaseConflict = new Autodesk.ProcessPower.DataObjects.Synchronization.PnPSyncMetadataConflict(default, "Pump", "Tag", null) };
        var table = new TableConflict { Name = "Pump", Type = ConflictType.Modify, Category = ConflictCategory.Table };
        table.ColumnConflicts.Add("Size", fixedColumn);
        table.ColumnConflicts.Add("Tag", openColumn);
        // Selecting the table and its children first shows that pruning leaves Tag unselected.
        table.SelectWithChildren();
        // The text comes from the localized format strings, and only Tag is shown as a child.
        ConflictDisplay shown = table.ToDisplay(true, true, true);
        Assert.Equal(string.Format(LocalResources.IDS_PROJECT_MERGE_UPDATE, LocalResources.IDS_PROJECT_MERGE_CLASS, "Pump"), shown.Value);
        Assert.Equal(new[] { string.Format(LocalResources.IDS_PROJECT_MERGE_ADD, LocalResources.IDS_PROJECT_MERGE_COLUMN, "Tag") }, shown.Children.Select(c => c.Value));
        Assert.True(table.RemoveFixedConflicts());
        Assert.Equal(new[] { "Tag" }, table.ColumnConflicts.Keys);
        Assert.False(openColumn.Selected);

        var item = new ObjectConflict { Name = "W", Type = ConflictType.Add, Category = ConflictCategory.PicklistItem };
        var list = new PickListConflict { Name = "Fluids", Type = ConflictType.Add, ChildConflicts = new System.Collections.Generic.Dictionary<string, Conflict> { { "W", item } } };
        list.ListSettingConflict = new ObjectConflict { SourceObject = true, Selected = true };
        // With a selected source setting, the clone becomes a Modify with its own copies of the
        // child conflicts; with SourceObject false the clone has none.
        PickListConflict copy = list.Clone("target");
        Assert.Equal(ConflictType.Modify, copy.Type);
        Assert.NotSame(item, copy.ChildConflicts["W"]);
        list.ListSettingConflict.SourceObject = false;
        Assert.Empty(list.Clone().ChildConflicts);
    }

    [Fact]
    public void ProductInfoNamesTheProductAndBitness()
    {
        Assert.Equal(Environment.Is64BitProcess, OS.IsOS64Bits());
        // The title is the product name followed by a space and the given string.
        Assert.Equal(ProductInfo.GetProductName() + " 2025", ProductInfo.GetApplicationTitle("2025"));
    }
}
