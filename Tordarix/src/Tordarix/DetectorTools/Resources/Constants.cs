#region Namespace
// -----------------------------------------------------------------------
// Values shared by the update and encryption code of Detector Tools.
// -----------------------------------------------------------------------
#endregion

namespace Tordarix.DetectorTools.Resources
{
    /// <summary>
    /// Divisions a program is released under; each has its own update folder.
    /// </summary>
    public enum DIVISION
    {
        TORDARIX,
        DALDANO
    }

    public static class Constants
    {
        /// <summary>
        /// Password of the error texts the update web service returns (IEncryption.EncryptString).
        /// </summary>
        public const string STRING_PASSWORD = "Tordarix-DT-Strings-7341";

        /// <summary>
        /// Password of the update packages the update web service returns (IEncryption.EncryptFile).
        /// </summary>
        public const string FIRMWARE_PASSWORD = "Tordarix-DT-Firmware-9052";
    }

    public static class CStructs
    {
        /// <summary>
        /// Version of a processor of a DetectorDevice.
        /// </summary>
        public struct VersionInfo
        {
        }
    }

    public static class CEnumerator
    {
        /// <summary>
        /// State of a processor's version against the released one.
        /// </summary>
        public enum VERSION_UPDATE
        {
        }

        /// <summary>
        /// Processors of a DetectorDevice.
        /// </summary>
        public enum DeviceProcessor
        {
            Main,
            GPS,
            Display,
            Receiver,
            Antenna,
            Audio,
            AudioFlash,
            USB
        }

        /// <summary>
        /// Codes of the tasks queued for a device.
        /// </summary>
        public enum DEVICE_TASK_CODE
        {
            NONE
        }
    }

    public static class CUtilities
    {
        /// <summary>
        /// Writes the new upgraded version to the settings file.
        /// </summary>
        public static void UpdateAppVersion(string version)
        {
            Properties.Settings.Default.AppVersion = version;
            Properties.Settings.Default.Save();
        }
    }
}
