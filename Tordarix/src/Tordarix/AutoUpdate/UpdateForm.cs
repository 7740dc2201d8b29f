using System;
using System.IO;
using System.Windows.Forms;

namespace Tordarix.AutoUpdate
{
    /// <summary>
    /// Asks the user whether to download the update that AutoUpdater found. It shows the
    /// configuration's title and version, and the text of the change-log file that the configuration
    /// names, fetched from the update's folder; Download closes it with DialogResult.OK,
    /// Later with DialogResult.Cancel.
    /// </summary>
    public class UpdateForm : Form
    {
        private Label lblTitle;
        private TextBox txtChangeLog;
        private Button btnDownload;
        private Button btnLater;

        public UpdateForm(AutoUpdater updater)
        {
            InitializeComponent();

            AutoUpdateConfig config = updater.Config;
            this.Text = config.Title + " " + config.Version;
            lblTitle.Text = String.Format("Version {0} of {1} is available.", config.Version, config.Title);
            if (config.ChangeLog != null)
            {
                string changeLogFile = Path.Combine(updater.LocalPath, Path.GetFileName(config.ChangeLog));
                DownloadCompleteDel showChangeLog = statusCode =>
                {
                    if (statusCode == 200)
                    {
                        txtChangeLog.Lines = File.ReadAllLines(changeLogFile);
                    }
                };
                updater.Client.DownloadComplete += showChangeLog;
                updater.Client.Download(config.ChangeLog, changeLogFile);
                updater.Client.DownloadComplete -= showChangeLog;
            }
        }

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.txtChangeLog = new System.Windows.Forms.TextBox();
            this.btnDownload = new System.Windows.Forms.Button();
            this.btnLater = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Location = new System.Drawing.Point(12, 9);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(360, 20);
            this.lblTitle.TabIndex = 0;
            // 
            // txtChangeLog
            // 
            this.txtChangeLog.Location = new System.Drawing.Point(12, 32);
            this.txtChangeLog.Multiline = true;
            this.txtChangeLog.Name = "txtChangeLog";
            this.txtChangeLog.ReadOnly = true;
            this.txtChangeLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtChangeLog.Size = new System.Drawing.Size(360, 120);
            this.txtChangeLog.TabIndex = 1;
            // 
            // btnDownload
            // 
            this.btnDownload.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnDownload.Location = new System.Drawing.Point(216, 160);
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(75, 23);
            this.btnDownload.TabIndex = 2;
            this.btnDownload.Text = "Download";
            // 
            // btnLater
            // 
            this.btnLater.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnLater.Location = new System.Drawing.Point(297, 160);
            this.btnLater.Name = "btnLater";
            this.btnLater.Size = new System.Drawing.Size(75, 23);
            this.btnLater.TabIndex = 3;
            this.btnLater.Text = "Later";
            // 
            // UpdateForm
            // 
            this.AcceptButton = this.btnDownload;
            this.CancelButton = this.btnLater;
            this.ClientSize = new System.Drawing.Size(384, 195);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.txtChangeLog);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.btnLater);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
