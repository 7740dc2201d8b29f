using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Tordarix.DriverInstall;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// Install and uninstall of the driver installer, run as Program.Main joins them, against the
    /// cmd stand-in in stubs/.
    /// </summary>
    [Collection("DriverInstall")]
    public class DriverInstallTests : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "Tordarix", "DriverInstallation");
        private static readonly string[] Packages = { "TORDARIX_Virtual_Serial", "TordarixBoot", "CobraBoot" };
        private readonly string log = Path.GetTempFileName();

        public DriverInstallTests()
        {
            Environment.SetEnvironmentVariable("CMD_STANDIN_LOG", log);
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!path.Contains(Paths.Stubs))
                Environment.SetEnvironmentVariable("PATH", Paths.Stubs + Path.PathSeparator + path);
        }

        public void Dispose()
        {
            File.Delete(log);
        }

        private string[] Calls()
        {
            return File.ReadAllLines(log);
        }

        [Fact]
        public void InstallUnpacksRunsEachPackageInOrderAndCleans()
        {
            frmInstall form = new frmInstall();
            Assert.True(File.Exists(Path.Combine(Root, Environment.Is64BitOperatingSystem ? "dpinst_x64.exe" : "dpinst_x86.exe")));
            foreach (string package in Packages)
                Assert.True(File.Exists(Path.Combine(Root, package, package + ".inf")), package);
            Assert.True(File.Exists(Path.Combine(Root, "TordarixBoot", "amd64", "WdfCoInstaller01009.dll")));

            form.Run(0);
            Assert.Equal(Packages.Select(p => "install " + Path.Combine(Root, p)), Calls());

            form.Clean();
            Assert.False(Directory.Exists(Root));
        }

        [Fact]
        public void UninstallRemovesEachPackageByItsInf()
        {
            frmInstall form = new frmInstall();
            form.Run(1);
            form.Clean();
            Assert.Equal(Packages.Select(p => "uninstall " + Path.Combine(Root, p, p + ".inf")), Calls());
        }

        [Theory]
        [InlineData(new string[0], "install")]
        [InlineData(new[] { "next" }, "install")]
        [InlineData(new[] { "2" }, "uninstall")]
        [InlineData(new[] { "-1" }, null)]
        public void MainReadsItsArgument(string[] args, string action)
        {
            typeof(frmInstall).Assembly.EntryPoint.Invoke(null, new object[] { args });
            if (action == null)
                Assert.False(File.Exists(log) && Calls().Length > 0);
            else
                Assert.Equal(Enumerable.Repeat(action, 3), Calls().Select(c => c.Split(' ')[0]));
            Assert.False(Directory.Exists(Root));
        }

        [Fact]
        public void MissingInfIsNotRun()
        {
            frmInstall form = new frmInstall();
            File.Delete(Path.Combine(Root, "TordarixBoot", "TordarixBoot.inf"));
            form.Run(0);
            form.Run(1);
            form.Clean();
            Assert.Equal(new[] { "install", "install", "uninstall", "uninstall" }, Calls().Select(c => c.Split(' ')[0]));
        }
    }
}
