// Stand-in for the vendor's web services, S3 bucket and WebDAV folder; not the real thing.
// These are the data files of the stand-in, read anew on each request from its data folder.

using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Tordarix.BulkUSB;

namespace Tordarix.Stubs.Server
{
    /// <summary>
    /// server.json: the service account the SOAP services accept and the device catalogue
    /// (a device.edb file, path relative to the data folder).
    /// </summary>
    public class ServerSettings
    {
        /// <summary>
        /// Basic user name of the SOAP services; empty accepts any caller.
        /// </summary>
        public string User { get; set; }

        public string Pass { get; set; }

        public string Catalogue { get; set; }
    }

    /// <summary>
    /// One image of images.json; its bytes are the file images/&lt;FileName&gt;.
    /// </summary>
    public class ImageEntry
    {
        public int Id { get; set; }

        /// <summary>
        /// One character: 'A', 'B' or ' '.
        /// </summary>
        public string Type { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public string Url { get; set; }

        public string Tip { get; set; }
    }

    /// <summary>
    /// The images of one device of the catalogue, keyed by its SecondaryId.
    /// </summary>
    public class DeviceImages
    {
        public int SecondaryId { get; set; }

        public int? BannerImage { get; set; }

        public int? ConnectedImage { get; set; }

        public List<ImageEntry> Images { get; set; }
    }

    /// <summary>
    /// images.json: the default images and the images of each device.
    /// </summary>
    public class ImageCatalogue
    {
        public List<ImageEntry> Default { get; set; }

        public List<DeviceImages> Devices { get; set; }
    }

    /// <summary>
    /// One entry of supported.json: a supported device that the catalogue does not hold.
    /// </summary>
    public class SupportedDevice
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int BrandId { get; set; }

        public bool WindowsSup { get; set; }

        public bool MacSup { get; set; }
    }

    /// <summary>
    /// One entry of programs.json: a program that DTUpdates serves.
    /// </summary>
    public class ProgramEntry
    {
        public string Program { get; set; }

        /// <summary>
        /// The current version; older versions have an update.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Versions that are no longer supported.
        /// </summary>
        public List<string> Discontinued { get; set; }

        /// <summary>
        /// Folder, relative to the data folder, whose content (a Release folder) is the update zip.
        /// </summary>
        public string Package { get; set; }
    }

    /// <summary>
    /// Reads the data files of a data folder.
    /// </summary>
    public class ServerData
    {
        public ServerData(string folder)
        {
            Folder = Path.GetFullPath(folder);
        }

        public string Folder { get; private set; }

        public ServerSettings Settings
        {
            get { return Read<ServerSettings>("server.json"); }
        }

        /// <summary>
        /// The device catalogue, read with the library's own types.
        /// </summary>
        public DeviceDatabase Catalogue
        {
            get { return Read<DeviceDatabase>(Settings.Catalogue); }
        }

        public ImageCatalogue Images
        {
            get { return Read<ImageCatalogue>("images.json"); }
        }

        public List<SupportedDevice> SupportedDevices
        {
            get { return Read<List<SupportedDevice>>("supported.json"); }
        }

        public List<ProgramEntry> Programs
        {
            get { return Read<List<ProgramEntry>>("programs.json"); }
        }

        /// <summary>
        /// The full path of a name relative to the data folder.
        /// </summary>
        public string PathOf(string name)
        {
            return Path.GetFullPath(Path.Combine(Folder, name));
        }

        private T Read<T>(string name)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(PathOf(name)));
        }
    }
}
