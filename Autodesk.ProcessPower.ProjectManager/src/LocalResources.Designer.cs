namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute( "System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0" )]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LocalResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal LocalResources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ( resourceMan == null )
                    resourceMan = new global::System.Resources.ResourceManager( "Autodesk.ProcessPower.ProjectManager.LocalResources", typeof( LocalResources ).Assembly );
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string IDS_ERR_DWG_CANNOT_REMOVE => ResourceManager.GetString( "IDS_ERR_DWG_CANNOT_REMOVE", Culture );
        internal static string IDS_ERR_FILE_NOT_FOUND => ResourceManager.GetString( "IDS_ERR_FILE_NOT_FOUND", Culture );
        internal static string IDS_PROJECT_MERGE_ACQRULE => ResourceManager.GetString( "IDS_PROJECT_MERGE_ACQRULE", Culture );
        internal static string IDS_PROJECT_MERGE_ACQTRIGGER => ResourceManager.GetString( "IDS_PROJECT_MERGE_ACQTRIGGER", Culture );
        internal static string IDS_PROJECT_MERGE_ADD => ResourceManager.GetString( "IDS_PROJECT_MERGE_ADD", Culture );
        internal static string IDS_PROJECT_MERGE_ADD_ATTRIBUTE => ResourceManager.GetString( "IDS_PROJECT_MERGE_ADD_ATTRIBUTE", Culture );
        internal static string IDS_PROJECT_MERGE_ANNOTATIONSTYLE => ResourceManager.GetString( "IDS_PROJECT_MERGE_ANNOTATIONSTYLE", Culture );
        internal static string IDS_PROJECT_MERGE_ATTRIBUTE => ResourceManager.GetString( "IDS_PROJECT_MERGE_ATTRIBUTE", Culture );
        internal static string IDS_PROJECT_MERGE_AUTOGEN => ResourceManager.GetString( "IDS_PROJECT_MERGE_AUTOGEN", Culture );
        internal static string IDS_PROJECT_MERGE_BLOCK => ResourceManager.GetString( "IDS_PROJECT_MERGE_BLOCK", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_AUTOGEN => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_AUTOGEN", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_DRAWINGCATEGORIES => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_DRAWINGCATEGORIES", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_FILEFORMATS => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_FILEFORMATS", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_IMPORTEXPORT => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_IMPORTEXPORT", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_PICKLISTS => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_PICKLISTS", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_PROJECTCATEGORIES => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_PROJECTCATEGORIES", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_PROJECTVARIABLES => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_PROJECTVARIABLES", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_TABLES => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_TABLES", Culture );
        internal static string IDS_PROJECT_MERGE_CATEGORY_TAGFORMATS => ResourceManager.GetString( "IDS_PROJECT_MERGE_CATEGORY_TAGFORMATS", Culture );
        internal static string IDS_PROJECT_MERGE_CLASS => ResourceManager.GetString( "IDS_PROJECT_MERGE_CLASS", Culture );
        internal static string IDS_PROJECT_MERGE_COLOR => ResourceManager.GetString( "IDS_PROJECT_MERGE_COLOR", Culture );
        internal static string IDS_PROJECT_MERGE_COLORSTYLE => ResourceManager.GetString( "IDS_PROJECT_MERGE_COLORSTYLE", Culture );
        internal static string IDS_PROJECT_MERGE_COLUMN => ResourceManager.GetString( "IDS_PROJECT_MERGE_COLUMN", Culture );
        internal static string IDS_PROJECT_MERGE_COLUMN_ERROR => ResourceManager.GetString( "IDS_PROJECT_MERGE_COLUMN_ERROR", Culture );
        internal static string IDS_PROJECT_MERGE_COLUMN_TYPE_ERROR => ResourceManager.GetString( "IDS_PROJECT_MERGE_COLUMN_TYPE_ERROR", Culture );
        internal static string IDS_PROJECT_MERGE_CONNECTOR => ResourceManager.GetString( "IDS_PROJECT_MERGE_CONNECTOR", Culture );
        internal static string IDS_PROJECT_MERGE_DATAVIEW => ResourceManager.GetString( "IDS_PROJECT_MERGE_DATAVIEW", Culture );
        internal static string IDS_PROJECT_MERGE_DATAVIEW_LEVEL => ResourceManager.GetString( "IDS_PROJECT_MERGE_DATAVIEW_LEVEL", Culture );
        internal static string IDS_PROJECT_MERGE_DRAWINGCATEGORY => ResourceManager.GetString( "IDS_PROJECT_MERGE_DRAWINGCATEGORY", Culture );
        internal static string IDS_PROJECT_MERGE_EQUIPMENT => ResourceManager.GetString( "IDS_PROJECT_MERGE_EQUIPMENT", Culture );
        internal static string IDS_PROJECT_MERGE_FAILED => ResourceManager.GetString( "IDS_PROJECT_MERGE_FAILED", Culture );
        internal static string IDS_PROJECT_MERGE_NOT_MERGED => ResourceManager.GetString( "IDS_PROJECT_MERGE_NOT_MERGED", Culture );
        internal static string IDS_PROJECT_MERGE_FILEFORMAT => ResourceManager.GetString( "IDS_PROJECT_MERGE_FILEFORMAT", Culture );
        internal static string IDS_PROJECT_MERGE_GRAPHICALSTYLE => ResourceManager.GetString( "IDS_PROJECT_MERGE_GRAPHICALSTYLE", Culture );
        internal static string IDS_PROJECT_MERGE_IMPORTEXPORT => ResourceManager.GetString( "IDS_PROJECT_MERGE_IMPORTEXPORT", Culture );
        internal static string IDS_PROJECT_MERGE_PAINTERSTYLE => ResourceManager.GetString( "IDS_PROJECT_MERGE_PAINTERSTYLE", Culture );
        internal static string IDS_PROJECT_MERGE_PICKLIST => ResourceManager.GetString( "IDS_PROJECT_MERGE_PICKLIST", Culture );
        internal static string IDS_PROJECT_MERGE_PICKLIST_ITEM => ResourceManager.GetString( "IDS_PROJECT_MERGE_PICKLIST_ITEM", Culture );
        internal static string IDS_PROJECT_MERGE_PROJECTCATEGORY => ResourceManager.GetString( "IDS_PROJECT_MERGE_PROJECTCATEGORY", Culture );
        internal static string IDS_PROJECT_MERGE_PROJECTVARIABLE => ResourceManager.GetString( "IDS_PROJECT_MERGE_PROJECTVARIABLE", Culture );
        internal static string IDS_PROJECT_MERGE_REMOVE => ResourceManager.GetString( "IDS_PROJECT_MERGE_REMOVE", Culture );
        internal static string IDS_PROJECT_MERGE_REPORT => ResourceManager.GetString( "IDS_PROJECT_MERGE_REPORT", Culture );
        internal static string IDS_PROJECT_MERGE_SETTING => ResourceManager.GetString( "IDS_PROJECT_MERGE_SETTING", Culture );
        internal static string IDS_PROJECT_MERGE_SPEC => ResourceManager.GetString( "IDS_PROJECT_MERGE_SPEC", Culture );
        internal static string IDS_PROJECT_MERGE_TABLE_ERROR => ResourceManager.GetString( "IDS_PROJECT_MERGE_TABLE_ERROR", Culture );
        internal static string IDS_PROJECT_MERGE_TAGFORMAT => ResourceManager.GetString( "IDS_PROJECT_MERGE_TAGFORMAT", Culture );
        internal static string IDS_PROJECT_MERGE_TAGFORMAT_ERROR => ResourceManager.GetString( "IDS_PROJECT_MERGE_TAGFORMAT_ERROR", Culture );
        internal static string IDS_PROJECT_MERGE_UPDATE => ResourceManager.GetString( "IDS_PROJECT_MERGE_UPDATE", Culture );
        internal static string IDS_PROJECT_MERGE_UPDATE_ATTRIBUTE => ResourceManager.GetString( "IDS_PROJECT_MERGE_UPDATE_ATTRIBUTE", Culture );
        internal static string IDS_PROJECT_MERGE_UPDATE_COLUMN => ResourceManager.GetString( "IDS_PROJECT_MERGE_UPDATE_COLUMN", Culture );
    }
}
