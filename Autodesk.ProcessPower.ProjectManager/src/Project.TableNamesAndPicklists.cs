/*
 * Loads, caches and edits the project's picklists, which are stored as rows in a picklist table
 * and a picklist values table of the project database, and holds the table and column names that
 * project metadata code shares. The Picklists property builds its collection once from a joined
 * and sorted query, then swaps in localized names, values and descriptions from the owner
 * project's string table where they exist. AddPicklist, AddPickListValue and the two remove
 * methods write or delete database rows directly and keep the string table in step.
 * AddSymbolSelectPicklist also creates the class rule whose switch cases the loader later reads
 * back for symbol picklists. Small event argument and product information classes follow the
 * partial class.
 */
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager.SymbolPicklists;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace Autodesk.ProcessPower.ProjectManager
{
	
    public abstract partial class Project : XmlDocument
    {

        #region Metadata Queries

        /// <summary>
        /// Table and column names used to query and write project metadata; several are internal or
        /// protected because other parts of the class and derived projects build queries from them.
        /// </summary>
        internal static String PROJECTTABLE = "PnPProject";
        private static String PROJECTNAMECOLUMN = "Project_Name";
        private static String PROJECTDESCRIPTIONCOLUMN = "Project_Description";
        private static String PROJECTNUMBERCOLUMN = "Project_Number";
        private static String PROJECTVERSIONCOLUMN = "Version";
        protected static String PROJECTSTANDARDCOLUMN = "Project_Standard";

        private static String PROJECTDATAVIEWS = "ProjectDataViews";
        private static String PROJECTTRIGGERS = "ProjectTriggers";
        private static String PROJECTRULES = "ProjectRules";

        private static String PROJECTCATEGORIESTABLE = "PnPProjectCategories";        
        private static String DRAWINGCATEGORIESTABLE = "PnPDrawingCategories";

        internal static String DRAWINGSTABLE = "PnPDrawings";
        internal static String DWGGUIDPROP = "PnPDrawingGuid";
        internal static String DWGPARENTGUIDPROP = "PnPParentGuid";
        internal static String DWGENTRYTYPE = "PnPType";

        internal static String CONNECTORSTABLE = "Connectors";

        private static String XMLDWGTITLE = "DWG_Title";
        internal static String TITLECOLUMN = "Title";
        internal static String PATHCOLUMN = "Path";
        internal static String RELATIVEPATHCOLUMN = "PnPRelativePath";
        internal static String UNCCOLUMN = "PnPUnc";
        internal static String DWGNAMECOLUMN = "Dwg Name";
        internal static String ACQUISITIONCOLUMN = "AcquisitionProperties";

        private static String CATEGORYNAME = "CategoryName";
        private static String DISPLAYNAME = "DisplayName";
        /// <summary>
        /// Upper bound on category name length, public so callers can check names before writing
        /// them.
        /// </summary>
        public static int MaxCategoryNameLength = 255;
        protected static String GENERALCATEGORY = "General";
        
        protected static String PROJECTTOOLPALETTEGROUPNAME = "ToolPaletteGroupName";
        protected static String PROJECTTOOLPALETTEGROUPNAMEFORPIPING = "ToolPaletteGroupNameForPiping";

        private static String PROJECTVARIABLESTABLE = "PnPProjectVariables";
        private static String PROJECTVARIABLESNAMECOLUMN = "Name";
        private static String PROJECTVARIABLESVALUECOLUMN = "Value";
        private static String TAGFORMATSTABLE = "PnPTagFormat";
        private static String TAGFORMATSNAMECOLUMN = "Name";
        private static String TAGFORMATSVALUECOLUMN = "Value";
        private static String TAGFORMATSCLASSNAMECOLUMN = "ClassName";
        private static String TAGREGISTRYTABLE = "PnPTagRegistry";
        private static String VarVersionMajor = "VersionMajor";
        private static String VarVersionMinor = "VersionMinor";
        private static String VarVersionMajorPrevious = "VersionMajorPrevious";
        private static String VarVersionMinorPrevious = "VersionMinorPrevious";

        // Path to current user Fixed Profile setting registry key
            protected static string sRegUserFixedProfile = @"HKEY_CURRENT_USER\" + Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.Current.UserRegistryProductRootKey + @"\FixedProfile\General";

        /// <summary>
        /// Fixed name lists: one of general drawing object names and one of plant-specific check
        /// names.
        /// </summary>
        private static StringCollection s_legacyAcadObjectRESNames = new StringCollection()
            {"allEntities", "annotation", "block", "circle", "line", "polyline" };
        private static StringCollection s_legacyPnPObjectRESNames = new StringCollection()
            {"apparentConnection", "flowDirectionConflict", "nonTerminatingLine", "orphanedAnnotation", "sizeMismatch",
                "specMismatch", "unresolvedOffPageArrow", "flippedReducer", "nonReducingReducer" };

        /// <summary>
        /// Left null here; these lookups start out empty and must be filled before use.
        /// </summary>
        private static Dictionary<string, bool> s_systemTables = null;
            
        private static Dictionary<string, bool> s_GenaralDwgProperties = null;
        private static Dictionary<string, bool> s_SystemDwgColumns = null;

        // Helper class to cache tag format
        internal class CachedTagFormat{
            protected string m_TagFormat;
            protected string m_BaseClass;

                        public CachedTagFormat( string tagFormat, string baseClass)
            {
                m_TagFormat     = tagFormat;
                m_BaseClass     = baseClass;
            }

            public   string TagFormat
            {
                get {
                    return m_TagFormat;
                }
            }

            public string BaseClass
            {
                get {
                    return m_BaseClass;
                }
            }
        }

        #endregion


        #region Abstracts and Virtuals

        /// <summary>
        /// Loaded once per project: a non-null cached collection is returned as is. The collection
        /// is stored before loading starts, so if a step throws, whatever was already added stays
        /// cached and later reads return that collection without retrying.
        /// </summary>
        public PnPPicklistCollection Picklists
        {
            get {
                if (m_picklists != null)
                    return m_picklists;

                PnPQueryResults results = null;
                try {
                    m_picklists = new PnPPicklistCollection(this);

                    CheckInitialized();

                    PnPDatabase db = DataLinksManager.GetPnPDatabase();
                    // Both tables are checked before reading their schema, since the query below
                    // reads from both of them.
                    CheckProjectTable(db, PICKLISTTABLE);
                    CheckProjectTable(db, PICKLISTVALUESTABLE);

                    PnPTable picklistTable = db.Tables[PICKLISTTABLE];
                    bool bReadOnly = false;
                    // IsReadOnly is an optional column; its presence decides both whether it is
                    // selected and whether rows are read for it.
                    if (picklistTable.Columns.Contains(PICKLIST_ISREADONLY_COLUMN))
                        bReadOnly = true;
                 
                    PnPTable picklistValuesTable = db.Tables[PICKLISTVALUESTABLE];

                    AppStringTableReader reader = m_OwnerPlantProject.GetStringTableReader();

                    // query all picklist values and their matching picklist
                    PnPTableQuerySpecification right = new PnPTableQuerySpecification(PICKLISTVALUESTABLE, null);
                    PnPTableQuerySpecification left = new PnPTableQuerySpecification(PICKLISTTABLE, null);

                    StringCollection leftColumns = new StringCollection();
                    leftColumns.Add(PICKLISTIDCOLUMN);
                    StringCollection rightColumns = new StringCollection();
                    rightColumns.Add(PnPDatabase.PnPID);
                    PnPJoinQuerySpecification join = new PnPEqualJoinQuerySpecification(JoinType.Right, rightColumns, leftColumns, left, right);

                    // The values table's own row id is selected under its qualified name so it
                    // stays separate from the picklist's unqualified id; it becomes each item's
                    // RowId.
                    string pickListIDCol = string.Format("{0}.{1}", PICKLISTVALUESTABLE, PnPDatabase.PnPID);
                 
                    StringCollection columns = new StringCollection();
                    columns.Add(PnPDatabase.PnPID);
                    columns.Add(PICKLISTIDCOLUMN);
                    columns.Add(PICKLISTNAMECOLUMN);
                    columns.Add(PICKLISTTYPECOLUMN);
                    columns.Add(PICKLISTDISPLAYNAMECOLUMN);
                    if (bReadOnly)
                       columns.Add(PICKLIST_ISREADONLY_COLUMN);
                    if (picklistTable.Columns.Contains(PICKLIST_ISSHARED_COLUMN))
                       columns.Add(PICKLIST_ISSHARED_COLUMN);
                    columns.Add(PICKLISTVALUECOLUMN);
                    columns.Add(PICKLISTVALUEDESCRIPTIONCOLUMN);
                    columns.Add(pickListIDCol);

                    // Sorting by picklist row id puts all value rows of one picklist next to each
                    // other, which is what lets the loop below start a new picklist only when the
                    // id changes.
                    List<PnPSortItem> sortList = new List<PnPSortItem>() { new PnPSortItem(PnPDatabase.PnPID, ListSortDirection.Ascending) };
                    PnPQueryDefinition query = new PnPQueryDefinition(columns, join, null, sortList);

                    AppStringTableReader.StringTableType picklistNameTableType = GetStringTableTypeForPickListName();
                    AppStringTableReader.StringTableType pickValueTableType = GetStringTableTypeForPickLisValue();
                    AppStringTableReader.StringTableType picklistDescTableType = GetStringTableTypeForPickListDescription();

                    results = new PnPQuery(CacheDatabase, query).Execute();
                    PnPPicklist picklist = null;
                    while (results.Next()) {
                        PnPRow row = results.CurrentRow;

                        int readPlInstRowId  =  -1;
                        readPlInstRowId = Convert.ToInt32(row[PnPDatabase.PnPID]);

                        string readPlName = string.Empty;
                        string readPlType = string.Empty;

                        string readPlDescr = string.Empty;

                        // A new picklist is started only when the row's picklist id differs from
                        // the current one. For example, rows with ids 3, 3, 5 create picklist 3
                        // with two values, then picklist 5.
                        if (picklist ==  null || picklist.RowId != readPlInstRowId ) {
                            if (!row.IsNull(PICKLISTNAMECOLUMN))
                            {
                                readPlName  =  (string)(row[PICKLISTNAMECOLUMN]);
                            }
                            if (string.IsNullOrEmpty(readPlName))
                            {
                                // Rows without a picklist name are skipped entirely, values
                                // included.
                                continue;
                            }
                            string sReadPlDisplayName = string.Empty;
                            if (!row.IsNull(PICKLISTDISPLAYNAMECOLUMN))
                            {
                                sReadPlDisplayName = (string)(row[PICKLISTDISPLAYNAMECOLUMN]);
                            }

                            bool readPlShared = false;
                            if (row.Table.Columns.Contains(PICKLIST_ISSHARED_COLUMN) && !row.IsNull(PICKLIST_ISSHARED_COLUMN))
                            {
                                readPlShared = (bool)(row[PICKLIST_ISSHARED_COLUMN]);
                            }

                            // A null or empty type column falls back to the regular type, so older
                            // rows without a type load as regular picklists.
                            readPlType = PicklistRegular;
                            
                            if (!row.IsNull(PICKLISTTYPECOLUMN))
                            {
                                readPlType = (string)(row[PICKLISTTYPECOLUMN]);
                            }
                            if (string.IsNullOrEmpty(readPlType))
                            {
                                readPlType = PicklistRegular;
                            }

                            // A localized name found in the string table replaces the stored
                            // display name.
                            if (reader.FindLocalizedString(picklistNameTableType, readPlName, ref readPlDescr))
                                sReadPlDisplayName = readPlDescr;

                            // The type string selects the provider that creates the picklist
                            // object; with no provider for the type, nothing is created and the
                            // row is skipped.
                            PicklistProvider currentPicklistProvider = PicklistProvidersManager.Find(readPlType);
                            PnPPicklist newPickList = null;
                            if (currentPicklistProvider != null){
                                bool bReadInstReadOnly = false;
                                if (bReadOnly && !row.IsNull(PICKLIST_ISREADONLY_COLUMN))
                                {
                                    bReadInstReadOnly = (bool)(row[PICKLIST_ISREADONLY_COLUMN]);
                                }
                                newPickList = currentPicklistProvider.CreateInstance(readPlType, readPlName, 
                                    sReadPlDisplayName, bReadInstReadOnly, readPlInstRowId);
                            }

                            // Duplicate names are skipped so the first picklist read under a name
                            // wins; the current picklist is not changed, so later rows with the
                            // same id try creation again and are skipped the same way.
                            if (newPickList == null || m_picklists.Contains(newPickList.Name))
                            {
                                continue;
                            }

                            newPickList.IsShared = readPlShared;
                            m_picklists.Add(newPickList, true);
                            picklist = newPickList;
                        }

                        // From here the row is treated as a value row of the current picklist;
                        // rows with an empty value, such as a picklist with no values at all, add
                        // nothing.
                        readPlName = picklist.Name;
                        readPlType = picklist.Type;
                        string readPlPicklistValue = string.Empty;

                        if (!row.IsNull(PICKLISTVALUECOLUMN))
                        {
                            readPlPicklistValue = (string)(row[PICKLISTVALUECOLUMN]);
                        }

                        if (!string.IsNullOrEmpty(readPlPicklistValue)) {
                            string readPlValueDescr = string.Empty;
                            if (!row.IsNull(PICKLISTVALUEDESCRIPTIONCOLUMN)){
                                readPlValueDescr = (string) (row[PICKLISTVALUEDESCRIPTIONCOLUMN]);
                            }

                            // The localized description is looked up first, keyed by the stored
                            // value, because the value itself may be replaced by its localized
                            // form just below.
                            if (reader.FindLocalizedString(picklistDescTableType, readPlName, readPlPicklistValue,
                                                           ref readPlDescr)) {
                                readPlValueDescr = readPlDescr;
                            }

                            // The output buffer is cleared so a failed value lookup cannot carry
                            // over the description text.
                            readPlDescr = string.Empty;
                            if (reader.FindLocalizedString(pickValueTableType, readPlName, readPlPicklistValue,
                                                           ref readPlDescr)) {
                                readPlPicklistValue = readPlDescr;
                            }

                            // Regular picklists store the value and its description directly.
                            if (readPlType == PicklistRegular) {
                                var item = picklist.Add(readPlPicklistValue, readPlValueDescr, true);
                                item.RowId = Convert.ToInt32(row[pickListIDCol]);
                            }
                            else if (readPlType == PicklistSymbol) {
                                string switchType = string.Empty;

                                PnPSwitch swtch = null;
                                try {
                                    swtch = (PnPSwitch)((PnPClassRule)Rules[readPlName]).Operator;
                                    if (swtch != null) {
                                        PnPCase cs = swtch.FindCase(readPlPicklistValue);
                                        if (cs != null) {
                                            switchType = (string)(((PnPLiteral)((PnPAssignment)cs.Action).Source)).Value; // in rule, local; at this stage it is in local variable format..
                                        }
                                    }
                                }
                                catch {
                                    // the symbol rule may fail to find a case, but that's not really an error
                                    continue; // don't add pick list item
                                }

                                PnPPicklistItem item = picklist.Add(readPlPicklistValue, switchType, true);
                                item.RowId = Convert.ToInt32(row[pickListIDCol]);

                                // For symbol items the description is set separately because the
                                // add call's second argument holds the rule literal.
                                item.SetDescriptionLocal(readPlValueDescr);
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    ProjectErrorOccurredEventArgs e = new ProjectErrorOccurredEventArgs(this, ex.Message, ex);
                    FireErrorOccurred(e);
                }
                finally {
                    if (results != null)
                        // clean up the cache pointer if no longer needed
                        results.Close();
                }

                return m_picklists;
            }
        }
        /// <summary>
        /// Creates a picklist row and returns the new row's id, or -1 when the name already exists
        /// in the loaded collection or a step throws. Reading Picklists here loads the collection
        /// if needed. Only the database and the string table are written; the cached collection is
        /// not changed by this method.
        /// </summary>
        internal int AddPicklist(string strName, string strDisplayName, 
                                     string strType, bool bReadOnly = false, bool bIsShared = false)
        {
            // return value is the row ID the Picklist instance
            int newPlId = -1;
            if (Picklists.Contains(strName))
            {
                return newPlId;
            }
            try
            {

                CheckInitialized();
                PnPDatabase db = DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTTABLE);

                PnPTable tblPl = db.Tables[PICKLISTTABLE];

                PnPRow rowPlInst = tblPl.NewRow();
                rowPlInst[PICKLISTNAMECOLUMN] = strName;
                rowPlInst[PICKLISTTYPECOLUMN] = strType;
                rowPlInst[PICKLISTDISPLAYNAMECOLUMN] = strDisplayName;
                // IsReadOnly and IsShared are written only where the table has those columns.
                if (tblPl.Columns.Contains(PICKLIST_ISREADONLY_COLUMN))
                {
                    rowPlInst[PICKLIST_ISREADONLY_COLUMN] = bReadOnly;
                }
                if (tblPl.Columns.Contains(PICKLIST_ISSHARED_COLUMN))
                {
                    rowPlInst[PICKLIST_ISSHARED_COLUMN] = bIsShared;
                }

                tblPl.Rows.Add(rowPlInst);
                // The row id is read only after the row is added to the table.
                newPlId = rowPlInst.RowId;

                AppStringTableReader reader = m_OwnerPlantProject.GetStringTableReader();
                AppStringTableReader.StringTableType tplLocString = GetStringTableTypeForPickListName();
                // The display name is stored as the localized name under the picklist name with no
                // value key, which is the same lookup the loader uses to replace display names.
                reader.SetLocalizedString(tplLocString, strName, null, strDisplayName);
            }
            catch (Exception)
            {
            }

            return newPlId;
        }
        /// <summary>
        /// Returns true once the picklist row and its value rows are deleted, false when the name
        /// is unknown, its row cannot be found or a step throws. The cached collection still holds
        /// the picklist afterwards.
        /// </summary>
        internal bool RemovePickList(string picklistname)
        {
            bool bResult = false;

            try
            {
                PnPPicklistCollection picklists  =  Picklists;
                if (!picklists.Contains(picklistname))
                {
                    return false;
                }
                CheckInitialized();
                PnPDatabase db = DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTTABLE);
                CheckProjectTable(db, PICKLISTVALUESTABLE);

                PnPTable plTable = db.Tables[PICKLISTTABLE];
                PnPTable plValTable = db.Tables[PICKLISTVALUESTABLE];


                PnPPicklist picklist = picklists[picklistname];

                PnPRow rowPl = plTable.Rows.Find(picklist.RowId);
                if (rowPl == null)
                {
                    return false;
                }
                rowPl.Delete();
                // Value rows are selected by their picklist id filter; for a picklist with row id
                // 12 the filter reads PicklistId=12.
                PnPRow[] rows = plValTable.Select(PICKLISTIDCOLUMN + "=" + picklist.RowId);
                for (int k = 0; k < rows.Length; k++)
                    rows[k].Delete();

                return true;
            }
            catch (Exception)
            {
            }

            return bResult;
        }
        /// <summary>
        /// Adds a value row linked to the named picklist by its row id and returns the new value
        /// row's id, or -1 when the picklist is unknown or a step throws.
        /// </summary>
        internal int AddPickListValue(string picklistname, string val, string desc)
        {
            // return value is the row ID the Picklist instance
            int newPlId = -1;

            try
            {
                PnPPicklistCollection picklists   =  Picklists ;
                if (!picklists.Contains(picklistname))
                {
                    return newPlId;
                }
                PnPPicklist picklist= picklists[picklistname];

                PnPDatabase db     = DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTVALUESTABLE);

                PnPTable tblPlValue = db.Tables[PICKLISTVALUESTABLE];

                PnPRow rowPlValue = tblPlValue.NewRow();
                rowPlValue[PICKLISTVALUEDESCRIPTIONCOLUMN] = desc;
                rowPlValue[PICKLISTVALUECOLUMN] = val;
                rowPlValue[PICKLISTIDCOLUMN] = picklist.RowId;

                tblPlValue.Rows.Add(rowPlValue);
                newPlId = rowPlValue.RowId;

                AppStringTableReader.StringTableType tplLocStringValue = GetStringTableTypeForPickLisValue();
                AppStringTableReader.StringTableType tplLocStringDescr = GetStringTableTypeForPickListDescription();
               
                AppStringTableReader reader = m_OwnerPlantProject.GetStringTableReader();
                // The value is stored as its own localized value, and the description is stored
                // under the same picklist and value keys the loader reads.
                reader.SetLocalizedString(tplLocStringValue, picklistname, val, val);
                reader.SetLocalizedString(tplLocStringDescr, picklistname, val, desc);
            }
            catch (Exception)
            {
            }

            return newPlId;
        }
        /// <summary>
        /// Deletes one value row by its row id; negative ids are rejected before any database
        /// access, and false is returned when no row matches or a step throws.
        /// </summary>
        internal bool RemovePickListValue(int nRowId)
        {
            if (nRowId < 0)
            {
                return false;
            }
            try
            {
                PnPDatabase db     = DataLinksManager.GetPnPDatabase();
                CheckProjectTable(db, PICKLISTVALUESTABLE);

                PnPTable tblPlValue = db.Tables[PICKLISTVALUESTABLE];

                PnPRow rowPlInstValue = tblPlValue.Rows.Find(nRowId);
                if (rowPlInstValue != null)
                {
                    rowPlInstValue.Delete();
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Replaces any loaded picklist of the same name with a copy of the given one; the
        /// replacement happens in the loaded collection through its own remove and add calls.
        /// </summary>
        public void AddOrReplacePickList(PnPPicklist newpl)
        {
            if (newpl == null) return;
            if (Picklists?.Contains(newpl.Name) == true)
            {
                Picklists.Remove(newpl.Name);
            }
            ClonePickListWithNewName(newpl.Name, newpl);
        }

        /// <summary>
        /// Same as the overload above, but the copy is stored under newName, so the source
        /// picklist's own name is not consulted.
        /// </summary>
        public void AddOrReplacePickList(PnPPicklist newpl, string newName)
        {
            if (newpl == null) return;
            if (Picklists?.Contains(newName) == true)
            {
                Picklists.Remove(newName);
            }
            ClonePickListWithNewName(newName, newpl);
        }

        /// <summary>
        /// Adds a picklist named newPlName with the source's display name and shared flag, then
        /// copies each item's value and description in order. The source's type and read-only flag
        /// are not passed on.
        /// </summary>
        private void ClonePickListWithNewName(string newPlName, PnPPicklist srcPl)
        {
            if (srcPl == null) return;
            var newpl = Picklists?.Add(newPlName, srcPl.DisplayName, srcPl.IsShared);
            if (newpl != null && srcPl != null)
            {
                srcPl.ToList()?.ForEach(pli =>
                {
                    newpl.Add(pli.Value, pli.Description);
                });
            }
        }

        /// <summary>
        /// Creates a symbol-select picklist for a class column and its matching class rule. The
        /// rule is built only when AddPicklist returned a row id, which means the name was new; for
        /// an existing name, -1 is returned and the rules are left untouched.
        /// </summary>
        internal int AddSymbolSelectPicklist(string classname, string colname, string defaultStyle, bool bReadOnly)
        {
            string picklistname =
                PnPSymbolPicklistHelper.GetPicklistName(classname, colname);

            int nInstId = AddPicklist(picklistname, string.Empty, PicklistSymbol, bReadOnly);
            if (nInstId > -1)
            {
                // Any old rule under the same name is removed first so that adding the new rule
                // does not clash.
                if (Rules.Contains(picklistname))
                {
                    Rules.Remove(picklistname);
                }

                // now add rule
                PnPClassRule cr = new PnPClassRule(picklistname, classname);

                PnPOperator newAssign = null;
                // Without a default style the switch gets no default action; with one, the default
                // assigns the style literal to the graphical style property.
                if (!String.IsNullOrEmpty(defaultStyle))
                {
                    newAssign = new PnPAssignment(
                        new PnPObjectProperty(
                            PnPObjectProperty.Styles,
                            PnPObjectProperty.GraphicalStyle),
                        new PnPLiteral(
                     defaultStyle));
                }

                // The switch over the class column is what the Picklists loader later casts and
                // searches by value to fill symbol picklist items.
                PnPSwitch newSwitch = new PnPSwitch(new PnPTableColumn(colname), newAssign);

                cr.Operator = newSwitch;
                Rules.Add(cr);

                // Registered as a self trigger so the rule is wired into the rule manager after it
                // is added to Rules.
                RuleManager.AddSelfTrigger(cr);
            }

            return nInstId;
        }

        #endregion

        #region  Identify Common Protected Members

        #region Initialize Data Cache

        /// <summary>
        /// XPath expressions for required project elements; the first one matches ProjectName only
        /// when its text is not blank after whitespace is normalized.
        /// </summary>
        private static string[] ProjectElements =
                                        {
                                            "ProjectName[normalize-space(.) != \"\"]", "ProjectFiles", "ProjectFiles/DataCacheFile"
                                        };

        // relationship ID to retrieve cache file from package
        public static string DataCacheRelationshipID = "DataCacheFile";
        /// <summary>
        /// Relationship type used together with the relationship ID above to find the data cache
        /// file in the project package.
        /// </summary>
        public static string DataCacheRelationshipType =
                "http://schemas.autodesk.com/opc/2006/Project/DataCache";

        #endregion

        #endregion


        #region Identify Common Public Members

        private static string TAGREGISTRIES = "PnPTagRegistries";
        private static string TAGENLISTEDCOLUMNS = "PnPTagEnlistedColumns";

        #region Common Project Database Functions

        /// <summary>
        /// Table names kept separately from the metadata list below; both of them appear in that
        /// list as well.
        /// </summary>
        private static string[] s_Synctabs = new string[] {
            "PnPDrawingCustomProperties",
            "PnPAutoGenProperties",
        };
        /// <summary>
        /// Metadata table names, taken from this class's constants, the picklist constants on
        /// PlantProject and literal names.
        /// </summary>
        private static string[] s_MetadataTables = new string[] {
            DRAWINGCATEGORIESTABLE,
            PROJECTCATEGORIESTABLE,
            PROJECTVARIABLESTABLE,
            TAGFORMATSTABLE,
            "FileNameFormat",
            PlantProject.PICKLISTTABLE,
            PlantProject.PICKLISTVALUESTABLE,
            PROJECTTABLE,
            "PnPAutoGenProperties",
            "PnPDrawingCustomProperties",
            TAGENLISTEDCOLUMNS,
        };

        #endregion

        /// <summary>
        /// Outcome codes for a compress and audit run, ranging from success through specific
        /// failures to cancellation.
        /// </summary>
        public enum CompressAuditError
        {
            eOk,
            eCannotOpenInExclusiveMode,
            eCompressionFailed,
            eOutstandingChanges,
            eAuditFailed,
            eCancelled
        }

        #endregion

        #region Common Protected Members

        /// <summary>
        /// Work history table and its columns.
        /// </summary>
        private static string WORKHISTORYTABLE = "PnPWorkHistory";
        private static string WH_COL_HISTORY_GUID = "HistoryGuid";
        private static string WH_COL_DWGGUID = "DwgGuid";
        private static string WH_COL_AUTHOR = "Author";
        private static string WH_COL_STARTDATE = "Startdate";
        private static string WH_COL_ENDDATE = "Enddate";
        private static string WH_COL_STATUS = "Status";
        private static string WH_COL_NOTES = "Notes";

        /// <summary>
        /// Picklist table schema; IsReadOnly and IsShared are optional columns, so code reading or
        /// writing them checks that the table has them first.
        /// </summary>
        internal static string PICKLISTTABLE = "PnPPicklists";
        internal static string PICKLISTNAMECOLUMN = "PicklistName";
        internal static string PICKLISTDISPLAYNAMECOLUMN = "DisplayName";
        internal static string PICKLISTTYPECOLUMN = "PicklistType";
        internal static string PICKLIST_ISREADONLY_COLUMN = "IsReadOnly";
        internal static string PICKLIST_ISSHARED_COLUMN = "IsShared";

        /// <summary>
        /// Value rows link to their picklist through PicklistId, which holds the picklist row's id.
        /// </summary>
        internal static string PICKLISTVALUESTABLE = "PnPPicklistValues";
        internal static string PICKLISTIDCOLUMN = "PicklistId";
        internal static string PICKLISTVALUECOLUMN = "PicklistValue";
        internal static string PICKLISTVALUEDESCRIPTIONCOLUMN = "PicklistValueDescription";

        #region Private Dwg Props

        /// <summary>
        /// Type strings stored in the picklist type column; the loader and provider lookup compare
        /// against these exact values.
        /// </summary>
        public static string PicklistRegular = "Regular";
        public static string PicklistSymbol = "SymbolSelect";

        #endregion
        public static string PicklistEndConnection = "EndConnections";
        #endregion



    }

    /// <summary>
    /// Carries a single flag stating whether the project is spec driven; the flag can be changed
    /// after construction.
    /// </summary>
    public class SpecDrivenPnIdProjectTypeEventArgs
    {
        private bool m_bIsSpecDrivenProject;

        public bool IsSpecDrivenProject
        {
            get
            {
                return m_bIsSpecDrivenProject; }
                set
                {
                    m_bIsSpecDrivenProject  =  value;
                }
        }


        public SpecDrivenPnIdProjectTypeEventArgs(bool bIsOn)
        {
            m_bIsSpecDrivenProject =  bIsOn ;
        }
    }

    /// <summary>
    /// Carries the pipe spec operation an event refers to; the value can be replaced after
    /// construction.
    /// </summary>
    public class PipeSpecsEventArgs
    {
        private PipeSpecsOperation m_operationType;

        public PipeSpecsOperation OpertionType
        {
            get { return m_operationType; }
            set
            {
                m_operationType = value;
            }
        }

        public PipeSpecsEventArgs(PipeSpecsOperation operation)
        {
            m_operationType = operation;
        }
    }

    /// <summary>
    /// Reports true when pointers are 8 bytes, which is the case when the current process runs as
    /// 64-bit.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public class OS
    {
        public static bool IsOS64Bits()
        {
            return IntPtr.Size == 8;
        }
    }

    /// <summary>
    /// Returns fixed product information; the product check always returns true and the name is a
    /// constant string.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
    public class ProductInfo
    {
        public static bool isProductPlant3D()
        {
            return true;
        }

        public static string GetProductName()
        {
            return "AutoCAD Plant 3D";
        }

        /// <summary>
        /// Joins name and version with one space, so "P" and "V" give "P V".
        /// </summary>
        public static string GetApplicationTitle(string sProductName, string sProductVersion)
        {
            return string.Format("{0} {1}", sProductName, sProductVersion);
        }

        /// <summary>
        /// Uses the fixed product name as the first part of the title.
        /// </summary>
        public static string GetApplicationTitle(string sProductVersion)
        {
            return GetApplicationTitle(GetProductName(), sProductVersion);
        }
    }
}
