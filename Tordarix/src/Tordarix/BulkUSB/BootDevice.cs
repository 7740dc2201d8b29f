using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Threading;
using Tordarix.DetectorTools.Resources;
using Tordarix.BulkUSB.Location;
using Tordarix.BulkUSB.Data;

namespace Tordarix.BulkUSB
{
    /// <summary>
    /// This class defines all operations that we can perform in boot mode.  Nothing functional in main mode or POST mode
    /// will be included in this class.
    /// </summary>
    public class BootDevice : Device
    {
        #region Properties
        /// <summary>
        /// Class for handling all Bluetooth classic specific operations
        /// </summary>
        public BluetoothModule Bluetooth { get; private set; }

        /// <summary>
        /// Contains methods for operating in detection mode.
        /// </summary>
        public DevicePolling dp { get; private set; }

        /// <summary>
        /// GPS specific operations
        /// </summary>
        public GPSRunmode GPS { get; private set; }

        /// <summary>
        /// Returns the internal device pointer
        /// </summary>
        public IntPtr DevicePtr
        {
            get { return devPtr; }
        }
        #endregion

        #region Delegates and Events
        /// <summary>
        /// Holds the same DeviceUpdate delegate that the constructors pass to
        /// bulk_device_set_progress_callback, so the registered delegate stays referenced by this
        /// object for as long as the object lives rather than existing only as a temporary inside
        /// the constructor call.
        /// </summary>
        private readonly API.UpdateCallback deviceUpdate;
        /// <summary>
        /// Raised from DeviceUpdate only for progress reported on this device's handle; with no
        /// subscriber attached, progress reports are dropped. Handlers receive the operation as
        /// text, not as the API enum.
        /// </summary>
        public event DeviceUpdateCallback OnUpdate;
        /// <summary>
        /// Signature given to OnUpdate subscribers: the sending BootDevice, an operation name taken
        /// from opStrings or the fallback "Updating", and the current and total counts exactly as
        /// the progress source reported them.
        /// </summary>
        public delegate void DeviceUpdateCallback(BootDevice device, string operation, int value, int total);
        #endregion

        protected bool blOpen;

        #region Constructors
        /// <summary>
        /// Constructor for BootDevice.
        /// </summary>
        /// <param name="device">Pointer to the device being operated on.</param>
        /// <param name="info">Basic device information for this device.</param>
        public BootDevice(IntPtr device, BulkDeviceInfo info) : base(device, info)
        {
            // The Bluetooth and GPS helpers are built from the same handle that was passed to the
            // base constructor.
            Bluetooth = new BluetoothModule(device);
            dp = new DevicePolling(device);
            GPS = new GPSRunmode(device);
            // Bluetooth classic progress is routed through DeviceUpdate too, so its reports reach
            // OnUpdate with the same handle filter and operation naming as reports from this
            // class.
            Bluetooth.OnUpdate = DeviceUpdate;
            deviceUpdate = DeviceUpdate;
            // Registers DeviceUpdate as the progress callback for this device's handle, passing
            // the deviceUpdate field so that the registered delegate is the one this object keeps.
            API.bulk_device_set_progress_callback(devPtr, deviceUpdate);
            // opStrings is static, so every BootDevice shares one table; each construction
            // replaces it with a new dictionary holding the same seven entries. Any operation
            // missing from it is reported as "Updating".
            opStrings = new Dictionary<API.UpdateOperation, string>()
            {
                { API.UpdateOperation.Connecting, "Connecting" },
                { API.UpdateOperation.Downloading, "Downloading" },
                { API.UpdateOperation.Erasing, "Erasing" },
                { API.UpdateOperation.Initializing, "Initializing" },
                { API.UpdateOperation.Reading, "Reading" },
                { API.UpdateOperation.Uploading, "Uploading" },
                { API.UpdateOperation.Writing, "Writing" }
            };
        }

        /// <summary>
        /// Constructor for BootDevice.
        /// </summary>
        /// <param name="device">Device to operate on</param>
        public BootDevice(Device device) : base(device)
        {
            // Same setup as the handle-based constructor, but the helpers take their handle from
            // the existing Device's DevPtr. The progress callback is still registered on devPtr as
            // the base constructor left it.
            Bluetooth = new BluetoothModule(device.DevPtr);
            dp = new DevicePolling(device.DevPtr);
            GPS = new GPSRunmode(device.DevPtr);
            Bluetooth.OnUpdate = DeviceUpdate;
            deviceUpdate = DeviceUpdate;
            API.bulk_device_set_progress_callback(devPtr, deviceUpdate);
            opStrings = new Dictionary<API.UpdateOperation, string>()
            {
                { API.UpdateOperation.Connecting, "Connecting" },
                { API.UpdateOperation.Downloading, "Downloading" },
                { API.UpdateOperation.Erasing, "Erasing" },
                { API.UpdateOperation.Initializing, "Initializing" },
                { API.UpdateOperation.Reading, "Reading" },
                { API.UpdateOperation.Uploading, "Uploading" },
                { API.UpdateOperation.Writing, "Writing" }
            };
        }
        #endregion

        #region Device Interactions
        /// <summary>
        /// Central callback for operations - wraps the user specified OnUpdate event.
        /// </summary>
        /// <param name="dev">Device that the operation is running on.</param>
        /// <param name="op">The type of update to report.</param>
        /// <param name="value">Current value.</param>
        /// <param name="total">Total value for the operation.</param>
        void DeviceUpdate(IntPtr dev, API.UpdateOperation op, int value, int total)
        {
            // Reports carrying any handle other than devPtr are ignored, so a subscriber only sees
            // progress for this device even if the callback receives reports for others.
            if (OnUpdate != null && dev == devPtr)
            {
                // Example: a report with UpdateOperation.Erasing, value 3 and total 10 reaches
                // subscribers as (this, "Erasing", 3, 10). An operation value not in opStrings
                // arrives as "Updating" with the same counts.
                if (opStrings.ContainsKey(op))
                    OnUpdate(this, opStrings[op], value, total);
                else
                   OnUpdate(this, "Updating", value, total); 
            }
        }
        /// <summary>
        /// Static field assigned by each constructor and read by DeviceUpdate for every forwarded
        /// report.
        /// </summary>
        private static Dictionary<API.UpdateOperation, string> opStrings;
        #endregion

        #region Device Operations
        /// <summary>
        /// Returns the version of a software module
        /// </summary>
        /// <param name="module">Module to operate on</param>
        /// <returns>VersionInfo object containing the modules version</returns>
        public VersionInfo BootGetVersion(ModuleId module)
		{
		    // The return value of boot_get_version is not examined; the result is built from
		    // whatever the struct holds after the call.
		    API.version_info info = new API.version_info();

            // The module identifier is sent as a single byte, so only the low eight bits of the
            // ModuleId value reach the device.
            API.boot_get_version(devPtr, (byte)module, ref info);

            // Zero revision and build are both replaced by NOT_REPORTED, the value GetVersion puts
            // in those fields. If either is non-zero, both are kept as reported.
            if ((info.revision == 0u) && (info.build == 0u))
            {
                return new VersionInfo(info.major, info.minor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
            }
            else
            {
                // Example: major 2, minor 1, revision 0 and build 7 keeps all four numbers,
                // because the build is non-zero.
                return new VersionInfo(info.major, info.minor, info.revision, info.build);
            }
        }

        /// <summary>
        /// Returns an appropriate RamcodeModule to use to perform a certain operation on a requested device.
        /// </summary>
        /// <param name="module">Module to perform an operation on.</param>
        public RamcodeModule GetRamcodeId(ModuleId module)
        {
            // Pure lookup with no device access. It groups module identifiers by the RamcodeModule
            // that serves them, and any identifier not listed returns RamcodeModule.NONE, so a
            // ModuleId value must be added here to get any other result.
            switch (module)
            {
                // Boot, main, EEPROM, external-flash and database regions map to FLASH.
                // PASSTHROUGH is used only for ANTENNA, ANTENNA_BOOT, FPGA_FLASH and the four
                // RECEIVER identifiers.
                case ModuleId.BOOT:
                    return RamcodeModule.FLASH;
                case ModuleId.ANTENNA:
                    return RamcodeModule.PASSTHROUGH;
                case ModuleId.ANTENNA_BOOT:
                    return RamcodeModule.PASSTHROUGH;
                case ModuleId.AUDIO_FLASH:
                    return RamcodeModule.FLASH;
                case ModuleId.BLUETOOTH:
                    return RamcodeModule.BLUETOOTH;
                case ModuleId.DSP_FLASH:
                    return RamcodeModule.FLASH;
                case ModuleId.AUDIO_FLASH_PARTED:
                    return RamcodeModule.FLASH;
                case ModuleId.EEPROM:
                    return RamcodeModule.FLASH;
                case ModuleId.FPGA_FLASH:
                    return RamcodeModule.PASSTHROUGH;
                case ModuleId.GPS_FLASH:
                    return RamcodeModule.FLASH;
                case ModuleId.MAIN:
                    return RamcodeModule.FLASH;
                case ModuleId.MASTER_VERSION:
                    return RamcodeModule.FLASH;
                case ModuleId.RECEIVER:
                    return RamcodeModule.PASSTHROUGH;
                case ModuleId.RECEIVER_BOOT:
                    return RamcodeModule.PASSTHROUGH;
                case ModuleId.RECEIVER_M4PP:
                    return RamcodeModule.PASSTHROUGH;
                case ModuleId.RECEIVER_M4PP_BOOT:
                    return RamcodeModule.PASSTHROUGH;
                case ModuleId.XFLASH:
                    return RamcodeModule.FLASH;
                case ModuleId.GPS:
                    return RamcodeModule.GPS;
                case ModuleId.GPS_MT3333:
                    return RamcodeModule.GPS;
                case ModuleId.DATABASE:
                    return RamcodeModule.FLASH;
                case ModuleId.USER_DATABASE:
                    return RamcodeModule.FLASH;
                case ModuleId.TRACE_LOG:
                    return RamcodeModule.FLASH;
                case ModuleId.XMEGA_ANTENNA:
                    return RamcodeModule.PASSTHROUGH2;
                case ModuleId.XMEGA_ANTENNA_BOOT:
                    return RamcodeModule.PASSTHROUGH2;
                case ModuleId.XMEGA_ANTENNA_EEPROM:
                    return RamcodeModule.PASSTHROUGH2;
                case ModuleId.FIRMWARE_UPDATE:
                    return RamcodeModule.FLASH;
                case ModuleId.DATABASE_2:
                    return RamcodeModule.FLASH;
                case ModuleId.LASER_SHIFTER:
                case ModuleId.LASER_SHIFTER_V2:
                case ModuleId.LASER_SHIFTER_6_PORT:
                    return RamcodeModule.PASSTHROUGH_LASER_SHIFTER;
                case ModuleId.LASER_SHIFTER_BOOT:
                    return RamcodeModule.PASSTHROUGH_LASER_SHIFTER;
                case ModuleId.WIRELESS_LASER_JAMMER_ITC:
                    return RamcodeModule.PASSTHROUGH_WIRELESS_JAMMER_CORD;
                case ModuleId.WIRELESS_LASER_JAMMER_BOOT_ITC:
                    return RamcodeModule.PASSTHROUGH_WIRELESS_JAMMER_CORD;
                case ModuleId.WIFI:
                case ModuleId.WIFI_BOOT:
                case ModuleId.WIFI_XFLASH:
                case ModuleId.WIFI_FULL:
                    return RamcodeModule.PASSTHROUGH_WIFI;
                // Front and rear antenna families are chosen by position rather than by chip. Each
                // FRONT identifier listed here, including its FPGA and DSP flash, goes to
                // PASSTHROUGH_ANTENNA_FRONT, and each REAR one goes to PASSTHROUGH_ANTENNA_REAR.
                case ModuleId.ANTENNA_FRONT_M3:
                case ModuleId.ANTENNA_FRONT_BOOT_M3:
                case ModuleId.XMEGA_ANTENNA_FRONT:
                case ModuleId.XMEGA_ANTENNA_BOOT_FRONT:
                case ModuleId.XMEGA_ANTENNA_EEPROM_FRONT:
                case ModuleId.ANTENNA_FRONT_M7:
                case ModuleId.ANTENNA_FRONT_BOOT_M7:
                case ModuleId.FPGA_FLASH_FRONT:
                case ModuleId.ANTENNA_FRONT_M4_PLUS:
                case ModuleId.ANTENNA_FRONT_BOOT_M4_PLUS:
                case ModuleId.ANTENNA_FRONT_M14:
                case ModuleId.ANTENNA_FRONT_BOOT_M14:
                case ModuleId.DSP_FLASH_FRONT:
                    return RamcodeModule.PASSTHROUGH_ANTENNA_FRONT;
                case ModuleId.ANTENNA_REAR_M3:
                case ModuleId.ANTENNA_REAR_BOOT_M3:
                case ModuleId.XMEGA_ANTENNA_REAR:
                case ModuleId.XMEGA_ANTENNA_BOOT_REAR:
                case ModuleId.XMEGA_ANTENNA_EEPROM_REAR:
                case ModuleId.ANTENNA_REAR_M7:
                case ModuleId.ANTENNA_REAR_BOOT_M7:
                case ModuleId.FPGA_FLASH_REAR:
                case ModuleId.ANTENNA_REAR_M4_PLUS:
                case ModuleId.ANTENNA_REAR_BOOT_M4_PLUS:
                case ModuleId.ANTENNA_REAR_M14:
                case ModuleId.ANTENNA_REAR_BOOT_M14:
                case ModuleId.DSP_FLASH_REAR:
                    return RamcodeModule.PASSTHROUGH_ANTENNA_REAR;
                case ModuleId.BLUETOOTH_LE:
                case ModuleId.BLUETOOTH_LE_FULL:
                    return RamcodeModule.BLUETOOTH_LE;
                // Expansion slots 1, 3 and 4 each route all eight of their display, LED display,
                // control and arrow identifiers, application and boot, to one passthrough per
                // slot. Slot 2 has a single identifier.
                case ModuleId.EXPANSION_1_DISPLAY:
                case ModuleId.EXPANSION_1_DISPLAY_BOOT:
                case ModuleId.EXPANSION_1_LED_DISPLAY:
                case ModuleId.EXPANSION_1_LED_DISPLAY_BOOT:
                case ModuleId.EXPANSION_1_CONTROL:
                case ModuleId.EXPANSION_1_CONTROL_BOOT:
                case ModuleId.EXPANSION_1_ARROW:
                case ModuleId.EXPANSION_1_ARROW_BOOT:
                    return RamcodeModule.PASSTHROUGH_EXPANSION_1;
                case ModuleId.EXPANSION_2:
                    return RamcodeModule.PASSTHROUGH_EXPANSION_2;
                case ModuleId.EXPANSION_3_DISPLAY:
                case ModuleId.EXPANSION_3_DISPLAY_BOOT:
                case ModuleId.EXPANSION_3_LED_DISPLAY:
                case ModuleId.EXPANSION_3_LED_DISPLAY_BOOT:
                case ModuleId.EXPANSION_3_CONTROL:
                case ModuleId.EXPANSION_3_CONTROL_BOOT:
                case ModuleId.EXPANSION_3_ARROW:
                case ModuleId.EXPANSION_3_ARROW_BOOT:
                    return RamcodeModule.PASSTHROUGH_EXPANSION_3;
                case ModuleId.EXPANSION_4_DISPLAY:
                case ModuleId.EXPANSION_4_DISPLAY_BOOT:
                case ModuleId.EXPANSION_4_LED_DISPLAY:
                case ModuleId.EXPANSION_4_LED_DISPLAY_BOOT:
                case ModuleId.EXPANSION_4_CONTROL:
                case ModuleId.EXPANSION_4_CONTROL_BOOT:
                case ModuleId.EXPANSION_4_ARROW:
                case ModuleId.EXPANSION_4_ARROW_BOOT:
                    return RamcodeModule.PASSTHROUGH_EXPANSION_4;
                case ModuleId.MAIN_POLL_ALL_DEVICES:
                    return RamcodeModule.POLL_ALL_DEVICES;
                default:
                    return RamcodeModule.NONE;
            }
        }

        /// <summary>
        /// Backs up a module on a device to a specified file.
        /// </summary>
        /// <param name="module">Module to perform an operation on.</param>
        /// <param name="filename">Filename of the file to perform an operation on.</param>
		public bool Backup(ModuleId module, string filename)
		{
            #region Internal Flash
            // Chooses the backup routine by memory type, passes filename through unchanged and
            // returns that routine's boolean result directly. Identifiers not listed, such as
            // BOOT, return false without touching the device.
            switch (module)
            {
                case ModuleId.MAIN:
                case ModuleId.ANTENNA:
                case ModuleId.XMEGA_ANTENNA:
                case ModuleId.WIFI:
                case ModuleId.WIRELESS_LASER_JAMMER_ITC:
                case ModuleId.EXPANSION_2:
                case ModuleId.RECEIVER_M4PP:
                case ModuleId.WIFI_FULL:
                case ModuleId.EXPANSION_1_DISPLAY:
                case ModuleId.EXPANSION_1_LED_DISPLAY:
                case ModuleId.EXPANSION_1_CONTROL:
                case ModuleId.EXPANSION_1_ARROW:
                case ModuleId.EXPANSION_3_DISPLAY:
                case ModuleId.EXPANSION_3_LED_DISPLAY:
                case ModuleId.EXPANSION_3_CONTROL:
                case ModuleId.EXPANSION_3_ARROW:
                case ModuleId.EXPANSION_4_DISPLAY:
                case ModuleId.EXPANSION_4_LED_DISPLAY:
                case ModuleId.EXPANSION_4_CONTROL:
                case ModuleId.EXPANSION_4_ARROW:
                case ModuleId.ANTENNA_FRONT_M3:
                case ModuleId.ANTENNA_FRONT_M7:
                case ModuleId.ANTENNA_FRONT_M4_PLUS:
                case ModuleId.ANTENNA_FRONT_M14:
                case ModuleId.ANTENNA_REAR_M3:
                case ModuleId.ANTENNA_REAR_M7:
                case ModuleId.ANTENNA_REAR_M4_PLUS:
                case ModuleId.ANTENNA_REAR_M14:
                case ModuleId.LASER_SHIFTER:
                case ModuleId.LASER_SHIFTER_V2:
                case ModuleId.LASER_SHIFTER_6_PORT:
                    // The module value only selects the call. flash_backup receives nothing but
                    // the handle and filename, so every identifier in this group sends the same
                    // request.
                    return API.flash_backup(devPtr, filename);
                case ModuleId.XMEGA_ANTENNA_FRONT:
                case ModuleId.XMEGA_ANTENNA_REAR:
                    // XMEGA front and rear modules get a test-mode step first: the single byte
                    // BOOT_ENTER_TESTMODE is written, and the backup runs only if the write
                    // succeeds and an ack arrives within the 1000 timeout, followed by a 100 ms
                    // pause. The && short-circuits, so no ack is awaited after a failed write.
                    if (API.bulk_device_write(devPtr, new byte[] { BOOT_ENTER_TESTMODE }, 1)
                        && API.bulk_device_get_ack(devPtr, 1000))
                    {
                        Thread.Sleep(100);
                        return API.flash_backup(devPtr, filename);
                    }
                    // A failed write or a missing ack returns false without attempting the backup.
                    return false;
                #endregion

                #region External Flash
                // External-flash regions share xflash_backup whether they are front, rear or WiFi.
                // Only DSP_FLASH uses the dspflash routine; DSP_FLASH_FRONT and DSP_FLASH_REAR go
                // through xflash here.
                case ModuleId.AUDIO_FLASH:
                case ModuleId.FPGA_FLASH:
                case ModuleId.XFLASH:
                case ModuleId.WIFI_XFLASH:
                case ModuleId.FPGA_FLASH_FRONT:
                case ModuleId.DSP_FLASH_FRONT:
                case ModuleId.FPGA_FLASH_REAR:
                case ModuleId.DSP_FLASH_REAR:
                    return API.xflash_backup(devPtr, filename);
                case ModuleId.DSP_FLASH:
                    return API.dspflash_backup(devPtr, filename);
                #endregion

                #region EEPROM
                // XMEGA_ANTENNA_EEPROM is backed up through the same eeprom_backup call as the
                // main EEPROM.
                case ModuleId.EEPROM:
                case ModuleId.XMEGA_ANTENNA_EEPROM:
                    return API.eeprom_backup(devPtr, filename);
                #endregion

                #region Databases
                // Each pflash section has its own backup routine. GPS calls gps_backup directly,
                // without the open and close steps that the private GPS helpers further down
                // perform.
                case ModuleId.GPS:
                    return API.gps_backup(devPtr, filename);
                case ModuleId.GPS_FLASH:
                    return API.pflash_backup(devPtr, filename);
                case ModuleId.DATABASE:
                    return API.pflash_backup_database(devPtr, filename);
                case ModuleId.DATABASE_2:
                    return API.pflash_backup_database_2(devPtr, filename);
                case ModuleId.USER_DATABASE:
                    return API.pflash_backup_user(devPtr, filename);
                case ModuleId.TRACE_LOG:
                    return API.pflash_backup_log(devPtr, filename);
                case ModuleId.FIRMWARE_UPDATE:
                    return API.pflash_backup_firmware_update(devPtr, filename);
                #endregion

                #region Specialty
                // A fresh BTLEModule is built for each call and given DeviceUpdate as its progress
                // callback, so its progress reaches OnUpdate through the same handle filter. Both
                // LE identifiers are backed up the same way.
                case ModuleId.BLUETOOTH_LE:
                case ModuleId.BLUETOOTH_LE_FULL:
                    BTLEModule bl = new BTLEModule(devPtr)
                    {
                        OnUpdate = new API.UpdateCallback(DeviceUpdate)
                    };
                    return bl.Backup(filename);
                #endregion

                default:
                    return false;
            }
        }

        /// <summary>
        /// Clears a specified module on a device.
        /// </summary>
        /// <param name="module">Module to operate on.</param>
		public bool Erase(ModuleId module)
		{
            #region Internal Flash
            // Groups modules much as Backup does and returns the erase routine's result.
            // Identifiers that are not listed return false without any device access.
            switch (module)
            {
                case ModuleId.MAIN:
                case ModuleId.ANTENNA:
                case ModuleId.RECEIVER:
                case ModuleId.XMEGA_ANTENNA:
                case ModuleId.WIFI:
                case ModuleId.WIRELESS_LASER_JAMMER_ITC:
                case ModuleId.EXPANSION_2:
                case ModuleId.RECEIVER_M4PP:
                case ModuleId.WIFI_FULL:
                case ModuleId.EXPANSION_1_DISPLAY:
                case ModuleId.EXPANSION_1_LED_DISPLAY:
                case ModuleId.EXPANSION_1_CONTROL:
                case ModuleId.EXPANSION_1_ARROW:
                case ModuleId.EXPANSION_3_DISPLAY:
                case ModuleId.EXPANSION_3_LED_DISPLAY:
                case ModuleId.EXPANSION_3_CONTROL:
                case ModuleId.EXPANSION_3_ARROW:
                case ModuleId.EXPANSION_4_DISPLAY:
                case ModuleId.EXPANSION_4_LED_DISPLAY:
                case ModuleId.EXPANSION_4_CONTROL:
                case ModuleId.EXPANSION_4_ARROW:
                case ModuleId.ANTENNA_FRONT_M3:
                case ModuleId.ANTENNA_FRONT_M7:
                case ModuleId.ANTENNA_FRONT_M4_PLUS:
                case ModuleId.ANTENNA_FRONT_M14:
                case ModuleId.ANTENNA_REAR_M3:
                case ModuleId.ANTENNA_REAR_M7:
                case ModuleId.ANTENNA_REAR_M4_PLUS:
                case ModuleId.ANTENNA_REAR_M14:
                case ModuleId.LASER_SHIFTER:
                case ModuleId.LASER_SHIFTER_V2:
                case ModuleId.LASER_SHIFTER_6_PORT:
                    return API.flash_erase(devPtr);
                // Uses the same test-mode entry as Backup: the command byte, an ack within 1000,
                // then a 100 ms pause before erasing. A failure at either step returns false.
                case ModuleId.XMEGA_ANTENNA_FRONT:
                case ModuleId.XMEGA_ANTENNA_REAR:
                    if (API.bulk_device_write(devPtr, new byte[] { BOOT_ENTER_TESTMODE }, 1)
                        && API.bulk_device_get_ack(devPtr, 1000))
                    {
                        Thread.Sleep(100);
                        return API.flash_erase(devPtr);
                    }
                    return false;
                #endregion

                #region External Flash
                case ModuleId.AUDIO_FLASH:
                case ModuleId.FPGA_FLASH:
                case ModuleId.XFLASH:
                case ModuleId.WIFI_XFLASH:
                case ModuleId.FPGA_FLASH_FRONT:
                case ModuleId.DSP_FLASH_FRONT:
                case ModuleId.FPGA_FLASH_REAR:
                case ModuleId.DSP_FLASH_REAR:
                    // Erases the whole external flash, not a range, for every identifier in this
                    // group, including the front and rear DSP flash.
                    return API.xflash_erase_all(devPtr);
                case ModuleId.DSP_FLASH:
                    return API.dspflash_erase_all(devPtr);
                #endregion

                #region EEPROM
                case ModuleId.EEPROM:
                    return API.eeprom_erase(devPtr);
                #endregion

                #region Databases
                // The GPS erase opens and closes the module itself and throws if opening or
                // erasing fails. Unlike the other cases here, it does not report every failure as
                // false.
                case ModuleId.GPS:
                    return EraseGPSModule();
                case ModuleId.GPS_FLASH:
                    return API.pflash_erase_all(devPtr);
                case ModuleId.DATABASE:
                    return API.pflash_erase_database(devPtr);
                case ModuleId.DATABASE_2:
                    return API.pflash_erase_database_2(devPtr);
                case ModuleId.USER_DATABASE:
                    // The user database erase passes true as an extra flag; no other erase call
                    // here takes one.
                    return API.pflash_erase_user(devPtr, true);
                case ModuleId.TRACE_LOG:
                    return API.pflash_erase_log(devPtr);
                case ModuleId.FIRMWARE_UPDATE:
                    return API.pflash_erase_firmware_update(devPtr);
                #endregion

                #region Specialty
                case ModuleId.BLUETOOTH_LE:
                case ModuleId.BLUETOOTH_LE_FULL:
                    BTLEModule bl = new BTLEModule(devPtr)
                    {
                        OnUpdate = new API.UpdateCallback(DeviceUpdate)
                    };
                    // The BLE bank erase runs at 57600, the same value that Load and Read pass to
                    // BTLEModule.
                    return bl.BankErase(57600);
                #endregion

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the current version of a installed module
        /// </summary>
        /// <param name="module">Module to operate on</param>
		public VersionInfo GetVersion(ModuleId module)
		{
		    // version stays null when no case assigns it. The XMEGA front and rear boot case
		    // leaves it null if test mode cannot be entered, so callers can receive null.
		    VersionInfo version = null;
		    // rmajor and rminor start at zero. Any pointer branch that reads a pointer outside its
		    // accepted range, other than 0xFFFFFFFF, therefore reports version 0.0.
		    uint rmajor = 0, rminor = 0;

            // rev is large enough for an 8-byte major and minor pair. The 4-byte reads use only
            // its first half, and every case reuses it.
            byte[] rev = new byte[8];
            API.flash_info info = new API.flash_info();

            // Every version query waits 100 ms before touching the device, whichever module is
            // asked for.
            Thread.Sleep(100);

            switch(module)
		    {
                #region Bluetooth
                // Bluetooth classic
                case ModuleId.BLUETOOTH:
                    version = this.Bluetooth.GetVersion();
                    break;
                // Bluetooth LE
                case ModuleId.BLUETOOTH_LE:
                case ModuleId.BLUETOOTH_LE_FULL:
                    // Unlike the BTLE paths in Backup, Erase and Load, this instance gets no
                    // progress callback.
                    BTLEModule b = new BTLEModule(devPtr);
                    
                    version = b.GetVersion();
                    break;
                #endregion

                #region Old Bootloader Version
                case ModuleId.ANTENNA_BOOT:
                case ModuleId.WIRELESS_LASER_JAMMER_BOOT_ITC:
                case ModuleId.EXPANSION_2:
                case ModuleId.EXPANSION_1_DISPLAY_BOOT:
                case ModuleId.EXPANSION_1_LED_DISPLAY_BOOT:
                case ModuleId.EXPANSION_1_CONTROL_BOOT:
                case ModuleId.EXPANSION_1_ARROW_BOOT:
                case ModuleId.EXPANSION_3_DISPLAY_BOOT:
                case ModuleId.EXPANSION_3_LED_DISPLAY_BOOT:
                case ModuleId.EXPANSION_3_CONTROL_BOOT:
                case ModuleId.EXPANSION_3_ARROW_BOOT:
                case ModuleId.EXPANSION_4_DISPLAY_BOOT:
                case ModuleId.EXPANSION_4_LED_DISPLAY_BOOT:
                case ModuleId.EXPANSION_4_CONTROL_BOOT:
                case ModuleId.EXPANSION_4_ARROW_BOOT:
                case ModuleId.ANTENNA_FRONT_BOOT_M3:
                case ModuleId.ANTENNA_FRONT_BOOT_M7:
                case ModuleId.ANTENNA_REAR_BOOT_M3:
                case ModuleId.ANTENNA_REAR_BOOT_M7:
                    // Old bootloaders are read as two 16-bit little-endian words at
                    // BOOTLOADER_VERSION. The result of boot_read is not checked, so a failed read
                    // converts whatever rev holds, which starts as zeros.
                    API.boot_read(devPtr, BOOTLOADER_VERSION, rev, 4);
                    rmajor = BitConverter.ToUInt16(rev, 0);
                    // A major above 0xFF is taken from its high byte. Bytes 00 02 read as 0x0200 =
                    // 512, which is above 0xFF and becomes 2 after the shift; bytes 02 00 read as
                    // 2 and are kept.
                    if (rmajor > 0xFF) rmajor = rmajor >> 8;
                    // The minor is not corrected the same way, so bytes 00 01 at offset 2 give
                    // minor 256.
                    rminor = BitConverter.ToUInt16(rev, 2);
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion

                #region Wireless Shifter
                // Wireless Shifter
                case ModuleId.LASER_SHIFTER_BOOT:
                    // Same two-word layout and major correction as the old-bootloader case, read
                    // from the laser shifter's boot version address instead.
                    API.boot_read(devPtr, LASER_SHIFTER_BOOT_VERSION, rev, 4);
                    rmajor = BitConverter.ToUInt16(rev, 0);
                    if (rmajor > 0xFF) rmajor = rmajor >> 8;
                    rminor = BitConverter.ToUInt16(rev, 2);
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion

                #region Wifi
                // Wifi Boot
                case ModuleId.WIFI_BOOT:
                    // WiFi boot uses the same two-word layout and high-byte correction, read at
                    // WIFI_BOOT_VERSION.
                    API.boot_read(devPtr, WIFI_BOOT_VERSION, rev, 4);
                    rmajor = BitConverter.ToUInt16(rev, 0);
                    if (rmajor > 0xFF) rmajor = rmajor >> 8;
                    rminor = BitConverter.ToUInt16(rev, 2);
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region Internal Flash Version
                case ModuleId.LASER_SHIFTER:
                case ModuleId.LASER_SHIFTER_V2:
                case ModuleId.LASER_SHIFTER_6_PORT:
                    // rbase is declared inside this section. All sections of a switch share one
                    // scope, so the later WiFi, antenna and XMEGA sections assign and reuse it.
                    uint rbase;
                    // Two-step read: the word at flash1's start plus ANT_VERSION_OFFSET is a
                    // pointer, and the version pair is read from the address it points to. A
                    // failed flash_get_info sets both numbers to 0xFFFFFFFF.
                    if (API.flash_get_info(devPtr, ref info))
                    {
                        API.flash_read(devPtr, info.flash1_start_address + ANT_VERSION_OFFSET, rev, 4, false);
                        rbase = BitConverter.ToUInt32(rev, 0);
                        // The pointer is followed only from 0x08004000 up to, but not including,
                        // 0x08100000. An erased word of 0xFFFFFFFF sets both numbers to
                        // 0xFFFFFFFF, and any other out-of-range value leaves them at 0.
                        if (rbase >= 0x08004000 && rbase < 0x08100000)
                        {
                            API.flash_read(devPtr, rbase, rev, 8, false);
                            // The casts keep only the low 16 bits of each 32-bit word: a word of
                            // 0x00010003 gives 3.
                            rmajor = (UInt16)BitConverter.ToUInt32(rev, 0);
                            rminor = (UInt16)BitConverter.ToUInt32(rev, 4);
                        }
                        // Would create weird loop conditions since it isn't a valid pointer
                        else if (rbase == 0xFFFFFFFF)
                        {
                            rmajor = 0xFFFFFFFF;
                            rminor = 0xFFFFFFFF;
                        }

                    }
                    else
                    {
                        rmajor = 0xFFFFFFFF;
                        rminor = 0xFFFFFFFF;
                    }
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region Wifi
                // Wireless Dongle
                case ModuleId.WIFI:
                // WiFi follows the same pointer scheme, but the pointer sits at
                // WIFI_VERSION_OFFSET and must lie from WIFI_VERSION up to, but not including,
                // 0x08800000.
                case ModuleId.WIFI_FULL:
                    if (API.flash_get_info(devPtr, ref info))
                    {
                        API.flash_read(devPtr, info.flash1_start_address + WIFI_VERSION_OFFSET, rev, 4, false);
                        rbase = BitConverter.ToUInt32(rev, 0);
                        if (rbase >= WIFI_VERSION && rbase < 0x08800000)
                        {
                            API.flash_read(devPtr, rbase, rev, 8, false);
                            rmajor = (UInt16)BitConverter.ToUInt32(rev, 0);
                            rminor = (UInt16)BitConverter.ToUInt32(rev, 4);
                        }
                        // Would create weird loop conditions since it isn't a valid pointer
                        else if (rbase == 0xFFFFFFFF)
                        {
                            rmajor = 0xFFFFFFFF;
                            rminor = 0xFFFFFFFF;
                        }
                    }
                    else
                    {
                        rmajor = 0xFFFFFFFF;
                        rminor = 0xFFFFFFFF;
                    }
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region ANT Version
                // ANT Module
                case ModuleId.ANTENNA:
                case ModuleId.WIRELESS_LASER_JAMMER_ITC:
                case ModuleId.EXPANSION_1_DISPLAY:
                case ModuleId.EXPANSION_1_LED_DISPLAY:
                case ModuleId.EXPANSION_1_CONTROL:
                case ModuleId.EXPANSION_1_ARROW:
                case ModuleId.EXPANSION_3_DISPLAY:
                case ModuleId.EXPANSION_3_LED_DISPLAY:
                case ModuleId.EXPANSION_3_CONTROL:
                case ModuleId.EXPANSION_3_ARROW:
                case ModuleId.EXPANSION_4_DISPLAY:
                case ModuleId.EXPANSION_4_LED_DISPLAY:
                case ModuleId.EXPANSION_4_CONTROL:
                case ModuleId.EXPANSION_4_ARROW:
                case ModuleId.ANTENNA_FRONT_M3:
                case ModuleId.ANTENNA_FRONT_M7:
                case ModuleId.ANTENNA_REAR_M3:
                case ModuleId.ANTENNA_REAR_M7:
                    // Antenna and expansion application versions use ANT_VERSION_OFFSET, with the
                    // pointer accepted only below 0x100000. A uint has no negative values, so any
                    // pointer under that bound is followed, including 0.
                    if (API.flash_get_info(devPtr, ref info))
                    {
                        API.flash_read(devPtr, info.flash1_start_address + ANT_VERSION_OFFSET, rev, 4, false);
                        rbase = BitConverter.ToUInt32(rev, 0);
                        if (rbase < 0x100000)
                        {
                            API.flash_read(devPtr, rbase, rev, 8, false);
                            rmajor = (UInt16)BitConverter.ToUInt32(rev, 0);
                            rminor = (UInt16)BitConverter.ToUInt32(rev, 4);
                        }
                        // Would create weird loop conditions since it isn't a valid pointer
                        else if (rbase == 0xFFFFFFFF)
                        {
                            rmajor = 0xFFFFFFFF;
                            rminor = 0xFFFFFFFF;
                        }
                    }
                    else
                    {
                        rmajor = 0xFFFFFFFF;
                        rminor = 0xFFFFFFFF;
                    }
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region XMEGA Antenna Module Version
                // XMEGA ANT Module
                case ModuleId.XMEGA_ANTENNA:
                    // The plain XMEGA antenna uses its own flash_info variable and
                    // XMEGA_VERSION_OFFSET, with pointers accepted below 0x10000.
                    API.flash_info older_info = new API.flash_info();
                    if (API.flash_get_info(devPtr, ref older_info))
                    {
                        API.flash_read(devPtr, older_info.flash1_start_address + XMEGA_VERSION_OFFSET, rev, 4, false);
                        rbase = BitConverter.ToUInt32(rev, 0);
                        if (rbase < 0x00010000)
                        {
                            API.flash_read(devPtr, rbase, rev, 8, false);
                            // Unlike the other pointer cases, these words are not cast to 16 bits,
                            // so the full 32-bit values become the major and minor.
                            rmajor = BitConverter.ToUInt32(rev, 0);
                            rminor = BitConverter.ToUInt32(rev, 4);
                        }
                        // Would create weird loop conditions since it isn't a valid pointer
                        else if (rbase == 0xFFFFFFFF)
                        {
                            rmajor = 0xFFFFFFFF;
                            rminor = 0xFFFFFFFF;
                        }
                    }
                    else
                    {
                        rmajor = 0xFFFFFFFF;
                        rminor = 0xFFFFFFFF;
                    }
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region XMEGA Bootloader Version
                // XMEGA ANT Boot
                case ModuleId.XMEGA_ANTENNA_BOOT:
                    // Same two-word boot layout and high-byte major correction, read at
                    // XMEGA_BOOT_VERSION.
                    API.boot_read(devPtr, XMEGA_BOOT_VERSION, rev, 4);
                    rmajor = BitConverter.ToUInt16(rev, 0);
                    if (rmajor > 0xFF) rmajor = rmajor >> 8;
                    rminor = BitConverter.ToUInt16(rev, 2);
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region External Flash Version
                // FPGA Flash
                case ModuleId.FPGA_FLASH:
                case ModuleId.FPGA_FLASH_FRONT:
                case ModuleId.FPGA_FLASH_REAR:
                    // The FPGA version is read directly at 0x180000 in external flash, with no
                    // pointer step.
                    API.xflash_read(devPtr, 0x180000, rev, 4, false);
                    // FPGA versions are big-endian: bytes 01 02 03 04 give major 0x0102 = 258 and
                    // minor 0x0304 = 772.
                    rmajor = (UInt16)(rev[0] << 8 | rev[1]);
                    rminor = (UInt16)(rev[2] << 8 | rev[3]);
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                case ModuleId.WIFI_XFLASH:
                    // WiFi external flash keeps two little-endian 32-bit words at 0xFF0, and they
                    // are used without truncation.
                    API.xflash_read(devPtr, 0xFF0, rev, 8, false);
                    rmajor = BitConverter.ToUInt32(rev, 0);
                    rminor = BitConverter.ToUInt32(rev, 4);
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region External Bootloader Version
                // PA60 Boot
                case ModuleId.RECEIVER_M4PP_BOOT:
                    // Both M4PP identifiers are answered by BootGetVersion using a different
                    // module identifier: the boot query asks for ANTENNA_BOOT and the application
                    // query asks for ANTENNA.
                    version = BootGetVersion(ModuleId.ANTENNA_BOOT);
                    break;
                // PA60
				case ModuleId.RECEIVER_M4PP:
                    version = BootGetVersion(ModuleId.ANTENNA);
                    break;
                // PA60
                case ModuleId.RECEIVER:
                case ModuleId.ANTENNA_FRONT_M4_PLUS:
                case ModuleId.ANTENNA_REAR_M4_PLUS:
                    // Read directly from PA60_VERSION in big-endian byte order. Unlike the boot
                    // case below, the read result is not checked, and the numbers come from rev's
                    // contents after the call.
                    API.flash_read(devPtr, PA60_VERSION, rev, 4, false);
                    rmajor = (UInt16)(rev[0] << 8 | rev[1]);
                    rminor = (UInt16)(rev[2] << 8 | rev[3]);
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                // PA60 Boot
                case ModuleId.RECEIVER_BOOT:
                case ModuleId.ANTENNA_FRONT_BOOT_M4_PLUS:
                case ModuleId.ANTENNA_REAR_BOOT_M4_PLUS:

                    // Only a successful read replaces the initial zeros, so a failed boot read
                    // reports 0.0.
                    if (API.flash_read(devPtr, PA60_BOOT_VERSION, rev, 4, false))
                    {
                        rmajor = (UInt16)(rev[0] << 8 | rev[1]);
                        rminor = (UInt16)(rev[2] << 8 | rev[3]);
                    }

                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region Database
                // GPS Receiver
                case ModuleId.GPS:
                case ModuleId.GPS_MT3333:
                    // GPS versions come from the GPSRunmode helper that was built with this
                    // device's handle.
                    version = this.GPS.GetVersion();
                    break;
                #endregion
                
                #region XMEGA Antenna Version
                // XMEGA Antenna Portable
                case ModuleId.XMEGA_ANTENNA_FRONT:
                case ModuleId.XMEGA_ANTENNA_REAR:
                    // info is reset before reuse, and test mode is entered as in Backup. If the
                    // command, the ack or flash_get_info fails, both numbers become 0xFFFFFFFF;
                    // otherwise the plain XMEGA pointer scheme applies, but with 16-bit
                    // truncation.
                    info = new API.flash_info();
                    if (API.bulk_device_write(devPtr, new byte[] { BOOT_ENTER_TESTMODE }, 1)
                        && API.bulk_device_get_ack(devPtr, 1000))
                    {
                        Thread.Sleep(100);
                        if (API.flash_get_info(devPtr, ref info))
                        {
                            API.flash_read(devPtr, info.flash1_start_address + XMEGA_VERSION_OFFSET, rev, 4, false);
                            rbase = BitConverter.ToUInt32(rev, 0);
                            if (rbase < 0x00010000)
                            {
                                API.flash_read(devPtr, rbase, rev, 8, false);
                                rmajor = (UInt16)BitConverter.ToUInt32(rev, 0);
                                rminor = (UInt16)BitConverter.ToUInt32(rev, 4);
                            }
                            // Would create weird loop conditions since it isn't a valid pointer
                            else if (rbase == 0xFFFFFFFF)
                            {
                                rmajor = 0xFFFFFFFF;
                                rminor = 0xFFFFFFFF;
                            }
                        }
                        else
                        {
                            rmajor = 0xFFFFFFFF;
                            rminor = 0xFFFFFFFF;
                        }
                    }
                    else
                    {
                        rmajor = 0xFFFFFFFF;
                        rminor = 0xFFFFFFFF;
                    }
                    version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion
                
                #region XMEGA Antenna Bootloader Version
                // XMEGA Antenna Portable Boot
                case ModuleId.XMEGA_ANTENNA_BOOT_FRONT:
                case ModuleId.XMEGA_ANTENNA_BOOT_REAR:
                    // Boot version for the XMEGA front and rear modules: once test mode is
                    // acknowledged, it reads the same boot address as the plain XMEGA boot case.
                    if (API.bulk_device_write(devPtr, new byte[] { BOOT_ENTER_TESTMODE }, 1)
                        && API.bulk_device_get_ack(devPtr, 1000))
                    {
                        Thread.Sleep(100);
                        API.boot_read(devPtr, XMEGA_BOOT_VERSION, rev, 4);
                        rmajor = BitConverter.ToUInt16(rev, 0);
                        if (rmajor > 0xFF) rmajor = rmajor >> 8;
                        rminor = BitConverter.ToUInt16(rev, 2);
                        version = new VersionInfo(rmajor, rminor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    }
                    // If test mode fails nothing is assigned, so this case returns null rather
                    // than a 0xFFFFFFFF marker.
                    break;
                #endregion
                
                #region DSP Flash Version
                case ModuleId.AUDIO_FLASH:
                case ModuleId.DSP_FLASH:
                    // Revision and build from the device are discarded and replaced with
                    // NOT_REPORTED.
                    version = BootGetVersion(module);

                    version = new VersionInfo(version.Major, version.Minor, VersionInfo.NOT_REPORTED, VersionInfo.NOT_REPORTED);
                    break;
                #endregion

                default:
                    // All other identifiers, including MAIN and BOOT, are queried directly through
                    // boot_get_version.
                    version = BootGetVersion(module);
                    break;
            }
		    return version;
		}

        /// <summary>
        /// Only Major and Minor reach the EEPROM; revision and build are not sent. A null info
        /// throws NullReferenceException.
        /// </summary>
        public bool SetMasterVersion(VersionInfo info)
        {
            return API.eeprom_set_master_version(devPtr, info.Major, info.Minor);
        }

        /// <summary>
        /// The serial string is passed unchanged to flash_set_serial_number, and its result is
        /// returned.
        /// </summary>
        public bool SetSerialNumber(string serial)
        {
            return API.flash_set_serial_number(devPtr, serial);
        }

        /// <summary>
        /// Loads firmware onto a module on a device, based on the way that module needs to be loaded.
        /// </summary>
        /// <param name="module">Module to operate on.</param>
		/// <param name="args">Variable argument list varies depending on the way the module needs to load.  See:
		/// Internal Flash modules -> 1 parameter (byte[] filedata)
		/// External Flash modules -> 1 parameter for appropriate module (byte[] filedata)
		/// EEPROM -> 1 parameter (byte[] filedata)
		/// Databases -> 1 parameter (byte[] filedata)
		/// Bluetooth -> 2 parameters (byte[] filedata, string addr)
		/// </param>
		public bool Load(ModuleId module, params object[] args)
		{
		    #region Internal Flash
		    // args is unpacked by position with direct casts, so a wrong type throws
		    // InvalidCastException and a missing entry throws IndexOutOfRangeException.
		    // Identifiers that are not listed fall out of the switch and return false.
		    switch (module)
		    {
                case ModuleId.MAIN:
                case ModuleId.ANTENNA:
                case ModuleId.RECEIVER:
                case ModuleId.WIRELESS_LASER_JAMMER_ITC:
                case ModuleId.RECEIVER_M4PP:
                case ModuleId.EXPANSION_1_DISPLAY:
                case ModuleId.EXPANSION_1_LED_DISPLAY:
                case ModuleId.EXPANSION_1_CONTROL:
                case ModuleId.EXPANSION_1_ARROW:
                case ModuleId.EXPANSION_3_DISPLAY:
                case ModuleId.EXPANSION_3_LED_DISPLAY:
                case ModuleId.EXPANSION_3_CONTROL:
                case ModuleId.EXPANSION_3_ARROW:
                case ModuleId.EXPANSION_4_DISPLAY:
                case ModuleId.EXPANSION_4_LED_DISPLAY:
                case ModuleId.EXPANSION_4_CONTROL:
                case ModuleId.EXPANSION_4_ARROW:
                case ModuleId.ANTENNA_FRONT_M3:
                case ModuleId.ANTENNA_FRONT_M7:
                case ModuleId.ANTENNA_FRONT_M4_PLUS:
                case ModuleId.ANTENNA_FRONT_M14:
                case ModuleId.ANTENNA_REAR_M3:
                case ModuleId.ANTENNA_REAR_M7:
                case ModuleId.ANTENNA_REAR_M4_PLUS:
                case ModuleId.ANTENNA_REAR_M14:
                case ModuleId.LASER_SHIFTER:
                case ModuleId.LASER_SHIFTER_V2:
                case ModuleId.LASER_SHIFTER_6_PORT:
                    // S19 images go through LoadInternalFlash, which splits them across the
                    // device's flash regions. The separate WiFi case loads the same way.
                    return LoadInternalFlash((byte[]) args[0], "s19");
                case ModuleId.WIFI:
                case ModuleId.WIFI_FULL:
                    return LoadInternalFlash((byte[]) args[0], "s19");
                case ModuleId.XMEGA_ANTENNA:
                    // The plain XMEGA antenna takes Intel HEX instead of S19.
                    return LoadInternalFlash((byte[]) args[0], "hex");
                case ModuleId.XMEGA_ANTENNA_FRONT:
                case ModuleId.XMEGA_ANTENNA_REAR:
                    // The HEX load runs only after test mode is acknowledged. The cast of args[0]
                    // happens after that step, so a bad argument surfaces after the device has
                    // already entered test mode.
                    if (API.bulk_device_write(devPtr, new byte[] { BOOT_ENTER_TESTMODE }, 1)
                        && API.bulk_device_get_ack(devPtr, 1000))
                    {
                        Thread.Sleep(100);
                        return LoadInternalFlash((byte[]) args[0], "hex");
                    }
                    return false;
                #endregion
						
		        #region Bluetooth Classic
		        // Bluetooth classic is the only case that uses a second argument, the address
		        // string in args[1].
		        case ModuleId.BLUETOOTH:
					return this.Bluetooth.Load((byte[]) args[0], (string) args[1]);
                #endregion
                
                #region Bluetooth LE
                case ModuleId.BLUETOOTH_LE:
                case ModuleId.BLUETOOTH_LE_FULL:
                    // A new BTLEModule with DeviceUpdate as its callback performs the load at
                    // 57600.
                    BTLEModule bl = new BTLEModule(devPtr)
                    {
                        OnUpdate = new API.UpdateCallback(DeviceUpdate)
                    };
                    return bl.Load((byte[])args[0], 57600);
                #endregion
                
                #region External Flash
                case ModuleId.AUDIO_FLASH:
				case ModuleId.FPGA_FLASH:
				case ModuleId.XFLASH:
				case ModuleId.FPGA_FLASH_FRONT:
				case ModuleId.FPGA_FLASH_REAR:
                    // Plain external-flash loads start at address 0 with the whole array and pass
                    // 0 and 0 as the last two arguments. The DSP front and rear and WiFi external
                    // flash pass 5 and 5, matching the 5 that Write gives WIFI_XFLASH.
                    byte[] d = (byte[]) args[0];
                    return API.xflash_load(devPtr, 0, d, d.Length, 0, 0);
                case ModuleId.DSP_FLASH_FRONT:
                case ModuleId.DSP_FLASH_REAR:
                    byte[] x = (byte[])args[0];
                    return API.xflash_load(devPtr, 0, x, x.Length, 5, 5);
                case ModuleId.WIFI_XFLASH:
					byte[] e = (byte[]) args[0];
                        return API.xflash_load(devPtr, 0, e, e.Length, 5, 5);
				// DSP_FLASH uses dspflash_load from address 0, unlike its front and rear variants.
				case ModuleId.DSP_FLASH:
					byte[] f = (byte[]) args[0];
					return API.dspflash_load(devPtr, 0, f, f.Length);
				#endregion
						
		        #region EEPROM
				// Both EEPROM identifiers are written from offset 0 with the whole array.
				case ModuleId.EEPROM:
				case ModuleId.XMEGA_ANTENNA_EEPROM:
					byte[] g = (byte[]) args[0];
					return API.eeprom_write(devPtr, 0, g, g.Length);
                #endregion
                
                #region Databases
                // GPS firmware is parsed as S19 and loaded through the open/close helper, which
                // throws on failure. The MT3333 variant is sent raw to gps_mtk3333_load.
                case ModuleId.GPS:
                    return LoadGPSModule((byte[]) args[0]);
                case ModuleId.GPS_MT3333:
                    byte[] gh = (byte[])args[0];
                    return API.gps_mtk3333_load(devPtr, gh, gh.Length);
                // The database, user and firmware-update loads always pass true for their flag.
                case ModuleId.DATABASE:
					return LoadDefender((byte[])args[0], true);
				case ModuleId.USER_DATABASE:
					return LoadUser((byte[])args[0], true);
                case ModuleId.FIRMWARE_UPDATE:
                    return LoadFirmwareUpdate((byte[])args[0], true);
                    #endregion
            }

			// Reached only by identifiers not handled above.
			return false;
		}

        /// <summary>
        /// Reads data from a specified module at a specified location on a device.
        /// </summary>
        /// <param name="module">Module to operate on.</param>
        /// <param name="address">Address to start reading at.</param>
        /// <param name="data">Resulting data read from the module.</param>
        /// <param name="length">Length of data to read.</param>
		public bool Read(ModuleId module, uint address, byte[] data, int length)
		{
            // Read passes address, buffer and length straight through. Every routine here gets
            // true as its last flag, except EEPROM, GPS and BLE, which take no such flag.
            switch (module)
            {
                #region Internal Flash
                case ModuleId.MAIN:
                case ModuleId.ANTENNA:
                case ModuleId.RECEIVER:
                case ModuleId.XMEGA_ANTENNA:
                case ModuleId.WIFI:
                case ModuleId.WIRELESS_LASER_JAMMER_ITC:
                case ModuleId.RECEIVER_M4PP:
                case ModuleId.EXPANSION_1_DISPLAY:
                case ModuleId.EXPANSION_1_LED_DISPLAY:
                case ModuleId.EXPANSION_1_CONTROL:
                case ModuleId.EXPANSION_1_ARROW:
                case ModuleId.EXPANSION_3_DISPLAY:
                case ModuleId.EXPANSION_3_LED_DISPLAY:
                case ModuleId.EXPANSION_3_CONTROL:
                case ModuleId.EXPANSION_3_ARROW:
                case ModuleId.EXPANSION_4_DISPLAY:
                case ModuleId.EXPANSION_4_LED_DISPLAY:
                case ModuleId.EXPANSION_4_CONTROL:
                case ModuleId.EXPANSION_4_ARROW:
                case ModuleId.ANTENNA_FRONT_M3:
                case ModuleId.ANTENNA_FRONT_M7:
                case ModuleId.ANTENNA_FRONT_M4_PLUS:
                case ModuleId.ANTENNA_FRONT_M14:
                case ModuleId.ANTENNA_REAR_M3:
                case ModuleId.ANTENNA_REAR_M7:
                case ModuleId.ANTENNA_REAR_M4_PLUS:
                case ModuleId.ANTENNA_REAR_M14:
                case ModuleId.LASER_SHIFTER:
                case ModuleId.LASER_SHIFTER_V2:
                case ModuleId.LASER_SHIFTER_6_PORT:
                    return API.flash_read(devPtr, address, data, length, true);
                case ModuleId.XMEGA_ANTENNA_FRONT:
                case ModuleId.XMEGA_ANTENNA_REAR:
                    // XMEGA front and rear get an acknowledged test-mode command and a 100 ms
                    // pause before the read, as in Backup.
                    if (API.bulk_device_write(devPtr, new byte[] { BOOT_ENTER_TESTMODE }, 1)
                        && API.bulk_device_get_ack(devPtr, 1000))
                    {
                        Thread.Sleep(100);
                        return API.flash_read(devPtr, address, data, length, true);
                    }
                    return false;
                #endregion

                #region External Flash
                case ModuleId.AUDIO_FLASH:
                case ModuleId.FPGA_FLASH:
                case ModuleId.XFLASH:
                case ModuleId.WIFI_XFLASH:
                case ModuleId.AUDIO_FLASH_PARTED:
                case ModuleId.FPGA_FLASH_FRONT:
                case ModuleId.FPGA_FLASH_REAR:
                    return API.xflash_read(devPtr, address, data, length, true);
                case ModuleId.DSP_FLASH:
                case ModuleId.DSP_FLASH_FRONT:
                case ModuleId.DSP_FLASH_REAR:
                    // All three DSP identifiers are read through dspflash_read, whereas Backup and
                    // Load send the front and rear variants to xflash.
                    return API.dspflash_read(devPtr, address, data, length, true);
                #endregion

                #region Databases
                case ModuleId.GPS:
                    // GPS reads open and close the module around gps_read and throw if the open or
                    // the read fails.
                    return ReadGPSModule(address, data, length);
                case ModuleId.GPS_FLASH:
                    return API.pflash_read(devPtr, address, data, length, true);
                #endregion

                #region EEPROM
                case ModuleId.EEPROM:
                case ModuleId.XMEGA_ANTENNA_EEPROM:
                    return API.eeprom_read(devPtr, address, data, length);
                #endregion

                #region Specialty
                case ModuleId.BLUETOOTH_LE:
                case ModuleId.BLUETOOTH_LE_FULL:
                    BTLEModule bl = new BTLEModule(devPtr);

                    // BLE reads use a BTLEModule with no progress callback, at 57600.
                    return bl.Read(address, data, length, 57600);
                #endregion

                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes data to a specified module at a specified location on a device.
        /// </summary>
        /// <param name="module">Module to operate on.</param>
        /// <param name="address">Address to start writing at.</param>
        /// <param name="data">Data to write to the module.</param>
        /// <param name="length">Length of data to write.</param>
        public bool Write(ModuleId module, uint address, byte[] data, int length)
        {
            // Write mirrors Read's grouping. Identifiers that are not listed return false without
            // any device access.
            switch (module)
            {
                #region Internal Flash
                case ModuleId.MAIN:
                case ModuleId.ANTENNA:
                case ModuleId.RECEIVER:
                case ModuleId.XMEGA_ANTENNA:
                case ModuleId.WIFI:
                case ModuleId.WIRELESS_LASER_JAMMER_ITC:
                case ModuleId.RECEIVER_M4PP:
                case ModuleId.WIFI_FULL:
                case ModuleId.EXPANSION_1_DISPLAY:
                case ModuleId.EXPANSION_1_LED_DISPLAY:
                case ModuleId.EXPANSION_1_CONTROL:
                case ModuleId.EXPANSION_1_ARROW:
                case ModuleId.EXPANSION_3_DISPLAY:
                case ModuleId.EXPANSION_3_LED_DISPLAY:
                case ModuleId.EXPANSION_3_CONTROL:
                case ModuleId.EXPANSION_3_ARROW:
                case ModuleId.EXPANSION_4_DISPLAY:
                case ModuleId.EXPANSION_4_LED_DISPLAY:
                case ModuleId.EXPANSION_4_CONTROL:
                case ModuleId.EXPANSION_4_ARROW:
                case ModuleId.ANTENNA_FRONT_M3:
                case ModuleId.ANTENNA_FRONT_M7:
                case ModuleId.ANTENNA_FRONT_M4_PLUS:
                case ModuleId.ANTENNA_FRONT_M14:
                case ModuleId.ANTENNA_REAR_M3:
                case ModuleId.ANTENNA_REAR_M7:
                case ModuleId.ANTENNA_REAR_M4_PLUS:
                case ModuleId.ANTENNA_REAR_M14:
                case ModuleId.LASER_SHIFTER:
                case ModuleId.LASER_SHIFTER_V2:
                case ModuleId.LASER_SHIFTER_6_PORT:
                    return API.flash_write(devPtr, address, data, length, true);

                #endregion

                #region External Flash
                case ModuleId.AUDIO_FLASH:
                case ModuleId.FPGA_FLASH:
                case ModuleId.XFLASH:
                case ModuleId.AUDIO_FLASH_PARTED:
                case ModuleId.FPGA_FLASH_FRONT:
                case ModuleId.FPGA_FLASH_REAR:
                    // The last argument is 0 for these regions and 5 for WIFI_XFLASH in the next
                    // case.
                    return API.xflash_write(devPtr, address, data, length, true, 0);
                case ModuleId.WIFI_XFLASH:
                    return API.xflash_write(devPtr, address, data, length, true, 5);
                case ModuleId.DSP_FLASH:
                case ModuleId.DSP_FLASH_FRONT:
                case ModuleId.DSP_FLASH_REAR:
                    return API.dspflash_write(devPtr, address, data, length, true);
                #endregion

                #region Databases
                case ModuleId.GPS:
                    // GPS writes throw, rather than returning false, when opening or writing
                    // fails.
                    return WriteGPSModule(address, data, length);
                case ModuleId.GPS_FLASH:
                    return API.pflash_write(devPtr, address, data, length, true);
                #endregion

                #region EEPROM
                case ModuleId.EEPROM:
                case ModuleId.XMEGA_ANTENNA_EEPROM:
                    return API.eeprom_write(devPtr, address, data, length);
                #endregion

                default:
                    return false;
            }
        }

        /// <summary>
        /// Erases the database flash memory entirely
        /// </summary>
        public bool EraseDatabaseFlash()
        {
            // Same call that Erase uses for GPS_FLASH.
            return API.pflash_erase_all(devPtr);
        }

        /// <summary>
        /// Loads the database storage section of memory.
        /// </summary>
        /// <param name="userData">Data to write to storage.</param>
        /// <param name="writeBackup">Write data to the backup copy as well.</param>
        public bool LoadUser(byte[] userData, bool writeBackup = true)
        {
            // userData.Length is read for the call, so a null array throws NullReferenceException.
            // Load always passes writeBackup as true.
            return API.pflash_load_user(devPtr, userData, userData.Length, writeBackup);
        }

        /// <summary>
        /// Loads the firmware update section of memory.
        /// </summary>
        /// <param name="firmware">Firmware update to load.</param>
        /// <param name="needsErase">Indicates that the module needs to be erased first.</param>
        public bool LoadFirmwareUpdate(byte[] firmware, bool needsErase = true)
        {
            // The array length is passed explicitly, so a null array throws before any device
            // access.
            return API.pflash_load_firmware_update(devPtr, firmware, firmware.Length, needsErase);
        }

        /// <summary>
        /// Loads the database section of memory.
        /// </summary>
        /// <param name="defender">Database data to load into flash.</param>
        /// <param name="needsErase">Indicates that the module needs to be erased first.</param>
        public bool LoadDefender(byte[] defender, bool needsErase = true)
        {
            return API.pflash_load_database(devPtr, defender, defender.Length, needsErase);
        }

        /// <summary>
        /// Loads the database 2 section of memory.
        /// </summary>
        /// <param name="defender">Database data to load into flash.</param>
        /// <param name="needsErase">Indicates that the module needs to be erased first.</param>
        public bool LoadDefender2(byte[] defender, bool needsErase = true)
        {
            return API.pflash_load_database_2(devPtr, defender, defender.Length, needsErase);
        }

        /// <summary>
        /// Verifies the binary against what is in the device for the database
        /// </summary>
        /// <param name="defender">Array of bytes containing the data to verify</param>
        /// <returns>True if the binary matches what's on the module</returns>
        public bool VerifyDefenderBinary(byte[] defender)
        {
            return API.pflash_verify_database(devPtr, defender, defender.Length);
        }
        
        /// <summary>
        /// Verifies the binary against what is in the device for the database
        /// </summary>
        /// <param name="defender">Array of bytes containing the data to verify</param>
        /// <returns>True if the binary matches what's on the module</returns>
        public bool VerifyDefenderBinary2(byte[] defender)
        {
            return API.pflash_verify_database_2(devPtr, defender, defender.Length);
        }

        /// <summary>
        /// Counts the number of locations stored in the user database section of memory.
        /// </summary>
        /// <param name="count">Number of locations in the user database.</param>
        public bool CountUserLocations(ref int count)
        {
            // count is written only through the ref argument; the boolean reports whether the
            // device call succeeded.
            return API.pflash_count_user(devPtr, ref count);
        }

        /// <summary>
        /// Counts the number of locations stored in the database section of memory.
        /// </summary>
        /// <param name="count">Number of locations in the database.</param>
        public bool CountDatabaseLocations(ref int count)
        {
            return API.pflash_count_database(devPtr, ref count);
        }

        /// <summary>
        /// Counts the number of locations stored in the database 2 section of memory.
        /// </summary>
        /// <param name="count">Number of locations in the database 2</param>
        public bool CountDatabase2Locations(ref int count)
        {
            return API.pflash_count_database_2(devPtr, ref count);
        }

        /// <summary>
        /// Reads the user database section of the device into UserRecord objects.
        /// </summary>
        /// <param name="recs">Resulting array of UserRecord objects that were read.</param>
        public bool ReadUserLocations(out UserRecord[] recs)
        {
            // Backs the user section up to a temporary file and parses it. GetTempFileName creates
            // an empty file for pflash_backup_user to fill, and the file is deleted on both the
            // success path and the failure path.
            List<UserRecord> userRecs = new List<UserRecord>();
            string filename = Path.GetTempFileName();

            if (API.pflash_backup_user(devPtr, filename))
            {
                // Closing reader in the finally block also closes fs.
                FileStream fs = new FileStream(filename, FileMode.Open);
                BinaryReader reader = new BinaryReader(fs);
                try
                {
                    // group counts records within a block. It starts at 0x4000 and is decremented
                    // after each record; on the record where it is already 0, both positions jump
                    // ahead and it is reset to 0x4000.
                    uint group = 0x4000;
                    long seek0 = fs.Position;
                    // seek0 walks the 8-byte pointer table, and seek1 walks the matching 16-byte
                    // user records, which begin GPSFLASH_RECORD_SECTOR_SIZE (131072) bytes after
                    // the table start.
                    long seek1 = seek0 + GPSFLASH_RECORD_SECTOR_SIZE;
                    // Parsing continues while a user record can start inside the file, so a file
                    // no larger than 131072 bytes yields an empty array and success.
                    while (seek1 < fs.Length)
                    {
                        fs.Position = seek0;
                        byte[] offset = reader.ReadBytes(GPSFLASH_RECORD_SIZE_POINTER);

                        fs.Position = seek1;
                        // BinaryReader.ReadBytes returns fewer bytes at the end of the stream, so
                        // the last record can be shorter than 16 bytes.
                        byte[] mem = reader.ReadBytes(GPSFLASH_RECORD_SIZE_USER);

                        // A pointer entry of all zero bytes marks a slot to skip, and one of all
                        // 0xFF bytes marks an erased slot. Only entries that are neither become
                        // records.
                        bool skip = true;
                        for (int i = 0; i < GPSFLASH_RECORD_SIZE_POINTER; ++i)
                        {
                            if (offset[i] != 0)
                            {
                                skip = false;
                                break;
                            }
                        }

                        bool erased = true;
                        for (int i = 0; i < GPSFLASH_RECORD_SIZE_POINTER; ++i)
                        {
                            if (offset[i] != 255)
                            {
                                erased = false;
                                break;
                            }
                        }

                        if (!erased)
                        {
                            if (!skip)
                                userRecs.Add(new UserRecord(offset, mem));
                        }

                        if (group == 0)
                        {
                            // 393216 is 131072 bytes of pointer table plus 16384 user records of
                            // 16 bytes (262144). It is added to the current positions.
                            seek0 += 393216;
                            seek1 += 393216;

                            group = 0x4000;
                        }
                        else
                        {
                            seek0 += GPSFLASH_RECORD_SIZE_POINTER;
                            seek1 += GPSFLASH_RECORD_SIZE_USER;

                            --group;
                        }
                    }
                }
                finally
                {
                    reader.Close();
                    File.Delete(filename);
                }

                // The array holds only accepted records, in file order.
                recs = userRecs.ToArray();
                return true;
            }

            // The backup failed, so the temp file is removed and recs is null; callers must check
            // the result before using recs.
            File.Delete(filename);
            recs = null;
            return false;
        }

        /// <summary>
        /// Reads the database section of the device into DatabaseRecord objects.
        /// </summary>
        /// <param name="recs">Resulting array of database DatabaseRecord objects that were read.</param>
        public bool ReadDefender(out DatabaseRecord[] recs)
        {
            // Same temp-file parsing as ReadUserLocations, applied to the database section, with
            // 8-byte entries on both the pointer and record side.
            List<DatabaseRecord> dbRecs = new List<DatabaseRecord>();
            string filename = Path.GetTempFileName();

            if (API.pflash_backup_database(devPtr, filename))
            {
                FileStream fs = new FileStream(filename, FileMode.Open);
                BinaryReader reader = new BinaryReader(fs);
                try
                {
                    uint group = 0x4000;
                    long seek0 = fs.Position;
                    long seek1 = seek0 + GPSFLASH_RECORD_SECTOR_SIZE;
                    while (seek1 < fs.Length)
                    {
                        fs.Position = seek0;
                        byte[] offset = reader.ReadBytes(GPSFLASH_RECORD_SIZE_POINTER);

                        fs.Position = seek1;
                        byte[] mem = reader.ReadBytes(GPSFLASH_RECORD_SIZE_DATABASE);

                        bool skip = true;
                        for (int i = 0; i < GPSFLASH_RECORD_SIZE_POINTER; ++i)
                        {
                            if (offset[i] != 0)
                            {
                                skip = false;
                                break;
                            }
                        }

                        bool erased = true;
                        for (int i = 0; i < GPSFLASH_RECORD_SIZE_POINTER; ++i)
                        {
                            if (offset[i] != 255)
                            {
                                erased = false;
                                break;
                            }
                        }

                        // A record is kept only when its pointer entry is neither all zero nor all
                        // 0xFF.
                        if (!skip && !erased)
                            dbRecs.Add(new DatabaseRecord(offset, mem));

                        if (group == 0)
                        {
                            // 262144 is 131072 bytes of pointer table plus 16384 records of 8
                            // bytes.
                            seek0 += 262144;
                            seek1 += 262144;

                            group = 0x4000;
                        }
                        else
                        {
                            // Both positions advance by 8 per record, because pointer entries and
                            // database records are the same size.
                            seek0 += GPSFLASH_RECORD_SIZE_POINTER;
                            seek1 += GPSFLASH_RECORD_SIZE_POINTER;

                            --group;
                        }
                    }
                }
                finally
                {
                    reader.Close();
                    File.Delete(filename);
                }

                recs = dbRecs.ToArray();
                return true;
            }

            File.Delete(filename);
            recs = null;
            return false;
        }

        /// <summary>
        /// Reads the devices the DTInterim web service lists as supported.
        /// </summary>
        /// <param name="service">Web service connection to read from.</param>
        /// <param name="supDevices">Resulting supported devices; null when the service returns an error.</param>
        public bool GetSupportedDevices(Tordarix.DT_EWS.DTInterim service, out SupportedDeviceInfo[] supDevices)
        {
            string strResponse = string.Empty;
            List<SupportedDeviceInfo> devices = new List<SupportedDeviceInfo>();
            supDevices = null;

            // The service call returns an error string and fills strResponse through the ref
            // argument. Any non-empty error fails, with supDevices left null.
            if (!string.IsNullOrEmpty(service.GetSupportedDevices(ref strResponse)))
                return false;

            // An empty response counts as success and yields an empty array.
            if (!string.IsNullOrEmpty(strResponse))
            {
                DataSet dSet = new DataSet();
                // The XML is loaded into a DataSet, and only the first table's rows are used, each
                // turned into one SupportedDeviceInfo by DataMaster.PopulateSupportedDeviceObject.
                // Malformed XML throws from ReadXml.
                dSet.ReadXml(new StringReader(strResponse));
                if (dSet.Tables.Count > 0)
                {
                    foreach (DataRow row in dSet.Tables[0].Rows)
                        devices.Add(DataMaster.PopulateSupportedDeviceObject(row));
                }
            }

            supDevices = devices.ToArray();
            return true;
        }

        /// <summary>
        /// Reads the database 2 section of the device into DatabaseRecord objects.
        /// </summary>
        /// <param name="recs">Resulting array of database 2 DatabaseRecord objects that were read.</param>
        public bool ReadDefender2(out DatabaseRecord[] recs)
        {
            // Same parsing as ReadDefender, run on the database 2 backup.
            List<DatabaseRecord> dbRecs = new List<DatabaseRecord>();
            string filename = Path.GetTempFileName();

            if (API.pflash_backup_database_2(devPtr, filename))
            {
                FileStream fs = new FileStream(filename, FileMode.Open);
                BinaryReader reader = new BinaryReader(fs);
                try
                {
                    uint group = 0x4000;
                    long seek0 = fs.Position;
                    long seek1 = seek0 + GPSFLASH_RECORD_SECTOR_SIZE;
                    while (seek1 < fs.Length)
                    {
                        fs.Position = seek0;
                        byte[] offset = reader.ReadBytes(GPSFLASH_RECORD_SIZE_POINTER);

                        fs.Position = seek1;
                        byte[] mem = reader.ReadBytes(GPSFLASH_RECORD_SIZE_DATABASE);

                        bool skip = true;
                        for (int i = 0; i < GPSFLASH_RECORD_SIZE_POINTER; ++i)
                        {
                            if (offset[i] != 0)
                            {
                                skip = false;
                                break;
                            }
                        }

                        bool erased = true;
                        for (int i = 0; i < GPSFLASH_RECORD_SIZE_POINTER; ++i)
                        {
                            if (offset[i] != 255)
                            {
                                erased = false;
                                break;
                            }
                        }

                        if (!skip && !erased)
                            dbRecs.Add(new DatabaseRecord(offset, mem));

                        if (group == 0)
                        {
                            seek0 += 262144;
                            seek1 += 262144;

                            group = 0x4000;
                        }
                        else
                        {
                            seek0 += GPSFLASH_RECORD_SIZE_POINTER;
                            seek1 += GPSFLASH_RECORD_SIZE_POINTER;

                            --group;
                        }
                    }
                }
                finally
                {
                    reader.Close();
                    File.Delete(filename);
                }

                recs = dbRecs.ToArray();
                return true;
            }

            File.Delete(filename);
            recs = null;
            return false;
        }
        #endregion

        #region EEPROM Operations
        /// <summary>
        /// Writes only changed preferences: each dword at prefs[i].Offset is read with EEPROM mode
        /// enabled and rewritten with Current when it differs, so an unchanged list causes no
        /// writes. Returns false at the first failed enable, read or write.
        /// </summary>
        public bool CommitPreferences(Preference[] prefs)
        {
            if (!API.eeprom_enable(devPtr, true))
                return false;

            for (int i = 0; i < prefs.Length; ++i)
            {
                uint val = 0;
                if (!API.eeprom_read_dword(devPtr, prefs[i].Offset, ref val))
                    return false;

                // Example: a stored value of 5 with Current 5 skips the write; a stored 5 with
                // Current 7 writes 7.
                if (prefs[i].Current != val)
                    if (!API.eeprom_write_dword(devPtr, prefs[i].Offset, prefs[i].Current))
                        return false;
            }

            if (!API.eeprom_enable(devPtr, false))
                return false;

            return true;
        }

        /// <summary>
        /// Builds the supported list first, which switches EEPROM mode on and off itself and can
        /// throw, then reads each preference's current dword. allPrefs, when given, supplies names
        /// and value lists by matching Id.
        /// </summary>
        public bool LoadPreferences(out Preference[] prefs, IList<Preference> allPrefs = null)
        {
            GetSupportedPreferences(out prefs, allPrefs);

            if (!API.eeprom_enable(devPtr, true))
                return false;

            uint val = 0;
            for (int i = 0; i < prefs.Length; ++i)
            {
                if (!API.eeprom_read_dword(devPtr, prefs[i].Offset, ref val))
                    return false;

                // Current takes the raw dword; Mask is not applied to it.
                prefs[i].Current = val;
            }

            if (!API.eeprom_enable(devPtr, false))
                return false;

            return true;
        }

        /// <summary>
        /// Writes each supported preference's Default without reading the old value. No name list
        /// is passed, so Name and Values stay unset in the array used here.
        /// </summary>
        public bool RestorePreferencesToDefaults()
        {
            Preference[] prefs;
            GetSupportedPreferences(out prefs);

            if (!API.eeprom_enable(devPtr, true))
                return false;

            for (int i = 0; i < prefs.Length; ++i)
                if (!API.eeprom_write_dword(devPtr, prefs[i].Offset, prefs[i].Default))
                    return false;

            if (!API.eeprom_enable(devPtr, false))
                return false;

            return true;
        }

        /// <summary>
        /// Reads the preference table's pointer and entry count from the EEPROM header and the
        /// EEPROM version through BootGetVersion, then leaves EEPROM mode and reads the table
        /// entries from flash. The entry format depends on the major version: 0, 1 or 2, and 3 are
        /// handled, and any other major yields an empty array.
        /// </summary>
        private void GetSupportedPreferences(out Preference[] prefs, IList<Preference> allPrefs = null)
        {
            if (!API.eeprom_enable(devPtr, true))
                throw new Exception("Failed to enable EEPROM mode");

            uint pref_support_pointer = 0;
            uint pref_support_count = 0;

            if (!API.eeprom_read_dword(devPtr, EEPROM_PREF_SUPPORT_POINTER_OFFSET, ref pref_support_pointer))
                throw new Exception("Failed to read preference support pointer");

            if (!API.eeprom_read_dword(devPtr, EEPROM_PREF_SUPPORT_COUNT_OFFSET, ref pref_support_count))
                throw new Exception("Failed to read preference support count");

            // BootGetVersion runs while EEPROM mode is still enabled.
            VersionInfo version = BootGetVersion(ModuleId.EEPROM);

            List<Preference> supprefs = new List<Preference>();

            if (!API.eeprom_enable(devPtr, false))
                throw new Exception("Failed to exit EEPROM mode");

            // Major 0 entries are 12 bytes: the id, then the default value, then the mask. Every
            // entry becomes a preference, and its EEPROM offset is its index times 4, so entry 5
            // uses offset 20.
            if (version.Major == 0)
            {
                byte[] data = new byte[12];
                for (int i = 0; i < pref_support_count; ++i)
                {
                    if (!API.flash_read(devPtr, pref_support_pointer, data, 12, false))
                        throw new Exception("Failed to read from device flash");

                    pref_support_pointer += 12;

                    uint id = BitConverter.ToUInt32(data, 0);
                    uint offset = BitConverter.ToUInt32(data, 4);
                    uint mask = BitConverter.ToUInt32(data, 8);

                    Preference pref = new Preference();
                    pref.Offset = (uint)i * 4;
                    pref.Default = offset;
                    pref.Mask = mask;
                    pref.Id = (int)id;

                    // Major 0 tables carry no option type, so it is assigned by id: 0x13, 0x14,
                    // 0x18 and 0x19 get type 1, 0x80 and 0x84 get type 2, and all others get 0.
                    switch (pref.Id)
                    {
                        case 0x13:
                        case 0x14:
                        case 0x18:
                        case 0x19:
                            pref.OptionType = 0x01;
                            break;
                        case 0x80:
                        case 0x84:
                            pref.OptionType = 0x2;
                            break;
                        default:
                            pref.OptionType = 0x00;
                            break;
                    }

                    // For type 1, the mask packs range data: mask 0x0A010100 gives Maximum 10,
                    // Minimum 1 and Step 1. The low byte is not used.
                    if (pref.OptionType == 0x01)
                    {
                        pref.Maximum = (byte)((mask >> 24) & 0xFF);
                        pref.Minimum = (byte)((mask >> 16) & 0xFF);
                        pref.Step = (byte)((mask >> 8) & 0xFF);
                    }

                    // The first allPrefs entry with the same Id supplies Name and Values; ids with
                    // no match keep them unset.
                    if (allPrefs != null)
                    {
                        for (int j = 0; j < allPrefs.Count; ++j)
                        {
                            if (pref.Id == allPrefs[j].Id)
                            {
                                pref.Name = allPrefs[j].Name;
                                pref.Values = allPrefs[j].Values;
                                break;
                            }
                        }
                    }

                    supprefs.Add(pref);
                }
            }
            else if (version.Major == 1 || version.Major == 2)
            {
                // Major 1 and 2 entries are 24 bytes: id, EEPROM address, a function id, default,
                // mask and option type. Entries whose address or function id is 0xFFFFFFFF, or
                // whose mask is zero, are skipped.
                byte[] data = new byte[24];
                for (int i = 0; i < pref_support_count; ++i)
                {
                    if (!API.flash_read(devPtr, pref_support_pointer, data, 24, false))
                        throw new Exception("Failed to read from device flash");

                    pref_support_pointer += 24;

                    uint id = BitConverter.ToUInt32(data, 0);
                    uint offset = BitConverter.ToUInt32(data, 4);
                    uint funcId = BitConverter.ToUInt32(data, 8);
                    uint def = BitConverter.ToUInt32(data, 12);
                    uint mask = BitConverter.ToUInt32(data, 16);

                    uint option = BitConverter.ToUInt32(data, 20);

                    if (offset != uint.MaxValue && funcId != uint.MaxValue && mask != 0x00)
                    {

                        Preference pref = new Preference();
                        pref.Default = def;
                        pref.Mask = mask;
                        // The stored value is an absolute address, and subtracting
                        // EEPROM_BASE_ADDRESS (0x14000000) makes it relative, so 0x14000010
                        // becomes offset 0x10.
                        pref.Offset = offset - EEPROM_BASE_ADDRESS;
                        pref.Id = (int)id;
                        pref.OptionType = (int)option;

                        if (pref.OptionType == 0x01)
                        {
                            pref.Maximum = (byte)((mask >> 24) & 0xFF);
                            pref.Minimum = (byte)((mask >> 16) & 0xFF);
                            pref.Step = (byte)((mask >> 8) & 0xFF);
                        }

                        if (allPrefs != null)
                        {
                            for (int j = 0; j < allPrefs.Count; ++j)
                            {
                                if (pref.Id == allPrefs[j].Id)
                                {
                                    pref.Name = allPrefs[j].Name;
                                    pref.Values = allPrefs[j].Values;
                                    break;
                                }
                            }
                        }

                        supprefs.Add(pref);
                    }
                }
            }
            else if (version.Major == 3)
            {
                // Major 3 entries are 28 bytes. The words read are the id at 0, the default at
                // 0xC, the mask at 0x10, the option type at 0x14 and a word index at 0x18; bytes 4
                // to 11 are not used. Only a zero mask skips an entry.
                byte[] data = new byte[28];
                for (int i = 0; i < pref_support_count; ++i)
                {
                    if (!API.flash_read(devPtr, pref_support_pointer, data, 28, false))
                        throw new Exception("Failed to read from device flash");

                    pref_support_pointer += 28;

                    uint id = BitConverter.ToUInt32(data, 0);
                    uint def = BitConverter.ToUInt32(data, 0xC);
                    uint mask = BitConverter.ToUInt32(data, 0x10);

                    uint option = BitConverter.ToUInt32(data, 0x14);
                    uint offset = BitConverter.ToUInt32(data, 0x18);

                    if (mask != 0x00)
                    {
                        Preference pref = new Preference();
                        pref.Default = def;
                        pref.Mask = mask;
                        // The word index is shifted to a byte offset, so index 5 gives offset 20.
                        pref.Offset = offset << 2;
                        pref.Id = (int)id;
                        pref.OptionType = (int)option;

                        if (pref.OptionType == 0x01)
                        {
                            pref.Maximum = (byte)((mask >> 24) & 0xFF);
                            pref.Minimum = (byte)((mask >> 16) & 0xFF);
                            pref.Step = (byte)((mask >> 8) & 0xFF);
                        }

                        if (allPrefs != null)
                        {
                            for (int j = 0; j < allPrefs.Count; ++j)
                            {
                                if (pref.Id == allPrefs[j].Id)
                                {
                                    pref.Name = allPrefs[j].Name;
                                    pref.Values = allPrefs[j].Values;
                                    break;
                                }
                            }
                        }

                        supprefs.Add(pref);
                    }
                }
            }

            // Entries keep table order, with skipped ones left out.
            prefs = supprefs.ToArray();
        }

        /// <summary>
        /// Reads the stored-error table in phases. With EEPROM mode on, the header gives the layout
        /// version, the error table pointer and count, and the preference count; error codes are
        /// then read from flash with EEPROM mode off; then, with EEPROM mode on again, one count
        /// dword is read per error. Every failure throws.
        /// </summary>
        public void GetErrors(out StoredError[] errors)
        {
            if (!API.eeprom_enable(devPtr, true))
                throw new Exception("Failed to enable EEPROM mode");

            uint version = 0x00;
            uint error_pointer = 0x00;
            uint error_count = 0x00;
            uint preference_count = 0x00;

            if (!API.eeprom_read_dword(devPtr, 0x00, ref version))
                throw new Exception("Failed to read eeprom version");
            // The layout version is the high 16 bits of the first EEPROM dword, so 0x00020005
            // gives 2.
            version = version >> 16;

            if (!API.eeprom_read_dword(devPtr, EEPROM_ERROR_SUPPORT_POINTER_OFFSET, ref error_pointer))
                throw new Exception("Failed to read error support pointer");

            if (!API.eeprom_read_dword(devPtr, EEPROM_ERROR_SUPPORT_COUNT_OFFSET, ref error_count))
                throw new Exception("Failed to read error support count");

            if (!API.eeprom_read_dword(devPtr, EEPROM_PREF_SUPPORT_COUNT_OFFSET, ref preference_count))
                throw new Exception("Failed to read preference support count");

            if (!API.eeprom_enable(devPtr, false))
                throw new Exception("Failed to exit EEPROM mode");

            // The array has one entry per supported error. A count of 0 yields an empty array with
            // no flash or count reads.
            errors = new StoredError[error_count];

            byte[] data = new byte[4];
            for (int i = 0; i < error_count; ++i)
            {
                if (!API.flash_read(devPtr, error_pointer, data, 4, false))
                    throw new Exception("Failed to read from flash");

                errors[i].ErrorCode = (EEPROMError)BitConverter.ToInt32(data, 0);
                // Version 2 and later use 8-byte error entries, of which only the first 4 bytes
                // are read; older versions use 4-byte entries.
                if (version < 2)
                    error_pointer += 4;
                else
                    error_pointer += 8;
            }

            if (!API.eeprom_enable(devPtr, true))
                throw new Exception("Failed to enable EEPROM mode");

            // Before version 2, the counts follow the preference values: with 10 preferences they
            // start at 0x24 + 40 = 0x4C. From version 2 on they start at 0xC0 whatever the
            // preference count.
            uint counts;
            if (version < 2)
                counts = EEPROM_PREFERENCES_OFFSET + (preference_count * 4);
            else
                counts = EEPROM_PREFERENCES_OFFSET_V2;

            uint val = 0;
            for (int i = 0; i < error_count; ++i)
            {
                if (!API.eeprom_read_dword(devPtr, counts, ref val))
                    throw new Exception("Failed to read from EEPROM");
                // Counts are consecutive dwords in the same order as the error codes, so errors[i]
                // pairs code i with count i.
                errors[i].Count = (int)val;

                counts += 4;
            }

            if (!API.eeprom_enable(devPtr, false))
                throw new Exception("Failed to exit EEPROM mode");

            return;
        }

        /// <summary>
        /// Zeroes each stored error count, using the same header reads and start-offset rule as
        /// GetErrors, all within one EEPROM-enabled span. The error codes in flash are not touched.
        /// </summary>
        public void ClearErrors()
        {
            if (!API.eeprom_enable(devPtr, true))
            {
                throw new Exception("Failed to enable EEPROM mode");
            }

            uint version = 0x00;
            uint supported_errors_pointer = 0x00;
            uint supported_errors_count = 0x00;
            uint supported_prefs_count = 0x00;

            if (!API.eeprom_read_dword(devPtr, 0x00, ref version))
                throw new Exception("Failed to read eeprom version");
            version = version >> 16;

            if (!API.eeprom_read_dword(devPtr, EEPROM_ERROR_SUPPORT_POINTER_OFFSET, ref supported_errors_pointer))
                throw new Exception("Failed to read error support pointer");

            if (!API.eeprom_read_dword(devPtr, EEPROM_ERROR_SUPPORT_COUNT_OFFSET, ref supported_errors_count))
                throw new Exception("Failed to read error support count");

            if (!API.eeprom_read_dword(devPtr, EEPROM_PREF_SUPPORT_COUNT_OFFSET, ref supported_prefs_count))
                throw new Exception("Failed to read preference support count");

            uint counts;
            if (version < 2)
                counts = EEPROM_PREFERENCES_OFFSET + (supported_prefs_count * 4);
            else
                counts = EEPROM_PREFERENCES_OFFSET_V2;

            for (int i = 0; i < supported_errors_count; ++i)
            {
                // Each write's result is not checked, so the loop always covers every count slot.
                API.eeprom_write_dword(devPtr, counts, 0);
                counts += 4;
            }

            if (!API.eeprom_enable(devPtr, false))
                throw new Exception("Failed to exit EEPROM mode");

            return;
        }
        #endregion

        #region Other Functions
        /// <summary>
        /// Writes an S19 or Intel HEX file to internal flash.
        /// </summary>
        /// <param name="file_data">Data to write to internal flash.</param>
        /// <param name="fileExt">File extension for the file.</param>
        public bool LoadInternalFlash(byte[] file_data, string fileExt)
        {
            // Splits an image into the device's flash1 region and, when both flash2 addresses are
            // non-zero, flash2. It then sends a header describing each region plus the
            // concatenated data in a single flash_load call. Unknown extensions return false, and
            // a failed flash_get_info throws.
            API.flash_info info = new API.flash_info();
            API.flash_data_header header = new API.flash_data_header();
            // The header's marker field is set from API.FLASH_DATA_HEADER before any region fields
            // are filled.
            header.header = API.FLASH_DATA_HEADER;

            switch (fileExt)
            {
                case "s19":
                {
                    if (!API.flash_get_info(devPtr, ref info))
                        throw new System.Exception("Failed to get internal flash information");

                    S19File s19 = new S19File(file_data);

                    // For S19, only bytes inside the region are kept. The header takes the
                    // filtered set's baseAddress and actual length, which can be smaller than the
                    // region.
                    FilteredDataSet flash1 = s19.FilteredData(info.flash1_start_address, info.flash1_end_address);
                    if (info.flash2_start_address != 0 && info.flash2_end_address != 0)
                    {
                        FilteredDataSet flash2 = s19.FilteredData(info.flash2_start_address, info.flash2_end_address);

                        header.flash1_start_address = flash1.baseAddress;
                        header.flash1_length = (uint)flash1.data.Length;
                        header.flash2_start_address = flash2.baseAddress;
                        header.flash2_length = (uint)flash2.data.Length;


                        // The buffer is flash1 data followed immediately by flash2 data, matching
                        // the order and lengths given in the header.
                        byte[] data = new byte[flash1.data.Length + flash2.data.Length];
                        flash1.data.CopyTo(data, 0);
                        flash2.data.CopyTo(data, flash1.data.Length);

                        return API.flash_load(devPtr, ref header, data, data.Length, false);
                    }
                    else
                    {
                        header.flash1_start_address = flash1.baseAddress;
                        header.flash1_length = (uint)flash1.data.Length;
                        // Single-region devices send zero for flash2's address and length.
                        header.flash2_start_address = 0;
                        header.flash2_length = 0;

                        byte[] data = new byte[flash1.data.Length];
                        flash1.data.CopyTo(data, 0);

                        return API.flash_load(devPtr, ref header, data, data.Length, false);
                    }
                }
                case "hex":
                {
                    // The HEX file is parsed before the flash layout is read, unlike the S19 path.
                    IntelHex hex = new IntelHex(0xFF);
                    hex.Parse(file_data);
                    if (!API.flash_get_info(devPtr, ref info))
                        throw new System.Exception("Failed to get internal flash information");

                    byte[] flash1_data = hex.GetData(info.flash1_start_address, info.flash1_end_address);
                    if (info.flash2_start_address != 0 && info.flash2_end_address != 0)
                    {
                        byte[] flash2_data = hex.GetData(info.flash2_start_address, info.flash2_end_address);

                        header.flash1_start_address = info.flash1_start_address;
                        // For HEX, the lengths are full region sizes, end minus start, so a region
                        // from 0x0000 to 0x4000 gives 16384 bytes whatever the file contains.
                        header.flash1_length = info.flash1_end_address - info.flash1_start_address;
                        header.flash2_start_address = info.flash2_start_address;
                        header.flash2_length = info.flash2_end_address - info.flash2_start_address;


                        // The buffer is sized from the header lengths, and flash2's data is placed
                        // right after flash1's data.
                        byte[] data = new byte[header.flash1_length + header.flash2_length];
                        flash1_data.CopyTo(data, 0);
                        flash2_data.CopyTo(data, flash1_data.Length);

                        return API.flash_load(devPtr, ref header, data, data.Length, false);
                    }
                    else
                    {
                        header.flash1_start_address = info.flash1_start_address;
                        header.flash1_length = (uint)(info.flash1_end_address - info.flash1_start_address);
                        byte[] data = new byte[header.flash1_length];
                        flash1_data.CopyTo(data, 0);

                        return API.flash_load(devPtr, ref header, data, data.Length, false);
                    }
                }
            }

            // Reached for any extension other than "s19" and "hex". The comparison is
            // case-sensitive, so "S19" also ends up here.
            return false;
        }

        /// <summary>
        /// Erases the GPS module.
        /// </summary>
        bool EraseGPSModule()
        {
            API.gps_flash_desc desc = new API.gps_flash_desc();

            // Every GPS helper opens at 115200. An open or operation failure throws, an operation
            // failure after closing the module again; otherwise only gps_close's result is
            // returned.
            if (!API.gps_open(devPtr, 115200, ref desc))
                throw new System.Exception("Failed to open GPS module");

            // Erases from offset 0 through the capacity reported by gps_open, cast to int.
            if (!API.gps_erase(devPtr, ref desc, 0, (int)desc.capacity))
            {
                API.gps_close(devPtr);
                throw new System.Exception("Failed to erase gps module");
            }

            return API.gps_close(devPtr);
        }

        /// <summary>
        /// Reads from a GPS module.
        /// </summary>
        /// <param name="offset">Address on the GPS module to read from.</param>
        /// <param name="data">Data that was read from the GPS module.</param>
        /// <param name="length">Length of data to read.</param>
        bool ReadGPSModule(uint offset, byte[] data, int length)
        {
            // Same open, operate, close pattern as EraseGPSModule; offset and length go to
            // gps_read unchanged.
            API.gps_flash_desc desc = new API.gps_flash_desc();

            if (!API.gps_open(devPtr, 115200, ref desc))
                throw new System.Exception("Failed to open GPS module");

            if (!API.gps_read(devPtr, offset, data, length))
            {
                API.gps_close(devPtr);
                throw new System.Exception("Failed to read gps module");
            }

            return API.gps_close(devPtr);
        }

        /// <summary>
        /// Writes to a GPS module.
        /// </summary>
        /// <param name="offset">Address on the GPS module to write to.</param>
        /// <param name="data">Data to write to the GPS module.</param>
        /// <param name="length">Length of data to write.</param>
        bool WriteGPSModule(uint offset, byte[] data, int length)
        {
            // Same open, operate, close pattern; offset and length go to gps_write unchanged.
            API.gps_flash_desc desc = new API.gps_flash_desc();

            if (!API.gps_open(devPtr, 115200, ref desc))
                throw new System.Exception("Failed to open GPS module");

            if (!API.gps_write(devPtr, offset, data, length))
            {
                API.gps_close(devPtr);
                throw new System.Exception("Failed to write gps module");
            }

            return API.gps_close(devPtr);
        }

        /// <summary>
        /// Writes firmware to a GPS module.
        /// </summary>
        /// <param name="data">Firmware to write to GPS module.</param>
        bool LoadGPSModule(byte[] data)
        {
            // The S19 image is parsed before the module is opened, so a parse failure never opens
            // it. Only bytes between 0 and the reported capacity are loaded, starting at offset 0.
            S19File file = new S19File(data);
            API.gps_flash_desc desc = new API.gps_flash_desc();

            if (!API.gps_open(devPtr, 115200, ref desc))
                throw new System.Exception("Failed to open GPS module");

            FilteredDataSet filtData = file.FilteredData(0, desc.capacity);
            if (!API.gps_load(devPtr, ref desc, 0, filtData.data, filtData.data.Length))
            {
                API.gps_close(devPtr);
                throw new System.Exception("Failed to load gps module firmware");
            }

            return API.gps_close(devPtr);
        }

        // GPS flash record sizes
        const int GPSFLASH_RECORD_SIZE_POINTER = 8;
        /// <summary>
        /// Each user record is 16 bytes and pairs with one 8-byte pointer entry.
        /// </summary>
        const int GPSFLASH_RECORD_SIZE_USER = 16;
        /// <summary>
        /// Database records are 8 bytes, the same size as a pointer entry.
        /// </summary>
        const int GPSFLASH_RECORD_SIZE_DATABASE = 8;
        /// <summary>
        /// 131072 = 16384 × 8, the size of one block's pointer table.
        /// </summary>
        const int GPSFLASH_RECORD_SECTOR_SIZE = 131072;
        
        // Version offsets
        const uint MAIN_VERSION = 0x4020;
        const uint MAIN_VERSION_SMARTCORD = 0x39FC;
        const uint PA60_VERSION = 0xEE84;
        const uint ANT_VERSION = 0x1820;
        /// <summary>
        /// Added to flash1's start address to find the word that holds the version pointer for
        /// antenna, expansion and laser shifter modules.
        /// </summary>
        const uint ANT_VERSION_OFFSET = 0x20;
        /// <summary>
        /// WiFi counterpart of ANT_VERSION_OFFSET in the same two-step version lookup.
        /// </summary>
        const uint WIFI_VERSION_OFFSET = 0x8020;
		const uint LPC_VERSION_OFFSET = 0x100;
        const uint XMEGA_VERSION = 0x00;
        /// <summary>
        /// Offset used by both XMEGA antenna version lookups.
        /// </summary>
        const uint XMEGA_VERSION_OFFSET = 0x1E8;
        
        // EEPROM revision
        const int EEPROM_REVISION_0 = 0;
        const int EEPROM_REVISION_1 = 1;

        const int WIRELESS_ITC_VERSION = 21984;
        
        // Boot and version addresses
        const uint LASER_SHIFTER_BOOT_VERSION = 0x08000200;
        const uint LASER_SHIFTER_VERSION = 0x08004200;
        const uint BOOTLOADER_VERSION = 0x200;
        const uint PA60_BOOT_VERSION = 0xF000;
        const uint XMEGA_BOOT_VERSION = 0x101E8;
        const uint MAIN_BASE_ADDRESS = 0x4000;
        
        // Wifi versions
        const uint WIFI_BOOT_VERSION = 0x08000200;
        const uint WIFI_VERSION = 0x0800C000;
        
        // DB binary locations
        const uint USER_DATABASE = 0x00;
        const uint USER_BACKUP_DATABASE_ADDRESS = 0xFC0000;
        const uint DATABASE_ADDRESS = 0x1F80000;
        
        // EEPROM Offsets
        const int EEPROM_PREF_SUPPORT_COUNT_OFFSET = 0x14;
        /// <summary>
        /// EEPROM header layout shared by the preference and error routines: preference count at
        /// 0x14, preference table pointer at 0x18, error count at 0x1C and error table pointer at
        /// 0x20.
        /// </summary>
        const int EEPROM_PREF_SUPPORT_POINTER_OFFSET = 0x18;
        const int EEPROM_ERROR_SUPPORT_COUNT_OFFSET = 0x1C;
        const int EEPROM_ERROR_SUPPORT_POINTER_OFFSET = 0x20;
        
        /// <summary>
        /// Start of the preference values in layouts before version 2; the error counts follow
        /// them.
        /// </summary>
        const int EEPROM_PREFERENCES_OFFSET = 0x00000024;
        /// <summary>
        /// Fixed start of the error counts from layout version 2 on.
        /// </summary>
        const int EEPROM_PREFERENCES_OFFSET_V2 = 0x000000C0;
        /// <summary>
        /// Subtracted from the absolute preference addresses in major 1 and 2 tables.
        /// </summary>
        const int EEPROM_BASE_ADDRESS = 0x14000000;

        // Opcode for entering uboot for XMEGA devices
        const byte BOOT_ENTER_TESTMODE = 8;

        /// <summary>
        /// Polls all devices through the device polling module.
        /// </summary>
        public uint[] PollAllDevices()
        {
            return dp.Poll();
        }
        #endregion
    }
}
