/*
 * Unpacks an embedded dpinst installer, picking the x64 or x86 build by OS bitness, and three
 * driver packages with their .inf, .cat and co-installer files into a folder under the user's temp
 * path. It then runs the installer through cmd once per package to install or uninstall it, and
 * deletes the folder. Main reads the mode from the first argument, builds frmInstall, whose
 * constructor does all the unpacking and records success in m_blnUnpacked, then calls Run and
 * Clean in that order. The static m_strExecFile, set by the constructor, feeds INSTALLPath, so
 * both argument builders depend on the constructor having run. Errors are appended to a log file
 * on the desktop.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Tordarix.DriverInstall
{
    public class frmInstall : Form
    {

        #region <<< CONSTANTS >>>

        /// <summary>
        /// Each name serves as a folder name and as the .inf base name. Run walks them with
        /// Enum.GetNames, so a new member makes Run look for
        /// InstallDirectory\&lt;name&gt;\&lt;name&gt;.inf, which the constructor would also have to
        /// write.
        /// </summary>
        private enum INF_TYPES
        {
            TORDARIX_Virtual_Serial,
            TordarixBoot,
            CobraBoot
        }

        /// <summary>
        /// Run compares only against INSTALL (0): 0 installs, any larger value uninstalls, and a
        /// negative value does nothing.
        /// </summary>
        private enum INSTALL_TYPE
        {
            INSTALL,
            UNINSTALL
        }

        #endregion

        #region <<< MEMBER VARIABLES >>>

        /// <summary>
        /// Static, and set by the constructor to "dpinst_x64.exe" or "dpinst_x86.exe". INSTALLPath
        /// combines it with InstallDirectory.
        /// </summary>
        private static string m_strExecFile;

        // Set once the constructor has written every file; Run installs nothing without it.
        private bool m_blnUnpacked;

        #endregion

        #region <<< PROPERTIES >>>

        /// <summary>
        /// Gets if the Operating System is Legacy OS.
        /// </summary>
        private static bool LegacyOS
        {
            // Pre-NT Windows, any platform other than Win32NT, and NT with any major version
            // except 6 all return true; only NT 6.x returns false. For example, major 5 gives
            // true, so ArgInstallDriver adds /lm.
            get
            {
                OperatingSystem os = Environment.OSVersion;
                Version vs = os.Version;

                bool blnLegacyOS = true;

                if (os.Platform == PlatformID.Win32Windows)
                {
                    // This is a pre-NT version of Windows
                    blnLegacyOS = true;
                }
                else if (os.Platform == PlatformID.Win32NT)
                {
                    switch (vs.Major)
                    {
                        case 6:             // Vista/7/8
                            blnLegacyOS = false;
                            break;

                        case 3:
                        case 4:
                        case 5:             // 2003/2000/XP
                            blnLegacyOS = true;
                            break;
                        default:
                            blnLegacyOS = true;
                            break;
                    }
                }
                return blnLegacyOS;
            }
        }

        /// <summary> 
        /// Gets the current install directory. 
        /// </summary>
        private static string InstallDirectory
        {
            get
            {
                // The folder sits in the temporary folder of the user running the installer, which
                // other users cannot write to, so nobody else can place or swap the files it
                // unpacks before they run with the installer's rights.
                string strPath = Path.Combine(Path.GetTempPath(), @"Tordarix\DriverInstallation");
                
                // Reading this property creates the folder when it is absent, so every caller,
                // Clean's Exists check included, sees it present.
                if (!Directory.Exists(strPath))
                    Directory.CreateDirectory(strPath);
                
                return strPath;
            }
        }

        /// <summary> 
        /// Gets the drivers directory. 
        /// </summary>
        private static string EXECPath
        {
            get
            {
               
                return Path.Combine(@"C:\Program Files (x86)\Tordarix\DetectorTools\Drivers");                
            }
        }

        private static string INSTALLPath
        {
            get
            {
                // Full path of the unpacked installer, e.g.
                // <temp>\Tordarix\DriverInstallation\dpinst_x64.exe on a 64-bit OS.
                return Path.Combine(InstallDirectory, m_strExecFile);
            }
        }

        
        #endregion

        #region <<< CONSTRUCTOR >>>

        /// <summary>
        /// Does all of the unpacking: first the installer for the OS bitness, then each package
        /// folder with its .inf and .cat, then both the x86 and amd64 co-installer folders under
        /// the TordarixBoot package whatever the bitness. The form is hidden, and Main does not
        /// show it.
        /// </summary>
        public frmInstall()
        {
            this.Hide();
            this.Visible = false;

            try
            {
                // m_strExecFile has to be set before the next line reads INSTALLPath.
                if (Environment.Is64BitOperatingSystem)
                {
                    m_strExecFile = "dpinst_x64.exe";
                    File.WriteAllBytes(INSTALLPath, Properties.Resources.dpinst_x64);
                }
                else
                {
                    m_strExecFile = "dpinst_x86.exe";
                    File.WriteAllBytes(INSTALLPath, Properties.Resources.dpinst_x86);
                }

                //Placing files in drivers.

                #region TORDARIX_Virtual_Serial

                string strDir = Path.Combine(InstallDirectory, INF_TYPES.TORDARIX_Virtual_Serial.ToString());

                if (!Directory.Exists(strDir))
                    Directory.CreateDirectory(strDir);

                File.WriteAllText(Path.Combine(strDir, INF_TYPES.TORDARIX_Virtual_Serial + ".inf"), Tordarix.DriverInstall.Properties.Resources.TORDARIX_Virtual_Serial_inf);
                // Only this package's .cat name is lowercased, giving tordarix_virtual_serial.cat
                // beside TORDARIX_Virtual_Serial.inf.
                File.WriteAllBytes(Path.Combine(strDir, INF_TYPES.TORDARIX_Virtual_Serial.ToString().ToLower() + ".cat"), Tordarix.DriverInstall.Properties.Resources.TORDARIX_Virtual_Serial_cat);

                #endregion


                #region TordarixBoot

                strDir = Path.Combine(InstallDirectory, INF_TYPES.TordarixBoot.ToString());

                if (!Directory.Exists(strDir))
                    Directory.CreateDirectory(strDir);

                File.WriteAllText(Path.Combine(strDir, INF_TYPES.TordarixBoot.ToString() + ".inf"), Tordarix.DriverInstall.Properties.Resources.TordarixBoot1);
                // The .cat content comes from a resource with a different name; the file name on
                // disk follows the enum.
                File.WriteAllBytes(Path.Combine(strDir, INF_TYPES.TordarixBoot.ToString() + ".cat"), Tordarix.DriverInstall.Properties.Resources.escortboot);

                // Keep the TordarixBoot folder before strDir is reused, because the x86 and amd64
                // co-installer folders go only under that package.
                string strBootDir = strDir;
                #endregion

                #region CobraBoot

                strDir =  Path.Combine(InstallDirectory,INF_TYPES.CobraBoot.ToString());

                if (!Directory.Exists(strDir))
                    Directory.CreateDirectory(strDir);

                File.WriteAllText(Path.Combine(strDir, INF_TYPES.CobraBoot.ToString() + ".inf"), Tordarix.DriverInstall.Properties.Resources.CobraBoot1);
                File.WriteAllBytes(Path.Combine(strDir, INF_TYPES.CobraBoot.ToString() + ".cat"), Tordarix.DriverInstall.Properties.Resources.cobraboot);
                #endregion
                

                #region x86_dll

                string strSubDir = Path.Combine(strBootDir, "x86");

                if (!Directory.Exists(strSubDir))
                    Directory.CreateDirectory(strSubDir);

                File.WriteAllBytes(Path.Combine(strSubDir, "WdfCoInstaller01009.dll"), Tordarix.DriverInstall.Properties.Resources.x86_WdfCoInstaller01009);
                File.WriteAllBytes(Path.Combine(strSubDir, "winusbcoinstaller2.dll"), Tordarix.DriverInstall.Properties.Resources.x86_winusbcoinstaller2);
                File.WriteAllBytes(Path.Combine(strSubDir, "WUDFUpdate_01009.dll"), Tordarix.DriverInstall.Properties.Resources.x86_WUDFUpdate_01009);
                #endregion

                #region amd64_dll

                strSubDir = Path.Combine(strBootDir, "amd64");

                if (!Directory.Exists(strSubDir))
                    Directory.CreateDirectory(strSubDir);

                File.WriteAllBytes(Path.Combine(strSubDir, "WdfCoInstaller01009.dll"), Tordarix.DriverInstall.Properties.Resources.amd64_WdfCoInstaller01009);
                File.WriteAllBytes(Path.Combine(strSubDir, "winusbcoinstaller2.dll"), Tordarix.DriverInstall.Properties.Resources.amd64_winusbcoinstaller2);
                File.WriteAllBytes(Path.Combine(strSubDir, "WUDFUpdate_01009.dll"), Tordarix.DriverInstall.Properties.Resources.amd64_WUDFUpdate_01009);
                #endregion

                // Reached only when every write above has succeeded. An exception skips it and
                // leaves the files written so far in place until Clean removes the folder.
                m_blnUnpacked = true;
            }
            catch (Exception e)
            {
                // Each failure gives two log entries: this short message, then the detailed one
                // with method and inner exception.
                WriteLine("Tordarix Driver Install ERROR: " + e.Message);
                WriteLine(e);
            }
        }

        #endregion

        #region <<< METHODS >>>

        /// <summary>
        /// For each package in enum order, builds the .inf path the constructor wrote and runs the
        /// installer once. An install after a failed unpack returns at once, but an uninstall still
        /// proceeds; ArgUninstallDriver returns empty for an .inf that is not on disk, and
        /// RunCommand then skips it.
        /// </summary>
        public void Run(int InstallType)
        {
            string strInfFile = string.Empty;

            // A failed unpack is in the error log; a package would install without its files.
            if (!m_blnUnpacked && InstallType == (int)INSTALL_TYPE.INSTALL)
                return;

            // Order is TORDARIX_Virtual_Serial, TordarixBoot, CobraBoot.
            foreach (string strInfType in Enum.GetNames(typeof(INF_TYPES)))
            {
                strInfFile = strInfType + ".inf";

                // e.g. <InstallDirectory>\TordarixBoot\TordarixBoot.inf, the same place the
                // constructor wrote it.
                string infFilePath = InstallDirectory + "\\" + strInfType + "\\" + strInfFile;

                if (InstallType == (int)INSTALL_TYPE.INSTALL)
                {
                    RunCommand(ArgInstallDriver(infFilePath));
                }
                else if (InstallType > (int)INSTALL_TYPE.INSTALL)
                {
                    RunCommand(ArgUninstallDriver(infFilePath));
                }
            }
        }

        /// <summary>
        /// Deletes the whole temp tree recursively, including the installer and every package, so
        /// it must come after Run. It then closes the form.
        /// </summary>
        public void Clean()
        {
            if (Directory.Exists(InstallDirectory))
                Directory.Delete(InstallDirectory, true);
            
            Close();
        }
        
        /// <summary>
        /// Both argument builders lowercase their whole result, which turns the language switch
        /// into "/l 0x804"; the replace below restores "/L 0x804". The legacy "/lm " switch is left
        /// alone because there "/l" is followed by "m", not a space.
        /// </summary>
        private void RunCommand(string strArg)
        {
            // A missing .inf gives no arguments, and cmd started without any would wait for input.
            if (string.IsNullOrEmpty(strArg))
                return;

            // Replace the /l with /L if exists (Add/Remove driver issue).
            if (strArg.Contains("/l "))
                strArg = strArg.Replace("/l ", "/L ");

            // cmd receives the built "/c ..." arguments, so it runs the installer and exits; no
            // console window is created.
            using (Process proc = Process.Start(new ProcessStartInfo
            {
                RedirectStandardInput = true, //decides wheather task’s input is to be read by the parent process 
                RedirectStandardOutput = true,//decides wheather task’s output is to be written by the parent process 
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow =true,//USE SHELL EXCUTE MUST BE FALSE IF CREATE NO WINDOW IS TRUE

                FileName = "cmd",
                Arguments = strArg,
                WindowStyle = ProcessWindowStyle.Hidden
            }))
            {
                // Blocks until cmd and the installer it started have exited, so the next package
                // starts only after this one finishes. The exit code is not read.
                proc.WaitForExit();
            }
        }

        /// <summary>
        /// Returns an empty string when the .inf is missing. The result is fully lowercased, for
        /// example "/c c:\tordarix\driverinstallation\dpinst_x64.exe /sw /f /path
        /// c:\tordarix\driverinstallation\cobraboot".
        /// </summary>
        private string ArgInstallDriver(string infFile)
        {
            string strCmd = string.Empty;

            try
            {
                if (File.Exists(infFile))
                {
                    bool blnChineseUI = false;
                   
                    System.Globalization.CultureInfo currCultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                    // A Chinese Simplified (CHS) or Traditional (CHT) UI culture adds the /L 0x804
                    // switch to the installer.
                    if (currCultureInfo.ThreeLetterWindowsLanguageName.Equals("CHS") || currCultureInfo.ThreeLetterWindowsLanguageName.Equals("CHT"))
                    {
                        blnChineseUI = true;
                    }
             
                    strCmd = "/c " + INSTALLPath.ToLower();

                    if (blnChineseUI)
                    {
                        strCmd += " /L 0x804";
                    }

                    // On a legacy OS, /lm goes before the /sw /f /path switches.
                    if (LegacyOS)
                    {
                        // /path takes the package folder, not the .inf, e.g. ...\cobraboot for
                        // ...\CobraBoot\CobraBoot.inf.
                        strCmd += " /lm /sw /f /path " + Path.GetDirectoryName(infFile).ToLower();
                    }
                    else
                    {
                        strCmd += " /sw /f /path " + Path.GetDirectoryName(infFile).ToLower();
                    }
                }
                
            }
            catch (Exception e)
            {
                throw e;
            }

            return strCmd.ToLower();
        }

        /// <summary>
        /// Unlike the install form, passes the .inf file itself after /u and ends with /d, with the
        /// language switch appended last. Example: " /c
        /// &lt;temp&gt;\tordarix\driverinstallation\dpinst_x86.exe /u
        /// &lt;temp&gt;\...\cobraboot\cobraboot.inf /d"; the final ToLower covers INSTALLPath too.
        /// </summary>
        private static string ArgUninstallDriver(string infFile)
        {
            string strArg = string.Empty;
            bool blnChineseUI = false;

            try
            {
                if (File.Exists(infFile))
                {
                    strArg = " /c  " + INSTALLPath + " /u " + infFile.ToLower() + " /d";

                    System.Globalization.CultureInfo currCultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                    if (currCultureInfo.ThreeLetterWindowsLanguageName.Equals("CHS") || currCultureInfo.ThreeLetterWindowsLanguageName.Equals("CHT"))
                    {
                        blnChineseUI = true;
                    }

                    if (blnChineseUI)
                    {
                        strArg += " /l 0x804";
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return strArg.ToLower();
        }
        
        #endregion

        #region <<< ERROR LOG >>>

        /// <summary>
        /// Writes the exception details to the error log.
        /// </summary>
        private static void WriteLine(Exception e)
        {
            // Builds one multi-line entry: a fixed header, then the method name, the message and
            // the inner message, each only where present.
            string strErr = "Detector Tools Exception: Module:DriverInstall";

            if (!string.IsNullOrEmpty(e.TargetSite.Name))
                strErr += Environment.NewLine + "Method: " + e.TargetSite.Name;

            if (!string.IsNullOrEmpty(e.Message))
                strErr += Environment.NewLine + "Message: " + e.Message;

            if (e.InnerException != null && !string.IsNullOrEmpty(e.InnerException.Message))
                strErr += Environment.NewLine + "Inner Exception: " + e.InnerException.Message;

            WriteLine(strErr);
        }

        /// <summary>
        /// Each call opens the file, appends one line prefixed with "*", the local time and " -- ",
        /// and closes it. An empty string writes nothing.
        /// </summary>
        private static void WriteLine(string str)
        {
            StreamWriter swErrorLog = null;

            try
            {
                if (!string.IsNullOrEmpty(str))
                {
                    // The log lives on the current user's desktop, and each call appends to it.
                    // Any failure while logging is swallowed, so error reporting never raises.
                    swErrorLog = File.AppendText(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\DetectorToolsInstall_ErrorLogs.txt");

                    swErrorLog.WriteLine("*" + DateTime.Now.ToString() + " -- " + str);
                    swErrorLog.Flush();
                    swErrorLog.Close();
                }
            }
            catch (Exception)
            {
                //--- ERROR while writing to Error log file ----
                return;
            }
            finally
            {
                if (swErrorLog != null)
                {
                    swErrorLog.Close();
                }
            }
        }
        #endregion
    }

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Stays 0 (install) when no argument is given. A non-numeric argument also falls back
            // to 0, and a negative number makes Run do nothing.
            int installType = 0;
            if (args != null && args.Length > 0)
            {
                try
                {
                    installType = Convert.ToInt32(args[0]);
                }
                catch (Exception)
                {
                    installType = 0;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            /* Index for driver install:
                 *  0 - Execute SetupInstall, 
                 *  1 or higher - Execute Uninstall of Old drivers Install.
                 * */

            frmInstall mfrmInstall = new frmInstall();

            // Run comes before Clean, because Clean deletes the unpacked files. Clean runs even
            // when Run returned early, so a failed unpack still leaves no temp folder behind.
            mfrmInstall.Run(installType);
            mfrmInstall.Clean();
        }
    }
}
