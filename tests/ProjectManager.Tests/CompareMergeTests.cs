/*
 * Each test works on a fresh pair of PnId parts and a fresh ProjectDiffs, because xUnit builds a
 * new class instance per test. The theories run the same cycle for every setting kind in Cases:
 * Set writes items into both projects, Compare fills the diffs, Conflicts picks that kind's
 * conflicts, the test selects them, Merge applies them, and Stored snapshots what each project
 * holds. The Fact tests cover table and column conflicts, fatal errors and partial selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

// Compares the PnId part of another plant project (source) with this project's (target) and merges
// the selected differences into the target.
public class CompareMergeTests
{
    readonly Project src = NewPart("Source"), dst = NewPart("Target");
    /// <summary>
    /// The diffs belong to a ProjectDiffsSet; the table test later reads StringTableChanged from
    /// that parent.
    /// </summary>
    readonly ProjectDiffs diffs = new ProjectDiffs("PnId", new ProjectDiffsSet());

    // A new plant project with a PnId part, opened through the loader as the host opens it.
    static Project NewPart(string name)
    {
        // Each project gets its own unique folder.
        string file = Path.Combine(Path.GetTempPath(), "pm" + Guid.NewGuid().ToString("N"), name + ".xml");
        PlantProject.CreateProject(file, name, "PnId");
        return PlantProject.LoadProject(file).ProjectPart("PnId");
    }

    public class Case
    {
        public Action<Project, string, string> Set;              // stores the item name with a value
        public Action<Project, Project, ProjectDiffs> Compare, Merge;
        public Func<ProjectDiffs, IEnumerable<Conflict>> Conflicts;
        public Func<Project, string> Stored;                     // what the project stores, read from its tables, XML and files
        /// <summary>
        /// False for the kinds whose target-only items are not expected as conflicts; the theory
        /// then adds no C item to the target.
        /// </summary>
        public bool MergesRemovals = true;
    }

    /// <summary>
    /// Joins the chosen columns of each row and sorts the rows, so row order does not matter; a
    /// missing table gives "".
    /// </summary>
    static string Rows(Project p, string table, params string[] cols)
    {
        PnPTable t = p.CacheDatabase.Tables[table];
        return t == null ? "" : string.Join(";", t.Select().Select(r => string.Join("|", cols.Select(c => r[c]))).OrderBy(x => x));
    }

    /// <summary>
    /// Takes only columns with a CATEGORY attribute, which is how category properties show up as
    /// table columns.
    /// </summary>
    static string Columns(Project p, string table)
    {
        PnPTable t = p.CacheDatabase.Tables[table];
        return string.Join(";", t.Columns.Where(c => t.GetColumnAttribute(c.Name, "CATEGORY") != null)
            .Select(c => string.Join("|", c.Name, t.GetColumnAttribute(c.Name, "CATEGORY"), t.GetColumnAttribute(c.Name, "DISPLAYNAME"), t.GetColumnAttribute(c.Name, "DESCRIPTION"))).OrderBy(x => x));
    }

    static string Xml(Project p, string xpath, params string[] attrs)
    {
        return string.Join(";", p.SelectNodes(xpath).Cast<XmlElement>().Select(e => string.Join("|", attrs.Select(e.GetAttribute))).OrderBy(x => x));
    }

    /// <summary>
    /// Lists each picklist with its sorted values, matched through PicklistId equal to the list's
    /// RowId.
    /// </summary>
    static string Picklists(Project p)
    {
        PnPTable values = p.CacheDatabase.Tables["PnPPicklistValues"];
        return string.Join(";", p.CacheDatabase.Tables["PnPPicklists"].Select().Select(r => r["PicklistName"] + "|" + r["DisplayName"] + ":" +
            string.Join(",", values.Select().Where(v => (int)v["PicklistId"] == r.RowId).Select(v => v["PicklistValue"] + "=" + v["PicklistValueDescription"]).OrderBy(x => x))).OrderBy(x => x));
    }

    /// <summary>
    /// Names feeds these keys to the theories, so a new entry here is picked up by both of them.
    /// </summary>
    static readonly Dictionary<string, Case> Cases = new Dictionary<string, Case>
    {
        ["ProjectVariables"] = new Case
        {
            Set = (p, n, v) => p.SetProjectVariable(n, v),
            Compare = (t, s, d) => t.CompareProjectVariables(s, d), Merge = (t, s, d) => t.MergeProjectVariables(s, d),
            Conflicts = d => d.ProjectVariableConflicts,
            Stored = p => Rows(p, "PnPProjectVariables", "Name", "Value"),
            MergesRemovals = false
        },
        ["TagFormats"] = new Case
        {
            Set = (p, n, v) => p.SetTagFormat(n, "Pump", "P-[Number]" + v, false),
            Compare = (t, s, d) => t.CompareTagFormats(s, d), Merge = (t, s, d) => t.MergeTagFormats(s, d),
            Conflicts = d => d.TagFormatConflicts.Values,
            Stored = p => Rows(p, "PnPTagFormat", "Name", "ClassName", "Value")
        },
        ["FileFormats"] = new Case
        {
            Set = (p, n, v) => p.AddFileFormatEntry(new FileNameFormat { Name = n, Type = "Text", Length = v.Length, Delimiter = v, NameType = "Tag" }),
            Compare = (t, s, d) => t.CompareFileFormats(s, d), Merge = (t, s, d) => t.MergeFileFormats(s, d),
            Conflicts = d => d.FileFormatConflicts,
            Stored = p => Rows(p, "FileNameFormat", "Name", "Type", "Length", "Delimiter", "NameType")
        },
        ["Autogen"] = new Case
        {
            Set = (p, n, v) =>
            {
                // Autogen data lives both in a table and in the DrawingAutogen XML, and Stored
                // reads both.
                p.SetProjectAutogenProperty(new AutogenProperty { Key = n, DisplayName = n, Description = v });
                p.AddProjectDrawingAutogenMetadata(new AutogenProperty { Key = n, DisplayName = n, Description = v });
            },
            Compare = (t, s, d) => t.CompareAutogenProperties(s, d), Merge = (t, s, d) => t.MergeAutogenProperties(s, d),
            Conflicts = d => d.AutogenConflicts,
            Stored = p => Rows(p, "PnPAutoGenProperties", "Name", "Description", "DisplayName") + "/" +
                Xml(p, "/Project/DrawingAutogen/DrawingAutogenItem", "key", "description", "displayName", "increment"),
            MergesRemovals = false
        },
        ["ProjectCategories"] = new Case
        {
            Set = (p, n, v) =>
            {
                p.AddProjectCategory(new ProjectCategory { Name = n, DisplayName = v });
                // Each category gets a property, so merging a category must also carry its column
                // into the project table.
                p.AddProjectProperty(new ProjectProperty { Name = n + "Prop", CategoryName = n, DisplayName = v, Description = v });
            },
            Compare = (t, s, d) => t.CompareProjectCategories(s, d), Merge = (t, s, d) => t.MergeProjectCategories(s, d),
            Conflicts = d => d.ProjectCategoryConflicts,
            Stored = p => Rows(p, "PnPProjectCategories", "CategoryName", "DisplayName") + "/" + Columns(p, "PnPProject")
        },
        ["DrawingCategories"] = new Case
        {
            Set = (p, n, v) =>
            {
                p.AddDrawingCategory(new DrawingCategory { Name = n, DisplayName = v });
                p.AddDrawingProperty(new DrawingProperty { Name = n + "Prop", CategoryName = n, DisplayName = v, Description = v });
            },
            Compare = (t, s, d) => t.CompareDrawingCategories(s, d), Merge = (t, s, d) => t.MergeDrawingCategories(s, d),
            Conflicts = d => d.DrawingCategoryConflicts,
            Stored = p => Rows(p, "PnPDrawingCategories", "CategoryName", "DisplayName") + "/" + Columns(p, "PnPDrawings")
        },
        ["ImportExport"] = new Case
        {
            Set = (p, n, v) =>
            {
                // A setting is a file in the settings folder plus an XML entry; Stored compares
                // both the entries and the file contents.
                Directory.CreateDirectory(p.ImportExportSettingsDirectory);
                File.WriteAllText(Path.Combine(p.ImportExportSettingsDirectory, n + ".map"), v);
                p.ImportExportMaps.AddSettingToProjectXml(n, n + ".map");
            },
            Compare = (t, s, d) => t.CompareImportExportSettings(s, d), Merge = (t, s, d) => t.MergeImportExportSettings(s, d),
            Conflicts = d => d.ImportExportSettingConflicts.Values,
            Stored = p => Xml(p, "/Project/ImportExportSettings/Setting", "name", "file") + "/" +
                string.Join(";", Directory.GetFiles(p.ImportExportSettingsDirectory).Select(f => Path.GetFileName(f) + "=" + File.ReadAllText(f)).OrderBy(x => x))
        },
        ["Picklists"] = new Case
        {
            // the value v is also an item: a changed v removes the target's item (ComparePicklists)
            Set = (p, n, v) =>
            {
                PnPPicklist pl = p.Picklists.Add(n, v, false);
                pl.Add("I", v);
                pl.Add(v, v);
            },
            Compare = (t, s, d) => t.ComparePicklists(s, d), Merge = (t, s, d) => t.MergePicklists(s, d),
            Conflicts = d => d.PiklistConflicts.Values,
            Stored = Picklists
        },
    };

    public static TheoryData<string> Names()
    {
        TheoryData<string> names = new TheoryData<string>();
        foreach (string name in Cases.Keys)
            names.Add(name);
        return names;
    }

    [Theory, MemberData(nameof(Names))]
    public void DifferenceIsFoundShownAndMerged(string name)
    {
        Case c = Cases[name];
        // This gives A only in the source (add), B with different values (change), and C only in
        // the target (remove).
        c.Set(src, "A", "1");
        c.Set(src, "B", "2");
        c.Set(dst, "B", "1");
        if (c.MergesRemovals)
            c.Set(dst, "C", "1");
        c.Compare(dst, src, diffs);

        List<Conflict> conflicts = c.Conflicts(diffs).ToList();
        // Distinct allows a name to appear in more than one conflict.
        Assert.Equal(c.MergesRemovals ? new[] { "A", "B", "C" } : new[] { "A", "B" }, conflicts.Select(x => x.Name).Distinct().OrderBy(x => x));
        // Each conflict's display text must contain its item name.
        Assert.All(conflicts, x => Assert.Contains(x.Name, x.ToDisplay(true, false, false).Value));
        Assert.NotEqual(c.Stored(src), c.Stored(dst));

        // Every conflict and its children are selected, so the merge applies all of them,
        // including removing C.
        conflicts.ForEach(x => x.SelectWithChildren());
        c.Merge(dst, src, diffs);
        Assert.All(conflicts, x => Assert.True(x.Fixed));
        // After the merge, the target stores exactly what the source stores.
        Assert.Equal(c.Stored(src), c.Stored(dst));
        Assert.NotEmpty(diffs.Log);
    }

    [Theory, MemberData(nameof(Names))]
    public void IgnoreDeletedLeavesOutWhatOnlyTheTargetHas(string name)
    {
        Case c = Cases[name];
        // B is the same on both sides and C is only in the target, so only removals can be found.
        c.Set(src, "B", "1");
        c.Set(dst, "B", "1");
        c.Set(dst, "C", "1");
        // A second diffs without IgnoreDeleted shows that removals are reported by default.
        ProjectDiffs all = new ProjectDiffs("PnId");
        c.Compare(dst, src, all);
        Assert.All(c.Conflicts(all), x => Assert.Equal(ConflictType.Remove, x.Type));
        Assert.NotEmpty(c.Conflicts(all));

        diffs.IgnoreDeleted = true;
        c.Compare(dst, src, diffs);
        // file-name format removals do not look at the option (CompareFileFormats)
        Assert.Equal(name == "FileFormats" ? 1 : 0, c.Conflicts(diffs).Count());
    }

    /// <summary>
    /// Derives a new table from the given base, or from PnPBase, and adds string columns of length
    /// 255.
    /// </summary>
    static PnPTable AddTable(Project p, string name, string baseName, params string[] columns)
    {
        PnPTable t = p.CacheDatabase.Tables.Add(new PnPTable(name, p.CacheDatabase.Tables[baseName ?? "PnPBase"], false));
        foreach (string col in columns)
            t.Columns.Add(new PnPColumn(col, typeof(string), 255));
        return t;
    }

    [Fact]
    public void TableDifferencesAreFoundShownAndMerged()
    {
        // Valve exists only in the source. Pump exists in both, but Head exists only in the source
        // and Flow has a display name only in the source.
        AddTable(src, "Valve", null, "Size");
        AddTable(src, "Pump", null, "Flow", "Head").SetColumnAttribute("Flow", "DISPLAYNAME", "Flow rate");
        AddTable(dst, "Pump", null, "Flow");
        dst.CompareTables(src, diffs);

        Assert.Equal(ConflictType.Add, diffs.TableConflicts["Valve"].Type);
        TableConflict pump = (TableConflict)diffs.TableConflicts["Pump"];
        Assert.Equal(ConflictType.Add, pump.ColumnConflicts["Head"].Type);
        AttributeConflict attr = Assert.Single(pump.ColumnConflicts["Flow"].AttributeConflicts);
        Assert.Equal("Flow rate", attr.NewValue);
        // The display tree goes table, then column, then attribute; the one attribute node shows
        // the new display name.
        Assert.Contains("Flow rate", pump.ToDisplay(true, false, false).Children.SelectMany(x => x.Children).Single().Value);

        foreach (Conflict x in diffs.TableConflicts.Values)
            x.SelectWithChildren();
        dst.MergeTables(src, diffs);
        Assert.All(diffs.TableConflicts.Values, x => Assert.True(x.Fixed));
        Assert.True(dst.CacheDatabase.Tables["Valve"].Columns.Contains("Size"));
        Assert.True(dst.CacheDatabase.Tables["Pump"].Columns.Contains("Head"));
        Assert.Equal("Flow rate", dst.CacheDatabase.Tables["Pump"].GetColumnAttribute("Flow", "DISPLAYNAME"));
        string local = null;
        // A merged display name is also written to the PnID string table, which marks the parent
        // set as changed.
        Assert.True(dst.OwnerPlantProject.GetStringTableReader().FindLocalizedString(AppStringTableReader.StringTableType.PnID, "Pump", "Flow", ref local));
        Assert.Equal("Flow rate", local);
        Assert.True(diffs.Parent.StringTableChanged);

        ProjectDiffs again = new ProjectDiffs("PnId");
        // Comparing again after the merge finds no differences.
        dst.CompareTables(src, again);
        Assert.Empty(again.TableConflicts);
    }

    [Fact]
    public void ColumnAlreadyInTheTargetsBaseTableIsFatal()
    {
        // The source puts Size on Pump, but the target already has Size on Pump's base table
        // Equipment.
        AddTable(src, "Equipment", null);
        AddTable(src, "Pump", "Equipment", "Size");
        AddTable(dst, "Equipment", null, "Size");
        AddTable(dst, "Pump", "Equipment");
        dst.CompareTables(src, diffs);

        TableConflict pump = (TableConflict)diffs.TableConflicts["Pump"];
        ColumnConflict size = pump.ColumnConflicts["Size"];
        Assert.Equal(FatalError.ErrorType.DuplicatedColumn, size.Error.Type);
        Assert.True(pump.HasErrors);
        // A fatal conflict shows its error message as its display value.
        Assert.Equal(size.Error.Message, size.ToDisplay(true, false, false).Value);
        size.SelectWithChildren();
        // A fatal conflict stays unselected even after SelectWithChildren.
        Assert.False(size.Selected);
    }

    [Fact]
    public void ColumnTypeThatDoesNotFitTheTargetsIsFatal()
    {
        AddTable(src, "Pump", null, "Rating").SetColumnAttribute("Rating", "TYPE", "PnPStringType");
        // The target's Rating is an int column, while the source declares Rating as PnPStringType.
        dst.CacheDatabase.Tables.Add(new PnPTable("Pump", dst.CacheDatabase.Tables["PnPBase"], false)).Columns.Add(new PnPColumn("Rating", typeof(int), -1));
        dst.CompareTables(src, diffs);

        AttributeConflict type = ((TableConflict)diffs.TableConflicts["Pump"]).ColumnConflicts["Rating"].AttributeConflicts.Single();
        Assert.Equal(ConflictType.Fatal, type.Type);
        Assert.Equal(FatalError.ErrorType.IncompatibleColumnType, type.Error.Type);
        Assert.Contains("PnPStringType", type.Error.Message);
    }

    [Fact]
    public void TableWithAnotherParentIsFatalAndNotMerged()
    {
        // Both projects have the same two base tables, but Pump derives from a different one in
        // each.
        foreach (Project p in new[] { src, dst })
        {
            AddTable(p, "Equipment", null);
            AddTable(p, "Asset", null);
        }
        AddTable(src, "Pump", "Equipment", "Size");
        AddTable(dst, "Pump", "Asset");
        dst.CompareTables(src, diffs);

        Conflict pump = diffs.TableConflicts["Pump"];
        Assert.Equal(FatalError.ErrorType.DifferentParent, pump.Error.Type);
        pump.SelectWithChildren();
        dst.MergeTables(src, diffs);
        // The merge logs the error and does not add the source's Size column.
        Assert.Contains(diffs.Log, x => x.Trim() == pump.Error.Message);
        Assert.False(dst.CacheDatabase.Tables["Pump"].Columns.Contains("Size"));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void SharedSettingOfAListIsMergedOnlyWhenSelected(bool select)
    {
        // The two lists differ in their third argument and in the value of item I.
        src.Picklists.Add("L", "L", true).Add("I", "new");
        dst.Picklists.Add("L", "L", false).Add("I", "old");
        dst.ComparePicklists(src, diffs);

        PickListConflict pl = (PickListConflict)diffs.PiklistConflicts["L"];
        Assert.Equal(true, pl.ListSettingConflict.SourceObject);
        pl.SelectWithChildren();
        // The list-setting conflict is selected on its own terms, and the stored IsShared follows
        // that choice.
        pl.ListSettingConflict.Selected = select;
        dst.MergePicklists(src, diffs);
        PnPRow row = dst.CacheDatabase.Tables["PnPPicklists"].Select().Single(r => (string)r["PicklistName"] == "L");
        Assert.Equal(select, (bool)row["IsShared"]);
    }

    [Fact]
    public void UnselectedChildKeepsItsParentForTheNextMerge()
    {
        // Category K and its two properties exist only in the source.
        src.AddProjectCategory(new ProjectCategory { Name = "K", DisplayName = "K" });
        foreach (string n in new[] { "P1", "P2" })
            src.AddProjectProperty(new ProjectProperty { Name = n, CategoryName = "K" });
        dst.CompareProjectCategories(src, diffs);
        Conflict k = Assert.Single(diffs.ProjectCategoryConflicts);
        k.SelectWithChildren();
        // With P2 unselected, the merge leaves K not fixed.
        k.ChildConflicts["P2"].Selected = false;
        dst.MergeProjectCategories(src, diffs);
        Assert.False(k.Fixed);

        bool allFixed = true;
        // RemoveFixedConflicts keeps K but drops its fixed child P1, leaving K unselected.
        diffs.ProjectCategoryConflicts = Conflict.RemoveFixedConflicts(diffs.ProjectCategoryConflicts, ref allFixed);
        Assert.Same(k, Assert.Single(diffs.ProjectCategoryConflicts));
        Assert.Equal(new[] { "P2" }, k.ChildConflicts.Keys);
        Assert.False(k.Selected);

        // Selecting K again and merging finishes the job, and the category columns then match the
        // source.
        k.SelectWithChildren();
        dst.MergeProjectCategories(src, diffs);
        Assert.True(k.Fixed);
        Assert.Equal(Columns(src, "PnPProject"), Columns(dst, "PnPProject"));
    }
}
