/*
 * Shared test fixtures: unique temp folders, files written in Encoding.Default, a two-row pump
 * table whose Service values hold a comma and quotes to exercise quoting, the list of a table's
 * column names, and an export source that marks one chosen column read-only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.ProcessPower.Common;

static class Tmp
{
    public static string Dir()
    {
        // Each call makes a new folder under the temp path; nothing here deletes it.
        string dir = Path.Combine( Path.GetTempPath(), "ppc" + Guid.NewGuid().ToString( "N" ) );
        Directory.CreateDirectory( dir );
        return dir;
    }

    public static string File( string name, string text )
    {
        string file = Path.Combine( Dir(), name );
        System.IO.File.WriteAllText( file, text, Encoding.Default );
        return file;
    }

    public static DataTable Pumps( string name )
    {
        var t = new DataTable( name );
        t.Columns.Add( "Tag" );
        t.Columns.Add( "Size", typeof( double ) );
        t.Columns.Add( "Service" );
        t.Rows.Add( "P-1", 2.5, "Water, hot" );
        t.Rows.Add( "P-2", 4.0, "Oil \"crude\"" );
        return t;
    }

    public static List<string> Cols( DataTable t ) => t.Columns.Cast<DataColumn>().Select( c => c.ColumnName ).ToList();
}

class Source : PnPExcelSheetExportSource
{
    public string ReadOnlyCol;

    /// <summary>
    /// The sheet name, property list and table go straight to the base export source.
    /// </summary>
    public Source( string sheet, List<string> props, DataTable dt ) : base( sheet, props, dt ) { }

    /// <summary>
    /// Only the column named by ReadOnlyCol is read-only; while it is null, no named column
    /// matches.
    /// </summary>
    public override bool IsReadOnly( string colname ) => colname == ReadOnlyCol;
}
