/*
 * Reads named string values from the application's appSettings section through static getters,
 * each of which looks up one fixed key and returns its value as a string. A getter always returns
 * a string, so callers that need a number or a flag must parse the result themselves. A key
 * missing from the configuration makes the indexer return null, and the following ToString call
 * then throws a NullReferenceException.
 */
using System.Configuration;

namespace PrilaLia
{
    public static class ConfigUtil
    {
        public static string GetUserLogin()
        {
            // An empty value in the configuration comes back as an empty string, not null, so it
            // does not throw.
            return ConfigurationManager.AppSettings["UserLogin"].ToString();
        }

        public static string GetPasswordLogin()
        {
            return ConfigurationManager.AppSettings["PasswordLogin"].ToString();
        }

        public static string GetSSL()
        {
            return ConfigurationManager.AppSettings["SSL"].ToString();
        }

        public static string GetLog()
        {
            return ConfigurationManager.AppSettings["Log"].ToString();
        }

        public static string GetHour()
        {
            return ConfigurationManager.AppSettings["Hour"].ToString();
        }

        public static string GetMinute()
        {
            return ConfigurationManager.AppSettings["Minute"].ToString();
        }

        public static string GetExcelPath()
        {
            // The key differs from the method name: this reads InputFilePath, and GetExcelName
            // reads InputFileName.
            return ConfigurationManager.AppSettings["InputFilePath"].ToString();
        }

        public static string GetExcelName()
        {
            return ConfigurationManager.AppSettings["InputFileName"].ToString();
        }

        public static string GetOutputFilePath()
        {
            return ConfigurationManager.AppSettings["OutputFilePath"].ToString();
        }

        public static string GetOutputFileName()
        {
            return ConfigurationManager.AppSettings["OutputFileName"].ToString();
        }

        public static string GetFirstSearchPath()
        {
            return ConfigurationManager.AppSettings["FirstSearchPath"].ToString();
        }

        public static string GetSecondSearchPath()
        {
            return ConfigurationManager.AppSettings["SecondSearchPath"].ToString();
        }

        public static string GetURLServer()
        {
            return ConfigurationManager.AppSettings["URLServer"].ToString();
        }

        public static string GetUserDB()
        {
            return ConfigurationManager.AppSettings["UserDB"].ToString();
        }

        public static string GetPasswordDB()
        {
            return ConfigurationManager.AppSettings["PasswordDB"].ToString();
        }

        public static string GetNameDB()
        {
            return ConfigurationManager.AppSettings["NameDB"].ToString();
        }

        public static string GetSMTPServer()
		{
            // The key has an underscore, SMTP_Server, unlike the method name.
            return ConfigurationManager.AppSettings["SMTP_Server"].ToString();
		}

        public static string GetStatusEmail()
        {
            return ConfigurationManager.AppSettings["StatusEmail"].ToString();
        }

        public static string GetSMTPPort()
		{
            // Reads the key Port, not one with an SMTP prefix, and returns the text unparsed.
            return ConfigurationManager.AppSettings["Port"].ToString();
		}

        public static string GetSender()
		{
            return ConfigurationManager.AppSettings["Sender"].ToString();
		}

        public static string GetSenderPassword()
		{
            // Reads the plain key Password, which is separate from PasswordLogin and PasswordDB.
            return ConfigurationManager.AppSettings["Password"].ToString();
		}
	}
}
