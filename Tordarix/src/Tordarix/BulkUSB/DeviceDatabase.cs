/*
 * Holds device, module, preference and BLE config table lists read from a JSON database, and finds
 * the module records that match a device's module ID lists. The file-based Open looks for the
 * database by name first, then in a shared cache folder, and otherwise downloads it with the S3
 * auto-updater. A cached or downloaded copy is also checked for a newer version. Errors are
 * written to standard error instead of being thrown, so callers get null or a partly filled
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tordarix.AutoUpdate;
using Tordarix.DetectorTools.Resources;
using Newtonsoft.Json;
using Tordarix.DT_EWS;

namespace Tordarix.BulkUSB
{
    public class DeviceDatabase
    {
        /// <summary>
        /// Names both the cache folder under CommonApplicationData\Tordarix and the update app in
        /// the S3 bucket. Renaming it leaves the existing cached copy unused.
        /// </summary>
        private const string APP_NAME = "DeviceDatabaseV2";
        /// <summary>
        /// Parsed with System.Version.Parse for the update check, so it must be in dotted numeric
        /// form. A null Version skips the check.
        /// </summary>
        public string Version { get; set; }
        public IList<DeviceInfo> Devices { get; set; }
        public IList<Module> Modules { get; set; }
        public IList<Preference> Preferences { get; set; }
        public IList<BleConfigTable> BleConfigTables { get; set; }

        /// <summary>
        /// Constructs and discards a DTInterim, then returns an object whose lists and Version are
        /// all null. An exception from that construction is only logged.
        /// </summary>
        public static DeviceDatabase Open()
        {
            DeviceDatabase db = new DeviceDatabase();

            try
            {
                new DTInterim();

                DeviceInfo[] devices = null;
                db.Devices = devices;

                Module[] modules = null;
                db.Modules = modules;

                Preference[] preferences = null;
                db.Preferences = preferences;

 

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Failed to build Database: Error Message: " + ex.Message);
            }

            return db;
        }

        /// <summary>
        /// Looks first for fileName as given, resolved against the current directory, then for the
        /// same name in the cache folder, then downloads it. A file found by the first path is used
        /// as it is. A cached or downloaded copy is checked against the update store using its
        /// Version, and the cache file is then reread. Returns null when nothing is found or an
        /// exception is thrown before the first parse.
        /// </summary>
        public static DeviceDatabase Open(string fileName, string amazonRegion, string s3Bucket)
        {
            DeviceDatabase db = null;

            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tordarix", APP_NAME);
                string local = Path.Combine(path, fileName);

                string json_data = null;
                bool programFolderFile = false;

                // Open Local File if it exists.
                if (File.Exists(fileName))
                {
                    Console.Out.WriteLine("Using device.edb in same folder as program");
                    json_data = File.ReadAllText(fileName);
                    programFolderFile = true;
                }
                else if (File.Exists(local))
                {
                    json_data = File.ReadAllText(local);
                }
                else // Try to Download the File
                {
                    // Update directory does not exist
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // Unknown Version
                    Version version = System.Version.Parse("0.0.0.0");

                    AWSAutoUpdater au = new AWSAutoUpdater(amazonRegion, s3Bucket, APP_NAME, version);

                    // The file is read only if it exists at local after the download. The object
                    // parsed here is replaced when json_data is parsed again below.
                    if (au.DownloadUpdate(false))
                    {
                        if (File.Exists(local))
                        {
                            Console.Out.WriteLine("Downloaded device.edb file to {0}", local);
                            json_data = File.ReadAllText(local);
                            db = JsonConvert.DeserializeObject<DeviceDatabase>(json_data);
                        }
                    }
                }

                // Do we have some data.
                if (json_data != null)
                {
                    db = JsonConvert.DeserializeObject<DeviceDatabase>(json_data);
                    // A database without a Version is used as parsed, with no update check.
                    if (db.Version != null)
                    {
                        if (!programFolderFile)
                        {
                            // A malformed string throws into the outer catch, which returns the
                            // database already parsed, without the update check.
                            Version dbVersion = System.Version.Parse(db.Version);

                            AWSAutoUpdater au = new AWSAutoUpdater(amazonRegion, s3Bucket, APP_NAME, dbVersion);

                            // Check for Update if we have something

                            if (au.CheckForUpdate())
                            {
                                Console.Out.WriteLine("Downloading updated device.edb file");
                                au.DownloadUpdate(false);
                            }

                            // The cache file is reread whether or not an update was downloaded.
                            if (File.Exists(local))
                            {
                                json_data = File.ReadAllText(local);
                                db = JsonConvert.DeserializeObject<DeviceDatabase>(json_data);
                            }
                        }
                    }
                }
                else
                {
                    Console.Error.WriteLine("Device Database file not found: " + fileName);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Failed to open: " + fileName + Environment.NewLine + ex.Message);
            }

            return db;
        }


        /// <summary>
        /// Takes, for each ID in the device's list and in that order, the first module with that
        /// ID. IDs with no match are dropped, and a repeated ID adds the same object twice.
        /// CurrentVersion is reset on the shared module object, so every other holder of it sees
        /// the empty string too.
        /// </summary>
        public Module[] GetDeviceModules(Tordarix.DetectorTools.Resources.DeviceInfo device)
        {
            List<Module> modules = new List<Module>();

            for (int i = 0; i < device.Modules.Length; i++)
            {
                for (int j = 0; j < Modules.Count; j++)
                {
                    if (Modules[j].Id == device.Modules[i])
                    {
                        Modules[j].CurrentVersion = "";
                        modules.Add(Modules[j]);
                        break;
                    }
                }
            }
            return modules.ToArray();
        }

        /// <summary>
        /// Same matching as GetDeviceModules, over the device's production module list.
        /// </summary>
        public Module[] GetDeviceProductionModules(Tordarix.DetectorTools.Resources.DeviceInfo device)
        {
            List<Module> modules = new List<Module>();

            for (int i = 0; i < device.ProductionModules.Length; i++)
            {
                for (int j = 0; j < Modules.Count; j++)
                {
                    if (Modules[j].Id == device.ProductionModules[i])
                    {
                        Modules[j].CurrentVersion = "";
                        modules.Add(Modules[j]);
                        break;
                    }
                }
            }
            return modules.ToArray();
        }

        /// <summary>
        /// Copies the module IDs in order.
        /// </summary>
        public int[] GetDeviceModuleList(Tordarix.DetectorTools.Resources.Module[] device)
        {
            int[] modules = new int[device.Length];

            for (int i = 0; i < device.Length; i++)
            {
                modules[i] = device[i].Id;

            }

            return modules;
        }

        /// <summary>
        /// Keeps positions: a module that can't be loaded leaves 0 in its slot instead of being
        /// removed. Modules with IDs 5 (loadable) and 7 (not loadable) give {5, 0}.
        /// </summary>
        public int[] GetDeviceUpdateableModuleList(Tordarix.DetectorTools.Resources.Module[] device)
        {
            int[] modules = new int[device.Length];

            for (int i = 0; i < device.Length; i++)
            {
                if(device[i].SupportsLoad)
                    modules[i] = device[i].Id;
            }

            return modules;
        }

        /// <summary>
        /// With load_all false, a matched module lacking SupportsLoad or SupportsGetVersion is left
        /// out, though its CurrentVersion has already been reset.
        /// </summary>
        public Module[] GetDeviceModules(int[] device, bool load_all=true)
        {
            List<Module> modules = new List<Module>();

            for (int i = 0; i < device.Length; i++)
            {
                for (int j = 0; j < Modules.Count; j++)
                {
                    if (Modules[j].Id == device[i])
                    {
                        Modules[j].CurrentVersion = "";
                        if(!load_all&&(!Modules[j].SupportsLoad||!Modules[j].SupportsGetVersion))
                            break;
                        modules.Add(Modules[j]);
                        break;
                    }
                }
            }
            return modules.ToArray();
        }

        /// <summary>
        /// SupportsLoad is part of the match. When a module with the right ID can't be loaded, the
        /// search goes on, and a later module with the same ID may still be taken.
        /// </summary>
        public Module[] GetDeviceUpdateableModules(Tordarix.DetectorTools.Resources.DeviceInfo device)
        {
            List<Module> modules = new List<Module>();

            for (int i = 0; i < device.UpdateableModules.Length; i++)
            {
                for (int j = 0; j < Modules.Count; j++)
                {
                    if (Modules[j].Id == device.UpdateableModules[i]&&Modules[j].SupportsLoad)
                    {
                        Modules[j].CurrentVersion = "";
                        modules.Add(Modules[j]);
                        break;
                    }
                }
            }
            return modules.ToArray();
        }

        /// <summary>
        /// Matches by ID only; unlike the DeviceInfo overload, it does not check SupportsLoad.
        /// </summary>
        public Module[] GetDeviceUpdateableModules(int[] device)
        {
            List<Module> modules = new List<Module>();

            for (int i = 0; i < device.Length; i++)
            {
                for (int j = 0; j < Modules.Count; j++)
                {
                    if (Modules[j].Id == device[i])
                    {
                        Modules[j].CurrentVersion = "";
                        modules.Add(Modules[j]);
                        break;
                    }
                }
            }
            return modules.ToArray();
        }

        /// <summary>
        /// Gives the same result as GetDeviceUpdateableModuleList, zeros included.
        /// </summary>
        public int[] GetDeviceUpdateableAllModuleList(Tordarix.DetectorTools.Resources.Module[] device)
        {
            int[] modules = new int[device.Length];

            for (int i = 0; i < device.Length; i++)
            {
                if (device[i].SupportsLoad)
                    modules[i] = device[i].Id;
            }

            return modules;
        }
    }
}
