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
  <Web Url='/sites/c' Title='Site C'>
    <List Title='Saved' ContentTypes='M2S_Email;M2S_Attachment'>
      <File Name='g1.msg' ContentType='M2S_Email' M2S_Subject='Old' M2S_SenderName='Anna' M2S_SentOn='2024-9-30 8:0:0' M2S_HasAttachments='1' />
      <File Name='g2.msg' ContentType='M2S_Email' M2S_Subject='New' M2S_SenderName='Eva' M2S_SentOn='2024-10-2 8:0:0' M2S_HasAttachments='0' />
      <File Name='g3.msg' ContentType='M2S_Email' M2S_Subject='Newest' M2S_SenderName='Ivan Jansen &lt;ivan@example.org&gt;' M2S_SentOn='2024-10-12 9:0:0' M2S_HasAttachments='1' />
      <File Name='a1.txt' ContentType='M2S_Attachment' M2S_Filename='O&apos;Brien&apos;s notes.txt' M2S_ParentGUID='g1' />
      <File Name='a3.pdf' ContentType='M2S_Attachment' M2S_Filename='three.pdf' M2S_ParentGUID='g3' />
      <File Name='plain.txt' Title='Not a mail' />
    </List>
  </Web>
  <Page Url='/sites/c/Saved.aspx' Assembly='{bin}/Mail2SharePointServer.dll' Type='Mail2SharePointServer.M2S_EmailViewer'
        LibName='Saved' LeftWidth='200' RightWidth='400' TotalHeight='300' />
</Seed>";

        /// <summary>
        /// Owned by this instance and only ended in Dispose.
        /// </summary>
        private readonly Process process;
        public readonly int Port;
        public string Url { get { return "http://127.0.0.1:" + Port; } }

        public SharePointStandIn()
        {
            Port = FreePort();
            string seedPath = Path.GetTempFileName();
            // TrimEnd avoids a doubled slash: a base of "/t/bin/" becomes "/t/bin", giving
            // "/t/bin/Mail2SharePointServer.dll".
            File.WriteAllText(seedPath, Seed.Replace("{bin}", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharePoint.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" \"" + seedPath + "\" " + Port) { UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine returns null only when the child's output closes before any line, which is
            // taken as a failed start.
            if (process.StandardOutput.ReadLine() == null) throw new InvalidOperationException("The SharePoint stand-in did not start");
        }

        /// <summary>
        /// Binding port 0 lets the OS choose a free port, which is read back and released for the
        /// child to use.
        /// </summary>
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
            // Kill only if still running, then wait so the process has fully exited before Dispose
            // returns.
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }
    }
}
