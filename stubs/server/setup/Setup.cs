// Stand-in for the setup program an update starts; installs nothing. TordarixServer.csproj builds
// it into the WebDAV folder as setup.exe. It appends one line to the file named by SETUP_MARKER
// (default /tmp/tordarix-setup.marker) and exits.

using System;
using System.IO;

namespace Tordarix.Stubs.Setup
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string marker = Environment.GetEnvironmentVariable("SETUP_MARKER") ?? "/tmp/tordarix-setup.marker";
            File.AppendAllText(marker, "setup " + typeof(Program).Assembly.Location + Environment.NewLine);
        }
    }
}
