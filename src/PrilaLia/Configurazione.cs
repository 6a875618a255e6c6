/*
 * Lists every appSettings key of the executable's own .config file with its value, then writes the
 * edited values back when Salva is clicked. The constructor opens the configuration once and fills
 * one grid row per key. The click handler writes each row's value into that same object under the
 * row's key, saves it, and refreshes the cached section. After that,
 * ConfigurationManager.AppSettings in this process reads the new values.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Windows.Forms;

namespace PrilaLia
{
    /// <summary>
    /// Lists the appSettings of the program's .config file, one row per key, and writes the edited
    /// values back when "Salva" is clicked, so the next run and the schedule read them.
    /// </summary>
    public class Configurazione : Form
    {
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn keyColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn valueColumn;
        private System.Windows.Forms.Button salvaButton;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Shared by the constructor and salvaButton_Click. The key column is read-only, so each
        /// row's key still names a setting held here.
        /// </summary>
        private Configuration config;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.keyColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.valueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.salvaButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.keyColumn,
            this.valueColumn});
            this.dataGridView1.Location = new System.Drawing.Point(12, 12);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(460, 400);
            this.dataGridView1.TabIndex = 0;
            // 
            // keyColumn
            // 
            this.keyColumn.HeaderText = "Chiave";
            this.keyColumn.Name = "keyColumn";
            this.keyColumn.ReadOnly = true;
            this.keyColumn.Width = 150;
            // 
            // valueColumn
            // 
            this.valueColumn.HeaderText = "Valore";
            this.valueColumn.Name = "valueColumn";
            this.valueColumn.Width = 250;
            // 
            // salvaButton
            // 
            this.salvaButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.salvaButton.Location = new System.Drawing.Point(397, 424);
            this.salvaButton.Name = "salvaButton";
            this.salvaButton.Size = new System.Drawing.Size(75, 23);
            this.salvaButton.TabIndex = 1;
            this.salvaButton.Text = "Salva";
            this.salvaButton.UseVisualStyleBackColor = true;
            this.salvaButton.Click += new System.EventHandler(this.salvaButton_Click);
            // 
            // Configurazione
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 459);
            this.Controls.Add(this.salvaButton);
            this.Controls.Add(this.dataGridView1);
            this.Name = "Configurazione";
            this.Text = "Configurazione";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        public Configurazione()
        {
            InitializeComponent();

            config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (string key in config.AppSettings.Settings.AllKeys)
            {
                dataGridView1.Rows.Add(key, config.AppSettings.Settings[key].Value);
            }
        }

        private void salvaButton_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                // Convert.ToString turns a cleared cell's null into an empty string, so an emptied
                // value is saved as empty.
                config.AppSettings.Settings[(string)row.Cells[0].Value].Value = Convert.ToString(row.Cells[1].Value);
            }
            // Modified mode writes the changed settings back into the .config file.
            config.Save(ConfigurationSaveMode.Modified);
            // Drops the cached section, so ConfigurationManager.AppSettings reads the saved file.
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection does nothing: there the cached file is dropped instead.
            object monoConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            monoConfigSystem?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(monoConfigSystem, null);
        }
    }
}
