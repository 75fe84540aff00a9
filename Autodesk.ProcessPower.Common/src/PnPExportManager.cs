/*
 * Exports one or more PnPExportSource objects to an Excel workbook through ClosedXML, or to a CSV
 * multi-sheet target, choosing the path by the runtime type of the target. Each source is prepared
 * with the map, read, and then closed. The Excel path builds every sheet in an in-memory workbook
 * from either the source's DataTable or its string rows, then optionally decorates and protects
 * the sheet. It saves through a memory-stream clone. The CSV path streams rows through the target
 * and writes each header only when the first row arrives.
 */
using System;
using System.Collections;
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.ProcessPower.Common.Reports;

namespace Autodesk.ProcessPower.Common
{

	/// <summary>
	/// Summary description for PnPExportManager.
	/// </summary>
	public class PnPExportManager : PnPDataChangeManager
	{
        private PnPExportTarget m_target;
        /// <summary>
        /// Holds PnPExportSource entries. The Excel path skips any entry that is not a source,
        /// while the CSV foreach casts every entry.
        /// </summary>
        private ArrayList m_sources;
        private const string DataTableRowId = "__PnPDataTableRowId";

        public PnPExportManager(PnPMap map, PnPExportTarget target, PnPExportSource source) : base (map)
		{
			m_target = target;
			m_sources = new ArrayList();
			m_sources.Add(source);
        }

        public PnPExportManager( PnPMap map, PnPExportTarget target, System.Collections.ArrayList sources )
            : base( map )
        {
            m_target = target;
            // The caller's list is stored by reference, so later changes to it are seen by the
            // export.
            m_sources = sources;
        }

        /// <summary>
        /// Decorations are looked up by sheet name, and bProtectSheet applies only to Excel. For a
        /// target of any other type, only Prepare runs.
        /// </summary>
        public void Export( bool bWriteSheetsWithNoData, Dictionary<string, ISheetDescription> decorations = null, bool bProtectSheet = true )
        {
            m_target.Prepare( Map );
            PnPExcelMultiSheetExportTarget excelTarget = m_target as PnPExcelMultiSheetExportTarget;
            if ( excelTarget != null )
                ExportExcel( excelTarget, bWriteSheetsWithNoData, decorations, bProtectSheet );
            else if ( m_target is PnPCsvMultiSheetExportTarget )
                ExportCSV( bWriteSheetsWithNoData );
        }

        private void ExportExcel( PnPExcelMultiSheetExportTarget target, bool bWriteSheetsWithNoData, Dictionary<string, ISheetDescription> decorations = null, bool bProtectSheet = true )
        {
            if ( target == null )
                return;

            bool releaseMemory = false;

            using ( var wb = new XLWorkbook() )
            {
                // Sources run from last to first, and each new sheet is appended, so the
                // workbook's sheet order is the reverse of the list.
                for ( int index = m_sources.Count - 1; index >= 0; index-- )
                {
                    PnPExportSource source = m_sources[index] as PnPExportSource;
                    if ( source == null )
                        continue;

                    source.Prepare( Map );
                    ISheetDescription desc = null;
                    if ( decorations != null && decorations.ContainsKey( source.SheetName ) )
                        desc = decorations[source.SheetName];
                    ExportFromRowAndColumns( wb, source, bWriteSheetsWithNoData, desc, bProtectSheet );
                    source.Close();
                }

                string path = target.FilePath;
                if ( !String.IsNullOrEmpty( path ) )
                {
                    // ensure xlsx
                    path = Path.ChangeExtension( path, ".xlsx" );
                    SaveAs( wb, path );
                    releaseMemory = true;
                }
            }

            // Workaround to release lock files issues at the file path defined by PnPExcelMultiSheetExportTarget
            if ( releaseMemory )
            {
                System.GC.Collect();
            }
        }

        /// <summary>
        /// The workbook is written to memory, reopened with the Open XML SDK, and cloned to the
        /// file path. The clone is disposed first so the file is written and closed before the
        /// in-memory package is released.
        /// </summary>
        public virtual void SaveAs( IXLWorkbook wb, string filePath )
        {
            if ( wb == null || string.IsNullOrEmpty( filePath ) )
                return;

            using ( MemoryStream stream = new MemoryStream() )
            {
                // save to memory stream
                wb.SaveAs( stream, false, false );

                // save to requested path
                var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open( stream, true );
                DocumentFormat.OpenXml.Packaging.CloneableExtensions.Clone( document, filePath ).Dispose();
                document.Dispose();
            }

        }

        /// <summary>
        /// With no DataTable, the sheet is filled cell by cell from GetRows, starting at A1, with
        /// the property names inserted as the first row. A hidden flag sheet returns early, so it
        /// stays empty and is never protected. With a DataTable, ExportFromDataTable builds the
        /// sheet and may return null.
        /// </summary>
        public virtual void ExportFromRowAndColumns( IXLWorkbook wb, PnPExportSource source, bool bWriteSheetsWithNoData, ISheetDescription data, bool bProtectSheet = true )
        {
            if ( wb == null || source == null || String.IsNullOrEmpty( source.SheetName ) )
                return;

            DataTable dt = source.DataTable;
            IXLWorksheet worksheet = null;
            var properties = source.GetPropertyNames();
            int headerRow = 1;

            if ( dt == null )
            {
                worksheet = wb.AddWorksheet( source.SheetName );
                if ( source.IsFlag && worksheet != null )
                {
                    worksheet.Visibility = XLWorksheetVisibility.Hidden;
                    return;
                }

                List<List<string>> rows = source.GetRows();

                if ( rows == null )
                    rows = new List<List<string>>();

                if ( rows.Count > 0 )
                {
                    // The header goes into the list from GetRows only when there are data rows. An
                    // empty source gets a header alone when bWriteSheetsWithNoData is set.
                    if ( properties != null && properties.Count > 0 )
                        rows.Insert( 0, properties );

                    int rowNumber = 1;

                    rows.ForEach( r =>
                    {
                        //Number of columns is in the first row
                        int colNumber = 1;
                        r.ForEach( v =>
                        {
                            worksheet.Row( rowNumber ).Cell( colNumber ).Value = v;
                            colNumber++;
                        } );
                        rowNumber++;

                    } );
                }
                else if ( properties != null && properties.Count > 0 && bWriteSheetsWithNoData )
                {
                    int colNumber = 1;
                    properties.ForEach( c =>
                    {
                        worksheet.Row( 1 ).Cell( colNumber ).Value = c;
                        colNumber++;
                    } );
                }

                // Once a description is given, the header is taken to be row 2 for bolding and
                // locking; the base DecorateSheet adds nothing.
                if ( data != null )
                {
                    DecorateSheet( worksheet, data );
                    headerRow = 2;
                }

                worksheet.Row( headerRow ).Style.Font.Bold = true;
            }
            else
            {
                worksheet = ExportFromDataTable( wb, dt, bWriteSheetsWithNoData, data );
                if ( data != null && worksheet != null )
                {
                    DecorateSheet( worksheet, data );
                    headerRow = 2;
                }
            }

            if ( bProtectSheet && worksheet != null )
            {
                // The sheet is protected with no password, but inserting or deleting rows, adding
                // hyperlinks and formatting cells stay allowed.
                worksheet.Protect( XLProtectionAlgorithm.Algorithm.SimpleHash )
                   .AllowElement( XLSheetProtectionElements.InsertRows )
                   .AllowElement( XLSheetProtectionElements.InsertHyperlinks )
                   .AllowElement( XLSheetProtectionElements.DeleteRows )
                   .AllowElement( XLSheetProtectionElements.FormatCells );

                // Column n is paired with the nth property name. For properties [Tag, Size] with
                // only Size editable, column 2 is unlocked. The header row is then locked again so
                // its cells stay protected in editable columns.
                if ( properties != null )
                {
                    int colNumber = 1;
                    properties.ForEach( c =>
                    {
                        if ( !source.IsReadOnly( c ) )
                        {
                            worksheet.Column( colNumber ).Style.Protection.Locked = false;
                        }
                        colNumber++;
                    } );

                    worksheet.Row( headerRow ).Style.Protection.Locked = true;
                }
            }
        }

        /// <summary>
        /// Existing sheet names are passed in so the sanitized table name does not clash with them.
        /// A table with no columns sanitizes to null, and the resulting exception is swallowed, so
        /// no sheet is added and null is returned. An empty table becomes a header-only table when
        /// bWriteSheetsWithNoData is set, and otherwise a blank sheet named after it.
        /// </summary>
        private IXLWorksheet ExportFromDataTable( IXLWorkbook wb, DataTable dt, bool bWriteSheetsWithNoData, ISheetDescription data )
        {
            if ( wb == null || dt == null )
                return null;

            IXLWorksheet worksheet = null;
            var existingNames = wb.Worksheets?.Select( ws => ws.Name ).ToList();
            var table = SanitizeTable( dt, existingNames );

            try
            {
                if ( table.Rows == null || table.Rows.Count == 0 )
                {
                    if ( bWriteSheetsWithNoData )
                        worksheet = wb.Worksheets.Add( table );
                    else
                        worksheet = wb.Worksheets.Add( table.TableName );
                }
                else
                    worksheet = wb.Worksheets.Add( table );
            }
            catch
            {
                // ignored
            }

            return worksheet;
        }

        public virtual void DecorateSheet( IXLWorksheet ws, ISheetDescription data )
        {
        }

        /// <summary>
        /// Changes the caller's DataTable in place by dropping the internal row-id column and
        /// renaming the table to a valid sheet name not already taken.
        /// </summary>
        private DataTable SanitizeTable( DataTable tb, List<string> existingSheetNames )
        {
            if ( tb == null || tb.Columns == null || tb.Columns.Count <= 0 )
                return null;

            if ( tb.Columns.Contains( DataTableRowId ) )
            {
                DataColumn col = tb.Columns[DataTableRowId];
                // The column must leave the primary key first, because DataColumnCollection.Remove
                // throws for a column that is part of the key.
                if ( tb.PrimaryKey != null && tb.PrimaryKey.Contains( col ) )
                    tb.PrimaryKey = tb.PrimaryKey.Where( k => k != col )?.ToArray();

                tb.Columns.Remove( DataTableRowId );
            }

            Dictionary<string, ISheetDescription> takenNames = new Dictionary<string, ISheetDescription>();
            existingSheetNames?.ForEach( s => takenNames.Add( s, null ) );

            tb.TableName = ExcelUtils.NormalizeSheetName( tb.TableName, takenNames?.Keys );

            return tb;
        }

        /// <summary>
        /// Each source writes its values in property-name order under the sheet set by WriteHeader.
        /// Final runs once after all sources are done.
        /// </summary>
        private void ExportCSV( bool bWriteSheetsWithNoData )
        {
            m_target.Prepare( Map );
            foreach ( PnPExportSource source in m_sources )
            {
                bool newSheet = false;
                source.Prepare( Map );
                List<string> properties = source.GetPropertyNames();
                // The header is written only when the first row arrives, so an empty source leaves
                // no sheet unless bWriteSheetsWithNoData is set.
                while ( source.Next() )
                {
                    if ( !newSheet )
                    {
                        WriteHeader( source );
                        newSheet = true;
                    }

                    m_target.NewRow();
                    foreach ( string property in properties )
                        m_target.newValue( source[property] );
                }

                if ( !newSheet && bWriteSheetsWithNoData )
                    WriteHeader( source );

                source.Close();
            }

            m_target.Final();
        }

        /// <summary>
        /// Switches the target's active sheet to this source, then declares one column per property
        /// with its read-only flag.
        /// </summary>
        private void WriteHeader( PnPExportSource source )
        {
            List<string> properties = source.GetPropertyNames();
            m_target.ActiveSheet = source.SheetName;
            foreach ( string property in properties )
            {
                bool readOnly = source.IsReadOnly( property );
                m_target.NewCol( property, readOnly );
            }
        }
    }
}
