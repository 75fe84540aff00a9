/*
 * Round-trips delimited text through CsvFileWriter and CsvReader, and through PnPExportManager
 * with a CSV multi-sheet target. A writer is built from a path and a flag, then opened, written
 * row by row and closed. A reader is opened, stepped record by record with Next, read by field
 * name or position, and closed. The first line a reader sees becomes its field names.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.ProcessPower.Common;
using Xunit;

public class DelimitedTests
{
    /// <summary>
    /// The writer methods take a StringCollection, so this wraps the test values into one.
    /// </summary>
    static StringCollection Strings( params string[] values )
    {
        var c = new StringCollection();
        c.AddRange( values );
        return c;
    }

    [Fact]
    public void WritesDelimitedFile()
    {
        string file = Path.Combine( Tmp.Dir(), "a.csv" );
        var w = new CsvFileWriter( file, false );
        w.Open();
        // WriteProperties quotes a field that holds a comma or a quote and doubles each inner
        // quote, giving a,"b,c","d""e".
        w.WriteProperties( Strings( "a", "b,c", "d\"e" ) );
        // WritePropertiesAsIs joins the values with commas and adds no quotes, so "x,y" becomes
        // two fields in the file.
        w.WritePropertiesAsIs( Strings( "x,y", "z" ) );
        w.Close();
        // Read back with Encoding.Default, which is what the writer uses when its flag is false.
        Assert.Equal( new[] { "a,\"b,c\",\"d\"\"e\"", "x,y,z" }, File.ReadAllLines( file, Encoding.Default ) );
    }

    [Fact]
    public void ReadsHeaderAndQuotedFields()
    {
        // The header has an empty third name. Row 1 has a quoted field with a comma, doubled
        // quotes and two spaces after the closing quote, and only three fields. Row 2 has an empty
        // quoted field.
        var r = new CsvReader( Tmp.File( "r.csv", "Tag,Desc,,Note\nP1,\"big, \"\"hot\"\"\"  ,x\nP2,\"\",y,z\n" ), false );
        r.Open();
        Assert.Equal( new[] { "Tag", "Desc", "", "Note" }, r.FieldNames.Cast<string>() );
        Assert.True( r.Next() );
        // Name lookup ignores case ("desc" finds "Desc"). The outer quotes are stripped, ""
        // collapses to one quote, and spaces after the closing quote are dropped.
        Assert.Equal( "big, \"hot\"", r["desc"] );
        // A field that opens and closes its quote on one line reports EndWith; an unquoted field
        // reports NA.
        Assert.Equal( QuotaStatus.EndWith, r.GetStatus( 1 ) );
        Assert.Equal( QuotaStatus.NA, r.GetStatus( 0 ) );
        Assert.Equal( "x", r[2] );
        // Row 1 has no fourth field, so "Note" reads as an empty string instead of failing.
        Assert.Equal( string.Empty, r["Note"] );
        // An empty header name is not reported as a field, even though it takes a column.
        Assert.False( r.HasField( "" ) );
        Assert.True( r.Next() );
        Assert.Equal( new[] { "P2", "", "y", "z" }, Enumerable.Range( 0, r.Count ).Select( i => r[i] ) );
        Assert.False( r.Next() );
        r.Close();
    }

    [Fact]
    public void QuotedFieldContinuesOnNextLine()
    {
        // The quoted Note value holds a line break.
        var r = new CsvReader( Tmp.File( "m.csv", "Tag,Note\nP1,\"first\nsecond\",z\n" ), false );
        r.Open();
        // The reader does not join lines: this record ends at the break, and its open field
        // reports BeginWith.
        r.Next();
        Assert.Equal( "first", r[1] );
        Assert.Equal( QuotaStatus.BeginWith, r.GetStatus( 1 ) );
        // The rest of the quoted value arrives as field 0 of the next record, marked EndWith, so
        // the caller must stitch the two parts together.
        r.Next();
        Assert.Equal( "second", r[0] );
        Assert.Equal( QuotaStatus.EndWith, r.GetStatus( 0 ) );
        Assert.Equal( "z", r[1] );
        r.Close();
    }

    [Fact]
    public void UnicodeFilesQuoteTabsAndReadBack()
    {
        string file = Path.Combine( Tmp.Dir(), "u.txt" );
        string[] values = { "a\tb", "say \"hi\"", "\u00fc,x" };
        var w = new CsvFileWriter( file, true );
        // With the flag set to true, a comma alone does not make PrepareString add quotes, unlike
        // the quoting seen in WritesDelimitedFile.
        Assert.Equal( "a,b", w.PrepareString( "a,b" ) );
        w.Open();
        // A header row goes first because the reader takes the first line as field names; the data
        // row is then the first Next.
        w.WriteProperties( Strings( "H1", "H2", "H3" ) );
        w.WriteProperties( Strings( values ) );
        w.Close();
        var r = new CsvReader( file, true );
        r.Open();
        r.Next();
        // The tab, the inner quotes and the non-ASCII letter with a comma all come back unchanged.
        Assert.Equal( values, Enumerable.Range( 0, r.Count ).Select( i => r[i] ) );
        r.Close();
    }

    [Fact]
    public void ExportsSourcesToDelimitedFiles()
    {
        // The csv subdirectory is not created here; the export must write Pumps.csv and Empty.csv
        // into it.
        string dir = Path.Combine( Tmp.Dir(), "csv" );
        DataTable pumps = Tmp.Pumps( "Pumps" ), empty = Tmp.Pumps( "Empty" );
        // The columns stay but the rows go, to check that a source with no rows still yields a
        // header line.
        empty.Rows.Clear();
        var sources = new ArrayList { new Source( "Pumps", Tmp.Cols( pumps ), pumps ), new Source( "Empty", Tmp.Cols( empty ), empty ) };
        new PnPExportManager( new PnPMap(), new PnPCsvMultiSheetExportTarget( dir, false ), sources ).Export( true );

        var r = new CsvReader( Path.Combine( dir, "Pumps.csv" ), false );
        r.Open();
        Assert.Equal( Tmp.Cols( pumps ), r.FieldNames.Cast<string>() );
        foreach ( DataRow row in pumps.Rows )
        {
            Assert.True( r.Next() );
            Assert.Equal( row.ItemArray.Select( v => v.ToString() ), Tmp.Cols( pumps ).Select( c => r[c] ) );
        }
        Assert.False( r.Next() );
        r.Close();
        // Empty.csv holds only the header; TrimEnd removes the trailing line break before
        // comparing.
        Assert.Equal( string.Join( ",", Tmp.Cols( empty ) ), File.ReadAllText( Path.Combine( dir, "Empty.csv" ), Encoding.Default ).TrimEnd() );
    }
}
