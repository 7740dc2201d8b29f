using System.Collections.Generic;
using System.IO;
using Tordarix.BulkUSB.Trace;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// V1 and V2 trace streams parsed into packets; packets written and parsed back.
    /// </summary>
    public class TraceParserTests
    {
        private readonly List<TracePacket> packets = new List<TracePacket>();

        private TraceParser NewParser()
        {
            TraceParser parser = new TraceParser();
            parser.OnPacketParsed += p => packets.Add(p);
            return parser;
        }

        [Fact]
        public void V1PacketSpanningTwoChunksIsParsed()
        {
            TraceParser parser = NewParser();
            byte[] stream = { 0xEF, 0xBE, 0x14, 0x00, 0x01, 0x00, 0x02, 0x00, 0x64, 0x00, 0x00, 0x00, 0x03, 0x00, 0x00, 0x00, 0xAA, 0xBB, 0xCC, 0xDD };

            parser.Parse(stream, 0, 10);
            Assert.Empty(packets);
            parser.Parse(stream, 10, 10);

            Assert.Equal(TraceParser.TraceFormat.V1, parser.Format);
            TracePacket packet = Assert.Single(packets);
            Assert.Equal((TraceID)1, packet.Id);
            Assert.Equal((TraceMessage)2, packet.Message);
            Assert.Equal(500u, packet.TimeStamp);
            Assert.Equal(3, packet.PowerUpCount);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0xDD }, packet.Data);
        }

        [Fact]
        public void V2FramesAreUnescapedAndEmptyAndShortFramesSkipped()
        {
            TraceParser parser = NewParser();
            byte[] stream = { 0xC0, 0xC0, 0x01, 0x02, 0xC0, 0x05, 0x06, 0x10, 0x00, 0x00, 0x00, 0xDB, 0xDC, 0xDB, 0xDD, 0xDC, 0xC0 };

            parser.Parse(stream, 0, stream.Length);

            Assert.Equal(TraceParser.TraceFormat.V2, parser.Format);
            TracePacket packet = Assert.Single(packets);
            Assert.Equal((TraceID)5, packet.Id);
            Assert.Equal((TraceMessage)6, packet.Message);
            Assert.Equal(16u, packet.TimeStamp);
            Assert.Equal(new byte[] { 0xC0, 0xDB, 0xDC }, packet.Data);
        }

        [Theory]
        [InlineData(TraceParser.TraceFormat.V1)]
        [InlineData(TraceParser.TraceFormat.V2)]
        public void WrittenPacketIsParsedBack(TraceParser.TraceFormat format)
        {
            TracePacket packet = new TracePacket { Id = (TraceID)7, Message = (TraceMessage)8, TimeStamp = 40, PowerUpCount = 0, Data = new byte[] { 0xC0, 0xDB, 1 } };
            TraceParser writer = new TraceParser { Format = format };
            MemoryStream ms = new MemoryStream();
            writer.Write(packet, new BinaryWriter(ms));

            NewParser().Parse(ms.ToArray(), 0, (int)ms.Length);

            TracePacket parsed = Assert.Single(packets);
            Assert.Equal(packet.Id, parsed.Id);
            Assert.Equal(packet.Message, parsed.Message);
            Assert.Equal(packet.Data, parsed.Data);
            Assert.Equal(packet.TimeStamp, parsed.TimeStamp);
        }
    }
}
