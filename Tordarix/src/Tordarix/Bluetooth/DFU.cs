/*
 * Builds 8-byte USB control-transfer setup packets for DFU requests, alongside enums and structs
 * for DFU request codes, states, status and descriptors. Each builder writes bmRequestType, the
 * request code, then wValue, wIndex and wLength as little-endian 16-bit fields; only the first
 * ClassRequest overload appends a data payload after that header.
 */
using System;

namespace Tordarix.Bluetooth
{
    public static class DFU
    {
        public const byte CHANNEL = 12;

        public enum Request : byte
        {
            DFU_DETACH = 0,
            DFU_DOWNLOAD = 1,
            DFU_UPLOAD = 2,
            DFU_GETSTATUS = 3,
            DFU_CLRSTATUS = 4,
            DFU_GETSTATE = 5,
            DFU_ABORT = 6,
            DFU_RESET = 7,

            DFU_GETDEVICE = 8,
            DFU_GETFUNCT = 9
        };

        public enum State : byte
        {
            appIDLE = 0,
            appDETACH = 1,
            dfuIDLE = 2,
            dfuDNLOAD_SYNC = 3,
            dfuDNBUSY = 4,
            dfuDNLOAD_IDLE = 5,
            dfuMANIFEST_SYNC = 6,
            dfuMANIFEST = 7,
            dfuMANIFEST_WAIT_RESET = 8,
            dfuUPLOAD_IDLE = 9,
            dfuERROR = 10
        };

        public struct Status
        {
            public byte bStatus;
            public uint bwPollTimeout;
            public State bState;
            public ushort iString;
        };

        public struct FuncDesc
        {
            public ushort bmAttributes;
            public ushort wDetachTimeout;
            public ushort wTransferSize;
        };

        public struct DeviceDesc
        {
            public ushort bDeviceClass;
            public ushort bDeviceSubClass;
            public ushort bDeviceProtocol;
            public ushort idVendor;
            public ushort idProduct;
            public ushort bcdDevice;
        };

        /// <summary>
        /// Copies length bytes of data, starting at offset, to follow the 8-byte header and stores
        /// length as wLength; for example, length 300 gives o[6]=0x2C, o[7]=0x01 and a 308-byte
        /// array.
        /// </summary>
        public static byte[] ClassRequest(Request request, ushort wValue, ushort wIndex, byte[] data, int offset, int length)
        {
            byte[] o = new byte[8 + length];
            Array.Copy(data, offset, o, 8, length);

            // 0x21 means host-to-device, class request, interface recipient.
            o[0] = 0x21;
            o[1] = (byte)request;
            o[2] = (byte)wValue;
            o[3] = (byte)(wValue >> 8);
            o[4] = (byte)(wIndex);
            o[5] = (byte)(wIndex >> 8);
            o[6] = (byte)length;
            o[7] = (byte)(length >> 8);

            return o;
        }

        /// <summary>
        /// Header-only form with wLength zero, for class requests carrying no data.
        /// </summary>
        public static byte[] ClassRequest(Request request, ushort wValue, ushort wIndex)
        {
            return new byte[] { 0x21, (byte)request, (byte)wValue, (byte)(wValue >> 8), (byte)wIndex, (byte)(wIndex >> 8), 0x00, 0x00 };
        }

        /// <summary>
        /// 0xA1 marks a device-to-host class request; wLength is how many bytes the host expects
        /// back.
        /// </summary>
        public static byte[] ClassRequestFromDevice(Request request, ushort wValue, ushort wIndex, ushort wLength)
        {
            return new byte[] { 0xA1, (byte)request, (byte)wValue, (byte)(wValue >> 8), (byte)wIndex, (byte)(wIndex >> 8), (byte)wLength, (byte)(wLength >> 8) };
        }

        /// <summary>
        /// 0x41 is the vendor-type counterpart of 0x21, with wLength zero.
        /// </summary>
        public static byte[] VendorRequest(Request request, ushort wValue, ushort wIndex)
        {
            return new byte[] { 0x41, (byte)request, (byte)wValue, (byte)(wValue >> 8), (byte)wIndex, (byte)(wIndex >> 8), (byte)0, (byte)0, };
        }

        /// <summary>
        /// 0xC1 is the device-to-host vendor counterpart of 0xA1.
        /// </summary>
        public static byte[] VendorRequestFromDevice(Request request, ushort wValue, ushort wIndex, ushort wLength)
        {
            return new byte[] { 0xC1, (byte)request, (byte)wValue, (byte)(wValue >> 8), (byte)wIndex, (byte)(wIndex >> 8), (byte)wLength, (byte)(wLength >> 8) };
        }
    }
}
