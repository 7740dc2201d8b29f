using System;

namespace Tordarix.BulkUSB
{

	public class TestModeDeviceController
	{
		private TestModeDevice current;
		private IntPtr notify;

		private ushort vendorId;
		/// <summary>
		/// Kept in fields so the native library's callbacks stay reachable and are not garbage
		/// collected.
		/// </summary>
		private readonly API.Callback deviceAttach;
		private readonly API.Callback deviceDetach;

		public delegate void TestModeDeviceCallback(TestModeDevice device);
		public TestModeDeviceCallback OnDeviceAttach { get; set; }
		public TestModeDeviceCallback OnDeviceDetach { get; set; }

		public TestModeDevice Device { get { return current; } }

		public TestModeDeviceController(ushort vendorId = 0x22E3)
		{
			this.vendorId = vendorId;
			this.deviceAttach = new API.Callback(this.DeviceAttach);
			this.deviceDetach = new API.Callback(this.DeviceDetach);

			if (!API.bulk_device_init())
				throw new Exception("Failed to initialize Bulk USB library");

			this.notify = API.bulk_device_register_callbacks(vendorId, this.deviceAttach, this.deviceDetach);

			if (this.notify == IntPtr.Zero)
				throw new Exception("Failed to initialized USB notifications");
		}

		~TestModeDeviceController()
		{
			if (notify != IntPtr.Zero)
				API.bulk_device_deregister_callbacks(notify);
			API.bulk_device_deinit();
		}

		public void Poll(int deviceCount = 1)
		{
			BulkDeviceInfo info = new BulkDeviceInfo();

			for (int idx = 0; idx < deviceCount; idx++)
			{
				if (API.bulk_device_poll(notify, vendorId, ref info, idx))
					this.DeviceAttach(ref info);
			}
		}

		private void DeviceAttach(ref BulkDeviceInfo info)
		{
			// Nothing is opened if no attach handler is set, and a second attach is ignored while
			// a device is current.
			if (OnDeviceAttach != null)
			{
				// This should only occur once, however it can attach twice, so this is a work around

				if (current == null)
				{
					// First thing we do when we receive this message is try to exit the ramcode and reset the unit, because the module might already be in ramcode

					IntPtr ptr = API.bulk_device_open(ref info);

					// Make sure we can get a pointer

					if (ptr != IntPtr.Zero)
					{
						// If it is not already in test mode, let's try to force it

						if (!API.bulk_device_is_testmode(ptr))
						{
							API.boot_exit_ramcode(ptr);
							API.bulk_device_close(ptr);
							return;
						}

						current = new TestModeDevice(ptr, info);
						OnDeviceAttach(current);
					}


				}
			}
		}

		private void DeviceDetach(ref BulkDeviceInfo info)
		{
			// Matches by device path. The handler, if any, runs before the handle is closed and
			// cleared.
			if (current != null && current.DevicePath == info.devicePath)
			{
				if (OnDeviceDetach != null)
					OnDeviceDetach(current);
				API.bulk_device_close(current.DevPtr);
				current = null;
			}
		}
	}
}
