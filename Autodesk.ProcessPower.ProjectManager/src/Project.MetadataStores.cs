/*
 * Reads and writes the project metadata that comparing and merging two projects work on: tables in
 * the part's data cache reached through DataLinksManager, column attributes of the project and
 * drawings tables, autogen items in the project XML, and plain files on disk. Every table lookup
 * goes through GetMetadataTable, which creates a missing table only when the caller passes
 * columns. Readers therefore see an empty result or null for an absent table, while writers create
 * it on first use. Rows are matched on a name column with case ignored; writers use FindOrAddRow
 * to update or insert. A property is a column whose CATEGORY attribute names a category row, so
 * removing a category also removes its columns. None of these methods calls AcceptChanges or saves
 * the project XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The stores that comparing and merging two projects read and write: metadata tables of the
    /// data cache, column attributes of the project and drawings tables, the project XML and the
    /// import/export setting files.
    /// </summary>
    public abstract partial class Project : XmlDocument
    {
        #region Compare and merge plumbing

        // Column attribute holding the PnP type name of a column.
        internal static string CL_TYPE = "TYPE";
        // Name of the shared-list setting of a picklist conflict.
        internal static string SELECTIONLISTTYPE = "IsShared";

        private static string FILEFORMATTABLE = "FileNameFormat";
        private static string PROPCATEGORYATTRIBUTE = "CATEGORY";
        private static string PROPDESCRIPTIONATTRIBUTE = "DESCRIPTION";

        /// <summary>
        /// A metadata sync agent with the other project's database as client (source) and this
        /// one's as server (target).
        /// </summary>
        public PnPSyncAgentTable PrepareSync(Project other)
        {
            // The other project's database is the first argument (client, source) and this one's
            // the second (server, target), so a sync moves metadata from the other project into
            // this one.
            return new PnPSyncAgentTable(other.DataLinksManager.GetPnPDatabase(), DataLinksManager.GetPnPDatabase());
        }

        public static bool SomethingSelected(IEnumerable<Conflict> conflicts)
        {
            // A conflict counts only when it is selected and not yet fixed; an empty sequence
            // gives false.
            return conflicts.Any(x => x.Selected && !x.Fixed);
        }

        public bool CompareFiles(string file1, string file2)
        {
            // Both files are read whole into memory and compared byte by byte. If either file is
            // missing the result is false, so two absent paths are not reported as equal.
            return File.Exists(file1) && File.Exists(file2) && File.ReadAllBytes(file1).SequenceEqual(File.ReadAllBytes(file2));
        }

        public bool CopyFile(string source, string target)
        {
            try
            {
                // CreateDirectory makes any missing parent folders and does nothing when they
                // exist. The copy then overwrites an existing target. Any exception, such as a
                // missing source or a locked target, turns into false.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True also when the file is already absent.
        /// </summary>
        public bool DeleteFile(string file)
        {
            try
            {
                // An absent file counts as success; only an exception thrown while deleting gives
                // false.
                if (File.Exists(file))
                    File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public ImportExportMapSettings ImportExportMaps
        {
            // Each read builds a new settings object for this project, so nothing is cached
            // between reads.
            get { return new ImportExportMapSettings(this); }
        }

        public string ImportExportSettingsDirectory
        {
            get { return Path.Combine(ProjectDirectory, "ImportExportSettings"); }
        }

        #endregion

        #region Metadata tables

        private static PnPColumn StringColumn(string name)
        {
            // Every string column these metadata stores create has a maximum length of 255.
            return new PnPColumn(name, typeof(string), 255);
        }

        /// <summary>
        /// The named table of the data cache; when it is absent, it is created with the given
        /// columns, or null is returned when none are given.
        /// </summary>
        private PnPTable GetMetadataTable(string name, params PnPColumn[] columns)
        {
            PnPDatabase db = DataLinksManager.GetPnPDatabase();
            PnPTable table = db.Tables[name];
            // An existing table is returned as it is, even when columns are given. Columns passed
            // by a writer therefore never change the schema of a table that already exists.
            if (table != null || columns.Length == 0)
                return table;
            // The new table is built with this database's PnPBase table, gets the given columns,
            // and is added to the database before it is returned.
            table = new PnPTable(name, db.Tables[PnPDatabase.PnPBase], false);
            foreach (PnPColumn col in columns)
                table.Columns.Add(col);
            db.Tables.Add(table);
            return table;
        }

        private PnPRow[] MetadataRows(string tableName)
        {
            PnPTable table = GetMetadataTable(tableName);
            // A missing table gives an empty array rather than null, so callers can enumerate the
            // result without a check.
            return table == null ? new PnPRow[0] : table.Select();
        }

        private static PnPRow FindRow(PnPTable table, string column, string value)
        {
            // Each cell is read with "as string", so a null or non-string cell matches only a null
            // value. The first match wins and later rows with the same name are ignored. A null
            // table gives null.
            return table?.Select().FirstOrDefault(r => string.Equals(r[column] as string, value, StringComparison.OrdinalIgnoreCase));
        }

        private PnPRow FindRow(string tableName, string column, string value)
        {
            return FindRow(GetMetadataTable(tableName), column, value);
        }

        private static PnPRow FindOrAddRow(PnPTable table, string column, string value)
        {
            // The table must not be null here. The callers pass tables that GetMetadataTable was
            // given columns for, so a missing table has already been created. A new row gets only
            // its key column; the caller fills the rest.
            PnPRow row = FindRow(table, column, value);
            if (row == null)
            {
                row = table.NewRow();
                row[column] = value;
                table.Rows.Add(row);
            }
            return row;
        }

        #endregion

        #region Autogen properties

        public List<AutogenProperty> GetDrawingAutogenPropertiesAsList(string drawingGuid)
        {
            List<AutogenProperty> props = new List<AutogenProperty>();
            // SelectAutogenRows gives null when the autogen table is absent. The type pattern
            // skips that case, so the result is an empty list and never null.
            if (SelectAutogenRows(drawingGuid) is PnPRow[] rows)
            {
                foreach (PnPRow row in rows)
                    props.Add(RowToAutogenProperty(row));
            }
            return props;
        }

        /// <summary>
        /// Inserts or updates the project-level row with the property's key, creating the autogen
        /// table when it is missing.
        /// </summary>
        public bool SetProjectAutogenProperty(AutogenProperty prop)
        {
            CreateAutoGenPropertiesTable();
            PnPTable table = GetMetadataTable(DWGAUTOGENTABLENAME);
            // Only project-level rows, those whose drawing GUID is PROJECTDWGGUID, are searched.
            // The first row whose Name equals the key, ignoring case, is overwritten. Otherwise a
            // new project-level row is added, and AutogenPropertyToRow fills both kinds of row.
            // The method always returns true.
            PnPRow row = SelectAutogenRows(PROJECTDWGGUID)?.FirstOrDefault(r => string.Equals(r["Name"] as string, prop.Key, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                row = table.NewRow();
                row[DWGGUIDPROP] = PROJECTDWGGUID;
                table.Rows.Add(row);
            }
            AutogenPropertyToRow(prop, row);
            return true;
        }

        public bool RemoveProjectAutogenProperty(string key)
        {
            bool bRemoved = false;
            if (SelectAutogenRows(PROJECTDWGGUID) is PnPRow[] rows)
            {
                // Every matching project-level row is deleted, not just the first. Rows that
                // belong to drawings are left alone. The result is false when nothing matched or
                // the table is absent.
                foreach (PnPRow row in rows.Where(r => string.Equals(r["Name"] as string, key, StringComparison.OrdinalIgnoreCase)))
                {
                    row.Delete();
                    bRemoved = true;
                }
            }
            return bRemoved;
        }

        public bool AddProjectDrawingAutogenMetadata(AutogenProperty prop)
        {
            if (!Isloaded())
                return false;
            // The path is absolute, so the existing DrawingAutogen is found only under a root
            // named Project; otherwise a new one is appended to the root. Each call appends a new
            // item, even when an item with the same key already exists.
            XmlNode autogen = DocumentElement.SelectSingleNode("/Project/DrawingAutogen");
            if (autogen == null)
                autogen = DocumentElement.AppendChild(CreateElement("DrawingAutogen"));
            XmlElement item = CreateElement("DrawingAutogenItem");
            autogen.AppendChild(item);
            AutogenPropertyToXml(prop, item);
            return true;
        }

        public bool UpdateProjectDrawingAutogenMetadata(AutogenProperty prop)
        {
            if (!Isloaded())
                return false;
            // Only the first item whose key attribute matches, ignoring case, is rewritten. The
            // result is false when no item matches or the XML is not loaded.
            foreach (XmlElement item in DocumentElement.SelectNodes("/Project/DrawingAutogen/DrawingAutogenItem"))
            {
                if (string.Equals(item.GetAttribute("key"), prop.Key, StringComparison.OrdinalIgnoreCase))
                {
                    AutogenPropertyToXml(prop, item);
                    return true;
                }
            }
            return false;
        }

        private static void AutogenPropertyToXml(AutogenProperty prop, XmlElement item)
        {
            // All five attributes are overwritten, so an update replaces the whole item rather
            // than merging into it.
            item.SetAttribute("key", prop.Key);
            item.SetAttribute("description", prop.Description);
            item.SetAttribute("displayName", prop.DisplayName);
            item.SetAttribute("lastUsedValue", prop.LastUsed.ToString());
            item.SetAttribute("increment", prop.Increment.ToString());
        }

        #endregion

        #region File name formats

        public List<FileNameFormat> GetFileFormatNames()
        {
            // A null Length reads as 0. Text columns are read with "as string", so a missing or
            // non-string cell becomes null.
            return MetadataRows(FILEFORMATTABLE).Select(r => new FileNameFormat()
            {
                Name = r["Name"] as string,
                Type = r["Type"] as string,
                Length = r.IsNull("Length") ? 0 : Convert.ToInt32(r["Length"]),
                Delimiter = r["Delimiter"] as string,
                NameType = r["NameType"] as string
            }).ToList();
        }

        public void RemoveAllFileFormatNames()
        {
            // Every row of the table is deleted; if the table is absent, nothing happens.
            foreach (PnPRow row in MetadataRows(FILEFORMATTABLE))
                row.Delete();
        }

        public bool AddFileFormatEntry(FileNameFormat format)
        {
            // The table is created on the first add with these five columns. Adding does not check
            // for duplicates: a second format with the same Name adds another row, and update or
            // remove then reach only the first one found.
            PnPTable table = GetMetadataTable(FILEFORMATTABLE, StringColumn("Name"), StringColumn("Type"),
                new PnPColumn("Length", typeof(int), -1), StringColumn("Delimiter"), StringColumn("NameType"));
            PnPRow row = table.NewRow();
            FileFormatToRow(format, row);
            table.Rows.Add(row);
            return true;
        }

        public bool UpdateFileFormatEntry(FileNameFormat format)
        {
            PnPRow row = FindRow(FILEFORMATTABLE, "Name", format.Name);
            if (row == null)
                return false;
            FileFormatToRow(format, row);
            return true;
        }

        public bool RemoveFileFormatEntry(FileNameFormat format)
        {
            PnPRow row = FindRow(FILEFORMATTABLE, "Name", format.Name);
            // The outcome of Delete is passed through; a missing row gives false.
            return row != null && row.Delete();
        }

        private static void FileFormatToRow(FileNameFormat format, PnPRow row)
        {
            row["Name"] = format.Name;
            row["Type"] = format.Type;
            row["Length"] = format.Length;
            row["Delimiter"] = format.Delimiter;
            row["NameType"] = format.NameType;
        }

        #endregion

        #region Project and drawing categories

        public List<ProjectCategory> GetProjectCategoryMetadata()
        {
            return MetadataRows(PROJECTCATEGORIESTABLE).Select(r => new ProjectCategory() { Name = r[CATEGORYNAME] as string, DisplayName = r[DISPLAYNAME] as string }).ToList();
        }

        public List<DrawingCategory> GetDrawingCategoryMetadata()
        {
            return MetadataRows(DRAWINGCATEGORIESTABLE).Select(r => new DrawingCategory() { Name = r[CATEGORYNAME] as string, DisplayName = r[DISPLAYNAME] as string }).ToList();
        }

        public List<ProjectProperty> GetProjectPropertyMetadata(string categoryName)
        {
            // Each array comes from CategoryColumns in the order name, display name, description.
            return CategoryColumns(PROJECTTABLE, categoryName).Select(x => new ProjectProperty() { Name = x[0], DisplayName = x[1], Description = x[2], CategoryName = categoryName }).ToList();
        }

        public List<DrawingProperty> GetDrawingPropertyMetadata(string categoryName)
        {
            return CategoryColumns(DRAWINGSTABLE, categoryName).Select(x => new DrawingProperty() { Name = x[0], DisplayName = x[1], Description = x[2], CategoryName = categoryName }).ToList();
        }

        /// <summary>
        /// Add passes bAdd true and so inserts or updates; Update passes false and fails when the
        /// category row does not exist.
        /// </summary>
        public bool AddProjectCategory(ProjectCategory category) { return SetCategory(PROJECTCATEGORIESTABLE, category.Name, category.DisplayName, true); }
        public bool UpdateProjectCategory(ProjectCategory category) { return SetCategory(PROJECTCATEGORIESTABLE, category.Name, category.DisplayName, false); }
        public bool RemoveProjectCategory(ProjectCategory category) { return RemoveCategory(PROJECTCATEGORIESTABLE, PROJECTTABLE, category.Name); }
        public bool AddDrawingCategory(DrawingCategory category) { return SetCategory(DRAWINGCATEGORIESTABLE, category.Name, category.DisplayName, true); }
        public bool UpdateDrawingCategory(DrawingCategory category) { return SetCategory(DRAWINGCATEGORIESTABLE, category.Name, category.DisplayName, false); }
        public bool RemoveDrawingCategory(DrawingCategory category) { return RemoveCategory(DRAWINGCATEGORIESTABLE, DRAWINGSTABLE, category.Name); }

        /// <summary>
        /// Add also creates the column when it is missing; Update only rewrites the attributes of
        /// an existing column.
        /// </summary>
        public bool AddProjectProperty(ProjectProperty prop) { return SetProperty(PROJECTTABLE, prop.Name, prop.CategoryName, prop.DisplayName, prop.Description, true); }
        public bool UpdateProjectProperty(ProjectProperty prop) { return SetProperty(PROJECTTABLE, prop.Name, prop.CategoryName, prop.DisplayName, prop.Description, false); }
        public bool RemoveProjectProperty(ProjectProperty prop) { return RemoveProperty(PROJECTTABLE, prop.Name); }
        public bool AddDrawingProperty(DrawingProperty prop) { return SetProperty(DRAWINGSTABLE, prop.Name, prop.CategoryName, prop.DisplayName, prop.Description, true); }
        public bool UpdateDrawingProperty(DrawingProperty prop) { return SetProperty(DRAWINGSTABLE, prop.Name, prop.CategoryName, prop.DisplayName, prop.Description, false); }
        public bool RemoveDrawingProperty(DrawingProperty prop) { return RemoveProperty(DRAWINGSTABLE, prop.Name); }

        /// <summary>
        /// Name, display name and description of the table's columns in the category.
        /// </summary>
        private IEnumerable<string[]> CategoryColumns(string tableName, string categoryName)
        {
            // This is a lazy iterator, so it walks table.Columns only when enumerated. A column is
            // included when its CATEGORY attribute equals the category name, ignoring case.
            PnPTable table = GetMetadataTable(tableName);
            if (table == null)
                yield break;
            foreach (PnPColumn col in table.Columns)
            {
                if (string.Equals(table.GetColumnAttribute(col.Name, PROPCATEGORYATTRIBUTE), categoryName, StringComparison.OrdinalIgnoreCase))
                    yield return new string[] { col.Name, table.GetColumnAttribute(col.Name, PnPDatabase.DisplayNameAttribute), table.GetColumnAttribute(col.Name, PROPDESCRIPTIONATTRIBUTE) };
            }
        }

        /// <summary>
        /// Sets the display name of the category row; bAdd creates the row when it is missing.
        /// </summary>
        private bool SetCategory(string tableName, string name, string displayName, bool bAdd)
        {
            // The category table is created if missing even for an update. Updating an absent row
            // then returns false and leaves an empty table behind.
            PnPTable table = GetMetadataTable(tableName, StringColumn(CATEGORYNAME), StringColumn(DISPLAYNAME));
            PnPRow row = bAdd ? FindOrAddRow(table, CATEGORYNAME, name) : FindRow(table, CATEGORYNAME, name);
            if (row == null)
                return false;
            row[DISPLAYNAME] = displayName;
            return true;
        }

        /// <summary>
        /// Removes the category row and the property columns of that category.
        /// </summary>
        private bool RemoveCategory(string tableName, string propTableName, string name)
        {
            PnPRow row = FindRow(tableName, CATEGORYNAME, name);
            if (row == null)
                return false;
            // ToList finishes walking the columns before any are removed. Removing columns while
            // the lazy CategoryColumns is still walking table.Columns would change the collection
            // being enumerated.
            foreach (string[] col in CategoryColumns(propTableName, name).ToList())
                RemoveProperty(propTableName, col[0]);
            // The property columns are removed before the category row. If Delete returns false,
            // those columns stay removed.
            return row.Delete();
        }

        /// <summary>
        /// Sets the property column's attributes; bAdd adds the column when it is missing.
        /// </summary>
        private bool SetProperty(string tableName, string name, string categoryName, string displayName, string description, bool bAdd)
        {
            // With bAdd, a missing table is created with this column as its only column, so the
            // Contains check passes. If the table exists without the column, AddColumnToTable adds
            // a string column of length 255. Without bAdd, a missing table or column gives false.
            PnPTable table = bAdd ? GetMetadataTable(tableName, StringColumn(name)) : GetMetadataTable(tableName);
            if (table == null || !table.Columns.Contains(name) && !(bAdd && AddColumnToTable(table, name, typeof(string), 255, null)))
                return false;
            table.SetColumnAttribute(name, PROPCATEGORYATTRIBUTE, categoryName);
            table.SetColumnAttribute(name, PnPDatabase.DisplayNameAttribute, displayName);
            table.SetColumnAttribute(name, PROPDESCRIPTIONATTRIBUTE, description);
            return true;
        }

        private bool RemoveProperty(string tableName, string name)
        {
            PnPTable table = GetMetadataTable(tableName);
            // An absent table or column gives false without any change.
            return table != null && table.Columns.Contains(name) && table.Columns.Remove(name);
        }

        #endregion

        #region Project variables and tag formats

        /// <summary>
        /// Name -> value of the project variables, the Version entries included; a filter keeps
        /// the names it accepts.
        /// </summary>
        public Dictionary<string, string> GetProjectVariables(Predicate<string> filter)
        {
            // A null filter keeps every name. The indexer overwrites, so if two rows share a name
            // the later row's value wins.
            Dictionary<string, string> vars = new Dictionary<string, string>();
            foreach (PnPRow row in MetadataRows(PROJECTVARIABLESTABLE))
            {
                string name = row[PROJECTVARIABLESNAMECOLUMN] as string;
                if (filter == null || filter(name))
                    vars[name] = row[PROJECTVARIABLESVALUECOLUMN] as string;
            }
            return vars;
        }

        public bool GetProjectVariable(string name, out string value)
        {
            PnPRow row = FindRow(PROJECTVARIABLESTABLE, PROJECTVARIABLESNAMECOLUMN, name);
            // The value is null both when no row exists and when the cell is not a string; only
            // the return value tells these cases apart.
            value = row?[PROJECTVARIABLESVALUECOLUMN] as string;
            return row != null;
        }

        public bool SetProjectVariable(string name, string value)
        {
            PnPTable table = GetMetadataTable(PROJECTVARIABLESTABLE, StringColumn(PROJECTVARIABLESNAMECOLUMN), StringColumn(PROJECTVARIABLESVALUECOLUMN));
            // An existing variable's value is overwritten; otherwise a new row is added. The table
            // is created on first use.
            FindOrAddRow(table, PROJECTVARIABLESNAMECOLUMN, name)[PROJECTVARIABLESVALUECOLUMN] = value;
            return true;
        }

        /// <summary>
        /// Name -> (class name, format); null when this part keeps no tag formats.
        /// </summary>
        public Dictionary<string, Tuple<string, string>> GetAllTagFormats()
        {
            PnPTable table = GetMetadataTable(TAGFORMATSTABLE);
            // Null when the table is absent. ToDictionary throws on a repeated or null key, so
            // every row must have its own non-null name.
            return table?.Select().ToDictionary(r => r[TAGFORMATSNAMECOLUMN] as string,
                r => Tuple.Create(r[TAGFORMATSCLASSNAMECOLUMN] as string, r[TAGFORMATSVALUECOLUMN] as string));
        }

        public bool GetTagFormat(string name, out string tableName, out string format)
        {
            PnPRow row = FindRow(TAGFORMATSTABLE, TAGFORMATSNAMECOLUMN, name);
            tableName = row?[TAGFORMATSCLASSNAMECOLUMN] as string;
            format = row?[TAGFORMATSVALUECOLUMN] as string;
            return row != null;
        }

        public bool SetTagFormat(string name, string tableName, string format, bool flag)
        {
            PnPTable table = GetMetadataTable(TAGFORMATSTABLE, StringColumn(TAGFORMATSNAMECOLUMN), StringColumn(TAGFORMATSCLASSNAMECOLUMN), StringColumn(TAGFORMATSVALUECOLUMN));
            // Inserts or updates: a row with the same name, ignoring case, gets its class name and
            // format replaced.
            PnPRow row = FindOrAddRow(table, TAGFORMATSNAMECOLUMN, name);
            row[TAGFORMATSCLASSNAMECOLUMN] = tableName;
            row[TAGFORMATSVALUECOLUMN] = format;
            return true;
        }

        public bool DeleteTagFormat(string name, bool flag)
        {
            PnPRow row = FindRow(TAGFORMATSTABLE, TAGFORMATSNAMECOLUMN, name);
            // Only the first row with the name is deleted; a missing row gives false.
            return row != null && row.Delete();
        }

        #endregion
    }
}
