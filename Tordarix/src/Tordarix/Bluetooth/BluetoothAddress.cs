#region Using Directives

using System;
using System.Linq;

#endregion

namespace Tordarix.Bluetooth
{
    /// <summary>
    /// This class models the 48-bit compound Bluetooth address.
    /// </summary>
    /// <example>
    /// NNAP-UAP-LAP where:
    /// NNAP = Nonsignificant Address Part
    /// UAP  = Upper Address Part
    /// LAP  = Lower Address Part
    /// </example>
    /// <remarks>
    /// The NAP consists of bits 32 through 47.
    /// The UAP consists of bits 24 through 31.
    /// The LAP consists of bits 0 through 23.
    /// </remarks>
    public class BluetoothAddress
    {
        /// <summary>
        /// Unique identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The prefix for the Bluetooth address.
        /// </summary>
        public int NPrefix { get; set; }

        /// <summary>
        /// Lower address part.
        /// </summary>
        public uint NLap { get; set; }

        /// <summary>
        /// Upper address part
        /// </summary>
        public ushort NUap { get; set; }

        /// <summary>
        /// Non-significant address part.
        /// </summary>
        public ushort NNap { get; set; }

        public bool CheckedOut { get; set; }
        public bool Assigned { get; set; }

        public bool HasLicense { get; set; }

        /// <summary>
        /// The radio's serial number.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// The date this address was checked out to a factory.
        /// </summary>
        public DateTime CheckedOutDate { get; set; }

        /// <summary>
        /// The date this address was updated to the database as assigned.
        /// </summary>
        public DateTime AssignedDate { get; set; }

        /// <summary>
        /// Initialize a new instance of the <see cref="BluetoothAddress"/> class.
        /// </summary>
        public BluetoothAddress()
        {
            // Id and NPrefix start at -1, not 0. The dates use DateTime.MinValue because DateTime
            // cannot be null.
            Id = -1;
            NPrefix = -1;
            NLap = 0;
            NUap = 0;
            NNap = 0;

            CheckedOut = false;
            Assigned = false;

            HasLicense = false;
            SerialNumber = String.Empty;
            CheckedOutDate = DateTime.MinValue;
            AssignedDate = DateTime.MinValue;
        }

        /// <summary>
        /// Returns the NLap value as a hexadecimal string.
        /// </summary>
        public string LapAddress
        {
            get
            {
                // "x6" pads to at least six lowercase hex digits. Example: 0xaa1b2c gives
                // "aa1b2c", and 0x1b gives "00001b".
                return NLap.ToString("x6");
            }
        }

        /// <summary>
        /// Returns the NUap value as a hexadecimal string.
        /// </summary>
        public string UapAddress
        {
            get
            {
                return NUap.ToString("x2");
            }
        }

        /// <summary>
        /// Returns the NNap value as a hexadecimal string.
        /// </summary>
        public string NapAddress
        {
            get
            {
                return NNap.ToString("x4");
            }
        }

        /// <summary>
        /// Returns the Bluetooth address as a readable string.
        /// </summary>
        /// <example>
        /// 0055-44-aa1b2c
        /// </example>
        public string FullAddress
        {
            get
            {
                return NapAddress + "-" + UapAddress + "-" + LapAddress;
            }
        }

        /// <summary>
        /// Constructor which initializes instance from 48-bit address.   
        /// </summary>
        /// <param name="addrBytes"></param>
        public BluetoothAddress(byte[] addrBytes)
        {
            // Byte order: [0..1] hold LAP bits 16-31, [2..3] hold LAP bits 0-15, [4..5] hold UAP,
            // and [6..7] hold NAP, each pair low byte first. Example: {aa,00,2c,1b,...} gives NLap
            // 0x00aa1b2c.
            NLap = (uint)(
                addrBytes[2] |
                (addrBytes[3] << 8) |
                (addrBytes[0] << 16) |
                (addrBytes[1] << 24));

            NUap = (ushort)(
                addrBytes[4] |
                (addrBytes[5] << 8));

            NNap = (ushort)(
                addrBytes[6] |
                (addrBytes[7] << 8));
        }

        /// <summary>
        /// Returns the 64-bit value for Bluetooth address.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] addrBytes = new byte[8];

            // BitConverter returns host byte order. On little-endian hosts, index 0 is the low
            // byte, which makes this layout the exact inverse of the byte-array constructor.
            byte[] cnap = BitConverter.GetBytes(NNap);
            byte[] cuap = BitConverter.GetBytes(NUap);
            byte[] clap = BitConverter.GetBytes(NLap);

            addrBytes[0] = clap[2];
            addrBytes[1] = clap[3];
            addrBytes[2] = clap[0];
            addrBytes[3] = clap[1];
            addrBytes[4] = cuap[0];
            addrBytes[5] = cuap[1];
            addrBytes[6] = cnap[0];
            addrBytes[7] = cnap[1];
            return addrBytes;
        }
    }
}
