/*
 * Builds and parses command packets made of 16-bit little-endian words: five header words (type,
 * length, sequence number, varid, status) followed by the payload, with Length counted in words.
 * Each constructed command takes the next value of a static sequence counter that Reset sets back
 * to zero, and that counter is shared by all instances. Parse turns a received byte array back
 * into the same fields, and ToByteArray serializes a command in the same layout.
 */
#region Using Directives

using System;
using System.Text;

#endregion

namespace Tordarix.Bluetooth
{
    internal class BCCMD
    {
        public const ushort GETREQ = 0;
        public const ushort GETRESP = 1;
        public const ushort SETREQ = 2;
        public const int CHANNEL = 2;
        private static ushort seqNo = 0;

        public ushort Type { get; private set; }
        public ushort Length { get; private set; }
        public ushort SeqNo { get; private set; }
        public ushort Varid { get; private set; }
        public ushort Status { get; private set; }
        public byte[] Payload { get; private set; }

        private BCCMD()
        {
        }

        public static void Reset()
        {
            seqNo = 0;
        }

        public BCCMD(ushort type, ushort varid, byte[] payload)
        {
            Type = type;
            Varid = varid;
            // Post-increment: the first command after Reset gets sequence number 0.
            SeqNo = seqNo++;

            if (payload != null)
            {
                Payload = payload;
                // Length is in words: the 10 header bytes plus the payload, rounded up, with a
                // floor of 9 words (18 bytes). A 3-byte payload gives (10+3+1)/2 = 7, raised to 9;
                // a 20-byte payload gives 31/2 = 15.
                Length = (ushort)((10 + payload.Length + 1) / 2);
                if (Length < 9)
                    Length = 9;
            }
            else
            {
                // A command without a payload gets 8 zero bytes, which fills the 9-word minimum
                // exactly (10 + 8 = 18 bytes).
                Payload = new byte[8];
                Length = 9;
            }

            Status = 0;
        }

        public static BCCMD Parse(byte[] packet)
        {
            // Packets shorter than the 9-word minimum yield null instead of a command.
            if (packet.Length < 18)
                return null;

            BCCMD ret = new BCCMD();
            ret.Type = UnpackU16(packet, 0);
            ret.Length = UnpackU16(packet, 2);
            ret.SeqNo = UnpackU16(packet, 4);
            ret.Varid = UnpackU16(packet, 6);
            ret.Status = UnpackU16(packet, 8);

            // Payload size is Length minus the five header words, in bytes. Length below 5 makes
            // the size negative and the allocation throws, and a Length larger than the packet
            // makes Array.Copy throw.
            ret.Payload = new byte[(ret.Length - 5) * 2];
            Array.Copy(packet, 10, ret.Payload, 0, ret.Payload.Length);

            return ret;
        }

        public byte[] ToByteArray()
        {
            // Length*2 bytes always holds the 10 header bytes plus the payload, because the
            // constructor rounds Length up to cover both.
            byte[] ret = new byte[Length * 2];

            PackU16(Type, ret, 0);
            PackU16(Length, ret, 2);
            PackU16(SeqNo, ret, 4);
            PackU16(Varid, ret, 6);
            PackU16(Status, ret, 8);
            Payload.CopyTo(ret, 10);

            return ret;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Type: {0} Length: {1} SeqNo: {2} Varid: {3} Status: {4} Payload: ",
                Type, Length, SeqNo, Varid, Status);

            for (int i = 0; i < Payload.Length; i++)
                sb.AppendFormat("[{0:X2}]", Payload[i]);

            return sb.ToString();
        }

        /// <summary>
        /// Writes the low byte first, so 0x1234 becomes 34 12.
        /// </summary>
        public static void PackU16(ushort value, byte[] buffer, int index)
        {
            buffer[index] = (byte)(value & 0xFF);
            buffer[index + 1] = (byte)(value >> 8 & 0xFF);
        }

        /// <summary>
        /// Writes the high 16-bit word before the low one, each low byte first: 0x11223344 becomes
        /// 22 11 44 33.
        /// </summary>
        public static void PackU32(uint value, byte[] buffer, int index)
        {
            buffer[index] = (byte)((value >> 16) & 0xFF);
            buffer[index + 1] = (byte)((value >> 24) & 0xFF);
            buffer[index + 2] = (byte)((value >> 0) & 0xFF);
            buffer[index + 3] = (byte)((value >> 8) & 0xFF);
        }

        /// <summary>
        /// Inverse of PackU16: the bytes 34 12 read back as 0x1234.
        /// </summary>
        public static ushort UnpackU16(byte[] buffer, int index)
        {
            return (ushort)(buffer[index] | (buffer[index + 1] << 8));
        }

    }
}
