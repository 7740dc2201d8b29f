/*
 * Turns DataRow results from stored procedures into model objects: device info, images, supported
 * devices, preferences, BLE tables, RAM modules, modules and ramcodes. Each object-returning
 * Populate method first creates a default object. It then copies a field only when that column
 * exists in the row's table and is not DBNull, so a missing or null column leaves the property at
 * the model constructor's value. A null row returns an untouched default object; PopulateImageData
 * returns null instead. Flag columns are read as text and mapped by ConvertToBoolean, and the
 * image and ramcode payload columns accept either Base64 text or raw bytes.
 */
using System;
using System.Data;
using Tordarix.DetectorTools.Resources;

namespace Tordarix.BulkUSB.Data
{
    public class DataMaster
    {
        /// <summary>
        /// Column names differ from property names in several places: DeviceRID feeds Id, BImgId
        /// feeds BannerImage and CImgId feeds ConnectedImage. IsENTSupported, IsSNPSupported and
        /// IsDTPSupported feed SupportENT, SupportSNP and SupportDTP, and WinSup and OSXSup feed
        /// WinSupport and OSXSupport. If a procedure renames a column, the matching property
        /// silently keeps its default.
        /// </summary>
        public static DeviceInfo PopulateActiveDeviceObject(DataRow dr)
        {
            DeviceInfo info = new DeviceInfo();
            // Scratch text for each flag column; it is reassigned before every use, so no value
            // carries over from one column to the next.
            string tmp = string.Empty;
            if (dr != null)
            {
                // Convert.ToInt32 accepts any numeric column type, and throws if the value is
                // outside Int32 range or is text that does not parse as a number.
                if (dr.Table.Columns.Contains("DeviceRID") && dr["DeviceRID"] != DBNull.Value)
                {
                    info.Id = Convert.ToInt32(dr["DeviceRID"]);
                }
                if (dr.Table.Columns.Contains("SecondaryId") && dr["SecondaryId"] != DBNull.Value)
                {
                    info.SecondaryId = Convert.ToInt32(dr["secondaryId"]);
                }
                if (dr.Table.Columns.Contains("Name") && dr["Name"] != DBNull.Value)
                {
                    // Copied with Convert.ToString, so a numeric column still yields its text
                    // form.
                    info.Name = Convert.ToString(dr["Name"]);
                }
                if (dr.Table.Columns.Contains("ProductId") && dr["ProductId"] != DBNull.Value)
                {
                    info.ProductId = Convert.ToInt32(dr["ProductId"]);
                }
                if (dr.Table.Columns.Contains("SNPrefix") && dr["SNPrefix"] != DBNull.Value)
                {
                    info.SNPrefix = Convert.ToString(dr["SNPrefix"]);
                }
                if (dr.Table.Columns.Contains("DatabaseType") && dr["DatabaseType"] != DBNull.Value)
                {
                    info.DatabaseType = Convert.ToString(dr["DatabaseType"]);
                }
                if (dr.Table.Columns.Contains("DatabaseFileType") && dr["DatabaseFileType"] != DBNull.Value)
                {
                    info.DatabaseFileType = Convert.ToString(dr["DatabaseFileType"]);
                }
                // Flags go through ConvertToBoolean, so 1 or true sets the flag, while any other
                // text, such as 2 or yes, leaves it false.
                if (dr.Table.Columns.Contains("SupportsDatabase") && dr["SupportsDatabase"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsDatabase"]);
                    info.SupportsDatabase = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsBluetooth") && dr["SupportsBluetooth"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsBluetooth"]);
                    info.SupportsBluetooth = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsBluetoothLE") && dr["SupportsBluetoothLE"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsBluetoothLE"]);
                    info.SupportsBluetoothLE = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("BluetoothModelNo") && dr["BluetoothModelNo"] != DBNull.Value)
                {
                    info.BluetoothModelNo = Convert.ToString(dr["BluetoothModelNo"]);
                }
                if (dr.Table.Columns.Contains("BluetoothName") && dr["BluetoothName"] != DBNull.Value)
                {
                    info.BluetoothName = Convert.ToString(dr["BluetoothName"]);
                }
                if (dr.Table.Columns.Contains("SupportsRamcode") && dr["SupportsRamcode"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsRamcode"]);
                    info.SupportsRamcode = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsPreferences") && dr["SupportsPreferences"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsPreferences"]);
                    info.SupportsPreferences = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsMasterVersion") && dr["SupportsMasterVersion"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsMasterVersion"]);
                    info.SupportsMasterVersion = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsDynamicDeviceLoad") && dr["SupportsDynamicDeviceLoad"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsDynamicDeviceLoad"]);
                    info.SupportsDynamicDeviceLoad = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("Requires12Volts") && dr["Requires12Volts"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["Requires12Volts"]);
                    info.Requires12Volts = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("BImgId") && dr["BImgId"] != DBNull.Value)
                {
                    info.BannerImage = Convert.ToInt32(dr["BImgId"]);
                }
                if (dr.Table.Columns.Contains("CImgId") && dr["CImgId"] != DBNull.Value)
                {
                    info.ConnectedImage = Convert.ToInt32(dr["CImgId"]);
                }
                if (dr.Table.Columns.Contains("IsENTSupported") && dr["IsENTSupported"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["IsENTSupported"]);
                    info.SupportENT = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("IsSNPSupported") && dr["IsSNPSupported"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["IsSNPSupported"]);
                    info.SupportSNP = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("IsDTPSupported") && dr["IsDTPSupported"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["IsDTPSupported"]);
                    info.SupportDTP = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("WinSup") && dr["WinSup"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["WinSup"]);
                    info.WinSupport = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("OSXSup") && dr["OSXSup"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["OSXSup"]);
                    info.OSXSupport = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("BrandId") && dr["BrandId"] != DBNull.Value)
                {
                    info.BrandId = Convert.ToInt32(dr["BrandId"]);
                }
                // Kept as text with no parsing into a number, so the address keeps whatever format
                // the column holds.
                if (dr.Table.Columns.Contains("AlternateRamcodeLoadAddress") && dr["AlternateRamcodeLoadAddress"] != DBNull.Value)
                {
                    info.AlternateRamcodeLoadAddress = Convert.ToString(dr["AlternateRamcodeLoadAddress"]);
                }
            }
            return info;
        }

        /// <summary>
        /// ImgType goes through Convert.ToChar, which throws FormatException for a string that is
        /// not exactly one character long.
        /// </summary>
        public static DeviceImage PopulateImageObject(DataRow dr)
        {
            DeviceImage image = new DeviceImage();
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("ImageId") && dr["ImageId"] != DBNull.Value)
                {
                    image.Id = Convert.ToInt32(dr["ImageId"]);
                }
                if (dr.Table.Columns.Contains("ImgType") && dr["ImgType"] != DBNull.Value)
                {
                    image.IType = Convert.ToChar(dr["ImgType"]);
                }
                if (dr.Table.Columns.Contains("Description") && dr["Description"] != DBNull.Value)
                {
                    image.IDescription = Convert.ToString(dr["Description"]);
                }
                if (dr.Table.Columns.Contains("FileName") && dr["FileName"] != DBNull.Value)
                {
                    image.IFileName = Convert.ToString(dr["FileName"]);
                }
                if (dr.Table.Columns.Contains("FileExt") && dr["FileExt"] != DBNull.Value)
                {
                    image.IFileExt = Convert.ToString(dr["FileExt"]);
                }
                if (dr.Table.Columns.Contains("URL") && dr["URL"] != DBNull.Value)
                {
                    image.IURL = Convert.ToString(dr["URL"]);
                }
                if (dr.Table.Columns.Contains("Tip") && dr["Tip"] != DBNull.Value)
                {
                    image.ITip = Convert.ToString(dr["Tip"]);
                }
                // IData may arrive as Base64 text or as a binary column; the runtime type of the
                // cell picks the path.
                if (dr.Table.Columns.Contains("IData") && dr["IData"] != DBNull.Value)
                {
                    if (dr["IData"].GetType() == typeof(string))
                    {
                        // Convert.FromBase64String throws FormatException for text that is not
                        // valid Base64, for example abc, whose length is not a multiple of four.
                        image.IData = Convert.FromBase64String((string)dr["IData"]);
                    }
                    else
                    {
                        // Any non-string type other than byte[] makes this cast throw
                        // InvalidCastException.
                        image.IData = (byte[])dr["IData"];
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// Maps the shorter supported-device row; its platform columns are WindowsSup and MacSup,
        /// not WinSup and OSXSup as in the active-device row, and they feed SupportedOnWindows and
        /// SupportedOnOSX.
        /// </summary>
        public static SupportedDeviceInfo PopulateSupportedDeviceObject(DataRow dr)
        {
            SupportedDeviceInfo info = new SupportedDeviceInfo();
            string tmp = string.Empty;
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("DeviceRID") && dr["DeviceRID"] != DBNull.Value)
                {
                    info.Id = Convert.ToInt32(dr["DeviceRID"]);
                }
                if (dr.Table.Columns.Contains("Name") && dr["Name"] != DBNull.Value)
                {
                    info.Name = Convert.ToString(dr["Name"]);
                }
                if (dr.Table.Columns.Contains("BrandId") && dr["BrandId"] != DBNull.Value)
                {
                    info.BrandId = Convert.ToInt32(dr["BrandId"]);
                }
                if (dr.Table.Columns.Contains("WindowsSup") && dr["WindowsSup"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["WindowsSup"]);
                    info.SupportedOnWindows = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("MacSup") && dr["MacSup"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["MacSup"]);
                    info.SupportedOnOSX = ConvertToBoolean(tmp);
                }
            }
            return info;
        }

        /// <summary>
        /// Maps only PreferenceId and Name; any other column in the row is ignored.
        /// </summary>
        public static Preference PopulatePreferenceObject(DataRow dr)
        {
            Preference pref = new Preference();
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("PreferenceId") && dr["PreferenceId"] != DBNull.Value)
                {
                    pref.Id = Convert.ToInt32(dr["PreferenceId"]);
                }
                if (dr.Table.Columns.Contains("Name") && dr["Name"] != DBNull.Value)
                {
                    pref.Name = Convert.ToString(dr["Name"]);
                }
            }
            return pref;
        }

        /// <summary>
        /// VersionId is read with Convert.ToString, so a numeric id becomes its text form, e.g. 7
        /// becomes "7"; Content goes to Table unchanged.
        /// </summary>
        public static BleConfigTable PopulateBleTableObject(DataRow dr)
        {
            BleConfigTable table = new BleConfigTable();
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("VersionId") && dr["VersionId"] != DBNull.Value)
                {
                    table.Version = Convert.ToString(dr["VersionId"]);
                }
                if (dr.Table.Columns.Contains("Content") && dr["Content"] != DBNull.Value)
                {
                    table.Table = Convert.ToString(dr["Content"]);
                }
            }
            return table;
        }

        /// <summary>
        /// RamModuleId, ModuleName and ModuleNumber feed Id, Name and Number; ModuleNumber must be
        /// numeric or Convert.ToInt32 throws.
        /// </summary>
        public static RamModule PopulateRamModuleObject(DataRow dr)
        {
            RamModule module = new RamModule();
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("RamModuleId") && dr["RamModuleId"] != DBNull.Value)
                {
                    module.Id = Convert.ToInt32(dr["RamModuleId"]);
                }
                if (dr.Table.Columns.Contains("ModuleName") && dr["ModuleName"] != DBNull.Value)
                {
                    module.Name = Convert.ToString(dr["ModuleName"]);
                }
                if (dr.Table.Columns.Contains("ModuleNumber") && dr["ModuleNumber"] != DBNull.Value)
                {
                    module.Number = Convert.ToInt32(dr["ModuleNumber"]);
                }
            }
            return module;
        }

        /// <summary>
        /// Maps a module row and its six Supports flags, each through ConvertToBoolean, so an
        /// unrecognised flag text reads as false.
        /// </summary>
        public static Module PopulateModuleObject(DataRow dr)
        {
            string tmp = string.Empty;
            Module module = new Module();
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("ModuleId") && dr["ModuleId"] != DBNull.Value)
                {
                    module.Id = Convert.ToInt32(dr["ModuleId"]);
                }
                if (dr.Table.Columns.Contains("ModuleNo") && dr["ModuleNo"] != DBNull.Value)
                {
                    module.ModuleNo = Convert.ToInt32(dr["ModuleNo"]);
                }
                if (dr.Table.Columns.Contains("Name") && dr["Name"] != DBNull.Value)
                {
                    module.Name = Convert.ToString(dr["Name"]);
                }
                if (dr.Table.Columns.Contains("FriendlyName") && dr["FriendlyName"] != DBNull.Value)
                {
                    module.FriendlyName = Convert.ToString(dr["FriendlyName"]);
                }
                if (dr.Table.Columns.Contains("FileExtension") && dr["FileExtension"] != DBNull.Value)
                {
                    module.FileExtension = Convert.ToString(dr["FileExtension"]);
                }
                if (dr.Table.Columns.Contains("SupportsGetVersion") && dr["SupportsGetVersion"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsGetVersion"]);
                    module.SupportsGetVersion = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsBackup") && dr["SupportsBackup"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsBackup"]);
                    module.SupportsBackup = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsErase") && dr["SupportsErase"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsErase"]);
                    module.SupportsErase = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsLoad") && dr["SupportsLoad"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsLoad"]);
                    module.SupportsLoad = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsRead") && dr["SupportsRead"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsRead"]);
                    module.SupportsRead = ConvertToBoolean(tmp);
                }
                if (dr.Table.Columns.Contains("SupportsWrite") && dr["SupportsWrite"] != DBNull.Value)
                {
                    tmp = Convert.ToString(dr["SupportsWrite"]);
                    module.SupportsWrite = ConvertToBoolean(tmp);
                }
            }
            return module;
        }

        /// <summary>
        /// Id, Name and the Data payload each keep their defaults when their column is absent or
        /// DBNull.
        /// </summary>
        public static Ramcode PopulateRamcodeObject(DataRow dr)
        {
            Ramcode ramCode = new Ramcode();
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("RamcodeID") && dr["RamcodeID"] != DBNull.Value)
                {
                    ramCode.Id = Convert.ToInt32(dr["RamcodeID"]);
                }
                if (dr.Table.Columns.Contains("Name") && dr["Name"] != DBNull.Value)
                {
                    ramCode.Name = Convert.ToString(dr["Name"]);
                }
                // Data follows the same two forms as the image column: Base64 text is decoded and
                // anything else is cast to byte[]. baData receives the bytes in both cases, and Data
                // their Base64 text.
                if (dr.Table.Columns.Contains("Data") && dr["Data"] != DBNull.Value)
                {
                    if (dr["Data"].GetType() == typeof(string))
                    {
                        ramCode.baData = Convert.FromBase64String((string)dr["Data"]);
                        // Re-encoding the decoded bytes leaves Data in standard Base64 with no
                        // whitespace, even if the stored text contained line breaks.
                        ramCode.Data = Convert.ToBase64String(ramCode.baData);
                    }
                    else
                    {
                        ramCode.baData = (byte[])dr["Data"];
                        ramCode.Data = Convert.ToBase64String(ramCode.baData);
                    }
                }
            }
            return ramCode;
        }

        /// <summary>
        /// Returns the raw IData bytes, or null when the row is null or the column is absent or
        /// DBNull. Unlike PopulateImageObject it only casts, so the column must hold byte[]; Base64
        /// text makes the cast throw InvalidCastException.
        /// </summary>
        public static byte[] PopulateImageData(DataRow dr)
        {            
            if (dr != null)
            {
                if (dr.Table.Columns.Contains("IData") && dr["IData"] != DBNull.Value)
                {
                    return (byte[])dr["IData"];
                }
            }
            return null;
        }

        /// <summary>
        /// Exactly "0" and "1" go through Convert.ToInt32 and then Convert.ToBoolean, giving false
        /// and true. Only the lowercase strings true and false are parsed as text. Anything else,
        /// including an empty string, null, yes or " 1" with a leading space, returns false without
        /// throwing.
        /// </summary>
        static bool ConvertToBoolean(string columnValue)
        {
            return (columnValue == "0" || columnValue == "1") ? Convert.ToBoolean(Convert.ToInt32(columnValue)) : (columnValue == "true" || columnValue == "false") ? Convert.ToBoolean(columnValue) : false;
        }
    }
}
