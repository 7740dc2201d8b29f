/*
 * Wraps a native bulk-USB handle together with the descriptor strings copied from the
 * BulkDeviceInfo it was opened with. Close, test-mode and bootloader calls are forwarded to the
 * native API with that handle.
 */
using System;
using System.Threading;


namespace Tordarix.BulkUSB
{

	public class Device
	{
		protected IntPtr devPtr;


		protected BulkDeviceInfo Info { get; private set; }

		public IntPtr DevPtr { get { return devPtr; } }
		public ushort VendorID { get; private set; }
		public ushort ProductID { get; private set; }
		public String Manufacturer { get; private set; }
		public String ProductName { get; private set; }
		public String SerialNumber { get; private set; }
		public String DevicePath { get; private set; }

		public Device(IntPtr dev, BulkDeviceInfo info)
		{
			this.devPtr = dev;
			this.Info = info;
			VendorID = info.vendor_id;
			ProductID = info.product_id;
			Manufacturer = info.manufacturer;
			ProductName = info.product;
			SerialNumber = info.serial;
			DevicePath = info.devicePath;
		}

		/// <summary>
		/// Copies the handle value, not the device, so both objects then refer to the same native
		/// handle.
		/// </summary>
		public Device(Device dev)
		{
			this.devPtr = dev.devPtr;
			this.Info = dev.Info;
			VendorID = Info.vendor_id;
			ProductID = Info.product_id;
			Manufacturer = Info.manufacturer;
			ProductName = Info.product;
			SerialNumber = Info.serial;
			DevicePath = Info.devicePath;
		}
		
		public void Close()
		{
			API.bulk_device_close(devPtr);
		}

		public bool IsTestMode
		{
			get { return API.bulk_device_is_testmode(devPtr); }
		}

		public bool EnterBootloader()
		{
			return API.testmode_enter_bootloader(devPtr);
		}

		public bool ExitBootloader()
		{
			// Calls the same native function as ExitRamcode.
			return API.boot_exit_ramcode(devPtr);
		}

		public bool ExitRamcode()
		{
			return API.boot_exit_ramcode(devPtr);
		}

		/// <summary>
		/// Throws in test mode. After the native load, waits 100 ms before returning its status.
		/// </summary>
		public bool LoadRamModule(byte[] ramcode, uint address)
		{
			if (IsTestMode)
				throw new Exception("Cannot load ramcode in test mode");
		
			bool status = API.boot_load_ramcode(devPtr, address, ramcode, ramcode.Length);

			Thread.Sleep(100);

			return status;
		}
	}
}
