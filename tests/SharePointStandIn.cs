using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace EnterpriseApplications.Tests
{
    // Starts the SharePoint stand-in as a child process on a free loopback port with the tests'
    // own seed file, and stops it when the test class is done.
    public class SharePointStandIn : IDisposable
    {
        public const string Seed = @"<Seed>
  <Web Url='/sites/a' Title='Site A'>
    <Web Url='/sites/a/sub' Title='Sub A' />
    <List Title='Mails' ContentTypes='Document;M2S_Email;M2S_Attachment'>
      <Folder Name='2024'><Folder Name='Q1' /></Folder>
      <File Name='readme.txt' Title='Readme'>text</File>
    </List>
    <List Title='Docs' ContentTypes='Document' />
    <List Title='Tasks' Template='107' ContentTypes='Task' />
  </Web>
  <Web Url='/sites/b' Title='Site B'>
    <List Title='Other' ContentTypes='Document' />
  </Web>
</Seed>";

        private readonly Process process;
        public readonly int Port;
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        public SharePointStandIn()
        {
            Port = FreePort();
            string seedPath = Path.GetTempFileName();
            File.WriteAllText(seedPath, Seed);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharePoint.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + seedPath + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true });
            if (process.StandardOutput.ReadLine() == null) throw new InvalidOperationException("The SharePoint stand-in did not start");
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }
}
