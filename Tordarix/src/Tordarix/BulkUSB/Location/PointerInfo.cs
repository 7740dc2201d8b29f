using System;
using System.Linq;
using System.Text;

namespace Tordarix.BulkUSB.Location
{
    /// <summary>
    /// Used for decrypting and encrypting a pointer in the GPS flash pointer database, which consists of an 8 byte entry:
    /// three bytes of latitude, three bytes of longitude, the record type and a key byte.
    /// </summary>
    internal static class PointerInfo
    {
        /// <summary>	Number of bytes in a flash record pointer. </summary>
        private const int GPSFLASH_RECORD_SIZE_POINTER = 8;

        /// <summary>
        /// Decrypts the pointer and extracts the latitude, longitude and record type.
        /// The pointer is encrypted again before returning.
        /// </summary>
        /// <param name="pointer">	The pointer. </param>
        public static void GetPointerInfo(byte[] pointer, out double latitude, out double longitude, out RecordType type)
        {
            // Decrypt restores byte 7 first because the key is seeded from it. The Encrypt at the
            // end reverses this with the same key sequence.
            Decrypt(pointer);

            byte[] latBytes = new byte[4];
            byte[] longBytes = new byte[4];
            Array.Copy(pointer, 0, latBytes, 0, 3);
            Array.Copy(pointer, 3, longBytes, 0, 3);

            type = (RecordType)pointer[6];

            // Sign-extends the 24-bit value. For example, 0x0F4240 gives 1000000, and 1000000 *
            // 0.0000256 = 25.6. The bytes 00 00 80 give -8388608, or -214.7483648.
            if ((latBytes[2] & 0x80) != 0)
            {
                latBytes[3] = 0xFF;
            }
            else
            {
                latBytes[3] = 0;
            }

            latitude = BitConverter.ToInt32(latBytes, 0) * 0.0000256;

            if ((longBytes[2] & 0x80) != 0)
            {
                longBytes[3] = 0xFF;
            }
            else
            {
                longBytes[3] = 0x00;
            }

            longitude = BitConverter.ToInt32(longBytes, 0) * 0.0000256;

            Encrypt(pointer);
        }

        /// <summary>
        /// Gets pointer information from latitude, longitude and type information. Basically the inverse
        /// of what happens in GetPointerInfo()
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static byte[] GetPointer(double latitude, double longitude, RecordType type)
        {
            byte[] fencryptedPointer = new byte[GPSFLASH_RECORD_SIZE_POINTER];
            // The cast truncates toward zero. A decoded value can therefore re-encode one step
            // lower if the division lands just under a whole number.
            int latitudeEncoding = (int)(latitude / 0.0000256);
            int longitudeEncoding = (int)(longitude / 0.0000256);

            byte[] latBytes = BitConverter.GetBytes(latitudeEncoding);
            byte[] longBytes = BitConverter.GetBytes(longitudeEncoding);

            // Keeps the sign in the three stored bytes, since bit 23 becomes the sign bit when
            // decoded.
            if ((latBytes[3] & 0x80) != 0)
            {
                latBytes[2] |= 0x80;
            }
            if ((longBytes[3] & 0x80) != 0)
            {
                longBytes[2] |= 0x80;
            }
            
            fencryptedPointer[0] = latBytes[0];
            fencryptedPointer[1] = latBytes[1];
            fencryptedPointer[2] = latBytes[2];
            fencryptedPointer[3] = longBytes[0];
            fencryptedPointer[4] = longBytes[1];
            fencryptedPointer[5] = longBytes[2];
            // Byte 7, which seeds the key, is left at zero before encryption.
            fencryptedPointer[6] = (byte)type;
            Encrypt(fencryptedPointer);

            return fencryptedPointer;
        }

        /// <summary>
        /// Only bytes 2, 5, 6 and 7 are scrambled, and bytes 0, 1, 3 and 4 stay as they are. The
        /// key is seeded from plaintext byte 7 and advanced before each XOR. Encrypt and Decrypt
        /// must advance it in the same order.
        /// </summary>
        private static void Encrypt(byte[] pointer)
        {
            EncryptionKey key = new EncryptionKey(pointer[7], 0x55);

            pointer[7] = (byte)(0xBA ^ pointer[7]);
            key.Update();
            pointer[6] = (byte)(key.bytes[0] ^ pointer[6]);
            key.Update();
            pointer[5] = (byte)(key.bytes[0] ^ pointer[5]);
            key.Update();
            pointer[2] = (byte)(key.bytes[0] ^ pointer[2]);
        }

        private static void Decrypt(byte[] pointer)
        {
            pointer[7] = (byte)(0xBA ^ pointer[7]);

            EncryptionKey key = new EncryptionKey(pointer[7], 0x55);

            key.Update();
            pointer[6] = (byte)(key.bytes[0] ^ pointer[6]);
            key.Update();
            pointer[5] = (byte)(key.bytes[0] ^ pointer[5]);
            key.Update();
            pointer[2] = (byte)(key.bytes[0] ^ pointer[2]);
        }

        private class EncryptionKey
        {
            internal UInt16 word;
            internal byte[] bytes = new byte[2];

            internal EncryptionKey(byte high, byte low)
            {
                bytes[0] = low;
                bytes[1] = high;
                word = BitConverter.ToUInt16(bytes, 0);
            }

            /// <summary>
            /// Each call makes four steps. The feedback bit is bit 7 XOR bit 4 of the high byte,
            /// taken before the word is incremented. When it is set, bit 0 of the low byte is
            /// forced on.
            /// </summary>
            internal void Update()
            {
                for (int i = 0; i < 4; i++)
                {
                    byte msbit = (byte)((byte)(bytes[1] << 3) ^ bytes[1]);

                    word++;

                    // bytes is replaced rather than updated, so it stays in step with word.
                    // Callers read bytes[0] as the key.
                    bytes = BitConverter.GetBytes(word);

                    if ((msbit & 0x80) > 0)
                    {
                        bytes[0] |= 0x01;
                        word = BitConverter.ToUInt16(bytes, 0);
                    }
                }
            }
        }
    }
}
