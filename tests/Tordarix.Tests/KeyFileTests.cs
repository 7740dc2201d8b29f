using System;
using System.IO;
using System.Linq;
using Tordarix.Bluetooth;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// PSR and BLC key files read, changed and written back; BluetoothAddress parsed and formatted.
    /// </summary>
    public class KeyFileTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void PsrFileIsReadChangedAndWrittenBack()
        {
            File.WriteAllLines(file, new[] { "// keys", "&0001 = 0012 3456 0078 0056", "&02b3 = -", "&zz = 1" });

            PSR psr = new PSR(file);
            Assert.Equal(new ushort[] { 0x0001 }, psr.Keys);
            Assert.Equal(new ushort[] { 0x02B3 }, psr.ClearKeys);
            Assert.Equal(new byte[] { 0x12, 0x00, 0x56, 0x34, 0x78, 0x00, 0x56, 0x00 }, psr.GetValueBytes(0x0001));

            psr.SetKeyValue(0x0108, "Tor");
            psr.RemoveClearKeyValue(0x02B3);
            psr.AddClearKeyValue(0x02B4);
            psr.WriteToFile(file);

            PSR again = new PSR(file);
            Assert.Equal(new ushort[] { 0x0001, 0x0108 }, again.Keys);
            Assert.Equal(new ushort[] { 0x0054, 0x006F, 0x0072 }, again.GetValue(0x0108));
            Assert.Equal(new ushort[] { 0x02B4 }, again.ClearKeys);
        }

        [Fact]
        public void BlcKeysComeFromTheTableThenTheFileAndAreWrittenBack()
        {
            BLC blc = new BLC();
            blc.SetBLCKeysFromString("&CE08 = 01 00 00 00\nSCE50 = T a b l e");
            // A table read later overwrites the keys it sets again.
            blc.SetBLCKeysFromString("&CE08 = 03 00 00 00\nSCE50 = N e w");
            Assert.Equal(new byte[] { 0x03, 0x00, 0x00, 0x00 }, blc.GetValue(0xCE08));
            Assert.Equal(new byte[] { (byte)'N', (byte)'e', (byte)'w' }, blc.GetValue(0xCE50));
            File.WriteAllLines(file, new[] { "// file", "&CE08 = 02 00 00 00", "SCE50 = M y _ D e t ~", "&CEF0 -" });
            blc.SetBLCKeysFromFile(file);

            Assert.Equal(new byte[] { 0x02, 0x00, 0x00, 0x00 }, blc.GetValue(0xCE08));
            Assert.Equal(new byte[] { (byte)'M', (byte)'y', (byte)' ', (byte)'D', (byte)'e', (byte)'t', 0 }, blc.GetValue(0xCE50));
            Assert.Equal(new ushort[] { 0xCEF0 }, blc.ClearKeys);

            blc.WriteToFile(file);
            BLC again = new BLC(file);
            Assert.Equal(blc.Keys, again.Keys);
            Assert.Equal(blc.GetValue(0xCE50), again.GetValue(0xCE50));
            Assert.Equal(new ushort[] { 0xCEF0 }, again.ClearKeys);
        }

        [Fact]
        public void BluetoothAddressIsParsedFromThePsKeyAndFormatted()
        {
            byte[] key = { 0x12, 0x00, 0x56, 0x34, 0x78, 0x00, 0x56, 0x00 };

            BluetoothAddress address = new BluetoothAddress(key);

            Assert.Equal("0056-78-123456", address.FullAddress);
            Assert.Equal(key, address.GetBytes());
        }
    }
}
