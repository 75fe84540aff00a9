/*
 * Wraps rows of the drawings table as typed project items: folders, drawings, miscellaneous files
 * and specs. Each wrapper copies its row's values in its constructor and writes the editable ones
 * back through UpdateRow, while paths are resolved against the owning project's folder on each
 * read. Folders find their children by scanning the whole table for rows whose parent guid matches
 * theirs, and ProjectFileAssociation links two file items.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Kind of a PnPDrawings row, from its PnPType (DWG, FOLDER, MISC, SPEC).
    /// </summary>
    public enum PnPProjectItemType
    {
        eDrawing,
        eFolder,
        eMisc,
        eSpec
    }

    /// <summary>
    /// A file row of PnPDrawings. The relative path is relative to the project part's folder,
    /// which ResolvedFilePath prefers over the stored absolute path.
    /// </summary>
    public abstract class PnPProjectFile : PnPProjectItem
    {
        /// <summary>
        /// String.Empty is passed as the fallback for each value, and a PnPGuid that does not parse
        /// leaves m_rowguid as Guid.Empty, since TryParse writes the default on failure.
        /// </summary>
        protected PnPProjectFile(Project prj, PnPRow row) : base(prj)
        {
            m_id = row.RowId;
            m_guid = GetString(row, ITEMGUID, string.Empty);
            System.Guid.TryParse(GetString(row, "PnPGuid", string.Empty), out m_rowguid);
            m_folder = GetString(row, ITEMPARENTGUID, string.Empty);
            m_name = GetString(row, ITEMNAME, string.Empty);
            AbsoluteFileName = GetString(row, ITEMABSPATH, string.Empty);
            RelativeFileName = GetString(row, ITEMRELPATH, string.Empty);
            UniversalFileName = GetString(row, ITEMUNCPATH, string.Empty);
        }

        public override string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string AbsoluteFileName { get; set; }
        public string RelativeFileName { get; set; }
        public string UniversalFileName { get; set; }

        public string ResolvedFilePath
        {
            get
            {
                // The stored absolute path is used only when there is no relative path or the
                // project has no folder yet.
                if (string.IsNullOrEmpty(RelativeFileName) || string.IsNullOrEmpty(m_project?.ProjectDirectory))
                    return AbsoluteFileName;
                // Example: folder C:\P and relative path Dwg\A.dwg give C:\P\Dwg\A.dwg;
                // GetFullPath also folds "..", so ..\Shared\B.dwg gives C:\Shared\B.dwg.
                return Path.GetFullPath(Path.Combine(m_project.ProjectDirectory, RelativeFileName));
            }
        }

        public override void UpdateRow(PnPRow row)
        {
            // Only the editable values are written back; the id and guids read in the constructor
            // are left as they are in the row.
            row[ITEMNAME] = m_name;
            row[ITEMABSPATH] = AbsoluteFileName;
            row[ITEMRELPATH] = RelativeFileName;
            row[ITEMUNCPATH] = UniversalFileName;
        }
    }

    public class PnPProjectDrawing : PnPProjectFile
    {
        public PnPProjectDrawing(Project prj, PnPRow row) : base(prj, row)
        {
            Title = GetString(row, ITEMTITLE, string.Empty);
        }

        public string Title { get; set; }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.eDrawing; }
        }

        public override void UpdateRow(PnPRow row)
        {
            // The base writes the shared file values first, then the drawing adds its title.
            base.UpdateRow(row);
            row[ITEMTITLE] = Title;
        }
    }

    public class PnPProjectMiscItem : PnPProjectFile
    {
        public PnPProjectMiscItem(Project prj, PnPRow row) : base(prj, row)
        {
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.eMisc; }
        }
    }

    public class PnPProjectSpecItem : PnPProjectFile
    {
        public PnPProjectSpecItem(Project prj, PnPRow row) : base(prj, row)
        {
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.eSpec; }
        }
    }

    /// <summary>
    /// A folder row of PnPDrawings; its children are the rows whose parent guid is its guid.
    /// </summary>
    public class PnPProjectFolder : PnPProjectItem
    {
        public PnPProjectFolder(Project prj, PnPRow row) : base(prj)
        {
            m_id = row.RowId;
            m_guid = GetString(row, ITEMGUID, string.Empty);
            System.Guid.TryParse(GetString(row, "PnPGuid", string.Empty), out m_rowguid);
            m_folder = GetString(row, ITEMPARENTGUID, string.Empty);
            m_name = GetString(row, ITEMNAME, string.Empty);
            RelativeFolderPath = GetString(row, ITEMRELPATH, string.Empty);
        }

        public override string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public override PnPProjectItemType ItemType
        {
            get { return PnPProjectItemType.eFolder; }
        }

        public string RelativeFolderPath { get; set; }

        public string ResolvedFolderPath
        {
            // Unlike a file's path, this has no fallback: with no project file set,
            // ProjectDirectory is empty and the result resolves against the process's current
            // directory.
            get { return Path.GetFullPath(Path.Combine(m_project.ProjectDirectory, RelativeFolderPath)); }
        }

        public List<PnPProjectItem> Children
        {
            get
            {
                // Built fresh on every read by scanning every row of the drawings table, so
                // repeated access repeats the scan and edits to the returned list do not reach the
                // cache.
                List<PnPProjectItem> children = new List<PnPProjectItem>();
                foreach (PnPRow row in m_project.CacheDatabase.Tables[Project.DRAWINGSTABLE].Select())
                {
                    // The parent guid compare ignores case; a folder with an empty guid gets no
                    // children, even rows whose parent guid is also empty.
                    if (m_guid.Length > 0 && string.Equals(GetString(row, ITEMPARENTGUID, string.Empty), m_guid, StringComparison.OrdinalIgnoreCase))
                    {
                        PnPProjectItem item = m_project.CreateProjectItem(row);
                        // Rows that CreateProjectItem does not turn into an item are skipped.
                        if (item != null)
                            children.Add(item);
                    }
                }
                return children;
            }
        }

        public override void UpdateRow(PnPRow row)
        {
            row[ITEMNAME] = m_name;
            row[ITEMRELPATH] = RelativeFolderPath;
        }
    }

    /// <summary>
    /// Owner drawing references a project file (AssociationType "XREF").
    /// </summary>
    public class ProjectFileAssociation
    {
        /// <summary>
        /// Stores the given items as they are; the link is read-only after construction, while its
        /// xref flags and handle stay settable.
        /// </summary>
        public ProjectFileAssociation(PnPProjectFile owner, PnPProjectFile referencedFile, string associationType)
        {
            Owner = owner;
            ReferencedFile = referencedFile;
            AssociationType = associationType;
        }

        public PnPProjectFile Owner { get; private set; }
        public PnPProjectFile ReferencedFile { get; private set; }
        public string AssociationType { get; private set; }
        public bool IsXrefAttach { get; set; }
        public bool IsXrefNested { get; set; }
        public long DwgHandle { get; set; }
    }
}
