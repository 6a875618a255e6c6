/*
 * Moves tabular data between DataTables and Excel workbooks through Excel COM automation. The two
 * export methods start Excel, write the table into the active sheet, delete any existing file at
 * the target, save, and return "OK" or the error message; one writes cell by cell and the other
 * writes a single array. Reader opens a workbook and returns the block starting at A1 as a 1-based
 * array, and DTReader turns that array into a DataTable through ArrayToDT. Each method that starts
 * Excel ends in a finally block that kills the Excel process through its window handle, whether
 * the work succeeded or failed.
 */
using System;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Calnerio.Utils;
using System.Reflection;
using System.Data;
using System.Data.OleDb;

namespace PrilaLia.Utils
{
    class ExcelUtils
    {
        /// <summary>
        /// Finds the id of the process that owns a window; TryToKillXlApp uses it to find the Excel
        /// process behind an Application object.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);


        /// <summary>
        /// Writes only the data rows; column names are never exported, and errors are shown in a
        /// message box as well as returned.
        /// </summary>
        public static string Export(string path, DataTable dt, string fileName)
        {
            string info = "OK";
            Excel.ApplicationClass ex = null;
            try
            {
                ex = new Excel.ApplicationClass();
                ex.Application.Workbooks.Add(true);
                Excel.Worksheet ws = (Excel.Worksheet)ex.ActiveSheet;
                ws.Activate();
                ws.Name = "input-output";

                int col = 1;
                int row = 1;

                foreach (DataRow rw in dt.Rows)
                {
                    col = 1;
                    // Each cell is set to text format before its value is written, so Excel stores
                    // the value as typed text and does not convert it to a number or date.
                    foreach (DataColumn dc in dt.Columns)
                    {
                        ((Excel.Range)ex.Cells[row, col]).NumberFormat = "@";
                        ex.Cells[row, col] = rw[dc];
                        col++;
                    }
                    row++;
                    // Row starts at 1 and is incremented after each data row, so the loop stops
                    // after 499 rows and the rest of the table is dropped.
                    if (row == 500)
                        break;
                }

                #region Save Excel

                DirectoryInfo directories = new DirectoryInfo(@path);

                directories.Create();

                // Path and file name are joined without a separator, so path must already end with
                // one.
                FileInfo fi = new FileInfo(path + fileName);
                if (fi.Exists)
                    fi.Delete();

                ws.SaveAs(@path + fileName, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                ex.Workbooks.Close();
                ex.Quit();
                #endregion
            }
            catch (Exception ex1)
            {
                info = ex1.Message;
                Debug.WriteLine("ce plm" + ex1.Message);
                MessageBox.Show(ex1.Message);
            }
            finally
            {
                // Runs even after Quit, and also when Excel could not be started, in which case ex
                // is null and nothing is killed.
                TryToKillXlApp(ex);
            }

            return info;
        }

        public static string FastExport(string path, DataTable dt, string fileName)
        {
            string info = "OK";
            Excel.ApplicationClass ex = null;

            try
            {
                ex = new Excel.ApplicationClass();

                ex.Visible = false;
                // Suppresses Excel prompts, such as the one that asks about overwriting or
                // changing the file format on save.
                ex.DisplayAlerts = false;

                ex.Application.Workbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet);
                Excel.Worksheet ws = (Excel.Worksheet)ex.ActiveSheet;
                ws.Activate();
                ws.Name = "input-output";

                #region Second Way

                object[,] arr = new object[dt.Rows.Count, dt.Columns.Count];

                for (int currRow = 0; currRow < dt.Rows.Count; currRow++)
                {
                    DataRow dataRow = dt.Rows[currRow];
                    for (int currCol = 0; currCol < dt.Columns.Count; currCol++)
                        arr[currRow, currCol] = dataRow[currCol];
                }

                Excel.Range c1 = (Excel.Range)ws.Cells[1, 1];
                // The last cell is at row Rows.Count and column Columns.Count. For example, 10
                // rows and 3 columns give A1:C10. An empty table gives row 0, which Excel rejects,
                // so the catch block returns the error message.
                Excel.Range c2 = (Excel.Range)ws.Cells[1 + dt.Rows.Count - 1, dt.Columns.Count];
                Excel.Range range = ws.get_Range(c1, c2);
                range.NumberFormat = "@";
                // Writes the whole array in one call instead of one COM call per cell.
                range.Value2 = arr;
                #endregion

                #region Save Excel

                DirectoryInfo directories = new DirectoryInfo(@path);

                if (!directories.Exists)
                {
                    directories.Create();
                }

                FileInfo fi = new FileInfo(path + fileName);
                if (fi.Exists)
                    fi.Delete();

                // Saves in the Excel 95 (xlExcel7) format rather than the default format.
                ws.SaveAs(@path + fileName, Excel.XlFileFormat.xlExcel7, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                ex.Workbooks.Close();
                ex.Quit();
                #endregion
            }
            catch (Exception ex1)
            {
                info = ex1.Message;
                MessageBox.Show(ex1.Message);
            }
            finally
            {
                TryToKillXlApp(ex);
            }

            return info;
        }

        /// <summary>
        /// Returns null if opening or reading fails; the error is only logged to the file log.
        /// </summary>
        public static object[,] Reader(string path, string filename)
        {
            object[,] arrOutPut = null;
            Excel.Application xlApp = null;
            Excel.Workbook xlWorkbook = null;
            Excel.Worksheet xlWorksheet = null;
            Excel.Range xlRange = null;

            try
            {
                xlApp = new Excel.ApplicationClass();
                xlWorkbook = xlApp.Workbooks.Open(path + filename,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Excel.XlPlatform.xlWindows,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value,
                    Missing.Value);

                xlWorksheet = (Excel.Worksheet)xlWorkbook.Worksheets[1];
                xlRange = xlWorksheet.get_Range("A1", Missing.Value);
                // Jumps right from A1 to the last filled header cell, then down that column. For
                // example, headers in A1:E1 with column E filled to row 20 give A1:E20. Rows that
                // extend further only in other columns are cut off.
                xlRange = xlRange.get_End(Excel.XlDirection.xlToRight);
                xlRange = xlRange.get_End(Excel.XlDirection.xlDown);

                string lastCell = xlRange.get_Address(false, false, Excel.XlReferenceStyle.xlA1, Missing.Value, Missing.Value);

                xlRange = xlWorksheet.get_Range("A1", lastCell);

                // Value2 of a multi-cell range is an array indexed from 1 in both dimensions. If
                // only A1 is filled, Value2 is a single value, the cast fails, and the method
                // returns null.
                arrOutPut = (object[,])xlRange.Value2;
            }
            catch (Exception e)
            {
                Logger.Log(e.Message.ToString(), LogType.File);
            }
            finally
            {
                #region DisposeManagedObjects
                TryToKillXlApp(xlApp);
                #endregion DisposeManagedObjects
            }
            return arrOutPut;
        }

        public static DataTable DTReader(string path, string fileName)
        {
            return ArrayToDT(Reader(path, fileName));
        }

        /// <summary>
        /// Row 1 of the array supplies the column names, which must be distinct and non-null. The
        /// header row is also added as the first data row. A failed read (null) gives an empty table.
        /// </summary>
        private static DataTable ArrayToDT(object[,] input)
        {
            DataTable tmpRes = new DataTable();
            if (input == null)
                return tmpRes;

            #region Build DataTable

            // Column names come from row 1 of the sheet, using 1-based indexes.
            for (int j = 1; j <= input.GetLength(1); j++)
            {
                tmpRes.Columns.Add(input[1, j].ToString());
            }

            // k starts at 0 and reads input[k + 1], so the header row also becomes the first
            // DataRow.
            for (int k = 0; k < input.GetLength(0); k++)
            {
                DataRow row = tmpRes.NewRow();
                for (int j = 0; j < input.GetLength(1); j++)
                {

                    // Zero-based columns 4, 5, 6 and 10 of every row after the header are read as
                    // Excel serial dates and stored as short date strings. If the cast to double
                    // fails, the raw value is stored instead.
                    if (k > 0 && (j == 4 || j == 5 || j == 6 || j == 10))
                    {
                        try
                        {
                            row[j] = DateTime.FromOADate((double)input[k + 1, j + 1]).ToShortDateString();
                        }
                        catch (Exception e)
                        {
                            Logger.Log(e.Message.ToString(), LogType.Operation);
                            row[j] = input[k + 1, j + 1];
                        }
                    }
                    else
                    {
                        try
                        {
                            row[j] = input[k + 1, j + 1];
                        }
                        catch (Exception e)
                        {
                            // Any failed assignment is logged, and that field keeps its default
                            // value.
                            Logger.Log(e.Message.ToString(), LogType.Operation);
                        }
                    }
                }
                tmpRes.Rows.Add(row);
            }
            #endregion
            return tmpRes;
        }

        private static void TryToKillXlApp(Excel.Application xlApp)
        {
            if (xlApp != null)
            {
                int id;

                // Hwnd is the Excel main window, so this gives the Excel process id. Killing that
                // process also ends any workbooks still open in it.
                GetWindowThreadProcessId(xlApp.Hwnd, out id);

                Process process = Process.GetProcessById(id);

                process.Kill();
                process.Dispose();
            }
        }
    }

}
