namespace Tordarix.BulkUSB
{
    /// <summary>
    /// The ramcodes a device can run. The values are the ramcode ids of the device database, so
    /// a ramcode's Id casts straight to its member; NONE matches no id.
    /// </summary>
    public enum RamcodeModule
    {
        NONE = 0,
        FLASH = 1,
        PASSTHROUGH = 2,
        PASSTHROUGH2 = 3,
        BLUETOOTH = 4,
        BLUETOOTH_LE = 5,
        GPS = 6,
        PASSTHROUGH_LASER_SHIFTER = 7,
        PASSTHROUGH_WIRELESS_JAMMER_CORD = 8,
        PASSTHROUGH_WIFI = 9,
        PASSTHROUGH_ANTENNA_FRONT = 10,
        PASSTHROUGH_ANTENNA_REAR = 11,
        PASSTHROUGH_EXPANSION_1 = 12,
        PASSTHROUGH_EXPANSION_2 = 13,
        PASSTHROUGH_EXPANSION_3 = 14,
        PASSTHROUGH_EXPANSION_4 = 15,
        POLL_ALL_DEVICES = 16
    }
}
