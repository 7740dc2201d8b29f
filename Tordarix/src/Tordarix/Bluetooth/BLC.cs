/*
 * Holds a set of values keyed by 16-bit key numbers plus a separate list of keys marked for
 * clearing, read from and written to a line-based text format. A line starting with "&" gives a
 * hex key followed by hex bytes. A line starting with "S" gives a hex key followed by tokens whose
 * first characters become bytes. A value of "-" moves the key into the clear list, and lines
 * beginning with "//", blank lines and any other lines are ignored. The file constructor skips a
 * repeated key, because Dictionary.Add throws and the error is caught, while both SetBLCKeys
 * methods overwrite existing values. WriteToFile writes every value back as an "&" hex line,
 * followed by the clear keys.
 */
#region Using Directives

using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

#endregion

namespace Tordarix.Bluetooth
{

    public class BLC
    {

        public BLC()
        {
        }

        /// <summary>
        /// Load PSKEYs from file.
        /// </summary>
        public BLC(string fileName)
        {
            // FileMode.Open throws for a missing file before the try block is entered; once
            // opened, the reader owns the stream and closes it in the finally block.
            System.IO.StreamReader sr = new System.IO.StreamReader(new FileStream(fileName, FileMode.Open));

            // Token positions after splitting: index 0 is the prefixed key and index 1 is the
            // first value token or "-".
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
                                // Both spaces and '=' separate tokens and empty tokens are
                                // dropped, so "&0001 = 12 34" yields "&0001", "12", "34" (key
                                // 0x0001, value {0x12, 0x34}) and "&0001=-" yields "&0001", "-".
                                split = line.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                                // Substring(1) removes the leading '&' before hex parsing; a key
                                // above FFFF or with non-hex digits throws and the line is
                                // reported and skipped.
                                ushort k = ushort.Parse(split[KEY].Substring(1), NumberStyles.HexNumber);

                                // A line with only a key has no token at index 1, so the lookup
                                // throws and the line is reported as an error.
                                if (split[VALUE] == "-")
                                {
                                    clearKeys.Add(k);
                                }
                                else
                                {
                                    // One byte per value token; a token above FF throws, so the
                                    // whole line is skipped and nothing partial is stored.
                                    byte[] value = new byte[split.Length - 1];

                                    for (int i = 0; i < value.Length; ++i)
                                    {
                                        value[i] = byte.Parse(split[VALUE + i], NumberStyles.HexNumber);
                                    }

                                    // Add throws when the key was already read from an earlier
                                    // line, so the first occurrence wins and the duplicate line is
                                    // reported.
                                    psKeys.Add(k, value);
                                }
                            }
                            catch (Exception)
                            {
                                // The error message names the file's line number, and the loop
                                // moves on to the next line.
                                Console.Error.WriteLine("Error parsing line " + lineCnt + " of " + fileName);
                                continue;
                            }
                        }

                        // Parse String Values
                        else if (line.StartsWith("S"))
                        {
                            try
                            {
                                split = line.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                                ushort k = ushort.Parse(split[KEY].Substring(1), NumberStyles.HexNumber);

                                if (split[VALUE] == "-")
                                {
                                    clearKeys.Add(k);
                                }
                                else
                                {
                                    byte[] value = new byte[split.Length - 1];

                                    for (int i = 0; i < value.Length; ++i)
                                    {
                                        // Only the first character of each token is kept, cut to
                                        // its low 8 bits, so "S0010 = H i _ ~" stores {'H', 'i', '
                                        // ', 0}.
                                        value[i] = (byte)split[VALUE + i][0];

                                        // Substitute space for '_' character
                                        if (value[i] == '_')
                                            value[i] = (byte)' ';
                                        else if (value[i] == '~')
                                            value[i] = (byte)0;
                                    }

                                    psKeys.Add(k, value);
                                }
                            }
                            catch (Exception)
                            {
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

        /// <summary>
        /// Overwrite existing PSKEYs, or create new ones,
        /// by importing a BLC file.
        /// </summary>
        public void SetBLCKeysFromFile(string fileName)
        {
            // Same format and error reporting as the file constructor, but values are merged into
            // the existing set instead of being added only once.
            System.IO.StreamReader sr = new System.IO.StreamReader(new FileStream(fileName, FileMode.Open));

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
                                split = line.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                                ushort k = ushort.Parse(split[KEY].Substring(1), NumberStyles.HexNumber);

                                if (split[VALUE] == "-")
                                {
                                    // The key is appended even if it is already in the clear list,
                                    // so repeated "-" lines leave duplicates.
                                    clearKeys.Add(k);
                                }
                                else
                                {
                                    byte[] value = new byte[split.Length - 1];

                                    for (int i = 0; i < value.Length; ++i)
                                    {
                                        value[i] = byte.Parse(split[VALUE + i], NumberStyles.HexNumber);
                                    }
                                    // A key already present is replaced by the new value rather
                                    // than causing an error.
                                    if (!psKeys.ContainsKey(k))
                                    {
                                        psKeys.Add(k, value);
                                    }
                                    else
                                    {
                                        psKeys[k] = value;
                                    }

                                }
                            }
                            catch (Exception)
                            {
                                Console.Error.WriteLine("Error parsing line " + lineCnt + " of " + fileName);
                                continue;
                            }
                        }

                        // Parse String Values
                        else if (line.StartsWith("S"))
                        {
                            try
                            {
                                split = line.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                                ushort k = ushort.Parse(split[KEY].Substring(1), NumberStyles.HexNumber);

                                if (split[VALUE] == "-")
                                {
                                    clearKeys.Add(k);
                                }
                                else
                                {
                                    byte[] value = new byte[split.Length - 1];

                                    for (int i = 0; i < value.Length; ++i)
                                    {
                                        value[i] = (byte)split[VALUE + i][0];

                                        // Substitute space for '_' character
                                        if (value[i] == '_')
                                            value[i] = (byte)' ';
                                        else if (value[i] == '~')
                                            value[i] = (byte)0;
                                    }
                                    if (!psKeys.ContainsKey(k))
                                    {
                                        psKeys.Add(k, value);
                                    }
                                    else
                                    {
                                        psKeys[k] = value;
                                    }

                                }
                            }
                            catch (Exception)
                            {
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


        /// <summary>
        /// Overwrite existing PSKEYs, or create new ones,
        /// by importing a BLC file as a string.
        /// </summary>
        public void SetBLCKeysFromString(string data)
        {
            // Parses the same format from a string, but a malformed line is skipped without any
            // message.
            System.IO.StringReader sr = new System.IO.StringReader(data);

            const int KEY = 0;
            const int VALUE = 1;
            string[] split;

            try
            {
                int lineCnt = 0;
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!line.StartsWith("//"))
                    {
                        // Parse Hex Values
                        if (line.StartsWith("&"))
                        {
                            try
                            {
                                split = line.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                                ushort k = ushort.Parse(split[KEY].Substring(1), NumberStyles.HexNumber);

                                if (split[VALUE] == "-")
                                {
                                    clearKeys.Add(k);
                                }
                                else
                                {
                                    byte[] value = new byte[split.Length - 1];

                                    for (int i = 0; i < value.Length; ++i)
                                    {
                                        value[i] = byte.Parse(split[VALUE + i], NumberStyles.HexNumber);
                                    }


                                    // The indexer adds a new key or replaces an existing value, so
                                    // the last occurrence of a key wins.
                                    psKeys[k] = value;
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        // Parse String Values
                        else if (line.StartsWith("S"))
                        {
                            try
                            {
                                split = line.Split(new char[] { ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                                ushort k = ushort.Parse(split[KEY].Substring(1), NumberStyles.HexNumber);

                                if (split[VALUE] == "-")
                                {
                                    clearKeys.Add(k);
                                }
                                else
                                {
                                    byte[] value = new byte[split.Length - 1];

                                    for (int i = 0; i < value.Length; ++i)
                                    {
                                        value[i] = (byte)split[VALUE + i][0];

                                        // Substitute space for '_' character
                                        if (value[i] == '_')
                                            value[i] = (byte)' ';
                                        else if (value[i] == '~')
                                            value[i] = (byte)0;
                                    }


                                    psKeys[k] = value;
                                }
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }

                        lineCnt++;
                    }
                }
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Returns a fresh array of the current keys in dictionary enumeration order.
        /// </summary>
        public ushort[] Keys
        {
            get
            {
                return psKeys.Keys.ToArray();
            }
        }

        /// <summary>
        /// Returns a copy of the clear list, which can contain the same key more than once.
        /// </summary>
        public ushort[] ClearKeys
        {
            get
            {
                return clearKeys.ToArray();
            }
        }

        /// <summary>
        /// Returns the stored array itself, so changes to it alter the held value; an unknown key
        /// gives null.
        /// </summary>
        public byte[] GetValue(ushort key)
        {
            if (psKeys.ContainsKey(key))
                return psKeys[key];

            return null;
        }

        /// <summary>
        /// Adds or replaces the value and keeps a reference to the caller's array.
        /// </summary>
        public void SetKeyValue(ushort key, byte[] value)
        {
            psKeys[key] = value;
        }

        public void SetKeyValue(ushort key, string value)
        {
            // Encoding.ASCII turns each character outside 7-bit ASCII into '?'.
            SetKeyValue(key, System.Text.Encoding.ASCII.GetBytes(value));
        }

        public void AddClearKeyValue(ushort key)
        {
            clearKeys.Add(key);
        }

        /// <summary>
        /// List.Remove deletes only the first occurrence, so a key added twice stays in the clear
        /// list after one call.
        /// </summary>
        public void RemoveClearKeyValue(ushort key)
        {
            if (clearKeys.Contains(key))
                clearKeys.Remove(key);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Key 0x0001 with {0x12, 0x34} is written as
        /// "// PSKEY 0001" and then "&amp;0001 = 12 34 " followed by a blank line. Values read from
        /// "S" lines are written back as hex "&amp;" lines, which load again to the same bytes.
        /// </summary>
        public void WriteToFile(string filename)
        {
            StreamWriter sw = new System.IO.StreamWriter(new FileStream(filename, FileMode.Create));

            foreach (ushort key in psKeys.Keys)
            {
                sw.WriteLine("// PSKEY " + key.ToString("X4"));
                sw.Write("&" + key.ToString("X4") + " = ");
                foreach (byte b in psKeys[key])
                    sw.Write(b.ToString("X2") + " ");
                // WriteLine(Environment.NewLine) ends the value line and adds an empty line after
                // it.
                sw.WriteLine(Environment.NewLine);
            }

            foreach (ushort key in clearKeys)
            {
                sw.WriteLine("// PSKEY " + key.ToString("X4"));
                // "&0001 - " splits into "&0001" and "-", so it loads back as a clear key.
                sw.Write("&" + key.ToString("X4") + " - ");
                sw.WriteLine(Environment.NewLine);
            }

            sw.Close();
        }

        /// <summary>
        /// Values held per key number; clearKeys is kept separately and allows duplicates.
        /// </summary>
        private Dictionary<ushort, byte[]> psKeys = new Dictionary<ushort, byte[]>();
        private List<ushort> clearKeys = new List<ushort>();
    }
}
