using System;
using System.IO;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.Project.Common;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Drawing registration, the audit state and the autogen table of a project part.
    /// </summary>
    public abstract partial class Project : XmlDocument
    {
        internal static String DWGAUTOGENTABLENAME = "PnPAutoGenProperties";
        internal static String DWGAUTOGENPROPIDXNAME = "PnPAutoGenPropertiesDrawingGuid";
        internal static String DWGAUTOGENPROPDISPCOLUMN = "DisplayName";
        internal static String DWGAUTOGENPROPLASTUSEDCOLUMN = "LastUsedValue";
        internal static String DWGAUTOGENPROPINCCOLUMN = "Increment";
        /// <summary>
        /// Drawing GUID of the autogen rows that belong to the project rather than to a drawing.
        /// </summary>
        internal static String PROJECTDWGGUID = "{00000000-0000-0000-0000-000000000000}";
        private static String DWGCUSTOMPROPERTIESTABLE = "PnPDrawingCustomProperties";

        private static PnPProjectAuditionEventHandler s_auditEventHandler;
        private string m_auditDrawingName = String.Empty;
        private string m_auditTagRegistry = String.Empty;
        private int m_auditRowCount;

        /// <summary>
        /// Open mode of the part's data cache.
        /// </summary>
        public PnPDatabaseMode Mode
        {
            get { return CacheDatabase.Mode; }
            set { CacheDatabase.Mode = value; }
        }

        public string ProjectDwgDirectory
        {
            get { return Path.Combine(ProjectDirectory, ProjectDwgDirectoryRelative); }
        }

        /// <summary>
        /// Template of new drawings: ProjectFiles/DwtTemplateFile of the project XML, relative to
        /// the project folder; empty when the part names none.
        /// </summary>
        public string DwtTemplateFile
        {
            get
            {
                string file = Isloaded() ? DocumentElement.SelectSingleNode("ProjectFiles/DwtTemplateFile")?.InnerText.Trim() : null;
                return String.IsNullOrEmpty(file) ? String.Empty : Path.Combine(ProjectDirectory, file);
            }
        }

        /// <summary>
        /// Reads the project XML and the data cache again; false (and an error event) when either
        /// cannot be read.
        /// </summary>
        public bool Reload()
        {
            try
            {
                LoadContent(ProjectXmlFile);
                return true;
            }
            catch (Exception exp)
            {
                FireErrorOccurred(new ProjectErrorOccurredEventArgs(this, exp.Message, exp));
            }
            return false;
        }

        public void Save()
        {
            Save(ProjectXmlFile);
        }

        public void SetWriteTimeToCurrentUtc()
        {
            PnPProjectUtils.SetFileWriteTimeToCurrentUtc(ProjectXmlFile);
        }

        /// <summary>
        /// Stamps the drawing's plant hint for this part. Only a drawing of this part whose
        /// fingerprint is dwgGuid is stamped; the result tells whether it was.
        /// </summary>
        internal bool WriteHintToDictionary(Transaction trans, Database db, string dwgGuid, string absFileName, string ownerPartName)
        {
            if (String.Compare(db.FingerprintGuid, dwgGuid, StringComparison.OrdinalIgnoreCase) != 0 || GetDwgFile(dwgGuid) == null)
                return false;

            PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(trans, db);
            hintInfo.FileType = ownerPartName;
            hintInfo.ProjectXML = ProjectXmlFile;
            hintInfo.PlantProjectXML = OwnerPlantProject?.FileName;
            hintInfo.Version = PnPProjectUtils.DWG_VERSION_CURRENT;
            hintInfo.DwgGuid = dwgGuid;
            return true;
        }

        /// <summary>
        /// Registers a saved drawing file with this part and stamps its hint. isActive tells
        /// whether it is the active document, availExists whether the part already had it (it is
        /// then returned unchanged). Null when the file cannot be read or adding fails.
        /// </summary>
        public PnPProjectDrawing AddPnPDrawingFile(string file, string hint, string name, ref bool isActive, ref bool availExists)
        {
            Document active = Application.DocumentManager.MdiActiveDocument;
            isActive = active != null && String.Compare(active.Name, file, StringComparison.OrdinalIgnoreCase) == 0;

            bool isOpen;
            Database db = PnPProjectUtils.GetDatabase(file, out isOpen);
            if (db == null)
                return null;

            PnPProjectDrawing dwg;
            try
            {
                dwg = GetDwgFile(db.FingerprintGuid);
                availExists = dwg != null;
                PnPSyncConflicts conflicts = null;
                if (!availExists && PnPProjectUtils.AddDrawingToDataLinksManager(this, db, name, file, false, ref conflicts))
                    dwg = GetDwgFile(db.FingerprintGuid);
                // A closed drawing's hint is written and saved through the side database while it
                // is enlisted, so the part records the save stamp the file then has.
                if (dwg != null && !availExists && !isOpen && !PnPProjectUtils.IsDrawingReadOnly(file, out _))
                {
                    using (OpenCloseTransaction trans = db.TransactionManager.StartOpenCloseTransaction())
                    {
                        bool bInProject = WriteHintToDictionary(trans, db, dwg.Guid, file, OwnerPlantProject.ProjectPartName(this));
                        trans.Commit();
                        db.RetainOriginalThumbnailBitmap = true;
                        if (bInProject)
                            db.SaveAs(file, DwgVersion.Current);
                    }
                }
            }
            finally
            {
                if (!isOpen)
                {
                    DataLinksManager?.UnenlistDrawing(db);
                    db.Dispose();
                }
            }

            if (dwg != null && !availExists)
            {
                if (isOpen)
                    PnPProjectUtils.UpdatePPHint(this, dwg);
                FireAddOrRemoveDrawing(file, true);
            }
            return dwg;
        }

        /// <summary>
        /// Removes the drawing with this GUID from the part (database rows and drawing hint).
        /// </summary>
        public bool RemovePnPDrawingFile(string dwgGuid)
        {
            PnPProjectDrawing dwg = GetDwgFile(dwgGuid);
            if (dwg == null)
                return false;

            string file = GetLocalResolvedFilePath(dwg);
            if (!PnPProjectUtils.RemoveDrawingFromDataLinksManager(this, dwgGuid, file, dwg.Id))
                return false;

            FireAddOrRemoveDrawing(file, false);
            return true;
        }

        /// <summary>
        /// Gives the drawing's objects whose tag is blank the candidate tag of their registry.
        /// </summary>
        internal void RebuildBlankTags(int drawingId)
        {
            PnPDatabase db = CacheDatabase;
            PnPRowIdArray changed = new PnPRowIdArray();
            foreach (string registry in DataLinksManager.TagRegistryNames)
            {
                foreach (var kvp in DataLinksManager.GetTagEnlistedColumns(registry))
                {
                    PnPTable table = db.Tables.Contains(kvp.Key) ? db.Tables[kvp.Key] : null;
                    if (table == null || !table.AllColumns.Contains(kvp.Value))
                        continue;

                    foreach (PnPRow row in table.Select(null, DataLinksManager.SelectAcPpRowIds(drawingId, kvp.Key)))
                    {
                        if (!row.IsNull(kvp.Value) && Convert.ToString(row[kvp.Value]).Length > 0)
                            continue;
                        string tag = DataLinksManager.GetCandidateTag(registry, table.Name, kvp.Value, row.RowId, String.Empty);
                        if (!String.IsNullOrEmpty(tag))
                        {
                            row[kvp.Value] = tag;
                            changed.AddLast(row.RowId);
                        }
                    }
                }
            }

            if (changed.Count > 0)
                db.AcceptChanges(changed);
        }

        /// <summary>
        /// Writes the drawing's name, title and paths back to its row; bUpdateHint also stamps
        /// the drawing's hint.
        /// </summary>
        internal void UpdateProjectDrawing(PnPProjectDrawing dwg, bool bUpdateHint)
        {
            PnPRow row = CacheDatabase.Tables[DRAWINGSTABLE].Rows.Find(dwg.Id);
            if (row == null)
                return;

            dwg.UpdateRow(row);
            CacheDatabase.AcceptChanges(new PnPRowIdArray { dwg.Id });
            if (bUpdateHint)
                PnPProjectUtils.UpdatePPHint(this, dwg);
        }

        internal void RemoveDrawingHistoryEntry(string dwgGuid, bool bAcceptChanges)
        {
            RemoveDrawingRows(WORKHISTORYTABLE, WH_COL_DWGGUID, dwgGuid, bAcceptChanges);
        }

        internal void RemoveDrawingCustomProperties(string dwgGuid)
        {
            RemoveDrawingRows(DWGCUSTOMPROPERTIESTABLE, DWGGUIDPROP, dwgGuid, true);
        }

        private void RemoveDrawingRows(string tableName, string guidColumn, string dwgGuid, bool bAcceptChanges)
        {
            PnPDatabase db = CacheDatabase;
            if (db == null || !db.Tables.Contains(tableName))
                return;

            PnPRowIdArray removed = new PnPRowIdArray();
            foreach (PnPRow row in db.Tables[tableName].Select())
            {
                if (!row.IsNull(guidColumn) && String.Compare(Convert.ToString(row[guidColumn]), dwgGuid, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    removed.AddLast(row.RowId);
                    row.Delete();
                }
            }

            if (bAcceptChanges && removed.Count > 0)
                db.AcceptChanges(removed);
        }

        /// <summary>
        /// Copies the project-level autogen properties of the project XML (DrawingAutogenItem
        /// elements directly under the root) into rows of the autogen table.
        /// </summary>
        private bool ConveyAutogenPropertiesToDb()
        {
            PnPTable table = CacheDatabase.Tables[DWGAUTOGENTABLENAME];
            PnPRowIdArray added = new PnPRowIdArray();
            foreach (XmlNode node in DocumentElement.SelectNodes("DrawingAutogenItem"))
            {
                PnPRow row = table.NewRow();
                row[DWGGUIDPROP] = PROJECTDWGGUID;
                AutogenPropertyToRow(XmlNodeToAutogenProperty(node), row);
                table.Rows.Add(row);
                added.AddLast(row.RowId);
            }
            return CacheDatabase.AcceptChanges(added);
        }

        /// <summary>
        /// A property without a display name shows its key. True when the display name was set.
        /// </summary>
        private bool SetAutogenDisplayName(string dwgGuid, AutogenProperty ap)
        {
            if (!String.IsNullOrEmpty(ap.DisplayName))
                return false;
            ap.DisplayName = ap.Key;
            return true;
        }

        private PnPRow[] SelectAutogenRows(string dwgGuid)
        {
            PnPTable table = CacheDatabase.Tables[DWGAUTOGENTABLENAME];
            if (table == null)
                return null;
            return Array.FindAll(table.Select(), row => !row.IsNull(DWGGUIDPROP) && String.Compare(Convert.ToString(row[DWGGUIDPROP]), dwgGuid, StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}
