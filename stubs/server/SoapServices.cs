// Stand-in for the vendor's web services, S3 bucket and WebDAV folder; not the real thing.
// These are the web methods of its two SOAP services, DTInterim and DTUpdates, as far as the
// library calls them. Each answer is computed from the request and the data files.

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Ionic.Zip;
using Newtonsoft.Json;
using Tordarix.BulkUSB;
using Tordarix.DetectorTools.Resources;

namespace Tordarix.Stubs.Server
{
    /// <summary>
    /// A request the service cannot take at all (unknown method, missing parameter); it is
    /// answered with a SOAP fault.
    /// </summary>
    public class SoapFaultException : Exception
    {
        public SoapFaultException(string message) : base(message) { }
    }

    /// <summary>
    /// A request the service takes but cannot serve; its message is the method's error text.
    /// </summary>
    public class ServiceErrorException : Exception
    {
        public ServiceErrorException(string message) : base(message) { }
    }

    /// <summary>
    /// The answer of a web method: its error text ("" on success) and its ref parameters in
    /// order. A null value is written as xsi:nil.
    /// </summary>
    public class SoapAnswer
    {
        public SoapAnswer()
        {
            Result = string.Empty;
            Parameters = new List<KeyValuePair<string, object>>();
        }

        public string Result { get; set; }

        public List<KeyValuePair<string, object>> Parameters { get; private set; }

        public void Add(string name, object value)
        {
            Parameters.Add(new KeyValuePair<string, object>(name, value));
        }
    }

    /// <summary>
    /// Reads the parameters of a wrapped request element.
    /// </summary>
    internal static class SoapParameters
    {
        public static string Text(XmlElement request, string name)
        {
            foreach (XmlNode node in request.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == name)
                {
                    return node.InnerText;
                }
            }
            throw new SoapFaultException("Missing parameter: " + name);
        }

        public static int Int(XmlElement request, string name)
        {
            int value;
            if (!int.TryParse(Text(request, name), out value))
            {
                throw new SoapFaultException("Parameter is not a number: " + name);
            }
            return value;
        }
    }

    /// <summary>
    /// DTInterim: the device catalogue (device.edb), images and supported devices as DataSet XML.
    /// </summary>
    public class DTInterimService
    {
        public const string Namespace = "http://localhost/DetectorToolsWS/DTInterim.asmx";

        private readonly ServerData data;

        public DTInterimService(ServerData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Runs a web method; unknown methods throw SoapFaultException.
        /// </summary>
        public SoapAnswer Invoke(string operation, XmlElement request)
        {
            SoapAnswer answer = new SoapAnswer();
            try
            {
                switch (operation)
                {
                    case "GetAllActiveDevices":
                        answer.Add("xmlDevices", ActiveDevices());
                        break;
                    case "GetAllModules":
                        answer.Add("xmlModules", Modules(data.Catalogue.Modules));
                        break;
                    case "GetAllPreferences":
                        answer.Add("xmlPreferences", Preferences());
                        break;
                    case "GetBLEConfigTables":
                        answer.Add("xmlBLE", BleConfigTables());
                        break;
                    case "GetDefaultImages":
                        answer.Add("xmlImages", Images(data.Images.Default));
                        break;
                    case "GetDeviceImages":
                        answer.Add("xmlImages", DeviceImages(SoapParameters.Int(request, "n_DeviceId")));
                        break;
                    case "GetDeviceRamcode":
                        answer.Add("xmlRamcode", Ramcode(SoapParameters.Int(request, "n_DeviceId")));
                        break;
                    case "GetDeviceModules":
                        answer.Add("xmlModules", DeviceModules(SoapParameters.Int(request, "n_DeviceId"),
                            SoapParameters.Int(request, "n_ModuleType")));
                        break;
                    case "GetSupportedDevices":
                        answer.Add("xmlSupDevices", SupportedDevices());
                        break;
                    default:
                        throw new SoapFaultException("Web method not served: " + operation);
                }
            }
            catch (ServiceErrorException ex)
            {
                answer.Result = ex.Message;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                answer.Result = "Data not available: " + ex.Message;
            }
            return answer;
        }

        #region Web methods

        private string ActiveDevices()
        {
            DataTable table = new DataTable("Device");
            table.Columns.Add("DeviceRID", typeof(int));
            table.Columns.Add("SecondaryId", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("ProductId", typeof(int));
            table.Columns.Add("SNPrefix", typeof(string));
            table.Columns.Add("DatabaseType", typeof(string));
            table.Columns.Add("DatabaseFileType", typeof(string));
            table.Columns.Add("SupportsDatabase", typeof(bool));
            table.Columns.Add("SupportsBluetooth", typeof(bool));
            table.Columns.Add("SupportsBluetoothLE", typeof(bool));
            table.Columns.Add("BluetoothModelNo", typeof(string));
            table.Columns.Add("BluetoothName", typeof(string));
            table.Columns.Add("SupportsRamcode", typeof(bool));
            table.Columns.Add("SupportsPreferences", typeof(bool));
            table.Columns.Add("SupportsMasterVersion", typeof(bool));
            table.Columns.Add("SupportsDynamicDeviceLoad", typeof(bool));
            table.Columns.Add("Requires12Volts", typeof(bool));
            table.Columns.Add("BImgId", typeof(int));
            table.Columns.Add("CImgId", typeof(int));
            table.Columns.Add("IsENTSupported", typeof(bool));
            table.Columns.Add("IsSNPSupported", typeof(bool));
            table.Columns.Add("IsDTPSupported", typeof(bool));
            table.Columns.Add("WinSup", typeof(bool));
            table.Columns.Add("OSXSup", typeof(bool));
            table.Columns.Add("BrandId", typeof(int));
            table.Columns.Add("AlternateRamcodeLoadAddress", typeof(string));

            List<DeviceImages> images = data.Images.Devices ?? new List<DeviceImages>();
            foreach (DeviceInfo d in data.Catalogue.Devices)
            {
                DeviceImages own = images.FirstOrDefault(i => i.SecondaryId == d.SecondaryId);
                table.Rows.Add(d.Id, d.SecondaryId, d.Name, d.ProductId, d.SNPrefix, d.DatabaseType,
                    d.DatabaseFileType, d.SupportsDatabase, d.SupportsBluetooth, d.SupportsBluetoothLE,
                    d.BluetoothModelNo, d.BluetoothName, d.SupportsRamcode, d.SupportsPreferences,
                    d.SupportsMasterVersion, d.SupportsDynamicDeviceLoad, d.Requires12Volts,
                    own != null ? (object)own.BannerImage : null, own != null ? (object)own.ConnectedImage : null,
                    d.SupportENT, d.SupportSNP, d.SupportDTP, d.WinSupport, d.OSXSupport, d.BrandId,
                    d.AlternateRamcodeLoadAddress);
            }
            return ToXml("Devices", table);
        }

        private static string Modules(IEnumerable<Module> modules)
        {
            DataTable table = new DataTable("Module");
            table.Columns.Add("ModuleId", typeof(int));
            table.Columns.Add("ModuleNo", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("FriendlyName", typeof(string));
            table.Columns.Add("FileExtension", typeof(string));
            table.Columns.Add("SupportsGetVersion", typeof(bool));
            table.Columns.Add("SupportsBackup", typeof(bool));
            table.Columns.Add("SupportsErase", typeof(bool));
            table.Columns.Add("SupportsLoad", typeof(bool));
            table.Columns.Add("SupportsRead", typeof(bool));
            table.Columns.Add("SupportsWrite", typeof(bool));

            foreach (Module m in modules)
            {
                table.Rows.Add(m.Id, m.ModuleNo, m.Name, m.FriendlyName, m.FileExtension, m.SupportsGetVersion,
                    m.SupportsBackup, m.SupportsErase, m.SupportsLoad, m.SupportsRead, m.SupportsWrite);
            }
            return ToXml("Modules", table);
        }

        /// <summary>
        /// The modules of a device for a ModuleType: 0 its modules, 1 its production modules,
        /// 2 its modules that support load, 3 those that support load and backup.
        /// </summary>
        private string DeviceModules(int secondaryId, int moduleType)
        {
            DeviceDatabase catalogue = data.Catalogue;
            DeviceInfo device = FindDevice(catalogue, secondaryId);

            int[] ids = (moduleType == 1 ? device.ProductionModules : device.Modules) ?? new int[0];
            List<Module> modules = new List<Module>();
            foreach (int id in ids)
            {
                Module m = catalogue.Modules.FirstOrDefault(c => c.Id == id);
                if (m != null)
                {
                    modules.Add(m);
                }
            }

            switch (moduleType)
            {
                case 0:
                case 1:
                    return Modules(modules);
                case 2:
                    return Modules(modules.Where(m => m.SupportsLoad));
                case 3:
                    return Modules(modules.Where(m => m.SupportsLoad && m.SupportsBackup));
                default:
                    throw new ServiceErrorException("Unknown module type: " + moduleType);
            }
        }

        private string Preferences()
        {
            DataTable table = new DataTable("Preference");
            table.Columns.Add("PreferenceId", typeof(int));
            table.Columns.Add("Name", typeof(string));

            foreach (Preference p in data.Catalogue.Preferences)
            {
                table.Rows.Add(p.Id, p.Name);
            }
            return ToXml("Preferences", table);
        }

        private string BleConfigTables()
        {
            DataTable table = new DataTable("BLEConfigTable");
            table.Columns.Add("VersionId", typeof(string));
            table.Columns.Add("Content", typeof(string));

            foreach (BleConfigTable t in data.Catalogue.BleConfigTables ?? new List<BleConfigTable>())
            {
                table.Rows.Add(t.Version, t.Table);
            }
            return ToXml("BLEConfigTables", table);
        }

        private string Ramcode(int secondaryId)
        {
            DeviceInfo device = FindDevice(data.Catalogue, secondaryId);

            DataTable table = new DataTable("Ramcode");
            table.Columns.Add("RamcodeID", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Data", typeof(string));

            foreach (Ramcode r in device.Ramcode ?? new Ramcode[0])
            {
                table.Rows.Add(r.Id, r.Name, r.Data);
            }
            return ToXml("Ramcodes", table);
        }

        private string DeviceImages(int secondaryId)
        {
            FindDevice(data.Catalogue, secondaryId);
            DeviceImages own = (data.Images.Devices ?? new List<DeviceImages>())
                .FirstOrDefault(i => i.SecondaryId == secondaryId);
            return Images(own != null ? own.Images : null);
        }

        private string Images(IEnumerable<ImageEntry> images)
        {
            DataTable table = new DataTable("Image");
            table.Columns.Add("ImageId", typeof(int));
            table.Columns.Add("ImgType", typeof(string));
            table.Columns.Add("Description", typeof(string));
            table.Columns.Add("FileName", typeof(string));
            table.Columns.Add("FileExt", typeof(string));
            table.Columns.Add("URL", typeof(string));
            table.Columns.Add("Tip", typeof(string));
            table.Columns.Add("IData", typeof(byte[]));

            foreach (ImageEntry i in images ?? new List<ImageEntry>())
            {
                byte[] bytes = File.ReadAllBytes(data.PathOf(Path.Combine("images", i.FileName)));
                table.Rows.Add(i.Id, i.Type, i.Description, i.FileName, Path.GetExtension(i.FileName), i.Url,
                    i.Tip, bytes);
            }
            return ToXml("Images", table);
        }

        /// <summary>
        /// The catalogue's devices, then those of supported.json.
        /// </summary>
        private string SupportedDevices()
        {
            DataTable table = new DataTable("SupportedDevice");
            table.Columns.Add("DeviceRID", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("BrandId", typeof(int));
            table.Columns.Add("WindowsSup", typeof(bool));
            table.Columns.Add("MacSup", typeof(bool));

            foreach (DeviceInfo d in data.Catalogue.Devices)
            {
                table.Rows.Add(d.Id, d.Name, d.BrandId, d.WinSupport, d.OSXSupport);
            }
            foreach (SupportedDevice d in data.SupportedDevices)
            {
                table.Rows.Add(d.Id, d.Name, d.BrandId, d.WindowsSup, d.MacSup);
            }
            return ToXml("SupportedDevices", table);
        }

        #endregion

        private static DeviceInfo FindDevice(DeviceDatabase catalogue, int secondaryId)
        {
            DeviceInfo device = catalogue.Devices.FirstOrDefault(d => d.SecondaryId == secondaryId);
            if (device == null)
            {
                throw new ServiceErrorException("Unknown device: " + secondaryId);
            }
            return device;
        }

        private static string ToXml(string name, DataTable table)
        {
            DataSet set = new DataSet(name);
            set.Tables.Add(table);
            using (StringWriter writer = new StringWriter())
            {
                set.WriteXml(writer);
                return writer.ToString();
            }
        }
    }

    /// <summary>
    /// DTUpdates: program versions and update packages from programs.json. Error texts are
    /// encrypted with Constants.STRING_PASSWORD.
    /// </summary>
    public class DTUpdatesService
    {
        public const string Namespace = "http://localhost/DetectorToolsWS/DTUpdates.asmx";

        private readonly ServerData data;

        public DTUpdatesService(ServerData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Runs a web method; unknown methods throw SoapFaultException.
        /// </summary>
        public SoapAnswer Invoke(string operation, XmlElement request)
        {
            SoapAnswer answer = new SoapAnswer();
            try
            {
                switch (operation)
                {
                    case "CheckForUpdates":
                        answer.Add("blCurrent", CheckForUpdates(SoapParameters.Text(request, "strProgram"),
                            SoapParameters.Text(request, "strVersion")));
                        break;
                    case "GetUpdates":
                        answer.Add("baEncZip", GetUpdates(SoapParameters.Text(request, "strProgram")));
                        break;
                    default:
                        throw new SoapFaultException("Web method not served: " + operation);
                }
            }
            catch (ServiceErrorException ex)
            {
                answer.Result = IEncryption.EncryptString(ex.Message, Constants.STRING_PASSWORD);
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
                answer.Result = IEncryption.EncryptString("Data not available: " + ex.Message, Constants.STRING_PASSWORD);
            }
            return answer;
        }

        /// <summary>
        /// null: the version is discontinued; false: an update is available; true: current.
        /// </summary>
        private bool? CheckForUpdates(string program, string version)
        {
            ProgramEntry entry = FindProgram(program);
            Version asked;
            if (!Version.TryParse(version, out asked))
            {
                throw new ServiceErrorException("Invalid version: " + version);
            }

            if (entry.Discontinued != null && entry.Discontinued.Any(v => Version.Parse(v) == asked))
            {
                return null;
            }
            return asked >= Version.Parse(entry.Version);
        }

        /// <summary>
        /// Zips the program's package folder and encrypts it as IEncryption.EncryptFile does.
        /// </summary>
        private byte[] GetUpdates(string program)
        {
            ProgramEntry entry = FindProgram(program);
            string folder = data.PathOf(entry.Package);
            if (!Directory.Exists(Path.Combine(folder, "Release")))
            {
                throw new ServiceErrorException("No update package for " + entry.Program);
            }

            using (ZipFile zip = new ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                zip.AddDirectory(folder);
                zip.Save(stream);
                return IEncryption.EncryptFile(stream.ToArray(), Constants.FIRMWARE_PASSWORD);
            }
        }

        private ProgramEntry FindProgram(string program)
        {
            ProgramEntry entry = data.Programs.FirstOrDefault(
                p => string.Equals(p.Program, program, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                throw new ServiceErrorException("Unknown program: " + program);
            }
            return entry;
        }
    }
}
