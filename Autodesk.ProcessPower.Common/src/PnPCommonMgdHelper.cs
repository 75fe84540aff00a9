/*
 * Static helpers for choosing and checking an export file, plus small tag and sheet utilities.
 * CheckFullFileName is the main path: it turns a user-entered name into a full .xlsx path and
 * rejects reserved device names through IsReservedNames. When the file already exists, it checks
 * that the file can be opened for writing and asks, through ShowReplacingDlg, whether to replace
 * it or use a numbered name. MakeFileNameValid and IsFullNameValid are separate checks on a path
 * string. OfficeProductVersion reads the local machine registry, trying the native Office key and
 * then the Wow6432Node one, and ExcelProductVersion searches each key; no state is kept between
 * calls.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.ProcessPower.Common
{
    public class PnPCommonMgdHelper
    {
        /// <summary>
        /// Result of CheckFullFileName: eError covers every rejection, and eCancel is returned only
        /// when the replace prompt is cancelled.
        /// </summary>
        public enum CheckFileResult
        {
            eOk = 10001,
            eError = 10002,
            eCancel = 10003
        }

        /// <summary>
        /// ShowReplacingDlg returns these as int values and only ever yields eReplace, eKeep or
        /// eCancel.
        /// </summary>
        public enum ReplacingDialogReturnValue
        {
            eReplace = 1001,
            eNotReplace = 1002,
            eKeep = 1003,
            eCancel = 2
        }

        /// <summary>
        /// Compares the whole string, ignoring case, with Windows device names and "Error". Nothing
        /// is trimmed or stripped here, so "con" is reserved but "CON.xlsx" is not; callers must
        /// pass the name without its extension.
        /// </summary>
        public static bool IsReservedNames( string fileName )
        {
            return (
                string.Compare( fileName, "Error", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "CLOCK$", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "AUX", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "CON", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "NUL", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "PRN", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM1", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM2", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM3", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM4", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM5", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM6", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM7", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM8", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "COM9", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT1", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT2", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT3", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT4", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT5", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT6", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT7", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT8", StringComparison.OrdinalIgnoreCase ) == 0 ||
                string.Compare( fileName, "LPT9", StringComparison.OrdinalIgnoreCase ) == 0
            );
        }

        // Substitute invalid characters from a file name with an '_' characters
        public static void MakeFileNameValid( ref string strFullPath )
        {
            // Invalid file-name characters are deleted and the directory part is kept as given,
            // e.g. "C:\out\a?b.xlsx" becomes "C:\out\ab.xlsx".
            string strPath = String.Empty;
            string strFileName = String.Empty;

            // The split is at the last primary separator. The alternate separator is searched only
            // if no primary one is found, and the first volume separator only if neither is found.
            int iIndex = -1;

            // extract directory and file names
            if ( iIndex == -1 )
                iIndex = strFullPath.LastIndexOf( Path.DirectorySeparatorChar );
            if ( iIndex == -1 )
                iIndex = strFullPath.LastIndexOf( Path.AltDirectorySeparatorChar );
            if ( iIndex == -1 )
                iIndex = strFullPath.IndexOf( Path.VolumeSeparatorChar );
            if ( iIndex >= 0 )
            {
                // The separator stays with the directory part, so Path.Combine can rejoin the two
                // parts. With no separator the whole string is the file name and Combine returns
                // just that name.
                strPath = strFullPath.Substring( 0, iIndex + 1 );
                strFileName = strFullPath.Substring( iIndex + 1 );
            }
            else
            {
                strPath = String.Empty;
                strFileName = strFullPath;
            }

            // Each pass finds and deletes one invalid character, and the loop repeats until none
            // is left; a name made only of invalid characters ends up empty.
            while ( ( iIndex = strFileName.IndexOfAny( Path.GetInvalidFileNameChars() ) ) >= 0 )
                strFileName = strFileName.Remove( iIndex, 1 );

            strFullPath = Path.Combine( strPath, strFileName );
            // Shortens the name one character at a time until the full path fits in 260
            // characters. It removes the character just before the last five, so a ".xlsx" name
            // loses the last stem character and keeps ".xlsx". This assumes the name keeps at
            // least six characters, because Remove throws on a negative index.
            while ( strFullPath.Length > 260 )
            {
                strFileName = strFileName.Remove( strFileName.Length - 6, 1 );
                strFullPath = Path.Combine( Path.GetDirectoryName( strFullPath ), strFileName );
            }
        }

        /// <summary>
        /// Returns false for an empty name, a name over 260 characters, or any exception while
        /// splitting or trimming. A root such as "C:\" gives a null directory, so Trim throws and
        /// the result is false. The drive, invalid-character and bracket checks run only when a
        /// directory part exists, so a bare "a[1].xlsx" passes.
        /// </summary>
        public static bool IsFullNameValid( string strFullName )
        {
            if ( strFullName.Length == 0 )
                return false;

            if ( strFullName.Length > 260 )
                return false;

            string strDirName;
            try
            {
                strDirName = Path.GetDirectoryName( strFullName ).Trim();
                // The FileInfo is built only for the checks its constructor makes and is not used
                // afterwards.
                FileInfo fileName = new FileInfo( Path.GetFileName( strFullName ).Trim() );
            }
            catch
            {
                return false;
            }

            // check if it is in root dir
            // because when we try to create a file in root directory like 'C:\',
            // we get a DirectoryNotFoundException
            if ( !String.IsNullOrEmpty( strDirName ) )
            {
                // A directory equal to its own root with no leading or trailing backslash is a
                // drive-relative form such as "C:" (from "C:a.xlsx") and is rejected. "C:\" and
                // UNC roots pass this test.
                if ( String.Compare( Path.GetPathRoot( strDirName ), strDirName, StringComparison.Ordinal ) == 0
                    && !strDirName.EndsWith( @"\", StringComparison.Ordinal )
                    && !strDirName.StartsWith( @"\", StringComparison.Ordinal ) )
                    return false;

                // verifiy for invalid characters in file path
                char[] chars = Path.GetInvalidPathChars();
                if ( strDirName.IndexOfAny( chars ) >= 0 )
                    return false;

                // do not pemit "[]" in naming
                if ( strFullName.Contains( "[" ) || strFullName.Contains( "]" ) )
                    return false;
            }
            return true;
        }

        // This function return Excel Office Product version, from registry, currect the correct
        // product version should be 10.0, 11.0 or 12.0
        internal static decimal ExcelProductVersion( Microsoft.Win32.RegistryKey rk )
        {
            // Scans every subkey of the given Office key. A subkey counts only if its
            // Excel\InstallRoot Path value, joined directly to "EXCEL.EXE" with no separator
            // added, names an existing file. Such a subkey raises the result to at least 12, then
            // its Common\ProductVersion\LastProduct is parsed and the largest value over all
            // subkeys is kept; -0.1 means no subkey qualified or rk was null.
            Microsoft.Win32.RegistryKey rkOffice;
            decimal decOfficeVersion = -0.1M;

            if ( rk == null )
                return decOfficeVersion;

            try
            {
                string[] rkSubKeyNames = rk.GetSubKeyNames();
                for ( int i = 0; i < rk.SubKeyCount; i++ )
                {
                    if ( ( rkOffice = rk.OpenSubKey( rkSubKeyNames[i] ) ) != null )
                    {
                        Microsoft.Win32.RegistryKey rkExcel = rkOffice.OpenSubKey( "Excel" );
                        if ( rkExcel != null && rkExcel.OpenSubKey( "InstallRoot" ) is Microsoft.Win32.RegistryKey rkInstall )
                        {
                            string excelPath = (string)rkInstall.GetValue( "Path" ) + "EXCEL.EXE";
                            if ( File.Exists( excelPath ) )
                            {
                                // Put a default value for older version 9.0, 8.0 ...
                                decOfficeVersion = Math.Max( decOfficeVersion, 12M );
                                Microsoft.Win32.RegistryKey rkCommon = rkOffice.OpenSubKey( "Common" );
                                if ( rkCommon != null )
                                {
                                    Microsoft.Win32.RegistryKey rkProdVersion = rkCommon.OpenSubKey( "ProductVersion" );
                                    if ( rkProdVersion != null )
                                    {
                                        string strProdVesion = (string)rkProdVersion.GetValue( "LastProduct" ) ?? string.Empty;
                                        // For "16.0.4266" the first IndexOf gives 2, the second
                                        // search starts at 3 and gives 4, and Substring(0, 4)
                                        // parses as 16.0.
                                        int dotIndex = strProdVesion.IndexOf( '.' );
                                        // get second infomation after second dot
                                        dotIndex = strProdVesion.IndexOf( '.', dotIndex + 1 );

                                        decimal decExcelVersion = string.IsNullOrEmpty( strProdVesion ) ? decOfficeVersion
                                            : decimal.Parse( strProdVesion.Substring( 0, dotIndex ), System.Globalization.CultureInfo.InvariantCulture );
                                        // A missing value reads as empty. Any exception, such
                                        // as a parse failure, is caught below. The highest
                                        // version found before the failure is still returned.
                                        if ( decExcelVersion > decOfficeVersion )
                                            decOfficeVersion = decExcelVersion;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch ( Exception )
            { }

            return decOfficeVersion;
        }

        public static decimal OfficeProductVersion
        {
            get
            {
                // Only a negative result from the native Office key leads to the Wow6432Node
                // search. Any exception, including a missing Software key, keeps whatever value
                // was found so far.
                decimal decOffice = -0.1M;
                try
                {
                    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.
                        OpenSubKey( "Software" );

                    Microsoft.Win32.RegistryKey rkOffice = rk.OpenSubKey( "Microsoft" );
                    if ( rkOffice != null )
                    {
                        rkOffice = rkOffice.OpenSubKey( "Office" );
                        if ( rkOffice != null )
                            decOffice = ExcelProductVersion( rkOffice );
                    }

                    // check Wow64
                    if ( decOffice < 0 )
                    {
                        rkOffice = rk.OpenSubKey( "Wow6432Node" );
                        if ( rkOffice != null )
                        {
                            rkOffice = rkOffice.OpenSubKey( "Microsoft" );
                            if ( rkOffice != null )
                            {
                                rkOffice = rkOffice.OpenSubKey( "Office" );
                                if ( rkOffice != null )
                                    decOffice = ExcelProductVersion( rkOffice );
                            }
                        }
                    }
                }
                catch ( Exception )
                { }

                return decOffice;
            }
        }

        /// <summary>
        /// Before asking, finds the first free numbered name in the same folder, starting at 2. For
        /// "C:\r\Report.xlsx" with "Report (2).xlsx" present, it settles on "Report (3).xlsx". The
        /// out value is set whatever the answer is. Yes maps to eReplace, No to eKeep (use the
        /// numbered name), and Cancel or closing the box to eCancel.
        /// </summary>
        public static int ShowReplacingDlg( string fileName, out string newFullFileName )
        {
            string strFileName = string.Empty;
            int i = 2;
            do
            {
                strFileName = Path.GetFileNameWithoutExtension( fileName );
                strFileName = strFileName + " (" + i.ToString() + ")" + Path.GetExtension( fileName );
                newFullFileName = Path.Combine( Path.GetDirectoryName( fileName ), strFileName );
                i++;
            } while ( File.Exists( newFullFileName ) );

            DialogResult dlgRes = MessageBox.Show( fileName + PnPCommonMgdRes.IDS_REPLACE_FILE,
                    PnPCommonMgdRes.IDS_REPLACE_FILE_TITLE, MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Warning );
            if ( dlgRes == DialogResult.Yes )
                return (int)ReplacingDialogReturnValue.eReplace;
            if ( dlgRes == DialogResult.No )
                return (int)ReplacingDialogReturnValue.eKeep;

            return (int)ReplacingDialogReturnValue.eCancel;
        }

        /// <summary>
        /// Validates and rewrites strFullName in place; on eOk it holds the path to write. The name
        /// is forced to .xlsx before the reserved-name and length checks, so both see the final
        /// name.
        /// </summary>
        public static CheckFileResult CheckFullFileName( ref string strFullName )
        {
            if ( strFullName.Length == 0 )
                return CheckFileResult.eError;

            string strDirName = Path.GetDirectoryName( strFullName );
            // GetDirectoryName returns null for a bare root such as "C:\", which is rejected
            // without a message.
            if ( strDirName == null )
                return CheckFileResult.eError;
            strDirName = strDirName.Trim();
            string strFileName = Path.GetFileName( strFullName );
            if ( strFileName == null )
                return CheckFileResult.eError;
            strFileName = strFileName.Trim();

            // A bare file name with no folder is placed in the user's Documents folder.
            if ( string.IsNullOrEmpty( strDirName ) )
                strDirName = Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments );

            if ( !Directory.Exists( strDirName ) )
            {
                MessageBox.Show( PnPCommonMgdRes.IDS_ENTER_VALID_DIR, PnPCommonMgdRes.IDS_EXPORT_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return CheckFileResult.eError;
            }

            try
            {
                FileInfo fiFile = new FileInfo( strFileName );
                // Any other extension is kept and .xlsx is appended after it: "report" becomes
                // "report.xlsx" and "report.csv" becomes "report.csv.xlsx".
                if ( string.Compare( fiFile.Extension, ".xlsx", StringComparison.OrdinalIgnoreCase ) != 0 ) // DIMXSC-2200
                    strFileName += ".xlsx";
            }
            catch
            {
                MessageBox.Show( PnPCommonMgdRes.IDS_ENTER_VALID_FILENAME, PnPCommonMgdRes.IDS_EXPORT_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return CheckFileResult.eError;
            }

            // The extension is stripped first, so "CON.xlsx" is caught.
            if ( IsReservedNames( Path.GetFileNameWithoutExtension( strFileName ) ) )
            {
                MessageBox.Show( String.Format( PnPCommonMgdRes.IDS_EXPORT_REPORT_RESERVED, strFileName ),
                    PnPCommonMgdRes.IDS_EXPORT_ERROR,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning );
                return CheckFileResult.eError;
            }

            // check if full name is valid
            string strRoot = Path.GetPathRoot( strDirName );
            // A root directory such as "C:\" already ends with a separator, so the name is
            // appended directly. Otherwise one backslash is added: "C:\Data" and "a.xlsx" give
            // "C:\Data\a.xlsx".
            if ( String.Compare( strRoot, strDirName, StringComparison.Ordinal ) == 0 && !strRoot.StartsWith( @"\", StringComparison.Ordinal ) )
                strFullName = strDirName + strFileName;
            else
                strFullName = strDirName + @"\" + strFileName;

            // This allows at most 218 characters; a longer path returns eError with no message.
            if ( strFullName.Length > 260 - 42 ) // reserve space for full file name in the document properties 
                return CheckFileResult.eError;

            // check for read only file
            if ( File.Exists( strFullName ) )
            {
                FileInfo fiFile = new FileInfo( strFullName );
                try
                {
                    // Opening for write and closing at once tests access without changing the
                    // file. A read-only or locked file throws here.
                    using ( fiFile.OpenWrite() ) { }
                }
                catch
                {
                    MessageBox.Show( PnPCommonMgdRes.IDS_READ_ONLY, PnPCommonMgdRes.IDS_EXPORT_ERROR,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    return CheckFileResult.eError;
                }

                // check for overwrite
                if ( fiFile.Extension != ".csv" )
                {
                    string newPath = string.Empty;
                    // eKeep swaps in the free numbered name; eReplace keeps the existing path so
                    // that file is overwritten.
                    int res = ShowReplacingDlg( strFullName, out newPath );
                    if ( (int)ReplacingDialogReturnValue.eReplace == res )
                        return CheckFileResult.eOk;
                    if ( (int)ReplacingDialogReturnValue.eKeep == res )
                    {
                        strFullName = newPath;
                        return CheckFileResult.eOk;
                    }
                    return CheckFileResult.eCancel;
                }
            }
            return CheckFileResult.eOk;
        }

        /// <summary>
        /// Looks the sheet name up in the sheet list that ExcelUtils reads from the workbook file.
        /// </summary>
        public static bool ExcelContains( string excelFile, string sheetName )
        {
            return ExcelUtils.HasSheet( ExcelUtils.GetSheets( excelFile ), sheetName );
        }

        /// <summary>
        /// Joins the tag and owner id with an underscore: "N1" and 42 give "N1_42".
        /// </summary>
        public static string BuildNozzleTag( string nozzleTag, long ownerRid )
        {
            return string.Concat( nozzleTag, '_', ownerRid );
        }
    }
}
