namespace Tordarix.BulkUSB.Trace
{
    /// <summary>
    /// Trace source id, sent as 16 bits.
    /// </summary>
    public enum TraceID : ushort
    {
    }

    /// <summary>
    /// Message id within a trace source.
    /// </summary>
    public enum TraceMessage : ushort
    {
    }

    /// <summary>
    /// One trace message: its source and message ids, time stamp in milliseconds, the device's
    /// power-up count and the message data.
    /// </summary>
    public struct TracePacket
    {
        public TraceID Id;
        public TraceMessage Message;
        public uint TimeStamp;
        public ushort PowerUpCount;
        public ushort Reserved;
        public byte[] Data;
    }
}
