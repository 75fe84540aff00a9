namespace Autodesk.ProcessPower.Common.Reports
{
    /// <summary>
    /// Describes how an exported sheet is decorated (see PnPExportManager.DecorateSheet).
    /// </summary>
    public interface ISheetDescription
    {
    }
}
