namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Result of the drawing membership checks of PnPProjectUtils.
    /// </summary>
    public enum DwgProject
    {
        eOk,
        eDwgNotInProject,
        eDwgNotSaved,
        eDwgGUIDMatch,
        eDwgInOtherProject,
        eNoDocument,
        eDwgNoMatch
    }
}
