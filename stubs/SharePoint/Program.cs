// Stand-in for a SharePoint server: starts the server on 127.0.0.1 at the port given.
// Usage: mono SharePoint.exe <seed.xml> <port>
using System;
using System.Threading;

namespace SharePointStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string seed = args.Length > 0 ? args[0] : "sample-seed.xml";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8085;
            new SharePointServer().Start(System.IO.Path.GetFullPath(seed), port);
            Console.WriteLine("SharePoint stand-in listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
