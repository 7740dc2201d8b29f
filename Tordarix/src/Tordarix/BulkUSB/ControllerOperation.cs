namespace Tordarix.BulkUSB
{
    /// <summary>
    /// The operations BootDeviceController.ExecuteOperation performs on the current device.
    /// </summary>
    public enum ControllerOperation
    {
        GetVersion,
        Backup,
        Erase,
        Load,
        Read,
        Write,
        LoadRamcode,
        GetMasterVersion,
        SetMasterVersion,
        SetSerialNumber,
        GetPreferences,
        SetPreferences,
        SetPreferenceDefaults,
        CountDatabase,
        CountDatabase2,
        CountUserDatabase,
        ReadUserDatabase,
        ReadDefenderDatabase,
        LoadDefenderDatabase,
        VerifyDefenderDatabase,
        ReadDefenderDatabase2,
        LoadDefenderDatabase2,
        VerifyDefenderDatabase2,
        LoadUserDatabase,
        LoadFirmwareUpdate,
        LoadPSRFile,
        LoadBLCFile,
        ClearTrustedDevices,
        ReadPSKeys,
        ReadBLC,
        PollAllDevices,
        GetSupportedDevices
    }

    /// <summary>
    /// The module lists of a device that the DTInterim web service serves, sent as int.
    /// </summary>
    public enum ModuleType
    {
        TYPE_DEFAULT,
        TYPE_PRODUCTION,
        TYPE_UPDATEABLE,
        TYPE_UPDATEABLE_ALL
    }

    /// <summary>
    /// Error codes as the device stores them in its error table.
    /// </summary>
    public enum EEPROMError
    {
    }
}
