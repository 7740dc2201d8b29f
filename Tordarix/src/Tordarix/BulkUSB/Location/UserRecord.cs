using System;
using System.Text;

namespace Tordarix.BulkUSB.Location
{
    /// <summary>
    /// Just like DatabaseRecord representation, but with the Spectrum differences.
    /// </summary>
    [Serializable]
    public class UserRecord
    {
        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public double Latitude
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public double Longitude
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public RecordType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        public byte Heading
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Age.
        /// </summary>
        public UInt16 Age
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Platform.
        /// </summary>
        public byte Platform
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the SerialNumberIndex.
        /// </summary>
        public byte SerialNumberIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Holds 20 values of 0-15 when built from a record. Record reads the first 20 and keeps
        /// only the low 4 bits of each.
        /// </summary>
        public byte[] Spectrum
        {
            /* Each byte in the device holds two 4 bit values, so the 10 spectrum bytes
             * of a record are stored here as 20 separate values.
             */
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserRecord"/> class.
        /// </summary>
        /// <param name="pointer">The pointer.</param>
        /// <param name="userRecord">The user record.</param>
        public UserRecord(byte[] pointer, byte[] userRecord)
        {
            // The pointer must be 8 bytes and the record 16. Record bytes: 0 heading, 1-2
            // little-endian age, 3 platform, 4 serial number index, 5-14 packed spectrum. Byte 15
            // is ignored.
            if (pointer.Length != 8)
            {
                throw new Exception("A record pointer must be 8 bytes");
            }

            if (userRecord.Length != 16)
            {
                throw new Exception("A user record entry must be 16 bytes");
            }

            double latitude, longitude;
            RecordType type;
            PointerInfo.GetPointerInfo(pointer, out latitude, out longitude, out type);
            Latitude = latitude;
            Longitude = longitude;
            Type = type;
            Heading = userRecord[0];
            Age = BitConverter.ToUInt16(userRecord, 1);
            Platform = userRecord[3];
            SerialNumberIndex = userRecord[4];
            
            byte[] spectrum = new byte[20];
            int idx = 0;
            for (int i = 5; i < 15; ++i) 
            {
                // The low nibble comes first. For example, the byte 0x3A gives 0x0A and then 0x03.
                spectrum[idx++] = (byte)(userRecord[i] & 0x0F);
                spectrum[idx++] = (byte)(userRecord[i] >> 4 & 0x0F);
            }
            Spectrum = spectrum;
        }

        /// <summary>
        /// Copies into a new spectrum array so the two records never share it. The source Spectrum
        /// must hold at least 20 values.
        /// </summary>
        public UserRecord(UserRecord userRecord)
        {
            if (userRecord == null)
            {
                throw new Exception("userRecord is null!");
            }

            Latitude = userRecord.Latitude;
            Longitude = userRecord.Longitude;
            Type = userRecord.Type;
            Heading = userRecord.Heading;
            Age = userRecord.Age;
            Platform = userRecord.Platform;
            SerialNumberIndex = userRecord.SerialNumberIndex;

            Spectrum = new byte[20];
            Array.Copy(userRecord.Spectrum, Spectrum, Spectrum.Length);
        }

        public byte[] Pointer
        {
            get
            {
                return PointerInfo.GetPointer(Latitude, Longitude, Type);
            }
        }
        public byte[] Record
        {
            get
            {
                // Byte 15 is always zero.
                byte[] buffer = new byte[16];
                byte[] ageBytes = BitConverter.GetBytes(Age);
                buffer[0] = Heading;
                buffer[1] = ageBytes[0];
                buffer[2] = ageBytes[1];
                buffer[3] = Platform;
                buffer[4] = SerialNumberIndex;
                int j = 0;
                for (int i = 5; i < 15; ++i)
                {
                    buffer[i] = (byte)(Spectrum[j++] & 0x0F);
                    // Repacks two values per byte. For example, 0x0A and 0x03 give 0x3A again, and
                    // anything above 15 loses its upper bits.
                    buffer[i] |= (byte)(Spectrum[j++] << 4 & 0xF0);
                }
                return buffer;
            }
        }
    }
}
