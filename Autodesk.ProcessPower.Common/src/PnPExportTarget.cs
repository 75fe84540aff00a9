namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Receives an export sheet by sheet: ActiveSheet, its columns, then each row's values.
    /// </summary>
    public interface PnPExportTarget
    {
        void Prepare( PnPMap map );
        string ActiveSheet { set; }
        void NewCol( string name, bool readOnly );
        void NewRow();
        void newValue( string value );
        void Final();
    }
}
