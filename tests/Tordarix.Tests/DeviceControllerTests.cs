using System.Threading;
using Tordarix.BulkUSB;
using Xunit;

namespace Tordarix.Tests
{
    /// <summary>
    /// The plain DeviceController against the device stand-in.
    /// </summary>
    public class DeviceControllerTests : DeviceTest
    {
        [Fact]
        public void DeviceIsPolledDetachedAndAttachedAgain()
        {
            DeviceController controller = new DeviceController();
            ManualResetEvent attached = new ManualResetEvent(false), detached = new ManualResetEvent(false);
            controller.OnDeviceAttach = device => attached.Set();
            controller.OnDeviceDetach = device => detached.Set();

            controller.Poll();
            Assert.Equal("TDX0001234", controller.Device.SerialNumber);
            Assert.Equal(0x0100, controller.Device.ProductID);
            Assert.False(controller.Device.IsTestMode);

            System.IO.File.Delete(InDevice("present"));
            Assert.True(detached.WaitOne(5000));
            WaitFor(() => controller.Device == null);
            attached.Reset();
            System.IO.File.WriteAllText(InDevice("present"), "");
            Assert.True(attached.WaitOne(5000));
            Assert.Equal("TDX0001234", controller.Device.SerialNumber);
        }
    }
}
