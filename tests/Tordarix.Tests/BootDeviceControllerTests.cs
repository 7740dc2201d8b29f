using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Tordarix.BulkUSB;
using Tordarix.BulkUSB.Location;
using Tordarix.DetectorTools.Resources;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// BootDeviceController on stubs/device.edb against the device stand-in, and the rules and
    /// error paths the operations rest on.
    /// </summary>
    public class BootDeviceControllerTests : DeviceTest
    {
        private static string Version(BootDeviceController controller, ModuleId module)
        {
            return Run(controller, ControllerOperation.GetVersion, module).Result.ToString();
        }

        /// <summary>
        /// A location block as the device keeps it: 16384 pointers, then 16384 records, with the
        /// given entry first and the rest erased.
        /// </summary>
        private static byte[] Block(byte[] pointer, byte[] record)
        {
            byte[] block = Enumerable.Repeat((byte)0xFF, 16384 * (8 + record.Length)).ToArray();
            pointer.CopyTo(block, 0);
            record.CopyTo(block, 16384 * 8);
            return block;
        }

        [Fact]
        public void DatabaseIsTheFileInTheWorkingFolderElseTheCachedCopy()
        {
            string cached = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tordarix", "DeviceDatabaseV2", "device.edb");
            string workingFolder = Environment.CurrentDirectory;
            JObject catalogue = JObject.Parse(File.ReadAllText(Catalogue));
            try
            {
                Environment.CurrentDirectory = InFiles("");
                File.WriteAllText("device.edb", catalogue.ToString());
                DeviceDatabase database = new BootDeviceController("device.edb", "us-east-1", "tordarix-devices").Database;
                Assert.Equal("Tordarix T1", database.Devices[0].Name);
                // A device's updateable modules are looked up from its own updateable list.
                database.Devices[0].UpdateableModules = new[] { (int)ModuleId.BLUETOOTH };
                Assert.Equal("BLUETOOTH", Assert.Single(database.GetDeviceUpdateableModules(database.Devices[0])).Name);

                // A cached copy with a Version asks S3 for a newer one; this one has none.
                File.Delete("device.edb");
                catalogue.Remove("Version");
                catalogue["Devices"][0]["Name"] = "Cached T1";
                Directory.CreateDirectory(Path.GetDirectoryName(cached));
                File.WriteAllText(cached, catalogue.ToString());
                Assert.Equal("Cached T1", new BootDeviceController("device.edb", "us-east-1", "tordarix-devices").Database.Devices[0].Name);
            }
            finally
            {
                Environment.CurrentDirectory = workingFolder;
                File.Delete(cached);
            }
        }

        [Fact]
        public void AttachTakesTheCatalogueEntryAndDetachFollowsTheUnplug()
        {
            BootDeviceController controller = Attach();

            Assert.Equal("TDX0001234", controller.Device.SerialNumber);
            Assert.Equal("Tordarix T1", controller.Info.Name);
            Assert.Equal(0x20000400u, controller.RamcodeLoadAddress);
            Assert.Equal(8, controller.ProductionModules.Length);
            // The poll at attach found 12 V and the expansion display, added to the module list.
            Assert.True(controller.Info.DeviceHas12VPower);
            Assert.Equal((int)ModuleId.EXPANSION_1_DISPLAY, Assert.Single(controller.DynamicModules).Id);
            Assert.Equal(controller.Info.Modules.Concat(new[] { (int)ModuleId.EXPANSION_1_DISPLAY }), controller.DefaultModules.Select(m => m.Id));

            ManualResetEvent detached = new ManualResetEvent(false), attached = new ManualResetEvent(false);
            controller.OnDeviceDetach += device => detached.Set();
            controller.OnDeviceAttach += device => attached.Set();
            File.Delete(InDevice("present"));
            Assert.True(detached.WaitOne(5000));
            WaitFor(() => controller.Device == null);
            File.WriteAllText(InDevice("present"), "");
            Assert.True(attached.WaitOne(5000));
            Assert.Equal("TDX0001234", controller.Device.SerialNumber);
        }

        [Fact]
        public void DeviceInTestModeIsSentToItsBootloader()
        {
            Directory.CreateDirectory(DeviceDir);
            File.WriteAllText(InDevice("testmode"), "");
            BootDeviceController controller = new BootDeviceController(Catalogue, "us-east-1", "tordarix-devices");
            ManualResetEvent attached = new ManualResetEvent(false);
            controller.OnDeviceAttach += device => attached.Set();

            controller.Poll();
            Assert.Null(controller.Device);
            // It comes back in its bootloader.
            Assert.True(attached.WaitOne(5000));
            Assert.False(controller.Device.IsTestMode);
        }

        [Fact]
        public void VersionsOfTheModulesAreRead()
        {
            BootDeviceController controller = Attach();

            Assert.Equal("1.4", Version(controller, ModuleId.BOOT));
            Assert.Equal("2.1.3.37", Version(controller, ModuleId.MAIN));
            Assert.Equal("2.1", Version(controller, ModuleId.EEPROM));
            Assert.Equal("1.0.0.5", Version(controller, ModuleId.XFLASH));
            Assert.Equal("1.2", Version(controller, ModuleId.DSP_FLASH));
            Assert.Equal("3.2", Run(controller, ControllerOperation.GetMasterVersion, ModuleId.MASTER_VERSION).Result.ToString());
        }

        [Fact]
        public void InternalFlashIsBackedUpErasedLoadedFromS19AndHexReadAndWritten()
        {
            BootDeviceController controller = Attach();
            string backup = InFiles("main.bin"), read = InFiles("read.bin");

            // The backup holds flash1 and flash2, from 0x4000; the version sits at 0x4020.
            Assert.True(Run(controller, ControllerOperation.Backup, ModuleId.MAIN, backup).Succeeded);
            Assert.Equal(0x7C000, new FileInfo(backup).Length);
            Assert.Equal(2u, BitConverter.ToUInt32(File.ReadAllBytes(backup), 0x20));

            Assert.True(Run(controller, ControllerOperation.Erase, ModuleId.MAIN).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Read, ModuleId.MAIN, 0x4020u, 16, read).Succeeded);
            Assert.All(File.ReadAllBytes(read), b => Assert.Equal(0xFF, b));

            string s19 = "S3150000402003000000000000000100000002000000 84\nS70500000000FA\n".Replace(" ", "");
            Assert.True(Run(controller, ControllerOperation.Load, ModuleId.MAIN, Encoding.ASCII.GetBytes(s19)).Succeeded);
            Assert.Equal("3.0.1.2", Version(controller, ModuleId.MAIN));

            // Intel HEX is the form of the XMEGA modules' images; the device takes it the same way.
            string hex = ":10402000040000000200000000000000000000008A\n:00000001FF\n";
            Assert.True(controller.Device.LoadInternalFlash(Encoding.ASCII.GetBytes(hex), "hex"));
            Assert.Equal("4.2", Version(controller, ModuleId.MAIN));

            Assert.True(Run(controller, ControllerOperation.Write, ModuleId.MAIN, 0x6000u, new byte[] { 1, 2, 3, 4 }).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Read, ModuleId.MAIN, 0x6000u, 4, read).Succeeded);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(read));
        }

        [Fact]
        public void ExpansionDisplayHasItsOwnMemoryBehindThePassthrough()
        {
            BootDeviceController controller = Attach();
            string backup = InFiles("display.bin");

            // Its version pointer at 0x4020 leads to 1.3; MAIN keeps 2.1.3.37 there.
            Assert.Equal("1.3", Version(controller, ModuleId.EXPANSION_1_DISPLAY));
            Assert.True(Run(controller, ControllerOperation.Backup, ModuleId.EXPANSION_1_DISPLAY, backup).Succeeded);
            Assert.Equal(0x4100u, BitConverter.ToUInt32(File.ReadAllBytes(backup), 0x20));

            Assert.True(Run(controller, ControllerOperation.Erase, ModuleId.EXPANSION_1_DISPLAY).Succeeded);
            Assert.Equal("4294967295.4294967295", Version(controller, ModuleId.EXPANSION_1_DISPLAY));
            Assert.Equal("2.1.3.37", Version(controller, ModuleId.MAIN));
        }

        [Theory]
        [InlineData(ModuleId.XFLASH, 0x80000)]
        [InlineData(ModuleId.DSP_FLASH, 0x40000)]
        [InlineData(ModuleId.EEPROM, 0x800)]
        public void MemoryIsBackedUpErasedLoadedReadAndWritten(ModuleId module, int size)
        {
            BootDeviceController controller = Attach();
            string backup = InFiles("backup.bin"), read = InFiles("read.bin"), patch = InFiles("patch.bin");

            Assert.True(Run(controller, ControllerOperation.Backup, module, backup).Succeeded);
            byte[] image = File.ReadAllBytes(backup);
            Assert.Equal(size, image.Length);

            Assert.True(Run(controller, ControllerOperation.Erase, module).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Read, module, 0u, 16, read).Succeeded);
            Assert.All(File.ReadAllBytes(read), b => Assert.Equal(0xFF, b));

            image[0x100] = 0x42;
            Assert.True(Run(controller, ControllerOperation.Load, module, image).Succeeded);
            File.WriteAllBytes(patch, new byte[] { 9, 8, 7 });
            Assert.True(Run(controller, ControllerOperation.Write, module, 0x200u, patch).Succeeded);
            new byte[] { 9, 8, 7 }.CopyTo(image, 0x200);

            Assert.True(Run(controller, ControllerOperation.Read, module, 0u, size, read).Succeeded);
            Assert.Equal(image, File.ReadAllBytes(read));
        }

        [Fact]
        public void GpsFlashIsBackedUpErasedLoadedReadAndWritten()
        {
            BootDeviceController controller = Attach();
            string backup = InFiles("gps.bin"), read = InFiles("read.bin");

            Assert.True(Run(controller, ControllerOperation.Write, ModuleId.GPS, 0x100u, new byte[] { 1, 2, 3 }).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Backup, ModuleId.GPS, backup).Succeeded);
            Assert.Equal(0x40000, new FileInfo(backup).Length);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(backup).Skip(0x100).Take(3));

            Assert.True(Run(controller, ControllerOperation.Erase, ModuleId.GPS).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Read, ModuleId.GPS, 0x100u, 3, read).Succeeded);
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, File.ReadAllBytes(read));

            Assert.True(Run(controller, ControllerOperation.Load, ModuleId.GPS, Encoding.ASCII.GetBytes("S107000047505331DD\nS9030000FC\n")).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Read, ModuleId.GPS, 0u, 4, read).Succeeded);
            Assert.Equal("GPS1", File.ReadAllText(read));

            Assert.True(Run(controller, ControllerOperation.Load, ModuleId.GPS_MT3333, Encoding.ASCII.GetBytes("MT33")).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Read, ModuleId.GPS, 0u, 4, read).Succeeded);
            Assert.Equal("MT33", File.ReadAllText(read));
        }

        [Fact]
        public void RamcodeRunsAroundEachOperationAndLoadRamcodeLeavesItRunning()
        {
            BootDeviceController controller = Attach();
            Assert.Equal("ramcode:flash", Encoding.ASCII.GetString(controller.GetRamcode(RamcodeModule.FLASH)));

            string during = null;
            controller.OnUpdate += (device, message, value, total) => during = File.ReadAllText(InDevice("ramcode"));
            Assert.True(Run(controller, ControllerOperation.Backup, ModuleId.XFLASH, InFiles("xflash.bin")).Succeeded);
            Assert.Equal("flash", during);
            Assert.False(File.Exists(InDevice("ramcode")));

            Stopwatch loading = Stopwatch.StartNew();
            Assert.True(Run(controller, ControllerOperation.LoadRamcode, ModuleId.MAIN_POLL_ALL_DEVICES, Encoding.ASCII.GetBytes("ramcode:poll"), 300).Succeeded);
            Assert.True(loading.ElapsedMilliseconds >= 300);
            Assert.Equal(new uint[] { 0x5A5A5A5A, 0x10000040 }, controller.Device.PollAllDevices());
        }

        [Fact]
        public void MasterVersionAndSerialNumberAreSet()
        {
            BootDeviceController controller = Attach();

            Assert.True(Run(controller, ControllerOperation.SetMasterVersion, ModuleId.MASTER_VERSION, new VersionInfo(4, 7)).Succeeded);
            Assert.Equal("4.7", Run(controller, ControllerOperation.GetMasterVersion, ModuleId.MASTER_VERSION).Result.ToString());

            DeviceControllerResult serial = Run(controller, ControllerOperation.SetSerialNumber, ModuleId.MAIN, "TDX0009876");
            Assert.True(serial.Succeeded);
            Assert.Equal("TDX0009876", serial.Result);
            Assert.Equal("TDX0009876", Attach().Device.SerialNumber);
        }

        [Fact]
        public void PreferencesCarryTheCatalogueNamesAndAreSetAndRestored()
        {
            BootDeviceController controller = Attach();
            Func<Preference[]> read = () => (Preference[])Run(controller, ControllerOperation.GetPreferences, ModuleId.EEPROM).Result;

            Preference[] prefs = read();
            Assert.Equal(new[] { "Volume", "Brightness", "Pilot Mode", "Units" }, prefs.Select(p => p.Name));
            Assert.Equal(new uint[] { 5, 3, 0, 0 }, prefs.Select(p => p.Current));
            Assert.Equal(10, prefs[0].Maximum);
            Assert.Equal("Metric", prefs[3].Values[1].Name);

            prefs[0].Current = 8;
            prefs[3].Current = 1;
            Assert.True(Run(controller, ControllerOperation.SetPreferences, ModuleId.EEPROM, (object)prefs).Succeeded);
            Assert.Equal(new uint[] { 8, 3, 0, 1 }, read().Select(p => p.Current));

            Assert.True(Run(controller, ControllerOperation.SetPreferenceDefaults, ModuleId.EEPROM).Succeeded);
            Assert.Equal(new uint[] { 5, 3, 0, 0 }, read().Select(p => p.Current));
        }

        [Fact]
        public void LocationDatabasesAreLoadedCountedReadAndVerified()
        {
            BootDeviceController controller = Attach();
            UserRecord user = new UserRecord(new byte[8], new byte[16]) { Latitude = 25.6, Longitude = -80.25, Type = (RecordType)3, Heading = 90 };
            DatabaseRecord camera = new DatabaseRecord(user.Pointer, new byte[] { 45, 0, 1, 80, 7, 0, 0, 0 });
            byte[] users = Block(user.Pointer, user.Record), database = Block(camera.Pointer, camera.Record);

            Assert.True(Run(controller, ControllerOperation.LoadUserDatabase, ModuleId.USER_DATABASE, users).Succeeded);
            Assert.Equal(1, Run(controller, ControllerOperation.CountUserDatabase, ModuleId.USER_DATABASE).Result);
            UserRecord readUser = Assert.Single((UserRecord[])Run(controller, ControllerOperation.ReadUserDatabase, ModuleId.USER_DATABASE).Result);
            Assert.Equal(90, readUser.Heading);
            Assert.InRange(readUser.Latitude, 25.59, 25.61);

            Assert.True(Run(controller, ControllerOperation.LoadDefenderDatabase, ModuleId.DATABASE, database, true).Succeeded);
            Assert.True(Run(controller, ControllerOperation.VerifyDefenderDatabase, ModuleId.DATABASE, database).Succeeded);
            Assert.Equal(1, Run(controller, ControllerOperation.CountDatabase, ModuleId.DATABASE).Result);
            Assert.Equal(80, Assert.Single((DatabaseRecord[])Run(controller, ControllerOperation.ReadDefenderDatabase, ModuleId.DATABASE).Result).Speed);

            Assert.Equal(0, Run(controller, ControllerOperation.CountDatabase2, ModuleId.DATABASE_2).Result);
            Assert.False(Run(controller, ControllerOperation.VerifyDefenderDatabase2, ModuleId.DATABASE_2, database).Succeeded);
            Assert.True(Run(controller, ControllerOperation.LoadDefenderDatabase2, ModuleId.DATABASE_2, database, true).Succeeded);
            Assert.True(Run(controller, ControllerOperation.VerifyDefenderDatabase2, ModuleId.DATABASE_2, database).Succeeded);
            Assert.Equal(7, Assert.Single((DatabaseRecord[])Run(controller, ControllerOperation.ReadDefenderDatabase2, ModuleId.DATABASE_2).Result).Age);

            Assert.True(Run(controller, ControllerOperation.LoadFirmwareUpdate, ModuleId.FIRMWARE_UPDATE, Encoding.ASCII.GetBytes("update")).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Backup, ModuleId.FIRMWARE_UPDATE, InFiles("update.bin")).Succeeded);
            Assert.StartsWith("update\xFF", Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(InFiles("update.bin"))));
        }

        [Fact]
        public void PollAllDevicesFindsTwelveVoltsAndTheExpansionModules()
        {
            BootDeviceController controller = Attach();
            Assert.Equal(new uint[] { 0x5A5A5A5A, 0x10000040 }, (uint[])Run(controller, ControllerOperation.PollAllDevices, ModuleId.MAIN_POLL_ALL_DEVICES).Result);

            // Without 12 V nothing answers the poll at attach.
            File.Delete(InDevice("12v"));
            BootDeviceController unpowered = Attach();
            Assert.False(unpowered.Info.DeviceHas12VPower);
            Assert.Empty(unpowered.DynamicModules);
        }

        [Fact]
        public void BatchRunsTheQueueWithItsEventsAndKeepsItUnlessCleared()
        {
            BootDeviceController controller = Attach();
            ConcurrentQueue<string> started = new ConcurrentQueue<string>(), updates = new ConcurrentQueue<string>();
            ConcurrentQueue<int> percents = new ConcurrentQueue<int>();
            DeviceControllerResult[] results = null;
            AutoResetEvent done = new AutoResetEvent(false);
            controller.OnOperationStart += op => started.Enqueue(op.Description);
            controller.OnOperationComplete += (percent, result) => percents.Enqueue(percent);
            controller.OnUpdate += (device, message, value, total) => updates.Enqueue(message);
            controller.OnAllOperationsComplete += all => { results = all; done.Set(); };

            controller.Add(ControllerOperation.GetVersion, ModuleId.MAIN, "main version");
            controller.Add(ControllerOperation.Backup, ModuleId.XFLASH, "audio backup", InFiles("xflash.bin"));
            controller.Add(new[] { new DeviceControllerOperation { Operation = ControllerOperation.Erase, Module = ModuleId.DSP_FLASH, Description = "dsp erase" } });
            controller.ExecuteOperations();
            Assert.True(controller.IsBusy);
            Assert.True(done.WaitOne(10000));
            Assert.False(controller.IsBusy);

            Assert.True(results.All(r => r.Succeeded));
            Assert.Equal("2.1.3.37", results[0].Result.ToString());
            WaitFor(() => percents.Count == 3 && started.Count == 3);
            Assert.Equal(new[] { "audio backup", "dsp erase", "main version" }, started.OrderBy(s => s));
            Assert.Equal(new[] { 33, 66, 100 }, percents.OrderBy(p => p));
            Assert.Contains("Reading", updates);
            Assert.Contains("Erasing", updates);

            controller.ExecuteOperations(true);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(3, results.Length);
            controller.ExecuteOperations();
            Assert.True(done.WaitOne(10000));
            Assert.Empty(results);
        }

        [Fact]
        public void StoredErrorsAreReadAndCleared()
        {
            BootDeviceController controller = Attach();
            StoredError[] errors;

            controller.Device.GetErrors(out errors);
            Assert.Equal(new[] { 0x101, 0x102, 0x205 }, errors.Select(e => (int)e.ErrorCode));
            Assert.Equal(new[] { 2, 0, 7 }, errors.Select(e => e.Count));

            controller.Device.ClearErrors();
            controller.Device.GetErrors(out errors);
            Assert.Equal(new[] { 0x101, 0x102, 0x205 }, errors.Select(e => (int)e.ErrorCode));
            Assert.All(errors, e => Assert.Equal(0, e.Count));
        }

        [Fact]
        public void OperationWithoutDeviceFails()
        {
            BootDeviceController controller = new BootDeviceController(Catalogue, "us-east-1", "tordarix-devices");

            DeviceControllerResult result = Run(controller, ControllerOperation.Backup, ModuleId.EEPROM, InFiles("eeprom.bin"));
            Assert.False(result.Succeeded);
            Assert.False(File.Exists(InFiles("eeprom.bin")));
        }

        [Fact]
        public void FailedRamcodeLoadFailsTheOperationBeforeItRuns()
        {
            BootDeviceController controller = Attach();
            byte[] flash = controller.GetRamcode(RamcodeModule.FLASH);

            controller.SetRamcode(RamcodeModule.FLASH, new byte[] { 0xDE, 0xAD });
            Assert.False(Run(controller, ControllerOperation.Erase, ModuleId.XFLASH).Succeeded);

            controller.SetRamcode(RamcodeModule.FLASH, flash);
            Assert.Equal("1.0.0.5", Version(controller, ModuleId.XFLASH));
        }

        [Fact]
        public void WrongArgumentTypeFailsWithItsException()
        {
            BootDeviceController controller = Attach();
            string error = null;
            controller.OnError += message => error = message;

            DeviceControllerResult result = Run(controller, ControllerOperation.Read, ModuleId.MAIN, 0x4020, 16, InFiles("read.bin"));
            Assert.False(result.Succeeded);
            Assert.IsType<InvalidCastException>(result.Result);
            Assert.StartsWith("DeviceController Exception", error);
            // The ramcode is left even so.
            Assert.False(File.Exists(InDevice("ramcode")));
        }

        [Fact]
        public void CancelStopsTheBatchBetweenOperations()
        {
            BootDeviceController controller = Attach();
            DeviceControllerResult[] results = null;
            ManualResetEvent done = new ManualResetEvent(false);
            controller.OnAllOperationsComplete += all => { results = all; done.Set(); };
            // Progress comes while the backup runs, so the cancel falls between the two operations.
            controller.OnUpdate += (device, message, value, total) => controller.CancelOperations();

            controller.Add(ControllerOperation.Backup, ModuleId.XFLASH, "backup", InFiles("xflash.bin"));
            controller.Add(ControllerOperation.Erase, ModuleId.XFLASH, "erase");
            controller.ExecuteOperations(true);

            Assert.True(done.WaitOne(10000));
            Assert.True(Assert.Single(results).Succeeded);
            Assert.Equal("1.0.0.5", Version(controller, ModuleId.XFLASH));
        }
    }
}
