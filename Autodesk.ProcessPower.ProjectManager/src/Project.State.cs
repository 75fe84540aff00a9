/*
 * Holds a project part's state as an XML document, plus the data links manager that opens its data
 * cache, and the queries built on both. InitializeNewContent writes a fresh project XML and
 * creates the cache beside it. LoadContent reads an existing XML through ReadProjectXml, checks
 * its required elements and opens the cache it names. Both set m_projectXmlFile and
 * m_dataLinksManager and drop m_picklists, and the cache-backed properties such as CacheDatabase,
 * Rules and RuleManager yield null until one of them has run. UpdatePicklistRow and
 * InitializeNewContent catch failures, report them through ErrorOccurred and return false, while
 * LoadContent lets them propagate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// A project part's state: its project XML (this document, read from ProjectXmlFile) and its
    /// data cache (DataLinksManager, null until the cache is opened).
    /// </summary>
    public abstract partial class Project : XmlDocument
    {
        /// <summary>
        /// Static, so one handler list serves every project; FireAddOrRemoveDrawing raises it with
        /// the project that changed as sender.
        /// </summary>
        private static AddOrRemoveDrawingEventHandler s_AddOrRemoveDwgEvent;
        /// <summary>
        /// The work-history conversions pair entry i with enum value i + 1, so this order must
        /// follow the order of those enum values.
        /// </summary>
        private static readonly string[] s_workHistoryNames = { "fileOpen", "fileClose", "noAutoPrompt" };

        /// <summary>
        /// When this is null, InitializeNewContent names the project after the XML file instead.
        /// </summary>
        internal PlantProject m_OwnerPlantProject;
        /// <summary>
        /// Set back to null whenever a cache is created or opened, so no pick list from an earlier
        /// cache is kept.
        /// </summary>
        private PnPPicklistCollection m_picklists;
        private PnPPicklistProvidersManager m_picklistProviders;
        /// <summary>
        /// Null until InitializeNewContent or LoadContent succeeds; CacheDatabase, Rules and
        /// RuleManager return null while it is.
        /// </summary>
        private DataLinksManager m_dataLinksManager;
        /// <summary>
        /// Stored as a full path, and set only after the XML has been saved or loaded without an
        /// exception.
        /// </summary>
        private string m_projectXmlFile;

        /// <summary>
        /// Raised for every error a lookup catches instead of throwing.
        /// </summary>
        public event EventHandler<ProjectErrorOccurredEventArgs> ErrorOccurred;

        public PlantProject OwnerPlantProject
        {
            get { return m_OwnerPlantProject; }
        }

        public DataLinksManager DataLinksManager
        {
            get { return m_dataLinksManager; }
        }

        public PnPDatabase CacheDatabase
        {
            get { return m_dataLinksManager?.GetPnPDatabase(); }
        }

        public string ProjectXmlFile
        {
            get { return m_projectXmlFile; }
        }

        public string ProjectDirectory
        {
            // Empty, not null, before any file is set; otherwise the folder of the stored full
            // path.
            get { return string.IsNullOrEmpty(m_projectXmlFile) ? string.Empty : Path.GetDirectoryName(m_projectXmlFile); }
        }

        public string ProjectDwgDirectoryRelative
        {
            get { return "Dwg"; }
        }

        public string ProjectName
        {
            // Empty both when nothing is loaded and when the root has no ProjectName element; the
            // element text is trimmed.
            get { return Isloaded() ? DocumentElement.SelectSingleNode("ProjectName")?.InnerText.Trim() ?? string.Empty : string.Empty; }
        }

        /// <summary>
        /// The class rules of the part, kept (and saved) with its data cache.
        /// </summary>
        public PnPRuleCollection Rules
        {
            get { return CacheDatabase?.Rules; }
        }

        public PnPRuleManager RuleManager
        {
            get { return CacheDatabase?.RuleManager; }
        }

        public PnPPicklistProvidersManager PicklistProvidersManager
        {
            // Created on first access and then kept for the life of this project part.
            get { return m_picklistProviders ?? (m_picklistProviders = new PnPPicklistProvidersManager()); }
        }

        public bool Isloaded()
        {
            // True as soon as a root element exists, whether or not the data cache has been
            // opened.
            return DocumentElement != null;
        }

        private void assertLatestXmlState()
        {
            Debug.Assert(string.IsNullOrEmpty(m_projectXmlFile) || Isloaded(), "The project XML of " + m_projectXmlFile + " is not loaded.");
        }

        private void CheckInitialized()
        {
            // Requires both the XML and the cache; a loaded XML alone still throws.
            if (!Isloaded() || m_dataLinksManager == null)
                throw new InvalidOperationException("The project part is not loaded.");
        }

        /// <summary>
        /// Creates the pick list tables when the cache lacks them.
        /// </summary>
        private void CheckProjectTable(PnPDatabase db, string name)
        {
            // Returns early for an existing table without checking its columns.
            if (db.Tables.Contains(name))
                return;
            // The new table is built on the PnPBase table of the same cache, which is passed as
            // its base.
            PnPTable table = new PnPTable(name, db.Tables[PnPDatabase.PnPBase], false);
            if (name == PICKLISTTABLE)
            {
                // String columns get length 255; the bool and int columns pass -1 as their length.
                table.Columns.Add(new PnPColumn(PICKLISTNAMECOLUMN, typeof(string), 255));
                table.Columns.Add(new PnPColumn(PICKLISTDISPLAYNAMECOLUMN, typeof(string), 255));
                table.Columns.Add(new PnPColumn(PICKLISTTYPECOLUMN, typeof(string), 255));
                table.Columns.Add(new PnPColumn(PICKLIST_ISREADONLY_COLUMN, typeof(bool), -1));
                table.Columns.Add(new PnPColumn(PICKLIST_ISSHARED_COLUMN, typeof(bool), -1));
            }
            else if (name == PICKLISTVALUESTABLE)
            {
                table.Columns.Add(new PnPColumn(PICKLISTIDCOLUMN, typeof(int), -1));
                table.Columns.Add(new PnPColumn(PICKLISTVALUECOLUMN, typeof(string), 255));
                table.Columns.Add(new PnPColumn(PICKLISTVALUEDESCRIPTIONCOLUMN, typeof(string), 255));
            }
            else
            {
                // An unknown name throws before anything is added to the cache.
                throw new ArgumentException("Unknown project table " + name, "name");
            }
            // The table joins the cache only after all its columns exist.
            db.Tables.Add(table);
        }

        /// <summary>
        /// Writes one column of a stored pick list (or pick list value) row; false when the row or
        /// column is missing.
        /// </summary>
        internal bool UpdatePicklistRow(string tableName, int rowId, string column, object value)
        {
            try
            {
                // A negative id short-circuits to a null table, so the method returns false
                // without touching the cache; a missing cache also gives false.
                PnPTable table = rowId < 0 ? null : CacheDatabase?.Tables[tableName];
                PnPRow row = table?.Rows.Find(rowId);
                // Example: rowId 7 with no such row, or a column the table lacks, returns false
                // and changes nothing.
                if (row == null || !table.Columns.Contains(column))
                    return false;
                row[column] = value;
                return true;
            }
            catch (Exception exp)
            {
                // Failures while writing are reported rather than thrown, and the method then
                // returns false.
                FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, exp.Message, exp));
            }
            return false;
        }

        protected void FireErrorOccurred(ProjectErrorOccurredEventArgs args)
        {
            try
            {
                ErrorOccurred?.Invoke(this, args);
            }
            catch
            {
                // a failing subscriber must not turn a reported error into a thrown one
            }
        }

        /// <summary>
        /// Raises AddOrRemoveDrawingEvent; called by the members that add or remove drawings.
        /// </summary>
        internal void FireAddOrRemoveDrawing(string fileName, bool added)
        {
            s_AddOrRemoveDwgEvent?.Invoke(this, new AddOrRemoveDrawingEventArgs(this, fileName, added));
        }

        /// <summary>
        /// The int and Guid lookups build the item through CreateProjectItem, while a guid string
        /// goes through FindProjectItem.
        /// </summary>
        public PnPProjectItem GetProjectItem(int id)
        {
            return CreateProjectItem(id);
        }

        public PnPProjectItem GetProjectItem(Guid guid)
        {
            return CreateProjectItem(guid);
        }

        public PnPProjectItem GetProjectItem(string guid)
        {
            return FindProjectItem(guid);
        }

        public PnPProjectFolder GetFolder(int id)
        {
            // The as cast yields null when the item found is not a folder.
            return GetProjectItem(id) as PnPProjectFolder;
        }

        public PnPProjectFolder GetFolder(string guid)
        {
            return GetProjectItem(guid) as PnPProjectFolder;
        }

        /// <summary>
        /// Local path of a project file (its working copy under document control).
        /// </summary>
        public string GetResolvedWorkspaceFilePath(PnPProjectFile file, bool flag)
        {
            return GetLocalResolvedFilePath(file);
        }

        public virtual AppStringTableReader.StringTableType GetStringTableTypeForPickListName()
        {
            return AppStringTableReader.StringTableType.PicklistName;
        }

        public virtual AppStringTableReader.StringTableType GetStringTableTypeForPickLisValue()
        {
            return AppStringTableReader.StringTableType.PicklistValue;
        }

        public virtual AppStringTableReader.StringTableType GetStringTableTypeForPickListDescription()
        {
            return AppStringTableReader.StringTableType.PicklistDescription;
        }

        private bool ValidateWorkHistoryPromptType(WorkHistoryPromptType type)
        {
            // Only these three values are valid; any other, eUnknown included, yields an empty
            // string in the conversion below.
            return type == WorkHistoryPromptType.eFileOpen || type == WorkHistoryPromptType.eFileClose || type == WorkHistoryPromptType.eNoAutoPrompt;
        }

        private string GetWorkHistoryPromptTypeStringFromEnum(WorkHistoryPromptType type)
        {
            return ValidateWorkHistoryPromptType(type) ? s_workHistoryNames[(int)type - 1] : string.Empty;
        }

        private WorkHistoryPromptType GetWorkHistoryPromptTypeEnumFromString(string text)
        {
            // The match ignores case, so "FILEOPEN" maps like "fileOpen"; text not in the array,
            // or null, gives index -1 and so eUnknown.
            int index = Array.FindIndex(s_workHistoryNames, x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase));
            // Inverse of the conversion above: index 0 becomes enum value 1.
            return index < 0 ? WorkHistoryPromptType.eUnknown : (WorkHistoryPromptType)(index + 1);
        }

        /// <summary>
        /// Makes this part the empty part of projectXmlFile: writes its project XML (settings
        /// elements and the data cache entry) and creates its data cache next to it.
        /// </summary>
        public bool InitializeNewContent(string projectXmlFile)
        {
            try
            {
                // Example: "C:\P\Plant.xml" gives the cache name "Plant.dcf", stored in the XML as
                // written and opened as C:\P\Plant.dcf.
                string name = Path.GetFileNameWithoutExtension(projectXmlFile);
                string cacheFile = name + ".dcf";
                // Clears any earlier content of this document, so the new part keeps none of the
                // old elements.
                RemoveAll();
                XmlElement root = CreateElement("Project");
                AppendChild(root);
                // The project is named after the owning plant project when there is one, else
                // after the file.
                root.AppendChild(CreateElement("ProjectName")).InnerText = m_OwnerPlantProject?.Name ?? name;
                ((XmlElement)root.AppendChild(CreateElement("GeneralSettings"))).SetAttribute("annotationOffsetDistance", "1");
                root.AppendChild(CreateElement("ValidationSettings"));
                root.AppendChild(CreateElement("DrawingAutogen"));
                root.AppendChild(CreateElement("ProjectFiles")).AppendChild(CreateElement("DataCacheFile")).InnerText = cacheFile;
                // The full path is taken first because a bare file name has an empty directory
                // part.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(projectXmlFile)));
                Save(projectXmlFile);
                // The path and cache are set only after Save succeeds; if anything throws earlier,
                // they keep their old values while the in-memory XML already holds the new
                // content.
                m_projectXmlFile = Path.GetFullPath(projectXmlFile);
                // The cache sits in the same folder as the XML, under the name written to
                // DataCacheFile above.
                m_dataLinksManager = DataLinksManager.Create(Path.Combine(ProjectDirectory, cacheFile));
                m_picklists = null;
                return true;
            }
            catch (Exception exp)
            {
                FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, exp.Message, exp));
            }
            return false;
        }

        /// <summary>
        /// Reads the project XML of projectXmlFile into this document.
        /// </summary>
        internal void ReadProjectXml(string projectXmlFile)
        {
            // If Load throws, m_projectXmlFile keeps its previous value.
            Load(projectXmlFile);
            m_projectXmlFile = Path.GetFullPath(projectXmlFile);
        }

        /// <summary>
        /// Reads the part's project XML, checks it has the elements of ProjectElements and opens the
        /// data cache it names (relative to the XML's folder). Throws when either cannot be read.
        /// </summary>
        internal void LoadContent(string projectXmlFile)
        {
            ReadProjectXml(projectXmlFile);
            foreach (string xpath in ProjectElements)
            {
                // Any missing element stops the load with an XmlException naming the file and the
                // path, before the cache is opened.
                if (DocumentElement.SelectSingleNode(xpath) == null)
                    throw new XmlException(string.Format("{0} lacks {1}.", projectXmlFile, xpath));
            }
            // A relative cache name is resolved against the XML's folder; Path.Combine returns an
            // absolute name unchanged.
            string cacheFile = DocumentElement.SelectSingleNode("ProjectFiles/DataCacheFile").InnerText.Trim();
            m_dataLinksManager = DataLinksManager.Open(Path.Combine(ProjectDirectory, cacheFile));
            m_picklists = null;
        }
    }
}
