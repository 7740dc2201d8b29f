/*
 * Restores the window's title, placement, size and maximized state from application settings when
 * it opens, and writes them back when it closes. The view model is created only after placement is
 * restored, and it becomes the data context for binding. Private properties build a web service
 * client on each access, using a URL and credentials read from resources.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tordarix;

namespace DetectorTools
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constructors and Destructors

        public MainWindow()
        {
            InitializeComponent();

            this.settings = DetectorTools.Properties.Settings.Default;

            ApplicationInfo info = new ApplicationInfo(System.Reflection.Assembly.GetExecutingAssembly());
            // The title is the assembly's title and version joined by a space.
            Title = string.Format("{0} {1}", info.Title, info.Version);

            if (settings.WindowsMaximized)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                Top = settings.WindowsPosition.Y;
                Left = settings.WindowsPosition.X;

                // A saved position of (0,0) counts as no saved position, so a first run opens the
                // window centered on the screen.
                if (Top == 0 && Left == 0)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                }

                Height = settings.WindowsSize.Height;
                // The saved size is capped here: a saved height of 900 becomes 686, and a width of
                // 1000 becomes 868. Smaller values are kept as they are.
                if (Height > 686)
                {
                    Height = 686;
                }

                Width = settings.WindowsSize.Width;
                if (Width > 868)
                {
                    Width = 868;
                }
            }

            imgDatabase.Opacity = 0.5;
            imgUpdate.Opacity = 0.5;

            // The view model gets a reference to this window.
            this.viewModel = new MainWindowViewModel(this);
            this.DataContext = this.viewModel;
        }


        #endregion
        private void Main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When the window is maximized, only the flag is written, so the last normal position
            // and size stay in settings for the next non-maximized start.
            if (this.WindowState != WindowState.Maximized)
            {
                // The casts drop fractions, so a Left of 100.7 is stored as 100.
                settings.WindowsPosition = new System.Drawing.Point((int)Left, (int)Top);
                settings.WindowsSize = new System.Drawing.Size((int)this.Width, (int)this.Height);
                settings.WindowsMaximized = false;
            }
            else
            {
                settings.WindowsMaximized = true;
            }

            settings.Save();
        }
        #region Metodos Privados

        private Tordarix.DT_EWS.DTInterim GetEWSConnection
        {
            get
            {
                // A new client is built on every access. It uses the system proxy with the current
                // user's credentials, sends credentials with the first request, and has no timeout
                // (-1).
                Tordarix.DT_EWS.DTInterim service = new Tordarix.DT_EWS.DTInterim();
                service.Proxy = System.Net.WebRequest.DefaultWebProxy;
                service.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                service.Url = ServiceURL;
                service.Credentials = GetEWSCredentials;
                service.PreAuthenticate = true;
                service.Timeout = -1;

                return service;
            }
        }

        private System.Net.NetworkCredential GetEWSCredentials
        {
            get
            {
                return new System.Net.NetworkCredential { UserName = DetectorTools.Properties.Resources.ServiceUser, Password = DetectorTools.Properties.Resources.ServicePass };
            }
        }

        private string ServiceURL
        {
            get
            {
                string service = string.Empty;
                // The endpoint is the base URL with the tool path appended. It is also printed to
                // the console.
                service = DetectorTools.Properties.Resources.WS_URL + DetectorTools.Properties.Resources.WS_Tool;
                System.Console.WriteLine("Service URL: {0}", service.ToString());
                return service;
            }
        }

        #endregion

        #region Atributos

        private enum UPDATE_OPTIONS
        {
            Current = 0,
            DeviceMajorOlder = 1,
            DeviceMajorNewer = 2,
            DeviceMinorOlder = 3,
            DeviceMinorNewer = 4,
        };

        private DetectorTools.Properties.Settings settings;
        private MainWindowViewModel viewModel;
        public bool Connected;
        public bool UpdateAllFirmware;
        public bool UpdateFirmware;
        public bool UpdateDefender;
        public bool UpdateBootloader;

        #endregion
    }
}
