/*
 * Runs a program self-update against a SOAP update service and hosts the yes/no prompt for it.
 * CheckForUpdates asks the service whether the current version is outdated and, if so, fills the
 * prompt label and sets UpdatesAvailable; the caller then reads UpdateAnswer and RunAsAdmin once
 * the dialog is answered. ObtainUpdates downloads the encrypted package and returns it decrypted.
 * ExtractUpdates writes and unzips those bytes into a Release folder under a division-specific
 * DTUpdates folder on the drive root, MoveFile and DeleteFile place or remove files in the program
 * folder, and CompleteUpdate removes the update folders and records the new version. Prompt texts
 * switch to Chinese when the UI culture is Chinese.
 */
using Tordarix.DetectorTools.Resources.UpdateWS;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace Tordarix.DetectorTools.Resources
{
    /// <summary>
    /// Besides being the prompt dialog, each instance carries the update state (program name,
    /// division, version, availability) used by the update methods, so the object stays in use
    /// after the dialog is answered.
    /// </summary>
    public class IUpdateForm : System.Windows.Forms.Form
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set only by CheckForUpdates: reset to false at each call and made true only when the
        /// service reports an outdated version.
        /// </summary>
        private bool m_blAvailable;
        private string m_strProgram;
        /// <summary>
        /// The program name with every space removed, e.g. "Detector Tools" becomes
        /// "DetectorTools"; this form is what is sent to the service.
        /// </summary>
        private string m_strWSProgram;
        /// <summary>
        /// Compared with DIVISION.TORDARIX to pick the update folder; any other value selects the
        /// alternative folder.
        /// </summary>
        private int m_nDivision;
        private string m_strSoftwareVersion;
        /// <summary>
        /// Mirrors chkAdmin, which starts checked, so this is true until the user unticks the box.
        /// </summary>
        private bool m_blAdmin;
        /// <summary>
        /// Full path of the Release folder; it equals the folder ExtractUpdates unzips into,
        /// because both build on the same drive root, division folder and DTUpdates\Release suffix.
        /// </summary>
        private string m_strUpdateDir;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Label lblQuestion;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.CheckBox chkAdmin;

        /// <summary>
        /// Set by the Yes and No buttons; it keeps its default of false if the dialog is dismissed
        /// any other way.
        /// </summary>
        public bool UpdateAnswer
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor for the Update form
        /// </summary>
        /// <param name="Program"></param>
        /// <param name="Division"></param>
        /// <param name="CurrentVersion"></param>
        public IUpdateForm( string Program, int Division, string CurrentVersion )
            : base()
        {
            this.InitializeComponent();

            // Matches the checkbox's designer default of checked, so RunAsAdmin is true unless the
            // user changes the box.
            m_blAdmin = true;
            m_blAvailable = false;
            m_strProgram = Program;
            m_strWSProgram = Program.Replace(" ", String.Empty);
            m_nDivision = Division;
            m_strSoftwareVersion = CurrentVersion;

			if(Division == (int)DIVISION.TORDARIX) //Tordarix Radar
			{
				// GetDirectoryRoot returns the drive root with its trailing separator, e.g. "C:\"
				// for a base directory on C:, so the path becomes C:\<division
				// folder>\DTUpdates\Release.
				m_strUpdateDir = Directory.GetDirectoryRoot( AppDomain.CurrentDomain.BaseDirectory ) + "Tordarix\\DTUpdates\\Release";
			}
			else //other divisions
			{
				m_strUpdateDir = Directory.GetDirectoryRoot( AppDomain.CurrentDomain.BaseDirectory ) + "Daldano\\DTUpdates\\Release";
			}

			//Change update prompt based on Culture (Simplified Chinese??)
			if( IsChina() )
			{
				lblQuestion.Text = "你要更新？";
				chkAdmin.Text = "以管理员身份运行";
			}
			else
			{	
				lblQuestion.Text = "Do you want to update?";
				chkAdmin.Text = "Run As Administrator";
			}
        }

        /// <summary>
        /// Get the program for the update operation
        /// </summary>
        public String Program
        {
            get
            {
                return(m_strProgram);
            }
        }

        /// <summary>
        /// Update Directory path
        /// </summary>
        public String ProgramUpdateDirectory
        {
            get
            {
                return(m_strUpdateDir);
            }
        }

        /// <summary>
        /// Check if updates are available from the Updates Web Service
        /// </summary>
        public bool UpdatesAvailable
        {
            get
            {
                return(m_blAvailable);
            }
        }

        /// <summary>
        /// Reflects the checkbox state at the moment it is read.
        /// </summary>
        public bool RunAsAdmin
        {
            get
            {
                return( m_blAdmin );
            }
        }

        /// <summary>
        /// Check for Updates
        /// </summary>
        /// <param name="URL"></param>
        public void CheckForUpdates( string URL, NetworkCredential Creds )
        {
            // Cleared first so a failed or negative check never leaves a true value from an
            // earlier call.
            m_blAvailable = false;

            try
            {
                DTUpdates DTWebServ = new DTUpdates();

                //set up proxy service, user default credentials
                DTWebServ.Proxy = WebRequest.DefaultWebProxy;
                DTWebServ.Proxy.Credentials = CredentialCache.DefaultCredentials;
                DTWebServ.Url = URL;
                DTWebServ.Credentials = Creds;
                DTWebServ.PreAuthenticate = true;
                // Only this check is bounded; ObtainUpdates sets -1, which the protocol treats as
                // no timeout.
                DTWebServ.Timeout = 45000; // 45 seconds

                //CheckForUpdates returns an encrypted error string on failure
                bool? blCurVer = null;
                // The service fills blCurVer: null means the version is discontinued, false means
                // a newer one exists, true means it is current; an empty returned string means the
                // call itself succeeded.
                string sResult = DTWebServ.CheckForUpdates(m_strWSProgram, m_strSoftwareVersion, ref blCurVer);

                if(String.IsNullOrEmpty(sResult)) //Version is available for Updates
                {   
                    // Only a message box is shown here; m_blAvailable stays false, so the caller
                    // sees no update.
                    if(blCurVer == null) //Version is discontinued
                    {
                         MessageBox.Show(m_strProgram + " version " + m_strSoftwareVersion  + " is no longer supported.\r\nPlease download the newest version.", "Program Updates", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    else if((blCurVer != null) && (blCurVer == false)) //updates available
                    {
                        // A true blCurVer matches neither branch: nothing is shown and
                        // UpdatesAvailable stays false.
                        m_blAvailable = true; //success

                        String sMessage = "";

                        //Change update prompt based on Culture (Simplified Chinese??)
                        if ( IsChina() )
                            sMessage = "更新可用于 " + m_strProgram + " {0}";
                        else
                            sMessage = "Updates are available for " + m_strProgram + " {0}";

                        // {0} receives the current version, e.g. program "X" at version "1.2"
                        // reads "Updates are available for X 1.2".
                        lblMessage.Text = String.Format(sMessage, m_strSoftwareVersion);
                    }
                }
                else //something went wrong
                {
                    // A non-empty result is an encrypted error text; it is decrypted with the
                    // string password and raised as the exception message, so callers must catch
                    // it.
                    throw new Exception(IEncryption.DecryptString(sResult, Constants.STRING_PASSWORD));
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get Program update files
        /// </summary>
        /// <returns></returns>
        public byte[] ObtainUpdates( string URL, NetworkCredential Creds )
        {
            // Replaced only when GetUpdates reports success; every failure path throws instead of
            // returning this empty array.
            byte[] baFirmwareFile = new byte[0];

            try
            {
                DTUpdates DTWebServ = new DTUpdates();

                //set up proxy service, user default credentials
                DTWebServ.Proxy = WebRequest.DefaultWebProxy;
                DTWebServ.Proxy.Credentials = CredentialCache.DefaultCredentials;
                DTWebServ.Url = URL;
                DTWebServ.Credentials = Creds;
                DTWebServ.PreAuthenticate = true;
                // -1 means no timeout, so a slow package download is not cut off.
                DTWebServ.Timeout = -1;

                byte[] zip = new byte[0];

                //large file (~20MB +) sometimes takes a while to process...(server)
                System.Threading.Thread.Sleep(1000);
                // The service fills zip with the encrypted package; an empty result string signals
                // success.
                string sResult = DTWebServ.GetUpdates(m_strWSProgram, ref zip);
                System.Threading.Thread.Sleep(1000);

                if(String.IsNullOrEmpty(sResult))
                {
                    //Decrypt package/T3 zip file bytearray
                    //Delay, seems the file goes away on occassion...
                    System.Threading.Thread.Sleep(1000);
                    // Yields the decrypted package with its trailing '?' pad bytes stripped.
                    baFirmwareFile = DecryptUpdateFile(zip);
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    // Unlike CheckForUpdates, the service's error text is neither decrypted nor
                    // passed on; only a fixed message is thrown.
                    throw new Exception("ERROR obtaining updates.");
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return(baFirmwareFile);
        }

        /// <summary>
        /// Writes the package, unzips it and reports through the return code: 0 is success with
        /// UnzipDir set to the Release folder, -1 means the package file could not be written, -2
        /// means deleting the old Release folder or unzipping failed, and -3 means the zip
        /// extracted but held no top-level Release folder. UnzipDir keeps its value on every
        /// non-zero result. Errors outside the inner blocks, such as failing to create the
        /// DTUpdates folders, are thrown.
        /// </summary>
        public int ExtractUpdates( byte[] baZip, ref string UnzipDir )
        {
            // Each read of UpdateDirectory creates the division and DTUpdates folders if they are
            // missing, so the write below has a target.
            string sFile = UpdateDirectory + "\\Update.cmp";
            string sDir = UpdateDirectory + "\\Release";

            try
            {
                //Write the file
                try
                {
                    System.IO.File.WriteAllBytes(sFile, baZip);
                    System.Threading.Thread.Sleep(1000);
                }
                catch(Exception)
                {
                    return(-1); //Write error 
                }

                //Delete the Release Dir, unzip the file, get folder
                try
                {
                    if(System.IO.Directory.Exists(sDir))
                    {
                        // Removing the previous Release folder first means its presence afterwards
                        // shows the new zip supplied one, and no older files survive in it.
                        System.IO.Directory.Delete(sDir, true);
                    }

                    using(Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(sFile))
                    {
                        System.Threading.Thread.Sleep(1000);
                        // Extracts into DTUpdates, not into Release, so the archive must carry
                        // Release as its own top folder.
                        zip.ExtractAll(UpdateDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    }

                    //Extracted program release folder
                    if(System.IO.Directory.Exists(sDir))
                    {
                        // The only place UnzipDir is assigned.
                        UnzipDir = sDir;
                        return(0);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                        return(-3); //exists?? why fail
                    }
                }
                catch(Exception ex)
                {
                    string sMessage = ex.Message;
                    return(-2); //unzip failed?
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the given file, keyed by file name only, into the application's base directory
        /// and replaces any file of that name; the source file is left in place.
        /// </summary>
        public void MoveFile( String File )
        {
            // Fully Detailed File
            System.IO.FileInfo FileDetails = new System.IO.FileInfo( File );
            
            //move/overwrite the file into the program folder
            if(System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name))
            {
                System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name);
            }
            // A locked target file makes the Delete above throw to the caller before any copy
            // happens.
            System.IO.File.Copy( FileDetails.FullName, AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name, true );
        }

        /// <summary>
        /// Removes the file whose name matches the given path's file name from the base directory;
        /// the given path itself is not touched and need not exist.
        /// </summary>
        public void DeleteFile( String File )
        {
            // Fully Detailed File
            System.IO.FileInfo FileDetails = new System.IO.FileInfo( File );

            //delete the file from the program folder
            if(System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name))
            {
                System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name);
            }
        }

        /// <summary>
        /// Copies AutoUpdateTool.exe from the Release folder into the program folder, removes the
        /// DTUpdates folder with everything under it, then records Code as the new version. Any
        /// failure is rethrown with a "Failed to Complete Updates" prefix, and steps already done
        /// stay done, e.g. the tool may be copied while the version is not written.
        /// </summary>
        public void CompleteUpdate( String Code )
        {
            try
            {
                //copy AUT file to root folder (if there is one);
                if(System.IO.File.Exists(ProgramUpdateDirectory + "\\AutoUpdateTool.exe" ))
                {
                    // Fully Detailed File
                    System.IO.FileInfo FileDetails = new System.IO.FileInfo(ProgramUpdateDirectory + "\\AutoUpdateTool.exe" );
            
                    //move/overwrite the file into the program folder
                    if(System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name))
                    {
                        System.IO.File.Delete(AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name);
                    }
                    System.IO.File.Copy( FileDetails.FullName, AppDomain.CurrentDomain.BaseDirectory + FileDetails.Name, true );
                }

                //Delete all updates folder(s)
                if( System.IO.Directory.Exists( System.IO.Directory.GetParent(ProgramUpdateDirectory).FullName ))
                {
                    // GetParent of the Release path is the DTUpdates folder, so this recursive
                    // delete also removes Release; the tool copy above must therefore run first.
                    System.IO.Directory.Delete(System.IO.Directory.GetParent(ProgramUpdateDirectory).FullName, true);
                }

                if( System.IO.Directory.Exists(ProgramUpdateDirectory))
                {
                    System.IO.Directory.Delete(ProgramUpdateDirectory, true);
                }

                //Write the new upgraded version to the settings file
                CUtilities.UpdateAppVersion(Code);
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to Complete Updates -> " + ex.Message);
            }
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            UpdateAnswer = true;
            // Hide keeps the form object alive, so the caller can still read UpdateAnswer and
            // RunAsAdmin and call the update methods on it.
            Hide();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            UpdateAnswer = false;
            // UpdateAnswer is set before closing, so the caller can read it once the dialog ends.
            this.Close();
        }

        /// <summary>
        /// Decrypts the package with the firmware password, then strips trailing '?' bytes.
        /// Example: a 32-byte result ending in three '?' bytes scans nIndex back from 32 to 29 and
        /// returns the first 29 bytes. An array of length 0 or 1, or one not ending in '?', is
        /// returned as decrypted. Every trailing '?' byte is removed, whether it is padding or
        /// data.
        /// </summary>
        private static byte[] DecryptUpdateFile( byte[] byteEncData )
        {
            //Decrypt file
            byte[] byteDecData = IEncryption.DecryptFile(byteEncData, Constants.FIRMWARE_PASSWORD);

            /*Decrypted file may have question marks "? or 0x3F" padded to end of file; used in encryption, buffer cleanup 
                from previous data vs. longerename length data */
            if( (byteDecData != null) && 
                (byteDecData.Length > 1) && 
                (byteDecData[byteDecData.Length-1] == Convert.ToByte('?')) )
            {
                //remove pad bytes - encrypt always multiple of 16 vs. file always multiple of 2
                bool blFound = false;
                int nIndex = byteDecData.Length;

                // nIndex ends as the count of bytes that come before the run of trailing '?'
                // bytes.
                while(!blFound) //look for first occurance of ? from the back
                {
                    if(byteDecData[nIndex-1] == Convert.ToByte('?'))
                    {
                        nIndex--;
                    }
                    else 
                    {
                        blFound = true;
                    }
                }   

                //cut off the padding, form byte[] with just the upgrade val
                byte[] zzData = (byte[])byteDecData.Clone();
                // The copy loop below reads from zzData, the untrimmed clone, into this shorter
                // array.
                byteDecData = new byte[nIndex];
                for(int i=0; i<byteDecData.Length; i++)
                {
                    byteDecData[i] = zzData[i];
                }
            }

            return(byteDecData);
        }

        /// <summary>
        /// Builds the drive root plus the division folder plus \DTUpdates and creates each level if
        /// it is missing, so every read may create folders; e.g. C:\ + division folder +
        /// \DTUpdates.
        /// </summary>
        private String UpdateDirectory
        {
            get
            {
                String ffd = Directory.GetDirectoryRoot( AppDomain.CurrentDomain.BaseDirectory );
                if( m_nDivision == (int)DIVISION.TORDARIX )
                    ffd += "Tordarix"; //Tordarix Drivers go here to update
                else //Daldano
                    ffd += "Daldano";
                
                if( !Directory.Exists( ffd ) )
                    Directory.CreateDirectory( ffd );

                ffd += "\\DTUpdates";
                if( !Directory.Exists( ffd ) )
                    Directory.CreateDirectory( ffd );

                return( ffd );
            }
        }

        /// <summary>
        /// Wired to chkAdmin.CheckedChanged in InitializeComponent; keeps m_blAdmin in step with
        /// the box.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            m_blAdmin = chkAdmin.Checked;
        }

        //For Simplified Chinese

        private bool IsChina()
        {
            // Uses the UI culture rather than the formatting culture, so the prompt follows the
            // display language.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentUICulture;
			
            // Both codes get the same texts; every other language gets English.
            if (ci.ThreeLetterWindowsLanguageName.Equals("CHS") || ci.ThreeLetterWindowsLanguageName.Equals("CHT")) // Simplified/Traditional Chinese
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// lblMessage holds a {0} placeholder that CheckForUpdates replaces, chkAdmin starts
        /// checked to match m_blAdmin, and Yes is the AcceptButton, so pressing Enter answers yes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IUpdateForm));
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblQuestion = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.chkAdmin = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Location = new System.Drawing.Point(-1, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(295, 26);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Updates are available for Detector Tools {0}";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblQuestion
            // 
            this.lblQuestion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblQuestion.Location = new System.Drawing.Point(-1, 35);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(292, 13);
            this.lblQuestion.TabIndex = 1;
            this.lblQuestion.Text = "Do you want to update?";
            this.lblQuestion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnYes
            // 
            this.btnYes.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btnYes.Location = new System.Drawing.Point(62, 82);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(75, 23);
            this.btnYes.TabIndex = 2;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = false;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            this.btnNo.BackColor = System.Drawing.Color.LightSteelBlue;
            this.btnNo.Location = new System.Drawing.Point(155, 82);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(75, 23);
            this.btnNo.TabIndex = 3;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = false;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // chkAdmin
            // 
            this.chkAdmin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.chkAdmin.AutoSize = true;
            this.chkAdmin.Checked = true;
            this.chkAdmin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAdmin.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkAdmin.Location = new System.Drawing.Point(87, 59);
            this.chkAdmin.Name = "chkAdmin";
            this.chkAdmin.Size = new System.Drawing.Size(124, 17);
            this.chkAdmin.TabIndex = 4;
            this.chkAdmin.Text = "Run As Administrator";
            this.chkAdmin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkAdmin.UseVisualStyleBackColor = true;
            this.chkAdmin.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // UpdatesAvailableForm
            // 
            this.AcceptButton = this.btnYes;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(293, 117);
            this.Controls.Add(this.chkAdmin);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lblQuestion);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdatesAvailableForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Updates Available";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
