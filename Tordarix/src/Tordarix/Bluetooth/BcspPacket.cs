/*
 * Encodes and decodes a framed packet. The 4-byte header holds a reliable flag, a CRC-present
 * flag, 3-bit ack and seq numbers, a 4-bit channel, a 12-bit payload length and a one-byte header
 * checksum; the payload follows, then an optional 16-bit CRC over header and payload. Parse
 * validates a received packet and fills the fields, and ToByteArray builds one with the CRC bytes
 * appended. The CRC is computed a nibble at a time from the 16-entry table, with its running state
 * in the crc field carried across CrcInit, CrcUpdate and CrcGetBigEndian, which must be called in
 * that order.
 */
#region Using Directives

using System;
using System.Text;

#endregion

namespace Tordarix.Bluetooth
{
    internal class BcspPacket
    {
        private readonly ushort[] crcTable = new ushort[] {
         0x0000, 0x1081, 0x2102, 0x3183,
         0x4204, 0x5285, 0x6306, 0x7387,
         0x8408, 0x9489, 0xa50a, 0xb58b,
         0xc60c, 0xd68d, 0xe70e, 0xf78f
         };

        private const byte PROTOCOL_TYPE_RELIABLE = 0x80;
        private const byte CRC_PRESENT = 0x40;

        public byte Channel;
        public byte Ack;
        public byte Seq;
        public byte[] Payload;
        private ushort crc;

        public bool ProtocolTypeReliable { get; set; }
        public bool CrcPresent { get; set; }
        
        public bool Parse(byte[] packet, int length)
        {
            // A header whose checksum byte does not match is rejected before any field is read.
            if (MakeChecksum(packet[0], packet[1], packet[2]) != packet[3])
            {
                Console.Error.WriteLine("BcspPacket.Parse(): Checksum failure on packet header");
                return false;
            }

            // The length's low nibble comes from the upper 4 bits of byte 1 and its higher 8 bits
            // from byte 2: byte 1 = 0x32 and byte 2 = 0x01 give 0x3 | 0x10 = 19.
            int len = (packet[1] >> 4 & 0x0F) | packet[2] << 4;
            Payload = new byte[len];
            // Payload is copied only when it fits inside the received length after the 4 header
            // bytes; otherwise it stays as len zero bytes.
            if (len > 0 && len <= length - 4)
                Array.Copy(packet, 4, Payload, 0, len);

            if ((packet[0] & CRC_PRESENT) != 0)
            {
                CrcPresent = true;
                CrcInit();
                // The CRC covers every byte except the last two, which hold the received CRC.
                for (ushort i = 0; i < length - 2; i++)
                    CrcUpdate(packet[i]);

                // The received CRC is read low byte first, matching the order ToByteArray writes
                // it.
                if ((packet[length - 2] | (packet[length - 1] << 8)) != CrcGetBigEndian())
                {
                    Console.Out.WriteLine("BcspPacket.Parse(): Checksum failure on packet");
                    return false;
                }
            }

            // Bit 7 of byte 0 is the reliable flag, bits 3 to 5 hold ack and bits 0 to 2 hold seq;
            // the channel is the low nibble of byte 1.
            ProtocolTypeReliable = ((packet[0] & PROTOCOL_TYPE_RELIABLE) != 0) ? true : false;
            Ack = (byte)((packet[0] & 0x38) >> 3);
            Seq = (byte)(packet[0] & 0x07);
            Channel = (byte)(packet[1] & 0x0F);

            return true;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Chan:{0} Rel:{1} ACK:{2} SEQ:{3} ",
                Channel, ProtocolTypeReliable, Ack, Seq);

            if (Payload.Length > 0)
            {
                sb.Append("Payload: ");
                foreach (byte b in Payload)
                    sb.AppendFormat("[{0:X2}]", b);
            }

            return sb.ToString();
        }

        public byte[] ToByteArray()
        {
            int length = Payload.Length;
            // 4 header bytes + payload + 2 CRC bytes; the CRC is always appended even when
            // CrcPresent is false.
            byte[] packet = new byte[length + 6];

            if (ProtocolTypeReliable)
                packet[0] = (byte)((BcspPacket.PROTOCOL_TYPE_RELIABLE) | ((Ack & 0x07) << 3) | (Seq & 0x07));
            else
                packet[0] = (byte)(((Ack & 0x07) << 3));

            if (CrcPresent)
                packet[0] |= CRC_PRESENT;

            packet[1] = (byte)(((length & 0x0F) << 4) | (Channel & 0x0F));
            // Only 12 bits of length fit: bits 0 to 3 go to the top of byte 1 and bits 4 to 11 to
            // byte 2, and anything above is dropped.
            packet[2] = (byte)((length & 0x0FF0) >> 4);
            packet[3] = MakeChecksum(packet[0], packet[1], packet[2]);

            Payload.CopyTo(packet, 4);
            CrcInit();

            int i;
            for (i = 0; i < (length + 4); i++)
                CrcUpdate(packet[i]);

            ushort crc = CrcGetBigEndian();
            packet[4 + length] = (byte)(crc);
            packet[4 + length + 1] = (byte)(crc >> 8);

            return packet;
        }

        /// <summary>
        /// Ones' complement of the byte sum, truncated to 8 bits: 0xC0 + 0x32 + 0x00 = 0xF2, whose
        /// complement is 0x0D.
        /// </summary>
        private byte MakeChecksum(byte i, byte ii, byte iii)
        {
            return (byte)(~(i + ii + iii));
        }

        /// <summary>
        /// Reverses the bit order of a 16-bit value, so 0x0001 becomes 0x8000.
        /// </summary>
        private ushort Rev16(ushort src)
        {
            ushort res = 0;

            for (int i = 0; i < 16; i++)
            {
                res <<= 1;
                res |= (ushort)(src & 1);
                src >>= 1;
            }

            return res;
        }

        private void CrcInit()
        {
            crc = 0xFFFF;
        }

        private void CrcUpdate(byte data)
        {
            ushort crc = this.crc;

            // Each byte is folded in low nibble first, then high nibble, one table lookup per
            // nibble.
            crc = (ushort)((crc >> 4) ^ crcTable[(crc ^ data) & 0x0F]);
            crc = (ushort)((crc >> 4) ^ crcTable[(crc ^ (data >> 4)) & 0x0F]);

            this.crc = crc;
        }

        private ushort CrcGetBigEndian()
        {
            ushort rev16 = Rev16(crc);

            // The bytes of the bit-reversed CRC go in high first, and BitConverter reads them in
            // platform order, so on a little-endian machine 0x1234 comes out as 0x3412 and
            // ToByteArray then emits 0x12 before 0x34.
            return BitConverter.ToUInt16(new byte[] { (byte)((rev16 >> 8) & 0xFF), (byte)(rev16 & 0xFF) }, 0);
        }
    }
}
