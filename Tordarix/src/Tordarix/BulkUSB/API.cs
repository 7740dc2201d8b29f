/*
 * Declares the managed side of the native library libbulkusb.dll: two stdcall callback delegate
 * types, two constants, an operation enum, struct layouts that the marshaller copies to and from
 * native memory, and static extern entry points grouped into device, boot, flash, EEPROM, GPS,
 * ProFlash, test mode, UART, external flash and SPI calls. A session starts with bulk_device_init
 * and bulk_device_register_callbacks, whose returned IntPtr is the notify handle that
 * bulk_device_poll and bulk_device_deregister_callbacks take. bulk_device_open returns a device
 * IntPtr, and every import from bulk_device_close downward takes it as its first argument. Buffers
 * cross as array pointers with a separate length, and values come back through ref parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace Tordarix.BulkUSB
{
    /// <summary>
    /// Holds no state: every member is a nested type, a constant or a static extern whose body
    /// lives in the DLL. The runtime loads the DLL on the first call to any import, so a missing
    /// DLL shows up as DllNotFoundException and a missing export as EntryPointNotFoundException at
    /// that call, not at startup.
    /// </summary>
    class API
    {
        #region Callbacks
        /// <summary>
        /// Signature for the attach and detach notifications given to
        /// bulk_device_register_callbacks; StdCall matches the Winapi default the imports use on
        /// Windows. Native code holds only a function pointer, which the GC cannot see, so the
        /// delegate instance must stay referenced from managed code for as long as it is
        /// registered, or a later native call lands on a collected thunk.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void Callback(ref BulkDeviceInfo info);

        /// <summary>
        /// Progress signature installed with bulk_device_set_progress_callback; op arrives as a
        /// 32-bit int and is read as an UpdateOperation value. The same lifetime rule as Callback
        /// applies: keep the delegate instance referenced while the device can still call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void UpdateCallback(IntPtr dev, UpdateOperation op, int progress, int total);
        #endregion

        #region Constants
        /// <summary>
        /// A const, so its value of 1024 is compiled into each use site rather than read at run
        /// time.
        /// </summary>
        internal const int MAX_PACKET_DATA = 1024;
        /// <summary>
        /// Same 32-bit width as the header field of flash_data_header.
        /// </summary>
        internal const uint FLASH_DATA_HEADER = 0xCAFEDEDE;
        #endregion

        #region Enumerations
        /// <summary>
        /// Values are fixed by position: Connecting is 0 and each later member adds one, so Erasing
        /// is 2, Writing is 5 and Uploading is 7. The enum is int-sized and native code reports
        /// these numbers through UpdateCallback, so reordering or inserting members changes which
        /// name a reported number maps to.
        /// </summary>
        internal enum UpdateOperation
        {
            Connecting = 0,
            Initializing,
            Erasing,
            Reading,
            Verifying,
            Writing,
            Downloading,
            Uploading,           
        }
        #endregion

        #region Structures
        /// <summary>
        /// Without a StructLayout attribute a C# struct still gets sequential layout: four uints
        /// take bytes 0 to 15 and the four bytes fill 16 to 19, giving 20 bytes with no padding. No
        /// import here takes this type; dspflash_get_info takes xflash_info, whose fields match
        /// these one for one.
        /// </summary>
        internal struct dspflash_info
        {
            internal uint sector_size;
            internal uint block_size;
            internal uint page_size;
            internal uint number_of_pages;
            internal byte manu_id;
            internal byte reserved0;
            internal byte reserved1;
            internal byte reserved2;
        }

        /// <summary>
        /// Five uints give a blittable 20-byte block, so flash_load, which takes it by ref, gets a
        /// pointer to the pinned value itself rather than a copy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct flash_data_header
        {
            public uint header;
            public uint flash1_start_address;
            public uint flash1_length;
            public uint flash2_start_address;
            public uint flash2_length;
        }

        /// <summary>
        /// The inline arrays make this non-blittable, so flash_get_info's ref argument is
        /// marshalled by copying out to a native buffer and back after the call. Offsets: seven
        /// uints take 0 to 27, flash1_sector_sizes 28 to 539, flash2_sector_count 540,
        /// flash2_sector_sizes 544 to 1055, for 1056 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct flash_info
        {
            public uint flash1_start_address;
            public uint flash1_end_address;
            public uint flash1_page_size;
            public uint flash2_start_address;
            public uint flash2_end_address;
            public uint flash2_page_size;
            public uint flash1_sector_count;
            /// <summary>
            /// SizeConst fixes the native array at 128 uints, 512 bytes, whatever length the
            /// managed array has; changing it moves flash2_sector_count and everything after it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public uint[] flash1_sector_sizes;
            public uint flash2_sector_count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public uint[] flash2_sector_sizes;
        }

        /// <summary>
        /// StructLayout's default CharSet is Ansi, so each ByValTStr field is 256 one-byte
        /// characters inline, and because the last slot holds the terminator a name keeps at most
        /// 255 characters. Offsets: the names take 0 to 511, the four ushorts 512 to 519, capacity
        /// 520, sector_group_count 524, sector_groups 528 to 655, fclass 656, extra_data 660,
        /// padded to 664 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct gps_flash_desc
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            internal string device_name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            internal string manufacturer_name;
            internal ushort device_code;
            internal ushort device_code_ext1;
            internal ushort device_code_ext2;
            internal ushort manufacturer_code;
            internal uint capacity;
            internal int sector_group_count;
            /// <summary>
            /// Sixteen sector_group entries of 8 bytes each are laid inline, 128 bytes;
            /// sector_group_count sits separately just before them at offset 524.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            internal sector_group[] sector_groups;
            internal uint fclass;
            internal ushort extra_data;
        }

        /// <summary>
        /// Thirteen ushorts take bytes 0 to 25; the uint after them must sit on a 4-byte boundary,
        /// so two padding bytes follow num_sectors and sector_size lands at 28, for 32 bytes in
        /// all. All fields are blittable, so pflash_get_info writes straight into the pinned value.
        /// </summary>
        internal struct pflash_info
        {
            internal ushort user_start;
            internal ushort user_count;
            internal ushort user_backup_start;
            internal ushort user_backup_count;
            internal ushort database_start;
            internal ushort database_count;
            internal ushort database_2_start;
            internal ushort database_2_count;
            internal ushort log_start;
            internal ushort log_count;
            internal ushort firmware_start;
            internal ushort firmware_count;
            internal ushort num_sectors;
            /// <summary>
            /// Adding or removing a ushort above changes the padding: with fourteen ushorts there
            /// would be no pad and sector_size would still sit at 28, but with twelve it would move
            /// to 24.
            /// </summary>
            internal uint sector_size;
        }

        /// <summary>
        /// Eight bytes per entry; this is the element size of gps_flash_desc's inline array.
        /// </summary>
        internal struct sector_group
        {
            internal uint no_sectors;
            internal uint sector_size;
        }

        /// <summary>
        /// Layout: latitude 0, longitude 4, the two lockout bytes 8 and 9, lockout_flash_record 10,
        /// the three spectrum uints 12, 16 and 20, lockout_type 24, reserved 25, then two pad bytes
        /// for a 28-byte size. No import in this class takes it as a parameter;
        /// testmode_get_signal_tracking_regions fills a byte array instead.
        /// </summary>
        internal struct signal_tracking_region
        {
            internal uint latitude;
            internal uint longitude;
            internal byte lockout_flash_section;
            internal byte lockout_flash_group;
            internal ushort lockout_flash_record;
            internal uint inc_spectrum;
            internal uint new_spectrum;
            internal uint dec_spectrum;
            internal byte lockout_type;
            internal byte reserved;
        }

        /// <summary>
        /// Four bytes; testmode_get_device_info returns the same two values through separate ref
        /// ushorts rather than this struct.
        /// </summary>
        internal struct testmode_deviceinfo
        {
            internal ushort major;
            internal ushort minor;
        }

        /// <summary>
        /// Layout: the two uints take 0 to 7, type through secondary_heading 8 to 11, the ten b
        /// fields 12 to 21, then two pad bytes so distance starts at 24. segment_id and
        /// segment_index take 28 and 30, closest_distance 32, the six single bytes and flash_record
        /// fill 36 to 43, age 44, the two status bytes 46 and 47, approach_angle 48, padded to 52
        /// bytes.
        /// </summary>
        internal struct testmode_location
        {
            internal uint latitude;
            internal uint longitude;
            internal byte type;
            internal byte speed;
            internal byte heading;
            internal byte secondary_heading;
            internal byte b0_1;
            internal byte b2_3;
            internal byte b4_5;
            internal byte b6_7;
            internal byte b8_9;
            internal byte b10_11;
            internal byte b12_13;
            internal byte b14_15;
            internal byte b16_17;
            internal byte b18_19;
            /// <summary>
            /// Two pad bytes precede this field at 22 and 23; moving a byte field past it shifts
            /// every later offset.
            /// </summary>
            internal uint distance;
            internal ushort segment_id;
            internal ushort segment_index;
            internal uint closest_distance;
            internal byte reached;
            internal byte approaching;
            internal byte reported;
            internal byte source;
            internal byte flash_section;
            internal byte flash_group;
            internal ushort flash_record;
            internal ushort age;
            internal byte sent_to_live;
            internal byte entered_status;
            internal ushort approach_angle;
        }

        /// <summary>
        /// Sixteen blittable bytes, filled in place by boot_get_version through its ref parameter.
        /// </summary>
        internal struct version_info
        {
            internal uint major;
            internal uint minor;
            internal uint revision;
            internal uint build;
        }

        /// <summary>
        /// Same 20-byte layout as dspflash_info; it is the type both xflash_get_info and
        /// dspflash_get_info write into.
        /// </summary>
        internal struct xflash_info
        {
            internal uint sector_size;
            internal uint block_size;
            internal uint page_size;
            internal uint number_of_pages;
            internal byte manu_id;
            internal byte reserved0;
            internal byte reserved1;
            internal byte reserved2;
        }
        #endregion

        #region Imports

        #region Device
        /// <summary>
        /// With no CallingConvention given, DllImport uses Winapi, which is stdcall on Windows. A
        /// bool return is read as a 4-byte Win32 BOOL where any nonzero value means true; the same
        /// holds for every bool result and bool parameter below.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_init();

        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_deinit();

        /// <summary>
        /// Each delegate is turned into a native function pointer at this call; the returned IntPtr
        /// is what deregister and poll take as notify, and both delegates must outlive that
        /// registration.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern IntPtr bulk_device_register_callbacks(ushort vendorId, Callback onAttach, Callback onDetach);

        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_deregister_callbacks(IntPtr notify);

        /// <summary>
        /// BulkDeviceInfo is passed by reference, so whatever the library writes into it is visible
        /// in the caller's variable after the call returns.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_poll(IntPtr notify, ushort vendorId, ref BulkDeviceInfo info, int index);

        /// <summary>
        /// The returned IntPtr is a plain pointer with no SafeHandle wrapper, so nothing releases
        /// it on collection; only bulk_device_close ends its use.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern IntPtr bulk_device_open(ref BulkDeviceInfo info);

        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_close(IntPtr dev);

        /// <summary>
        /// The delegate is converted to a function pointer once here; the device can call it during
        /// later operations, so the instance must stay referenced until it is replaced or the
        /// device is closed.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern void bulk_device_set_progress_callback(IntPtr dev, UpdateCallback cbk);

        /// <summary>
        /// A byte array reaches native code as a pointer to its first element and is pinned only
        /// for the call, so length is the only bound the library is given and must not exceed
        /// data.Length.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_write(IntPtr dev, byte[] data, int length);

        /// <summary>
        /// The array is pinned, so native writes land directly in buffer; a byte array carries no
        /// In or Out attribute, yet its contents still come back because pinning shares the memory.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_read(IntPtr dev, byte[] buffer, int length, int timeout);

        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_get_ack(IntPtr dev, int timeout);

        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_is_testmode(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool bulk_device_is_unlocked(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern ushort bulk_device_get_product_id(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern ushort bulk_device_get_vendor_id(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern ushort bulk_device_get_version(IntPtr dev);

        /// <summary>
        /// For an LPStr return the marshaller copies the native ANSI string into a new managed
        /// string and then frees the native pointer with CoTaskMemFree; the same applies to the
        /// product name and serial number calls.
        /// </summary>
        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        internal static extern string bulk_device_get_manufacturer_name(IntPtr dev);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        internal static extern string bulk_device_get_product_name(IntPtr dev);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        internal static extern string bulk_device_get_serial_number(IntPtr dev);
        #endregion Device

        #region Boot
        [DllImport("libbulkusb.dll")]
        internal static extern bool boot_load_ramcode(IntPtr dev, uint address, byte[] ramcode, int length);

        /// <summary>
        /// No CharSet is given, but the DllImport default is Ansi, so fileName is passed as a
        /// null-terminated ANSI copy just like the imports that state it.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool boot_load_ramcode_file(IntPtr dev, uint address, string fileName);

        [DllImport("libbulkusb.dll")]
        internal static extern bool boot_exit_ramcode(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool boot_read(IntPtr dev, uint address, byte[] buffer, int length);

        /// <summary>
        /// version_info is blittable, so the library writes into the caller's struct in place.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool boot_get_version(IntPtr dev, byte module, ref version_info info);
        #endregion Boot

        #region Flash 1
        /// <summary>
        /// flash_info is copied to a native buffer before the call and copied back after it, so its
        /// 1056 bytes are marshalled in both directions each time.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool flash_get_info(IntPtr dev, ref flash_info info);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool flash_backup(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll")]
        internal static extern bool flash_erase(IntPtr dev);

        /// <summary>
        /// hdr is pinned and passed as a pointer, data as a pointer plus length, and erase_all as a
        /// 4-byte BOOL.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool flash_load(IntPtr dev, ref flash_data_header hdr, byte[] data, int length, bool erase_all);

        [DllImport("libbulkusb.dll")]
        internal static extern bool flash_write(IntPtr dev, uint address, byte[] data, int length, bool update_progress);

        [DllImport("libbulkusb.dll")]
        internal static extern bool flash_read(IntPtr dev, uint address, byte[] buffer, int length, bool update_progress);

        /// <summary>
        /// The managed string is converted to a temporary null-terminated ANSI copy that lives only
        /// for the duration of the call.
        /// </summary>
        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool flash_set_serial_number(IntPtr dev, string str);
        #endregion Flash

        #region EEPROM
        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool eeprom_backup(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_enable(IntPtr dev, bool enable);

        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_erase(IntPtr dev);
        
        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_read(IntPtr dev, uint offset, byte[] buffer, int count);

        /// <summary>
        /// The ref uint becomes a pointer to the caller's variable, so the value read appears there
        /// only when the call writes it.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_read_dword(IntPtr dev, uint offset, ref uint data);

        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_write(IntPtr dev, uint offset, byte[] data, int count);

        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_write_dword(IntPtr dev, uint offset, uint data);

        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_init_preferences(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool eeprom_set_master_version(IntPtr dev, uint major, uint minor);
        #endregion EEPROM

        #region GPS
        /// <summary>
        /// gps_flash_desc is non-blittable, with ANSI strings and an inline array, so it is
        /// marshalled out and back; names written natively come back truncated to 255 characters.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_open(IntPtr dev, uint baudrate, ref gps_flash_desc desc);

        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_close(IntPtr dev);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool gps_backup(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_erase_all(IntPtr dev);

        /// <summary>
        /// The same descriptor is passed again by reference, so its sector table travels with every
        /// erase and load call.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_erase(IntPtr dev, ref gps_flash_desc desc, uint offset, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_load(IntPtr dev, ref gps_flash_desc desc, uint offset, byte[] data, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_write(IntPtr dev, uint offset, byte[] data, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_read(IntPtr dev, uint offset, byte[] buffer, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool gps_mtk3333_load(IntPtr dev, byte[] rom_buff, int rom_size);
        #endregion GPS

        #region ProFlash
        /// <summary>
        /// pflash_info is blittable, so the 32-byte value is pinned and filled in place.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_get_info(IntPtr dev, ref pflash_info info);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool pflash_backup(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool pflash_backup_user(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool pflash_backup_user_backup(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool pflash_backup_database(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool pflash_backup_database_2(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool pflash_backup_log(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool pflash_backup_firmware_update(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_erase_all(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_erase_user(IntPtr dev, bool erase_backup);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_erase_database(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_erase_database_2(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_erase_log(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_erase_firmware_update(IntPtr dev);

        /// <summary>
        /// Each count comes back through a pointer to the caller's int.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_count_user(IntPtr dev, ref int count);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_count_database(IntPtr dev, ref int count);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_count_database_2(IntPtr dev, ref int count);

        /// <summary>
        /// The array pointer and its separate length are the whole payload; the final bool travels
        /// as a 4-byte BOOL.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_load_user(IntPtr dev, byte[] data, int length, bool write_backup);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_load_database(IntPtr dev, byte[] data, int length, bool needs_erase);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_load_database_2(IntPtr dev, byte[] data, int length, bool needs_erase);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_load_firmware_update(IntPtr dev, byte[] data, int length, bool needs_erase);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_verify_database(IntPtr dev, byte[] data, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_verify_database_2(IntPtr dev, byte[] data, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_write(IntPtr dev, uint offset, byte[] data, int length, bool update_cbk);

        [DllImport("libbulkusb.dll")]
        internal static extern bool pflash_read(IntPtr dev, uint offset, byte[] buffer, int length, bool update_cbk);
        #endregion ProFlash

        #region Test Mode
        /// <summary>
        /// The version comes back through two ushort pointers, not through the testmode_deviceinfo
        /// struct.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_get_device_info(IntPtr dev, ref ushort major, ref ushort minor);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_get_smartcord_mute_status(IntPtr dev, ref byte status);

        /// <summary>
        /// float is a 4-byte single on both sides, so the ref passes a pointer to the caller's
        /// variable.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_get_light_sensor_voltage(IntPtr dev, ref float voltage);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_get_temperature_voltage(IntPtr dev, ref float voltage);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_set_smartcord_led(IntPtr dev, bool value);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_set_main_testmode(IntPtr dev, bool value);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_enter_bootloader(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_set_preference(IntPtr dev, byte preference, uint value);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_get_preference(IntPtr dev, byte preference, ref uint value);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_bluetooth_enable(IntPtr dev, ref byte status);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_bluetooth_disable(IntPtr dev, ref byte status);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_bluetooth_version(IntPtr dev, ref ushort major, ref ushort minor);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_bluetooth_set_power(IntPtr dev, byte enable);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_bluetooth_toggle_power(IntPtr dev, uint delayMS);
        
        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_write_eeprom(IntPtr dev, uint offset, uint value);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_read_eeprom(IntPtr dev, uint offset, ref uint value);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_set_first_time_setup(IntPtr dev, uint value);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_reset(IntPtr dev);

        /// <summary>
        /// Latitude and longitude travel by value as 8-byte doubles, and heading and speed as
        /// 16-bit values.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_set_location(IntPtr dev, double latitude, double longitude, ushort heading, ushort speed);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_get_location(IntPtr dev, ref double latitude, ref double longitude, ref ushort heading, ref ushort speed);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_clear_location_override(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_get_location_override(IntPtr dev, ref Byte status);
		
		/// <summary>
		/// The int result is handed back unchanged; buffer is pinned and len is its only bound.
		/// </summary>
		[DllImport("libbulkusb.dll")]
        internal static extern int testmode_get_marker_cache(IntPtr dev, byte[] buffer, int len);
		
		[DllImport("libbulkusb.dll")]
        internal static extern bool testmode_free_marker_cache(IntPtr dev, IntPtr locations);
		
		[DllImport("libbulkusb.dll")]
        internal static extern int testmode_get_signal_tracking_regions(IntPtr dev, byte[] buffer, int len);
		
		[DllImport("libbulkusb.dll")]
        internal static extern bool testmode_free_signal_tracking_regions(IntPtr dev, IntPtr regions);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_display_fill_rect(IntPtr dev, ushort x, ushort y, ushort width, ushort height, ushort color);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_display_set_brightness(IntPtr dev, byte brightness);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_audio_play_tone(IntPtr dev, ushort tone);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_audio_play_double_tone(IntPtr dev, ushort tone, uint delay);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_audio_play_continuous_tone(IntPtr dev, ushort tone, uint delay);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_audio_play_voice(IntPtr dev, ushort voice);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_audio_play_continuous_alert(IntPtr dev, ushort alert, uint delay);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_audio_set_volume(IntPtr dev, byte volume);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_audio_quiet(IntPtr dev);

        /// <summary>
        /// Returns an int rather than a bool; the byte array is pinned, so data written into it is
        /// visible after the call.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern int testmode_trace_read(IntPtr dev, byte[] buffer, int len);

        /// <summary>
        /// data is passed as a pointer with len as its only bound, alongside a 16-bit id.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_trace_inject(IntPtr dev, ushort id, byte[] data, int len);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_trace_enable(IntPtr dev, ushort id);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_trace_disable(IntPtr dev, ushort id);

        [DllImport("libbulkusb.dll")]
        internal static extern bool testmode_trace_flush(IntPtr dev);
        #endregion Test Mode

        #region Trace Bluetooth
		/// <summary>
		/// The array pointer always addresses element 0; offset is a separate int, so applying it
		/// to the array is done on the native side.
		/// </summary>
		[DllImport("libbulkusb.dll")]
		internal static extern bool uart_write(IntPtr dev, byte[] data, int offset, int length);
		
		/// <summary>
		/// Same pointer and offset scheme as uart_write, with an int result and an int timeout.
		/// </summary>
		[DllImport("libbulkusb.dll")]
		internal static extern int uart_read(IntPtr dev, byte[] buffer, int offset, int length, int timeout);

        [DllImport("libbulkusb.dll")]
        internal static extern int uart_read_length(IntPtr dev, byte[] buffer, int offset, int length, int timeout);

        /// <summary>
        /// baudrate is passed as a 32-bit unsigned value.
        /// </summary>
        [DllImport("libbulkusb.dll")]
		internal static extern bool uart_set_baudrate(IntPtr dev, uint baudrate);

		[DllImport("libbulkusb.dll")]
		internal static extern bool uart_set_mode(IntPtr dev, byte mode);
        #endregion Trace Bluetooth

        #region ADF4159
        /// <summary>
        /// xflash_info is blittable and filled in place.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_get_info(IntPtr dev, ref xflash_info info);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool xflash_backup(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_erase_all(IntPtr dev);

        /// <summary>
        /// offset is unsigned while length and erase_delay are signed 32-bit ints.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_erase(IntPtr dev, uint offset, int length, int erase_delay);

        /// <summary>
        /// Besides the array pointer and length, two signed delay values are passed by value.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_load(IntPtr dev, uint offset, byte[] data, int length, int erase_delay, int write_delay);

        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_load_audio_partition(IntPtr dev, byte[] data, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_load_dsp_partition(IntPtr dev, byte[] data, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_write(IntPtr dev, uint offset, byte[] data, int length, bool update_progress, int write_delay);

        [DllImport("libbulkusb.dll")]
        internal static extern bool xflash_read(IntPtr dev, uint offset, byte[] buffer, int length, bool update_progress);

        /// <summary>
        /// Takes xflash_info, not dspflash_info; the two share one 20-byte layout, so either
        /// struct's bytes would line up.
        /// </summary>
        [DllImport("libbulkusb.dll")]
        internal static extern bool dspflash_get_info(IntPtr dev, ref xflash_info info);

        [DllImport("libbulkusb.dll", CharSet = CharSet.Ansi)]
        internal static extern bool dspflash_backup(IntPtr dev, string filename);

        [DllImport("libbulkusb.dll")]
        internal static extern bool dspflash_erase_all(IntPtr dev);

        [DllImport("libbulkusb.dll")]
        internal static extern bool dspflash_erase(IntPtr dev, uint offset, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool dspflash_load(IntPtr dev, uint offset, byte[] data, int length);

        [DllImport("libbulkusb.dll")]
        internal static extern bool dspflash_write(IntPtr dev, uint offset, byte[] data, int length, bool update_progress);

        [DllImport("libbulkusb.dll")]
        internal static extern bool dspflash_read(IntPtr dev, uint offset, byte[] buffer, int length, bool update_progress);

        /// <summary>
        /// Each SPI import passes a pinned array pointer with len as its only bound and returns an
        /// int that is handed back unchanged.
        /// </summary>
        [DllImport("libbulkusb.dll")]
		internal static extern int spi_write_adf4159_reg(IntPtr dev, byte[] buffer, int len);

        [DllImport("libbulkusb.dll")]
        internal static extern int spi_write_lmx2430_1_reg(IntPtr dev, byte[] buffer, int len);

        [DllImport("libbulkusb.dll")]
        internal static extern int spi_write_lmx2430_2_reg(IntPtr dev, byte[] buffer, int len);
        
        [DllImport("libbulkusb.dll")]
		internal static extern int spi_write_dac084s085_reg(IntPtr dev, byte[] buffer, int len);
		
		[DllImport("libbulkusb.dll")]
		internal static extern int spi_adc_read(IntPtr dev, byte[] buffer, int len);
		
		[DllImport("libbulkusb.dll")]
		internal static extern int spi_data_loopback(IntPtr dev, byte[] buffer, int len);
		
		[DllImport("libbulkusb.dll")]
		internal static extern int spi_data_write(IntPtr dev, byte[] buffer, int len);
		
		/// <summary>
		/// Same pointer, length and int-result form as the other SPI imports.
		/// </summary>
		[DllImport("libbulkusb.dll")]
		internal static extern int spi_start_scheduler_sweep(IntPtr dev, byte[] buffer, int len);
        #endregion
        #endregion
    }
}
