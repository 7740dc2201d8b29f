using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Tordarix.BulkUSB
{
    /// <summary>
    /// An Intel HEX file. Data records (00) are placed by address, extended segment (02) and
    /// extended linear (04) address records set the upper address, and the end-of-file record (01)
    /// stops the parse.
    /// </summary>
    public class IntelHex
    {
        private readonly byte fill;
        private readonly Dictionary<uint, byte> memory = new Dictionary<uint, byte>();

        /// <summary>
        /// Lowest address the file holds data for.
        /// </summary>
        public uint MinAddress { get; private set; }

        /// <summary>
        /// One past the highest address the file holds data for.
        /// </summary>
        public uint MaxAddress { get; private set; }

        /// <param name="fill">Value of the bytes the file holds no data for.</param>
        public IntelHex(byte fill)
        {
            this.fill = fill;
        }

        public void Parse(byte[] data)
        {
            Parse(new MemoryStream(data));
        }

        public void Parse(Stream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            uint upper = 0;
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length < 11 || line[0] != ':')
                    continue;

                byte[] record = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < record.Length; i++)
                    record[i] = byte.Parse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber);

                int count = record[0];
                uint offset = (uint)(record[1] << 8 | record[2]);

                switch (record[3])
                {
                    case 0x00:
                        for (int i = 0; i < count; i++)
                            Add(upper + offset + (uint)i, record[4 + i]);
                        break;
                    case 0x01:
                        return;
                    case 0x02:
                        upper = (uint)(record[4] << 8 | record[5]) << 4;
                        break;
                    case 0x04:
                        upper = (uint)(record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns exactly end - start bytes, the fill value where the file has no data.
        /// </summary>
        public byte[] GetData(uint start, uint end)
        {
            byte[] data = new byte[end - start];

            for (uint i = 0; i < data.Length; i++)
            {
                byte value;
                data[i] = memory.TryGetValue(start + i, out value) ? value : fill;
            }

            return data;
        }

        private void Add(uint address, byte value)
        {
            if (memory.Count == 0 || address < MinAddress)
                MinAddress = address;
            if (memory.Count == 0 || address >= MaxAddress)
                MaxAddress = address + 1;

            memory[address] = value;
        }
    }
}
