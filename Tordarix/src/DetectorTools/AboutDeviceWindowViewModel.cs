using System;
using System.Windows.Input;
using System.ComponentModel;
using Tordarix.BulkUSB;
using System.Windows;

namespace DetectorTools
{
    public class AboutDeviceWindowViewModel : INotifyPropertyChanged
    {
        private AboutDeviceWindow win;
        private BootDeviceController controller;
        private RelayCommand closeCommand;
        private int progressValue;
        private int progressMax;
        private bool progressIndeterminate;
        private Visibility progressVisibility;

        public event PropertyChangedEventHandler PropertyChanged;

        public AboutDeviceWindowViewModel(AboutDeviceWindow win, BootDeviceController controller)
        {
            this.win = win;
            this.controller = controller;
            this.controller.OnUpdate += new BootDeviceController.UpdateCallback(this.controller_OnUpdate);
            this.controller.OnAllOperationsComplete += new BootDeviceController.ResultsCallback(this.controller_OnAllOperationsComplete);
        }

        public void Close()
        {
            this.controller.OnUpdate -= new BootDeviceController.UpdateCallback(this.controller_OnUpdate);
            this.controller.OnAllOperationsComplete -= new BootDeviceController.ResultsCallback(this.controller_OnAllOperationsComplete);
        }

        private void controller_OnUpdate(
          BootDevice device,
          string message,
          int value,
          int total)
        {
            if (value == -1 || total == -1)
            {
                this.ProgressIndeterminate = true;
            }
            else
            {
                this.ProgressIndeterminate = false;
                this.ProgressValue = value;
                this.ProgressMax = total;
            }
            if (this.ProgressVisibility == Visibility.Visible)
                return;
            this.ProgressVisibility = Visibility.Visible;
        }

        private void controller_OnDeviceDetach(BootDevice device)
        {
        }

        private void controller_OnDeviceAttach(BootDevice device)
        {
        }

        private void controller_OnAllOperationsComplete(DeviceControllerResult[] results)
        {
            foreach (DeviceControllerResult result in results)
            {
                int num = result.Operation == ControllerOperation.GetSupportedDevices ? (result.Succeeded ? 1 : 0) : 0;
            }
        }

        public ICommand CloseCommand => this.closeCommand ?? (this.closeCommand = new RelayCommand(param => this.win.Close(), param => !this.controller.IsBusy));

        public bool ProgressIndeterminate
        {
            get => this.progressIndeterminate;
            set
            {
                if (this.progressIndeterminate == value)
                    return;
                this.progressIndeterminate = value;
                this.InvokePropertyChanged("ProgressIndeterminate");
            }
        }

        public int ProgressValue
        {
            get => this.progressValue;
            set
            {
                if (this.progressValue == value)
                    return;
                this.progressValue = value;
                this.InvokePropertyChanged("ProgressValue");
            }
        }

        public int ProgressMax
        {
            get => this.progressMax;
            set
            {
                if (this.progressMax == value)
                    return;
                this.progressMax = value;
                this.InvokePropertyChanged("ProgressMax");
            }
        }

        public Visibility ProgressVisibility
        {
            get => this.progressVisibility;
            set
            {
                if (this.progressVisibility == value)
                    return;
                this.progressVisibility = value;
                this.InvokePropertyChanged("ProgressVisibility");
            }
        }

        private void InvokePropertyChanged(string propertyName) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
