using System.Linq;
using Tordarix.BulkUSB.Location;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// Location records from pointer and record bytes and back.
    /// </summary>
    public class LocationRecordTests
    {
        private const double STEP = 0.0000256;

        private static readonly byte[] UserBytes = { 0x5A, 0x34, 0x12, 0x02, 0x07, 0x3A, 0x21, 0, 0, 0, 0, 0, 0, 0, 0xF0, 0 };

        [Fact]
        public void UserRecordDecodesAndEncodesItsBytes()
        {
            UserRecord record = new UserRecord(new byte[8], (byte[])UserBytes.Clone());

            Assert.Equal(0x5A, record.Heading);
            Assert.Equal(0x1234, record.Age);
            Assert.Equal(2, record.Platform);
            Assert.Equal(7, record.SerialNumberIndex);
            Assert.Equal(new byte[] { 0x0A, 0x03, 0x01, 0x02 }, record.Spectrum.Take(4));
            Assert.Equal(0x0F, record.Spectrum[19]);
            Assert.Equal(UserBytes, record.Record);
        }

        [Fact]
        public void PointerCarriesPositionAndTypeThroughItsEncryption()
        {
            UserRecord user = new UserRecord(new byte[8], (byte[])UserBytes.Clone());
            user.Latitude = 25.6;
            user.Longitude = -80.25;
            user.Type = (RecordType)3;
            byte[] pointer = user.Pointer;

            DatabaseRecord record = new DatabaseRecord(pointer, new byte[] { 1, 2, 3, 4, 0x10, 0x20, 9, 9 });

            Assert.InRange(record.Latitude, 25.6 - STEP, 25.6 + STEP);
            Assert.InRange(record.Longitude, -80.25 - STEP, -80.25 + STEP);
            Assert.Equal((RecordType)3, record.Type);
            Assert.Equal(0x2010, record.Age);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0x10, 0x20, 0, 0 }, record.Record);
            Assert.Equal(pointer, record.Pointer);
            // The position bytes 2 and 5 and the type byte are not stored in plain.
            Assert.NotEqual((byte)3, pointer[6]);
        }

        [Fact]
        public void WrongSizesAreRefused()
        {
            Assert.Throws<System.Exception>(() => new DatabaseRecord(new byte[7], new byte[8]));
            Assert.Throws<System.Exception>(() => new UserRecord(new byte[8], new byte[8]));
        }
    }
}
