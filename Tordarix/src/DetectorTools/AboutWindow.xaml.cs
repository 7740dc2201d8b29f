using System.ComponentModel;
using Tordarix.BulkUSB;
using Tordarix.DetectorTools.Resources;
using System.Windows;
using System.Windows.Controls;

namespace DetectorTools
{
    public partial class AboutWindow : Window
    {
        private AboutWindowViewModel model;

        public AboutWindow(BootDeviceController controller)
        {
            this.InitializeComponent();
            this.model = new AboutWindowViewModel(this, controller);
            this.DataContext = this.model;
            this.Loaded += (sender, e) => this.model.GetSupportedDevicesCommand.Execute(null);
        }

        private void Window_Closing(object sender, CancelEventArgs e) => this.model.Close();
    }
}
