// Stand-in for the vendor's web services, S3 bucket and WebDAV folder; not the real thing.
// Usage: mono TordarixServer.exe [port (80)] [data folder (the data folder beside the sources)]

using System;
using System.IO;
using System.Threading;

namespace Tordarix.Stubs.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 80;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: TordarixServer.exe [port] [data folder]");
                return 2;
            }
            string folder = args.Length > 1 ? args[1] : FindDataFolder();
            if (folder == null || !File.Exists(Path.Combine(folder, "server.json")))
            {
                Console.Error.WriteLine("No data folder (server.json) found: " + folder);
                return 2;
            }

            TordarixServer server = new TordarixServer(port, folder);
            server.Start();
            Console.WriteLine("TordarixServer: http://localhost:{0}/ data {1}", port, server.DataFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// The first folder "data" with a server.json beside the program or above it, so that the
        /// build output (stubs/server/bin/...) finds stubs/server/data; else stubs/server/data
        /// below the working folder.
        /// </summary>
        private static string FindDataFolder()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string folder = Path.Combine(dir.FullName, "data");
                if (File.Exists(Path.Combine(folder, "server.json")))
                {
                    return folder;
                }
            }
            return Path.GetFullPath(Path.Combine("stubs", "server", "data"));
        }
    }
}
