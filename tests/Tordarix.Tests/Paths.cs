using System;
using System.IO;
using Xunit;

// The tests share the drive root, the device stand-in's folder and the server's port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tordarix.Tests
{
    /// <summary>
    /// Folders of the checkout that the tests use.
    /// </summary>
    internal static class Paths
    {
        /// <summary>
        /// The checkout's root: the first folder above the test assembly that holds stubs/.
        /// </summary>
        public static readonly string Root = FindRoot();

        public static readonly string Stubs = Path.Combine(Root, "stubs");

        private static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
