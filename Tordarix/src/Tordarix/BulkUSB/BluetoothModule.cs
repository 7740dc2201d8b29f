/*
 * Talks to a Bluetooth module through the UART passthrough by running a BCSP-style link. A
 * background thread performs the sync/conf handshake, parses incoming packets and sends acks.
 * Request methods on the caller's thread send reliable packets and block on a per-channel event
 * for the reply. Open sets the baud rate, starts that thread, waits for the handshake, then reads
 * the address and serial number; Close stops the thread. PS key reads, writes and clears are BCCMD
 * get/set requests on the BCCMD channel, and firmware loading uses USB DFU class and vendor
 * requests on the DFU channel. The two Load overloads chain these steps: enter DFU mode, download
 * the image, reset, reconnect, then apply keys from a PSR file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Diagnostics;
using Tordarix.Bluetooth;

namespace Tordarix.BulkUSB
{
    /// <summary>
    /// Communication interface for Bluetooth module.
    /// </summary>
    public class BluetoothModule : UARTPassthrough
    {
        /// <summary>
        /// Link thread running ThreadRun; each Open creates a new one, and Close or Open's timeout
        /// path stops it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Set to make the link thread leave its loop. It is reset right after the join so the next
        /// Open's thread does not exit on its first poll.
        /// </summary>
        private ManualResetEvent closeEvent;
        /// <summary>
        /// Set by HandleLinkEstablishment when the handshake reaches garrulous. Open waits on it
        /// and then resets it.
        /// </summary>
        private ManualResetEvent readyEvent;

        /// <summary>
        /// Indexed by the channel number of incoming reliable packets. The constructor fills only
        /// the BCCMD and DFU slots, so reliable packets on any other channel are acked but not
        /// delivered.
        /// </summary>
        private Bluetooth.BcspChannel[] channels = new Bluetooth.BcspChannel[16];

        // Packet len is same as Windows nad Windows Mobile.
        // Also 1024 bytes should be bigger than some outlier mWrite data from OCX.
        private const int BCSP_MAX_PACKET_LEN = 1024;

        /// <summary>
        /// Handshake stages. shy resends sync until it sees sync_resp. curious resends conf until
        /// it sees conf_resp. garrulous opens the link for reliable traffic and is never left until
        /// the thread restarts.
        /// </summary>
        private enum LinkState
        {
            shy = 0,
            curious = 1,
            garrulous = 2,
        }

        /// <summary>
        /// Sequence number expected next from the module, kept modulo 8. It goes out as the ack
        /// field of every ack and reliable packet.
        /// </summary>
        private int txack = 0;
        /// <summary>
        /// Sequence number for the next outgoing reliable packet; it wraps from 7 to 0.
        /// </summary>
        private int txseq = 0;
        /// <summary>
        /// Ack field of the last ack-only or reliable packet received from the module.
        /// </summary>
        private int rxack = 0;
        private LinkState linkState = LinkState.shy;
        /// <summary>
        /// While true, BcspSendReliable sends nothing and returns false. ThreadRun sets it at start
        /// and only the conf_resp step clears it, so requests made before the handshake fail.
        /// </summary>
        private bool choked = true;
        /// <summary>
        /// Tick count of the last sync or conf sent; ThreadRun uses it to pace resends.
        /// </summary>
        private int lastTx = 0;
        /// <summary>
        /// Set by the receive path for each reliable packet and cleared by the link thread after it
        /// sends one ack-only packet.
        /// </summary>
        private bool sendAck = false;
        private int start = 0;
        /// <summary>
        /// True only between a completed handshake in Open and the next Close; Close does nothing
        /// while it is false.
        /// </summary>
        private bool open = false;
        /// <summary>
        /// Native handle given to the base class and passed as the first argument of every OnUpdate
        /// call.
        /// </summary>
        private IntPtr dev;

        /// <summary>
        /// Filled by Open from the address key; it keeps its previous value if that read fails.
        /// </summary>
        private Bluetooth.BluetoothAddress addr = new Bluetooth.BluetoothAddress();

        /// <summary>
        /// Null until the first successful handshake; after that it holds the value read, or "" if
        /// the read fails.
        /// </summary>
        private string serialNumber = null;

        /// <summary>
        /// Optional progress callback taking device, operation, current and total. It gets -1, -1
        /// when there is no count, and 100, 100 whenever a connect attempt ends, whether or not it
        /// succeeded.
        /// </summary>
        internal API.UpdateCallback OnUpdate { get; set; }

        // Constants
        public const UInt16 BT_ADDRESS = 0x0001;  // Known as BDADDR_UAP_LAP

        public const UInt16 FRIENDLY_NAME = 0x0108;  // Known as FIRMLATEST
        public const UInt16 SERIAL_NUMBER = 0x028C;
        private const UInt16 BT_VERSION = 0x028B;
        private const UInt16 INITIAL_BOOTMODE = 0x03CD;
        private const UInt16 BAUDRATE = 0x04B8;
        private const UInt16 BAUD_57600 = 0x00EC;
        private const UInt16 BAUD_480600 = 0x075F;

        // PSKEY store numbers.
        public const UInt16 BLUETOOTH_STORE = 0x0000;
        /// <summary>
        /// Store selector that ClearTrustedDevices passes to ClearPsKey.
        /// </summary>
        private const UInt16 BLUETOOTH_CLEAR_ALLSTORES = 0x000B;

        /// <summary>
        /// Milliseconds between resends of sync while shy; TCONF_TIMEOUT plays the same role for
        /// conf while curious.
        /// </summary>
        private const int TSHY_TIMEOUT = 150;
        private const int TCONF_TIMEOUT = 150;
        /// <summary>
        /// Time Open waits for the handshake before stopping the thread and failing (15 s).
        /// </summary>
        private const int LINK_TIMEOUT = 15000;
        /// <summary>
        /// Poll interval of the link thread, in milliseconds.
        /// </summary>
        private const int POLL_INTERVAL = 20;
        private const int WINDOW_SIZE = 4;

        /// <summary>
        /// C runtime memcmp, used only by ArrayCompare; the two byte arrays are marshalled as
        /// pointers to their contents.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, long count);

        /// <summary>
        /// Channels and events are created once here and reused by every later Open and Close.
        /// </summary>
        public BluetoothModule(IntPtr device) : base(device)
        {
            dev = device;

            // Create our channels
            channels[BCCMD.CHANNEL] = new Bluetooth.BcspChannel(); // BCCMD service
            channels[DFU.CHANNEL] = new Bluetooth.BcspChannel(); // DFU service

            // Create events
            closeEvent = new ManualResetEvent(false);
            readyEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Finalizer stops a link thread that is still running; it has no effect if the object was
        /// never opened.
        /// </summary>
        ~BluetoothModule()
        {
            Close();
        }

        /// <summary>
        /// Link establishment payloads. Each array is both sent and compared against incoming
        /// channel-1 payloads, so a change to one alters both directions of the handshake.
        /// </summary>
        private byte[] sync = { 0xDA, 0xDC, 0xED, 0xED };
        private byte[] sync_resp = { 0xAC, 0xAF, 0xEF, 0xEE };
        private byte[] conf = { 0xAD, 0xEF, 0xAC, 0xED };
        private byte[] conf_resp = { 0xDE, 0xAD, 0xD0, 0xD0 };

        /// <summary>
        /// Connects at the given baud rate. It reports progress, sets the UART rate, resets both
        /// channels, starts the link thread and waits up to LINK_TIMEOUT for the handshake. Once
        /// the link is up it pauses one second, marks the object open, then reads the address and
        /// serial number. A failure of either read does not change the result, so the method
        /// returns true whenever the handshake completed.
        /// </summary>
        public bool Open(UInt32 baudrate = 57600)
        {
            start = Environment.TickCount;

            if (OnUpdate != null)
            {
                OnUpdate(dev, API.UpdateOperation.Connecting, -1, -1);
            }

            // Set the baudrate provided
            if (!UartSetBaudrate(baudrate))
            {
                // Returns before any thread exists, so this path leaves nothing to stop.
                return false;
            }

            // Reset the channels to a sane initial state
            channels[BCCMD.CHANNEL].Reset();
            // The channels are reset before the link thread starts, so nothing the new thread
            // delivers can be cleared by this step.
            channels[DFU.CHANNEL].Reset();

            // ParameterizedThreadStart passes a null argument, and ThreadRun does not read it.
            thread = new Thread(new ParameterizedThreadStart(ThreadRun));
            thread.Start();

            // Wait for link to be established
            if (!readyEvent.WaitOne(LINK_TIMEOUT))
            {
                // Same stop sequence as Close. open is still false here, which is why the thread
                // is stopped directly instead of through Close.
                closeEvent.Set();
                thread.Join(5000);
                closeEvent.Reset();

                if (OnUpdate != null)
                {
                    OnUpdate(dev, API.UpdateOperation.Connecting, 100, 100);
                }
                return false;
            }
            // Cleared so that a later Open waits for its own handshake and not this one.
            readyEvent.Reset();

            Thread.Sleep(1000);

            // Set before the reads because GetPsKey and the other requests need a running link,
            // and because Close acts only when open is set.
            open = true;

            UInt32 uLap = 0;
            ushort uUap = 0;
            ushort uNap = 0;

            // On failure addr keeps whatever values it held before.
            if (ReadAddress(ref uNap, ref uUap, ref uLap))
            {
                addr.NNap = uNap;
                addr.NUap = uUap;
                addr.NLap = uLap;
            }

            // Read serial number
            serialNumber = "";
            // The field is cleared first, so a failed read leaves "" rather than the previous
            // module's serial number.
            ReadSerialNumber(ref serialNumber);

            if (OnUpdate != null)
            {
                OnUpdate(dev, API.UpdateOperation.Connecting, 100, 100);
            }

            return open;
        }

        /// <summary>
        /// The join waits at most 5 s. open is cleared even if the thread has not finished by then.
        /// </summary>
        public void Close()
        {
            if (open)
            {
                closeEvent.Set();
                thread.Join(5000);
                closeEvent.Reset();
                open = false;
            }
        }

        public Bluetooth.BluetoothAddress Address
        {
            get
            {
                return addr;
            }
        }

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }

        /// <summary>
        /// Opens and closes its own connection at 57600 baud. Major and minor come from the first
        /// two little-endian 16-bit words of the version key. Both stay 0 if Open or the read
        /// fails, and the build fields are always NOT_REPORTED.
        /// </summary>
        public VersionInfo GetVersion()
        {
            UInt32 uMajorVersion = 0;
            UInt32 uMinorVersion = 0;
            UInt32 uBuildNumber = VersionInfo.NOT_REPORTED;
            UInt32 uCurrentBuildId = VersionInfo.NOT_REPORTED;

            if (Open(57600))
            {
                byte[] version;
                if (GetPsKey(BluetoothModule.BT_VERSION, out version))
                {
                    uMajorVersion = BitConverter.ToUInt16(version, 0);
                    uMinorVersion = BitConverter.ToUInt16(version, 2);
                }
                Close();
            }

            return new VersionInfo(uMajorVersion, uMinorVersion, uBuildNumber, uCurrentBuildId);
        }

        /// <summary>
        /// The address key must return exactly 8 bytes, or the method returns false; on any failure
        /// the ref outputs are left untouched. LAP is stored as two 16-bit words with the high word
        /// first; UAP and NAP are little-endian words at offsets 4 and 6.
        /// </summary>
        public bool ReadAddress(ref UInt16 uNap, ref UInt16 uUap, ref UInt32 uLap)
        {
            byte[] response;

            if (GetPsKey(BluetoothModule.BT_ADDRESS, out response))
            {
                if (response.Length != 8)
                {
                    return false;
                }

                byte[] data =
                {
                    response[2],
                    response[3],
                    response[0],
                    response[1],
                };
                // The two words are swapped back into little-endian order. For example, response
                // bytes 12 00 56 34 become data 56 34 12 00, giving uLap = 0x00123456.
                uLap = BitConverter.ToUInt32(data, 0);
                uUap = BitConverter.ToUInt16(response, 4);
                uNap = BitConverter.ToUInt16(response, 6);

                return (true);
            }
            else
            {
                return (false);
            }
        }

        /// <summary>
        /// Skips zero bytes and stops once 8 characters are collected. This recovers the text that
        /// SetBluetoothSerialNumber stores as character, zero pairs: bytes 'A',0,'B',0,... give
        /// "AB...". Convert.ToChar maps each byte to the char with the same code.
        /// </summary>
        public bool ReadSerialNumber(ref string strSN)
        {
            StringBuilder sb = new StringBuilder(8);
            byte[] response;

            if (GetPsKey(BluetoothModule.SERIAL_NUMBER, out response))
            {
                for (int i = 0; i < response.Length; i++)
                {
                    char c = Convert.ToChar(response[i]);
                    if (c != '\0')
                    {
                        sb.Append(c);
                    }
                    if (sb.Length == 8)
                        break;
                }

                strSN = sb.ToString();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same zero-skipping as ReadSerialNumber but with no length cap, so the terminator and the
        /// padding added by SetPsKey both disappear.
        /// </summary>
        public bool ReadFriendlyName(ref string strName)
        {
            StringBuilder sb = new StringBuilder(8);
            byte[] response;

            if (GetPsKey(BluetoothModule.FRIENDLY_NAME, out response))
            {
                for (int i = 0; i < response.Length; i++)
                {
                    char c = Convert.ToChar(response[i]);
                    if (c != '\0')
                    {
                        sb.Append(c);
                    }
                }

                strName = sb.ToString();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inverse of ReadAddress. uLap = 0x00123456 gives GetBytes 56 34 12 00, written as 12 00
        /// 56 34, followed by UAP and NAP low byte first.
        /// </summary>
        public bool SetAddress(UInt16 uNap, UInt16 uUap, UInt32 uLap)
        {
            List<byte> bytes = new List<byte>();

            // The LAP (Lower Addess Part) is stored as two 16-bit words, high word first.
            byte[] uLapArray = BitConverter.GetBytes(uLap);

            // NAP (Non-significant Address Part) and UAP (Upper Address Part) are stored in regular order LSB first.
            byte[] uUapArray = BitConverter.GetBytes(uUap);
            byte[] uNapArray = BitConverter.GetBytes(uNap);

            bytes.Add(uLapArray[2]);
            bytes.Add(uLapArray[3]);
            bytes.Add(uLapArray[0]);
            bytes.Add(uLapArray[1]);
            bytes.Add(uUapArray[0]);
            bytes.Add(uUapArray[1]);
            bytes.Add(uNapArray[0]);
            bytes.Add(uNapArray[1]);

            return (SetPsKey(BluetoothModule.BT_ADDRESS, bytes.ToArray()));
        }


        /// <summary>
        /// Stores one byte per character (the low 8 bits of each char) plus a zero terminator.
        /// "abc" becomes 4 bytes, or 2 words; "ab" becomes 3 bytes, which SetPsKey pads to 4.
        /// </summary>
        public bool SetFriendlyName(string strName)
        {
            List<byte> data = new List<byte>();
            for (int i = 0; i < strName.Length; i++)
            {
                data.Add((byte)strName[i]);
            }
            data.Add((byte)0);
            return SetPsKey(FRIENDLY_NAME, data.ToArray());
        }

        /// <summary>
        /// Accepts exactly 8 characters. Each character is stored as a byte followed by a zero
        /// byte, and two more zeros are appended, giving 18 bytes or 9 words.
        /// </summary>
        public bool SetBluetoothSerialNumber(string strSN)
        {
            if (strSN.Length != 8)
            {
                return false;
            }

            List<byte> data = new List<byte>();
            for (int i = 0; i < strSN.Length; i++)
            {
                data.Add((byte)strSN[i]);
                data.Add((byte)0);
            }
            data.Add((byte)0);
            data.Add((byte)0);
            return SetPsKey(SERIAL_NUMBER, data.ToArray());
        }

        /// <summary>
        /// Same character, zero layout as the serial number, for any length. "ab" becomes 61 00 62
        /// 00 00 00, so the length is always even and no padding is added.
        /// </summary>
        public bool WritePsKeyString(UInt16 key, string data)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < data.Length; i++)
            {
                bytes.Add((byte)data[i]);
                bytes.Add((byte)0);
            }
            bytes.Add((byte)0);
            bytes.Add((byte)0);
            return SetPsKey(key, bytes.ToArray());
        }

        /// <summary>
        /// Clears 9 consecutive keys from each of two starting keys across all stores. ClearPsKey
        /// results are ignored, so the method always reports true.
        /// </summary>
        public bool ClearTrustedDevices()
        {
            UInt16 start_key1 = 0x02B3;
            UInt16 start_key2 = 0x2637;

            for (int i = 0; i < 9; i++)
            {
                ClearPsKey((UInt16)(start_key1 + i), BLUETOOTH_CLEAR_ALLSTORES);
            }

            for (int i = 0; i < 9; i++)
            {
                ClearPsKey((UInt16)(start_key2 + i), BLUETOOTH_CLEAR_ALLSTORES);
            }
            return true;
        }

        /// <summary>
        /// Sends an all-zero 8-byte set request for a fixed varid and returns whether a successful
        /// reply came back.
        /// </summary>
        public bool FactorySetPSKeys()
        {
            byte[] payload = new byte[8];
            return (BccmdSetRequest(0x000C, payload));
        }

        /// <summary>
        /// Sends without waiting for a reply. false means only that the link was choked, not that
        /// the module rejected the request.
        /// </summary>
        public bool WarmReset()
        {
            byte[] payload = new byte[8];
            return (BccmdSetRequestNoResponse(0x4002, payload));
        }

        /// <summary>
        /// Builds the BCCMD PS write payload: the key, the length in 16-bit words, the store, then
        /// the data padded to an even length.
        /// </summary>
        public bool SetPsKey(UInt16 key, byte[] data, UInt16 store = BLUETOOTH_STORE)
        {
            int length = data.Length;

            // Length has to be even for bccmd.
            if (length % 2 != 0)
            {
                length++;
            }

            // The new array is zero-filled, so a padding byte is always 0. Example: 3 data bytes
            // give length 4, a 10-byte buffer and a word count of 2.
            byte[] fullData = new byte[6 + length];

            BCCMD.PackU16(key, fullData, 0); // Bytes [0-1] - PSKEY value
            BCCMD.PackU16((ushort)(length / 2), fullData, 2); // Bytes [2-3] - PSKEY length (in 16-bit words)
            BCCMD.PackU16(store, fullData, 4); // Bytes [4-5] - source store
            data.CopyTo(fullData, 6); // Bytes [6 - n] - data to write

            return (BccmdSetRequest(0x7003, fullData));
        }

        /// <summary>
        /// Asks the module for the key's size in words, then sends a read with room for that many
        /// words after the 6-byte header. The data returned is everything after that header, so its
        /// length follows the reply rather than the request. ReadAddress's 8-byte check depends on
        /// this.
        /// </summary>
        public bool GetPsKey(UInt16 key, out byte[] data, UInt16 store = BLUETOOTH_STORE)
        {
            ushort length;
            if (!BccmdPsGetSize(key, out length))
            {
                data = null;
                return false;
            }

            // A size of 4 words gives a 14-byte request; an equal-sized reply yields 8 data bytes.
            byte[] request = new byte[6 + length * 2];

            BCCMD.PackU16(key, request, 0);
            BCCMD.PackU16(length, request, 2);
            BCCMD.PackU16(store, request, 4);

            byte[] response;
            if (BccmdGetRequest(0x7003, request, out response))
            {
                // Assumes a successful reply carries at least the 6-byte header.
                data = new byte[response.Length - 6];
                Array.Copy(response, 6, data, 0, data.Length);
                return true;
            }
            else
            {
                data = null;
                return false;
            }
        }

        /// <summary>
        /// A key whose size reads as 0 counts as already clear and returns true without a request.
        /// The size query's own result is ignored, so a failed query takes the same path.
        /// </summary>
        public bool ClearPsKey(UInt16 key, UInt16 store = BLUETOOTH_STORE)
        {
            ushort length;
            BccmdPsGetSize(key, out length);
            if (length == 0)
            {
                return true;
            }

            // Key in bytes 0-1 and store in bytes 2-3; the remaining 4 bytes stay zero.
            byte[] request = new byte[8];

            BCCMD.PackU16(key, request, 0); // Bytes [0-1] - PSKEY value
            BCCMD.PackU16(store, request, 2); // Bytes [2-3] - sink store

            return (BccmdSetRequest(0x500C, request));
        }

        /// <summary>
        /// Same sequence as the file-based Load, but the DFU image comes from memory. strName is
        /// null, so the "" comparison is true and the DFU branch is taken. A null or empty
        /// psrFileName skips the key step.
        /// </summary>
        public bool Load(byte[] data, string psrFileName)
        {
            bool success = false;
		    int retries = 0;
		    bool bPsKeysSet = false;
            uint baudrate = 57600;
            string strName = null;

            Console.Out.WriteLine("Connecting to module");
            if (!Open(baudrate))
            {
                return (false);
            }
            Console.Out.WriteLine("Connected");

            if (strName != "")
            {
                DFU.DeviceDesc desc;

                if (!DfuGetDevice(out desc))
                    goto EXIT;

                // Tries up to 4 times: retries++ < 3 passes for 0, 1 and 2, so the body runs a
                // fourth time before the test fails. Each try detaches, resets, reconnects with a
                // fresh handshake and reads the device descriptor again.
                if (!IsDfuMode(desc))
                {
                    // Wait a short time for the device to re-enumerate
                    do
                    {
                        if (OnUpdate != null)
                        {
                            OnUpdate(dev, API.UpdateOperation.Connecting, -1, -1);
                        }
                        Console.Out.WriteLine("Entering DFU Mode");

                        // Try to put module into DFU mode, even if its not in Application mode
                        DFU.FuncDesc func;
                        if (!DfuGetFunc(out func) || !DfuDetach(func.wDetachTimeout) || !DfuReset())
                            goto EXIT;
                        Thread.Sleep(200);
                        Close();
                        if (!Open(baudrate))
                            goto EXIT;
                        Thread.Sleep(200);
                        if (!DfuGetDevice(out desc))
                            goto EXIT;
                        if (IsDfuMode(desc))
                            break;
                    } while (retries++ < 3);
                }

                retries = 0;

                // Check that the module is in DFU mode
                DFU.State state;
                // Reads the state up to 4 times and stops at dfuIDLE. A dfuERROR state is cleared
                // and then read again on the next pass.
                do
                {
                    if (!DfuGetState(out state))
                        goto EXIT;
                    if (state == DFU.State.dfuERROR)
                    {
                        System.Console.Out.WriteLine("WARNING: Bluetooth firmware was corrupt");
                        // Clear the DFU error if in DFU error state
                        if (!DfuClrStatus())
                            goto EXIT;
                    }
                    if (state == DFU.State.dfuIDLE)
                        break;
                } while (retries++ < 3);

                // Done connecting
                if (OnUpdate != null)
                {
                    OnUpdate(dev, API.UpdateOperation.Connecting, 100, 100);
                }

                // The download below runs only if both the mode check and the state check passed.
                // Otherwise success stays false, but the PSR step still runs.
                System.Console.Out.WriteLine("Connected in DFU Mode beginning download");

                // Now download the DFU bundle file
                if (IsDfuMode(desc) && state == DFU.State.dfuIDLE)
                {
                    // Get the max block size that the device supports
                    DFU.FuncDesc func;
                    if (!DfuGetFunc(out func))
                        goto EXIT; 

                    // Account the the 16-byte DFU footer, which isn't sent to the device
                    int total = data.Length - 16;

                    // The last 16 bytes are excluded: a 10,016-byte image sends 10,000 bytes.
                    int left = total;
                    UInt16 wBlockNum = 0;
                    int offset = 0;
                    // With wTransferSize 1023 and total 2000, blocks of 960, 960 and 80 bytes go
                    // out as block numbers 0, 1 and 2.
                    int blockSize = Math.Min((int)func.wTransferSize, 960); // Use a max block size of 960

                    while (left > 0)
                    {
                        int length = Math.Min(blockSize, left);
                        if (!DfuDownload(wBlockNum++, data, offset, length))
                        {
                            goto EXIT;
                        }

                        offset += length;
                        left -= length;

                        if (OnUpdate != null)
                        {
                            OnUpdate(dev, API.UpdateOperation.Downloading, offset, total);
                        }

                        // Get status, and wait till device is ready for next block
                        DFU.Status status;
                        // If the status read fails, the next block is sent unchecked. While the
                        // state is dfuDNBUSY the loop sleeps for the reported poll time, and any
                        // nonzero status aborts to EXIT.
                        if (DfuGetStatus(out status))
                        {
                            while (status.bState == DFU.State.dfuDNBUSY)
                            {
                                System.Threading.Thread.Sleep((int)status.bwPollTimeout);
                                if (!DfuGetStatus(out status))
                                    break;
                            }

                            if (status.bStatus != 0)
                                goto EXIT;
                        }
                    }

                    // Download null block to signal DFU complete
                    if (!DfuDownload(wBlockNum, data, 0, 0))
                        goto EXIT;
                    // The zero-length download just before this, numbered one past the last data
                    // block, ends the transfer.
                    if (OnUpdate != null)
                    {
                        OnUpdate(dev, API.UpdateOperation.Writing, -1, -1);
                    }
                    Console.Out.WriteLine("Waiting for device to finish flashing");

                    // Wait for DFU to finish processing
                    DFU.Status dstatus;
                    // This loop ends only when the state reads dfuIDLE or a status request fails.
                    while (DfuGetStatus(out dstatus) && dstatus.bState != DFU.State.dfuIDLE)
                    {
                        System.Threading.Thread.Sleep((int)dstatus.bwPollTimeout);
                    }

                    if (OnUpdate != null)
                    {
                        OnUpdate(dev, API.UpdateOperation.Writing, -1, -1);
                    }
                    Console.Out.WriteLine("Load complete");

                    // Reset device, and wait a second for it to come back up
                    success = DfuReset();
                }
            }
            else
            {
                success = true;
            }

            // Reconnects so the keys reach the running firmware. Keys listed for clearing are
            // removed first, with their results ignored. The rest are set in file order, stopping
            // at the first failure. If the reconnect fails, bPsKeysSet stays false.
            if (((psrFileName != null)) && (psrFileName != ""))
            {
                // Wait while new firmware takes over
                if (OnUpdate != null)
                {
                    OnUpdate(dev, API.UpdateOperation.Connecting, -1, -1);
                }
                Console.Out.WriteLine("Reconnecting to module");
                Close();
                if (Open(baudrate))
                {
                    if (OnUpdate != null)
                    {
                        OnUpdate(dev, API.UpdateOperation.Connecting, 100, 100);
                    }
                    Console.Out.WriteLine("Connected");

                    // Read the PSR file and process it
                    Bluetooth.PSR psr = new Bluetooth.PSR(psrFileName);

                    bPsKeysSet = true;

                    // First clear keys
                    foreach (UInt16 key in psr.ClearKeys)
                    {
                        ClearPsKey(key);
                    }

                    // Then set keys
                    int keys_set_count = 0;
                    foreach (UInt16 key in psr.Keys)
                    {
                        if (!SetPsKey(key, psr.GetValueBytes(key)))
                        {
                            bPsKeysSet = false;
                            break;
                        }
                        keys_set_count++;

                        if (OnUpdate != null)
                        {
                            OnUpdate(dev, API.UpdateOperation.Writing, keys_set_count, psr.Keys.Length);
                        }

                        Console.Out.WriteLine("Setting PS key " + keys_set_count + " of " + psr.Keys.Length);
                    }
                }
            }
            else
            {
                bPsKeysSet = true;
            }

        // Each goto lands here with success and bPsKeysSet as they stood; Close runs on every path
        // after the first Open.
        EXIT:

            // Reset and disconnect from DFU loader
            Close();

            // True only when the firmware step and the key step each succeeded or were skipped.
            return (success && bPsKeysSet);
        }

        /// <summary>
        /// Empty dfuFileName skips firmware loading and empty psrFileName skips the key step. The
        /// connection is opened at the given baud rate and is closed on return along every path
        /// after the first Open.
        /// </summary>
        public bool Load(string dfuFileName, string psrFileName, uint baudrate = 57600)
        {
            bool success = false;
            int retries = 0;
            bool bPsKeysSet = false;

            Console.Out.WriteLine("Connecting to module");
            if (!Open(baudrate))
            {
                return (false);
            }
            Console.Out.WriteLine("Connected");

            if (dfuFileName != "")
            {
                DFU.DeviceDesc desc;

                if (!DfuGetDevice(out desc))
                    goto EXIT;

                // Up to 4 detach/reset/reconnect attempts, as in the in-memory overload.
                if (!IsDfuMode(desc))
                {
                    // Wait a short time for the device to re-enumerate
                    do
                    {
                        if (OnUpdate != null)
                        {
                            OnUpdate(dev, API.UpdateOperation.Connecting, -1, -1);
                        }
                        Console.Out.WriteLine("Entering DFU Mode");

                        // Try to put module into DFU mode, even if its not in Application mode
                        DFU.FuncDesc func;
                        if (!DfuGetFunc(out func) || !DfuDetach(func.wDetachTimeout) || !DfuReset())
                            goto EXIT;
                        Thread.Sleep(200);
                        Close();
                        if (!Open(baudrate))
                            goto EXIT;
                        Thread.Sleep(200);
                        if (!DfuGetDevice(out desc))
                            goto EXIT;
                        if (IsDfuMode(desc))
                            break;
                    } while (retries++ < 3);
                }

                retries = 0;

                // Check that the module is in DFU mode
                DFU.State state;
                // Up to 4 state reads, clearing dfuERROR and stopping at dfuIDLE.
                do
                {
                    if (!DfuGetState(out state))
                        goto EXIT;
                    if (state == DFU.State.dfuERROR)
                    {
                        System.Console.Out.WriteLine("WARNING: Bluetooth firmware was corrupt");
                        // Clear the DFU error if in DFU error state
                        if (!DfuClrStatus())
                            goto EXIT;
                    }
                    if (state == DFU.State.dfuIDLE)
                        break;
                } while (retries++ < 3);

                // Done connecting
                if (OnUpdate != null)
                {
                    OnUpdate(dev, API.UpdateOperation.Connecting, 100, 100);
                }

                // The file is read only after the device is confirmed in DFU idle, so a missing
                // file is never opened when the mode checks fail.
                System.Console.Out.WriteLine("Connected in DFU Mode beginning download");

                // Now download the DFU bundle file
                if (IsDfuMode(desc) && state == DFU.State.dfuIDLE)
                {
                    // Read the dfu file into a byte array
                    byte[] data = File.ReadAllBytes(dfuFileName);

                    // Get the max block size that the device supports
                    DFU.FuncDesc func;
                    if (!DfuGetFunc(out func))
                        goto EXIT;

                    // Account the the 16-byte DFU footer, which isn't sent to the device
                    int total = data.Length - 16;

                    // The 16-byte footer is excluded from both the count sent and the progress
                    // total.
                    int left = total;
                    UInt16 wBlockNum = 0;
                    int offset = 0;
                    // The block size is the smaller of the device's wTransferSize and 960.
                    int blockSize = Math.Min((int)func.wTransferSize, 960); // Use a max block size of 960

                    while (left > 0)
                    {
                        int length = Math.Min(blockSize, left);
                        if (!DfuDownload(wBlockNum++, data, offset, length))
                        {
                            goto EXIT;
                        }

                        offset += length;
                        left -= length;

                        if (OnUpdate != null)
                        {
                            OnUpdate(dev, API.UpdateOperation.Downloading, offset, total);
                        }

                        // Get status, and wait till device is ready for next block
                        DFU.Status status;
                        // Waits out dfuDNBUSY between blocks; a nonzero bStatus aborts to EXIT.
                        if (DfuGetStatus(out status))
                        {
                            while (status.bState == DFU.State.dfuDNBUSY)
                            {
                                System.Threading.Thread.Sleep((int)status.bwPollTimeout);
                                if (!DfuGetStatus(out status))
                                    break;
                            }

                            if (status.bStatus != 0)
                                goto EXIT;
                        }
                    }

                    // Download null block to signal DFU complete
                    if (!DfuDownload(wBlockNum, data, 0, 0))
                        goto EXIT;
                    if (OnUpdate != null)
                    {
                        OnUpdate(dev, API.UpdateOperation.Writing, -1, -1);
                    }
                    Console.Out.WriteLine("Waiting for device to finish flashing");

                    // Wait for DFU to finish processing
                    DFU.Status dstatus;
                    // Waits without a time limit until dfuIDLE or a failed status read.
                    while (DfuGetStatus(out dstatus) && dstatus.bState != DFU.State.dfuIDLE)
                    {
                        System.Threading.Thread.Sleep((int)dstatus.bwPollTimeout);
                    }

                    if (OnUpdate != null)
                    {
                        OnUpdate(dev, API.UpdateOperation.Writing, -1, -1);
                    }
                    Console.Out.WriteLine("Load complete");

                    // Reset device, and wait a second for it to come back up
                    success = DfuReset();
                }
            }
            else
            {
                success = true;
            }

            // Reconnects, clears the listed keys, then sets keys until the first failure, as in
            // the other overload.
            if (psrFileName != "")
            {
                // Wait while new firmware takes over
                if (OnUpdate != null)
                {
                    OnUpdate(dev, API.UpdateOperation.Connecting, -1, -1);
                }
                Console.Out.WriteLine("Reconnecting to module");
                Close();
                if (Open(baudrate))
                {
                    if (OnUpdate != null)
                    {
                        OnUpdate(dev, API.UpdateOperation.Connecting, 100, 100);
                    }
                    Console.Out.WriteLine("Connected");

                    // Read the PSR file and process it
                    Bluetooth.PSR psr = new Bluetooth.PSR(psrFileName);

                    bPsKeysSet = true;

                    // First clear keys
                    foreach (UInt16 key in psr.ClearKeys)
                    {
                        ClearPsKey(key);
                    }

                    // Then set keys
                    int keys_set_count = 0;
                    foreach (UInt16 key in psr.Keys)
                    {
                        if (!SetPsKey(key, psr.GetValueBytes(key)))
                        {
                            bPsKeysSet = false;
                            break;
                        }
                        keys_set_count++;

                        if (OnUpdate != null)
                        {
                            OnUpdate(dev, API.UpdateOperation.Writing, keys_set_count, psr.Keys.Length);
                        }

                        Console.Out.WriteLine("Setting PS key " + keys_set_count + " of " + psr.Keys.Length);
                    }
                }
            }
            else
            {
                bPsKeysSet = true;
            }

        EXIT:

            // Reset and disconnect from DFU loader
            Close();

            return (success && bPsKeysSet);
        }

        /// <summary>
        /// Uses the current link and does not open one. Keys that fail to read are left out of the
        /// result, and progress counts every key tried. A key listed twice makes Dictionary.Add
        /// throw on its second successful read.
        /// </summary>
        public Dictionary<UInt16, byte[]> ReadPsKeys(UInt16[] keys, UInt32 baudrate = 57600)
        {
            Dictionary<UInt16, byte[]> ret = new Dictionary<UInt16, byte[]>();

            int key_count = 0;
            foreach (UInt16 key in keys)
            {
                byte[] val;
                if (GetPsKey(key, out val))
                {
                    ret.Add(key, val);
                }
                if (OnUpdate != null)
                {
                    OnUpdate(dev, API.UpdateOperation.Reading, ++key_count, keys.Length);
                }
            }

            return ret;
        }

        /// <summary>
        /// Matches the USB class triple of a device in DFU mode: application-specific class 0xFE,
        /// subclass 0x01, protocol 0.
        /// </summary>
        private bool IsDfuMode(DFU.DeviceDesc desc)
        {
            return (desc.bDeviceClass == 0xFE && desc.bDeviceSubClass == 0x01 && desc.bDeviceProtocol == 0x00);
        }

        /// <summary>
        /// The detach timeout travels as the request's value field.
        /// </summary>
        private bool DfuDetach(UInt16 timeout)
        {
            byte[] request = DFU.ClassRequest(DFU.Request.DFU_DETACH, timeout, 0);
            byte[] response;
            return DfuRequest(request, out response);
        }

        /// <summary>
        /// The block number is the value field; only the slice data[offset .. offset+length) is
        /// attached.
        /// </summary>
        private bool DfuDownload(UInt16 blockNum, byte[] data, int offset, int length)
        {
            byte[] request = DFU.ClassRequest(DFU.Request.DFU_DOWNLOAD, blockNum, 0, data, offset, length);
            byte[] response;
            return DfuRequest(request, out response);
        }

        private bool DfuUpload(UInt16 length, out byte[] data)
        {
            byte[] request = DFU.ClassRequestFromDevice(DFU.Request.DFU_UPLOAD, 0, 0, length);
            return DfuRequest(request, out data);
        }

        /// <summary>
        /// The 6-byte status reply is parsed here; bwPollTimeout is a 24-bit little-endian value,
        /// so bytes E8 03 00 give 1000 ms. On a failed or short reply the returned struct keeps its
        /// default values.
        /// </summary>
        private bool DfuGetStatus(out DFU.Status status)
        {
            byte[] request = DFU.ClassRequestFromDevice(DFU.Request.DFU_GETSTATUS, 0, 0, 6);
            status = new DFU.Status();
            byte[] response;
            if (DfuRequest(request, out response))
            {
                if (response.Length >= 6)
                {
                    status.bStatus = response[0];
                    status.bwPollTimeout = (uint)(response[1] | (response[2] << 8) | (response[3] << 16));
                    status.bState = (DFU.State)response[4];
                    status.iString = response[5];
                    return true;
                }
            }
            return false;
        }

        private bool DfuClrStatus()
        {
            byte[] request = DFU.ClassRequest(DFU.Request.DFU_CLRSTATUS, 0, 0);
            byte[] response;
            return DfuRequest(request, out response);
        }

        /// <summary>
        /// Returns appIDLE together with false when the request fails or the reply is empty.
        /// </summary>
        private bool DfuGetState(out DFU.State state)
        {
            byte[] request = DFU.ClassRequestFromDevice(DFU.Request.DFU_GETSTATE, 0, 0, 1);
            state = DFU.State.appIDLE;
            byte[] response;
            if (DfuRequest(request, out response))
            {
                if (response.Length >= 1)
                {
                    state = (DFU.State)response[0];
                    return true;
                }
            }
            return false;
        }

        private bool DfuAbort()
        {
            byte[] request = DFU.ClassRequest(DFU.Request.DFU_ABORT, 0, 0);
            byte[] response;
            return DfuRequest(request, out response);
        }

        /// <summary>
        /// The 12-byte vendor reply is read as six little-endian 16-bit fields, including the class
        /// triple used by IsDfuMode.
        /// </summary>
        private bool DfuGetDevice(out DFU.DeviceDesc desc)
        {
            byte[] request = DFU.VendorRequestFromDevice(DFU.Request.DFU_GETDEVICE, 0, 0, 12);
            desc = new DFU.DeviceDesc();
            byte[] response;
            if (DfuRequest(request, out response))
            {
                if (response.Length >= 12)
                {
                    desc.bDeviceClass = BitConverter.ToUInt16(response, 0);
                    desc.bDeviceSubClass = BitConverter.ToUInt16(response, 2);
                    desc.bDeviceProtocol = BitConverter.ToUInt16(response, 4);
                    desc.idVendor = BitConverter.ToUInt16(response, 6);
                    desc.idProduct = BitConverter.ToUInt16(response, 8);
                    desc.bcdDevice = BitConverter.ToUInt16(response, 10);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The 6-byte vendor reply is read as three 16-bit fields; Load uses wDetachTimeout and
        /// wTransferSize.
        /// </summary>
        private bool DfuGetFunc(out DFU.FuncDesc desc)
        {
            byte[] request = DFU.VendorRequestFromDevice(DFU.Request.DFU_GETFUNCT, 0, 0, 6);
            desc = new DFU.FuncDesc();
            byte[] response;
            if (DfuRequest(request, out response))
            {
                if (response.Length >= 6)
                {
                    desc.bmAttributes = BitConverter.ToUInt16(response, 0);
                    desc.wDetachTimeout = BitConverter.ToUInt16(response, 2);
                    desc.wTransferSize = BitConverter.ToUInt16(response, 4);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// No reply is awaited; true means only that the link was not choked.
        /// </summary>
        private bool DfuReset()
        {
            byte[] request = DFU.VendorRequest(DFU.Request.DFU_RESET, 0, 0);
            return DfuRequestNoResponse(request);
        }

        /// <summary>
        /// Link thread body. Each run resets the link state, sequence numbers and choked flag, so
        /// every Open starts a new handshake. Each pass waits up to POLL_INTERVAL on closeEvent,
        /// which also serves as the loop's sleep. It then reads from the UART, handles what
        /// arrived, resends sync or conf on schedule and sends any pending ack.
        /// </summary>
        private void ThreadRun(object device)
        {
            byte[] packet = new byte[BCSP_MAX_PACKET_LEN];

            linkState = LinkState.shy;
            // Set as if the last sync went out just over TSHY_TIMEOUT ago, so the first sync is
            // sent at once whatever the sign of the tick count.
            lastTx = Environment.TickCount - TSHY_TIMEOUT - 1;
            txack = 0;
            rxack = 0;
            txseq = 0;
            // The link stays choked until conf_resp arrives, so requests made during the handshake
            // fail.
            choked = true;
            sendAck = false;
            start = 0;

            // Loop until done
            while (!closeEvent.WaitOne(POLL_INTERVAL))
            {
                // The buffer is reused each pass, and the bytes from one read are parsed as a
                // single packet.
                int len = UartRead(packet, POLL_INTERVAL);
                if (len > 0)
                {
                    HandleBCSPPacket(packet, len);
                }

                // See if we should send link establishment
                if (linkState == LinkState.shy && Environment.TickCount - lastTx > TSHY_TIMEOUT)
                {
                    // garrulous matches neither branch, so no handshake payloads are resent once
                    // the link is up.
                    lastTx = Environment.TickCount;
                    BcspSendDatagram(1, sync);
                }
                else if (linkState == LinkState.curious && Environment.TickCount - lastTx > TCONF_TIMEOUT)
                {
                    lastTx = Environment.TickCount;
                    BcspSendDatagram(1, conf);
                }

                if (sendAck)
                {
                    // Sending the ack here keeps all UART writes for acks on the link thread.
                    BcspSendAck();
                    sendAck = false;
                }
            }
        }

        /// <summary>
        /// Waits on the channel's event, then resets it and copies the payload. Each channel keeps
        /// only the latest received packet, so a second reply arriving before the wait replaces the
        /// first. On timeout or an unset channel, it returns an empty array and false.
        /// </summary>
        private bool BcspWaitForResponse(byte channel, out byte[] response, int timeout = 5000)
        {
            if (channels[channel] != null)
            {
                if (channels[channel].packetReady.WaitOne(timeout))
                {
                    channels[channel].packetReady.Reset();
                    Bluetooth.BcspPacket packet = channels[channel].received;

                    // The payload is copied so the caller's array does not share storage with the
                    // stored packet.
                    response = new byte[packet.Payload.Length];
                    packet.Payload.CopyTo(response, 0);

                    return true;
                }
            }

            response = new byte[0];
            return false;
        }

        /// <summary>
        /// Routes a parsed packet by channel. Channel 0 carries only an ack and channel 1 is the
        /// handshake. Reliable packets on other channels are delivered in order. Unreliable packets
        /// on other channels are only logged, and unparsable input is dropped silently.
        /// </summary>
        private void HandleBCSPPacket(byte[] bcspPacket, int length)
        {
            Bluetooth.BcspPacket packet = new Bluetooth.BcspPacket();
            if (packet.Parse(bcspPacket, length))
            {
                // Packet is Ack-only
                if (packet.Channel == 0)
                {
                    // Only the ack field matters for this packet.
                    rxack = packet.Ack;
                }
                // Packet is in channel 1 (link establishment)
                else if (packet.Channel == 1)
                {
                    HandleLinkEstablishment(packet);
                }
                // Packet is in another reliable channel
                else if (packet.ProtocolTypeReliable)
                {
                    rxack = packet.Ack;

                    // Is this the packet we are waiting for?
                    if (packet.Seq == txack)
                    {
                        // Only the packet whose seq equals txack is delivered, advancing txack
                        // modulo 8 (7 becomes 0). A duplicate or out-of-order packet is dropped
                        // but still acked with the unchanged txack, which tells the module what is
                        // expected next.
                        txack = (txack + 1) & 0x07;
                        // Dispatch to channel
                        if (channels[packet.Channel] != null)
                        {
                            channels[packet.Channel].received = packet;
                            channels[packet.Channel].packetReady.Set();
                        }
                    }

                    // Send an ACK
                    sendAck = true;
                }
                else
                {
                    System.Console.Out.WriteLine("Unknown datagram packet received");
                }
            }
        }

        /// <summary>
        /// Answers the module's sync with sync_resp in every state, and its conf with conf_resp
        /// once past shy. Moves shy to curious on sync_resp, and curious to garrulous on conf_resp,
        /// which unchokes the link and wakes Open. A conf received while shy is ignored.
        /// </summary>
        private void HandleLinkEstablishment(Bluetooth.BcspPacket packet)
        {
            switch (linkState)
            {
                case LinkState.shy:
                    if (ArrayCompare(packet.Payload, sync))
                    {
                        BcspSendDatagram(1, sync_resp);
                    }
                    else if (ArrayCompare(packet.Payload, sync_resp))
                    {
                        linkState = LinkState.curious;
                    }
                    break;

                case LinkState.curious:
                    if (ArrayCompare(packet.Payload, conf))
                    {
                        BcspSendDatagram(1, conf_resp);
                    }
                    else if (ArrayCompare(packet.Payload, sync))
                    {
                        BcspSendDatagram(1, sync_resp);
                    }
                    else if (ArrayCompare(packet.Payload, conf_resp))
                    {
                        linkState = LinkState.garrulous;
                        choked = false;
                        readyEvent.Set();
                    }
                    break;

                case LinkState.garrulous:
                    if (ArrayCompare(packet.Payload, sync))
                    {
                        BcspSendDatagram(1, sync_resp);
                    }
                    else if (ArrayCompare(packet.Payload, conf))
                    {
                        BcspSendDatagram(1, conf_resp);
                    }
                    break;
            }
        }

        /// <summary>
        /// Serialization is left to BcspPacket.ToByteArray. Callers in this class ignore the write
        /// result.
        /// </summary>
        private bool Send(Tordarix.Bluetooth.BcspPacket packet)
        {
            byte[] data = packet.ToByteArray();

            return (UartWrite(data, data.Length));
        }

        /// <summary>
        /// Formats bytes as bracketed hex, for example 0A FF as "[0A][FF]".
        /// </summary>
        private string DumpPacket(byte[] packet, int length)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                sb.AppendFormat("[{0:X2}]", packet[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unreliable, empty packet on channel 0 whose ack field carries the current txack.
        /// </summary>
        private void BcspSendAck()
        {
            Bluetooth.BcspPacket packet = new Bluetooth.BcspPacket();

            packet.Ack = (byte)txack;
            packet.Seq = 0;
            packet.Channel = 0;
            packet.ProtocolTypeReliable = false;
            packet.CrcPresent = true;
            packet.Payload = new byte[0];

            Send(packet);
        }

        /// <summary>
        /// Unreliable packet with no sequence or ack set. The payload is copied, so the shared
        /// handshake arrays are not held by the packet.
        /// </summary>
        private void BcspSendDatagram(byte channel, byte[] payload)
        {
            Bluetooth.BcspPacket packet = new Bluetooth.BcspPacket();

            packet.ProtocolTypeReliable = false;
            packet.Channel = channel;
            packet.CrcPresent = true;
            packet.Payload = new byte[payload.Length];
            payload.CopyTo(packet.Payload, 0);

            Send(packet);
        }

        /// <summary>
        /// Fails only while choked. The packet is not kept for resending, so the caller's reply
        /// timeout is the only recovery. txseq advances on every send, for example 7 to 0.
        /// </summary>
        private bool BcspSendReliable(byte channel, byte[] payload)
        {
            if (choked)
            {
                return false;
            }

            Bluetooth.BcspPacket packet = new Bluetooth.BcspPacket();

            packet.ProtocolTypeReliable = true;
            packet.Ack = (byte)txack;
            packet.Seq = (byte)txseq;
            packet.Channel = channel;
            packet.CrcPresent = true;
            packet.Payload = new byte[payload.Length];
            payload.CopyTo(packet.Payload, 0);

            // Increment transmit sequence number
            txseq = (txseq + 1) & 0x07;

            Send(packet);
            return true;
        }

        /// <summary>
        /// Sends the key in the first two bytes of an 8-byte request and reads the size, in 16-bit
        /// words, from bytes 2-3 of the reply payload.
        /// </summary>
        private bool BccmdPsGetSize(UInt16 key, out UInt16 length)
        {
            byte[] request = new byte[8];
            byte[] response;

            // Fill payload data in LSB order
            BCCMD.PackU16(key, request, 0);

            // On failure length is 0, which ClearPsKey treats as already clear.
            if (BccmdGetRequest(0x3006, request, out response))
            {
                length = BCCMD.UnpackU16(response, 2);
                return true;
            }
            else
            {
                length = 0;
                return false;
            }
        }

        private bool BccmdGetRequest(UInt16 varid, byte[] request, out byte[] response)
        {
            bool ret;
            // The send result is ignored, so on a choked link the failure shows up as the 5 s
            // reply timeout.
            Bluetooth.BCCMD bccmd = new Bluetooth.BCCMD(BCCMD.GETREQ, varid, request);

            // Send the request
            BcspSendReliable(BCCMD.CHANNEL, bccmd.ToByteArray());

            byte[] packet;
            // Wait for the response
            if (BcspWaitForResponse(BCCMD.CHANNEL, out packet))
            {
                Bluetooth.BCCMD response_packet = Bluetooth.BCCMD.Parse(packet);

                // Is it a valid Response packet?
                if (response_packet != null && response_packet.Type == BCCMD.GETRESP)
                {
                    // Status 0 returns the payload. Known errors 1-9 are traced and return null.
                    // Any other status, a wrong reply type or an unparsable reply returns an empty
                    // array; all of these return false.
                    switch (response_packet.Status)
                    {
                        case 0: // SUCCESS
                            response = response_packet.Payload;
                            ret = true;
                            break;
                        case 1: // NO_SUCH_VARID
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: NO_SUCH_VARID (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 2: // TOO_BIG
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: TOO_BIG (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 3: // NO_VALUE
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: NO_VALUE (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 4: // BAD_REQ
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: BAD_REQ (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 5: // NO_ACCESS
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: NO_ACCESS (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 6: // READ_ONLY
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: READ_ONLY (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 7: // WRITE_ONLY
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: WRITE_ONLY (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 8: // ERROR
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: ERROR (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        case 9: // PERMISSION_DENIED
                            System.Diagnostics.Trace.WriteLine(String.Format("BCCMD error: PERMISSION_DENIED (0x{0:X4})", response_packet.Varid));
                            response = null;
                            ret = false;
                            break;
                        default:
                            response = new byte[0];
                            ret = false;
                            break;
                    }

                    return ret;
                }
            }

            response = new byte[0];
            return false;
        }

        private bool BccmdSetRequestNoResponse(UInt16 varid, byte[] request)
        {
            // Returns as soon as the packet is sent; false only when the link is choked.
            Bluetooth.BCCMD bccmd = new Bluetooth.BCCMD(BCCMD.SETREQ, varid, request);

            // Send the request
            return(BcspSendReliable(BCCMD.CHANNEL, bccmd.ToByteArray()));

        }

        /// <summary>
        /// Same send-and-wait as BccmdGetRequest, but the reply payload is discarded. The reply
        /// must still have type GETRESP, and error statuses go to standard error rather than Trace.
        /// </summary>
        private bool BccmdSetRequest(UInt16 varid, byte[] request)
        {
            Bluetooth.BCCMD bccmd = new Bluetooth.BCCMD(BCCMD.SETREQ, varid, request);

            // Send the request
            BcspSendReliable(BCCMD.CHANNEL, bccmd.ToByteArray());

            byte[] packet;
            // Wait for the response
            if (BcspWaitForResponse(BCCMD.CHANNEL, out packet))
            {
                Bluetooth.BCCMD response_packet = Bluetooth.BCCMD.Parse(packet);

                // Is it a valid Response packet?
                if (response_packet != null && response_packet.Type == BCCMD.GETRESP)
                {
                    switch (response_packet.Status)
                    {
                        case 0: // SUCCESS
                            return true;

                        case 1: // NO_SUCH_VARID
                            Console.Error.WriteLine(String.Format("BCCMD error: NO_SUCH_VARID (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 2: // TOO_BIG
                            Console.Error.WriteLine(String.Format("BCCMD error: TOO_BIG (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 3: // NO_VALUE
                            Console.Error.WriteLine(String.Format("BCCMD error: NO_VALUE (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 4: // BAD_REQ
                            Console.Error.WriteLine(String.Format("BCCMD error: BAD_REQ (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 5: // NO_ACCESS
                            Console.Error.WriteLine(String.Format("BCCMD error: NO_ACCESS (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 6: // READ_ONLY
                            Console.Error.WriteLine(String.Format("BCCMD error: READ_ONLY (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 7: // WRITE_ONLY
                            Console.Error.WriteLine(String.Format("BCCMD error: WRITE_ONLY (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 8: // ERROR
                            Console.Error.WriteLine(String.Format("BCCMD error: ERROR (0x{0:X4})", response_packet.Varid));
                            return false;
                        case 9: // PERMISSION_DENIED
                            Console.Error.WriteLine(String.Format("BCCMD error: PERMISSION_DENIED (0x{0:X4})", response_packet.Varid));
                            return false;
                        default:
                            return false;
                    }
                }
            }

            return false;
        }

        private bool DfuRequestNoResponse(byte[] request)
        {
            // DFU requests are sent as reliable packets on the DFU channel with no reply awaited.
            return BcspSendReliable(DFU.CHANNEL, request);
        }

        private bool DfuRequest(byte[] request, out byte[] response)
        {
            response = null;

            // Send the request
            BcspSendReliable(DFU.CHANNEL, request);

            // A reply is framed as a 16-bit status, a 16-bit length, then data. For example 00 00
            // 06 00 followed by 6 bytes is an ACK with a 6-byte response.
            byte[] packet;
            // Wait for the response
            if (BcspWaitForResponse(DFU.CHANNEL, out packet))
            {
                if (packet.Length >= 4)
                {
                    ushort status = BitConverter.ToUInt16(packet, 0);
                    ushort length = BitConverter.ToUInt16(packet, 2);

                    switch (status)
                    {
                        case 0: // ACK
                            // A zero length, or a reply shorter than length + 4, still counts as
                            // an ACK but yields an empty array.
                            if (length > 0 && packet.Length >= length + 4)
                            {
                                response = new byte[length];
                                Array.Copy(packet, 4, response, 0, length);
                            }
                            else
                            {
                                response = new byte[0];
                            }
                            return true;

                        case 1:
                            System.Console.Error.WriteLine("DFU error: returned NAK");
                            return false;

                        case 2:
                            System.Console.Error.WriteLine("DFU error: returned STALL");
                            return false;
                    }
                }
            }

            // Unknown statuses and replies shorter than 4 bytes end here with response still null.
            return false;
        }

        /// <summary>
        /// Lengths are compared first, so memcmp never reads past the end of the shorter array.
        /// </summary>
        private static bool ArrayCompare(byte[] b1, byte[] b2)
        {
            return (b1.Length == b2.Length) && (memcmp(b1, b2, b1.Length) == 0);
        }
    }
}
