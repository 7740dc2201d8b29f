using System;
using System.Windows;
using Tordarix;
using Tordarix.BulkUSB;
using Tordarix.DetectorTools.Resources;
using System.ComponentModel;
using System.Windows.Media;

namespace DetectorTools
{
    public partial class AboutDeviceWindow : Window
    {
        private AboutDeviceWindowViewModel model;
        private bool deviceConnected;

        public AboutDeviceWindow(BootDeviceController controller, DeviceInfo devInfo, string serialNumber, bool Connected)
        {
            this.InitializeComponent();
            this.model = new AboutDeviceWindowViewModel(this, controller);
            this.DataContext = this.model;
            this.deviceConnected = Connected;
            if (!this.deviceConnected)
                return;
            this.tbxADDevice.Text = devInfo.Name;
            this.tbxADSN.Text = serialNumber.ToString();
            this.tbxADSN.Foreground = new SolidColorBrush(Colors.Red);
            if (devInfo.DbRegistered > 0)
                this.tbxADSN.Foreground = new SolidColorBrush(Colors.Green);
            this.dpMasterVersion.Visibility = Visibility.Collapsed;
            if (devInfo.SupportsMasterVersion)
            {
                DeviceControllerResult deviceControllerResult = controller.ExecuteOperation(ControllerOperation.GetMasterVersion, ModuleId.EEPROM, "Get Master Version");
                if (deviceControllerResult.Succeeded)
                {
                    VersionInfo result = (VersionInfo)deviceControllerResult.Result;
                    this.tbxMasterVer.Text = result.Major.ToString() + "." + result.Minor.ToString();
                    this.dpMasterVersion.IsEnabled = false;
                    this.dpMasterVersion.Visibility = Visibility.Visible;
                }
            }
            bool hasShifter = false;
            int shifterModuleNo = 0;
            foreach (Module updateableModule in controller.UpdateableModules)
            {
                if (updateableModule.ModuleNo == 730 || updateableModule.ModuleNo == 732)
                {
                    hasShifter = true;
                    shifterModuleNo = updateableModule.ModuleNo;
                }
            }
            this.dpShifter.Visibility = Visibility.Collapsed;
            if (hasShifter)
            {
                this.tbxShifter.Text = shifterModuleNo == 730 ? "Version 1" : (shifterModuleNo == 732 ? "Version 2" : "No Shifter");
                this.dpShifter.Visibility = Visibility.Visible;
            }
            this.ShowDialog();
        }

        private void Window_Closing(object sender, CancelEventArgs e) => this.model.Close();
    }
}
