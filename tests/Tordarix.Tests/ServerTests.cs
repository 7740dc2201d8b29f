using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Tordarix.AutoUpdate;
using Tordarix.BulkUSB;
using Tordarix.DetectorTools.Resources;
using Tordarix.Stubs.Server;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// The library against the server replacement stubs/server, run in this process on the port
    /// the library's settings name.
    /// </summary>
    public class ServerTests : DeviceTest, IDisposable
    {
        private const string UPDATES = "http://localhost/DetectorToolsWS/DTUpdates.asmx";
        private static readonly NetworkCredential Creds = new NetworkCredential("dtservice", "Dt-Service-2026");
        private static readonly string Data = Path.Combine(Paths.Stubs, "server", "data");
        private static readonly string Common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tordarix");

        private readonly TordarixServer server = new TordarixServer(80, Data);

        public ServerTests()
        {
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://localhost");
            server.Start();
        }

        public new void Dispose()
        {
            server.Stop();
            base.Dispose();
        }

        /// <summary>
        /// Runs the action on a new STA thread while a watcher answers each form of the type name
        /// that opens, running answer on it on the form's thread; returns the forms' titles.
        /// </summary>
        private static string[] Answering(string formType, Action<Form> answer, Action action)
        {
            var seen = new System.Collections.Generic.List<Form>();
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            while (!ui.Join(50))
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name == formType && f.Visible && !seen.Contains(f))
                    {
                        seen.Add(f);
                        f.BeginInvoke((Action)(() => answer(f)));
                    }
                }
            }
            if (error != null)
                throw new Exception("Failed on the UI thread", error);
            return seen.Select(f => f.Text).ToArray();
        }

        [Fact]
        public void DatabaseIsDownloadedFromS3AndAnOlderCachedCopyRefreshed()
        {
            string cached = Path.Combine(Common, "DeviceDatabaseV2", "device.edb");
            if (Directory.Exists(Path.GetDirectoryName(cached)))
                Directory.Delete(Path.GetDirectoryName(cached), true);
            try
            {
                Assert.Equal("1.0.0.0", new BootDeviceController("device.edb", "us-east-1", "tordarix-updates").Database.Version);
                Assert.Equal(File.ReadAllText(Catalogue), File.ReadAllText(cached));

                JObject older = JObject.Parse(File.ReadAllText(Catalogue));
                older["Version"] = "0.5.0.0";
                File.WriteAllText(cached, older.ToString());
                Assert.Equal("1.0.0.0", new BootDeviceController("device.edb", "us-east-1", "tordarix-updates").Database.Version);
            }
            finally
            {
                File.Delete(cached);
            }
        }

        [Fact]
        public void WebServiceCatalogueAndTheAttachedDevicesDataComeFromTheServer()
        {
            BootDeviceController controller = new BootDeviceController();
            Assert.Equal("Tordarix T1", controller.Database.Devices.Single().Name);
            Assert.Equal(16, controller.Database.Modules.Count);
            Assert.Equal("Units", controller.Database.Preferences.Single(p => p.Id == 0x80).Name);
            Assert.Equal("1.2", controller.Database.BleConfigTables.Single().Version);

            controller.OnDeviceAttach += device => { };
            controller.Poll();

            Assert.Equal("ramcode:flash", Encoding.ASCII.GetString(controller.GetRamcode(RamcodeModule.FLASH)));
            Assert.Equal(6, controller.Info.Ramcode.Length);
            Assert.All(controller.Info.Ramcode, r => Assert.Equal(Convert.ToBase64String(r.baData), r.Data));
            Assert.Equal(new[] { 11, 12 }, controller.Info.Images.Select(i => i.Id));
            // The expansion display found at attach is added to the lists the server gave.
            Assert.Equal(14 + 1, controller.DefaultModules.Length);
            Assert.Equal(8, controller.ProductionModules.Length);
            Assert.Equal(11 + 1, controller.UpdateableModules.Length);
            Assert.Equal(10 + 1, controller.UpdateableAllModules.Length);
            Assert.Equal(8, controller.Info.ProductionModules.Length);

            // Attached again, the device gets its lists anew, not the last ones with its modules
            // added once more.
            ManualResetEvent attached = new ManualResetEvent(false);
            controller.OnDeviceDetach += device => { };
            controller.OnDeviceAttach += device => attached.Set();
            File.Delete(InDevice("present"));
            WaitFor(() => controller.Device == null);
            File.WriteAllText(InDevice("present"), "");
            Assert.True(attached.WaitOne(5000));
            Assert.Equal(14 + 1, controller.DefaultModules.Length);

            DeviceControllerResult supported = Run(controller, ControllerOperation.GetSupportedDevices, default(ModuleId));
            Assert.True(supported.Succeeded);
            Assert.Equal(new[] { "Tordarix T1", "Tordarix T2", "Tordarix R1 Remote" }, ((SupportedDeviceInfo[])supported.Result).Select(d => d.Name));
        }

        [Fact]
        public void DeviceAttachesWithoutInfoWhenTheServerListsNoDevices()
        {
            string data = InFiles("data");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "device.edb"), "{ \"Devices\": [], \"Modules\": [], \"Preferences\": [], \"BleConfigTables\": [] }");
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(Data, "server.json")));
            settings["Catalogue"] = "device.edb";
            File.WriteAllText(Path.Combine(data, "server.json"), settings.ToString());
            server.Stop();
            TordarixServer empty = new TordarixServer(80, data);
            empty.Start();
            try
            {
                BootDeviceController controller = new BootDeviceController();
                Assert.Null(controller.Database.Devices);
                controller.OnDeviceAttach += device => { };
                controller.Poll();
                Assert.Equal("TDX0001234", controller.Device.SerialNumber);
                Assert.Null(controller.Info);
            }
            finally
            {
                empty.Stop();
            }
        }

        [Fact]
        public void DefaultImagesAreWrittenToTheImagesFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tordarix", "Detector Tools Pro");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);

            Attach().LoadImages(101);

            foreach (string name in new[] { "app-logo.png", "brand-logo.png", "background.png" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "images", name)), File.ReadAllBytes(Path.Combine(folder, name)));
        }

        [Fact]
        public void UpdateFormChecksObtainsExtractsAndCompletesTheUpdate()
        {
            string root = Directory.GetDirectoryRoot(AppDomain.CurrentDomain.BaseDirectory);
            // The program folder as IUpdateForm names files in it.
            string program = AppDomain.CurrentDomain.BaseDirectory;
            string tool = program + "AutoUpdateTool.exe";
            IUpdateForm form = new IUpdateForm("Detector Tools", (int)DIVISION.TORDARIX, "1.5.0.0");

            form.CheckForUpdates(UPDATES, Creds);
            Assert.True(form.UpdatesAvailable);
            Assert.Contains("1.5.0.0", form.Controls["lblMessage"].Text);

            string release = null;
            Assert.Equal(0, form.ExtractUpdates(form.ObtainUpdates(UPDATES, Creds), ref release));
            string config = Path.Combine(release, "DetectorTools.exe.config");
            Assert.Equal(File.ReadAllText(Path.Combine(Data, "programs", "DetectorTools", "Release", "DetectorTools.exe.config")), File.ReadAllText(config));

            form.MoveFile(config);
            Assert.True(File.Exists(program + "DetectorTools.exe.config"));
            form.DeleteFile(config);
            Assert.False(File.Exists(program + "DetectorTools.exe.config"));

            try
            {
                form.CompleteUpdate("2.0.0.0");
                Assert.True(File.Exists(tool));
                Assert.False(Directory.Exists(Path.Combine(root, "Tordarix", "DTUpdates")));
                var settings = (System.Configuration.ApplicationSettingsBase)typeof(IUpdateForm).Assembly
                    .GetType("Tordarix.DetectorTools.Resources.Properties.Settings").GetProperty("Default").GetValue(null);
                Assert.Equal("2.0.0.0", settings["AppVersion"]);
            }
            finally
            {
                File.Delete(tool);
            }
        }

        [Fact]
        public void UpdateFormTellsCurrentDiscontinuedAndFailedChecks()
        {
            IUpdateForm current = new IUpdateForm("Detector Tools", (int)DIVISION.TORDARIX, "2.0.0.0");
            current.CheckForUpdates(UPDATES, Creds);
            Assert.False(current.UpdatesAvailable);

            IUpdateForm discontinued = new IUpdateForm("Detector Tools", (int)DIVISION.TORDARIX, "0.9.0.0");
            Assert.Single(Answering("MessageBoxForm", f => f.Close(), () => discontinued.CheckForUpdates(UPDATES, Creds)));
            Assert.False(discontinued.UpdatesAvailable);

            // The service's error text arrives encrypted and is decrypted into the exception.
            IUpdateForm unknown = new IUpdateForm("No Such Tool", (int)DIVISION.TORDARIX, "1.0.0.0");
            Assert.Equal("Unknown program: NoSuchTool", Assert.Throws<Exception>(() => unknown.CheckForUpdates(UPDATES, Creds)).Message);
            Assert.Equal("ERROR obtaining updates.", Assert.Throws<Exception>(() => unknown.ObtainUpdates(UPDATES, Creds)).Message);
        }

        [Fact]
        public void UpdateFormButtonsAnswerTheQuestion()
        {
            IUpdateForm form = new IUpdateForm("Detector Tools", (int)DIVISION.TORDARIX, "1.5.0.0");
            Answering("IUpdateForm", f => ((IButtonControl)f.AcceptButton).PerformClick(), () => form.ShowDialog());
            Assert.True(form.UpdateAnswer);

            Answering("IUpdateForm", f => ((Button)f.Controls["btnNo"]).PerformClick(), () => form.ShowDialog());
            Assert.False(form.UpdateAnswer);
        }

        [Fact]
        public void AutoUpdaterDownloadsSilentlyOrAfterTheFormAndStartsTheSetup()
        {
            string marker = InFiles("setup.marker");
            Environment.SetEnvironmentVariable("SETUP_MARKER", marker);
            foreach (string app in new[] { "DeviceDrivers", "DetectorTools" })
                if (Directory.Exists(Path.Combine(Common, app)))
                    Directory.Delete(Path.Combine(Common, app), true);

            AutoUpdater silent = new AutoUpdater("http://localhost", null, null, "DeviceDrivers", new Version(1, 0, 0, 0));
            silent.Start();
            Assert.Equal(File.ReadAllText(Path.Combine(Data, "webdav", "AutoUpdate", "DeviceDrivers", "drivers.txt")), File.ReadAllText(Path.Combine(silent.LocalPath, "drivers.txt")));

            // Started from a Windows Forms program's message loop, the update ends that loop after
            // starting the setup (a console program would exit instead).
            AutoUpdater shown = new AutoUpdater("http://localhost", "dtservice", "Dt-Service-2026", "DetectorTools", new Version(2, 0, 0, 0));
            string[] changeLog = null;
            string[] titles = Answering("UpdateForm", f => { changeLog = ((TextBox)f.Controls["txtChangeLog"]).Lines; ((IButtonControl)f.AcceptButton).PerformClick(); }, () =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 10 };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    shown.Start();
                    // Mono's Application.Exit ends only the first thread's loop.
                    Application.ExitThread();
                };
                timer.Start();
                Application.Run(new Form());
            });

            Assert.Equal(new[] { "Detector Tools 2.1.0.0" }, titles);
            Assert.Equal(File.ReadAllLines(Path.Combine(Data, "webdav", "AutoUpdate", "DetectorTools", "ReleaseNotes.txt")), changeLog);
            Assert.True(File.Exists(Path.Combine(shown.LocalPath, "ReleaseNotes.txt")));
            Assert.True(File.Exists(Path.Combine(shown.LocalPath, "setup.exe")));
            WaitFor(() => File.Exists(marker));
        }

        [Fact]
        public void AutoUpdaterSkipsWhatIsMissingOrOutsideItsFolder()
        {
            AutoUpdater unknown = new AutoUpdater("http://localhost", null, null, "NoSuchApp", new Version(1, 0, 0, 0));
            unknown.Start();
            Assert.Null(unknown.Config);

            AutoUpdater escaping = new AutoUpdater("http://localhost", null, null, "DeviceDrivers", new Version(1, 0, 0, 0));
            escaping.Config = new AutoUpdateConfig { Files = new[] { "../drivers.txt" } };
            Assert.Single(Answering("MessageBoxForm", f => f.Close(), escaping.DownloadUpdate));
            Assert.False(File.Exists(Path.Combine(Common, "drivers.txt")));
        }
    }
}
