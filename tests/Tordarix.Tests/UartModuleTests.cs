using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tordarix.BulkUSB;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// The modules behind the UART (Bluetooth classic, Bluetooth LE, GPS): BootDeviceController on
    /// stubs/device.edb against the device stand-in, and the error paths the Bluetooth operations
    /// rest on.
    /// </summary>
    public class UartModuleTests : DeviceTest
    {
        private static string Version(BootDeviceController controller, ModuleId module)
        {
            return Run(controller, ControllerOperation.GetVersion, module).Result.ToString();
        }

        private string File(string name, string text)
        {
            System.IO.File.WriteAllText(InFiles(name), text);
            return InFiles(name);
        }

        private string PsKeys(string name = "pskeys")
        {
            return System.IO.File.ReadAllText(InDevice(name));
        }

        [Fact]
        public void VersionsOfTheUartModulesAreRead()
        {
            BootDeviceController controller = Attach();

            Assert.Equal("3.1", Version(controller, ModuleId.BLUETOOTH));
            Assert.Equal("12.3", Version(controller, ModuleId.BLUETOOTH_LE));
            Assert.Equal("2.5", Version(controller, ModuleId.GPS));
        }

        [Fact]
        public void BluetoothFirmwareIsDownloadedThenItsPsrFileApplied()
        {
            BootDeviceController controller = Attach();
            // The image's last 16 bytes are the DFU footer, which stays on the host.
            byte[] dfu = Enumerable.Range(0, 1200).Select(i => (byte)i).ToArray();
            string psr = File("module.psr", "// version 4.2, no name\n&028b = 0004 0002\n&0108 = -\n");

            Assert.True(Run(controller, ControllerOperation.Load, ModuleId.BLUETOOTH, dfu, psr).Succeeded);

            Assert.Equal(dfu.Take(1184), System.IO.File.ReadAllBytes(InDevice("bluetooth.bin")));
            Assert.Contains("&028b = 0004 0002", PsKeys());
            Assert.DoesNotContain("&0108", PsKeys());
        }

        [Fact]
        public void BleFlashIsBackedUpBankErasedAndLoadedFromHex()
        {
            BootDeviceController controller = Attach();
            string backup = InFiles("ble.bin");

            Assert.True(Run(controller, ControllerOperation.Backup, ModuleId.BLUETOOTH_LE, backup).Succeeded);
            Assert.Equal(0x20000, new FileInfo(backup).Length);
            Assert.Equal(12, System.IO.File.ReadAllBytes(backup)[0x80]);

            Assert.True(Run(controller, ControllerOperation.Erase, ModuleId.BLUETOOTH_LE).Succeeded);
            Assert.Equal("65535.65535", Version(controller, ModuleId.BLUETOOTH_LE));

            string hex = ":10100000424C45206669726D7761726520312E30E1\n:00000001FF\n";
            Assert.True(Run(controller, ControllerOperation.Load, ModuleId.BLUETOOTH_LE, Encoding.ASCII.GetBytes(hex)).Succeeded);
            Assert.True(Run(controller, ControllerOperation.Backup, ModuleId.BLUETOOTH_LE, backup).Succeeded);
            Assert.Equal("BLE firmware 1.0", Encoding.ASCII.GetString(System.IO.File.ReadAllBytes(backup), 0x1000, 16));
        }

        [Fact]
        public void PsrFileIsLoadedTrustedDevicesClearedAndPsKeysRead()
        {
            BootDeviceController controller = Attach();
            string psr = File("trusted.psr", "&02b3 = 0001 0002 0003\n&2637 = 0004\n&0108 = -\n");

            // Deleted afterwards, and made the factory's keys.
            Assert.True(Run(controller, ControllerOperation.LoadPSRFile, ModuleId.BLUETOOTH, psr, true, true).Succeeded);
            Assert.False(System.IO.File.Exists(psr));
            Assert.Contains("&02b3 = 0001 0002 0003", PsKeys("pskeys.factory"));
            Assert.DoesNotContain("&0108", PsKeys("pskeys.factory"));

            Assert.True(Run(controller, ControllerOperation.ClearTrustedDevices, ModuleId.BLUETOOTH).Succeeded);
            Assert.DoesNotContain("&02b3", PsKeys());
            Assert.DoesNotContain("&2637", PsKeys());

            // Keys the module has no value for (BCCMD status NO_VALUE) are left out.
            DeviceControllerResult read = Run(controller, ControllerOperation.ReadPSKeys, ModuleId.BLUETOOTH, new ushort[] { 0x0001, 0x02B3, 0x028C });
            Assert.True(read.Succeeded);
            Dictionary<ushort, byte[]> keys = (Dictionary<ushort, byte[]>)read.Result;
            Assert.Equal(new ushort[] { 0x0001, 0x028C }, keys.Keys);
            Assert.Equal(new byte[] { 0x12, 0, 0x56, 0x34, 0x78, 0, 0x56, 0 }, keys[0x0001]);
            Assert.Equal("TDX01234", Encoding.ASCII.GetString(keys[0x028C].Where(b => b != 0).ToArray()));
        }

        [Fact]
        public void PsKeyWriteRefusedByTheModuleFailsThePsrLoad()
        {
            BootDeviceController controller = Attach();
            // The module refuses a key longer than 64 words with BCCMD status TOO_BIG; the keys
            // before it are written, those after it are not, and the file is deleted even so.
            string psr = File("long.psr", "&0108 = 0041\n&02b3 = " + string.Join(" ", Enumerable.Repeat("0001", 65)) + "\n&2637 = 0004\n");

            Assert.False(Run(controller, ControllerOperation.LoadPSRFile, ModuleId.BLUETOOTH, psr, true).Succeeded);
            Assert.False(System.IO.File.Exists(psr));
            Assert.Contains("&0108 = 0041", PsKeys());
            Assert.DoesNotContain("&02b3", PsKeys());
            Assert.DoesNotContain("&2637", PsKeys());
        }

        [Fact]
        public void BlcFileIsLoadedOverTheCatalogueTableAndRead()
        {
            BootDeviceController controller = Attach();
            // The catalogue's table for config table version 1.2 sets 0xCE08 and the name at
            // 0xCE50; the file adds the serial number and changes nothing else.
            string blc = File("module.blc", "// serial number\nSCE70 = B L E 0 0 0 4 2 ~\n");

            Assert.True(Run(controller, ControllerOperation.LoadBLCFile, ModuleId.BLUETOOTH_LE, blc).Succeeded);

            DeviceControllerResult read = Run(controller, ControllerOperation.ReadBLC, ModuleId.BLUETOOTH_LE, new ushort[] { 0xCE08, 0xCE50, 0x1234 });
            Assert.True(read.Succeeded);
            Dictionary<ushort, byte[]> keys = (Dictionary<ushort, byte[]>)read.Result;
            Assert.Equal(new ushort[] { 0xCE08, 0xCE50 }, keys.Keys);
            Assert.Equal(new byte[] { 1, 0, 0, 0 }, keys[0xCE08]);
            Assert.Equal("Tordarix T1\0\xFF", Encoding.GetEncoding(28591).GetString(keys[0xCE50], 0, 13));

            // The module's serial number, read as a caller of BTLEModule reads it.
            Assert.True(Run(controller, ControllerOperation.LoadRamcode, ModuleId.BLUETOOTH_LE, controller.GetRamcode(RamcodeModule.BLUETOOTH_LE)).Succeeded);
            BTLEModule ble = new BTLEModule(controller.Device.DevPtr);
            string serial = null;
            Assert.True(ble.ReadSerialNumber(ref serial));
            Assert.Equal("BLE00042", serial);
            Assert.Equal("BLE00042", ble.SerialNumber);
        }
    }
}
