/*
 * Turns a byte stream of trace packets into TracePacket values raised through OnPacketParsed, and
 * writes packets back in the same wire format. Of two formats, V1 frames each packet with a
 * 16-byte header that holds a 0xBEEF marker and a total length, and V2 uses SLIP framing with END
 * and ESC bytes around a 6-byte header. Parse fixes the format once and then routes every chunk to
 * ParseV1 or ParseV2. Both share receiveQueue, message and escape, so a packet split across calls
 * is finished later. Write uses the current Format and emits nothing while it is Unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Tordarix.BulkUSB.Trace
{
    public class TraceParser
    {
        /// <summary>
        /// BinaryWriter writes this little-endian, so WriteV1 output starts with the bytes EF BE.
        /// </summary>
        private const UInt16 START_PACKET = 0xBEEF;
        /// <summary>
        /// V1 timestamps are device ticks: parsing multiplies by 5 and WriteV1 divides back, so 200
        /// ticks read as 1000 ms and a 1003 ms stamp writes as 200 ticks.
        /// </summary>
        private const int TICK_DURATION_MS = 5;
        /// <summary>
        /// V1 header layout: marker at 0, total length including the header at 2, id at 4, message
        /// at 6, ticks at 8, power-up count at 12, reserved at 14.
        /// </summary>
        private const int HDR_SIZE = 16;

        /// <summary>
        /// SLIP framing bytes: END delimits frames, and an END or ESC inside a frame is sent as ESC
        /// ESC_END or ESC ESC_ESC.
        /// </summary>
        private const byte END = 0xC0;
        private const byte ESC = 0xDB;
        private const byte ESC_END = 0xDC;
        private const byte ESC_ESC = 0xDD;

        /// <summary>
        /// Set by an ESC byte and cleared by the ESC_END or ESC_ESC that follows; kept across
        /// ParseV2 calls so an escape split between chunks still decodes.
        /// </summary>
        private bool escape = false;
        /// <summary>
        /// Bytes not yet consumed; V1 parsing can leave bytes here from one call to the next.
        /// </summary>
        private Queue<byte> receiveQueue = new Queue<byte>();
        /// <summary>
        /// Payload being assembled: the V1 data bytes, or the unescaped V2 frame.
        /// </summary>
        private List<byte> message = new List<byte>();
        
        public delegate void PacketCallback(TracePacket packet);
        public event PacketCallback OnPacketParsed;

        enum V1State
        {
            Header,
            Data,
        };
        /// <summary>
        /// V1 waits in Header until 16 bytes are queued, then in Data until dataLength bytes have
        /// been collected.
        /// </summary>
        private V1State v1State = V1State.Header;
        private TracePacket packet;
        /// <summary>
        /// Payload length of the current V1 packet, its total length minus 16.
        /// </summary>
        private int dataLength;

        public enum TraceFormat
        {
            Unknown,
            V1,
            V2,
        }

        public TraceFormat Format
        {
            get;
            set;
        }

        public void Parse(byte[] data, int offset, int length)
        {
            // The format is fixed by the first non-empty chunk parsed while Unknown: a leading END
            // byte selects V2. Reset does not clear Format.
            if (Format == TraceFormat.Unknown && length > 0)
            {
                // Quick check to determine which version of trace packets we are receiving.
                if (data[offset] == END)
                {
                    Format = TraceFormat.V2;
                }
                else
                {
                    Format = TraceFormat.V1;
                }
            }

            switch (Format)
            {
                case TraceFormat.V1:
                    ParseV1(data, offset, length);
                    break;
                case TraceFormat.V2:
                    ParseV2(data, offset, length);
                    break;
            }
        }

        public void Write(TracePacket packet, BinaryWriter bw)
        {
            switch (Format)
            {
                case TraceFormat.V1:
                    WriteV1(packet, bw);
                    break;
                case TraceFormat.V2:
                    WriteV2(packet, bw);
                    break;
            }
        }

        public void Reset()
        {
            // Clears partial-packet state but not receiveQueue, so bytes already queued are still
            // parsed by the next call.
            message.Clear();
            v1State = V1State.Header;
            escape = false;
        }

        private void ParseV1(byte[] data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                receiveQueue.Enqueue(data[i]);
            }
            
            // At most one header is handled per call; with fewer than 16 bytes queued, everything
            // waits for more data.
            if ((v1State == V1State.Header) && (receiveQueue.Count >= HDR_SIZE)) // 16 byte header
            {
                // A header whose first two bytes are not 0xBEEF is still consumed and dropped, and
                // parsing stays in Header for the next 16 bytes.
                byte[] packetHeader = new byte[HDR_SIZE];
                for (int i = 0; i < packetHeader.Length; i++)
                {
                    packetHeader[i] = receiveQueue.Dequeue();
                }
                
                // Verify the first 2 bytes are 0xBEEF.
                if (System.BitConverter.ToUInt16(packetHeader, 0) == START_PACKET)
                {
                    // For a length field of 20, dataLength is 4; a field of 16 or less gives no
                    // data, and the packet is raised at once with an empty array.
                    int packetLength = System.BitConverter.ToUInt16(packetHeader, 2);
                    dataLength = packetLength - HDR_SIZE;
                    
                    // Lets read out the ID and convert it to our structure.
                    packet.Id = (Trace.TraceID)System.BitConverter.ToUInt16(packetHeader, 4);
                    
                    // Lets read out the message id and convert to our structure.
                    packet.Message = (Trace.TraceMessage)System.BitConverter.ToUInt16(packetHeader, 6);
                    
                    // Read out the counter ticker value and convert to actual time in milliseconds.
                    packet.TimeStamp = System.BitConverter.ToUInt32(packetHeader, 8) * TICK_DURATION_MS;

                    packet.PowerUpCount = System.BitConverter.ToUInt16(packetHeader, 12);
                    packet.Reserved = System.BitConverter.ToUInt16(packetHeader, 14);

                    if (dataLength > 0)
                    {
                        v1State = V1State.Data;
                    }
                    else
                    {
                        if (OnPacketParsed != null)
                        {
                            packet.Data = new byte[] { };
                            OnPacketParsed(packet);
                        }
                    }
                }
            }
            
            if ((v1State == V1State.Data) && (receiveQueue.Count > 0))
            {
                // Moves bytes into message until dataLength is reached; the break then leaves any
                // later bytes queued until the next Parse call.
                while (receiveQueue.Count > 0)
                {
                    message.Add(receiveQueue.Dequeue());
                    if (message.Count == dataLength)
                    {
                        if (OnPacketParsed != null)
                        {
                            packet.Data = message.ToArray();
                            OnPacketParsed(packet);
                        }
                        
                        message.Clear();
                        v1State = V1State.Header;
                        break;
                    }
                }
            }
        }

        private void ParseV2(byte[] data, int offset, int length)
        {
            TracePacket parsedPacket;
            parsedPacket = new TracePacket();

            for (int i = offset; i < offset + length; i++)
            {
                receiveQueue.Enqueue(data[i]);
            }
            
            while (receiveQueue.Count > 0)
            {
                var b = receiveQueue.Dequeue();

                switch (b)
                {
                    case END:
                        // Back-to-back END bytes give an empty frame, which is skipped. A frame
                        // shorter than the 6 bytes of ID, message and timestamp is dropped.
                        if (message.Count < 6)
                            message.Clear();
                        // Here the id and message are single bytes, and the four timestamp bytes
                        // are little-endian: 10 27 00 00 gives 10000.
                        if (message.Count>0)
                        {
                            //1 byte: trace ID
                            parsedPacket.Id = (Trace.TraceID)message[0];
            
                            //1 byte: trace message
                            parsedPacket.Message = (Trace.TraceMessage)message[1];
            
                            //4 bytes: time stamp
                            parsedPacket.TimeStamp = (UInt32)(message[2] | (message[3] << 8) | (message[4] << 16) | (message[5] << 24));
            
                            // V2 carries no power-up count or reserved field, and its timestamp is
                            // used as sent, without the tick scaling of V1.
                            parsedPacket.PowerUpCount = 0;
                            parsedPacket.Reserved = 0;

                            // Bytes after the six header bytes are the payload; a 6-byte frame
                            // yields an empty array.
                            if (message.Count > 6)
                            {
                                parsedPacket.Data = new byte[message.Count-6];
                                Array.Copy(message.ToArray(), 6, parsedPacket.Data, 0, message.Count-6);
                            }
                            else
                            {
                                parsedPacket.Data = new byte[] { };
                            }
                            
                            if (OnPacketParsed != null)
                            {
                                OnPacketParsed(parsedPacket);
                            }
                            
                            message.Clear();
                        }
                        break;
                    
                    case ESC:
                        escape = true;
                        break;

                    case ESC_END:
                        // Outside an escape, 0xDC is an ordinary data byte.
                        if (escape)
                        {
                            escape = false;
                            message.Add(END);
                        }
                        else
                        {
                            message.Add(ESC_END);
                        }
                        break;
                    
                    case ESC_ESC:
                        if (escape)
                        {
                            escape = false;
                            message.Add(ESC);
                        }
                        else
                        {
                            message.Add(ESC_ESC);
                        }
                        break;
                    
                    default:
                        message.Add(b);
                        break;
                }
            }
        }

        private void WriteV1(TracePacket packet, BinaryWriter bw)
        {
            bw.Write(START_PACKET);
            // The length field counts the 16 header bytes plus the data, so Data must not be null
            // here, unlike in WriteV2.
            bw.Write((UInt16)(packet.Data.Length + HDR_SIZE));
            bw.Write((UInt16)packet.Id);
            bw.Write((UInt16)packet.Message);
            bw.Write((UInt32)(packet.TimeStamp / TICK_DURATION_MS));
            bw.Write(packet.PowerUpCount);
            bw.Write(packet.Reserved);
            bw.Write(packet.Data);
        }

        /// <summary>
        /// Escapes one byte: END becomes DB DC, ESC becomes DB DD, and anything else goes out
        /// unchanged.
        /// </summary>
        private void WriteSLIPByte(byte dataByte, BinaryWriter bw)
        {
            switch (dataByte)
            {
                case END:
                    bw.Write(ESC);
                    bw.Write(ESC_END);
                    break;
                case ESC:
                    bw.Write(ESC);
                    bw.Write(ESC_ESC);
                    break;
                default:
                    bw.Write(dataByte);
                    break;
            }
        }

        private void WriteV2(TracePacket packet, BinaryWriter bw)
        {

            // The opening END makes a reader finish or discard whatever it held before this frame.
            bw.Write(END);
            // Id and message are cut to one byte each, and the timestamp is written low byte
            // first, which matches what ParseV2 reads.
            WriteSLIPByte((byte)packet.Id, bw);
            WriteSLIPByte((byte)packet.Message, bw);
            WriteSLIPByte((byte)packet.TimeStamp,bw);
            WriteSLIPByte((byte)(packet.TimeStamp>>8), bw);
            WriteSLIPByte((byte)(packet.TimeStamp>>16), bw);
            WriteSLIPByte((byte)(packet.TimeStamp>>24), bw);            
            
            //add data
            if (packet.Data != null)
            {
                for (int i = 0; i < packet.Data.Length; i++)
                {
                    WriteSLIPByte(packet.Data[i],bw);
                }
            }

            bw.Write(END);
        }
    }
}
