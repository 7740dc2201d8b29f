/*
 * Drives a serial bootloader on a module reached through the UART passthrough. Each command goes
 * out as a packet of length, checksum, command byte and payload, and most are followed by a status
 * query whose reply decides success. Reads use the memory-read command one byte or one chunk at a
 * time. Writes open a download with an address and a length, then stream data packets of at most
 * 252 bytes. GetVersion, BankErase, Read and Load call Open themselves before their commands, and
 * long operations report progress through OnUpdate.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Tordarix.BulkUSB
{
	public class BTLEModule : UARTPassthrough
	{
		/// <summary>
		/// Native handle also handed to the base class; here it is only passed as the first
		/// argument of OnUpdate.
		/// </summary>
		private IntPtr dev;
		/// <summary>
		/// Set true by Open and cleared by Close; commands are sent whether or not it is set.
		/// </summary>
		private bool open;
		/// <summary>
		/// Filled by ReadSerialNumber and exposed through SerialNumber; null until that call
		/// succeeds.
		/// </summary>
		private string serialNumber;


		public BTLEModule(IntPtr device) : base(device)
		{
			this.dev = device;
			
		}

		/// <summary>
		/// Runs Close on collection, which only clears the open flag.
		/// </summary>
		~BTLEModule()
		{
			this.Close();
		}
		
		/// <summary>
		/// Progress callback taking the handle, the operation and a current/total pair; when null,
		/// nothing is reported.
		/// </summary>
		internal API.UpdateCallback OnUpdate { get; set; }
		
		#region Constants
		/// <summary>
		/// Start address that Backup reads from.
		/// </summary>
		private const uint FLASH_BASE = 0x000000;

		/// <summary>
		/// Sent as a single byte after each reply read by ReadByte, GetCommandStatus and Read.
		/// </summary>
		protected const byte ACK = 0xCC;
		protected const byte NAK = 0x33;
		/// <summary>
		/// Largest payload per packet. With the 3-byte header a packet takes at most 255 bytes,
		/// which fits both the 256-byte send buffer and the one-byte length field.
		/// </summary>
		protected const int MAX_PACKET_DATA = 252;

		// Command set
		private const byte COMMAND_PING = 0x20;
		private const byte COMMAND_DOWNLOAD = 0x21;
		private const byte COMMAND_GET_STATUS = 0x23;
		private const byte COMMAND_SEND_DATA = 0x24;
		private const byte COMMAND_RESET = 0x25;
		private const byte COMMAND_SECTOR_ERASE = 0x26;
		private const byte COMMAND_CRC32 = 0x27;
		private const byte COMMAND_GET_CHIP_ID = 0x28;
		private const byte COMMAND_MEMORY_READ = 0x2A;
		private const byte COMMAND_MEMORY_WRITE = 0x2B;
		private const byte COMMAND_BANK_ERASE = 0x2C;
		private const byte COMMAND_SET_CCFG = 0x2D;

		// Pskeys
		private const ushort CONFIG_PAGE_OFFSET_ADDR = 0xC000; // 0xC000 + VERS block offset (0x0) == 0xC000
		private const ushort CONFIG_OFFSET_ADDR = 0xCE00; // 0xCE00 + VERS block offset (0x0) == 0xCE00
		/// <summary>
		/// GetVersion reads 8 bytes from here.
		/// </summary>
		private const ushort CONFIG_VERSION_OFFSET_ADDR = 0x080;
		/// <summary>
		/// GetConfigTableVersion reads 8 bytes from here.
		/// </summary>
		private const ushort CONFIG_TABLE_VERSION_OFFSET_ADDR = 0x088;
		public const ushort PSKEY_ADDR_HEADER = 0xCE00; // 0xCE00 + VERS block offset (0x0) == 0xCE00
		public const ushort PSKEY_ADDR_MODEL_TYPE = 0xCE08; // 0xCE08 + VERS block offset (0x0) == 0xCE08
		public const ushort PSKEY_ADDR_MIN_CONNECTIONS = 0xCE0C; // 0xCE0C + VERS block offset (0x0) == 0xCE0C
		public const ushort PSKEY_ADDR_MAX_CONNECTIONS = 0xCE0E; // 0xCE0E + VERS block offset (0x0) == 0xCE0E
		public const ushort PSKEY_ADDR_ADVERTISING_PACKET = 0xCE10; // 0xCE10 + VERS block offset (0x0) == 0xCE10
		public const ushort PSKEY_ADDR_SCAN_RESPONSE = 0xCE30; // 0xCE30 + VERS block offset (0x0) == 0xCE30
		public const ushort PSKEY_ADDR_ACCESSORY_NAME = 0xCE50; // 0xCE50 + VERS block offset (0x0) == 0xCE50
		public const ushort PSKEY_ADDR_SERIAL_NUMBER = 0xCE70; // 0xCE70 + VERS block offset (0x0) == 0xCE70
		public const ushort PSKEY_ADDR_MODEL_NUMBER = 0xCE90; // 0xCE90 + VERS block offset (0x0) == 0xCE90
		public const ushort PSKEY_ADDR_MANUFACTURER_NAME = 0xCEB0; // 0xCEB0 + VERS block offset (0x0) == 0xCEB0
		public const ushort PSKEY_ADDR_LIVE_PRIVATE_KEY = 0xCED0; // 0xCED0 + VERS block offset (0x0) == 0xCED0
		public const ushort PSKEY_ADDR_DETECTOR_PRIVATE_KEY = 0xCEE0; // 0xCEE0 + VERS block offset (0x0) == 0xCEE0
		public const ushort PSKEY_ADDR_SMART_CORD_PRIVATE_KEY = 0xCEF0; // 0xCEF0 + VERS block offset (0x0) == 0xCEF0
		public const ushort PSKEY_ADDR_RESERVED_FOR_FUTURE = 0xCF00; // 0xCF00 + VERS block offset (0x0) == 0xCF00

		/// <summary>
		/// Offset 9 into the scan-response block, 0xCE39; the name field on the next line starts
		/// two bytes later, at 0xCE3B.
		/// </summary>
		public const ushort PSKEY_ADDR_SCAN_RESPONSE_NAME_LEN = PSKEY_ADDR_SCAN_RESPONSE + 9;
		public const ushort PSKEY_ADDR_SCAN_RESPONSE_NAME = PSKEY_ADDR_SCAN_RESPONSE + 11; // Following length we will use for Name

		// Pskeys Data Length
		Dictionary<ushort, ushort> keys = new Dictionary<ushort, ushort>
		{
			{ PSKEY_ADDR_HEADER,				8 },
			{ PSKEY_ADDR_MODEL_TYPE,			4 },
			{ PSKEY_ADDR_MIN_CONNECTIONS,		2 },
			{ PSKEY_ADDR_MAX_CONNECTIONS,		2 },
			{ PSKEY_ADDR_ADVERTISING_PACKET,	32 },
			{ PSKEY_ADDR_SCAN_RESPONSE,			32 },
			{ PSKEY_ADDR_ACCESSORY_NAME,		32 },
			{ PSKEY_ADDR_SCAN_RESPONSE_NAME,	32 },
			{ PSKEY_ADDR_SERIAL_NUMBER,			32 },
			{ PSKEY_ADDR_MODEL_NUMBER,			32 },
			{ PSKEY_ADDR_MANUFACTURER_NAME,		32 },
			{ PSKEY_ADDR_LIVE_PRIVATE_KEY,		16 },
			{ PSKEY_ADDR_DETECTOR_PRIVATE_KEY,	16 },
			{ PSKEY_ADDR_SMART_CORD_PRIVATE_KEY,16 },
			{ PSKEY_ADDR_RESERVED_FOR_FUTURE,	64 },
			{ PSKEY_ADDR_SCAN_RESPONSE_NAME_LEN,	1 },
		};

		/// <summary>
		/// Values of the status byte returned for GET_STATUS. NoResponse never comes from the
		/// module: it is set locally when the status request can't be sent or no reply is read.
		/// </summary>
		public enum CommandStatus : byte
		{
			Success = 0x40,
			UnknownCommand = 0x41,
			InvalidCommand = 0x42,
			InvalidAddress = 0x43,
			FlashFail = 0x44,

			NoResponse = 0xFF,
		}
		#endregion

		#region Module interface

		/// <summary>
		/// If the module already answers a ping with a Success status, it is taken as open and no
		/// baud rate is set. Otherwise the two sync bytes 0x55 0x55 are sent up to three times.
		/// open becomes true as soon as UartWrite reports success, and no reply to the sync is
		/// read here.
		/// </summary>
		public bool Open(uint baudrate = 57600)
		{
			byte[] sync = { 0x55, 0x55 };

			// A ping followed by a Success status means the bootloader already answers, so the
			// baud rate and sync steps are skipped.
			if (this.WriteCommand(COMMAND_PING, null, 0, 0) && GetCommandStatus() == CommandStatus.Success)
			{
				this.open = true;
				return this.open;
			}
				
			// Connecting is reported with zero progress values, and only when a sync is needed.
			if (OnUpdate != null)
				OnUpdate(dev, API.UpdateOperation.Connecting, 0, 0);

			//Set baudrate to mode 2
			UartSetBaudrate(baudrate);

			//Find the boot client
			for (int i = 0; i < 3; i++)
			{
				if (UartWrite(sync, 2))
				{
					open = true;
					break;
				}
			}
			return open;
		}

		public void Close()
		{
			if (open)
			{
				open = false;
			}
		}

		/// <summary>
		/// Builds [length][checksum][command][payload] in a 256-byte buffer, where checksum is the
		/// command plus every payload byte, wrapping modulo 256. Example: command 0x23 with no data
		/// sends 03 23 23. The UART write is tried up to three times, and the method returns true
		/// on the first success; no reply is read here.
		/// </summary>
		private bool WriteCommand(byte command, byte[] data = null, uint offset = 0, uint length = 0)
		{
			byte[] UARTWriteBuf = new byte[256];

			// Checked before building, so the payload can neither overrun the buffer nor the
			// one-byte length.
			if (length > MAX_PACKET_DATA)
				throw new Exception("Packet data is too big");

			byte checksum = command;
			uint packetLength;



			// A null array sends a bare 3-byte packet even when length is non-zero.
			if (data != null)
			{
				packetLength = 3 + length;
				for (int i = 0; i < length; i++)
				{
					checksum += data[offset + i];
					UARTWriteBuf[3 + i] = data[offset + i];
				}
			}
			else
			{
				packetLength = 3;
			}

			UARTWriteBuf[0] = (byte)packetLength;
			UARTWriteBuf[1] = checksum;
			UARTWriteBuf[2] = command;

			//Send the packet
			for (int i = 0; i < 3; i++)
			{
				if (UartWrite(UARTWriteBuf,(int)packetLength))
					return true;
			}

			return false;
		}

		/// <summary>
		/// A one-byte download: a download of length 1 is opened at addr, then the byte is sent.
		/// Failure at either step returns false.
		/// </summary>
		public bool WriteByte(byte data, uint addr)
		{
			byte[] writeBuf = new byte[] { data };

			if (!BeginDownload(addr, 1))
				return false;
			if (!SendData(writeBuf, 0, 1))
				return false;

			return true;
		}

		/// <summary>
		/// Sends a memory-read request made of the 4-byte big-endian address and a 2-byte count,
		/// reads the reply into the same buffer and acknowledges it. Returns 0 when the request
		/// can't be sent or nothing is read.
		/// </summary>
		public byte ReadByte(uint addr)
		{
			byte[] buffer = new byte[6];

			PackUInt(buffer, 0, addr);
			// Bytes 4 and 5 carry the count to read, here 1; Read puts its chunk size in byte 5
			// the same way.
			buffer[4] = 0; 
			buffer[5] = 1;

			if (!WriteCommand(COMMAND_MEMORY_READ, buffer, 0, 6))
				return 0;
			
			if (UartRead(buffer, 1000) <= 0)
				return 0;
			
			byte[] writeBuf = { ACK };
			UartWrite(writeBuf, 1);
			
			return buffer[0];
		}


		/// <summary>
		/// Opens the module and reads 8 bytes at 0x080 one at a time. Little-endian 16-bit values
		/// are taken from bytes 0–1 and 4–5, so bytes 12 00 00 00 03 00 give build 0x12 and
		/// revision 3. If Open fails, both fields are 0xFFFF.
		/// </summary>
		public VersionInfo GetVersion()
		{
			uint p_buildNumber = 0;
			uint p_hardwareRevision = 0;

			byte[] buffer = new byte[8];
			if (this.Open())
			{
				for (uint i = 0; i < 8; i++)
				{
					buffer[i] = ReadByte(CONFIG_VERSION_OFFSET_ADDR + i);
				}

				p_buildNumber = BitConverter.ToUInt16(buffer, 0);
				p_hardwareRevision = BitConverter.ToUInt16(buffer, 4);
				this.Close();
			}
			else
			{
				p_buildNumber = 0xFFFF;
				p_hardwareRevision = 0xFFFF;
			}

			return new VersionInfo(p_buildNumber, p_hardwareRevision);
		}


		/// <summary>
		/// Works like GetVersion but reads at 0x088. When Open fails, both fields stay 0 rather
		/// than 0xFFFF.
		/// </summary>
		public VersionInfo GetConfigTableVersion()
		{
			uint p_buildNumber = 0;
			uint p_hardwareRevision = 0;

			byte[] buffer = new byte[8];
			if (this.Open())
			{
				for (uint i = 0; i < 8; i++)
				{
					buffer[i] = ReadByte(CONFIG_TABLE_VERSION_OFFSET_ADDR + i);
				}

				p_buildNumber = BitConverter.ToUInt16(buffer, 0);
				p_hardwareRevision = BitConverter.ToUInt16(buffer, 4);
				this.Close();
			}

			return new VersionInfo(p_buildNumber, p_hardwareRevision);
		}


		/// <summary>
		/// Writes data at the key's address with one download and one data packet. Data longer than
		/// 252 bytes makes SendData throw. The address is not looked up in the length table.
		/// </summary>
		public bool SetPsKey(ushort key, byte[] data, UInt16 store = 0)
		{
			uint length = (uint)data.Length;

			if (!BeginDownload(key, length))
				return false;
			if (!SendData(data, 0, length))
				return false;

			return true;
		}

		/// <summary>
		/// Only addresses in the length table are read. The result has the table's length, and each
		/// byte comes from its own ReadByte, so a byte whose read fails is 0. Example:
		/// PSKEY_ADDR_MIN_CONNECTIONS gives the two bytes at 0xCE0C and 0xCE0D.
		/// </summary>
		public bool GetPsKey(ushort key, out byte[] data, UInt16 store = 0)
		{
			if (!keys.ContainsKey(key))
			{
				data = null;
				return false;
			}

			data = new byte[keys[key]];

			for (uint i = 0; i < keys[key]; i++)
			{
				data[i] = ReadByte(key + i);
			}

			return true;
		}

		/// <summary>
		/// Keys missing from the table are left out of the result but still count toward the
		/// progress passed to OnUpdate, which ends at keys.Length. A key listed twice makes
		/// Dictionary.Add throw on its second read.
		/// </summary>
		public Dictionary<ushort, byte[]> ReadPsKeys(ushort[] keys, uint baudrate = 57600)
		{
			Dictionary<ushort, byte[]> dictionary = new Dictionary<ushort, byte[]>();

			int keysRead = 0;

			foreach (ushort key in keys)
			{
				byte[] data;

				if (GetPsKey(key, out data))
					dictionary.Add(key, data);

				if (OnUpdate != null)
					OnUpdate(dev, API.UpdateOperation.Reading, ++keysRead, keys.Length);
			}

			return dictionary;
		}

		public string SerialNumber {
			get { return this.serialNumber; }
		}

		/// <summary>
		/// Keeps the first 8 non-zero bytes of the 32-byte key. Zeros are skipped, not treated as
		/// an end, so "AB\0\0CD" gives "ABCD". The SerialNumber property is set to it.
		/// </summary>
		public bool ReadSerialNumber(ref string strSN)
		{
			StringBuilder sb = new StringBuilder(8);
			byte[] buffer;

			if (GetPsKey(PSKEY_ADDR_SERIAL_NUMBER, out buffer))
			{
				for (int i = 0; i < buffer.Length; i++)
				{
					// Each byte becomes the char with the same code.
					char c = Convert.ToChar(buffer[i]);
					if (c != 0)
						sb.Append(c);
					if (sb.Length == 8)
						break;
				}
				strSN = serialNumber = sb.ToString();
				return true;
			}

			return false;
		}

		public bool EraseBLEConfig()
		{
			//0xC000 is the starting address of the memory where if it's all 0xFF we force a reset for the config from the VERS
			return EraseFlashSector(CONFIG_PAGE_OFFSET_ADDR);
		}
		#endregion

		#region Commands

		/// <summary>
		/// Sends GET_STATUS, reads the reply, acknowledges it and returns its first byte as a
		/// status. A byte outside the enum comes back as its raw value.
		/// </summary>
		public CommandStatus GetCommandStatus()
		{
			byte[] buffer = new byte[256];
			if (!WriteCommand(COMMAND_GET_STATUS))
				return CommandStatus.NoResponse;
			if (UartRead(buffer, 1000) <= 0)
				return CommandStatus.NoResponse;

			byte[] writeBuf = { ACK };
			UartWrite(writeBuf, 1);

			return (CommandStatus)buffer[0];
		}

		/// <summary>
		/// The payload is the 4-byte big-endian address. Success needs both the send and a Success
		/// status.
		/// </summary>
		public bool EraseFlashSector(uint address)
		{
			byte[] buffer = new byte[4];

			PackUInt(buffer, 0, address);

			return WriteCommand(COMMAND_SECTOR_ERASE, buffer, 0, 4) && GetCommandStatus() == CommandStatus.Success;
		}

		/// <summary>
		/// Opens at the given rate first, and returns false if no boot client is found.
		/// </summary>
		public bool BankErase(uint baudrate = 57600)
		{
			if (!Open(baudrate))
				return false;

			return WriteCommand(COMMAND_BANK_ERASE) && GetCommandStatus() == CommandStatus.Success;
		}

		/// <summary>
		/// The payload is the address followed by the length, each big-endian. Address 0x1000 with
		/// length 0x20 sends 00 00 10 00 00 00 00 20. SendData packets for that range follow.
		/// </summary>
		public bool BeginDownload(uint address, uint length)
		{
			byte[] buffer = new byte[8];

			PackUInt(buffer, 0, address);
			PackUInt(buffer, 4, length);

			return WriteCommand(COMMAND_DOWNLOAD, buffer, 0, (uint)buffer.Length) && GetCommandStatus() == CommandStatus.Success;
		}

		/// <summary>
		/// Sends data[offset] through data[offset+length-1] as one packet, then waits for its
		/// status.
		/// </summary>
		public bool SendData(byte[] data, uint offset, uint length)
		{
			if (length > MAX_PACKET_DATA)
				throw new Exception("Packet data is too big");

			return WriteCommand(COMMAND_SEND_DATA, data, offset, length) && GetCommandStatus() == CommandStatus.Success;
		}

		/// <summary>
		/// Reads length bytes in chunks of up to 252, so 600 bytes become 252, 252 and 96. Each
		/// chunk is a memory-read request, then the reply, then an ACK. Received bytes go to
		/// data[address + i], so data must be at least address + length long. Any failed send or
		/// short reply returns false at once.
		/// </summary>
		public bool Read(uint address, byte[] data, int length, uint baudrate = 57600)
		{
			byte[] buffer = new byte[256];

			int remaining = length;
			int total = 0;

			if (!this.Open(baudrate))
			{
				return false;
			}

			while (remaining > 0)
			{
				int chunk = Math.Min(remaining, MAX_PACKET_DATA);
				PackUInt(buffer, 0, address);
				buffer[4] = 0;
				buffer[5] = (byte)chunk;

				if (WriteCommand(COMMAND_MEMORY_READ, buffer, 0, 6))
				{
					byte[] writeBuf = { ACK };

					
					// A reply shorter than the chunk fails the read.
					if (UartRead(buffer, 1000) < chunk)
					{
						return false;
					}					

					UartWrite(writeBuf, 1);

					
					for (int i = 0; i < chunk; i++)
					{
						data[address + i] = buffer[i];
					}

					
				}
				else
				{
					return false;
				}

				// Progress gives the chunk's start address against the total byte count, not the
				// number of bytes read so far.
				if (OnUpdate != null)
					OnUpdate(dev, API.UpdateOperation.Reading, (int)address, length);
				
				
				address += (uint)chunk;
				total += chunk;
				remaining = remaining - chunk;

			}

			return true;
		}

		/// <summary>
		/// Reads 0x20000 (131072) bytes from address 0. The file is written, replacing any existing
		/// one, only if every chunk was read.
		/// </summary>
		public bool Backup(string fileName)
		{
			byte[] data = new byte[0x20000];
			if (!this.Read(FLASH_BASE, data, data.Length))
			{
				return false;
			}
			File.WriteAllBytes(fileName, data);
			return true;
		}
		/// <summary>
		/// Parses the file into an IntelHex built with 0xFF and flashes it through Load(ref
		/// IntelHex).
		/// </summary>
		public bool Load(string dfuFilename, uint baudrate = 57600)
		{
			IntelHex intel = new IntelHex(0xFF);
			using (Stream f = new FileStream(dfuFilename, FileMode.Open))
				intel.Parse(f);

			return Load(ref intel, baudrate);
		}

		/// <summary>
		/// Same as the file overload, but parses an in-memory byte array.
		/// </summary>
		public bool Load(byte[] intel_data, uint baudrate = 57600)
		{
			IntelHex intel = new IntelHex(0xFF);
			intel.Parse(intel_data);

			return Load(ref intel, baudrate);
		}

		/// <summary>
		/// Erases from MinAddress in 4096-byte steps until MaxAddress is reached. It then opens one
		/// download of MaxAddress − MinAddress bytes and streams them in 252-byte packets. Example:
		/// Min 0x0 and Max 0x1100 erase at 0x0000 and 0x1000, then send 17 packets of 252 bytes and
		/// one of 68 (4352 in total). Any failed step returns false at once, so the flash may be
		/// left partly erased or written.
		/// </summary>
		public bool Load(ref IntelHex intel, uint baudrate = 57600)
		{
			byte[] data = intel.GetData(intel.MinAddress, intel.MaxAddress);
			uint address = intel.MinAddress;
			int total_len = (int)(intel.MaxAddress - intel.MinAddress);
			int count = 0;

			if (!this.Open(baudrate))
			{
				return false;
			}

			// Erase
			while (address < intel.MaxAddress)
			{
				if (!this.EraseFlashSector(address))
				{
					return false;
				}


				if (OnUpdate != null)
					OnUpdate(dev, API.UpdateOperation.Erasing, (int)address, total_len);

				address += 4096;
				count += 4096;
			}


			// Write
			uint position = 0;
			uint remaining = intel.MaxAddress - intel.MinAddress;
			uint chunk = 0;
			int total = 0;

			// The download covers the whole image, so every following packet belongs to this one
			// download.
			if (this.BeginDownload(intel.MinAddress, (intel.MaxAddress - intel.MinAddress)))
			{
				while (remaining > 0)
				{
					chunk = Math.Min(remaining, MAX_PACKET_DATA);

					if (!this.SendData(data, position, chunk))
					{
						return false;
					}


					position += chunk;
					remaining -= chunk;
					total += (int)chunk;

					if (OnUpdate != null)
						OnUpdate(dev, API.UpdateOperation.Writing, total, total_len);

				}
			}
			else
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Utilities
		/// <summary>
		/// Big-endian: 0x12345678 is stored as 12 34 56 78.
		/// </summary>
		private void PackUInt(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		/// <summary>
		/// Inverse of PackUInt.
		/// </summary>
		private uint UnpackUInt(byte[] buffer, int offset)
		{
			return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
		}
		#endregion
	}
}
