using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PrilaLia.Tests
{
    /// <summary>
    /// Debian's aiosmtpd on the port of the settings, which prints each mail it receives.
    /// (netDumbster was tried: under Mono it drops every mail with an attachment.)
    /// </summary>
    public sealed class MailServer : IDisposable
    {
        private readonly StringBuilder received = new StringBuilder();
        private readonly Process process;

        public MailServer()
        {
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l localhost:" + ConfigUtil.GetSMTPPort())
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (sender, e) => { lock (received) received.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("localhost", int.Parse(ConfigUtil.GetSMTPPort())).Close();
                    return;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>What arrived so far, as the server printed it.</summary>
        public string Received
        {
            get { lock (received) return received.ToString(); }
        }

        public int Count
        {
            get { return Regex.Matches(Received, "MESSAGE FOLLOWS").Count; }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
