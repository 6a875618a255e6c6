/*
 * Tests ExcelUtils on .xls files written into each test's own folder. They cover reading a sheet
 * into a DataTable, exporting a table and reading it back, and logging a read that fails.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using PrilaLia.Utils;
using Xunit;

namespace PrilaLia.Tests
{
    public class ExcelUtilsTests : Workspace
    {
        [Fact]
        public void DTReaderKeepsTheHeaderRowAndTurnsDateSerialsOfEFGAndKIntoShortDates()
        {
            // The same serial goes into columns E, F, G, H and K. Only H is expected back as the
            // number's text.
            double serial = new DateTime(2026, 3, 5).ToOADate();
            string[] header = "A B C D E F G H I J K".Split(' ');
            WriteWorkbook("input/input.xls", header,
                new object[] { "C1", 101.0, "Rossi", 12.5, serial, serial, serial, serial, null, "x", serial });

            DataTable table = ExcelUtils.DTReader("input/", "input.xls");

            Assert.Equal(header, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // The header row gives the column names and is also kept as the first data row.
            Assert.Equal(header, table.Rows[0].ItemArray);
            string date = new DateTime(2026, 3, 5).ToShortDateString();
            Assert.Equal(new object[] { "C1", "101", "Rossi", "12.5", date, date, date, serial.ToString(), DBNull.Value, "x", date },
                table.Rows[1].ItemArray);
        }

        [Fact]
        public void FastExportWritesATableThatDTReaderReadsBackTheSame()
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "CONTRATTO", "COD_VEL", "Path of Destination" })
                table.Columns.Add(column);
            table.Rows.Add("CONTRATTO", "COD_VEL", "Path of Destination");
            // The leading zero of "0101" must survive the round trip, so text has to stay text.
            table.Rows.Add("C1", "0101", "output/a.pdf");
            table.Rows.Add("C2", "102", "File non trovato");

            Assert.Equal("OK", ExcelUtils.FastExport("output/", table, "output.xls"));

            DataTable read = ExcelUtils.DTReader("output/", "output.xls");
            Assert.Equal(table.Rows.Cast<DataRow>().Select(r => r.ItemArray), read.Rows.Cast<DataRow>().Select(r => r.ItemArray));
        }

        [Fact]
        public void AReadThatFailsIsLogged()
        {
            Assert.Null(ExcelUtils.Reader("input/", "missing.xls"));

            // " 2 " is the category number Logger writes between the time and the message.
            Assert.Contains(" 2 ", Log);
            Assert.Contains("missing.xls", Log);
        }
    }
}
