/*
 * xUnit tests that pin down behaviour of project parts through a shared "plant" collection
 * fixture: report-error and validation-state defaults, the order of drawing path lookups, folder
 * membership, picklist tables and loading, conflict selection and display, and rejection of a
 * malformed part. Every test reads or changes the same fixture projects, so any change a test
 * makes either has to be undone, as the path test does, or has to be harmless to the others.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
[Collection("plant")]
public class RuleTests
{
    /// <summary>
    /// xUnit hands the same fixture instance to every test class in the collection, so state
    /// written here persists across tests.
    /// </summary>
    readonly Plant p;

    public RuleTests(Plant plant) { p = plant; }

    [Fact]
    public void LegacyRulesDefaultOnAndDynamicRulesDefaultOff()
    {
        Project part = p.Misc;
        // Before any setting is written, "circle" reads false.
        Assert.False(part.GetReportErrorStateString("circle"));
        part.SetReportErrorStateString("sizeMismatch", true);
        // Once sizeMismatch is stored, circle and flippedReducer read true, while an unknown rule
        // name stays false.
        Assert.True(part.GetReportErrorStateString("circle"));
        Assert.True(part.GetReportErrorStateString("flippedReducer"));
        Assert.False(part.GetReportErrorStateString("{no-such-rule}"));
        Assert.Equal("true", part.SelectSingleNode("/Project/ValidationSettings/ReportError/PnPObject/@sizeMismatch").Value);
    }

    [Fact]
    public void ValidationStatesDefaultOnlyReportAndPlotOn()
    {
        Project part = p.Misc;
        // eReport reads false until some validation state has been written.
        Assert.False(part.GetValidationState(ValidationState.eReport));
        part.SetValidationState(ValidationState.eArchiveProject, false);
        // Once eArchiveProject has been written, eReport and ePlotPublish read true, and
        // eRefreshProject and the raw value 3 read false.
        Assert.True(part.GetValidationState(ValidationState.eReport));
        Assert.True(part.GetValidationState(ValidationState.ePlotPublish));
        Assert.False(part.GetValidationState(ValidationState.eRefreshProject));
        Assert.False(part.GetValidationState((ValidationState)3));
    }

    [Fact]
    public void RelativePathMatchesBeforeResolvedPath()
    {
        // A drawing whose relative path equals another drawing's resolved path is found first.
        var rows = p.PnId.CacheDatabase.Tables["PnPDrawings"];
        var row = rows.NewRow();
        // The decoy's relative path is set to A.dwg's resolved path, so both lookups receive the
        // same string.
        string decoy = p.PathOf(p.PnId, "A.dwg");
        row["PnPType"] = "DWG";
        row["Dwg Name"] = "decoy.dwg";
        row["PnPRelativePath"] = decoy;
        rows.Rows.Add(row);
        try
        {
            Assert.Equal("decoy.dwg", p.PnId.FindProjectFileByPath(decoy).Name);
            Assert.Equal("A.dwg", p.PnId.GetDwgByLocalResolvedPath(decoy).Name);
        }
        finally
        {
            // Deleting the row restores the shared cache table for later tests.
            row.Delete();
        }
    }

    [Fact]
    public void ProjectItemsHoldOnlyTopLevelRowsAndFoldersTheirChildren()
    {
        PnPProjectFolder area = p.PnId.GetFolder(p.FolderGuid);
        // C lives under the folder, so it shows up among the folder's children instead of the
        // top-level items, and GetFolder returns null for A's guid.
        Assert.DoesNotContain(p.PnId.ProjectItems, i => i.Guid == p.CGuid);
        Assert.Equal(new[] { p.CGuid }, area.Children.Select(c => c.Guid));
        Assert.Null(p.PnId.GetFolder(p.AGuid));
    }

    [Fact]
    public void PicklistIsAddedToATableWithoutTheReadOnlyColumn()
    {
        PnPDatabase db = p.Misc.CacheDatabase;
        // The table built here has only the three string columns and no read-only column, yet Add
        // must still succeed and store exactly one "Old" row.
        PnPTable lists = new PnPTable("PnPPicklists", db.Tables[PnPDatabase.PnPBase], false);
        foreach (string column in new[] { "PicklistName", "DisplayName", "PicklistType" })
            lists.Columns.Add(new PnPColumn(column, typeof(string), 255));
        db.Tables.Add(lists);
        Assert.NotNull(p.Misc.Picklists.Add("Old", "Old", false));
        Assert.Single(lists.Select(), r => r["PicklistName"].Equals("Old"));
    }

    [Fact]
    public void PicklistLoaderSkipsEmptyNamesAndDuplicates()
    {
        Assert.DoesNotContain(p.PnId.Picklists, l => string.IsNullOrEmpty(l.Name));
        Assert.Single(p.PnId.Picklists, l => l.Name == "Fluids");
        // Exactly one "Fluids" list is kept, and it has no item "D".
        Assert.False(p.PnId.Picklists["Fluids"].Contains("D"));
    }

    [Fact]
    public void FatalConflictsAreNeverSelectedAndShowOnlyTheirError()
    {
        var fatal = new Conflict { Type = ConflictType.Fatal, Name = "Pump", Error = new FatalError { Message = "clash" } };
        var root = new Conflict { Type = ConflictType.Add, Name = "Pumps", Category = ConflictCategory.PicklistItem };
        root.ChildConflicts = new System.Collections.Generic.Dictionary<string, Conflict> { { "Pump", fatal } };
        // Selecting the root cascades to its children but leaves the fatal child unselected, and
        // the root's display omits it.
        root.SelectWithChildren();
        Assert.True(root.Selected);
        Assert.False(fatal.Selected);
        Assert.Empty(root.ToDisplay(true, true, false).Children);
        Assert.Equal("clash", fatal.ToDisplay(true, false, false).Value);
        fatal.Error = null;
        // Without an error, a fatal conflict has nothing to display.
        Assert.Null(fatal.ToDisplay(true, false, false));
        var attribute = new AttributeConflict { Type = ConflictType.Fatal };
        Assert.False(attribute.Fixed);
        attribute.BaseConflict = new PnPSyncMetadataConflict(default, "Pump", null, "DISPLAYNAME") { Resolved = true };
        // Fixed follows whether the base conflict is resolved.
        Assert.True(attribute.Fixed);
    }

    [Fact]
    public void LoaderRejectsAPartWithoutDataCacheEntry()
    {
        string file = Path.Combine(p.Dir, "Broken", "Project.xml");
        PlantProject.CreateProject(file, "Broken", "PnId");
        string part = Path.Combine(p.Dir, "Broken", "PnId", "PnId.xml");
        // Renaming the DataCacheFile text in the part file makes LoadProject throw an
        // XmlException.
        File.WriteAllText(part, File.ReadAllText(part).Replace("DataCacheFile", "Other"));
        Assert.Throws<System.Xml.XmlException>(() => PlantProject.LoadProject(file));
    }
}
