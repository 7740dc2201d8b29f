using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;

namespace Tordarix.AutoUpdate
{
    /// <summary>
    /// Implements application updates from an S3 bucket. The bucket holds, under the
    /// application's name, AutoUpdate.json (an AWSUpdateConfig) and the files it names; they are
    /// downloaded into CommonApplicationData\Tordarix\&lt;application&gt;, like AutoUpdater's
    /// LocalPath. The bucket is read anonymously, and the calls return when the transfer is done.
    /// The S3 endpoint is AWS's unless the SDK's AWS_ENDPOINT_URL_S3 (or AWS_ENDPOINT_URL)
    /// variable names another.
    /// </summary>
    public class AWSAutoUpdater
    {
        private const string AUTOUPDATE_CFG_FILE_NAME = "AutoUpdate.json";

        private readonly string bucket;
        private readonly string applicationName;
        private readonly Version installedVersion;
        private readonly AmazonS3Client client;

        public AWSUpdateConfig Config { get; private set; }

        public string LocalPath { get; private set; }

        public AWSAutoUpdater(string region, string bucket, string applicationName, Version installedVersion)
        {
            this.bucket = bucket;
            this.applicationName = applicationName;
            this.installedVersion = installedVersion;

            AmazonS3Config config = new AmazonS3Config();
            config.RegionEndpoint = RegionEndpoint.GetBySystemName(region);
            config.ForcePathStyle = true;
            client = new AmazonS3Client(new AnonymousAWSCredentials(), config);

            LocalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tordarix", applicationName);
            if (!Directory.Exists(LocalPath))
            {
                Directory.CreateDirectory(LocalPath);
            }
        }

        /// <summary>
        /// Reads the update configuration; true when its version is newer than the installed one.
        /// </summary>
        public bool CheckForUpdate()
        {
            string configFile = Path.GetTempFileName();
            try
            {
                if (!Download(AUTOUPDATE_CFG_FILE_NAME, configFile))
                {
                    return false;
                }
                Config = JsonConvert.DeserializeObject<AWSUpdateConfig>(File.ReadAllText(configFile));
            }
            finally
            {
                File.Delete(configFile);
            }

            return Version.Parse(Config.Version) > installedVersion;
        }

        /// <summary>
        /// Downloads the configuration's files into LocalPath, reading the configuration first if
        /// CheckForUpdate has not. With runSetup, the setup it names is downloaded too and started.
        /// False when an object is missing from the bucket.
        /// </summary>
        public bool DownloadUpdate(bool runSetup)
        {
            if (Config == null)
            {
                CheckForUpdate();
                if (Config == null)
                {
                    return false;
                }
            }

            if (Config.Files != null)
            {
                foreach (string file in Config.Files)
                {
                    if (!Download(file, GetLocalFilePath(file)))
                    {
                        return false;
                    }
                }
            }

            if (runSetup && Config.Setup != null)
            {
                string setupFile = GetLocalFilePath(Config.Setup);
                if (!Download(Config.Setup, setupFile))
                {
                    return false;
                }
                Process.Start(new ProcessStartInfo() { FileName = setupFile, UseShellExecute = true });
            }

            return true;
        }

        private bool Download(string name, string localFile)
        {
            try
            {
                using (GetObjectResponse response = client.GetObject(bucket, applicationName + "/" + name))
                using (FileStream file = File.Create(localFile))
                {
                    response.ResponseStream.CopyTo(file);
                }
                return true;
            }
            catch (AmazonS3Exception ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    return false;
                }
                throw;
            }
        }

        private string GetLocalFilePath(string name)
        {
            string basePath = Path.GetFullPath(LocalPath) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Invalid file name: " + name);
            }
            return fullPath;
        }
    }
}
