using System.Runtime.InteropServices;

namespace Tordarix.BulkUSB
{
    /// <summary>
    /// Descriptor of an attached bulk USB device, filled by libbulkusb through ref. The layout
    /// must match the native struct: two ushorts, then four inline ANSI strings of
    /// STRING_SIZE bytes each (1028 bytes in all).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct BulkDeviceInfo
    {
        internal const int STRING_SIZE = 256;

        public ushort vendor_id;
        public ushort product_id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string manufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string product;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string serial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string devicePath;
    }
}
