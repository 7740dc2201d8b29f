using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Tordarix.BulkUSB;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// Base of the device jobs: each test gets a fresh folder of the device stand-in
    /// (stubs/libbulkusb, named by BULKUSB_DEVICE_DIR) and a folder for its own files.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        protected static readonly string Catalogue = Path.Combine(Paths.Stubs, "device.edb");

        protected readonly string DeviceDir = Path.Combine(Path.GetTempPath(), "tordarix-device-" + Guid.NewGuid().ToString("N"));
        private readonly string files = Path.Combine(Path.GetTempPath(), "tordarix-files-" + Guid.NewGuid().ToString("N"));

        protected DeviceTest()
        {
            Environment.SetEnvironmentVariable("BULKUSB_DEVICE_DIR", DeviceDir);
            Directory.CreateDirectory(files);
        }

        public void Dispose()
        {
            Directory.Delete(files, true);
            // Moved first, so that the device goes at once instead of being unplugged file by
            // file: a detach reaching a controller already collected would end the test host.
            if (Directory.Exists(DeviceDir))
            {
                Directory.Move(DeviceDir, files);
                Directory.Delete(files, true);
            }
        }

        /// <summary>
        /// A file of the device's folder: its memories and its state (present, testmode, 12v,
        /// ramcode ...).
        /// </summary>
        protected string InDevice(string name)
        {
            return Path.Combine(DeviceDir, name);
        }

        protected string InFiles(string name)
        {
            return Path.Combine(files, name);
        }

        /// <summary>
        /// A controller on the catalogue stubs/device.edb, polled until its device is attached.
        /// </summary>
        protected static BootDeviceController Attach()
        {
            BootDeviceController controller = new BootDeviceController(Catalogue, "us-east-1", "tordarix-devices");
            controller.OnDeviceAttach += device => { };
            controller.Poll();
            Assert.NotNull(controller.Device);
            return controller;
        }

        protected static DeviceControllerResult Run(BootDeviceController controller, ControllerOperation op, ModuleId module, params object[] args)
        {
            return controller.ExecuteOperation(op, module, op + " " + module, args);
        }

        protected static void WaitFor(Func<bool> condition)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition() && waited.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
            Assert.True(condition());
        }
    }
}
