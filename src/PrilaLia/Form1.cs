/*
 * Runs the export from a hidden tray icon. The context menu offers a manual run, which disables
 * both start items and runs WrappedAutomation on a BackgroundWorker. It also offers a scheduled
 * mode that switches a one-minute timer on and off; each tick compares the configured hour and
 * minute with the clock and, on a match, runs WrappedAutomation on the UI thread.
 * WrappedAutomation reads the configured input sheet, passes it to Automation.Start and mails the
 * exported file when Start returns "OK". The three buttons run parts of the process against fixed
 * paths.
 */
using Calnerio.Utils;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Configuration;
using PrilaLia.Utils;
using System.IO;
using System.Diagnostics;

namespace PrilaLia
{
    public class Form1 : Form
    {
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem configurazioneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem startToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pianificataToolStripMenuItem;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components = null;

        private System.ComponentModel.BackgroundWorker backgroundWorker1;

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        /// <summary>
        /// Set while a timer-started run is in progress, so a tick during that run does not start
        /// another.
        /// </summary>
        bool started = false;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.configurazioneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pianificataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configurazioneToolStripMenuItem,
            this.startToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(158, 70);
            // 
            // configurazioneToolStripMenuItem
            // 
            this.configurazioneToolStripMenuItem.Name = "configurazioneToolStripMenuItem";
            this.configurazioneToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.configurazioneToolStripMenuItem.Text = "Configurazione";
            this.configurazioneToolStripMenuItem.Click += new System.EventHandler(this.configurazioneToolStripMenuItem_Click);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.manualeToolStripMenuItem,
            this.pianificataToolStripMenuItem});
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.startToolStripMenuItem.Text = "Start";
            // 
            // manualeToolStripMenuItem
            // 
            this.manualeToolStripMenuItem.Name = "manualeToolStripMenuItem";
            this.manualeToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.manualeToolStripMenuItem.Text = "Manuale";
            this.manualeToolStripMenuItem.Click += new System.EventHandler(this.manualeToolStripMenuItem_Click);
            // 
            // pianificataToolStripMenuItem
            // 
            this.pianificataToolStripMenuItem.Name = "pianificataToolStripMenuItem";
            this.pianificataToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.pianificataToolStripMenuItem.Text = "Pianificata Start";
            this.pianificataToolStripMenuItem.Click += new System.EventHandler(this.pianificataToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 60000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(34, 84);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(140, 145);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(168, 83);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 3;
            this.button3.Text = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public Form1()
        {
            InitializeComponent();
            
            // The window only hosts the tray icon, so it is kept out of the taskbar and hidden
            // from the start.
            this.ShowInTaskbar = false;
            this.WindowState = FormWindowState.Minimized;
            this.Hide();
        }

        private void configurazioneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Configurazione conf = new Configurazione();
            conf.Show();

        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        //NOTIFY ICON EVENTS
        //MAIN OPERATIONAL EVENTS
        private void manualeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both start items stay disabled until RunWorkerCompleted re-enables them, so no
            // second run is requested while the worker is busy; RunWorkerAsync throws if called on
            // a busy worker.
            this.pianificataToolStripMenuItem.Enabled = false;
            this.manualeToolStripMenuItem.Enabled = false;
            backgroundWorker1.RunWorkerAsync();
        }
        //AUTOMATIC EVENTS
        private void timer1_Tick(object sender, EventArgs e)
        {
            // The values are compared as text, and Hour and Minute give no leading zero, so the
            // settings must be unpadded, e.g. "7" and "5" for 07:05. With the 60000 ms interval
            // the check runs about once a minute.
            if (ConfigUtil.GetHour() == DateTime.Now.Hour.ToString() &&
                ConfigUtil.GetMinute() == DateTime.Now.Minute.ToString()
                && started == false)
            {
                //IF time has been reached and timer is in START state
                started = true;
                // This runs on the UI thread, so the tray menu does not respond until the export
                // and mail finish. A run that throws still clears the flag for later ticks.
                try
                {
                    WrappedAutomation();
                }
                finally
                {
                    started = false;
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread; any exception from the run arrives in e.Error of
        /// RunWorkerCompleted instead of being thrown here.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The menu and tray icon belong to the UI thread, so the worker hands these to it.
            this.Invoke((MethodInvoker)delegate
            {
                this.pianificataToolStripMenuItem.Enabled = false;
                notifyIcon1.Visible = true;
                notifyIcon1.ShowBalloonTip(3000, "Selnevel automation", "Exporting begin", ToolTipIcon.None);
            });

            // Start and end times go only to the debug output.
            Debug.WriteLine(DateTime.Now.TimeOfDay);
            WrappedAutomation();            
            Debug.WriteLine(DateTime.Now.TimeOfDay);
        }

        /// <summary>
        /// Runs on the UI thread, so the menu can be changed directly. Both items are re-enabled
        /// together only when the scheduled item is still disabled by the run.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!this.pianificataToolStripMenuItem.Enabled)
            {
                this.pianificataToolStripMenuItem.Enabled = true;
                this.manualeToolStripMenuItem.Enabled = true;
            }
            // Only a thrown error counts as a failure here; a run whose export did not return "OK"
            // still shows "Exporting done".
            if (e.Error != null)
                Logger.Log(e.Error.Message, LogType.Error);
            notifyIcon1.ShowBalloonTip(3000, "Selnevel automation", e.Error == null ? "Exporting done" : "Exporting failed", ToolTipIcon.None);
        }

        private void pianificataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The item's label holds the mode. While it reads Start, a click starts the timer and
            // disables manual runs; otherwise the click stops the timer and restores manual runs.
            if (pianificataToolStripMenuItem.Text.ToLower().Contains("start"))
            {
                this.manualeToolStripMenuItem.Enabled = false;
                this.pianificataToolStripMenuItem.Text = "Pianificata Stop";
                timer1.Enabled = true;
                timer1.Start();
            }
            else
            {
                this.manualeToolStripMenuItem.Enabled = true;
                this.pianificataToolStripMenuItem.Text = "Pianificata Start";
                timer1.Stop();
                timer1.Enabled = false;
            }
        }
        //END NOTIFY ICON EVENTS
        //START TEST BUTTONS


        private void button1_Click(object sender, EventArgs e)
        {
            // Test run against a fixed input sheet; unlike WrappedAutomation it sends no mail and
            // ignores the configured input settings.
            string inputFilePathTest = @"C:\Users\Operator\Desktop\operator.workspace\PrilaLiaDone\PrilaLia\";
            string inputFileNameTest = @"input.xls";

            Automation au = new Automation();
            if (au.Start(ExcelUtils.DTReader(inputFilePathTest, inputFileNameTest)) == ("OK"))
            {

            }
            else {
                Logger.Log("Problem at exporting", LogType.File);   
            }
            
        }

        private void button2_Click(object sender, EventArgs e)
        {
            DirectoryInfo d = new DirectoryInfo(@"P:\@VPN02\SCARICO PAGAMENTI DIRETTI");

        }

        private void button3_Click(object sender, EventArgs e)
        {


            // Builds the fallback file dictionary for a fixed root, the same way
            // Automation.BuildDictionary does.
            string searchPath2 = @"P:\@VPN02\SCARICO PAGAMENTI DIRETTI\";
            Dictionary<int, List<FileInfo>> directoryDictionary = new Dictionary<int, List<FileInfo>>();

            directoryDictionary = FileUtils.GetFilesDictionary(FileUtils.BuildFileList(new DirectoryInfo(searchPath2)));

        }

        //END TEST BUTTONS

        private void WrappedAutomation()
        {
            // Called from the worker thread and from the timer tick. Invoke marshals the balloon
            // to the UI thread in the first case and runs it at once in the second.
            string inputFilePath = ConfigurationManager.AppSettings["InputFilePath"];
            string inputFileName = ConfigurationManager.AppSettings["InputFileName"];

            this.Invoke((MethodInvoker)delegate
            {
                notifyIcon1.Visible = true;
                notifyIcon1.ShowBalloonTip(3000, "Selnevel automation", "Exporting begin", ToolTipIcon.None);
            });
            // Mail is sent only when Start returns exactly "OK"; any other result is only logged.
            // The attachment path joins OutputFilePath and OutputFileName directly, so the former
            // must end with a separator.
            Automation automation = new Automation();

            //Do lazy fast export
            if (automation.Start(ExcelUtils.DTReader(inputFilePath, inputFileName)) == ("OK"))
            {
                //Sendemail
                MailUtils.SendMail(ConfigurationManager.AppSettings["Sender"],
                ConfigurationManager.AppSettings["StatusEmail"], "CALNERIO IMPORTO SINGOLE RATA " + DateTime.Now.ToShortDateString(), "CALNERIO prelievo dell’importo della singola rata : " + DateTime.Now.ToShortDateString(),
                ConfigurationManager.AppSettings["OutputFilePath"] + ConfigurationManager.AppSettings["OutputFileName"]);
            }
            else
            {
                Logger.Log("Excel file not exported", LogType.Operation);
            }
        }


    }
}
