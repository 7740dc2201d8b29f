using System;
using System.Windows.Input;
using Tordarix.BulkUSB;

namespace DetectorTools
{
    /// <summary>
    /// Owns the device controller of the main window. Attach and detach arrive on the USB
    /// library's thread and are shown on the window's dispatcher.
    /// </summary>
    public class MainWindowViewModel
    {
        private MainWindow win;
        private BootDeviceController controller;
        private RelayCommand aboutDeviceCommand;
        private RelayCommand aboutSupportedDevicesCommand;

        public MainWindowViewModel(MainWindow win)
        {
            this.win = win;
            this.controller = new BootDeviceController();
            this.controller.OnDeviceAttach += new BootDeviceController.DeviceCallback(this.controller_OnDeviceAttach);
            this.controller.OnDeviceDetach += new BootDeviceController.DeviceCallback(this.controller_OnDeviceDetach);
            this.controller.Poll();
        }

        private void controller_OnDeviceAttach(BootDevice device)
        {
            string name = this.controller.Info != null ? this.controller.Info.Name : device.ProductName;
            this.win.Dispatcher.BeginInvoke((Action)(() => this.ShowDevice(true, name, device.SerialNumber)));
        }

        private void controller_OnDeviceDetach(BootDevice device)
        {
            this.win.Dispatcher.BeginInvoke((Action)(() => this.ShowDevice(false, string.Empty, string.Empty)));
        }

        private void ShowDevice(bool connected, string name, string serialNumber)
        {
            this.win.Connected = connected;
            this.win.txtDeviceName.Text = name;
            this.win.txtSN.Text = serialNumber;
            this.win.deviceStatus.Content = connected ? "Connected" : "Not Connected";
        }

        public ICommand AboutDeviceCommand => this.aboutDeviceCommand ?? (this.aboutDeviceCommand = new RelayCommand(param =>
            new AboutDeviceWindow(this.controller, this.controller.Info, this.controller.Device?.SerialNumber, this.win.Connected)));

        public ICommand AboutSupportedDevicesCommand => this.aboutSupportedDevicesCommand ?? (this.aboutSupportedDevicesCommand = new RelayCommand(param =>
            new AboutWindow(this.controller) { Owner = this.win }.ShowDialog()));
    }
}
