/*
 * Checks that on start the program shows its tray icon with the expected menus, and that Exit
 * disposes the form. Also checks that the settings window lists the .config file's appSettings,
 * and that a new Hour saved there is read both by ConfigUtil and from the file itself.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace PrilaLia.Tests
{
    public class TrayTests : Workspace
    {
        [Fact]
        public void StartsToItsTrayIconWithItsMenuAndExitClosesIt()
        {
            Form1 form = StartProgram();

            NotifyIcon icon = Field<NotifyIcon>(form, "notifyIcon1");
            Assert.True(icon.Visible);
            Assert.NotNull(icon.Icon);
            Assert.Equal(new[] { "Configurazione", "Start", "Exit" }, icon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal(new[] { "Manuale", "Pianificata Start" }, MenuItem(form, "Start").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

            MenuItem(form, "Exit").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ConfigurazioneListsTheSettingsAndAHourSavedThereIsWhatTheScheduleReads()
        {
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var before = Settings(file);
            // Takes the next hour with wraparound, so 23 becomes 0 and the saved value always
            // differs from the old one.
            string hour = ((int.Parse(before["Hour"]) + 1) % 24).ToString();

            using (Form1 form = new Form1())
            {
                Configurazione window = OpenConfigurazione(form);
                DataGridView grid = window.Controls.OfType<DataGridView>().Single();
                // The grid must match the appSettings read straight from the file as XML, key for
                // key.
                Assert.Equal(before, grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => (string)r.Cells[0].Value, r => (string)r.Cells[1].Value));

                Save(window, "Hour", hour);
            }

            // Read in the same process, so this depends on the refresh done by salvaButton_Click.
            Assert.Equal(hour, ConfigUtil.GetHour());
            before["Hour"] = hour;
            // Only Hour changed; every other key keeps its value.
            Assert.Equal(before, Settings(file));
        }

        private static System.Collections.Generic.Dictionary<string, string> Settings(string file)
        {
            // Reads each add element's key and value. ToDictionary throws on a repeated key.
            return XDocument.Load(file).Root.Element("appSettings").Elements("add")
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
        }
    }
}
