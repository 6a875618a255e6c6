/*
 * Matches each row of an input DataTable to a PDF on disk, copies it into a dated output tree and
 * exports the annotated table. Start adds three result columns and builds a dictionary of files
 * under the second search root, once per call. For each data row it then tries three fixed path
 * layouts under the first search root in turn: a dotted date folder, an underscored date folder
 * and an ENI-prefixed folder. Only when the ENI path is empty or absent does it fall back to that
 * dictionary. Every route builds the destination with BuildDestinationPath and records source,
 * destination and status on the row. Row 0 is treated as a header row, and the finished table goes
 * to ExcelUtils.FastExport, whose result is returned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using PrilaLia.Utils;
using System.Configuration;
using System.IO;
using System.Data;
using _Excel = Microsoft.Office.Interop.Excel;
using Calnerio.Utils;

namespace PrilaLia
{
    class Automation
    {
        /// <summary>
        /// The search and output roots are joined to folder names with no separator, so each
        /// configured path must end with a separator.
        /// </summary>
        string searchPath1 = ConfigurationManager.AppSettings["FirstSearchPath"];
        string searchPath2 = ConfigurationManager.AppSettings["SecondSearchPath"];
        /// <summary>
        /// Root of the tree that matched files are copied into, and also the folder FastExport
        /// writes the table to.
        /// </summary>
        string outputFilePath = ConfigurationManager.AppSettings["OutputFilePath"];
        /// <summary>
        /// File name that FastExport gives the exported table.
        /// </summary>
        string outputFile = ConfigurationManager.AppSettings["OutputFileName"];
        /// <summary>
        /// Returns the FastExport result, or "notok" when the table has no DATA1 column; data rows
        /// also read COD_VEL and CONTRATTO, so those columns must exist. The three columns are
        /// added before that check, and adding a name the table already has throws, so one table
        /// can pass through Start only once.
        /// </summary>
        public string Start(System.Data.DataTable dt)
        {
            DataColumn statusColumn = new DataColumn("Status");
            DataColumn pathColumn = new DataColumn("Path");
            DataColumn sourcePathColumn = new DataColumn("SourcePath");
            dt.Columns.Add(pathColumn);
            dt.Columns.Add(statusColumn);
            dt.Columns.Add(sourcePathColumn);
            DataColumn dateColumn = dt.Columns["DATA1"];
            Dictionary<int, List<FileInfo>> directoryDictionary = null;
            bool copied = false;
            // The second tree is scanned once here, before the row loop, so the fallback route
            // sees the files as they were at this point.
            directoryDictionary = BuildDictionary(this.searchPath2);

            if (dateColumn != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // IndexOf searches the row collection to get this row's position; position 0
                    // is the header row.
                    int index = dt.Rows.IndexOf(row);
                    copied = false;
                    // Row 0 holds the sheet's column labels, so it gets labels for the new columns
                    // instead of a lookup.
                    if (index == 0)
                    {
                        row[statusColumn] = "Operation Status";
                        row[sourcePathColumn] = "Path of Source";
                        row[pathColumn] = "Path of Destination";
                        //Setting operation status at header
                    }
                    else
                    {
                        // All three candidate paths are built up front; each is "" when DATA1 or
                        // COD_VEL is empty, which the checks below treat as not found.
                        // DateTime.Parse reads DATA1 with the current culture and throws on text
                        // it cannot read, which ends Start.
                        string dotPath = this.LookUpFilePath(row["DATA1"].ToString(), row["COD_VEL"].ToString(), this.searchPath1);
                        string underscorePath = this.LookUpUnderscoreFilePath(row["DATA1"].ToString(), row["COD_VEL"].ToString(), this.searchPath1);
                        string eniPath = this.LookUpEniFilePath(row["DATA1"].ToString(), row["COD_VEL"].ToString(), this.searchPath1);
                        // The first route that copies wins: continue skips the later routes and
                        // the not-found marking. If the file exists but the destination is ""
                        // because CONTRATTO is empty, control falls through to the next route.
                        if (!(dotPath == "") && File.Exists(dotPath))
                        {
                            string destinationPath = this.BuildDestinationPath(outputFilePath, row["DATA1"].ToString(), row["CONTRATTO"].ToString(), row["COD_VEL"].ToString());
                            if (!(destinationPath == ""))
                            {
                                FileUtils.CopyRenamed(dotPath, destinationPath);
                                row[statusColumn] = "ok";
                                copied = true;
                                row[pathColumn] = destinationPath;
                                row[sourcePathColumn] = dotPath;
                                continue;
                            }
                        }

                        if (!(underscorePath == "") && File.Exists(underscorePath))
                        {
                            string destinationPath = this.BuildDestinationPath(outputFilePath, row["DATA1"].ToString(), row["CONTRATTO"].ToString(), row["COD_VEL"].ToString());
                            if (!(destinationPath == ""))
                            {
                                FileUtils.CopyRenamed(underscorePath, destinationPath);
                                row[statusColumn] = "ok";
                                copied = true;
                                row[pathColumn] = destinationPath;
                                row[sourcePathColumn] = underscorePath;
                                continue;
                            }
                        }

                        // The else below belongs to this check alone, so the dictionary fallback
                        // runs only when the ENI path is empty or absent, whatever happened on the
                        // first two routes.
                        if (!(eniPath == "") && File.Exists(eniPath))
                        {
                            string destinationPath = this.BuildDestinationPath(outputFilePath, row["DATA1"].ToString(), row["CONTRATTO"].ToString(), row["COD_VEL"].ToString());
                            if (!(destinationPath == ""))
                            {
                                FileUtils.CopyRenamed(eniPath, destinationPath);
                                row[statusColumn] = "ok";
                                copied = true;
                                row[pathColumn] = destinationPath;
                                row[sourcePathColumn] = eniPath;
                                continue;
                            }
                        }
                        else
                            if (directoryDictionary != null)
                        {
                            // Dictionary keys are parsed codes, so the row's code is parsed the
                            // same way for the lookup; CheckDebt then confirms the folder and the
                            // date.
                            int codVel = FileUtils.ParseCodVel(row["COD_VEL"].ToString());
                            if (directoryDictionary.ContainsKey(codVel))
                            {
                                FileInfo debt = null;
                                try
                                {
                                    List<FileInfo> info = directoryDictionary[codVel];
                                    // The loop does not stop at the first match, so every matching
                                    // file is copied to the same destination and the row ends up
                                    // naming the last one.
                                    foreach (FileInfo item in info)
                                    {
                                        // Set before the check so the catch below can name the
                                        // folder of the file being handled.
                                        debt = item;

                                        if (CheckDebt(item, row["COD_VEL"].ToString(), row["DATA1"].ToString()))
                                        {
                                            string destinationPath = BuildDestinationPath(outputFilePath, row["DATA1"].ToString(), row["CONTRATTO"].ToString(), row["COD_VEL"].ToString());
                                            if (!(destinationPath == ""))
                                            {
                                                FileUtils.CopyRenamed(item.Directory.FullName + Path.DirectorySeparatorChar + item.Name, destinationPath);
                                                row[statusColumn] = "ok";
                                                copied = true;
                                                row[pathColumn] = destinationPath;
                                                row[sourcePathColumn] = item.Directory.FullName + Path.DirectorySeparatorChar + item.Name;
                                            }
                                        }


                                    }
                                }
                                catch (PathTooLongException e)
                                {

                                    // A too-long path ends the rest of this row's list; the row is
                                    // then marked not found unless an earlier file in the list was
                                    // already copied.
                                    Logger.Log(e.Message + " " + debt.Directory.Name, LogType.File);
                                }
                            }
                        }


                        // copied stays false when no route made a copy.
                        if (!copied)
                        {
                            // Only status and path mark the miss; SourcePath is left unset.
                            row[statusColumn] = "not Ok";
                            row[pathColumn] = "File non trovato";
                        }
                    }
                }
                // Callers compare this result with "OK".
                return ExcelUtils.FastExport(this.outputFilePath, dt, this.outputFile);
            }
            else
            {
                return "notok";
            }
        }
        /// <summary>
        /// Builds root\year\MONTH year\dd.MM.yyyy \code.pdf. Example: 5 March 2024 and code 123
        /// give root + "2024\" + M + " 2024\05.03.2024 \123.pdf", where M is "MARCH" after
        /// enCultureToItalian. The format string ends in a space, so the day folder name carries a
        /// trailing space. Returns "" when the date or code is empty.
        /// </summary>
        public string LookUpFilePath(string extractedDate, string codClient, string rootDir)
        {
            string FName = "";
            DateTime specificDate = DateTime.MinValue;
            if (extractedDate != "" && codClient != "")
            {
                specificDate = DateTime.Parse(extractedDate);

                // The month name is taken from en-US, so the text handed to enCultureToItalian
                // does not depend on the machine's culture.
                System.Globalization.CultureInfo en = new System.Globalization.CultureInfo("en-US");
                string month_name = en.DateTimeFormat.GetMonthName(specificDate.Month).ToUpper(en);
                month_name = FileUtils.enCultureToItalian(month_name);
                string year = specificDate.Year.ToString();
                string formattedDate = specificDate.ToString("dd'.'MM'.'yyyy ");
                FName = FName + rootDir + year + Path.DirectorySeparatorChar + month_name + " " + year + Path.DirectorySeparatorChar + formattedDate + Path.DirectorySeparatorChar + codClient + ".pdf";
            }
            return FName;
        }
        /// <summary>
        /// Same layout as LookUpFilePath with underscores in the day folder, e.g. "05_03_2024 ",
        /// trailing space included.
        /// </summary>
        public string LookUpUnderscoreFilePath(string extractedDate, string codClient, string rootDir)
        {
            string FName = "";
            DateTime specificDate = DateTime.MinValue;
            if (extractedDate != "" && codClient != "")
            {
                specificDate = DateTime.Parse(extractedDate);

                System.Globalization.CultureInfo en = new System.Globalization.CultureInfo("en-US");
                string month_name = en.DateTimeFormat.GetMonthName(specificDate.Month).ToUpper(en);
                month_name = FileUtils.enCultureToItalian(month_name);
                string year = specificDate.Year.ToString();
                string formattedDate = specificDate.ToString("dd'_'MM'_'yyyy ");
                FName = FName + rootDir + year + Path.DirectorySeparatorChar + month_name + " " + year + Path.DirectorySeparatorChar + formattedDate + Path.DirectorySeparatorChar + codClient + ".pdf";
            }
            return FName;
        }
        /// <summary>
        /// Same layout as LookUpFilePath with the day folder prefixed by "ENI ", e.g. "ENI
        /// 05.03.2024 ".
        /// </summary>
        public string LookUpEniFilePath(string extractedDate, string codClient, string rootDir)
        {
            string FName = "";
            DateTime specificDate = DateTime.MinValue;
            if (extractedDate != "" && codClient != "")
            {
                specificDate = DateTime.Parse(extractedDate);

                System.Globalization.CultureInfo en = new System.Globalization.CultureInfo("en-US");
                string month_name = en.DateTimeFormat.GetMonthName(specificDate.Month).ToUpper(en);
                month_name = FileUtils.enCultureToItalian(month_name);
                string year = specificDate.Year.ToString();
                string formattedDate = specificDate.ToString("dd'.'MM'.'yyyy ");
                FName = FName + rootDir + year + Path.DirectorySeparatorChar + month_name + " " + year + Path.DirectorySeparatorChar + "ENI " + formattedDate + Path.DirectorySeparatorChar + codClient + ".pdf";
            }
            return FName;
        }
        /// <summary>
        /// Like LookUpFilePath, but uses the current culture's month name without
        /// enCultureToItalian and joins the parts with literal backslashes.
        /// </summary>
        public string GetLookUpFilePath(string extractedDate, string codClient, string rootDir)
        {
            string FName = "";
            DateTime specificDate = DateTime.MinValue;

            if (extractedDate != "" && codClient != "")
            {
                specificDate = DateTime.Parse(extractedDate);
                string month_name = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(specificDate.Month).ToUpper();
                string year = specificDate.Year.ToString();
                string formattedDate = specificDate.ToString("dd'.'MM'.'yyyy ");
                int nFiles = Directory.GetFiles(rootDir, "*", System.IO.SearchOption.AllDirectories).Length;

                FName = FName + rootDir + year + "\\" + month_name + " " + year + "\\" + formattedDate + "\\" + codClient + ".pdf";
            }

            return FName;
        }
        /// <summary>
        /// Builds root\year\MONTH year\dd.MM.yyyy\cod_vel\contratto.pdf. Unlike the lookups, the
        /// day folder has no trailing space and there is one subfolder per code. Example: 5 March
        /// 2024, code 123 and contract 9 give root + "2024\" + M + " 2024\05.03.2024\123\9.pdf".
        /// Returns "" when the date or contract is empty, and Start then skips the copy.
        /// </summary>
        public string BuildDestinationPath(string destinationPathRoot, string extractedDate, string contratto, string cod_vel)
        {
            string gen_path = "";
            if (extractedDate != "" && contratto != "")
            {
                DateTime date = DateTime.Parse(extractedDate);
                System.Globalization.CultureInfo en = new System.Globalization.CultureInfo("en-US");
                string month_name = en.DateTimeFormat.GetMonthName(date.Month).ToUpper(en);
                month_name = FileUtils.enCultureToItalian(month_name);
                string year = date.Year.ToString();
                string formattedDate = date.ToString("dd'.'MM'.'yyyy");
                gen_path = gen_path + destinationPathRoot + year + Path.DirectorySeparatorChar + month_name + " " + year + Path.DirectorySeparatorChar + formattedDate + Path.DirectorySeparatorChar + cod_vel + Path.DirectorySeparatorChar + contratto + ".pdf";
            }
            return gen_path;
        }
        /// <summary>
        /// Scans searchPath and groups the files found under the int keys that GetFilesDictionary
        /// produces; Start uses the result only in its fallback route.
        /// </summary>
        public Dictionary<int, List<FileInfo>> BuildDictionary(string searchPath)
        {
            return FileUtils.GetFilesDictionary(FileUtils.BuildFileList(new DirectoryInfo(searchPath)));
        }
        /// <summary>
        /// A file matches when its folder parses to the row's code and that folder's parent is
        /// named with the row's date as dd.MM.yyyy. The parsed int is compared as text with the row
        /// code's leading zeros dropped, so a row code "0123" matches a folder parsed to 123.
        /// </summary>
        private bool CheckDebt(FileInfo debt, string cod_vel, string data)
        {

            // Parent is the folder above the code folder, so a matching file sits at
            // ...\dd.MM.yyyy\<code folder>\file.
            if (FileUtils.ParseCodVel(debt.Directory.Name).ToString() == cod_vel.TrimStart('0'))
                if (debt.Directory.Parent.Name == FolderDateFormat(data))
                    return true;


            return false;
        }
        /// <summary>
        /// Formats the row date as a second-tree day folder name, dd.MM.yyyy with no trailing
        /// space. Returns "" for empty input, and DateTime.Parse throws on text it cannot read.
        /// </summary>
        private string FolderDateFormat(string input_file_date)
        {
            DateTime specificDate = DateTime.MinValue;
            if (input_file_date != "")
            {
                specificDate = DateTime.Parse(input_file_date);
                string formattedDate = specificDate.ToString("dd'.'MM'.'yyyy");

                return formattedDate;
            }

            return "";
        }
    }
}
