/*
 * Checks a WebDAV server for a newer release of a named application and installs it. The
 * constructor points the WebDAV client at /AutoUpdate/<applicationName> and creates a matching
 * local folder under the common application data directory. Start downloads AutoUpdate.json to a
 * temp file, and the completion handler deserializes it into Config and compares its version with
 * the installed one. A newer, non-silent update shows UpdateForm on a dedicated STA thread and
 * proceeds only on OK, while a silent one goes straight to DownloadUpdate. DownloadUpdate fetches
 * the listed files and then the setup file, whose completion handler launches it and ends the
 * process.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using Application = System.Windows.Forms.Application;

namespace Tordarix.AutoUpdate
{
    /// <summary>
    /// Implements automatic updates over the WebDAV protocol.
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// Folder name on WebDAV server.
        /// </summary>
        internal readonly string AUTOUPDATE_FOLDER_NAME = "AutoUpdate";
        /// <summary>
        /// File name on WebDAV server.
        /// </summary>
        internal readonly string AUTOUPDATE_CFG_FILE_NAME = "AutoUpdate.json";
        
        /// <summary>
        /// Path of the temp file that receives AutoUpdate.json; the completion handler deletes it
        /// on both the success and failure paths.
        /// </summary>
        private string configFile;
        private System.Drawing.Color background = System.Drawing.Color.Black;
        /// <summary>
        /// Local path of the downloaded setup file, set by DownloadUpdate and read later by
        /// Client_DownloadSetupComplete to launch the installer.
        /// </summary>
        private string setupFile;
        /// <summary>
        /// Version parsed from the server's config, compared against installedVersion to decide
        /// whether an update exists.
        /// </summary>
        private Version currentVersion;
        private Version installedVersion;
        /// <summary>
        /// Captured in Start and used at the end to choose between Application.Exit and
        /// Environment.Exit.
        /// </summary>
        private bool isWinFormsApplication;
        
        /// <summary>
        /// WebDAV server path.
        /// </summary>
        public string serverURL;
        
        /// <summary>
        /// Application name.
        /// </summary>
        public string applicationName;
        /// <summary>
        /// Whether to open download page.
        /// </summary>
        public bool openDownloadPage;

        public AutoUpdateConfig Config { get; set; }

        public WebDAVClient Client { get; set; }
        public string LocalPath { get; set; }
        public bool LetUserSelectRemindLater = true;
        public int RemindLaterAt = 2;

        public AutoUpdater(string serverURL, string username, string password, string applicationName, Version installedVersion)
        {
            this.serverURL = serverURL;
            this.applicationName = applicationName;
            this.installedVersion = installedVersion;

            this.Client = new WebDAVClient();
            // Credentials are applied only when both username and password are non-null and
            // non-empty; otherwise User is left null.
            if ((username != null) && (password != null) && (username.Length > 0) && (password.Length > 0))
            {
                this.Client.User = username;
                this.Client.Pass = password;
            }
            else
            {
                this.Client.User = null;
                this.Client.Pass = password;
            }
            this.Client.Server = serverURL;
            // For applicationName "Foo" the remote base path becomes "/AutoUpdate/Foo", so the
            // config and all update files are fetched relative to that folder.
            this.Client.BasePath = "/" + AUTOUPDATE_FOLDER_NAME + "/" + applicationName;
            // The folder is created up front so every later download target, which
            // GetLocalFilePath confines to this directory, has an existing parent.
            LocalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tordarix", applicationName);
            if (!Directory.Exists(LocalPath))
            {
                Directory.CreateDirectory(LocalPath);
            }
        }
       
        /// <summary>
        /// Download the config file from the WebDAV server.
        /// </summary>
        public void Start()
        {
            // Application.MessageLoop is true only when the calling thread runs a WinForms message
            // loop, so the check must run on the caller's thread before any download starts.
            isWinFormsApplication = Application.MessageLoop;
            // GetTempFileName creates an empty file and returns its path, which becomes the
            // download target for the config.
            configFile = Path.GetTempFileName();
            // The handler is attached before Download is called and removes itself on its first
            // run.
            Client.DownloadComplete += new DownloadCompleteDel(Client_DownloadComplete);
            Client.Download(AUTOUPDATE_CFG_FILE_NAME, configFile);
        }
       
        private void Client_DownloadComplete(int statusCode)
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method; with this handler detached, the later setup download's completion
            // reaches only Client_DownloadSetupComplete.
            Client.DownloadComplete -= new DownloadCompleteDel(Client_DownloadComplete);
            if (statusCode == 200)
            {
                try
                {
                    Config = JsonConvert.DeserializeObject<AutoUpdateConfig>(File.ReadAllText(configFile));
                    // Version.Parse throws on a missing or malformed version string; the finally
                    // block below still deletes the temp file before the exception leaves the
                    // handler.
                    currentVersion = Version.Parse(Config.Version);
                    // Versions compare component by component as numbers: with 1.2.0 installed, a
                    // server version "1.10" gives minor 10 > 2, so the update is offered.
                    if (currentVersion > installedVersion)
                    {
                        if (!Config.Silent)
                        {
                            // WinForms dialogs need a single-threaded apartment, so the form gets
                            // its own STA thread; Join blocks this handler until the dialog closes
                            // and any download it starts has been requested.
                            Thread uiThread = new Thread(new ThreadStart(ShowUI));
                            uiThread.SetApartmentState(ApartmentState.STA);
                            uiThread.Start();
                            uiThread.Join();
                        }
                        else
                        {
                            DownloadUpdate();
                        }
                    }
                }
                finally
                {
                    File.Delete(configFile);
                }
            }
            else
            {
                File.Delete(configFile);
            }
        }
       
        /// <summary>
        /// Runs on the STA thread; the update is downloaded only when the user confirms the dialog
        /// with OK.
        /// </summary>
        private void ShowUI()
        {
            UpdateForm f = new UpdateForm(this);
            if (DialogResult.OK == f.ShowDialog())
            {
                DownloadUpdate();
            }
        }
       
        /// <summary>
        /// Returns the first attribute of the given type declared directly on the assembly, or null
        /// when there is none; inherited attributes are not searched.
        /// </summary>
        private Attribute GetAttribute(Assembly assembly, Type attributeType)
        {
            object[] attrs = assembly.GetCustomAttributes(attributeType, false);
            if (attrs.Length == 0)
            {
                return null;
            }
            return ((Attribute)attrs[0]);
        }
       
        /// <summary>
        /// Remote names in Config.Files are mapped to local paths and downloaded as one batch
        /// before the setup file is requested. Any exception, including a rejected path or a
        /// duplicate name (Dictionary.Add throws before the batch starts), ends up in a message
        /// box.
        /// </summary>
        public void DownloadUpdate()
        {
            Dictionary<string, string> files = new Dictionary<string, string>();

            try
            {
                if (Config.Files != null)
                {
                    foreach (string s in Config.Files)
                    {
                        files.Add(s, GetLocalFilePath(s));
                    }
                    Client.Download(files);
                }
                if (Config.Setup != null)
                {
                    setupFile = GetLocalFilePath(Config.Setup);
                    // Any earlier file at the same path is removed before the new setup is written
                    // there.
                    if (File.Exists(setupFile))
                    {
                        File.Delete(setupFile);
                    }
                    // Attached before the download so the completion handler can launch the setup
                    // once it arrives.
                    Client.DownloadComplete += new DownloadCompleteDel(Client_DownloadSetupComplete);
                    Client.Download(Config.Setup, setupFile);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Updating: " + ex.Message);
            }
        }
       
        /// <summary>
        /// Resolves a remote name against LocalPath and rejects any result outside it. With
        /// LocalPath C:\ProgramData\Tordarix\Foo, the name "..\Bar\x.exe" resolves to
        /// C:\ProgramData\Tordarix\Bar\x.exe, which lacks the prefix and throws; an absolute name
        /// replaces the base in Path.Combine and is checked the same way.
        /// </summary>
        private string GetLocalFilePath(string name)
        {
            string basePath = Path.GetFullPath(LocalPath);
            // The trailing separator makes a sibling such as "...\FooBar" fail the prefix test
            // against "...\Foo\".
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name));
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Invalid file name: " + name);
            }
            return fullPath;
        }

        /// <summary>
        /// On status 200 the setup runs through the shell and the application exits; any other
        /// status leaves the application running.
        /// </summary>
        private void Client_DownloadSetupComplete(int statusCode)
        {
            if (statusCode == 200)
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo()
                {
                    FileName = setupFile,
                    UseShellExecute = true
                });
                // Application.Exit closes the WinForms message loop; without one, Environment.Exit
                // ends the process with code 0.
                if (isWinFormsApplication)
                {
                    Application.Exit();
                }
                else
                {
                    Environment.Exit(0);
                }
            }
        }
    }
}
