namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Names the workbook file. PnPExportManager writes the workbook itself, so the sheet and cell
    /// calls do nothing here.
    /// </summary>
    public class PnPExcelMultiSheetExportTarget : PnPExportTarget
    {
        public PnPExcelMultiSheetExportTarget( string filePath )
        {
            FilePath = filePath;
        }

        public string FilePath { get; set; }

        public void Prepare( PnPMap map ) { }
        public string ActiveSheet { set { } }
        public void NewCol( string name, bool readOnly ) { }
        public void NewRow() { }
        public void newValue( string value ) { }
        public void Final() { }
    }
}
