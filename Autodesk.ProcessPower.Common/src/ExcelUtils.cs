/*
 * Reads Excel sheets into System.Data tables through ClosedXML and builds sheet names that fit
 * Excel's rules. A read goes from a file path to GetWorkbook, then to the named worksheet, then to
 * a ClosedXML table over the sheet's used cells, and finally AsNativeDataTable copies that table
 * into a typed DataTable. Almost every step catches exceptions and returns null instead, so a null
 * result can mean a missing file, sheet or data. NormalizeSheetName strips characters Excel
 * forbids in sheet names and appends _n suffixes until the name is not among the given keys.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.ProcessPower.Common.Reports;

namespace Autodesk.ProcessPower.Common
{
    public class ExcelUtils
    {
        /// <summary>
        /// Names are cut to 25 characters before any suffix is added, leaving room for an
        /// underscore and a number under Excel's 31-character sheet name limit kept in
        /// MAXSHEETNAMELENGTH.
        /// </summary>
        public const int MAXALLOWEDNAMELENGTH = 25;
        private static int MAXSHEETNAMELENGTH = 31;
        /// <summary>
        /// Any exception while opening is swallowed and gives null. The caller owns the returned
        /// workbook and must dispose it.
        /// </summary>
        public static XLWorkbook GetWorkbook(string filePath, bool bWithEventTracking = false)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            XLWorkbook wb = null;

            try
            {
                wb = new XLWorkbook(filePath);
            }
            catch { }

            return wb;
        }

        public static List<string> GetSheets(XLWorkbook wb)
        {
            if (wb == null) return null;
            List<string> sheetnames = new List<string>();
            if (wb.Worksheets != null)
            {
                foreach (var ws in wb.Worksheets)
                {
                    sheetnames.Add(ws.Name);
                }
            }
            return sheetnames;
        }

        /// <summary>
        /// Opens the file only to list its sheet names and disposes it again; null for an empty
        /// path or an unreadable file.
        /// </summary>
        public static List<string> GetSheets(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            List<string> sheetnames = null;

            try
            {
                using (XLWorkbook wb = new XLWorkbook(filePath))
                {
                    sheetnames = GetSheets(wb);
                }
            }
            catch { }

            return sheetnames;
        }

        public static bool HasSheet(List<string> sheets, string sheet)
        {
            if (sheets == null || sheets.Count == 0 || string.IsNullOrEmpty(sheet))
            {
                return false;
            }
            // List.Contains compares names exactly, so case must match.
            if (sheets.Contains(sheet))
            {
                return true;
            }
            return false;
        }

        public static System.Data.DataTable GetDataTable(IXLWorksheet ws, string tableName)
        {
            if (ws == null)
            {
                return null;
            }

            DataTable dataTable = null;
            bool filterIsDisable = false;

            try
            {
                // An active auto filter is switched off during the read and switched back on in
                // finally, whether the read succeeds, fails or returns early.
                var filter = ws.AutoFilter;
                if (filter.IsEnabled)
                {
                    filter.IsEnabled = false;
                    filterIsDisable = true;
                }

                // Only cells with contents or a set data type count; an empty sheet gives null.
                var range = ws.RangeUsed(XLCellsUsedOptions.Contents | XLCellsUsedOptions.DataType);

                if (range == null)
                {
                    return null;
                }

                IXLTable excelTable = null;
                var tables = ws.Tables;
                // Table choice: a table already named tableName; else the first table overlapping
                // the used range, renamed to tableName; else a new table named tableName over the
                // whole used range. Both later cases change the workbook in memory.
                if (tables != null && tables.Contains(tableName))
                {
                    excelTable = tables.Table(tableName);
                }
                else
                {
                    var tableSeek = tables.FirstOrDefault(t => t.RangeUsed().Intersects(range));

                    if (tableSeek == null)
                    {
                        excelTable = range.AsTable(tableName);
                    }
                    else
                    {
                        excelTable = tableSeek;
                        excelTable.Name = tableName;
                    }
                }

                dataTable = AsNativeDataTable(excelTable);
            }
            catch { }
            finally
            {
                if (filterIsDisable && ws.AutoFilter != null)
                {
                    ws.AutoFilter.IsEnabled = true;
                }
            }

            return dataTable;
        }

        /// <summary>
        /// A column is typed from its first data cell when ClosedXML reports one data type for the
        /// whole column, for example double for an all-number column; mixed columns and other types
        /// stay object. Each cell is read by its own type, and blank cells, unhandled types or read
        /// errors become DBNull.
        /// </summary>
        static DataTable AsNativeDataTable(IXLTable table)
        {
            if (table == null) return null;

            var dataTable = new DataTable(table.Name);
            foreach (var column in table.Fields)
            {
                var type = typeof(object);
                if (column.IsConsistentDataType())
                {
                    // Skip(1) steps over the header cell when the table shows one.
                    switch (column.Column.Cells().Skip(table.ShowHeaderRow ? 1 : 0).First().DataType)
                    {
                        case XLDataType.Boolean: type = typeof(bool); break;
                        case XLDataType.DateTime: type = typeof(DateTime); break;
                        case XLDataType.Number: type = typeof(double); break;
                        case XLDataType.Text: type = typeof(string); break;
                        case XLDataType.TimeSpan: type = typeof(TimeSpan); break;
                        default: break;
                    }
                }

                dataTable.Columns.Add(column.Name, type);
            }

            foreach (var row in table.DataRange.Rows())
            {
                var dataRow = dataTable.NewRow();
                foreach (var field in table.Fields)
                {
                    object value = null;
                    try
                    {
                        // field.Index counts from zero while Cell counts from one.
                        var cell = row.Cell(field.Index + 1);
                        if (cell.DataType == XLDataType.Number)
                        {
                            value = cell.GetDouble();
                        }
                        else if (cell.DataType == XLDataType.Text)
                        {
                            value = cell.GetString();
                        }
                        else if (cell.DataType == XLDataType.Boolean)
                        {
                            value = cell.GetBoolean();
                        }
                        else if (cell.DataType == XLDataType.DateTime)
                        {
                            value = cell.GetDateTime();
                        }
                        else if (cell.DataType == XLDataType.TimeSpan)
                        {
                            value = cell.GetTimeSpan();
                        }
                    }
                    catch { }

                    dataRow[field.Name] = value ?? DBNull.Value;
                }

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// A sheet name that is not in the workbook throws inside the try and gives null.
        /// </summary>
        public static System.Data.DataTable GetDataTable(XLWorkbook wb, string sheetName, string tableName)
        {
            if (wb == null || string.IsNullOrEmpty(sheetName))
            {
                return null;
            }

            DataTable dataTable = null;

            try
            {
                IXLWorksheet ws = wb.Worksheets.Worksheet(sheetName);
                dataTable = GetDataTable(ws, tableName);
            }
            catch { }

            return dataTable;
        }

        public static DataTable GetDataTable(string excelFilePath, string sheetName, string tableName)
        {
            if (string.IsNullOrEmpty(excelFilePath) || string.IsNullOrEmpty(sheetName))
            {
                return null;
            }

            XLWorkbook wb = null;
            DataTable dataTable = null;

            try
            {
                wb = GetWorkbook(excelFilePath);
                dataTable = GetDataTable(wb, sheetName, tableName);
            }
            catch { }
            finally
            {
                // The workbook is disposed on every path that opened it, so only the DataTable
                // survives the call.
                if (wb != null)
                {
                    wb.Dispose();
                    GC.Collect();
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Cuts to 25 characters first, then deletes : \ / ? * [ and ], so the result may be
        /// shorter; Line:1/2 becomes Line12. An empty or fully stripped name becomes Sheet1.
        /// </summary>
        static string SanitizeSheetName(string sheetName)
        {
            if (string.IsNullOrEmpty(sheetName))
                return "Sheet1";

            if (sheetName.Length > MAXALLOWEDNAMELENGTH)
                sheetName = sheetName.Substring(0, MAXALLOWEDNAMELENGTH);

            string invalidRegStr = @"[:\\/\?\*\[\]]";

            string sanitisedSheetName = System.Text.RegularExpressions.Regex.Replace(sheetName, invalidRegStr, "");

            if (string.IsNullOrEmpty(sanitisedSheetName))
                return "Sheet1";

            return sanitisedSheetName;
        }

        /// <summary>
        /// keys are names already taken; a name not among them is returned after sanitizing alone.
        /// </summary>
        public static string NormalizeSheetName(string srcSheetName, System.Collections.Generic.Dictionary<string, ISheetDescription>.KeyCollection keys = null, int suffix = 0)
        {
            string normalized = SanitizeSheetName(srcSheetName);
            return NormalizeSheetNameInternal(normalized, keys, suffix);
        }

        /// <summary>
        /// Recurses until the name is not in keys. With keys Pipes and Pipes_1, Pipes has no
        /// underscore, so suffix goes from 0 to 1 giving Pipes_1; that is taken, so its tail 1 is
        /// parsed, raised to 2 and put on the base Pipes, and the free Pipes_2 is returned.
        /// </summary>
        static string NormalizeSheetNameInternal(string srcSheetName, System.Collections.Generic.Dictionary<string, ISheetDescription>.KeyCollection keys = null, int suffix = 0)
        {
            if (keys == null  || !keys.Contains(srcSheetName))
            {
                return srcSheetName;
            }

            char sep = '_';
            int pos = srcSheetName.LastIndexOf(sep);
            if (pos > 0)
            {
                // A tail that is not a number leaves suffix at 0 because TryParse sets it on
                // failure, so a taken Line_A first becomes Line_A_0. An underscore at position 0
                // falls to the else branch.
                if (int.TryParse(srcSheetName.Substring(pos + 1), out suffix))
                {
                    ++suffix;
                    srcSheetName = srcSheetName.Substring(0, pos);
                }
            }
            else
            {
                ++suffix;
            }

            var oldSrcSheetName = srcSheetName;
            srcSheetName += sep + suffix.ToString();

            //if it exceeds 31 char, then set back to the old one and suffix to 0
            if (srcSheetName.Length > MAXSHEETNAMELENGTH && suffix > 0)
            {
                // The base loses its last character and numbering restarts from 0; the shortened
                // base is returned unchanged when it is free.
                srcSheetName = oldSrcSheetName.Substring(0, oldSrcSheetName.Length - 1);
                suffix = 0;
            }

            return NormalizeSheetNameInternal(srcSheetName, keys, suffix);
        }
    }
}
