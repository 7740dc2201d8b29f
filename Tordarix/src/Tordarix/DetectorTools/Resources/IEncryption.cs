/*
 * Wraps Rijndael encryption and decryption of strings, byte arrays and files behind static
 * helpers, and each public method creates a fresh nested FileEncryption and forwards to one of its
 * overloads. Most overloads derive both the key (32 bytes) and the IV (16 bytes) from the password
 * with PasswordDeriveBytes and the fixed Salt, and they use zero padding. That makes the calls
 * work in matching pairs: EncryptString with DecryptString, and EncryptFile with DecryptFile over
 * byte arrays. Both pairs pad input with '?' to a whole block on the way in and strip it on the
 * way out. FileEncryption.DecryptFile is the exception: it reads a file that carries its own IV
 * and salt, a size and tag header, and a SHA-256 trailer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Reflection;

#region Namespace
// -----------------------------------------------------------------------
// The Resources contains those CLIENT side only classes and modules
//	that are used by more that one form, or simply to seperate
//	them from the form that may use them.
// -----------------------------------------------------------------------
#endregion

namespace Tordarix.DetectorTools.Resources
{
    /// <summary>
    /// Holds no state; every call builds its own FileEncryption, so nothing carries over from one
    /// call to the next.
    /// </summary>
    public class IEncryption
    {
        /// <summary>
        /// This function decrypts a file using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="strFile"></param>
        /// <param name="strPass"></param>
        /// <param name="byteArr"></param>
        /// <param name="nFileSize"></param>

        public static void DecryptFile(string strFile, string strPass,
                                              ref byte[] byteArr, ref int nFileSize)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            // nFileSize receives the data length stored in the file's header. byteArr must already
            // be at least that long, because the callee reads straight into it without resizing.
            nFileSize = fileEncryptor.DecryptFile(strFile, ref byteArr, strPass);
        } // DecryptFile

        /// <summary>
        /// This function decrypts a file using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="strFile"></param>
        /// <param name="strPass"></param>
        /// <param name="blNotInUse"></param>
        /// <param name="byteArr"></param>

        public static void Decrypt(string strFile, string strPass,
                                              bool blNotInUse, ref byte[] byteArr)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            // blNotInUse only selects the overload and the callee never reads it. byteArr is
            // replaced by a new array as long as the encrypted file, or by an empty array if
            // opening or decrypting fails.
            byteArr = fileEncryptor.Decrypt(strFile, strPass, blNotInUse);
        } // Decrypt


        /// <summary>
        /// This function decrypts a file using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="strFileIn"></param>
        /// <param name="fileData"></param>
        /// <param name="nFileDatalength"></param>
        /// <param name="strPass"></param>
        /// <returns></returns>

        public static int Decrypt(string strFileIn, ref byte[] fileData, 
                                            int nFileDatalength, string strPass)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            // Returns the count of decrypted bytes that one read produced, at most
            // nFileDatalength, or -1 after any exception. fileData must have room for
            // nFileDatalength bytes.
            return fileEncryptor.Decrypt(strFileIn, ref fileData, 
                                                                nFileDatalength, strPass);
        } // Decrypt


        /// <summary>
        /// This function decrypts a byte array using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="byteEncData"></param>
        /// <param name="strPass"></param>
        /// <returns></returns>

        public static byte[] Decrypt(byte[] byteEncData, string strPass)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            // Returns null if decryption throws, because the callee catches the exception. Zero
            // bytes added by padding at encryption are not removed here.
            return fileEncryptor.Decrypt(byteEncData, strPass);
        } // Decrypt


        /// <summary>
        /// This function decrypts a string using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="strEncText"></param>
        /// <param name="strPass"></param>
        /// <returns></returns>

        public static string DecryptString(string strEncText, string strPass)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            // The callee returns null when Base64 parsing or decryption throws, and the check
            // below turns that into string.Empty.
            string strDecText = fileEncryptor.Decrypt(strEncText, strPass);

            // EncryptString pads the text with leading '?' characters, which are removed again.
            if (!string.IsNullOrEmpty(strDecText))
                    return strDecText.TrimStart('?');

            return string.Empty;
        } // Decrypt


        /// <summary>
        /// This function decrypts a byte array using Rijndael FOR FILES ONLY
        /// </summary>
        /// <param name="byteEncData"></param>
        /// <param name="strPass"></param>
        /// <returns></returns>

        public static byte[] DecryptFile(byte[] byteEncData, string strPass)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            byte[] byteDecData = fileEncryptor.Decrypt(byteEncData, strPass);

            // Only arrays that end in '?' are trimmed, the byte EncryptFile appends to fill the
            // last 16-byte block. Example: a 20-byte input was padded to 32 bytes with 12 '?', so
            // the scan below stops at n = 20 and a 20-byte array is returned.
            if (byteDecData != null && byteDecData.Length > 1 && byteDecData[byteDecData.Length - 1] == Convert.ToByte('?'))
            {
                int n;

                // Moves n back from the end while the byte just before it is '?', leaving n as the
                // length without the trailing run. n reaches 0 if every byte is '?'.
                for (n = byteDecData.Length; n > 0 && byteDecData[n - 1] == Convert.ToByte('?'); n--)
                    ;

                // Keeps a copy of the decrypted bytes so that the first n can be copied into a new
                // array of exactly that size.
                byte[] byteDecDataTemp = (byte[])byteDecData.Clone();
                byteDecData = new byte[n];

                for (int i = 0; i < byteDecData.Length; i++)
                    byteDecData[i] = byteDecDataTemp[i];
            }

            return byteDecData;
        } // DecryptFile


        /// <summary>
        /// This function encrypts a byte array using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="byteArr"></param>
        /// <param name="strPassword"></param>
        /// <returns></returns>

        public static byte[] Encrypt(byte[] byteArr, string strPassword)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            // No padding is added here, so input that is not a multiple of 16 bytes comes back
            // from Decrypt(byte[], string) with trailing zero bytes.
            return fileEncryptor.Encrypt(byteArr, strPassword);
        } // Encrypt


        /// <summary>
        /// This function encrypts a a byte array using Rijndael 
        /// (aka 128/256bit AES)
        /// </summary>
        /// <param name="byteArr"></param>
        /// <param name="strFileOut"></param>
        /// <param name="strPassword"></param>

        public static void Encrypt(byte[] byteArr, string strFileOut,
                                   string strPassword)
        {
            FileEncryption fileEncryptor = new FileEncryption();
            // Writes the encrypted array to strFileOut and replaces any existing file.
            // Decrypt(string, string, bool, ref byte[]) reads it back.
            fileEncryptor.Encrypt(byteArr, strFileOut, strPassword);
        } // Encrypt


        /// <summary>
        /// This function encrypts a string using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="strPassword"></param>
        /// <returns></returns>

        public static string EncryptString(string strText, string strPassword)
        {
            const string strOmittedChar = "?";

            // Prepends '?' until the length is a multiple of 8 characters. UTF-16 encoding makes
            // that 16 bytes per 8 characters, a whole Rijndael block, so zero padding adds nothing
            // that would remain after decryption. Example: "abc" (3 characters) gets five '?' and
            // becomes "?????abc" (8), and DecryptString trims them again.
            for (; (strText.Length % 8) != 0; strText = strOmittedChar + strText)
                ;

            FileEncryption fileEncryptor = new FileEncryption();
            // The result is Base64 text of the UTF-16 cipher bytes.
            return fileEncryptor.Encrypt(strText, strPassword);
        } // Encrypt


        /// <summary>
        /// This function encrypts a byte array using Rijndael (aka 128/256bit AES)
        /// </summary>
        /// <param name="byteArr"></param>
        /// <param name="strPassword"></param>
        /// <returns></returns>

        public static byte[] EncryptFile(byte[] byteArr, string strPassword)
        {
            // Pads non-empty input whose length is not a multiple of 16 up to the next multiple,
            // using '?' bytes that DecryptFile(byte[], string) strips. Null, empty or already
            // aligned arrays go straight to encryption. Example: 20 bytes become 32, with bytes 20
            // to 31 set to '?'.
            if (byteArr != null && byteArr.Length > 0 && (byteArr.Length % 16) != 0)
            {
                int n;

                for (n = byteArr.Length; (n % 16) != 0; n++)
                    ;

                // Works on a new array, so the caller's array is left unchanged.
                byte[] byteArrTemp = (byte[])byteArr.Clone();
                byteArr = new byte[n];
                byteArrTemp.CopyTo(byteArr, 0);

                for (int i = byteArrTemp.Length; i < byteArr.Length; i++)
                    byteArr[i] = Convert.ToByte('?');
            }

            FileEncryption fileEncryptor = new FileEncryption();
            // Because the length is now a multiple of 16, zero padding adds no extra block.
            return fileEncryptor.Encrypt(byteArr, strPassword);
        } // Encrypt


        #region FileEncryption

        /// <summary>
        /// This Class encrypts and decrypts a string or byte array. It
        /// contains both string based and byte array based methods.  Note
        /// the Rijndael class operates agains an array of Bytes, thus you
        /// first convert your string of plain Text into an array of bytes
        /// (or use System.Text.ASCIIEncoding.GetBytes for ASCII string),
        /// and then convert out the encrypted bytes to the original string.
        /// If you need to encrypt Binary data as well you must work only
        /// with the byte versions of the routines
        /// </summary>
      
        internal sealed class FileEncryption
        {
            // Module Name required for error handling
            private const string ModuleName = "FileEncryption";

            // Misc. Private variables
            private static byte[] Salt
            {
                // Builds a new 16-byte array on each get, so no caller can alter the salt seen by
                // later calls. Every password-based overload except DecryptFile passes it to
                // PasswordDeriveBytes, so encrypting and decrypting with the same password derive
                // the same key and IV.
                get
                {
                    byte[] salt =
                    {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                };

                    return salt;
                }
            } // Salt

            // Methods

            internal byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
            {
                // Encrypts in memory with the given key and IV. The output length is the input
                // length rounded up to a multiple of 16 with zero bytes.
                MemoryStream ms = new MemoryStream();
                Rijndael alg = Rijndael.Create();

                alg.Padding = PaddingMode.Zeros;
                alg.Key = Key;
                alg.IV = IV;

                CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(),
                                                    CryptoStreamMode.Write);
                cs.Write(clearData, 0, clearData.Length);
                // Closing the CryptoStream writes the final block into ms, so ToArray must come
                // after Close or the last block would be missing.
                cs.Close();
                return ms.ToArray();
            } // Encrypt

            internal string Encrypt(string clearText, string Password)
            {
                // Text is encoded as UTF-16 before encryption; Decrypt(string, string) decodes it
                // the same way.
                byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
                // Key and IV come from successive GetBytes calls on one PasswordDeriveBytes
                // instance, 32 bytes and then 16. Every decrypt path must use a fresh instance and
                // the same order to reproduce them.
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                     Salt);

                return Convert.ToBase64String(
                        Encrypt(
                            clearBytes,
                            pdb.GetBytes(32),
                            pdb.GetBytes(16)
                            )
                        );
            } // Encrypt

            /// <summary>
            /// Same derivation as the string overload, without the encoding and Base64 steps.
            /// </summary>
            internal byte[] Encrypt(byte[] clearData, string Password)
            {
                PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                     Salt);

                return Encrypt(
                            clearData,
                            pdb.GetBytes(32),
                            pdb.GetBytes(16)
                            );
            } // Encrypt

            /// <summary>
            /// Streams the input file to fileOut in 4096-byte chunks and replaces any existing
            /// output file.
            /// </summary>
            internal void Encrypt(string fileIn, string fileOut,
                                  string Password)
            {
                using (FileStream fsIn = new FileStream(fileIn, FileMode.Open,
                                                  FileAccess.Read))
                using (FileStream fsOut = new FileStream(fileOut, FileMode.Create,
                                                   FileAccess.Write))
                {
                    PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                        Salt);

                    Rijndael alg = Rijndael.Create();
                    alg.Padding = PaddingMode.Zeros;
                    alg.Key = pdb.GetBytes(32);
                    alg.IV = pdb.GetBytes(16);
                    CryptoStream cs = new CryptoStream(fsOut,
                                                        alg.CreateEncryptor(),
                                                        CryptoStreamMode.Write);

                    int bufferLen = 4096;
                    byte[] buffer = new byte[bufferLen];
                    int bytesRead;

                    do
                    {
                        bytesRead = fsIn.Read(buffer, 0, bufferLen);
                        // The last Read returns 0 and that Write adds nothing, which ends the
                        // loop.
                        cs.Write(buffer, 0, bytesRead);
                    } while (bytesRead != 0);

                    // Close flushes the last, zero-padded block to fsOut before the using blocks
                    // dispose the streams.
                    cs.Close();
                    fsIn.Close();
                }
            } // Encrypt

            internal void Encrypt(byte[] Data, string fileOut,
                                  string Password)
            {
                using (FileStream fsOut = new FileStream(fileOut, FileMode.Create,
                                                   FileAccess.Write))
                {
                    PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                        Salt);

                    Rijndael alg = Rijndael.Create();
                    alg.Padding = PaddingMode.Zeros;
                    alg.Key = pdb.GetBytes(32);
                    alg.IV = pdb.GetBytes(16);
                    CryptoStream cs = new CryptoStream(fsOut,
                                                        alg.CreateEncryptor(),
                                                        CryptoStreamMode.Write);

                    // Encrypts the whole array in one write. Decrypt(string, string, bool) reads
                    // the file back with the same key, IV and padding.
                    cs.Write(Data, 0, Data.Length);
                    cs.Flush();
                    cs.Close();
                }
            } // Encrypt

            /// <summary>
            /// Decrypts in memory. Zero padding is not removed, so the result is exactly as long as
            /// cipherData. A length that is not a multiple of 16, or any other exception, is passed
            /// to HandleException and yields null.
            /// </summary>
            internal byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
            {
                try
                {
                    MemoryStream ms = new MemoryStream();
                    Rijndael alg = Rijndael.Create();

                    alg.Padding = PaddingMode.Zeros;
                    alg.Key = Key;
                    alg.IV = IV;

                    CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(),
                                                    CryptoStreamMode.Write);
                    cs.Write(cipherData, 0, cipherData.Length);
                    cs.Close();
                    return ms.ToArray();
                }
                catch (Exception e)
                {
                    HandleException(ModuleName + ":" +
                                        MethodBase.GetCurrentMethod(), e);
                    return null;
                }
            } // Decrypt

            /// <summary>
            /// Base64-decodes, decrypts and reads the bytes as UTF-16.
            /// </summary>
            internal string Decrypt(string cipherText, string Password)
            {
                string clearText = String.Empty; // Default

                try
                {
                    byte[] cipherBytes = Convert.FromBase64String(cipherText);
                    PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                         Salt);

                    byte[] clearBytes =

                        Decrypt(
                            cipherBytes,
                            pdb.GetBytes(32),
                            pdb.GetBytes(16)
                            );

                    // A null from the byte Decrypt makes GetString throw, so that case also ends
                    // in the catch and returns null rather than the String.Empty default.
                    clearText = Encoding.Unicode.GetString(clearBytes);
                }
                catch (Exception e)
                {
                    HandleException(ModuleName + ":" +
                                        MethodBase.GetCurrentMethod(), e);
                    return null;
                }

                return clearText;
            } // Decrypt

            /// <summary>
            /// Passes on null from the key-and-IV overload, and also returns null if key derivation
            /// throws.
            /// </summary>
            internal byte[] Decrypt(byte[] cipherData, string Password)
            {
                try
                {
                    PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                         Salt);

                    return
                        Decrypt(
                            cipherData,
                            pdb.GetBytes(32),
                            pdb.GetBytes(16)
                            );
                }
                catch (Exception e)
                {
                    HandleException(ModuleName + ":" +
                                        MethodBase.GetCurrentMethod(), e);
                    return null;
                }
            } // Decrypt

            /// <summary>
            /// Decrypts a whole file into fileOut. Unlike the other Decrypt overloads, it rethrows
            /// after HandleException, so callers see the failure.
            /// </summary>
            internal void Decrypt(string fileIn, string fileOut,
                                  string Password)
            {
                try
                {
                    using (FileStream fsIn = new FileStream(fileIn, FileMode.Open,
                                                      FileAccess.Read))
                    using (FileStream fsOut = new FileStream(fileOut, FileMode.Create,
                                                       FileAccess.Write))
                    {
                        PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                            Salt);
                        Rijndael alg = Rijndael.Create();
                        alg.Padding = PaddingMode.Zeros;
                        alg.Key = pdb.GetBytes(32);
                        alg.IV = pdb.GetBytes(16);

                        CryptoStream cs = new CryptoStream(fsOut,
                                                alg.CreateDecryptor(),
                                                CryptoStreamMode.Write);

                        // The buffer is sized to the encrypted file length and filled with a
                        // single Read.
                        byte[] buffer = new byte[fsIn.Length];

                        fsIn.Read(buffer, 0, buffer.Length);
                        cs.Write(buffer, 0, buffer.Length);
                        cs.Close();
                        fsIn.Close();
                    }
                }
                catch (Exception e)
                {
                    HandleException(ModuleName + ":" +
                                        MethodBase.GetCurrentMethod(), e);
                    throw;
                }
            } // Decrypt

            /// <summary>
            /// Decrypts as the file is read and copies at most maxBytes into bytesOut with one Read
            /// call, so bytesOut must be at least maxBytes long.
            /// </summary>
            internal int Decrypt(string fileIn, ref byte[] bytesOut,
                                  int maxBytes, string Password)
            {
                try
                {
                    using (FileStream fs = new FileStream(fileIn, FileMode.Open,
                                                      FileAccess.Read))
                    {
                        PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                            Salt);
                        Rijndael alg = Rijndael.Create();
                        alg.Padding = PaddingMode.Zeros;
                        alg.Key = pdb.GetBytes(32);
                        alg.IV = pdb.GetBytes(16);
                        CryptoStream cs = new CryptoStream(
                                                fs, alg.CreateDecryptor(),
                                                CryptoStreamMode.Read);

                        int bytes = cs.Read(bytesOut, 0, maxBytes);
                        cs.Close();
                        return bytes;
                    }
                }
                catch (Exception e)
                {
                    HandleException(ModuleName + ":" +
                                        MethodBase.GetCurrentMethod(), e);
                }

                // Reached only after an exception, so -1 means failure and never a length.
                return -1;
            } // Decrypt

            // alt method to the above
            internal byte[] Decrypt(string fileIn, string Password,
                                bool NotUsed)
            {
                // NotUsed only separates this overload's signature. The empty starting array means
                // a failure returns empty, not null.
                byte[] returnBytes = new byte[0];
                try
                {
                    using (FileStream fs = new FileStream(fileIn, FileMode.Open,
                                                      FileAccess.Read))
                    {
                        PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                            Salt);
                        Rijndael alg = Rijndael.Create();
                        alg.Padding = PaddingMode.Zeros;
                        alg.Key = pdb.GetBytes(32);
                        alg.IV = pdb.GetBytes(16);
                        CryptoStream cs = new CryptoStream(
                                                fs, alg.CreateDecryptor(),
                                                CryptoStreamMode.Read);

                        // Sized to the encrypted file length. With zero padding the decrypted data
                        // has the same length, including any zero bytes added at encryption.
                        returnBytes = new byte[fs.Length];
                        cs.Read(returnBytes, 0, returnBytes.Length);
                        cs.Close();
                        return returnBytes;
                    }
                }
                catch (Exception e)
                {
                    HandleException(ModuleName + ":" +
                                        MethodBase.GetCurrentMethod(), e);
                }

                return returnBytes;
            } // Decrypt

            /// <summary>
            /// Returns true only when both arrays have the same length and every byte matches,
            /// stopping at the first difference.
            /// </summary>
            private static bool CheckByteArrays(byte[] b1,
                                                byte[] b2)
            {
                if (b1.Length == b2.Length)
                {
                    for (int i = 0; i < b1.Length; ++i)
                    {
                        if (b1[i] != b2[i])
                            return false;
                    }

                    return true;
                }
                else
                    return false;
            } // CheckByteArrays

            /// <summary>
            /// Reads a file laid out as a 16-byte IV, a 16-byte salt, then AES-256 ciphertext with
            /// PKCS7 padding. The decrypted stream holds an 8-byte size, an 8-byte tag, size bytes
            /// of data and a SHA-256 of that data. The data goes into buff, which must hold at
            /// least size bytes. Nothing here catches the exceptions thrown for a bad tag, size or
            /// hash.
            /// </summary>
            internal int DecryptFile(string file, ref byte[] buff,
                                      string Password)
            {
                using (FileStream fsCrypt = File.OpenRead(file))
                {
                    int length = -1;

                    byte[] IV = new byte[16];
                    // This local Salt hides the static Salt property, so the key uses the salt
                    // stored in the file.
                    byte[] Salt = new byte[16];

                    fsCrypt.Read(IV, 0, 16); // This is actually IV
                    fsCrypt.Read(Salt, 0, 16);

                    // Derives the key with SHA256 over 1000 iterations; the IV is read from the
                    // file, not derived.
                    var key = new PasswordDeriveBytes(Password, Salt, "SHA256", 1000);

                    SymmetricAlgorithm AES = Rijndael.Create();
                    AES.KeySize = 256;
                    AES.Key = key.GetBytes(32);
                    AES.Padding = PaddingMode.PKCS7;
                    AES.IV = IV;

                    var SHA256 = System.Security.Cryptography.SHA256.Create();

                    using (CryptoStream cs = new CryptoStream(fsCrypt, AES.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // A write-only CryptoStream over Stream.Null feeds the bytes through the
                        // SHA256 transform and discards them. Closing it finalizes the hash so
                        // that SHA256.Hash can be read.
                        using (CryptoStream csHash = new CryptoStream(Stream.Null, SHA256, CryptoStreamMode.Write))
                        {
                            BinaryReader br = new BinaryReader(cs);
                            // BinaryReader reads both header values little-endian from the
                            // decrypted stream, before any data.
                            long lSize = br.ReadInt64();
                            ulong tag = br.ReadUInt64();

                            // Any value other than the expected tag stops with a "Tag" error
                            // before buff is written.
                            if (tag != 18338720583257188847ul)
                                throw new Exception("File Corrupted: Tag");

                            // Example: a header size of 1000 asks for 1000 bytes into buff, and
                            // any shorter read raises the "Size" error below.
                            length = cs.Read(buff, 0, (int)lSize);

                            if (length != lSize)
                                throw new Exception("File Corrupted: Size");

                            csHash.Write(buff, 0, length);
                            csHash.Flush();
                            csHash.Close();

                            // Now read from file to get hash
                            byte[] finalHash = SHA256.Hash;
                            // HashSize is in bits, so this is 256 / 8 = 32 bytes, read directly
                            // after the data.
                            byte[] fileHash = new byte[SHA256.HashSize / 8];

                            length = cs.Read(fileHash, 0, fileHash.Length);

                            // Both the length of the stored hash and its bytes must match the hash
                            // computed over the data just read.
                            if ((fileHash.Length != length) || (!CheckByteArrays(fileHash, finalHash)))
                                    throw new Exception("File Corrupted: Hash");

                            // Returns the header size, which equals the number of bytes placed in
                            // buff.
                            return (int)lSize;
                        } // end using csHash
                    } // end using cs
                } // end using FileStream
            }  // DecryptFile()

            public static void HandleException(string moduleName, Exception e)
            {
            }
        } // end Encryption

        #endregion
    }
}
