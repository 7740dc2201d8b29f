/*
 * Defines numeric identifiers for modules and a small value type that pairs an EEPROMError with an
 * int count. The enum has no logic, so callers compare and pass these numbers as they stand.
 */
namespace Tordarix.BulkUSB
{
    /// <summary>
    /// Uses the default int underlying type, and every value here is positive and no larger than
    /// 0x70000033, so a new value above 0x7FFFFFFF would need a different underlying type. Values
    /// 0x14 and 0x15 are unassigned in the low range.
    /// </summary>
    public enum ModuleId
    {
        BOOT = 0x0,
        MAIN = 0x1,
        AUDIO_FLASH = 0x2,
        ANTENNA = 0x3,
        ANTENNA_BOOT = 0x4,
        FPGA_FLASH = 0x5,
        MASTER_VERSION = 0x6,
        BLUETOOTH = 0x7,
        GPS = 0x8,
        RECEIVER = 0x9,
        RECEIVER_BOOT = 0xA,
        XFLASH = 0xB,
        EEPROM = 0xC,
        GPS_FLASH = 0xD,
        DATABASE = 0xE,
        USER_DATABASE = 0xF,
        TRACE_LOG = 0x10,
        XMEGA_ANTENNA = 0x11,
        XMEGA_ANTENNA_BOOT = 0x12,
        XMEGA_ANTENNA_EEPROM = 0x13,
        BLUETOOTH_LE = 0x16,
        WIFI = 0x17,
        WIFI_BOOT = 0x18,
        WIFI_XFLASH = 0x19,
        WIRELESS_LASER_JAMMER_ITC = 0x1A,
        WIRELESS_LASER_JAMMER_BOOT_ITC = 0x1B,
        BLUETOOTH_LE_FULL = 0x1C,
        DSP_FLASH = 0x1D,
        AUDIO_FLASH_PARTED = 0x1E,
        MAIN_POLL_ALL_DEVICES = 0x1F,
        DATABASE_2 = 0x21,
        FIRMWARE_UPDATE = 0x22,
        RECEIVER_M4PP = 0x23,
        RECEIVER_M4PP_BOOT = 0x24,
        WIFI_FULL = 0x25,
        GPS_MT3333 = 0x26,

        /// <summary>
        /// From here on the top hex digit groups the entries, with 0x1 for this block, while the
        /// low byte repeats across blocks. For example, 0x10000040 and 0x30000040 share the low
        /// byte 0x40.
        /// </summary>
        EXPANSION_1_DISPLAY = 0x10000040,
        EXPANSION_1_DISPLAY_BOOT = 0x10000041,
        EXPANSION_1_LED_DISPLAY = 0x10000042,
        EXPANSION_1_LED_DISPLAY_BOOT = 0x10000043,
        EXPANSION_1_CONTROL = 0x10000050,
        EXPANSION_1_CONTROL_BOOT = 0x10000051,
        EXPANSION_1_ARROW = 0x10000060,
        EXPANSION_1_ARROW_BOOT = 0x10000061,

        /// <summary>
        /// This value sits in the low sequence, between 0x1F and 0x21, rather than in a high-digit
        /// block.
        /// </summary>
        EXPANSION_2 = 0x20,

        EXPANSION_3_DISPLAY = 0x30000040,
        EXPANSION_3_DISPLAY_BOOT = 0x30000041,
        EXPANSION_3_LED_DISPLAY = 0x30000042,
        EXPANSION_3_LED_DISPLAY_BOOT = 0x30000043,
        EXPANSION_3_CONTROL = 0x30000050,
        EXPANSION_3_CONTROL_BOOT = 0x30000051,
        EXPANSION_3_ARROW = 0x30000060,
        EXPANSION_3_ARROW_BOOT = 0x30000061,

        EXPANSION_4_DISPLAY = 0x40000040,
        EXPANSION_4_DISPLAY_BOOT = 0x40000041,
        EXPANSION_4_LED_DISPLAY = 0x40000042,
        EXPANSION_4_LED_DISPLAY_BOOT = 0x40000043,
        EXPANSION_4_CONTROL = 0x40000050,
        EXPANSION_4_CONTROL_BOOT = 0x40000051,
        EXPANSION_4_ARROW = 0x40000060,
        EXPANSION_4_ARROW_BOOT = 0x40000061,

        ANTENNA_FRONT_M3 = 0x50000010, // ANTENNA EXPANDED
        ANTENNA_FRONT_BOOT_M3 = 0x50000011,
        XMEGA_ANTENNA_FRONT = 0x50000012,
        XMEGA_ANTENNA_BOOT_FRONT = 0x50000013,
        XMEGA_ANTENNA_EEPROM_FRONT = 0x50000014,
        ANTENNA_FRONT_M7 = 0x50000020,
        ANTENNA_FRONT_BOOT_M7 = 0x50000021,
        FPGA_FLASH_FRONT = 0x50000022,
        ANTENNA_FRONT_M4_PLUS = 0x50000023,
        ANTENNA_FRONT_BOOT_M4_PLUS = 0x50000024,
        ANTENNA_FRONT_M14 = 0x50000025,
        ANTENNA_FRONT_BOOT_M14 = 0x50000026,
        DSP_FLASH_FRONT = 0x50000027,


        /// <summary>
        /// Mirrors the front block entry for entry, with top digit 0x6 in place of 0x5, so
        /// 0x60000020 pairs with 0x50000020.
        /// </summary>
        ANTENNA_REAR_M3 = 0x60000010, // ANTENNA EXPANDED
        ANTENNA_REAR_BOOT_M3 = 0x60000011,
        XMEGA_ANTENNA_REAR = 0x60000012,
        XMEGA_ANTENNA_BOOT_REAR = 0x60000013,
        XMEGA_ANTENNA_EEPROM_REAR = 0x60000014,
        ANTENNA_REAR_M7 = 0x60000020,
        ANTENNA_REAR_BOOT_M7 = 0x60000021,
        FPGA_FLASH_REAR = 0x60000022,
        ANTENNA_REAR_M4_PLUS = 0x60000023,
        ANTENNA_REAR_BOOT_M4_PLUS = 0x60000024,
        ANTENNA_REAR_M14 = 0x60000025,
        ANTENNA_REAR_BOOT_M14 = 0x60000026,
        DSP_FLASH_REAR = 0x60000027,

        /// <summary>
        /// The 0x7 block holds four consecutive values, 0x70000030 through 0x70000033.
        /// </summary>
        LASER_SHIFTER = 0x70000030,     
        LASER_SHIFTER_BOOT = 0x70000031,
        LASER_SHIFTER_V2 = 0x70000032,
        LASER_SHIFTER_6_PORT = 0x70000033
    }
  
   
   /// <summary>
   /// A default StoredError has Count 0 and ErrorCode set to the EEPROMError value 0. Being a
   /// struct, it is copied on assignment, so changing Count on a copy leaves the original
   /// unchanged.
   /// </summary>
   public struct StoredError
    {
        public EEPROMError ErrorCode;
        public int Count;
    }
}
