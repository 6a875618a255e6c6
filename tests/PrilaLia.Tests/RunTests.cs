/*
 * Runs the whole program the way a user does, through its tray menu or its timer's ticks.
 * WriteArchivesAndInput lays out receipts in two archive folders and an input workbook. The tests
 * then check the files copied under output, the outcome workbook, the log and what the local SMTP
 * server receives. Settings changed through Configurazione persist in the shared .config file, so
 * the SSL test puts its value back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using PrilaLia.Utils;
using Xunit;

namespace PrilaLia.Tests
{
    public class RunTests : Workspace
    {
        /// <summary>
        /// The day every input row carries, as the OLE Automation serial that Excel stores dates
        /// as.
        /// </summary>
        private static readonly double Day = new DateTime(2026, 3, 5).ToOADate();

        /// <summary>The receipts of codes 101 to 104, one for each route.</summary>
        private static readonly string[] Receipts = {
            "archive1/2026/marzo 2026/05.03.2026 /101.pdf",
            "archive1/2026/marzo 2026/05_03_2026 /102.pdf",
            "archive1/2026/marzo 2026/ENI 05.03.2026 /103.pdf",
            "archive2/pagamenti/05.03.2026/ROSSI 104/ricevuta.pdf" };

        /// <summary>
        /// The receipts, an input row for each, and one for 105, which no archive holds. Row 104's
        /// code is text with a leading zero.
        /// </summary>
        private static void WriteArchivesAndInput(string dateColumn = "DATA1", object date = null)
        {
            // A default parameter cannot be a computed double, so null stands for Day. Callers can
            // still pass text such as "no date".
            date = date ?? Day;
            // code - 101 maps codes 101..104 onto Receipts[0..3]. Each file holds its own code, so
            // a copy can be checked by reading it.
            for (int code = 101; code <= 104; code++)
                CreateFile(Receipts[code - 101], code.ToString());
            // Row 105 has no receipt. Code 104 is written as the string "0104", while the others
            // are doubles.
            WriteWorkbook("input/input.xls", new object[] { "CONTRATTO", "COD_VEL", "CLIENTE", "IMPORTO", dateColumn },
                new object[] { "C101", 101.0, "Rossi", 10.0, date },
                new object[] { "C102", 102.0, "Bianchi", 20.0, date },
                new object[] { "C103", 103.0, "Verdi", 30.0, date },
                new object[] { "C104", "0104", "Neri", 40.0, date },
                new object[] { "C105", 105.0, "Gialli", 50.0, date });
        }

        private static string Destination(int code)
        {
            // For example, Destination(104) gives ".../05.03.2026/0104/C104.pdf". The folder keeps
            // the code's text with its leading zero, and the file is named after the contract.
            return "output/2026/marzo 2026/05.03.2026/" + (code == 104 ? "0104" : code.ToString()) + "/C" + code + ".pdf";
        }

        private void RunManuale(Form1 form)
        {
            ToolStripMenuItem manuale = MenuItem(form, "Start", "Manuale");
            manuale.PerformClick();
            // Pumps the window loop until Manuale is enabled again, for at most a minute, and
            // fails showing the log otherwise.
            PumpUntil(() => manuale.Enabled);
        }

        [Fact]
        public void ManualeCopiesEachReceiptFoundExportsTheOutcomeAndMailsTheWorkbook()
        {
            WriteArchivesAndInput();
            using (MailServer server = new MailServer())
            using (Form1 form = StartProgram())
            {
                RunManuale(form);
                // Mail arrives asynchronously. Count tallies the "MESSAGE FOLLOWS" lines the
                // server prints.
                PumpUntil(() => server.Count == 1);

                // The second archive's route records the file's full path.
                string[] sources = { Receipts[0], Receipts[1], Receipts[2], Path.GetFullPath(Receipts[3]) };
                string[][] output = ReadWorkbook("output/output.xls");
                // Skip(5) passes over the five input columns, leaving the three that the run
                // appends.
                Assert.Equal(new[] { "Path of Destination", "Operation Status", "Path of Source" }, output[0].Skip(5));
                for (int code = 101; code <= 104; code++)
                {
                    Assert.Equal(code.ToString(), File.ReadAllText(Destination(code)));
                    // Row 0 of the output is the header, so code 101 is on row 1.
                    Assert.Equal(new[] { Destination(code), "ok", sources[code - 101] }, output[code - 100].Skip(5));
                }
                // Code 105 has no receipt: no copy is made and the source is left empty.
                Assert.Equal(new[] { "File non trovato", "not Ok", "" }, output[5].Skip(5));
                Assert.False(Directory.Exists("output/2026/marzo 2026/05.03.2026/105"));

                Assert.Contains("To: " + ConfigUtil.GetStatusEmail(), server.Received);
                Assert.Contains("filename=output.xls", server.Received);
                // Whitespace is stripped because the printed mail wraps the base64 attachment
                // across lines.
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes("output/output.xls")), Regex.Replace(server.Received, @"\s", ""));
            }
        }

        [Fact]
        public void PianificataRunsTheSameChainOnATickAtTheSetTimeUntilStopped()
        {
            WriteArchivesAndInput(date: "no date");
            using (MailServer server = new MailServer())
            using (Form1 form = StartProgram())
            {
                ToolStripMenuItem manuale = MenuItem(form, "Start", "Manuale");
                ToolStripMenuItem pianificata = MenuItem(form, "Start", "Pianificata Start");
                System.Windows.Forms.Timer timer = Field<System.Windows.Forms.Timer>(form, "timer1");
                // Keeps the minute saved below from passing before the two ticks fire.
                while (DateTime.Now.Second > 50)
                    Thread.Sleep(500);
                // Sets the schedule to the current hour and minute, so a tick now is due.
                Save(OpenConfigurazione(form), "Hour", DateTime.Now.Hour.ToString(), "Minute", DateTime.Now.Minute.ToString());

                pianificata.PerformClick();
                Assert.False(manuale.Enabled);
                Assert.True(timer.Enabled);
                Assert.Equal("Pianificata Stop", pianificata.Text);

                // A run that throws leaves the next tick free to run.
                MethodInfo onTick = typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance);
                // The input holds "no date", so the first tick fails with a FormatException, which
                // Invoke wraps.
                Assert.IsType<FormatException>(Assert.Throws<TargetInvocationException>(() => onTick.Invoke(timer, new object[] { EventArgs.Empty })).InnerException);
                // Rewrites a valid input. The second tick must still run after the failed one.
                WriteArchivesAndInput();
                onTick.Invoke(timer, new object[] { EventArgs.Empty });
                Assert.Equal("101", File.ReadAllText(Destination(101)));
                Assert.True(File.Exists("output/output.xls"));
                PumpUntil(() => server.Count == 1);

                // A second click stops the schedule, and the timer, Manuale and the caption return
                // to their first state.
                pianificata.PerformClick();
                Assert.True(manuale.Enabled);
                Assert.False(timer.Enabled);
                Assert.Equal("Pianificata Start", pianificata.Text);
            }
        }

        [Fact]
        public void AnExistingDestinationFileIsLeftAsItIs()
        {
            WriteArchivesAndInput();
            CreateFile(Destination(101), "old");

            // Calls Automation directly, with no form and no mail.
            Assert.Equal("OK", new Automation().Start(ExcelUtils.DTReader("input/", "input.xls")));

            Assert.Equal("old", File.ReadAllText(Destination(101)));
            Assert.Equal("102", File.ReadAllText(Destination(102)));
        }

        [Fact]
        public void AManualeRunThatFailsIsLoggedAndNeitherExportedNorMailed()
        {
            using (MailServer server = new MailServer())
            using (Form1 form = StartProgram())
            {
                // No input workbook yet.
                RunManuale(form);
                // With no input workbook, the failure is logged under category 1.
                Assert.Contains(" 1 Excel file not exported", Log);
                // Deleted so the next assertion sees only the next run's lines.
                File.Delete("PrilaLia.log");

                // The date column is named "DATA" rather than "DATA1", which fails with the same
                // logged message.
                WriteArchivesAndInput("DATA");
                RunManuale(form);
                Assert.Contains(" 1 Excel file not exported", Log);

                WriteArchivesAndInput(date: "no date");
                RunManuale(form);
                // The expected text comes from DateTime.Parse itself, so it matches the runtime's
                // own wording. It is logged under category 0.
                Assert.Contains(" 0 " + Assert.Throws<FormatException>(() => DateTime.Parse("no date")).Message, Log);

                // None of the three runs created output or sent mail.
                Assert.False(Directory.Exists("output"));
                Assert.Equal(0, server.Count);
            }
        }

        [Fact]
        public void AMailThatCannotBeSentOverSSLIsLoggedAndTheRunStillEnds()
        {
            WriteArchivesAndInput();
            using (MailServer server = new MailServer())
            using (Form1 form = StartProgram())
            {
                // The finally block puts "N" back, so this setting cannot leak into later tests
                // even if the run throws.
                Save(OpenConfigurazione(form), "SSL", "Y");
                try
                {
                    RunManuale(form);
                }
                finally
                {
                    Save(OpenConfigurazione(form), "SSL", "N");
                }

                // The workbook is exported even though the mail fails. The failure is logged under
                // 0 and nothing arrives.
                Assert.True(File.Exists("output/output.xls"));
                Assert.Contains(" 0 ", Log);
                Assert.Equal(0, server.Count);
            }
        }
    }
}
