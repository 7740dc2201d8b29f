namespace Tordarix.BulkUSB.Location
{
    /// <summary>
    /// Type byte of a location record, byte 6 of its pointer.
    /// </summary>
    public enum RecordType : byte
    {
    }
}
