/*
 * Tests PnPCommonMgdHelper helpers, brought in with using static: they check and repair export
 * file names, detect reserved device names, build nozzle tags, find the installed Excel version
 * from a given registry key, and read the localized message texts. Several expectations use
 * backslash separators and the registry, so they assume Windows.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.ProcessPower.Common;
using Microsoft.Win32;
using Xunit;
using static Autodesk.ProcessPower.Common.PnPCommonMgdHelper;

public class FileNameTests
{
    [Fact]
    public void ChecksNewExportFileName()
    {
        string dir = Tmp.Dir();
        string name = Path.Combine( dir, "report" );
        // The name is passed by ref and rewritten; a name without an extension gets .xlsx
        // appended.
        Assert.Equal( CheckFileResult.eOk, CheckFullFileName( ref name ) );
        Assert.Equal( dir + @"\report.xlsx", name );
    }

    [Fact]
    public void CheckFullFileNameQuietBranches()
    {
        // An empty name, a bare drive root and a path with a 220-character file name each return
        // eError.
        string empty = "", root = Path.GetPathRoot( Path.GetTempPath() ), tooLong = Path.Combine( Tmp.Dir(), new string( 'a', 220 ) );
        Assert.Equal( CheckFileResult.eError, CheckFullFileName( ref empty ) );
        Assert.Equal( CheckFileResult.eError, CheckFullFileName( ref root ) );
        Assert.Equal( CheckFileResult.eError, CheckFullFileName( ref tooLong ) );

        // A bare file name with no directory; the Guid keeps it from matching an existing file.
        string bare = "r" + Guid.NewGuid().ToString( "N" ) + ".XLSX";
        string expected = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ) + @"\" + bare;
        Assert.Equal( CheckFileResult.eOk, CheckFullFileName( ref bare ) );
        // The bare name is placed in My Documents, and its upper-case .XLSX is kept without adding
        // a second extension.
        Assert.Equal( expected, bare );
    }

    [Fact]
    public void ReservedNamesMatchWholeNameIgnoringCase()
    {
        // Device names match case-insensitively and only as the whole name: CON.txt is not
        // reserved, and neither is COM10.
        Assert.True( IsReservedNames( "con" ) );
        Assert.True( IsReservedNames( "Lpt9" ) );
        Assert.True( IsReservedNames( "clock$" ) );
        Assert.False( IsReservedNames( "CON.txt" ) );
        Assert.False( IsReservedNames( "COM10" ) );
    }

    [Fact]
    public void MakesNamesValidAndChecksFullNames()
    {
        string dir = Tmp.Dir();
        // Picks an invalid character that is not a separator, so it is removed instead of being
        // read as part of the path.
        char bad = Path.GetInvalidFileNameChars().First( c => c != Path.DirectorySeparatorChar && c != Path.AltDirectorySeparatorChar && c != Path.VolumeSeparatorChar );
        string name = Path.Combine( dir, "a" ) + bad + "b.xlsx";
        MakeFileNameValid( ref name );
        // The invalid character is removed, not replaced.
        Assert.Equal( Path.Combine( dir, "ab.xlsx" ), name );

        string longName = Path.Combine( dir, new string( 'n', 300 ) + ".xlsx" );
        MakeFileNameValid( ref longName );
        // A 300-character name is cut to 260 characters in all. The name ends in n.xlsx, so the
        // cut comes from the name before the extension.
        Assert.Equal( 260, longName.Length );
        Assert.EndsWith( "n.xlsx", longName );

        Assert.True( IsFullNameValid( Path.Combine( dir, "a.xlsx" ) ) );
        Assert.False( IsFullNameValid( "" ) );
        // Names longer than the limit are rejected, and so are names with square brackets.
        Assert.False( IsFullNameValid( Path.Combine( dir, new string( 'n', 261 ) ) ) );
        Assert.False( IsFullNameValid( Path.Combine( dir, "a[1].xlsx" ) ) );
    }

    [Fact]
    public void BuildsNozzleTag()
    {
        // The tag is the prefix, an underscore, then the number.
        Assert.Equal( "N1" + "_" + 42L, BuildNozzleTag( "N1", 42L ) );
    }

    [Fact]
    public void ReadsHighestExcelVersionFromRegistry()
    {
        string dir = Tmp.Dir();
        // An empty EXCEL.EXE in the folder is what the install-root entries point to.
        File.WriteAllText( Path.Combine( dir, "EXCEL.EXE" ), "" );
        // A unique key under HKCU keeps parallel runs apart; it is deleted after the call.
        string keyName = @"Software\PnPCommonTests" + Guid.NewGuid().ToString( "N" );
        decimal version;
        using ( RegistryKey office = Registry.CurrentUser.CreateSubKey( keyName ) )
        {
            // Version 16.0 has an install root and a ProductVersion entry, 9.0 points to a folder
            // that does not exist, and 17.0 has an install root but no ProductVersion entry.
            office.CreateSubKey( @"16.0\Excel\InstallRoot" ).SetValue( "Path", dir + Path.DirectorySeparatorChar );
            office.CreateSubKey( @"16.0\Common\ProductVersion" ).SetValue( "LastProduct", "16.0.4266" );
            office.CreateSubKey( @"9.0\Excel\InstallRoot" ).SetValue( "Path", dir + "missing" );
            office.CreateSubKey( @"17.0\Excel\InstallRoot" ).SetValue( "Path", dir + Path.DirectorySeparatorChar );
            version = ExcelProductVersion( office );
        }
        Registry.CurrentUser.DeleteSubKeyTree( keyName );
        // The expected value is 16.0, so neither 9.0 nor 17.0 is chosen. Parsing with the
        // invariant culture keeps the decimal point independent of the machine.
        Assert.Equal( decimal.Parse( "16.0", System.Globalization.CultureInfo.InvariantCulture ), version );
        // A null key gives -0.1.
        Assert.Equal( -0.1M, ExcelProductVersion( null ) );
    }

    [Fact]
    public void MessageTextsShipWithTheAssembly()
    {
        // Each of these resource keys must resolve to non-empty text.
        foreach ( string key in new[] { "IDS_ENTER_VALID_DIR", "IDS_ENTER_VALID_FILENAME", "IDS_EXPORT_ERROR", "IDS_EXPORT_REPORT_RESERVED",
            "IDS_KiloByte", "IDS_READ_ONLY", "IDS_REPLACE_FILE", "IDS_REPLACE_FILE_TITLE", "IS_READONLY", "UNSAVED_DATA" } )
            Assert.False( string.IsNullOrEmpty( PnPCommonMgdRes.ResourceManager.GetString( key ) ), key );
        // The reserved-name message puts the file name into its placeholder.
        Assert.Contains( "CON.xlsx", string.Format( PnPCommonMgdRes.IDS_EXPORT_REPORT_RESERVED, "CON.xlsx" ) );
    }
}
