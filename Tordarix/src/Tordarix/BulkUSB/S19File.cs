using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Tordarix.BulkUSB
{
    /// <summary>
    /// A contiguous run of file data and the address of its first byte.
    /// </summary>
    public class FilteredDataSet
    {
        public uint baseAddress;
        public byte[] data;
    }

    /// <summary>
    /// A Motorola S-record file. The data of S1, S2 and S3 records is kept by address; the other
    /// records carry no data and are skipped.
    /// </summary>
    public class S19File
    {
        private const byte FILL = 0xFF;

        private readonly SortedDictionary<uint, byte> memory = new SortedDictionary<uint, byte>();

        public S19File(byte[] fileData)
        {
            StringReader reader = new StringReader(Encoding.ASCII.GetString(fileData));
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length < 4 || line[0] != 'S')
                    continue;

                // S1, S2 and S3 records carry a 2, 3 or 4 byte address.
                int addressSize;
                switch (line[1])
                {
                    case '1': addressSize = 2; break;
                    case '2': addressSize = 3; break;
                    case '3': addressSize = 4; break;
                    default: continue;
                }

                byte[] record = new byte[(line.Length - 2) / 2];
                for (int i = 0; i < record.Length; i++)
                    record[i] = byte.Parse(line.Substring(2 + i * 2, 2), NumberStyles.HexNumber);

                // record[0] counts the address, data and checksum bytes that follow it.
                uint address = 0;
                for (int i = 1; i <= addressSize; i++)
                    address = (address << 8) | record[i];

                int dataLength = record[0] - addressSize - 1;
                for (int i = 0; i < dataLength; i++)
                    memory[address + (uint)i] = record[1 + addressSize + i];
            }
        }

        /// <summary>
        /// The file's data from start up to but not including end, from its lowest to its highest
        /// address in that range; gaps between records are filled with 0xFF.
        /// </summary>
        public FilteredDataSet FilteredData(uint start, uint end)
        {
            FilteredDataSet set = new FilteredDataSet() { baseAddress = start, data = new byte[0] };
            bool found = false;
            uint last = 0;

            foreach (uint address in memory.Keys)
            {
                if (address < start || address >= end)
                    continue;
                if (!found)
                {
                    set.baseAddress = address;
                    found = true;
                }
                last = address;
            }

            if (found)
            {
                set.data = new byte[last - set.baseAddress + 1];
                for (int i = 0; i < set.data.Length; i++)
                {
                    byte value;
                    set.data[i] = memory.TryGetValue(set.baseAddress + (uint)i, out value) ? value : FILL;
                }
            }

            return set;
        }
    }
}
