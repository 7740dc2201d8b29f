/*
 * Holds one 8-byte database entry together with its 8-byte pointer, decodes both in the
 * constructor and rebuilds their byte forms on demand through Pointer and Record.
 */
using Tordarix.BulkUSB;
using System;

namespace Tordarix.BulkUSB.Location
{
    /// <summary>
    /// Corresponds to a device-side DatabaseRecord entry in gpsloc.cc
    /// </summary>
    public class DatabaseRecord
    {
        public double Latitude
        {
            get;
            private set;
        }

        public double Longitude
        {
            get;
            private set;
        }

        public RecordType Type
        {
            get;
            private set;
        }

        public byte Heading
        {
            get;
            set;
        }

        public byte SecondaryHeading
        {
            get;
            set;
        }

        public byte Status
        {
            get;
            set;
        }

        public byte Speed
        {
            get;
            set;
        }

        public UInt16 Age
        {
            get;
            set;
        }

        /// <summary>
        /// Both arrays must be exactly 8 bytes long. Position and type come from
        /// PointerInfo.GetPointerInfo, which decodes the pointer array in place and encodes it
        /// again before returning. Bytes 6 and 7 of the record are not read.
        /// </summary>
        public DatabaseRecord(byte[] pointer, byte[] databaseRecord)
        {
            if (pointer.Length != 8)
            {
                throw new Exception("A record pointer must be 8 bytes");
            }

            if (databaseRecord.Length != 8)
            {
                throw new Exception("A database record entry must be 8 bytes");
            }

            double latitude, longitude;
            RecordType type;
            PointerInfo.GetPointerInfo(pointer, out latitude, out longitude, out type);
            Latitude = latitude;
            Longitude = longitude;
            Type = type;
            Heading = databaseRecord[0];
            SecondaryHeading = databaseRecord[1];
            Status = databaseRecord[2];
            Speed = databaseRecord[3];
            Age = BitConverter.ToUInt16(databaseRecord, 4);
        }

        /// <summary>
        /// Built anew from Latitude, Longitude and Type, so the result can differ from the array
        /// given to the constructor: coordinates are truncated to steps of 0.0000256, and byte 7
        /// starts at zero before encoding.
        /// </summary>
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
                // Age goes into bytes 4 and 5 in BitConverter order, the same order the
                // constructor read it in; bytes 6 and 7 stay zero.
                byte[] buffer = new byte[8];
                byte[] ageBytes = BitConverter.GetBytes(Age);
                buffer[0] = Heading;
                buffer[1] = SecondaryHeading;
                buffer[2] = Status;
                buffer[3] = Speed;
                buffer[4] = ageBytes[0];
                buffer[5] = ageBytes[1];
                return buffer;
            }
        }
    }
}
