// Stand-in for Excel and its interop assembly, which these machines lack. It holds only the
// members that PrilaLia calls and does their work on .xls files through NPOI. Each instance
// starts a small child process that stands for its EXCEL.EXE; Hwnd gives that process's id.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATWorksheet = -4167 }

    public enum XlFileFormat { xlExcel7 = 39 }

    public enum XlPlatform { xlWindows = 2 }

    public enum XlDirection { xlDown = -4121, xlToRight = -4161 }

    public enum XlReferenceStyle { xlA1 = 1 }

    public interface Application
    {
        Application Application { get; }
        Workbooks Workbooks { get; }
        object ActiveSheet { get; }
        Range Cells { get; }
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        int Hwnd { get; }
        void Quit();
    }

    public class ApplicationClass : Application
    {
        private readonly Process instance = Process.Start(new ProcessStartInfo("sleep", "infinity") { UseShellExecute = false });

        public ApplicationClass()
        {
            Workbooks = new Workbooks();
        }

        public Application Application { get { return this; } }
        public Workbooks Workbooks { get; private set; }
        public object ActiveSheet { get { return Workbooks.Active.Worksheets[Workbooks.Active.Book.ActiveSheetIndex + 1]; } }
        public Range Cells { get { return ((Worksheet)ActiveSheet).Cells; } }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public int Hwnd { get { return instance.Id; } }

        // Like Excel's own Quit, this leaves the process to its caller, which ends it by its id.
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        private readonly List<Workbook> open = new List<Workbook>();

        internal Workbook Active { get { return open[open.Count - 1]; } }

        public Workbook Add(object Template)
        {
            IWorkbook book = new HSSFWorkbook();
            book.CreateSheet("Sheet1");
            open.Add(new Workbook(book));
            return Active;
        }

        public Workbook Open(string Filename, params object[] options)
        {
            using (FileStream stream = File.OpenRead(Filename))
                open.Add(new Workbook(WorkbookFactory.Create(stream)));
            return Active;
        }

        public void Close()
        {
            open.Clear();
        }
    }

    public class Workbook
    {
        internal readonly IWorkbook Book;

        internal Workbook(IWorkbook book)
        {
            Book = book;
            Worksheets = new Sheets(this);
        }

        public Sheets Worksheets { get; private set; }
    }

    public class Sheets
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>1-based, as in Excel.</summary>
        public object this[object Index]
        {
            get { return new Worksheet(workbook.Book.GetSheetAt((int)Index - 1)); }
        }
    }

    public class Worksheet
    {
        private readonly ISheet sheet;

        internal Worksheet(ISheet sheet)
        {
            this.sheet = sheet;
        }

        public string Name
        {
            get { return sheet.SheetName; }
            set { sheet.Workbook.SetSheetName(sheet.Workbook.GetSheetIndex(sheet), value); }
        }

        public Range Cells { get { return new Range(sheet, 1, 1, 65536, 256); } }

        public void Activate()
        {
            sheet.Workbook.SetActiveSheet(sheet.Workbook.GetSheetIndex(sheet));
        }

        /// <summary>Each corner is "D7"-style text or a Range; Cell2 may be Missing.</summary>
        public Range get_Range(object Cell1, object Cell2)
        {
            Range first = Corner(Cell1);
            Range last = Cell2 is string || Cell2 is Range ? Corner(Cell2) : first;
            return new Range(sheet, first.Row, first.Column, last.LastRow, last.LastColumn);
        }

        private Range Corner(object cell)
        {
            if (cell is Range)
                return (Range)cell;
            CellReference reference = new CellReference((string)cell);
            return new Range(sheet, reference.Row + 1, reference.Col + 1, reference.Row + 1, reference.Col + 1);
        }

        /// <summary>Writes the sheet's workbook as .xls, whatever the format asked for.</summary>
        public void SaveAs(string Filename, params object[] options)
        {
            using (FileStream stream = File.Create(Filename))
                sheet.Workbook.Write(stream);
        }
    }

    /// <summary>A block of cells, its corners 1-based as in Excel.</summary>
    public class Range
    {
        private readonly ISheet sheet;
        internal readonly int Row, Column, LastRow, LastColumn;

        internal Range(ISheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            Row = row;
            Column = column;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        /// <summary>The cell at that offset from the block's first cell; setting it writes its value.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row + (int)RowIndex - 1, column = Column + (int)ColumnIndex - 1;
                return new Range(sheet, row, column, row, column);
            }
            set { ((Range)this[RowIndex, ColumnIndex]).Value2 = value; }
        }

        /// <summary>Each cell takes the workbook's style with that format, made only the first time.</summary>
        public object NumberFormat
        {
            set
            {
                short format = sheet.Workbook.CreateDataFormat().GetFormat((string)value);
                ForEachCell((cell, i, j) => CellUtil.SetCellStyleProperty(cell, sheet.Workbook, CellUtil.DATA_FORMAT, format));
            }
        }

        /// <summary>
        /// A block reads as a 1-based object[,] (numbers as double, text as string, empty cells
        /// null), one cell as its value. An array writes from its first element on, anything else
        /// into every cell.
        /// </summary>
        public object Value2
        {
            get
            {
                if (Row == LastRow && Column == LastColumn)
                    return ValueOf(Cell(Row, Column));
                object[,] values = (object[,])Array.CreateInstance(typeof(object),
                    new[] { LastRow - Row + 1, LastColumn - Column + 1 }, new[] { 1, 1 });
                ForEachCell((cell, i, j) => values[i + 1, j + 1] = ValueOf(cell));
                return values;
            }
            set
            {
                Array values = value as Array;
                ForEachCell((cell, i, j) => Write(cell, values == null ? value
                    : values.GetValue(i + values.GetLowerBound(0), j + values.GetLowerBound(1))));
            }
        }

        /// <summary>The last filled cell of the run that starts here, in that direction.</summary>
        public Range get_End(XlDirection Direction)
        {
            int row = Row, column = Column;
            int rowStep = Direction == XlDirection.xlDown ? 1 : 0, columnStep = 1 - rowStep;
            while (ValueOf(Cell(row + rowStep, column + columnStep)) != null)
            {
                row += rowStep;
                column += columnStep;
            }
            return new Range(sheet, row, column, row, column);
        }

        public string get_Address(params object[] options)
        {
            string first = CellReference.ConvertNumToColString(Column - 1) + Row;
            if (Row == LastRow && Column == LastColumn)
                return first;
            return first + ":" + CellReference.ConvertNumToColString(LastColumn - 1) + LastRow;
        }

        private ICell Cell(int row, int column)
        {
            IRow sheetRow = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            return sheetRow.GetCell(column - 1) ?? sheetRow.CreateCell(column - 1);
        }

        private void ForEachCell(Action<ICell, int, int> action)
        {
            for (int i = 0; i <= LastRow - Row; i++)
                for (int j = 0; j <= LastColumn - Column; j++)
                    action(Cell(Row + i, Column + j), i, j);
        }

        private static object ValueOf(ICell cell)
        {
            switch (cell.CellType)
            {
                case CellType.Numeric:
                    return cell.NumericCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.String:
                    return cell.StringCellValue == "" ? null : cell.StringCellValue;
                default:
                    return null;
            }
        }

        private static void Write(ICell cell, object value)
        {
            if (value == null || value is DBNull)
                cell.SetCellType(CellType.Blank);
            else if (value is string || cell.CellStyle.GetDataFormatString() == "@")
                cell.SetCellValue(Convert.ToString(value));
            else
                cell.SetCellValue(Convert.ToDouble(value));
        }
    }
}
