using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrilaLia.Tests
{
    /// <summary>
    /// Each test works in a folder of its own, which the program's relative settings point into.
    /// </summary>
    public abstract class Workspace : IDisposable
    {
        private readonly string previous = Environment.CurrentDirectory;
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "PrilaLia.Tests", Guid.NewGuid().ToString("N"));

        protected Workspace()
        {
            foreach (string folder in new[] { "input", "archive1", "archive2" })
                Directory.CreateDirectory(Path.Combine(Root, folder));
            Environment.CurrentDirectory = Root;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Root, true);
        }

        protected string Log { get { return File.Exists("PrilaLia.log") ? File.ReadAllText("PrilaLia.log") : ""; } }

        /// <summary>Writes an .xls whose first sheet holds the rows from A1 on.</summary>
        protected static void WriteWorkbook(string path, params object[][] rows)
        {
            IWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            for (int i = 0; i < rows.Length; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < rows[i].Length; j++)
                {
                    if (rows[i][j] is double)
                        row.CreateCell(j).SetCellValue((double)rows[i][j]);
                    else if (rows[i][j] != null)
                        row.CreateCell(j).SetCellValue((string)rows[i][j]);
                }
            }
            using (FileStream stream = File.Create(path))
                book.Write(stream);
        }

        /// <summary>The first sheet's cells as text, row by row.</summary>
        protected static string[][] ReadWorkbook(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                return Enumerable.Range(0, sheet.LastRowNum + 1)
                    .Select(i => sheet.GetRow(i).Cells.Select(cell => cell.ToString()).ToArray()).ToArray();
            }
        }

        protected static string CreateFile(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The program's form, shown as Application.Run shows it, so that it has its handle.</summary>
        protected static Form1 StartProgram()
        {
            Form1 form = new Form1();
            form.Show();
            return form;
        }

        /// <summary>The tray menu's item at that path of captions, as the user reaches it.</summary>
        protected static ToolStripMenuItem MenuItem(Form1 form, params string[] captions)
        {
            ToolStripItemCollection items = Field<NotifyIcon>(form, "notifyIcon1").ContextMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string caption in captions)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == caption);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>Opens the settings window from the tray menu.</summary>
        protected static Configurazione OpenConfigurazione(Form1 form)
        {
            MenuItem(form, "Configurazione").PerformClick();
            return Application.OpenForms.OfType<Configurazione>().Last();
        }

        /// <summary>Types each key's new value into its row, clicks "Salva" and closes the window.</summary>
        protected static void Save(Configurazione window, params string[] keysAndValues)
        {
            DataGridView grid = window.Controls.OfType<DataGridView>().Single();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == keysAndValues[i]).Cells[1].Value = keysAndValues[i + 1];
            window.Controls.OfType<Button>().Single(b => b.Text == "Salva").PerformClick();
            window.Close();
        }

        /// <summary>Runs the window loop until the condition holds, for at most a minute.</summary>
        protected void PumpUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromMinutes(1))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition(), Log);
        }
    }
}
