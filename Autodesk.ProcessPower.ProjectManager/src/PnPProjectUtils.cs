using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;

using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.Project.Common;



namespace Autodesk.ProcessPower.ProjectManager
{
   /// <summary>
   /// Static helpers shared by the project manager. Drawings found through GetDatabase must only be
   /// disposed by the caller when isOpen comes back false, because an open document's database
   /// belongs to the editor.
   /// </summary>
   [Browsable(false), EditorBrowsable(EditorBrowsableState.Always)]
    public class PnPProjectUtils
   {
        #region PnPProjectUtils Constants Declarations
        
        #region Project XML Versions

        public static string PRJ_VERSION_0 = "0";
        public static string PRJ_VERSION_1 = "1";
        public static string PRJ_VERSION_2 = "2";
        public static string PRJ_VERSION_3 = "3";
        public static string PRJ_VERSION_4 = "4";
        public static string PRJ_VERSION_5 = "5";
        public static string PRJ_VERSION_6 = "6";
        public static string PRJ_VERSION_7 = "7";
        public static string PRJ_VERSION_8 = "8";
        public static string PRJ_VERSION_9 = "9";
        public static string PRJ_VERSION_10 = "91";
        public static string PRJ_VERSION_11 = "92";  // New Pipe spec
        /// <summary>
        /// Must stay equal to DWG_VERSION_CURRENT's ordering scheme, because both use the same
        /// ordinal comparisons.
        /// </summary>
        public static string PRJ_VERSION_CURRENT = PRJ_VERSION_11;

        #endregion 

        #region Project Minor Versions

        public static string PRJ_MINOR_VERSION_6_0 = "0";
        public static string PRJ_MINOR_VERSION_6_1 = "1";

        // 2009.7
        public static string PRJ_MINOR_VERSION_7_0 = "0";

        // 2009.7a 
        public static string PRJ_MINOR_VERSION_7_1 = "1";

        // 2009.7b
        // Add misc projects flag (IsMiscProject) and unit tags (<UNITS>,<DWG_UNITS>)
        public static string PRJ_MINOR_VERSION_7_2 = "2";


        // 2010.7c
        // No regression support
        public static string PRJ_MINOR_VERSION_8_0 = "0";



        // 2010.9
        public static string PRJ_MINOR_VERSION_8_1 = "1";

        // 2012.3
        // No regression support
        // Support Multi-tag
        public static string PRJ_MINOR_VERSION_9_0 = "0";

        // 2013.2
        // No regression support
        // Support name-based drawing GUID
        public static string PRJ_MINOR_VERSION_10_0 = "0";
        // Lite project file format
        public static string PRJ_MINOR_VERSION_10_1 = "1";

        // 2014.8
        // No regression support
        // Lite project file format
        public static string PRJ_MINOR_VERSION_11_0 = "0";

        // 2014.9
        public static string PRJ_MINOR_VERSION_11_1 = "1";

        // 2016.3
        // Support NGL
        public static string PRJ_MINOR_VERSION_11_2 = "2";
        public static string PRJ_MINOR_VERSION_CURRENT = PRJ_MINOR_VERSION_11_2;

        #endregion 

        #region DWG Versions

        public static string DWG_VERSION_0 = "0";
        public static string DWG_VERSION_1 = "1";
        public static string DWG_VERSION_2 = "2";
        public static string DWG_VERSION_3 = "3";
        public static string DWG_VERSION_4 = "4";
        public static string DWG_VERSION_5 = "5";
        public static string DWG_VERSION_6 = "6";
        public static string DWG_VERSION_7 = "7";
        public static string DWG_VERSION_8 = "8";
        public static string DWG_VERSION_9 = "9";
        public static string DWG_VERSION_10 = "91";
        public static string DWG_VERSION_11 = "92";
        public static string DWG_VERSION_CURRENT = DWG_VERSION_11;

        /// <summary>
        /// These versions sort below DWG_VERSION_CURRENT but IsDwgVersionRequireMigration treats
        /// them as not needing migration. A version listed here must also sort below current, or it
        /// has no effect.
        /// </summary>
        public static string[] DWGOlderVersionsNoMigration =
            new string[] {
            DWG_VERSION_9, 
            DWG_VERSION_10
        }; 
        #endregion

        #region Project Migration Flags

        /// <summary>
        /// This static variable is used to determine if project migration is currently in progress.
        /// Right now it is used to check migration progress and disable project drawing save operations
        ///                 
        /// </summary>
        public static bool MigrationInProgress = false;

        #endregion

        /// <summary>
        /// A fixed display text used where a drawing history entry has no assigned value.
        /// </summary>
        public static string DWGHIST_UNASSIGNED = "<Unassigned>";

        #endregion

        #region Project Version

        /// <summary>
        /// Given a Project Part version, returns a string showing the project version that corresponds to the string
        /// </summary>
        /// <param name="sPrjVersion">Project Version String</param>
        /// <returns>String of version corresponding to project</returns>
        public static string GetProjectNameVersionString(string sPrjVersion)
        {
            // Exact ordinal match only. An unknown or null version string yields an empty string.
            if (String.Compare(sPrjVersion, PRJ_VERSION_0, StringComparison.Ordinal) == 0)
                return "2007";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_1, StringComparison.Ordinal) == 0)
                return "2008";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_2, StringComparison.Ordinal) == 0)
                return "2009";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_3, StringComparison.Ordinal) == 0)
                return "2010";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_4, StringComparison.Ordinal) == 0)
                return "2011";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_5, StringComparison.Ordinal) == 0)
                return "2012";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_6, StringComparison.Ordinal) == 0)
                return "2013";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_7, StringComparison.Ordinal) == 0)
                return "2014";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_8, StringComparison.Ordinal) == 0)
                return "2015";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_9, StringComparison.Ordinal) == 0)
                return "2016";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_10, StringComparison.Ordinal) == 0)
                return "2017";
            else if (String.Compare(sPrjVersion, PRJ_VERSION_11, StringComparison.Ordinal) == 0)
                return "2018";
            else
                return string.Empty;
        }

        #endregion 
        
        #region Project Member Functions

        /// <summary>
        /// Based on the current document, returns project part
        /// </summary>
        /// <returns>Project Part</returns>
        public static Project GetProjectPartForCurrentDocument()
        {
            Project prj = null;
            try
            {
                // Without a current plant project, null is returned.
                if (PlantApplication.CurrentProject != null)
                {
                    // Get file type from PP Hint
                    string sType = GetActiveDocumentType();
                    // The order is: the part named by the document hint, then "PnId", then
                    // "AsFkCore"; the first one found wins.
                    if (!string.IsNullOrEmpty(sType))
                    {
                        prj = PlantApplication.ProjectPart(sType);
                    }
                    
                    if (prj == null)
                        prj = PlantApplication.ProjectPart("PnId");

                    if (prj == null)
                        prj = PlantApplication.ProjectPart("AsFkCore");

                }
            }
            catch { }
            return prj;
        }

        /// <summary>
        /// This method is used to determine if the given drawing (specified by full path name) 
        /// belongs to the current project and returns the project name to which the drawing belongs
        /// </summary>
        /// <param name="oDoc">Drawing in question</param>
        /// <param name="sProjectPartName">Project Name to which drawing belongs</param>
        /// <param name="sOtherProject">Other Project to which drawing belongs</param>
        /// <returns>DwgProject that represents match</returns>
        public static DwgProject DoesDocumentBelongToCurrentProject(Document oDoc, out string sProjectPartName, out string sOtherProject)
        {
            sProjectPartName = string.Empty;
            sOtherProject = string.Empty;

            if (oDoc == null)
                return DwgProject.eDwgNotInProject;

            string sUniqFName;            
            sUniqFName = oDoc.Name;
            
            //
            // The document opened is unsaved
            //
            if (String.Compare(Path.GetFileName(oDoc.Name), sUniqFName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return DwgProject.eDwgNotSaved;
            }

            PlantProject pp = PlantInstance.PlantApplication.CurrentProject;
            if (pp == null)
            {
                return DwgProject.eDwgNotInProject;
            }

            try
            {
                // The document stays locked while the hint dictionaries are read across every
                // project part.
                using (oDoc.LockDocument())
                {
                    // Iterate the Plant drawing file folders now
                    foreach (Project prj in pp.ProjectParts)
                    {
                        DwgProject nMatch = DwgProject.eDwgNotInProject;
                        if (prj != null)
                        {
                            // The first pass looks for an exact path match in any part. A
                            // GUID-only match stops the search at once, so the other-project check
                            // below never runs for it.
                            nMatch = PnPProjectUtils.DoesProjectContainDrawing(prj, oDoc.Name, oDoc.Database.FingerprintGuid);
                            if (nMatch == DwgProject.eOk)
                            {
                                sProjectPartName = prj.OwnerPlantProject.ProjectPartName(prj);
                                return DwgProject.eOk;
                            }
                            else if (nMatch == DwgProject.eDwgGUIDMatch)
                            {
                                return nMatch;
                            }
                        }
                    }

                    // The second pass runs only when no part holds the drawing's fingerprint GUID.
                    // It then reads the hint to tell whether the drawing was stamped by a
                    // different project.
                    foreach (Project prj in pp.ProjectParts)
                    {
                        if (prj != null)
                        {
                            if (PnPProjectUtils.DoesDrawingBelongToOtherProject(prj, oDoc.Name, oDoc.Database, out sOtherProject))
                            {
                                return DwgProject.eDwgInOtherProject;
                            }
                        }
                    }
                }

            }
            catch { }

            return DwgProject.eDwgNotInProject;
        }

        /// <summary>
        /// This method is used to determine if the current drawing belongs to the current project
        /// </summary>
        /// <param name="sProjectPartName">Project name to which drawing belongs</param>
        /// <param name="sOtherProject">Other project to which drawing belongs</param>
        /// <returns></returns>
        public static DwgProject DoesCurrentDwgBelongtoCurrentProject(out string sProjectPartName, out string sOtherProject)
        {
            sProjectPartName = string.Empty;
            sOtherProject = string.Empty;

            Document oDoc = Application.DocumentManager.MdiActiveDocument;

            //
            // Get the current drawing file
            //
            if (oDoc == null)
            {
                return DwgProject.eNoDocument;
            }

            return DoesDocumentBelongToCurrentProject(oDoc, out sProjectPartName, out sOtherProject);
            
        }

        /// <summary>
        /// This method finds out whether given drawing name is part of the given project
        /// </summary>
        /// <param name="prj">Project to test</param>
        /// <param name="dwgPath">Drawing Name (absolute)</param>
        /// <param name="dwgGUID">Drawing GUID</param>
        /// <returns></returns>
        public static DwgProject DoesProjectContainDrawing(Project prj, string dwgPath, string dwgGUID)
        {
            if (prj == null || string.IsNullOrEmpty(dwgPath) || string.IsNullOrEmpty(dwgGUID))
                return DwgProject.eDwgNoMatch;

            PnPProjectFile projFile = prj.GetProjectItem(dwgGUID) as PnPProjectFile;
            if (projFile != null)
            {
                string drawingPath = projFile.Name;
                // Same fingerprint GUID but a different file name means a copy of a project
                // drawing, not the drawing itself.
                if (String.Compare(Path.GetFileName(drawingPath), Path.GetFileName(dwgPath), StringComparison.OrdinalIgnoreCase) != 0)
                    return DwgProject.eDwgGUIDMatch;

                string strTempRelativeFileName = projFile.RelativeFileName;
                string sProjectPath = Path.GetDirectoryName(prj.ProjectXmlFile);

                string strTempDwgPath = string.Empty;
                try
                {
                    strTempDwgPath = FileHelper.RelativePathTo(sProjectPath, dwgPath);
                }
                catch { }

                // RelativePathTo failures leave strTempDwgPath empty. The non-empty test stops an
                // empty stored relative name from matching that failure.
                if (String.Compare(strTempRelativeFileName, strTempDwgPath, StringComparison.OrdinalIgnoreCase) == 0 
                    && strTempDwgPath != "")
                {
                    return DwgProject.eOk;
                }
                else if (String.Compare(drawingPath, dwgPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return DwgProject.eOk;
                }
                else if (string.IsNullOrEmpty(strTempRelativeFileName))
                {
                    // Project.DwgDefaultPath == ""
                    // drawingPath == "..\Tests\..."
                    // No build directory, so the absolute file name is stored in the project

                    if (String.Compare(dwgPath, projFile.AbsoluteFileName, StringComparison.OrdinalIgnoreCase) == 0
                    || String.Compare(dwgPath, projFile.UniversalFileName, StringComparison.OrdinalIgnoreCase) == 0
                    || String.Compare(dwgPath, prj.GetLocalResolvedFilePath(projFile), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return DwgProject.eOk;
                    }
                }
                
                // The last chance is a UNC comparison, which lets a mapped drive letter and its
                // share path count as the same file.
                string strUnivFileName = projFile.UniversalFileName;
                if (!string.IsNullOrEmpty(strUnivFileName))
                {
                    if (String.Compare(strUnivFileName, ShareCollection.PathToUnc(dwgPath), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return DwgProject.eOk;
                    }
                }                

            }

            // The GUID was found but no path form matched, so the drawing is treated as a
            // GUID-only match.
            if (projFile != null)
                return DwgProject.eDwgGUIDMatch;
            
            return DwgProject.eDwgNoMatch;
        }

        public static DwgProject DoesMiscProjectContainDrawing(Project prj, string dwgPath)
        {
            if (prj == null || string.IsNullOrEmpty(dwgPath))
                return DwgProject.eDwgNoMatch;

            // Called with an empty type filter, then narrowed to misc items below. Candidates need
            // a matching file name before any path is compared.
            List<PnPProjectItem> itemLists = prj.GetProjectItemsByType(string.Empty);
            List<PnPProjectMiscItem> potentialList = new List<PnPProjectMiscItem>();

            foreach (PnPProjectItem item in itemLists)
            {
                PnPProjectMiscItem miscitem = item as PnPProjectMiscItem;
                if ( miscitem != null && String.Compare(Path.GetFileName(miscitem.Name), Path.GetFileName(dwgPath), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    try
                    {
                        string strTempDwgPath = FileHelper.RelativePathTo(Path.GetDirectoryName(prj.ProjectXmlFile), dwgPath);
                        if (String.Compare(miscitem.RelativeFileName, strTempDwgPath, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return DwgProject.eOk;
                        }
                    }
                    catch { }

                    // Cheap stored-path checks come first. Items that fail them are kept for the
                    // slower resolved-path and UNC checks that follow.
                    if (String.Compare(miscitem.AbsoluteFileName, dwgPath, StringComparison.OrdinalIgnoreCase) == 0
                    || String.Compare(miscitem.UniversalFileName, dwgPath, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return DwgProject.eOk;
                    }
                    else
                    {
                        potentialList.Add(miscitem);
                    }
                }
            }
            
            // The resolved local path is tried before UNC conversion for all candidates.
            foreach (PnPProjectMiscItem potentialItem in potentialList)
            {
                if (String.Compare(prj.GetLocalResolvedFilePath(potentialItem), dwgPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return DwgProject.eOk;
                }
            }

            foreach (PnPProjectMiscItem potentialItem in potentialList)
            {
                if (String.Compare(potentialItem.UniversalFileName, ShareCollection.PathToUnc(dwgPath), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return DwgProject.eOk;
                }
            }

            return DwgProject.eDwgNoMatch;
        }

        public static String GetProjectPartTypeFromDrawingFile(string dwgPath)
        {
            string partType = String.Empty;
            if (string.IsNullOrEmpty(dwgPath))
                return partType;

            bool isOpen = false;
            Database db = PnPProjectUtils.GetDatabase(dwgPath, out isOpen);
            partType = PnPProjectUtils.GetProjectPartTypeFromDrawingFile(db);

            // Only a database opened here is disposed. A database from an open document belongs to
            // the editor.
            if (!isOpen && db != null )
                db.Dispose();

            return partType;		
        }

        public static bool DoesCurrentDwgIsTempOrthoDwg()
        {
            Document oDoc = Application.DocumentManager.MdiActiveDocument;
            if (oDoc == null || string.IsNullOrEmpty(oDoc.Name))
                return false;

            // Returns false when no "Ortho" part is loaded. The file is identified only by its
            // fixed name inside that part's drawing directory.
            Project orthoPrj = PlantApplication.ProjectPart("Ortho");

            if (orthoPrj == null)
                return false;

            string sTempOrthoSelDwg = orthoPrj.ProjectDwgDirectory + "\\Orthographic View Selection.dwg";
            if (String.Compare(oDoc.Name, sTempOrthoSelDwg, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        public static bool IsCurrentDwgTemplate()
        {
            Document oDoc = Application.DocumentManager.MdiActiveDocument;
            if (oDoc == null || string.IsNullOrEmpty(oDoc.Name))
                return false;

            if (String.Compare(Path.GetExtension(oDoc.Name), ".dwt", StringComparison.OrdinalIgnoreCase) == 0)
                return true;

            return false;

        }

        /// <summary>
        /// Returns an empty string for a null database or an unstamped hint.
        /// </summary>
        public static String GetProjectPartTypeFromDrawingFile(Database db)
        {
            string partType = string.Empty;
            if (db == null)
                return partType;            

            // OpenCloseTransaction works on a side database that has no document, which lets the
            // same code read closed drawings.
            using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
            {
                PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(trans, db);

                partType = hintInfo.FileType;

                trans.Commit();
            }

            return partType;
        }

        /// <summary>
        /// This method finds out whether given drawing name has version in the hint
        /// </summary>
        /// <param name="dwgPath">Drawing Name (absolute)</param>
        /// <returns></returns>
        public static bool DoesDrawingHaveVersion(string dwgPath)
        {
            bool isOpen = false;
            Database db = PnPProjectUtils.GetDatabase(dwgPath, out isOpen);
            if (db == null)
                return false;

            bool bHaveVersion = PnPProjectUtils.DoesDrawingHaveVersion(db);

            if (!isOpen)
                db.Dispose();

            return bHaveVersion;
        }

        /// <summary>
        /// This method finds out whether given database has version in the hint
        /// </summary>
        /// <param name="db">Database</param>
        /// <returns></returns>
        public static bool DoesDrawingHaveVersion(Database db)
        {
            bool bHaveVersion = false;
          
            if (db == null)
                return false;

            using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
            {
                PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(trans, db);
                if (!string.IsNullOrEmpty(hintInfo.Version))
                {
                    bHaveVersion = true;
                }

                trans.Commit();
            }

            

            return bHaveVersion;
        }

        /// <summary>
        /// This method is used to determine if the given drawing belongs to some other project
        /// This function gets called in the case when the DoesDocumentBelongToCurrentProject fails
        /// This drawing could be a substituion or it could be a new/copied drawing from a different project
        /// </summary>
        /// <param name="dwgPath">Drawing in question</param>
        /// <param name="sProject">Project name to which drawing belongs</param>
        /// <returns>True, drawing belongs to some other project, else false</returns>
        public static bool DoesDrawingBelongToOtherProject(Project prj, string dwgPath, out string sProject)
        {
            sProject = "";
            if (string.IsNullOrEmpty(dwgPath))
                return false;

            bool isOpen = false;
            Database db = PnPProjectUtils.GetDatabase(dwgPath, out isOpen);

            bool bBelong = PnPProjectUtils.DoesDrawingBelongToOtherProject(prj, dwgPath, db, out sProject);

            if (!isOpen && db != null )
                db.Dispose();

            return bBelong;

        }

        public static bool DoesDrawingBelongToOtherProject(Project prj, string dwgPath, Database db, out string sProject)
        {
            sProject = string.Empty;
            if (string.IsNullOrEmpty(dwgPath) || db == null || prj == null)
                return false;

            string strOtherProject = "";
            string strProjectXML = "";

            using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
            {
                PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(trans, db);

                strOtherProject = hintInfo.PlantProjectXML;
                strProjectXML = hintInfo.ProjectXML;

                trans.Commit();
            }

            // The comparison is on the project XML path stored in the hint, ignoring case. A
            // drawing with no hint values at all is never reported as belonging to another
            // project.
            if (String.Compare(strProjectXML, prj.ProjectXmlFile, StringComparison.OrdinalIgnoreCase) != 0)
            {

                // The project to which the drawing belongs AND
                // The project to which the drawing should belong are not the same
                // If there is a hint, return the value from the hint as the other project, 
                // else return project from the xml file
                if (!string.IsNullOrEmpty(strOtherProject))
                {
                    sProject = strOtherProject;
                }
                else
                {
                    sProject = strProjectXML;
                }

                return (!string.IsNullOrEmpty(strOtherProject) || !string.IsNullOrEmpty(strProjectXML));
            }

            return false;

        }

        /// <summary>
        /// This method gets called when GetTitleFromDrawing fails.
        /// Return the title if the given drawing name is in the project (part of the project)
        /// </summary>
        /// <param name="prj">Project to work with</param>
        /// <param name="sDwgName">Drawing Name (absolute)</param>
        /// <returns></returns>
        public static string GetDwgTitleFromProjectDataBase(Project prj, string sDwgName)
        {
            string strDwgTitle = String.Empty;
            
            // if project is not loaded, return
            if (prj == null || prj.DataLinksManager == null)
                return strDwgTitle;

            bool isOpen = false;
            Database oDwgDb = null;

            // Any failure to read the drawing or its title yields an empty title. The finally
            // block still releases a database opened here.
            try
            {
                oDwgDb = PnPProjectUtils.GetDatabase(sDwgName, out isOpen);
                strDwgTitle = DataLinksManager.GetTitleFromDrawing(oDwgDb);
            }
            catch (System.Exception /* ee */ )
            {
            }
            finally
            {
                if (!isOpen && null != oDwgDb)
                    oDwgDb.Dispose();
            }

            return strDwgTitle;
        }

        /// <summary>
        /// This method returns the project to which the given document belongs to
        /// The project path determined from the Scope information in the PPHint
        /// </summary>
        /// <param name="oDoc">Document to check</param>
        /// <returns>Returns a string path pointing to the project</returns>
        public static string GetDwgProjectPath(Document oDoc)
        {
            if (oDoc == null)
                return string.Empty;

            string strOtherProject = string.Empty;
            Database oDb = oDoc.Database;
            using (Transaction trans = oDb.TransactionManager.StartOpenCloseTransaction())
            {
                PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(trans, oDb);
                if (hintInfo != null)
                {
                    strOtherProject = hintInfo.PlantProjectXML;
                }

                trans.Commit();
            }

            return strOtherProject;
        }

        /// <summary>
        /// This method is used to check if the given title is part of the given project
        /// </summary>
        /// <param name="prj">Project to check</param>
        /// <param name="sDwgTitle">Drawing title</param>
        /// <param name="sFileName">Absolute file name</param>
        /// <returns>True if title exists, else false</returns>
        public static bool DoesDwgTitleExistInProject(Project prj, string sDwgTitle, out string sFileName)
        {
            // prj must not be null. Only an exact title lookup through GetDwgByName counts.
            sFileName = string.Empty;
            PnPProjectDrawing projDwg = prj.GetDwgByName(sDwgTitle);
            if (projDwg == null)
                return false;
            
            sFileName = projDwg.AbsoluteFileName;
            
            return true;            
        }

        /// <summary>
        /// This method executes a full load of the project
        /// </summary> 
        /// <param name="prj">Project to fully load</param>
        /// <returns>True if project is loaded, else false</returns>
        public static bool FullLoadContent(Project p)
        {
            return p.Reload();
        }

        /// <summary>
        /// This method initializes a project and creates empty project XML
        /// </summary>
        /// <param name="prj">Project to initialize</param>
        /// <returns>True if initialized, else false</returns>
        public static bool InitialiseProjectContent(Project p)
        {
            return p.InitializeNewContent(p.ProjectXmlFile);
        }

        /// <summary>
        /// This method gets the database given the dwgPath
        /// </summary>
        /// <param name="dwgPath">Path to drawing</param>
        /// <param name="isOpen">If a drawing is open (if this is set to false, the function will open the database which has to be disposed.</param>
        /// <returns>A database object represeting the drawing</returns>
        public static Database GetDatabase(string dwgPath, out bool isOpen)
        {
            // By default the drawing is read with FileShare.Read, so other processes can still
            // read the file while it is loaded.
            return GetDatabase(dwgPath, FileShare.Read, out isOpen);
        }


        /// <summary>
        /// Retrieves the Database for the drawing file.
        /// </summary>
        /// <param name="dwgPath">The drawing file path.</param>
        /// <param name="fileShare">The drawing file share</param>
        /// <param name="isOpen">Out; indicates whether drawing was opened.</param>
        /// <returns>Returns the Database if succeed to access it, or NULL otherwise.</returns>
        public static Database GetDatabase(string dwgPath, FileShare fileShare, out bool isOpen)
        {
            isOpen = false;
            Database db = null;

            if (string.IsNullOrEmpty(dwgPath))
                return db;   

            // An already open drawing is reused instead of read a second time from disk. Reading
            // it again could conflict with the editor's own copy.
            foreach (Document doc in Application.DocumentManager)
            {
                if (String.Compare(doc.Name, dwgPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    try
                    {
                        db = doc.Database;
                    }
                    catch
                    {
                        db = null;
                        return db;
                    }

                    isOpen = true;
                    return db;
                }
            }

            // The extension test lowercases first, so ".DXF" is also read as DXF.
            bool isDXF = dwgPath.ToLower().EndsWith(".dxf", StringComparison.Ordinal);
            // create a new Database
            db = new Database(false, true);

            try
            {
                if (isDXF)
                {
                    db.DxfIn(dwgPath, null);
                }
                else
                {
                    db.ReadDwgFile(dwgPath, fileShare, true, null);
                }
            }
            catch
            {
                // A file that cannot be read yields null rather than a half-loaded database.
                db.Dispose();
                db = null;
            }

            return db;
        }

        /// <summary>
        /// Checks if a project is 2009 or prior version.
        /// </summary>
        public static bool IsProjectVersion2009OrOlder(string version)
        {
            // Only exact matches on "0", "1" and "2" count; any other string, including null, is
            // newer.
            return version == PRJ_VERSION_0 ||
            version == PRJ_VERSION_1 ||
            version == PRJ_VERSION_2;
        }

        /// <summary>
        /// Checks if a project is the current version.
        /// </summary>
        public static bool IsProjectVersionCurrent(string version)
        {
            return version == PRJ_VERSION_CURRENT;
        }

        /// <summary>
        /// Checks whether the drawing is plant 3d drawing comes from wblock command.
        /// </summary>
        public static bool IsPlantDrawingWblocked(Document doc)
        {
            if ( doc == null)
                return false;

            bool retVal = false;
            try
            {
                Database db = doc.Database;
                using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
                {
                    // A missing "Autodesk_PNP" dictionary makes GetAt throw. The catch then
                    // reports the drawing as not wblocked.
                    DBDictionary namedObjs = (DBDictionary)trans.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);

                    DBDictionary PPDic = (DBDictionary)trans.GetObject(namedObjs.GetAt("Autodesk_PNP"), OpenMode.ForRead);
                    // A drawing counts as wblocked when it carries plant styles or network data
                    // but neither cache blob.
                    if (PPDic.Contains("PNP_STYLES") || PPDic.Contains("PnP3dNetwork"))
                    {
                        if (!PPDic.Contains("PNP_CACHEBLOB") && !PPDic.Contains("PNP_CACHEBLOB2"))
                        {
                            retVal = true;
                        }
                    }

                    trans.Commit();
                }
            }
            catch
            {
            }
            

            return retVal;
        }

        /// <summary>
        /// This method is used to check if the given drawing file is read only
        /// </summary>
        /// <param name="sFile">Drawing file</param>
        /// <param name="doc">Document object</param>
        /// <returns>True, if drawing is read-only else false</returns>
        public static bool IsDrawingReadOnly(string sFile, out Document doc)
        {
            doc = null;
            bool bIsReadOnly = false;

            try
            {
                // Opening the file for read-write is only a probe. Any failure, including a
                // missing file, counts as read-only.
                using (FileStream fStream = new FileStream(sFile, FileMode.Open, FileAccess.ReadWrite,FileShare.ReadWrite))
                {
                    bIsReadOnly = false;
                }
            }
            catch
            {
                bIsReadOnly = true;
            }

            // For a drawing open in the editor, the document's own read-only flag replaces the
            // probe result. The editor holds the file, so the probe would fail even for a writable
            // document.
            foreach (Document oDoc in Application.DocumentManager)
            {
                if (String.Compare(oDoc.Name, sFile, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    doc = oDoc;
                    bIsReadOnly = oDoc.IsReadOnly;
                    break;
                }
            }

            return bIsReadOnly;
        }

        public static bool IsFolderReadOnly(PnPProjectFolder folder, out Document doc)
        {
            bool bIsReadOnly = false;
            doc = null;

            // Recurses into subfolders. The result is true if any drawing beneath is read-only.
            foreach (PnPProjectItem item in folder.Children)
            {
                if (item is PnPProjectFolder)
                {
                    if (IsFolderReadOnly((PnPProjectFolder)item, out doc))
                        bIsReadOnly = true;
                }
                else if (item is PnPProjectDrawing)
                {
                    PnPProjectDrawing dwg = (PnPProjectDrawing)item;
                    if (IsDrawingReadOnly(folder.OwnerProject.GetLocalResolvedFilePath(dwg), out doc))
                        bIsReadOnly = true;
                }

                // The scan stops at the first drawing found open in the editor, so doc reports
                // that document. Later drawings are not checked.
                if (doc != null)
                    break;
            }

            return bIsReadOnly;
        }

        /// <summary>
        /// This method is used to get the drawing version from a given database file.
        /// </summary>
        /// <param name="dwgPath">Path to drawing</param>
        /// <returns>The Drawing version</returns>
        public static string GetDwgVersion(string dwgPath)
        {
            bool isOpen = false;
            Database db = PnPProjectUtils.GetDatabase(dwgPath, out isOpen);
            if (db == null)
                return null;

            string dwgVer = PnPProjectUtils.GetDwgVersion(db);

            if (!isOpen)
                db.Dispose();

            return dwgVer;

        }

        /// <summary>
        /// This method is used to get the drawing version from a given database file.
        /// </summary>
        /// <param name="db">Database file</param>
        /// <returns>The Drawing version</returns>
        public static string GetDwgVersion(Database db)
        {
            string strDwgVersion = string.Empty;
            using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
            {
                PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(trans, db);

                strDwgVersion = hintInfo.Version;
                if (string.IsNullOrEmpty(strDwgVersion))
                {
                    // A drawing whose hint has no version is reported as current, so it never
                    // triggers migration.
                    strDwgVersion = DWG_VERSION_CURRENT;
                }

                trans.Commit();
            }

            return strDwgVersion;
        }

        /// <summary>
        /// Verifies that the DWG version requires migration.
        /// Making sure that the DWG version is not in anyof the versions that do not require an migration.
        /// Older Versions that do not need migration is stored in string[] DWGOlderVersionsNoMigration structure.
        /// </summary>
        /// <param name="version">The version to verify.</param>
        /// <returns>Returns true if the DWG version requires migration, or false otherwise.</returns>
        public static bool IsDwgVersionRequireMigration(string version)
        {
            bool requireMigration = false;

            // A null or empty version never requires migration.
            if (!string.IsNullOrEmpty(version))
            {
                // Versions are compared as ordinal strings, not numbers, so the order is "0" < "1"
                // < ... < "9" < "91" < "92". For example "8" sorts below current "92" and needs
                // migration, while "91" sorts below "92" but is exempted by
                // DWGOlderVersionsNoMigration.
                if (String.Compare(version, DWG_VERSION_CURRENT, StringComparison.Ordinal) < 0)
                { 
                   requireMigration = true;

                   foreach (string oldVersion in DWGOlderVersionsNoMigration)
                    {
                       if (String.Compare(version, oldVersion, StringComparison.Ordinal) == 0)
                       {
                           requireMigration = false;
                           break;
                       }
                   }

                }
            }

            return requireMigration;
        }

        /// <summary>
        /// This method is used to determine if the given drawing version in the hint
        /// is newer than the current drawing version
        /// </summary>
        /// <param name="version">Drawing version</param>
        /// <returns>True, if in the hint, else false</returns>
        public static bool IsDwgVersionNewerThanCurrent(string version)
        {
            // This uses the same ordinal order, so "93" would count as newer than "92". A null
            // version is never newer.
            if (version != null && String.Compare(version, DWG_VERSION_CURRENT, StringComparison.Ordinal) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the string name of the drawing version.
        /// </summary>
        /// <param name="sDwgVersion">Drawing Version</param>
        /// <returns>Returns the corresponding string, or empty otherwise.</returns>
        public static string GetDrawingVersionString(string sDwgVersion)
        {
            if (String.Compare(sDwgVersion, DWG_VERSION_0, StringComparison.Ordinal) == 0)
                return "2007";
            else if (String.Compare(sDwgVersion, DWG_VERSION_1, StringComparison.Ordinal) == 0)
                return "2008";
            else if (String.Compare(sDwgVersion, DWG_VERSION_2, StringComparison.Ordinal) == 0)
                return "2009";
            else if (String.Compare(sDwgVersion, DWG_VERSION_3, StringComparison.Ordinal) == 0)
                return "2010";
            else if (String.Compare(sDwgVersion, DWG_VERSION_4, StringComparison.Ordinal) == 0)
                return "2011";
            else if (String.Compare(sDwgVersion, DWG_VERSION_5, StringComparison.Ordinal) == 0)
                return "2012";
            else if (String.Compare(sDwgVersion, DWG_VERSION_6, StringComparison.Ordinal) == 0)
                return "2013";
            else if (String.Compare(sDwgVersion, DWG_VERSION_7, StringComparison.Ordinal) == 0)
                return "2014";
            else if (String.Compare(sDwgVersion, DWG_VERSION_8, StringComparison.Ordinal) == 0)
                return "2015";
            else if (String.Compare(sDwgVersion, DWG_VERSION_9, StringComparison.Ordinal) == 0)
                return "2016";
            else if (String.Compare(sDwgVersion, DWG_VERSION_10, StringComparison.Ordinal) == 0)
                return "2017";
            else if (String.Compare(sDwgVersion, DWG_VERSION_11, StringComparison.Ordinal) == 0)
                return "2018";
            else
                return string.Empty;
        }

        /// <summary>
        /// This method is used to update the drawing hint with the project information
        /// </summary>
        /// <param name="prj">Current Project</param>
        /// <param name="pdwg"> Project Drawing</param>
        /// <returns>True, if the drawing hint was updated, else false</returns>
        public static bool UpdatePPHint(Project prj, PnPProjectDrawing pdwg)
        {
            string dwgPath = string.Empty;

            // A drawing without a GUID cannot be stamped.
            if (String.IsNullOrEmpty(pdwg.Guid))
                return false;

            // For 2009, migration should not be allowed to write into read-only drawings
            // it should ends up a 2008 migration.
            dwgPath = pdwg.ResolvedFilePath;
            if (String.IsNullOrEmpty(dwgPath))
                return false;

            Document doc = null;
            // Read-only drawings are never written. The out document also tells whether the
            // drawing is open in the editor.
            if (IsDrawingReadOnly(dwgPath, out doc) == true)
                return false;

            bool isOpen = false;
            if (doc != null)
                isOpen = true;

            string strOwnerProject = string.Empty;
            strOwnerProject = prj.OwnerPlantProject.ProjectPartName(prj);

            if (!isOpen)
            {
                // Closed drawing: it is loaded into a side database with read-write sharing and
                // saved back only when the hint was actually written.
                using (Database db = new Database(false, true))
                {
                    try
                    {
                        db.ReadDwgFile(dwgPath, FileShare.ReadWrite, true, null);

                        using (OpenCloseTransaction trans = db.TransactionManager.StartOpenCloseTransaction())
                        {
                            bool bInProject = prj.WriteHintToDictionary(trans, db, pdwg.Guid, pdwg.AbsoluteFileName,
                                strOwnerProject);

                            trans.Commit();

                            if (bInProject)
                            {
                                // Keeps the existing preview image, because a side database has no
                                // view to render a new one from.
                                db.RetainOriginalThumbnailBitmap = true;
                                db.SaveAs(dwgPath, DwgVersion.Current);
                            }
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ee)
                    {
                        // Errors are reported on the active editor, which exists only while at
                        // least one document is open. Otherwise they are dropped.
                        if (Application.DocumentManager.Count > 0)
                        {
                            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
                            if (ee.ErrorStatus == ErrorStatus.FileNotFound)
                            {
                                ed.WriteMessage(LocalResources.IDS_ERR_FILE_NOT_FOUND, dwgPath);
                            }
                            else
                            {
                                ed.WriteMessage(ee.ToString());
                            }
                        }
                    }
                }
            }
            else
            {
                Database db = doc.Database;

                using (doc.LockDocument())
                {
                    using (OpenCloseTransaction trans = db.TransactionManager.StartOpenCloseTransaction())
                    {
                        bool bInProject = prj.WriteHintToDictionary(trans, db, pdwg.Guid, pdwg.AbsoluteFileName,
                            strOwnerProject);

                        trans.Commit();
                        if (bInProject)
                        {
                            // If the drawing needs to be saved as it was previously opened
                            // User may not want to save the drawing
                            // When this happens, the user gets a dialog when the drawing closes
                            // So save the drawing to avoid this
                            doc.SendStringToExecute("_.qsave\n", true, false, false);
                        }
                    }
                }
            }

            // True means the stamping was attempted. A caught read or save error on a closed
            // drawing still reaches here.
            return true;
        }


        /// <summary>
        /// Returns the project part type from the hint in the current document
        /// </summary>
        /// <returns>Project part type in the form of a string</returns>
        public static String GetActiveDocumentType()
        {
            return GetDocumentProjectPartType(Application.DocumentManager.MdiActiveDocument);
        }

        public static String GetDocumentProjectPartType(Document doc)
        {
            if (doc == null)
                return string.Empty;

            string sProjectType = GetDatabaseProjectPartType(doc.Database);
            // Drawings without a stamped type are matched against the Misc part by path instead.
            if (string.IsNullOrEmpty(sProjectType))
            {
                // check in the Misc project. if the drawing is in miscs project, the hint may not have been
                //stamped due to the problem that projected file from Inventor cannot be stamped.
                Project miscPrj = PlantApplication.ProjectPart("Misc");
                if (miscPrj != null)
                {
                    if (PnPProjectUtils.DoesMiscProjectContainDrawing(miscPrj, doc.Name) == DwgProject.eOk)
                        sProjectType = "Misc";
                }
            }
            return sProjectType;
        }

        public static String GetDatabaseProjectPartType(Database db)
        {
            if ( db == null ) 
                return String.Empty;

            string partType = string.Empty;

            using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
            {
                PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(trans, db);

                partType = hintInfo.FileType;

                trans.Commit();
            }

            return partType;
        }


        /// <summary>
        /// Returns null on any failure, including an element whose content does not fit T.
        /// </summary>
        internal static T XmlNodeToEnumerableObject<T>(XmlElement elem) where T : class, System.Collections.IEnumerable
        {
            if (elem == null || string.IsNullOrEmpty(elem.Name))
                return null;

            T projObj = null;
            MemoryStream stream = null;

            try
            {
                // Create serializable project object from xml node

                System.Text.Encoding encoding = System.Text.Encoding.UTF8; // default encoding
                // help explicitly retaining the encoding data 
                XmlDeclaration xmldecl = null;
                // The encoding is taken from the owner document's declaration when it is the first
                // child. An unknown encoding name keeps UTF-8.
                if (elem.OwnerDocument != null)
                    xmldecl = elem.OwnerDocument.FirstChild as
                        XmlDeclaration;

                if (xmldecl != null)
                {
                    try
                    {
                        encoding = System.Text.Encoding.GetEncoding(xmldecl.Encoding);
                    }
                    catch { }
                }

                stream = new MemoryStream();
                XmlTextWriter xmlText = new XmlTextWriter(stream, encoding);
                elem.WriteTo(xmlText);
                xmlText.Flush();
                // The stream is rewound so the serializer reads from the start of what was just
                // written.
                stream.Position = 0;

                // Set root attribute
                XmlRootAttribute oAttrib = new XmlRootAttribute(elem.Name);
                XmlSerializer ser = new XmlSerializer(typeof(T), oAttrib);
                projObj = ser.Deserialize(stream) as T;
                stream.Close();
            }
            catch (System.Exception /* ee*/)
            {
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return projObj;
        }

        internal static XmlElement EnumerableObjectToXmlElement(System.Collections.IEnumerable enumObject, string elemName)
        {
            XmlElement elem = null;
            if (enumObject == null)
                return elem;

            MemoryStream stream = null;
            try
            {
                // Create serializable project object from xml node

                // Set root attribute
                XmlRootAttribute oAttrib = new XmlRootAttribute(elemName);
                stream = new MemoryStream();

                // Serializes with the runtime type, so a derived collection keeps its own members.
                XmlSerializer ser = new XmlSerializer(enumObject.GetType(), oAttrib);
                ser.Serialize(stream, enumObject);
                stream.Position = 0;

                XmlDocument tmpDoc = new XmlDocument();
                tmpDoc.Load(stream);

                elem = tmpDoc.DocumentElement;

                // remove attributes
                // some times xml namespace pops up, we must remove it

                if (elem != null)
                {
                    // All root attributes are dropped, including namespace declarations the
                    // serializer adds. Any real attribute on the root is lost too.
                    elem.RemoveAllAttributes();
                }

            }
            catch (System.Exception /* ee*/)
            {
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            return elem;
        }

        /// <summary>
        /// Finds the value of the specified attribute
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="attname">Attribute name</param>
        /// <returns>The attribute value (empty string if the current node does not include 
        /// that attribute</returns>
        public static String GetXmlAttributeValue(XmlNode node, String attname)
        {
            // A missing node or attribute both yield an empty string, so callers cannot tell an
            // absent attribute from an empty one.
            if (node == null)
                return string.Empty;
            
            XmlAttribute csettingsAtt = node.Attributes[attname];
            if (csettingsAtt == null)
                return string.Empty;

            return csettingsAtt.Value;
        }

        /// <summary>
        /// This function will set the node value given the attribute name and value
        /// </summary>
        /// <param name="doc">Document Node</param>
        /// <param name="node">Node whose attribute needs to be set</param>
        /// <param name="name">Attribute name to set</param>
        /// <param name="ovalue">Value to set</param>
        public static void SetXmlAttributeValue(XmlDocument doc, XmlNode node, string name, Object ovalue)
        {
            // A null value, or one whose text is empty, leaves the attribute unchanged. This
            // method can never clear an attribute.
            if (ovalue == null)
                return;

            string value = ovalue.ToString();
            if (string.IsNullOrEmpty(value))
                return;

            XmlNode namedItem = node.Attributes.GetNamedItem(name);
            if (namedItem != null)
            {
                namedItem.Value = value;
            }
            else
            {
                XmlAttribute attr = doc.CreateAttribute(name);
                attr.Value = value;
                node.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// This function is used to removed a drawing
        /// </summary>
        /// <param name="dwgPath">Absolute drawing filename with path</param>
        /// <returns></returns>
        public static bool RemoveDrawing(String dwgPath)
        {
            bool bRemoved = false;
            Project prj = null;
            
            bool isOpen = false;
            Database db = PnPProjectUtils.GetDatabase(dwgPath, out isOpen);
            if (db != null)
            {
                // The GUID and part type are read before a side database is disposed below.
                string dwgGuid = db.FingerprintGuid;
                string projPartType = PnPProjectUtils.GetDatabaseProjectPartType(db);

                if (!isOpen)
                    db.Dispose();

                // The part is chosen from the drawing's own hint type. An unstamped drawing has an
                // empty type and normally finds no loaded part.
                prj = PlantApplication.ProjectPart(projPartType);
                if (prj == null || !prj.Isloaded())
                {                    
                    return false;
                }

                if (!string.IsNullOrEmpty(dwgGuid))
                {
                    bRemoved = prj.RemovePnPDrawingFile(dwgGuid);
                    if (bRemoved)
                    {
                        // The project write time is touched only when something was actually
                        // removed.
                        prj.SetWriteTimeToCurrentUtc();
                    }
                }
            }

            return bRemoved;
        }

        internal static bool AddDrawingToDataLinksManager(Project prj, Database db, string sTitle, string sFile,
            bool bMergeBlobAsNew, ref PnPSyncConflicts conflicts)
        {
            bool bTEAdded = false;
            DataLinksManager pM = null;

            if (prj == null || !prj.Isloaded())
                return false;

            // bUndoRecodingState is true when undo recording was already off. It is passed back on
            // every exit path to restore the caller's state.
            bool bUndoRecodingState = !db.UndoRecording;
            try
            {
                db.DisableUndoRecording(true);
                
                pM = prj.DataLinksManager;
                if (pM == null)
                {
                    db.DisableUndoRecording(bUndoRecodingState);
                    return false;
                }

                string sRelativeFileName = FileHelper.RelativePathTo(Path.GetDirectoryName(prj.ProjectXmlFile), 
                    sFile);
                string sUniversalFileName = ShareCollection.PathToUnc(sFile);

                // Once AddDrawing has succeeded, any later failure removes the drawing again in
                // the catch block.
                pM.AddDrawing(db, sFile, true, bMergeBlobAsNew, ref conflicts);
                bTEAdded = true;

                // Retrieve drawing to update filename
                PnPProjectDrawing prjDrawing = prj.GetDwgFile( db.FingerprintGuid );
                if (prjDrawing != null)
                {
                    int iDrawingId = prjDrawing.Id;
                    // Blank tags are rebuilt against the id the project just assigned to this
                    // drawing.
                    prj.RebuildBlankTags(iDrawingId);
    
                    bool bSetTitle = false;
                    // A title is set only when neither the argument nor the stored drawing has
                    // one. In that case the file name without extension is used, e.g.
                    // "C:\P\Area1.dwg" gives "Area1".
                    if (string.IsNullOrEmpty(sTitle) && string.IsNullOrEmpty(prjDrawing.Title))
                        bSetTitle = true;

                    // Set the title based on Title member else the filename
                    string sDwgTitle = null;
                    if (bSetTitle)
                    {
                        if ( string.IsNullOrEmpty(sTitle) )
                        {
                            sDwgTitle = Path.GetFileNameWithoutExtension(sFile);
                        }
                        else
                        {
                            sDwgTitle = sTitle;
                        }
                    }


                    StringCollection oCAttrCollection = new StringCollection();
                    StringCollection oAAttrCollection = new StringCollection();

                    // Since the attribute values have not yet been resolved, 
                    // we don't fill out DrawingTagListTable entries for drawing labels and components
                    // Changes to the attribute values will automatically create DrawingTagListTable entries
                    // DrawingListTable entries gets filled when the Drawing List Manager gets closed

                    if (bSetTitle)
                    {
                        prjDrawing.Title = sDwgTitle;
                    }

                    // The stored name and all three path forms are refreshed from sFile, even for
                    // a drawing that already had a title.
                    prjDrawing.Name = Path.GetFileName(sFile);
                    prjDrawing.AbsoluteFileName = sFile;
                    prjDrawing.RelativeFileName = sRelativeFileName;
                    prjDrawing.UniversalFileName = sUniversalFileName;

                    prj.UpdateProjectDrawing(prjDrawing, false);                    
                }
                else
                {
                    // Thrown so the catch block rolls back the drawing that was just added.
                    throw new System.Exception( "Cannot get drawing that was just added" );
                }
            }
            catch(System.Exception)
            {
                if (bTEAdded)
                {
                    pM.RemoveDrawing(db);
                }
                db.DisableUndoRecording(bUndoRecodingState);
                return false;
            }
            db.DisableUndoRecording(bUndoRecodingState);
            return true;
        }


        public static bool RemoveDrawingFromDataLinksManager(Project prj, string sGuid, string sFile, int dwgId)
        {
            try
            {
                // if the project has been unload the DataLinksManager is null
                if (prj == null || !prj.Isloaded())
                    return false;

                DataLinksManager pM = prj.DataLinksManager;
                if (pM == null)
                    return false;

                foreach (Document doc in Application.DocumentManager)
                {
                    // Read-only open documents are skipped here and handled by the closed-file
                    // path further down.
                    if( !doc.IsReadOnly)
                    {
                        Database odb = doc.Database;
                        if ((odb != null) && 
                            !String.IsNullOrEmpty(odb.FingerprintGuid) && String.Compare(doc.Name, sFile, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            bool bRemoved = false;

                            using (doc.LockDocument())
                            {
                                try
                                {
                                    // The numeric id is used when it is positive. Otherwise the
                                    // GUID identifies the drawing.
                                    if (dwgId > 0)
                                    {
                                        pM.RemoveDrawing(dwgId);
                                    }
                                    else
                                    {
                                        pM.RemoveDrawing(sGuid);
                                    }

                                    // History, autogen and custom properties are removed by GUID
                                    // in both the open and closed paths.
                                    prj.RemoveDrawingHistoryEntry(sGuid, true);
                                    prj.RemoveDrawingAutogenProperties(sGuid);
                                    prj.RemoveDrawingCustomProperties(sGuid);
                                }
                                catch (DLException ex)
                                {
                                    // error code for "drawing is currently open]. 
                                    // this should never happen here since we checked IsReadOnly before hand                                
                                    if (ex.ErrorCode == DLStatus.ERR_FILE_REFERENCED)
                                    {
                                        Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                                            LocalResources.IDS_ERR_DWG_CANNOT_REMOVE +"\n", 
                                            sFile);
                                    }
                                    return false;
                                }

                                bRemoved = true;

                                using (Transaction writeTransaction = odb.TransactionManager.StartOpenCloseTransaction())
                                {
                                    // Undo is suspended so clearing the hint cannot be undone in
                                    // the open document.
                                    bool bUndoRecodingState = !odb.UndoRecording;
                                    odb.DisableUndoRecording(true);

                                    PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(writeTransaction, odb);
                                    bool res = hintInfo.UpdateHint_OnDrawingRemovedFromProject();
                                    
                                    writeTransaction.Commit();
                                    odb.DisableUndoRecording(bUndoRecodingState);
                                }

                                AcadDocument acaddoc = DocumentExtension.GetAcadDocument(doc) as AcadDocument;
                                // Saves only when the document has unsaved changes.
                                if ( acaddoc != null && !acaddoc.Saved)
                                    acaddoc.Save();
                            }

                            // Only the first open document matching sFile is handled. The method
                            // returns here without reaching the closed-file path.
                            return bRemoved;
                        }
                    }
                }

                if (dwgId > 0)
                {
                    pM.RemoveDrawing(dwgId);
                }
                else
                {
                    pM.RemoveDrawing(sGuid);
                }

                prj.RemoveDrawingHistoryEntry(sGuid, true);
                prj.RemoveDrawingAutogenProperties(sGuid);
                prj.RemoveDrawingCustomProperties(sGuid);

                // For drawings that doesn't even exist. We are done here.
                if (!File.Exists(sFile))
                    return true;

                // update the hint to remove the version.
                using (Database db = new Database(false, true))
                {
                    db.ReadDwgFile(sFile, FileShare.ReadWrite, true, null);
                    using (Transaction writeTransaction = db.TransactionManager.StartOpenCloseTransaction())
                    {
                        PnPDrawingHintInfo hintInfo = new PnPDrawingHintInfo(writeTransaction, db);
                        bool res = hintInfo.UpdateHint_OnDrawingRemovedFromProject();

                        writeTransaction.Commit();

                        // The closed file is rewritten only when the hint actually changed.
                        if (res)
                        {
                            db.RetainOriginalThumbnailBitmap = true;
                            db.SaveAs(sFile, DwgVersion.Current);
                        }
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// This method is used to create a new drawing in command line environment
        /// </summary>
        /// <param name="prj">Project part</param>
        /// <returns></returns>
        public static bool cchNewProjectDwgRun(String prjType, bool mustClose = true)
        {
            // Requires an active document for both prompting and the final refresh command.
            Editor edt = Application.DocumentManager.MdiActiveDocument.Editor;
            
            Project prj = PlantApplication.ProjectPart(prjType);
            if (prj != null)
            {
                AcadApplication ac = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;


                String strName;
                String strFilename;
                // Prompts until the user gives a name that does not exist yet. Cancelling returns
                // false and creates nothing.
                while (true)
                {
                    PromptStringOptions pso = new PromptStringOptions(String.Format("\nFilename:"));
                    PromptResult pr = edt.GetString(pso);
                    if (pr.Status != PromptStatus.OK)
                        return false;

                    strName = pr.StringResult.Trim();

                    // The ".dwg" suffix is stripped without regard to case, so "Pump.DWG" becomes
                    // "Pump" and the file is "Pump.dwg".
                    if (strName.EndsWith(".dwg", true, null))
                        strName = strName.Substring(0, strName.Length - 4);

                    strFilename = Path.Combine(prj.ProjectDwgDirectory, strName + ".dwg");
                    if (!File.Exists(strFilename))
                    {
                        break;
                    }
                    else
                    {
                        edt.WriteMessage("\nDrawing already exists");
                    }
                }

                string template = prj.DwtTemplateFile;
                string hint = string.Empty;

                AcadDocument doc = ac.Documents.Add(template);
                // The file is saved before it is registered, so the project entry points at a file
                // that exists.
                doc.SaveAs(strFilename, System.Type.Missing, System.Type.Missing);

                bool isActive = false;
                bool availExists = false;
                prj.AddPnPDrawingFile(strFilename, hint, strName, ref isActive, ref availExists);
                if (mustClose)
                    doc.Close(System.Type.Missing, System.Type.Missing);

                // The project is saved whether or not the new document was closed.
                prj.Save();

                // Make sure I refresh the SE Worksheet after run ="NEW"
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute("_.REFRESHPMESW\n", true, false, false);

                return true;
            }

            return false;
        }

        public static string GetProjectLockPath(PlantProject project)
        {
            if (project == null) throw new ArgumentNullException();
            if (string.IsNullOrEmpty(project.FileName)) throw new InvalidOperationException();

            // The lock file sits next to the project file, e.g. "C:\P\Project.xml" gives
            // "C:\P\Project.xml.lock".
            return project.FileName + ".lock";
        }

        public static DateTime GetFileLastWriteTimeUtc(string fname)
        {
            try
            {
                FileInfo info = new FileInfo(fname);
                // Refresh makes sure the time is read fresh from disk, not from earlier cached
                // data.
                info.Refresh();
                return info.LastWriteTimeUtc;
            }
            catch
            {
                // Any failure returns a zero-tick DateTime, which is older than any real write
                // time.
                return new DateTime(0);
            }
        }

        public static DateTime SetFileWriteTimeToCurrentUtc(string fname)
        {
            DateTime nowTime = DateTime.UtcNow;
            File.SetLastWriteTime(fname, nowTime);

            return nowTime;
        }
        #endregion
   }
}
