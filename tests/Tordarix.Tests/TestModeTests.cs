using System;
using System.Collections.Generic;
using System.IO;
using Tordarix.BulkUSB;
using Tordarix.BulkUSB.Trace;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// TestModeDeviceController and the bench calls of TestModeDevice against the device
    /// stand-in, trace read back through TraceParser, and the test-mode rules they rest on.
    /// </summary>
    public class TestModeTests : DeviceTest
    {
        private TestModeDeviceController controller;

        /// <summary>
        /// A device that runs its main firmware, attached by the controller's poll.
        /// </summary>
        private TestModeDevice AttachInTestMode()
        {
            Directory.CreateDirectory(DeviceDir);
            File.WriteAllText(InDevice("testmode"), "");
            controller = new TestModeDeviceController();
            controller.OnDeviceAttach = device => { };
            controller.Poll();
            Assert.True(controller.Device.IsTestMode);
            return controller.Device;
        }

        private string Text(string name)
        {
            return File.ReadAllText(InDevice(name));
        }

        [Fact]
        public void BenchCallsOfADeviceInTestModeKeepWhatTheyAreGiven()
        {
            TestModeDevice device = AttachInTestMode();

            Assert.True(device.PlayTone(440));
            Assert.Equal("tone 440\n", Text("audio"));
            Assert.True(device.PlayVoice(3));
            Assert.Equal("voice 3\n", Text("audio"));

            // Columns 2-4 of rows 1-2 of the 128 x 64 display.
            Assert.True(device.DisplayFillRectangle(2, 1, 3, 2, 0xF800));
            byte[] display = File.ReadAllBytes(InDevice("display.bin"));
            Assert.Equal(0xF800, BitConverter.ToUInt16(display, (2 * 128 + 4) * 2));
            Assert.Equal(0xFFFF, BitConverter.ToUInt16(display, (2 * 128 + 5) * 2));
            Assert.True(device.DisplaySetBrightness(7));
            Assert.Equal("7\n", Text("brightness"));

            Assert.True(device.ToggleSmartLED(true));
            Assert.True(device.SetMainTestMode(true));
            Assert.True(File.Exists(InDevice("led")) && File.Exists(InDevice("main_testmode")));

            double latitude = 0, longitude = 0;
            ushort heading = 0, speed = 0;
            byte overridden = 0;
            Assert.True(device.SetLocation(25.6, -80.25, 90, 55));
            Assert.True(device.GetLocation(ref latitude, ref longitude, ref heading, ref speed));
            Assert.Equal(new object[] { 25.6, -80.25, (ushort)90, (ushort)55 }, new object[] { latitude, longitude, heading, speed });
            Assert.True(device.GetLocationOverride(ref overridden));
            Assert.Equal(1, overridden);
            Assert.True(device.ClearLocationOverride());
            Assert.True(device.GetLocationOverride(ref overridden));
            Assert.Equal(0, overridden);
            Assert.False(device.GetLocation(ref latitude, ref longitude, ref heading, ref speed));

            // Preferences are the EEPROM values of the bootloader's preference table (Volume at 0x40).
            uint volume = 0;
            Assert.True(device.SetPreference(0x13, 8));
            Assert.True(device.GetPreference(0x13, ref volume));
            Assert.Equal(8u, volume);
            Assert.Equal(8u, BitConverter.ToUInt32(File.ReadAllBytes(InDevice("eeprom.bin")), 0x40));

            // The unit's tracked regions (28 bytes each) and record cache (52 bytes each).
            byte[] regions = new byte[2 * 28], markers = new byte[52];
            BitConverter.GetBytes(0x01873D40u).CopyTo(regions, 28);
            BitConverter.GetBytes(0xFB37E2C0u).CopyTo(regions, 28 + 4);
            BitConverter.GetBytes(0x01873D40u).CopyTo(markers, 0);
            BitConverter.GetBytes((ushort)270).CopyTo(markers, 48);
            File.WriteAllBytes(InDevice("regions.bin"), regions);
            File.WriteAllBytes(InDevice("markers.bin"), markers);
            List<TestModeDevice.SignalTrackingRegion> tracked = device.GetSignalTrackingRegions();
            Assert.Equal(10, tracked.Count);
            Assert.Equal(0xFB37E2C0u, tracked[1].longitude);
            Assert.Equal(0u, tracked[2].latitude);
            List<TestModeDevice.RecordCacheLocation> cache = device.GetRecordCache();
            Assert.Equal(16, cache.Count);
            Assert.Equal(0x01873D40u, cache[0].latitude);
            Assert.Equal(270, cache[0].approach_angle);

            Assert.Equal(4, device.SpiWriteADF4159(new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(InDevice("spi_adf4159.bin")));
            byte[] loop = { 5, 6, 7 }, samples = new byte[4];
            Assert.Equal(3, device.SpiLoopback(loop));
            File.WriteAllBytes(InDevice("spi_adc.bin"), new byte[] { 0x10, 0x20 });
            Assert.Equal(2, device.SpiAdcRead(samples));
            Assert.Equal(new byte[] { 0x10, 0x20, 0, 0 }, samples);
        }

        [Fact]
        public void TraceInjectedForAnEnabledIdIsReadBackAndParsed()
        {
            TestModeDevice device = AttachInTestMode();
            List<TracePacket> packets = new List<TracePacket>();
            TraceParser parser = new TraceParser();
            parser.OnPacketParsed += packet => packets.Add(packet);
            byte[] buffer = new byte[1024];

            Assert.True(device.TraceEnable((TraceID)5));
            Assert.True(device.TraceInject((TraceID)5, new byte[] { 1, 2, 3 }));
            Assert.True(device.TraceInject((TraceID)6, new byte[] { 9 }));
            int read = device.TraceRead(buffer);
            Assert.Equal(19, read);
            parser.Parse(buffer, 0, read);

            TracePacket parsed = Assert.Single(packets);
            Assert.Equal(TraceParser.TraceFormat.V1, parser.Format);
            Assert.Equal((TraceID)5, parsed.Id);
            Assert.Equal(new byte[] { 1, 2, 3 }, parsed.Data);
            Assert.Equal(0, device.TraceRead(buffer));

            // What is kept, a flush drops; disabled, nothing is kept.
            Assert.True(device.TraceInject((TraceID)5, new byte[] { 4 }));
            Assert.True(device.TraceFlush());
            Assert.Equal(0, device.TraceRead(buffer));
            Assert.True(device.TraceDisable((TraceID)5));
            Assert.True(device.TraceInject((TraceID)5, new byte[] { 4 }));
            Assert.Equal(0, device.TraceRead(buffer));
        }

        [Fact]
        public void DeviceNotInTestModeIsResetIntoItBeforeItIsHandedOn()
        {
            controller = new TestModeDeviceController();
            List<TestModeDevice> attached = new List<TestModeDevice>();
            controller.OnDeviceAttach = device => attached.Add(device);

            controller.Poll();
            WaitFor(() => controller.Device != null);

            TestModeDevice handed = Assert.Single(attached);
            Assert.True(handed.IsTestMode);
            Assert.True(handed.PlayTone(440));

            // Unplugged with no detach handler set, it is let go, and taken again when it is back.
            File.Delete(InDevice("present"));
            WaitFor(() => controller.Device == null);
            File.WriteAllText(InDevice("present"), "");
            WaitFor(() => attached.Count == 2);
        }
    }
}
