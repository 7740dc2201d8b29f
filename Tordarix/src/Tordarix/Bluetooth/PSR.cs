/*
 * Holds values of 16-bit words keyed by 16-bit key numbers, plus a list of keys marked for
 * clearing. The file constructor reads only "&" lines: a hex key followed by hex word values, or
 * "-" to mark the key for clearing. Malformed lines and repeated keys are reported on standard
 * error and skipped, and all other lines are ignored. Values can also be set as words, as bytes
 * paired little-endian into words, or as a string encoded as UTF-16, and WriteToFile writes
 * everything back as "&" lines of four-digit hex words.
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

#endregion

namespace Tordarix.Bluetooth
{
    public class PSR
    {
        /// <summary>
        /// Word arrays per key number; clearKeys is separate and may hold the same key more than
        /// once.
        /// </summary>
        private Dictionary<ushort, ushort[]> psKeys = new Dictionary<ushort, ushort[]>();
        private List<ushort> clearKeys = new List<ushort>();

        public PSR()
        {
        }

        public PSR(string fileName)
        {
            // FileMode.Open throws for a missing file before the try block; afterwards the reader
            // is closed in the finally block.
            StreamReader sr = new StreamReader(new FileStream(fileName, FileMode.Open));

            const int KEY = 0;
            const int VALUE = 1;
            string[] split;

            try
            {
                int lineCnt = 0;
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Every line of the file counts, so an error names the file's own line number.
                    lineCnt++;
                    line = line.Trim();
                    if (!line.StartsWith("//"))
                    {
                        // Parse Hex Values
                        if (line.StartsWith("&"))
                        {
                            try
                            {
                                // Spaces and '=' both separate tokens, so "&0002 = 1234 00AB"
                                // yields the key 0x0002 and the words {0x1234, 0x00AB}.
                                split = line.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                                ushort k = ushort.Parse(split[KEY].Substring(1), NumberStyles.HexNumber);

                                // "-" in place of a value puts the key in the clear list; a line
                                // with no value token throws and is reported.
                                if (split[VALUE] == "-")
                                {
                                    clearKeys.Add(k);
                                }
                                else
                                {
                                    ushort[] value = new ushort[split.Length - 1];

                                    // Each token is parsed as one word, so a token above FFFF
                                    // throws and the whole line is skipped.
                                    for (int i = 0; i < value.Length; ++i)
                                        value[i] = ushort.Parse(split[VALUE + i], NumberStyles.HexNumber);
                                    // A key seen on an earlier line makes Add throw, so the first
                                    // occurrence is kept and the repeat is reported.
                                    psKeys.Add(k, value);
                                }
                            }
                            catch (Exception)
                            {
                                // The message names the file's own line number, and parsing
                                // continues with the next line.
                                Console.Error.WriteLine("Error parsing line " + lineCnt + " of " + fileName);
                                continue;
                            }
                        }
                    }
                }
            }
            finally
            {
                sr.Close();
            }
        }

        public ushort[] Keys
        {
            get
            {
                // Returns a new array of keys in dictionary enumeration order.
                return psKeys.Keys.ToArray();
            }
        }

        public ushort[] ClearKeys
        {
            get
            {
                return clearKeys.ToArray();
            }
        }

        /// <summary>
        /// Returns the stored word array itself rather than a copy; an unknown key gives null.
        /// </summary>
        public ushort[] GetValue(ushort key)
        {
            if (psKeys.ContainsKey(key))
                return psKeys[key];

            return null;
        }

        /// <summary>
        /// BinaryWriter writes each word low byte first, so {0x1234, 0x00AB} becomes {0x34, 0x12,
        /// 0xAB, 0x00}; an unknown key gives null.
        /// </summary>
        public byte[] GetValueBytes(ushort key)
        {
            if (psKeys.ContainsKey(key))
            {
                ushort[] values = psKeys[key];

                MemoryStream ms = new MemoryStream(values.Length * 2);
                BinaryWriter bw = new BinaryWriter(ms);

                for (int i = 0; i < values.Length; ++i)
                    bw.Write(values[i]);

                return ms.ToArray();
            }

            return null;
        }

        public void SetKeyValue(ushort key, ushort[] value)
        {
            psKeys[key] = value;
        }

        /// <summary>
        /// Bytes are paired into words low byte first. {0x41, 0x42, 0x43} is padded to {41, 42, 43,
        /// 00} and stored as {0x4241, 0x0043}.
        /// </summary>
        public void SetKeyValue(ushort key, byte[] value)
        {
            // must be evenly divisible by two
            byte[] v;
            // An odd byte count gets one extra slot, which stays zero, so the last ReadUInt16 has
            // two bytes to read.
            if ((value.Length % 2) != 0)
                v = new byte[value.Length + 1];
            else
                v = new byte[value.Length];

            // should be padded with zero
            value.CopyTo(v, 0);

            MemoryStream ms = new MemoryStream(v);
            List<ushort> values = new List<ushort>();
            BinaryReader br = new BinaryReader(ms);

            // Steps down by two per iteration, so exactly Length/2 words are read.
            for (long i = ms.Length; i > 0; i = i - 2)
                values.Add(br.ReadUInt16());

            psKeys[key] = values.ToArray();
        }

        public void SetKeyValue(ushort key, string value)
        {
            // Encoding.Unicode is UTF-16 little-endian, so each character in the basic plane
            // becomes one word: "AB" gives {0x0041, 0x0042}.
            SetKeyValue(key, System.Text.Encoding.Unicode.GetBytes(value));
        }

        public void AddClearKeyValue(ushort key)
        {
            clearKeys.Add(key);
        }

        /// <summary>
        /// Only the first occurrence is removed, so a key added twice remains in the clear list.
        /// </summary>
        public void RemoveClearKeyValue(ushort key)
        {
            if (clearKeys.Contains(key))
                clearKeys.Remove(key);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Key 0x0002 with {0x1234, 0x00AB} becomes "//
        /// PSKEY 0002", "&amp;0002 = 1234 00AB " and a blank line, which the file constructor reads
        /// back unchanged.
        /// </summary>
        public void WriteToFile(string filename)
        {
            StreamWriter sw = new System.IO.StreamWriter(new FileStream(filename, FileMode.Create));

            foreach (ushort key in psKeys.Keys)
            {
                sw.WriteLine("// PSKEY " + key.ToString("X4"));
                sw.Write("&" + key.ToString("X4") + " = ");
                foreach (ushort w in psKeys[key])
                    sw.Write(w.ToString("X4") + " ");
                sw.WriteLine(Environment.NewLine);
            }

            foreach (ushort key in clearKeys)
            {
                sw.WriteLine("// PSKEY " + key.ToString("X4"));
                // "&0002 - " splits into the key and "-", so it reloads as a clear key.
                sw.Write("&" + key.ToString("X4") + " - ");
                sw.WriteLine(Environment.NewLine);
            }

            sw.Close();
        }
    }
}
