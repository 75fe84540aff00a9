/*
 * Base for items in a project's tree, holding the owning project, a numeric id, a GUID string and
 * a row GUID, plus the column names used to read item rows. Subclasses supply Name, ItemType and
 * UpdateRow, and GetString reads a column value with a fallback.
 */
using System;

using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
	public abstract class PnPProjectItem {
        #region Constants

        public const string ITEMNAME = "Dwg Name";
		public const string ITEMTYPECOL = "PnPType";
		public const string ITEMGUID = "PnPDrawingGuid";
        public const string ITEMPARENTGUID = "PnPParentGuid";
		public const string ITEMABSPATH = "Path";
		public const string ITEMRELPATH = "PnPRelativePath";
        public const string ITEMUNCPATH = "PnPUnc";
		public const string ITEMTITLE = "Title";
		public const string ITEMPROMPTTEMPLATE = "PnPPromptForTemplate";
		public const string ITEMTEMPABSPATH = "PnPTemplateFile";
		public const string ITEMTEMPRELPATH = "PnPTemplateFileRelative";
        public const string ITEMTEMPUNCPATH = "PnPTemplateFileUnc";
		/// <summary>
		/// ITEMTYPE and ITEMTYPECOL hold the same column name.
		/// </summary>
		public const string ITEMTYPE = "PnPType";
		public const string DWGTYPE = "DWG";
		public const string FOLDERTYPE = "FOLDER";
        public const string MISCTYPE = "MISC";
        public const string SPECTYPE = "SPEC";

        #endregion

        #region Members

        protected string m_name; 
		protected string m_folder;
		protected Project m_project;
		protected int m_id;
		protected string m_guid;
		/// <summary>
		/// Never assigned by the constructors, so it stays Guid.Empty until set through RowGuid.
		/// </summary>
		protected Guid m_rowguid;

        #endregion

        #region Properties 
       
        public string Folder {
            get { return m_folder; }
        }

        public Project OwnerProject  {
            get { return m_project; }
        }

        public int Id {
            get { return m_id; }
            internal set { m_id = value; }
        }

        public string Guid {
            get { return m_guid; }
            internal set { m_guid = value; }
        }

        public Guid RowGuid {
            get { return m_rowguid; }
            internal set { m_rowguid = value; }
        }

        #endregion

        public abstract string  Name { get; set; }
		public abstract PnPProjectItemType ItemType { get; }

		/// <summary>
		/// Both constructors start Id at -1 and Guid as an empty string; only the internal one
		/// attaches a project.
		/// </summary>
		public PnPProjectItem() {
			m_project = null;
			
			m_id = -1;
			m_guid = string.Empty;
		}
		internal PnPProjectItem(Project prj) {
			m_id = -1;
			m_guid = string.Empty;
			m_project = prj;
		}
		public abstract void UpdateRow(PnPRow row);

		/// <summary>
		/// Returns defval when the column holds DBNull or when reading the row throws, for example
		/// for an unknown column. Otherwise it returns the value converted with Convert.ToString.
		/// </summary>
		internal string GetString(PnPRow row, string propname, string defval) {
			try {
				object o = row[propname];
				if (o != DBNull.Value)	return 	Convert.ToString(o);
			}
			catch {
				// ignore
			}
			return	defval;
		}
	}
}
