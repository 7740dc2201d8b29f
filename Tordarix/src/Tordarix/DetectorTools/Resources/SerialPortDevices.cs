/*
 * Defines plain data classes that XmlSerializer maps to and from XML describing devices: a device
 * record with its capabilities, module lists, ramcode blobs and images, plus supported-device
 * entries, modules, preferences with named values, and a BLE configuration table. Beyond their
 * properties, the only logic is the ToString overrides most classes carry, which return a display
 * text that list controls show. A device record holds its ramcode and image objects directly and
 * refers to modules by integer arrays.
 */
using System;
using System.Reflection;
using System.Windows;

using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using System.Net.NetworkInformation;

namespace Tordarix.DetectorTools.Resources
{           
    /// <summary>
    /// XmlRoot applies only when DeviceInfo is the document root; its element is then BulkDevice in
    /// the bulkdevices namespace, while the other classes here use no namespace.
    /// </summary>
    [XmlRoot("BulkDevice", Namespace = "bulkdevices", IsNullable = false)]
    public class DeviceInfo
    {
        [XmlElement] public int Id { get; set; }
        [XmlElement] public string Name { get; set; }        
        [XmlElement] public int ProductId { get; set; }
        [XmlElement] public int SecondaryId { get; set; }
        [XmlElement] public string SNPrefix { get; set; }
        [XmlElement] public int SNLength { get; set; }        
        [XmlElement] public bool SupportsDatabase { get; set; }
        [XmlElement] public bool SupportsBluetooth { get; set; }
        [XmlElement] public bool SupportsBluetoothLE { get; set; }
        [XmlElement] public bool SupportsRamcode { get; set; }
        [XmlElement] public bool SupportsPreferences { get; set; }
        [XmlElement] public bool SupportsMasterVersion { get; set; }
        [XmlElement] public bool SupportsDynamicDeviceLoad { get; set; }
        [XmlElement] public string DatabaseType { get; set; }
        [XmlElement] public string DatabaseFileType { get; set; }
        [XmlElement] public string BluetoothModelNo { get; set; }
        [XmlElement] public string BluetoothName { get; set; }        
        /// <summary>
        /// XmlElement on an array writes each item as a repeated element with no wrapper, e.g.
        /// Modules {1, 2} becomes &lt;Modules&gt;1&lt;/Modules&gt;&lt;Modules&gt;2&lt;/Modules&gt;;
        /// the same holds for the other int arrays below.
        /// </summary>
        [XmlElement] public int[] Modules { get; set; } //defines device
        [XmlElement] public int[] ProductionModules { get; set; }
        [XmlElement] public string AlternateRamcodeLoadAddress { get; set; }
        /// <summary>
        /// Nested items are named after this property, not BulkDeviceRamcode, since XmlRoot is
        /// ignored for objects that are not the root.
        /// </summary>
        [XmlElement] public Ramcode[] Ramcode { get; set; }
        [XmlElement] public bool DeviceHas12VPower { get; set; }
        [XmlElement] public int[] DefaultModules { get; set; } //used for Installer
        [XmlElement] public int[] UpdateableModules { get; set; } //used for Installer
        [XmlElement] public int[] UpdateableAllModules { get; set; } //used by most devices
        [XmlElement] public bool Requires12Volts { get; set; }
        [XmlElement] public int BrandImage { get; set; }
        [XmlElement] public int BannerImage { get; set; }
        [XmlElement] public int ConnectedImage { get; set; }
        [XmlElement] public DeviceImage[] Images { get; set; }
        [XmlElement] public bool SupportDTP { get; set; }
        [XmlElement] public bool SupportENT { get; set; }
        [XmlElement] public bool SupportSNP { get; set; }
        [XmlElement] public bool WinSupport { get; set; }
        [XmlElement] public bool OSXSupport { get; set; }
        [XmlElement] public int DbRegistered { get; set; }
        [XmlElement] public int BrandId { get; set; }
        [XmlElement] public bool SupportsWifi { get; set; }

        /// <summary>
        /// Returns Name, which is null if the XML lacked that element.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A lighter entry holding only identity, brand and per-platform support flags.
    /// </summary>
    [XmlRoot("SupportedBulkDevices", Namespace = "", IsNullable = false)]
    public class SupportedDeviceInfo
    {
        [XmlElement] public int Id { get; set; }
        [XmlElement] public string Name { get; set; }
        [XmlElement] public int BrandId { get; set; }

        [XmlElement] public bool SupportedOnWindows { get; set; }
        [XmlElement] public bool SupportedOnOSX { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    [XmlRoot("BulkDeviceRamcode", Namespace = "", IsNullable = false)]
    public class Ramcode
    {
        [XmlElement]
        public int Id { get; set; }
        [XmlElement]
        public string Name { get; set; }
        [XmlElement]
        public string Data { get; set; } //string
        /// <summary>
        /// XmlSerializer writes a byte array as base64 text.
        /// </summary>
        [XmlElement]
        public byte[] baData { get; set; }
        /// <summary>
        /// Carries no attribute but, being a public read/write property, is still serialized as an
        /// element.
        /// </summary>
        public string File { get; set; } //loaded

        public override string ToString()
        {
            return Name;
        }
    }

    [XmlRoot("BulkDeviceRamModule", Namespace = "", IsNullable = false)]
    public class RamModule
    {
        [XmlElement] public int Id { get; set; }
        [XmlElement] public string Name { get; set; }
        [XmlElement] public int Number { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Serializable also allows runtime binary serialization; it is the only class here with that
    /// attribute.
    /// </summary>
    [Serializable, XmlRoot("BulkDeviceImage", Namespace = "", IsNullable = false)]
    public class DeviceImage
    {
        [XmlElement] public int BrandId { get; set; }
        [XmlElement] public int Id { get; set; }
        /// <summary>
        /// XmlSerializer writes a char as its numeric code, e.g. 'A' as 65.
        /// </summary>
        [XmlElement] public char IType { get; set; }
        [XmlElement] public string IDescription { get; set; }
        [XmlElement] public byte[] IData { get; set; }
        [XmlElement] public string IURL { get; set; } //website
        [XmlElement] public string ITip { get; set; } //mouse over tip
        [XmlElement] public string IFileName { get; set; } //ColdBurn.jpg
        [XmlElement] public string IFullName { get; set; } //Display\\Detectors\\<brand>\\<model>\\ColdBurn.jpg
        [XmlElement] public string IFileExt { get; set; } //.jpg

        /// <summary>
        /// Images are listed by IDescription.
        /// </summary>
        public override string ToString()
        {
            return IDescription;
        }
    }

    [XmlRoot("BulkDeviceModule", Namespace = "", IsNullable = false)]
    public class Module
    {        
        [XmlElement] public int Id { get; set; }
        [XmlElement] public int ModuleNo { get; set; }
        [XmlElement] public string Name { get; set; }
        [XmlElement] public string FriendlyName { get; set; }
        [XmlElement] public bool SupportsBackup { get; set; }
        [XmlElement] public bool SupportsErase { get; set; }
        [XmlElement] public bool SupportsGetVersion { get; set; }
        [XmlElement] public bool SupportsLoad { get; set; }
        [XmlElement] public bool SupportsRead { get; set; }
        [XmlElement] public bool SupportsWrite { get; set; }
        [XmlElement] public string FileExtension { get; set; }
        [XmlElement] public string CurrentVersion { get; set; }
        [XmlElement] public string DbVersion { get; set; }

        /// <summary>
        /// Returns FriendlyName rather than Name.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }
    }

    [XmlRoot("BulkDevicePreferenceValue", Namespace = "", IsNullable = false)]
    public class PreferenceValue
    {
        /// <summary>
        /// One named choice for a Preference, paired with an unsigned 32-bit Value.
        /// </summary>
        [XmlElement] public string Name { get; set; }
        [XmlElement] public uint Value { get; set; }
    }

    [XmlRoot("BulkDevicePreference", Namespace = "", IsNullable = false)]
    public class Preference
    {
        [XmlElement] public int Id { get; set; }
        [XmlElement] public string Name { get; set; }
        [XmlElement] public int OptionType { get; set; }
        /// <summary>
        /// Mask, Offset, Current and Default are unsigned 32-bit, while Maximum, Minimum and Step
        /// are bytes limited to 0–255; XML values outside those ranges make deserialization fail.
        /// </summary>
        [XmlElement] public uint Mask { get; set; }
        [XmlElement] public uint Offset { get; set; }
        [XmlElement] public uint Current { get; set; }
        [XmlElement] public uint Default { get; set; }
        [XmlElement] public byte Maximum { get; set; }
        [XmlElement] public byte Minimum { get; set; }
        [XmlElement] public byte Step { get; set; }
        [XmlElement] public PreferenceValue[] Values { get; set; }
    }

    /// <summary>
    /// Both members are kept as plain strings; nothing here parses Table.
    /// </summary>
    [XmlRoot("BulkDeviceBleConfigTable", Namespace = "", IsNullable = false)]
    public class BleConfigTable
    {
        [XmlElement] public string Version { get; set; }
        [XmlElement] public string Table { get; set; }
    }   
}
