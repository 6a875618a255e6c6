using Calnerio.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrilaLia.Utils
{
    class FileUtils
    {
        #region UsefulPublicParameters

        /// <summary>
        /// These lists are shared by all callers. FullDirList appends and never clears, so repeated
        /// calls accumulate entries.
        /// </summary>
        public static List<FileInfo> files = new List<FileInfo>();

        public static List<DirectoryInfo> folders = new List<DirectoryInfo>();

        #endregion UsefulPublicParameters

        public static bool SearchInDirectory(string path, string keyword)
        {
            bool res = false;

            return res;
        }

        /// <summary>
        /// Copies only when the target is absent, creating its folder first. An existing target is
        /// left as it is.
        /// </summary>
        public static void CopyRenamed(string oldFilename, string newFilename)
        {
            FileInfo newFile = new FileInfo(newFilename);
            if (!newFile.Exists)// Patch documento non esistente
            {
                newFile.Directory.Create();
                File.Copy(oldFilename, newFilename);
            }
        }

        #region File searching
        #region Method 1
        public static void FullDirList(DirectoryInfo dir, string searchPattern)
        {

            // Each folder is read on its own, so an inaccessible subfolder is skipped and the rest
            // of the tree is still added to files.
            try
            {
                // Ricerca ricorsiva classica:
                FileInfo[] filesDir = dir.GetFiles(searchPattern, SearchOption.TopDirectoryOnly);

                for (int i = 0; i < filesDir.Length; i++)
                {
                    FileInfo file = filesDir[i];

                    files.Add(file);
                }
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                    FullDirList(subDir, searchPattern);
            }
            catch
            {
                Console.WriteLine("Directory {0}  \n could not be accessed!!!!", dir.FullName);
                Logger.Log("Directory " + dir.FullName + " could not be accessed", LogType.File);
                return;  // If we get an exception, we go to the next one...
            }
        }
        #endregion Method 1
        #region Method 2
        /// <summary>
        /// Walks rootDir\level1\level2 and builds the dated folder under each level2 folder. It
        /// then looks there for a subfolder whose digits equal codClient, so "ROSSI 4521" matches
        /// "4521". The first match wins. Returns the dated folder followed by the bare client code,
        /// or "" when nothing matches.
        /// </summary>
        public static string TwoLevelTraverse(string extractedDate, string codClient, DirectoryInfo rootDir)
        {
            string[] resVect = new string[2];
            // Ciclo il first level
            string[] firstTreeLevel = Directory.GetDirectories(rootDir.FullName);
            for (int i = 0; i < firstTreeLevel.Length; i++)
            {
                string firstTreeFolder = firstTreeLevel[i];
                // Ciclo il second level
                string[] secondTreeLevel = Directory.GetDirectories(firstTreeFolder);
                for (int ii = 0; ii < secondTreeLevel.Length; ii++)
                {
                    // Esamino i subfolders:
                    string firstGuessPath = secondTreeLevel[ii];
                    // Costruisco il path
                    if ((resVect[0] = PrepareFilePath(extractedDate, codClient, firstGuessPath)[0]) != "")
                    {
                        resVect[1] = codClient;
                        if (Directory.Exists(resVect[0]))
                        {
                            string[] thirdTreeLevel = Directory.GetDirectories(resVect[0]);

                            for (int iii = 0; iii < thirdTreeLevel.Length; iii++)
                            {
                                string find = thirdTreeLevel[iii];
                                // This is a plain string comparison, so "04521" in a folder name
                                // does not match codClient "4521".
                                if (Regex.Replace(Path.GetFileName(find), "[^0-9]", "").Trim() == codClient)
                                {
                                    // Foldert trovata!
                                    resVect[0] = resVect[0] + resVect[1];
                                    return resVect[0];
                                }
                            }
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Builds initialPath\year\MONTH year\dd.MM.yyyy \ from the send date, and sets res[1] to
        /// codClient followed by a separator. Both stay "" when either input is empty. A date that
        /// cannot be parsed throws.
        /// </summary>
        public static string[] PrepareFilePath(string extractedDate, string codClient, string initialPath)
        {
            string[] res = new string[2] { "", "" };

            DateTime data = DateTime.MinValue;
            if (extractedDate != "" && codClient != "")
            {
                // A.2014     ----> ANNO
                //01           ---->  GENNAIO
                //12.01.2014.   ---->  DATA INVIO

                data = DateTime.Parse(extractedDate);
                res = new string[2];

                // The month name follows the machine culture, so folder names depend on the
                // Windows locale.
                string meseAnno = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(data.Month).ToUpper();
                string anno = data.Year.ToString();
                // The format ends with a space, so the day folder name has a trailing space.
                string dataFormattata = data.ToString("dd'.'MM'.'yyyy ");

                res[0] = initialPath + @"\" + anno + @"\" + meseAnno + " " + anno + @"\" + dataFormattata + @"\";
                res[1] = res[1] + codClient + @"\";
            }
            return res;

        }
        #endregion
        #region Both files are considered obsolete
        /// <summary>
        /// Scan the folder pointed by rootDirecotry pattern param and retrieves all the found files as a concat list  
        /// </summary>
        /// <param name="rootDirectory">Root folder path</param>
        /// <returns>Concat list of files found in the subtree identified by rootDirectory</returns>
        /// 
        public static IEnumerable<FileInfo> BuildFileList(DirectoryInfo rootDirectory)
        {
            System.Diagnostics.Debug.WriteLine("Scanning second path for files." + "Entered at " + DateTime.Now.TimeOfDay);
            IEnumerable<FileInfo> fileList =
                rootDirectory.GetFiles("*.*", System.IO.SearchOption.AllDirectories);

            System.Diagnostics.Debug.WriteLine("Finished scanning" + DateTime.Now.TimeOfDay);

            return fileList;
        }

        /// <summary>
        /// Builds a dictionary where the keys are the clientCode 
        /// and values are a list of files associated to the client.
        /// <param name="fileList">A List of files containing all the directories and subdirectories scanned</param>
        /// <returns></returns>
        /// 
        public static Dictionary<int, List<FileInfo>> GetFilesDictionary(IEnumerable<FileInfo> fileList)
        {
            // Files whose folder yields no code all share key 0.
            Dictionary<int, List<FileInfo>> dictionary = new Dictionary<int, List<FileInfo>>();

            // Dictionary initializing
            int dictionaryKey = 0;
            // Filling up the dictionary.           
            for (int i = 0; i < fileList.Count(); i++)
            {
                // The element of i position in the list
                FileInfo element = fileList.ElementAt(i);
                // Getting the client code associated to it
                dictionaryKey = ParseFileName(element);

                // Each key maps to its files in the order they appear in fileList.
                if (!dictionary.ContainsKey(dictionaryKey))
                {
                    dictionary.Add(dictionaryKey, new List<FileInfo>() { element });
                }
                else
                {
                    dictionary[dictionaryKey].Add(element);
                }

            }
            return dictionary;

        }

        /// <summary>
        /// Retrieves clients Code starting from a file name in the form: codeCod_DDMMYY_p_pag
        /// </summary>
        /// <param name="file">File given in input</param>
        /// <returns>Client code as a int value</returns>
        /// 
        public static int ParseFileName(FileInfo file)
        {
            // The code comes from the parent folder's name, not the file name. All digits are
            // joined, so "A12_B34" gives 1234. No digits, a value above Int32.MaxValue, or a path
            // that is too long all yield 0.
            Int32 resClvCode = 0;
            // Retriving the filename from the complete path
            string fileDirectoryName;

            // Try catch to check if there is PathTooLongException.
            try
            {
                fileDirectoryName = file.Directory.Name;
            }
            catch (PathTooLongException ex)
            {
                Logger.Log(ex.Message, Calnerio.Utils.LogType.File);
                return resClvCode;
            }

            // Stringing operation to get ClientCode
            char[] digits = fileDirectoryName.Where(c => Char.IsDigit(c)).ToArray();
            fileDirectoryName = new string(digits);

            // Try and catch that handles the parsing
            try
            {
                resClvCode = Int32.Parse(fileDirectoryName);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Calnerio.Utils.LogType.File);
                return resClvCode;
            }

            // Return the value as an int
            return resClvCode;
        }
        #endregion

        #endregion

        /// <summary>
        /// Applies the same digit extraction as ParseFileName to any string. Returns 0 when there
        /// are no digits or the number overflows.
        /// </summary>
        public static int ParseCodVel(string theString)
        {
            string fileDirectoryName = theString;

            Int32 resClvCode = 0;
            // Stringing operation to get ClientCode
            char[] digits = fileDirectoryName.Where(c => Char.IsDigit(c)).ToArray();
            fileDirectoryName = new string(digits);

            // Try and catch that handles the parsing
            try
            {
                resClvCode = Int32.Parse(fileDirectoryName);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Calnerio.Utils.LogType.File);
                return resClvCode;
            }

            // Return the value as an int
            return resClvCode;
        }

        /// <summary>
        /// Cuts from the last ".xls" onward (".xlsx" included) and appends _month_day_year.xls,
        /// with the Italian month in lower case. The day is not zero-padded.
        /// </summary>
        public static string AppendDateToFileName(string fileName)
        {
            if (fileName.Contains(".xls")) {
                fileName = fileName.Remove(fileName.LastIndexOf(".xls"));
            
            }

            DateTime data = DateTime.Now;
            // The month is taken from en-US and then translated, so the result does not depend on
            // the machine culture.
            CultureInfo provider = new CultureInfo("en-US");
            string meseAnno = provider.DateTimeFormat.GetMonthName(data.Month).ToUpper(provider);
            meseAnno = enCultureToItalian(meseAnno);
            string giorno = data.Day.ToString();
            string anno = data.Year.ToString();
            return fileName + "_" +meseAnno + "_" + giorno + "_" + anno + ".xls";
        }

        /// <summary>
        /// Expects an upper-case English month name. Any other key throws KeyNotFoundException.
        /// </summary>
        public static string enCultureToItalian(string monthName)
        {
            Dictionary<string, string> pickList = new Dictionary<string, string>{
            {"JANUARY"  , "gennaio"},
            {"FEBRUARY"  , "febbraio"},
            {"MARCH"  , "marzo"},
            {"APRIL"  , "aprile"},
            {"MAY"  , "maggio"},
            {"JUNE"  , "giugno"},
            {"JULY"  , "luglio"},
            {"AUGUST"  , "agosto"},
            {"SEPTEMBER"  , "settembre"},
            {"OCTOBER"  , "ottobre"},
            {"NOVEMBER"  , "novembre"},
            {"DECEMBER" , "dicembre"},
            };
            return pickList[monthName];
        }
    }
}
