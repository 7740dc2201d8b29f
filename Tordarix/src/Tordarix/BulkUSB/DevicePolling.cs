/*
 * Sends one poll byte over the UART passthrough and splits the reply into 32-bit values of four
 * bytes each, in machine byte order.
 */
using System;

namespace Tordarix.BulkUSB
{
	public class DevicePolling : UARTPassthrough
	{
		private const byte POLL_ALL_DEVICES = 0x01;

		IntPtr dev;

		public DevicePolling(IntPtr device) : base(device)
		{
			this.dev = device;
		}

		~DevicePolling()
		{
		}


		public uint[] Poll()
		{
			byte[] buffer = new byte[64];
			uint[] buf_out = new uint[64];
			int reply_length = 0;
			int count = 0;

			if (UartWrite(new byte[] { POLL_ALL_DEVICES }, 1))
			{
				reply_length = UartRead(buffer, 1000);
				// A 6-byte reply gives two values; the second also takes two buffer bytes that lie
				// past the reply.
				for (count = 0; (count * 4) < reply_length; count++)
					buf_out[count] = BitConverter.ToUInt32(buffer, count * 4);
			}

			Array.Resize<uint>(ref buf_out, count);

			return buf_out;
		}
	}
}
