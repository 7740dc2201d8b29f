using System;
using System.Diagnostics;
using System.Threading;
using Tordarix.BulkUSB;

namespace Tordarix.Examples.DeviceInfo
{
    /// <summary>
    /// Opens a BootDeviceController on a device database, waits for the device, prints its name,
    /// serial number and module versions, and backs up one module to a file.
    /// Usage: DeviceInfo.exe [device database, default device.edb] [backup file, default
    /// eeprom.bin] [module to back up, default EEPROM]
    /// </summary>
    internal static class Program
    {
        private static readonly ModuleId[] Versioned = { ModuleId.BOOT, ModuleId.MAIN, ModuleId.EEPROM, ModuleId.XFLASH, ModuleId.DSP_FLASH };

        private static int Main(string[] args)
        {
            string database = args.Length > 0 ? args[0] : "device.edb";
            string backupFile = args.Length > 1 ? args[1] : "eeprom.bin";
            ModuleId backupModule = args.Length > 2 ? (ModuleId)Enum.Parse(typeof(ModuleId), args[2], true) : ModuleId.EEPROM;

            // The region and bucket are asked only when the database is neither in the working
            // folder nor cached.
            BootDeviceController controller = new BootDeviceController(database, "us-east-1", "tordarix-updates");
            if (controller.Database == null)
                return Fail("Cannot open the device database " + database);

            // The device is opened only while an attach handler is set.
            controller.OnDeviceAttach += device => { };
            Stopwatch waited = Stopwatch.StartNew();
            while (controller.Device == null && waited.ElapsedMilliseconds < 10000)
            {
                controller.Poll();
                if (controller.Device == null)
                    Thread.Sleep(250);
            }
            if (controller.Device == null || controller.Info == null)
                return Fail("No known device found");

            Console.WriteLine("Device:         {0}", controller.Info.Name);
            Console.WriteLine("Serial number:  {0}", controller.Device.SerialNumber);
            Console.WriteLine("Master version: {0}", controller.ExecuteOperation(ControllerOperation.GetMasterVersion, ModuleId.MASTER_VERSION, "Master version").Result);
            foreach (ModuleId module in Versioned)
                Console.WriteLine("{0,-15} {1}", module + ":", controller.ExecuteOperation(ControllerOperation.GetVersion, module, "Version of " + module).Result);

            if (!controller.ExecuteOperation(ControllerOperation.Backup, backupModule, "Backup of " + backupModule, backupFile).Succeeded)
                return Fail("Backup of " + backupModule + " failed");
            Console.WriteLine("{0} backed up to {1}", backupModule, backupFile);
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
