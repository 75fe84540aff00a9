/*
 * Tests ExcelUtils and PnPCommonMgdHelper against workbooks built with ClosedXML, the rules for
 * making sheet names legal and unique, and the export of several sources into one workbook through
 * PnPExcelMultiSheetExportTarget. The export test then reads its own output back through
 * ExcelUtils.GetDataTable, so the writer and the reader are checked against each other.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.Common.Reports;
using ClosedXML.Excel;
using Xunit;

public class ExcelTests
{
    [Fact]
    public void ReadsWorkbookSheets()
    {
        // Pumps gets a header row and one data row with a numeric Size; Lines is left empty.
        string file = Path.Combine( Tmp.Dir(), "b.xlsx" );
        using ( var wb = new XLWorkbook() )
        {
            var ws = wb.AddWorksheet( "Pumps" );
            ws.Cell( 1, 1 ).Value = "Tag";
            ws.Cell( 1, 2 ).Value = "Size";
            ws.Cell( 2, 1 ).Value = "P-1";
            ws.Cell( 2, 2 ).Value = 2.5;
            wb.AddWorksheet( "Lines" );
            wb.SaveAs( file );
        }
        // Sheet names come back in workbook order.
        var sheets = ExcelUtils.GetSheets( file );
        Assert.Equal( new[] { "Pumps", "Lines" }, sheets );
        Assert.True( ExcelUtils.HasSheet( sheets, "Lines" ) );
        // HasSheet compares case-sensitively.
        Assert.False( ExcelUtils.HasSheet( sheets, "lines" ) );
        Assert.True( PnPCommonMgdHelper.ExcelContains( file, "Pumps" ) );
        // For a file that does not exist, ExcelContains returns false rather than throwing.
        Assert.False( PnPCommonMgdHelper.ExcelContains( file + ".none", "Pumps" ) );
        // The first row becomes the column names, and a numeric column is typed as double.
        DataTable dt = ExcelUtils.GetDataTable( file, "Pumps", "T" );
        Assert.Equal( typeof( double ), dt.Columns["Size"].DataType );
        Assert.Equal( new object[] { "P-1", 2.5 }, dt.Rows[0].ItemArray );
        // An empty sheet gives null, not an empty table.
        Assert.Null( ExcelUtils.GetDataTable( file, "Lines", "T" ) );
    }

    [Fact]
    public void NormalizesSheetNamesWithSuffixes()
    {
        // Only the key set is used as the list of taken names; the null values are never read.
        var taken = new Dictionary<string, ISheetDescription> { { "Pumps", null }, { "Pumps_1", null }, { "Pipe_Spec", null } }.Keys;
        // With Pumps and Pumps_1 taken, Pumps becomes Pumps_2 even though Pumps_0 is free.
        Assert.Equal( "Pumps_2", ExcelUtils.NormalizeSheetName( "Pumps", taken ) );
        // With only Pipe_Spec taken, it becomes Pipe_Spec_0. Any change to the suffix rule must
        // keep this case and the one above.
        Assert.Equal( "Pipe_Spec_0", ExcelUtils.NormalizeSheetName( "Pipe_Spec", taken ) );
        Assert.Equal( "Valves", ExcelUtils.NormalizeSheetName( "Valves", taken ) );
        // The characters : / ? [ ] are removed, not replaced.
        Assert.Equal( "abc", ExcelUtils.NormalizeSheetName( "a:b/c?[]" ) );
        // When nothing is left after removal, the name falls back to Sheet1.
        Assert.Equal( "Sheet1", ExcelUtils.NormalizeSheetName( "[*]" ) );
        string longName = new string( 'x', 40 );
        // A 40-character name is cut to MAXALLOWEDNAMELENGTH characters.
        Assert.Equal( longName.Substring( 0, ExcelUtils.MAXALLOWEDNAMELENGTH ), ExcelUtils.NormalizeSheetName( longName ) );
    }

    [Fact]
    public void ExportsSourcesToWorkbook()
    {
        string dir = Tmp.Dir();
        DataTable table = Tmp.Pumps( "Pumps" ), rows = Tmp.Pumps( "Rows" );
        List<string> cols = Tmp.Cols( table );
        // Two sources share the sheet name Pumps; only the first sets its DataTable property. The
        // third is a flag source with no columns and no data.
        var sources = new ArrayList
        {
            new Source( "Pumps", cols, table ) { DataTable = table },
            new Source( "Pumps", cols, rows ) { ReadOnlyCol = "Tag" },
            new Source( "Flag", null, null ) { IsFlag = true }
        };
        // The path ends in .dat, but the workbook is found at out.xlsx, so the target replaces the
        // extension.
        new PnPExportManager( new PnPMap(), new PnPExcelMultiSheetExportTarget( Path.Combine( dir, "out.dat" ) ), sources ).Export( true );

        string file = Path.Combine( dir, "out.xlsx" );
        using ( var wb = new XLWorkbook( file ) )
        {
            // Sources are written last to first; the table's sheet name gets a suffix against the taken one.
            Assert.Equal( new[] { "Flag", "Pumps", "Pumps_1" }, wb.Worksheets.Select( w => w.Name ) );
            // The flag source becomes a hidden sheet.
            Assert.Equal( XLWorksheetVisibility.Hidden, wb.Worksheet( "Flag" ).Visibility );
            var ws = wb.Worksheet( "Pumps" );
            // Row 1 holds the column names in bold, and the data of the source's table starts at
            // row 2.
            Assert.Equal( cols, ws.Row( 1 ).Cells( 1, cols.Count ).Select( c => c.GetString() ) );
            Assert.True( ws.Row( 1 ).Style.Font.Bold );
            for ( int i = 0; i < rows.Rows.Count; i++ )
                Assert.Equal( rows.Rows[i].ItemArray.Select( v => v.ToString() ), ws.Row( i + 2 ).Cells( 1, cols.Count ).Select( c => c.GetString() ) );
            // Because Tag is read-only, the sheet is protected. Tag data cells and header cells
            // stay locked; the other data cells are unlocked.
            Assert.True( ws.IsProtected );
            Assert.True( ws.Cell( 2, 1 ).Style.Protection.Locked );
            Assert.False( ws.Cell( 2, 2 ).Style.Protection.Locked );
            Assert.True( ws.Cell( 1, 2 ).Style.Protection.Locked );
        }
        // Pumps_1 holds the table set through the DataTable property. Reading it back restores the
        // same column names and typed values, including doubles.
        DataTable back = ExcelUtils.GetDataTable( file, "Pumps_1", "T" );
        Assert.Equal( cols, Tmp.Cols( back ) );
        for ( int i = 0; i < table.Rows.Count; i++ )
            Assert.Equal( table.Rows[i].ItemArray, back.Rows[i].ItemArray );
    }
}
