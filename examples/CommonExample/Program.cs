/*
 * A console walk-through of the common library's file, export and crypto helpers. Table builds
 * DataTables from literal rows, ListSource wraps a table as an export source, and Strings turns
 * literals into the StringCollection rows that CsvFileWriter takes. PrintCsv reads any delimited
 * file back through CsvReader and prints it. Main runs the steps in order: write and read one
 * file, export the same two tables to a workbook and then to a folder of delimited files, read
 * both back, and finish with the AES and hash calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Autodesk.ProcessPower.Common;

/// <summary>
/// Uses the common library as a caller would: a delimited file written and read back, two sources exported
/// to a workbook and to delimited files, the workbook read back, a text encrypted and decrypted.
/// </summary>
class Program
{
    /// <summary>
    /// Column names come from dt in its column order, and the rows come from dt. Only the DataTable
    /// property differs between the two calls: it is set to the table for Pumps and to null for
    /// Lines.
    /// </summary>
    static PnPExcelSheetExportSource ListSource( string sheet, DataTable dt, DataTable sheetTable ) =>
        new PnPExcelSheetExportSource( sheet, dt.Columns.Cast<DataColumn>().Select( c => c.ColumnName ).ToList(), dt ) { DataTable = sheetTable };

    /// <summary>
    /// Each call yields one row's fields in the order given, which is then passed to
    /// WriteProperties.
    /// </summary>
    static StringCollection Strings( params string[] values )
    {
        var c = new StringCollection();
        c.AddRange( values );
        return c;
    }

    /// <summary>
    /// Each column's type comes from the first row's value at the same position. "Size" becomes a
    /// double column because the first row holds 2.5. At least one row is needed, since rows[0] is
    /// read for every column.
    /// </summary>
    static DataTable Table( string name, string[] cols, params object[][] rows )
    {
        var t = new DataTable( name );
        foreach ( string col in cols )
            t.Columns.Add( col, rows[0][Array.IndexOf( cols, col )].GetType() );
        foreach ( object[] row in rows )
            t.Rows.Add( row );
        return t;
    }

    static void PrintCsv( string file )
    {
        // Open must come before FieldNames is read. FieldNames then holds the header names, and
        // each row's values are looked up by name.
        var reader = new CsvReader( file, false );
        reader.Open();
        Console.WriteLine( "{0}: {1}", Path.GetFileName( file ), string.Join( " | ", reader.FieldNames.Cast<string>() ) );
        while ( reader.Next() )
            Console.WriteLine( "  " + string.Join( " | ", reader.FieldNames.Cast<string>().Select( f => reader[f] ) ) );
        reader.Close();
    }

    static int Main( string[] args )
    {
        // All three paths are needed, and a shorter command line exits with code 1.
        if ( args.Length < 3 )
        {
            Console.Error.WriteLine( "usage: CommonExample <file.csv> <workbook.xlsx> <csv-folder>" );
            return 1;
        }

        // Only the parents of the first two paths are created. GetFullPath makes a bare file name
        // resolve under the current directory, so GetDirectoryName never comes back empty. The
        // third argument, the folder, is not created here.
        foreach ( string file in args.Take( 2 ) )
            Directory.CreateDirectory( Path.GetDirectoryName( Path.GetFullPath( file ) ) );

        var writer = new CsvFileWriter( args[0], false );
        writer.Open();
        writer.WriteProperties( Strings( "Tag", "Service" ) );
        // This field holds both a comma and double quotes, so the read-back shows whether it comes
        // back as one field.
        writer.WriteProperties( Strings( "P-101", "Water, \"hot\"" ) );
        writer.WriteProperties( Strings( "P-102", "Oil" ) );
        // Close comes before PrintCsv opens the same file.
        writer.Close();
        PrintCsv( args[0] );

        DataTable pumps = Table( "Pumps", new[] { "Tag", "Size", "Service" },
            new object[] { "P-101", 2.5, "Water, \"hot\"" }, new object[] { "P-102", 4.0, "Oil" } );
        DataTable lines = Table( "Lines", new[] { "Number", "Spec" },
            new object[] { "L-1", "CS150" }, new object[] { "L-2", "SS300" } );
        // Sources are used up by an export, so each export gets its own: the DataTable sheet and the row list sheet.
        Func<ArrayList> sources = () => new ArrayList { ListSource( "Pumps", pumps, pumps ), ListSource( "Lines", lines, null ) };

        // The first set of sources is used here. A fresh set is built for the later export, as the
        // comment above explains.
        new PnPExportManager( new PnPMap(), new PnPExcelMultiSheetExportTarget( args[1] ), sources() ).Export( true );
        // The workbook is read back from args[1] with its extension forced to .xlsx. For example,
        // out/book.xls becomes out/book.xlsx.
        string workbook = Path.ChangeExtension( args[1], ".xlsx" );
        foreach ( string sheet in ExcelUtils.GetSheets( workbook ) )
        {
            Console.WriteLine( "{0} sheet {1}:", Path.GetFileName( workbook ), sheet );
            DataTable table = ExcelUtils.GetDataTable( workbook, sheet, "T" );
            Console.WriteLine( "  " + string.Join( " | ", table.Columns.Cast<DataColumn>().Select( c => c.ColumnName ) ) );
            foreach ( DataRow row in table.Rows )
                Console.WriteLine( "  " + string.Join( " | ", row.ItemArray ) );
        }

        new PnPExportManager( new PnPMap(), new PnPCsvMultiSheetExportTarget( args[2], false ), sources() ).Export( true );
        // Sorting the paths keeps the printed order the same from run to run.
        foreach ( string file in Directory.GetFiles( args[2], "*.csv" ).OrderBy( f => f ) )
            PrintCsv( file );

        // Aes.Create makes a new random key and IV, so the hex text changes on every run.
        // Decryption only round-trips because it uses the same key and IV, and the using block
        // disposes of the Aes object.
        using ( Aes aes = Aes.Create() )
        {
            string hex = Encryption.EncryptStringToString( "Project P-100 secret", aes.Key, aes.IV );
            Console.WriteLine( "encrypted: " + hex );
            Console.WriteLine( "decrypted: " + Encryption.DecryptStringFromString( hex, aes.Key, aes.IV ) );
        }
        // Unlike the lines above, this call takes no key, just the input text.
        Console.WriteLine( "MD5 Guid of \"abc\": " + Encryption.ComputeHashGuid( "abc" ) );
        return 0;
    }
}
