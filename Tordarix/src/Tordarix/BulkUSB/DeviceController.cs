/*
 * Initialises the bulk-USB library, registers attach and detach callbacks for one vendor ID and
 * holds at most one opened Device. Attach events, from native notifications or from Poll, open a
 * device only when an attach handler is set and no device is held. A detach matching the held
 * device's path frees that slot again.
 */
using System;

namespace Tordarix.BulkUSB
{
	public class DeviceController
	{
		public delegate void DeviceCallback(Device device);

		private Device current;
		private IntPtr notify;

		private ushort vendorId;
		/// <summary>
		/// Held in fields so the delegates stay reachable while the native registration may call
		/// them.
		/// </summary>
		private readonly API.Callback deviceAttach;
		private readonly API.Callback deviceDetach;

		public DeviceCallback OnDeviceAttach { get; set; }
		public DeviceCallback OnDeviceDetach { get; set; }

		public Device Device { get { return current; } }

		public DeviceController(ushort vendorId = 0x22E3)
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

		/// <summary>
		/// Deregisters only if registration succeeded, then shuts the library down.
		/// </summary>
		~DeviceController()
		{
			if (notify != IntPtr.Zero)
				API.bulk_device_deregister_callbacks(notify);
			API.bulk_device_deinit();
		}

		/// <summary>
		/// Queries each index below deviceCount and treats each hit as an attach. Once a device is
		/// held, later hits open nothing.
		/// </summary>
		public void Poll(int deviceCount = 1)
		{
			BulkDeviceInfo info = new BulkDeviceInfo();

			for (int idx = 0; idx < deviceCount; idx++ )
			{
				if (API.bulk_device_poll(notify, vendorId, ref info, idx))
					this.DeviceAttach(ref info);
			}

		}

		private void DeviceAttach(ref BulkDeviceInfo info)
		{
			// Without an attach handler, the device is never opened.
			if (OnDeviceAttach != null && current == null)
			{
				IntPtr devPtr = API.bulk_device_open(ref info);

				if (devPtr != IntPtr.Zero)
				{
					current = new Device(devPtr, info);
					OnDeviceAttach(current);
				}
			}
		}

		/// <summary>
		/// Matches by device path. The handler, if any, runs before the handle is closed and
		/// cleared.
		/// </summary>
		private void DeviceDetach(ref BulkDeviceInfo info)
		{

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
