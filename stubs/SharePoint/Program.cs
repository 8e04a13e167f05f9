// Stand-in for a SharePoint server: starts the server on 127.0.0.1 at the port given.
// Usage: mono SharePoint.exe <seed.xml> <port>; paths in the seed file are relative to it.
using System;
using System.IO;
using System.Threading;

namespace SharePointStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string seed = args.Length > 0 ? args[0] : "sample-seed.xml";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8085;
            // The store and its listener live in the AppDomain where ASP.NET serves the pages.
            // ASP.NET loads the host from the application's bin folder: the application is a folder
            // holding this program in bin/ and its web.config.
            string site = Path.Combine(Path.GetTempPath(), "sharepoint-stand-in-" + port);
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(site, "bin", "SharePoint.exe"), true);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web.config"), Path.Combine(site, "web.config"), true);
            SharePointServer server = (SharePointServer)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(SharePointServer), "/", site);
            server.Start(Path.GetFullPath(seed), port);
            Console.WriteLine("SharePoint stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
