/*
 * Sends one message with one file attachment over SMTP, taking port, host, SSL flag and login from
 * the application settings. Sending is synchronous, and no exception reaches the caller. The inner
 * catch logs send failures, and the outer catch logs setup failures such as a bad address, a
 * missing attachment file or a non-numeric port. smtp_SendCompleted logs the outcome of an
 * asynchronous send whose user state is a string.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Data.OleDb;
using System.Net.Mail;
using System.Globalization;
using System.ComponentModel;
using System.Net;
using Calnerio.Utils;

namespace PrilaLia.Utils
{
    class MailUtils
    {

        /// <summary>
        /// The login user is the Sender setting, not from, and the success log names the
        /// StatusEmail setting, not to.
        /// </summary>
        public static void SendMail(string from, string to, string subject, string body, string filePath)
        {
            try
            {
                using (MailMessage mailMessage = new MailMessage())
                {
                    //Sender e-mail address
                    mailMessage.From = new MailAddress(from);

                    mailMessage.To.Add(new MailAddress(to));
                    mailMessage.Subject = subject;
                    mailMessage.Body = body;
                    //Create Attachment
                    Attachment myAttachment = new Attachment(filePath);
                    //Add Attachment in Mail attachment, you can add multiple attachment to a message
                    mailMessage.Attachments.Add(myAttachment);
                    //Create smtp client
                    SmtpClient smtp = new SmtpClient();

                    smtp.Port = int.Parse(ConfigurationManager.AppSettings["Port"]);
                    smtp.Host = ConfigurationManager.AppSettings["SMTP_Server"];
                    // Only the exact value "Y" enables SSL; a server name containing "gmail" turns
                    // it on regardless.
                    if (ConfigurationManager.AppSettings["SSL"] == "Y")
                        smtp.EnableSsl = true;
                    else
                        smtp.EnableSsl = false;

                    if (ConfigurationManager.AppSettings["SMTP_Server"].Contains("gmail"))
                    {
                        smtp.EnableSsl = true;
                    }

                    //type of authentication 
                    smtp.Credentials = new NetworkCredential(
                        System.Configuration.ConfigurationManager.AppSettings["Sender"],
                        System.Configuration.ConfigurationManager.AppSettings["Password"]);
                    // 300000 ms, that is five minutes, for the blocking Send.
                    smtp.Timeout = 300000;
                    try
                    {

                        smtp.Send(mailMessage);
                        // The date is prepended with no separator, so a log line reads like
                        // "05.03.2024Message sent to: ...".
                        string date = DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                        Logger.Log(date + "Message sent to: " + ConfigurationManager.AppSettings["StatusEmail"], LogType.Operation);


                    }
                    catch (Exception ex)
                    {
                        string date = DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                        Logger.Log(date + ex.Message.ToString(), LogType.Error);

                    }
                    finally
                    {
                        // Disposing the attachments releases the attached file whether or not the
                        // send succeeded.
                        foreach (Attachment at in mailMessage.Attachments)
                            at.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, LogType.Error);
            }
        }

        private static void smtp_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {


            // The cast expects the asynchronous send to have passed a string or null as user
            // state; any other type throws here.
            string token = (string)e.UserState;
            string date = DateTime.Now.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

            if (e.Error != null)
            {
                Logger.Log(date + "Error while sending mail: " + token + " " + e.Error.ToString(), LogType.Error);
            }
            else if (e.Cancelled)
            {

                Logger.Log(date + "Mail sending canceled" + token, LogType.Error);
            }
            else
            {
                Logger.Log(date + "Message sent " + token, LogType.Error);
            }
        }

    }
}
