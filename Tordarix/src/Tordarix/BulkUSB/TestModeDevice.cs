/*
 * Exposes test-mode commands of a USB device as thin wrappers over native API calls. Each call
 * passes the handle from the base Device and returns the native result unchanged. Two methods read
 * fixed-size tables from the device into one byte buffer and cut it into packed structures, whose
 * layouts mirror the device-side C structs quoted above them. The trace and SPI methods send or
 * fill a caller buffer and clamp its length to API.MAX_PACKET_DATA.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tordarix.BulkUSB
{
    public class TestModeDevice : Device
    {
        /// <summary>
        /// Number of RecordCacheLocation entries GetRecordCache reads; its buffer is this count
        /// times the marshalled size of one entry.
        /// </summary>
        public const int GPSLOC_RECORD_CACHE_SIZE = 16;
        /// <summary>
        /// Number of SignalTrackingRegion entries GetSignalTrackingRegions reads and unpacks.
        /// </summary>
        public const int GPSLOC_TRACKED_SIGNAL_REGION_COUNT = 10;

        public TestModeDevice(IntPtr device, BulkDeviceInfo info)
            : base(device, info)
        {
        }

        /// <summary>
        /// Builds a test-mode view from a Device that already exists, through the base constructor.
        /// </summary>
        public TestModeDevice(Device device)
            : base(device)
        {
        }

        public bool PlayVoice(UInt16 voice)
        {
            return API.testmode_audio_play_voice(devPtr, voice);
        }

        public bool DisplayFillRectangle(UInt16 x, UInt16 y, UInt16 width, UInt16 height, UInt16 color)
        {
            return API.testmode_display_fill_rect(devPtr, x, y, width, height, color);
        }
        public bool DisplaySetBrightness(byte brightness)
        {
            return API.testmode_display_set_brightness(devPtr, brightness);
        }

        public bool PlayTone(UInt16 tone)
        {
            return API.testmode_audio_play_tone(devPtr, tone);
        }

        public bool ToggleSmartLED(bool on)
        {
            return API.testmode_set_smartcord_led(devPtr, on);
        }

        public bool SetMainTestMode(bool on)
        {
            return API.testmode_set_main_testmode(devPtr, on);
        }

        public bool SetLocation(double latitude, double longitude, ushort heading, ushort speed)
        {
            return API.testmode_set_location(devPtr, latitude, longitude, heading, speed);
        }

        /// <summary>
        /// The four variables are passed by reference so the native call can write the device's
        /// values into them; the bool is the call's result.
        /// </summary>
        public bool GetLocation(ref double latitude, ref double longitude, ref ushort heading, ref ushort speed)
        {
            return API.testmode_get_location(devPtr, ref latitude, ref longitude, ref heading, ref speed);
        }

        public bool SetPreference(byte pref, UInt32 value)
        {
            return API.testmode_set_preference(devPtr, pref, value);
        }

        public bool GetPreference(byte pref, ref UInt32 value)
        {
            return API.testmode_get_preference(devPtr, pref, ref value);
        }

        /// <summary>
        /// Structure that describes a tracked signal region
        ///typedef struct gpsloc_tracked_signal_region_t
        ///{
        ///	unsigned int latitude;
        ///	unsigned int longitude;
        ///	unsigned char lockout_flash_section;
        ///	unsigned char lockout_flash_group;
        ///	unsigned short lockout_flash_record;
        ///	unsigned int inc_spectrum;
        ///	unsigned int new_spectrum;
        ///	unsigned int dec_spectrum;
        ///	unsigned char lockout_type;
        ///	unsigned char reserved;
        ///	unsigned short unused_packing;
        ///} __attribute__((packed));
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SignalTrackingRegion
        {
            /// <summary>
            /// With Pack = 1 the fields follow each other without padding, which gives 28 bytes per
            /// entry; that size must equal the device struct size, or the slices in
            /// GetSignalTrackingRegions do not line up.
            /// </summary>
            public uint latitude;
            public uint longitude;
            public byte lockout_flash_section;
            public byte lockout_flash_group;
            public ushort lockout_flash_record;
            public uint inc_spectrum;
            public uint new_spectrum;
            public uint dec_spectrum;
            public byte lockout_type;
            public byte reserved;
            /// <summary>
            /// Trailing two bytes that keep the managed size equal to the device struct.
            /// </summary>
            public ushort unused_packing;
        }

        /// <summary>
        /// Structure that describes a GPS approach event stored in the
        /// record cache.
        ///typedef struct gpsloc_record_cache_location_t
        ///{
        ///   unsigned int latitude;
        ///   unsigned int longitude;
        ///   unsigned char type;
        ///   unsigned char speed;
        ///   unsigned char heading;
        ///   unsigned char secondary_heading;
        ///   unsigned char spectrum[SPU_SPECTRUM_SIZE];
        ///   unsigned short unused_packing;
        ///   unsigned int distance;
        ///   unsigned short segment_id;
        ///   unsigned short segment_index;
        ///   unsigned int closest_distance;
        ///   unsigned char reached;
        ///   unsigned char approaching;
        ///   unsigned char reported;
        ///   unsigned char source;
        ///   unsigned char flash_section;
        ///   unsigned char flash_group;
        ///   unsigned short flash_record;
        ///   unsigned short age;
        ///   unsigned char sent_to_live;
        ///   unsigned char entered_status;
        ///   unsigned short approach_angle;
        ///   unsigned short unused_packing_2;
        ///} __attribute__((packed));
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RecordCacheLocation
        {
            /// <summary>
            /// The packed layout totals 52 bytes: 22 up to the end of spectrum, then the distance,
            /// segment, flag and flash fields.
            /// </summary>
            public uint latitude;
            public uint longitude;
            public byte type;
            public byte speed;
            public byte heading;
            public byte secondary_heading;
            /// <summary>
            /// SizeConst fixes spectrum at 10 inline bytes; if the device's spectrum length
            /// differs, every later field and every following entry is read from the wrong offset.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] spectrum;
            public ushort unused_packing;
            public uint distance;
            public ushort segment_id;
            public ushort segment_index;
            public uint closest_distance;
            public byte reached;
            public byte approaching;
            public byte reported;
            public byte source;
            public byte flash_section;
            public byte flash_group;
            public ushort flash_record;
            public ushort age;
            public byte sent_to_live;
            public byte entered_status;
            public ushort approach_angle;
            public ushort unused_packing_2;
        }

        public List<SignalTrackingRegion> GetSignalTrackingRegions()
        {
            SignalTrackingRegion[] regions = new SignalTrackingRegion[GPSLOC_TRACKED_SIGNAL_REGION_COUNT];

            // Marshal.SizeOf gives the unmanaged size, 28 here, so the buffer is 280 bytes and
            // entry i starts at byte i*28.
            int stSize = Marshal.SizeOf(typeof(SignalTrackingRegion));
            byte[] data = new byte[stSize * GPSLOC_TRACKED_SIGNAL_REGION_COUNT];           
            // Pinned so the address used by PtrToStructure cannot move while the slices are
            // copied. It is freed after every entry has been read, or when a call fails.
            GCHandle pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                // The device data lands in this same pinned array, which the loop below then reads
                // slice by slice.
                API.testmode_get_signal_tracking_regions(devPtr, data, data.Length);

                for (int i = 0; i < GPSLOC_TRACKED_SIGNAL_REGION_COUNT; ++i)
                {
                    // PtrToStructure copies each slice into a new managed struct, so the results
                    // stay valid after the handle is freed.
                    regions[i] = (SignalTrackingRegion)Marshal.PtrToStructure(IntPtr.Add(pinnedPacket.AddrOfPinnedObject(), i * stSize), typeof(SignalTrackingRegion));
                }
            }
            finally
            {
                pinnedPacket.Free();
            }

            return regions.ToList<SignalTrackingRegion>();
        }

        public List<RecordCacheLocation> GetRecordCache()
        {
            RecordCacheLocation[] cache = new RecordCacheLocation[GPSLOC_RECORD_CACHE_SIZE];

            // At 52 bytes per entry, the 16 entries need an 832-byte buffer.
            int stSize = Marshal.SizeOf(typeof(RecordCacheLocation));
            byte[] data = new byte[stSize * GPSLOC_RECORD_CACHE_SIZE];           
            GCHandle pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                API.testmode_get_marker_cache(devPtr, data, data.Length);

                for (int i = 0; i < GPSLOC_RECORD_CACHE_SIZE; ++i)
                {
                    // Each entry's spectrum becomes its own 10-byte managed array, copied out of
                    // the pinned buffer before the buffer is released.
                    cache[i] = (RecordCacheLocation)Marshal.PtrToStructure(IntPtr.Add(pinnedPacket.AddrOfPinnedObject(), i * stSize), typeof(RecordCacheLocation));
                }
            }
            finally
            {
                pinnedPacket.Free();
            }

            // The list always has GPSLOC_RECORD_CACHE_SIZE entries, one for every slot in the
            // buffer.
            return cache.ToList<RecordCacheLocation>();
        }

        public bool GetLocationOverride(ref byte status)
        {
            return API.testmode_get_location_override(devPtr, ref status);
        }

        public bool ClearLocationOverride()
        {
            return API.testmode_clear_location_override(devPtr);
        }

        public int TraceRead(byte [] data)
        {
            // Never asks for more than API.MAX_PACKET_DATA bytes, whatever data.Length is; the int
            // returned comes from the native call.
            return API.testmode_trace_read(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public bool TraceInject(Trace.TraceID id, byte [] data)
        {
            // The id goes out as 16 bits, and the whole data array is passed with no length clamp,
            // unlike TraceRead.
            return API.testmode_trace_inject(devPtr, (ushort)id, data, data.Length);
        }

        public bool TraceEnable(Trace.TraceID id)
        {
            // Enable and disable take the id as one byte, so only the low 8 bits of a TraceID
            // reach the device; the byte overloads pass raw ids.
            return API.testmode_trace_enable(devPtr, (byte)id);
        }

        public bool TraceEnable(byte id)
        {
            return API.testmode_trace_enable(devPtr, id);
        }

        public bool TraceDisable(byte id)
        {
            return API.testmode_trace_disable(devPtr, id);
        }

        public bool TraceDisable(Trace.TraceID id)
        {
            return API.testmode_trace_disable(devPtr, (byte)id);
        }

        public bool TraceFlush()
        {
            return API.testmode_trace_flush(devPtr);
        }

        public int SpiWriteADF4159(byte [] data)
        {
            // Each SPI helper passes data with its length clamped to API.MAX_PACKET_DATA, so bytes
            // beyond that limit are not used, and it returns the native call's int.
            return API.spi_write_adf4159_reg(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public int SpiWriteLMX2430_1(byte[] data)
        {
            return API.spi_write_lmx2430_1_reg(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public int SpiWriteLMX2430_2(byte[] data)
        {
            return API.spi_write_lmx2430_2_reg(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public int SpiWriteDAC084S085(byte[] data)
        {
            return API.spi_write_dac084s085_reg(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public int SpiAdcRead(byte[] data)
        {
            // The same clamp applies to this read buffer.
            return API.spi_adc_read(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public int SpiLoopback(byte[] data)
        {
            // The loopback call uses the same buffer handling and clamp as the other SPI calls.
            return API.spi_data_loopback(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public int SpiWrite(byte[] data)
        {
            return API.spi_data_write(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }

        public int SpiSchedulerSweep(byte[] data)
        {
            // The sweep data is clamped like every other SPI transfer.
            return API.spi_start_scheduler_sweep(devPtr, data, Math.Min(data.Length, API.MAX_PACKET_DATA));
        }
    }
}
