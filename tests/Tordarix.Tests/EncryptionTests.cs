using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Tordarix.DetectorTools.Resources;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// IEncryption strings, byte arrays and files, encrypted and decrypted again.
    /// </summary>
    public class EncryptionTests : IDisposable
    {
        private const string PASS = "test-pass";
        private const ulong TAG = 18338720583257188847ul;
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void StringsAndByteArraysComeBack()
        {
            string text = IEncryption.EncryptString("Update failed", PASS);
            Assert.Equal("Update failed", IEncryption.DecryptString(text, PASS));
            Assert.Equal("Why? Ok?", IEncryption.DecryptString(IEncryption.EncryptString("Why? Ok?", PASS), PASS));

            byte[] data = Encoding.ASCII.GetBytes("sixteen bytes!!!");
            Assert.Equal(data, IEncryption.Decrypt(IEncryption.Encrypt(data, PASS), PASS));

            byte[] zip = Encoding.ASCII.GetBytes("PK not a multiple of 16");
            Assert.Equal(zip, IEncryption.DecryptFile(IEncryption.EncryptFile(zip, PASS), PASS));
            // Trailing '?' bytes are taken as the padding, so data of '?' alone comes back empty.
            Assert.Empty(IEncryption.DecryptFile(IEncryption.EncryptFile(Encoding.ASCII.GetBytes("??"), PASS), PASS));
        }

        [Fact]
        public void FilesComeBack()
        {
            byte[] data = Encoding.ASCII.GetBytes("thirty-two bytes of file data..!");
            IEncryption.Encrypt(data, file, PASS);

            byte[] read = null;
            IEncryption.Decrypt(file, PASS, true, ref read);
            Assert.Equal(data, read);

            byte[] part = new byte[64];
            Assert.Equal(32, IEncryption.Decrypt(file, ref part, 64, PASS));
            Assert.Equal(data, new ArraySegment<byte>(part, 0, 32));
        }

        [Fact]
        public void TaggedFileIsCheckedAndDecrypted()
        {
            byte[] data = Encoding.ASCII.GetBytes("tagged package data");
            WriteTaggedFile(file, data, TAG, false);

            byte[] buffer = new byte[256];
            int size = 0;
            IEncryption.DecryptFile(file, PASS, ref buffer, ref size);

            Assert.Equal(data.Length, size);
            Assert.Equal(data, new ArraySegment<byte>(buffer, 0, size));
        }

        [Fact]
        public void DamagedTaggedFileIsRefused()
        {
            byte[] buffer = new byte[256];
            int size = 0;

            WriteTaggedFile(file, new byte[] { 1, 2, 3 }, TAG, true);
            Exception ex = Assert.Throws<Exception>(() => IEncryption.DecryptFile(file, PASS, ref buffer, ref size));
            Assert.Equal("File Corrupted: Hash", ex.Message);

            // A wrong tag stops the read early; closing the half-read stream then fails too.
            WriteTaggedFile(file, new byte[] { 1, 2, 3 }, TAG + 1, false);
            Assert.ThrowsAny<Exception>(() => IEncryption.DecryptFile(file, PASS, ref buffer, ref size));
        }

        /// <summary>
        /// Writes the layout DecryptFile(string ...) reads: IV, salt, then encrypted size, tag,
        /// data and the data's SHA-256.
        /// </summary>
        private static void WriteTaggedFile(string path, byte[] data, ulong tag, bool badHash)
        {
            byte[] iv = new byte[16];
            byte[] salt = new byte[16];
            new Random(1).NextBytes(iv);
            new Random(2).NextBytes(salt);

            Rijndael aes = Rijndael.Create();
            aes.KeySize = 256;
            aes.Key = new PasswordDeriveBytes(PASS, salt, "SHA256", 1000).GetBytes(32);
            aes.IV = iv;
            aes.Padding = PaddingMode.PKCS7;

            byte[] hash = SHA256.Create().ComputeHash(data);
            if (badHash)
                hash[0] ^= 0xFF;

            using (FileStream fs = File.Create(path))
            {
                fs.Write(iv, 0, 16);
                fs.Write(salt, 0, 16);
                using (CryptoStream cs = new CryptoStream(fs, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (BinaryWriter bw = new BinaryWriter(cs))
                {
                    bw.Write((long)data.Length);
                    bw.Write(tag);
                    bw.Write(data);
                    bw.Write(hash);
                }
            }
        }
    }
}
