using System.Collections.Generic;

namespace Tordarix.BulkUSB
{
	/// <summary>
	/// easy method to retrieve device from bulkusb code
	/// </summary>
	static class Devices
	{
		static Dictionary<int, string> DeviceTypes = new Dictionary<int, string>()
		{
			{0, "NONE" },
			{1, "M3" },
			{2, "M4" },
			{3, "M7" },
			{4, "DISPLAY" },
			{5, "CONTROL" }
		};

		/// <summary>
		/// Returns null for any code outside 0 to 5; code 0 gives the string "NONE", not null.
		/// </summary>
		public static string GetDeviceType(int type)
		{
			if(DeviceTypes.TryGetValue(type, out string output))
			{
				return output;
			}
			else
			{
				return null;
			}
		}
	}
}
